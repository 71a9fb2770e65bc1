/*
 * Checks single import rules one at a time: where language-tagged values are stored, when a
 * timestamped value is accepted, how an entry is matched to an existing object by its cyvivexUid,
 * and how Utilities and XmlUtilities read text and namespaced attributes. Each test builds a fresh
 * Plant and feeds it XML made by Plant.PumpEntry, so every rule is checked against that template
 * and that entry format.
 */
using System;
using System.IO;
using System.Xml.XPath;
using CYVIVEX.Kernel;
using Xunit;

namespace CYVIVEX.Interface.Module.Comos.Tests
{
    public class ImportRulesTests
    {
        [Fact]
        public void LanguageValuesLandAtTheirLanguageIndex()
        {
            Plant plant = new Plant();
            plant.Template.AddProperty("TEXT", PropertyTypes.String, "ComosText", "TEXT", ProxyUpdateModes.ProxyToObject, true);

            // The de value comes first in the XML but is expected at index 1, and the lcid-tagged
            // value is expected at index 0, so the index follows the language and not the element
            // order.
            plant.Import(Plant.PumpEntry("P1", "P-101", "1").Replace("</Pump>", "<ComosText uts=\"2026-12-01T08:00:00Z\"><value lang=\"de\">Pumpe</value><value lcid=\"1033\">Pump</value></ComosText></Pump>"));

            plant.ObjectOf("P1").TryGetProperty("TEXT", out BaseProperty text);
            Assert.Equal("Pump", text.GetValue(0));
            Assert.Equal("Pumpe", text.GetValue(1));
        }

        [Fact]
        public void ValuesNeedATimestampAndValidUntilExportedValuesSkipOlderOnes()
        {
            Plant plant = new Plant();
            plant.Template.AddProperty("RATING", PropertyTypes.Integer, "RATING", "RATING", ProxyUpdateModes.ValidUntilExported);
            string rating = "<RATING uts=\"{0}\"><value>{1}</value></RATING></Pump>";

            // Trace: import 1 stores RATING 5; import 2 carries an earlier uts, so 6 is skipped;
            // import 3 strips the uts from SPEED, so its value 3 is ignored and SPEED keeps 2 from
            // import 2.
            plant.Import(Plant.PumpEntry("P1", "P-101", "1").Replace("</Pump>", string.Format(rating, "2026-12-02T08:00:00Z", 5)));
            plant.Import(Plant.PumpEntry("P1", "P-101", "2").Replace("</Pump>", string.Format(rating, "2026-12-01T08:00:00Z", 6)));
            plant.Import(Plant.PumpEntry("P1", "P-101", "3").Replace("<SPEED uts=\"2026-12-01T08:00:00Z\"", "<SPEED"));

            plant.ObjectOf("P1").TryGetValue("RATING", out string value);
            Assert.Equal("5", value);
            plant.ObjectOf("P1").TryGetValue("SPEED", out value);
            Assert.Equal("2", value);
        }

        [Fact]
        public void AnEntryWithTheCyvivexUidOfAnObjectUpdatesItUnderItsNewComosUid()
        {
            Plant plant = new Plant();
            plant.Import(Plant.PumpEntry("P1", "P-101", "1"));
            string id = plant.ObjectOf("P1").ID;

            // The new comosUid with the old object's cyvivexUid updates the same object, so there
            // is still one pump and no proxy is left under P1.
            plant.Import(Plant.PumpEntry("P1-NEW", "P-101", "2", id));

            Assert.Equal(id, Assert.Single(plant.Pumps()).ID);
            Assert.Equal(id, plant.ObjectOf("P1-NEW").ID);
            Assert.Null(plant.ProxyOf("P1"));
        }

        [Fact]
        public void ConvertToReadsTheComosTextsOfEachType()
        {
            Assert.True(Utilities.ConvertTo<bool>("1"));
            Assert.True(Utilities.ConvertTo<bool>("-1"));
            Assert.True(Utilities.ConvertTo<bool>("true"));
            Assert.False(Utilities.ConvertTo<bool>("yes"));
            Assert.Equal(42, Utilities.ConvertTo<int>("42"));
            // A malformed number gives 0 instead of throwing, and an empty string gives null for
            // string.
            Assert.Equal(0, Utilities.ConvertTo<int>("4.2x"));
            Assert.Equal(2.5, Utilities.ConvertTo<double>("2.5"));
            Assert.Equal("48.1;11.5", Utilities.ConvertTo<GeoInformation>("48.1;11.5").ToString());
            Assert.Null(Utilities.ConvertTo<string>(""));
        }

        [Fact]
        public void GetXPathValueFindsAttributesInTheirNamespace()
        {
            XPathNavigator pump = new XPathDocument(new StringReader("<Pump xmlns:comos=\"http://www.fentalin.com/xs/comos\" comos:uid=\"P1\"/>")).CreateNavigator().SelectSingleNode("Pump");

            // The uid attribute is in a namespace, so it is only found when the prefix is passed;
            // the plain @name lookup fails because the element has no such attribute.
            Assert.True(XmlUtilities.GetXPathValue(pump, null, "@uid", out string value, "comos"));
            Assert.Equal("P1", value);
            Assert.False(XmlUtilities.GetXPathValue(pump, null, "@name", out value));
        }
    }
}
