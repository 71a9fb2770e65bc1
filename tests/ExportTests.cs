/*
 * Tests the export against a plant of imported pumps. Each test imports entries, edits or deletes
 * objects, runs an export and checks three things: the returned flag, the single file written, and
 * the proxies' states. The Export helper loads each file and then deletes it. The next run
 * therefore starts from an empty folder, and a run that writes nothing shows as a null file.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CYVIVEX.Interface.Module.Comos.Export;
using CYVIVEX.Kernel;
using Xunit;

namespace CYVIVEX.Interface.Module.Comos.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Runs one export and returns its file, which is removed from the folder.
        /// </summary>
        private static bool Export(Plant plant, string folder, out XElement file)
        {
            bool result = new ComosExportManager(folder).ProcessExport(new InterfaceAdministration("Comos", plant.Template), null);
            // SingleOrDefault throws if one run leaves more than one file, so each export must
            // write at most one.
            string path = Directory.GetFiles(folder).SingleOrDefault();
            file = path != null ? XElement.Load(path) : null;
            if (path != null)
            {
                File.Delete(path);
            }
            return result;
        }

        [Fact]
        public void ExportWritesChangedObjectsAndDeletionsOnce()
        {
            Plant plant = new Plant();
            string folder = Plant.NewFolder();
            plant.Import(Plant.PumpEntry("P1", "P-101", "1450") + Plant.PumpEntry("P2", "P-102", "2900") + Plant.PumpEntry("P3", "P-103", "700"));
            // Right after import nothing differs from what came in, so the run returns true but
            // writes no file.
            Assert.True(Export(plant, folder, out XElement file));
            Assert.Null(file);
            plant.Edit("P1", "SPEED", 1500.0);
            plant.Edit("P2", "SPEED", 3000.0);
            // P3's speed is cleared to null. P3 must then be missing from the exported data and
            // keep the NotExported status.
            plant.Edit("P3", "SPEED", null);

            Assert.True(Export(plant, folder, out file));
            Assert.Equal("CyvivexExport", file.Name.LocalName);
            Assert.Equal(new[] { "P1", "P2" }, file.Element("Data").Elements("Pump").Select(p => (string)p.Attribute("comosUid")));
            XElement p1 = file.Element("Data").Element("Pump");
            Assert.Equal(plant.ObjectOf("P1").ID, (string)p1.Attribute("cyvivexUid"));
            Assert.Equal("admin", (string)p1.Attribute("uuser"));
            Assert.Equal("PRJ-1", (string)p1.Attribute("projectUid"));
            Assert.All(new[] { "uts", "hashCode", "overlayUid" }, a => Assert.NotNull(p1.Attribute(a)));
            XElement speed = p1.Element("SPEED");
            // The double 1500.0 is written as "1500", with no trailing ".0".
            Assert.Equal("1500", speed.Element("value").Value);
            Assert.Equal("admin", (string)speed.Attribute("uuser"));
            Assert.NotNull(speed.Attribute("uts"));
            Assert.NotNull(speed.Attribute("vts"));
            Assert.Empty(file.Element("Trash").Elements());
            Assert.Equal(ProxyExportStatus.NotExported, plant.ProxyOf("P3").ExportStatus);

            // Deleting P2 puts it under Trash and leaves Data empty. The fourth run, with nothing
            // changed since, returns false and writes no file.
            plant.ObjectOf("P2").Delete();
            Assert.True(Export(plant, folder, out file));
            Assert.Empty(file.Element("Data").Elements());
            Assert.Equal("P2", (string)file.Element("Trash").Element("Pump").Attribute("comosUid"));

            Assert.False(Export(plant, folder, out file));
            Assert.Null(file);
        }

        [Fact]
        public void ExportSkipsUnvalidatedChangesAndDeletionsThatCameFromComos()
        {
            Plant plant = new Plant();
            string folder = Plant.NewFolder();
            plant.Import(Plant.PumpEntry("P1", "P-101", "1450") + Plant.PumpEntry("P2", "P-102", "2900"));
            plant.Edit("P2", "SPEED", 3000.0);
            Assert.True(Export(plant, folder, out XElement file));

            // This import names only P2, with a COMOS timestamp and user. Afterwards P1 is the
            // only pump left, and P2's deletion is not exported back.
            plant.Import("", "<Pump comosUid=\"P2\" uts=\"2026-12-02T08:00:00Z\" uuser=\"comos\"/>");
            // P1 is changed with TrySetValue and Save alone, without Validate, and the export then
            // neither returns true nor writes a file.
            plant.ObjectOf("P1").TrySetValue("SPEED", 1500.0);
            plant.ObjectOf("P1").Save();

            Assert.Equal(plant.ObjectOf("P1").ID, Assert.Single(plant.Pumps()).ID);
            Assert.False(Export(plant, folder, out file));
            Assert.Null(file);
        }

        [Fact]
        public void AnExportFileThatCannotBeWrittenFailsTheExportAndPersistsNoProxy()
        {
            Plant plant = new Plant();
            plant.Import(Plant.PumpEntry("P1", "P-101", "1450"));
            plant.Edit("P1", "SPEED", 1500.0);

            // The target is a subfolder named missing that this test never creates. Writing fails,
            // so the export returns false and P1's proxy is left unsaved.
            Assert.False(new ComosExportManager(Path.Combine(Plant.NewFolder(), "missing")).ProcessExport(new InterfaceAdministration("Comos", plant.Template), null));
            Assert.False(plant.ProxyOf("P1").IsSaved());
        }

        [Fact]
        public void DecimalsAreReadAndWrittenWithAPointWhateverTheCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma. "1450.5" must still import as 1450.5,
            // and 1500.5 must be written as "1500.5", not "1500,5".
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Plant plant = new Plant();
                plant.Import(Plant.PumpEntry("P1", "P-101", "1450.5"));
                Assert.Equal(1450.5, plant.ObjectOf("P1").TryGetProperty("SPEED", out BaseProperty speed) ? speed.GetValue() : null);
                plant.Edit("P1", "SPEED", 1500.5);

                Assert.True(Export(plant, Plant.NewFolder(), out XElement file));
                Assert.Equal("1500.5", file.Element("Data").Element("Pump").Element("SPEED").Element("value").Value);
            }
            finally
            {
                // The thread's culture is restored even when an assertion fails, so later tests on
                // this thread keep their own culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
