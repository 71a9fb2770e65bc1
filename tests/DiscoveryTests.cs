/*
 * Checks that MEF, given only the plug-in's assembly, finds exactly one ICyvivexPlugin export: a
 * ComosPlugin carrying the expected ID, name and version.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using CYVIVEX.Injection;
using Xunit;

namespace CYVIVEX.Interface.Module.Comos.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void MefFindsThePluginWithItsMetadata()
        {
            CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(ComosPlugin).Assembly));
            var plugin = container.GetExports<ICyvivexPlugin, IDictionary<string, object>>().Single();

            Assert.IsType<ComosPlugin>(plugin.Value);
            Assert.Equal("7CFA8349-20D8-410E-BF2C-BBF0785C3200", plugin.Metadata["ID"]);
            Assert.Equal("CYVIVEX.Interface.Module.Comos", plugin.Metadata["Name"]);
            // The version is compared as a boxed int, so metadata holding the string "2" would
            // fail.
            Assert.Equal(2, plugin.Metadata["Version"]);
        }
    }
}
