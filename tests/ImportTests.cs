/*
 * Runs whole imports through ComosInterfaceExecutor and ComosImportManager over a Plant's three
 * temporary folders, then checks both the stored objects and the files left behind. Export files
 * in the data folder are imported and renamed to .processed, one reply per file goes to the export
 * handshake folder with Ack and Nak entries, and reply files in the import handshake folder set
 * the export status of proxies. The tests also fix the failure rules, the post-processing batch
 * file, CustomImportExecutor for proxies prepared in code, and ValidationImportValidator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CYVIVEX.Interface.Module.Comos.Import;
using CYVIVEX.Kernel;
using Xunit;

namespace CYVIVEX.Interface.Module.Comos.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Each call builds a new executor carrying all four attributes that Execute reads; the
        /// missing-attribute test removes one of them from this dictionary.
        /// </summary>
        private static ComosInterfaceExecutor Executor(Plant plant, string batchFile)
        {
            return new ComosInterfaceExecutor(plant.Environment)
            {
                Attributes = new Dictionary<string, object>
                {
                    { ComosInterfaceExecutor.ImportDataFolder, plant.DataFolder },
                    { ComosInterfaceExecutor.ExportHandshakeFolder, plant.ExportHandshakeFolder },
                    { ComosInterfaceExecutor.ImportHandshakeFolder, plant.ImportHandshakeFolder },
                    { ComosInterfaceExecutor.PostProcessBatchFile, batchFile },
                }
            };
        }

        [Fact]
        public void ExecuteImportsComosExportFilesAndAnswersEachEntry()
        {
            Plant plant = new Plant();
            string marker = Path.Combine(Plant.NewFolder(), "ran");
            string batchFile = Path.Combine(Plant.NewFolder(), "post.sh");
            // The script only touches the marker, so the marker's existence proves the batch file
            // ran; chmod makes it executable, which ties this test to a Unix-like system.
            File.WriteAllText(batchFile, "#!/bin/sh\ntouch " + marker + "\n");
            Process.Start("chmod", "+x " + batchFile).WaitForExit();

            plant.WriteComosExport(Plant.PumpEntry("P1", "P-101", "1450") + Plant.PumpEntry("P2", "P-102", "2900"));
            Assert.Equal(2, Executor(plant, batchFile).Execute().Count(r => r.Successfull));
            string p1 = plant.ObjectOf("P1").ID;

            // The second file updates P1, carries a Valve that has no template, and lists P2 under
            // Trash, so P2's object is expected to be removed.
            plant.WriteComosExport(Plant.PumpEntry("P1", "P-101", "1500") + "<Valve comosUid=\"V1\" uts=\"2026-12-01T08:00:00Z\" uuser=\"comos\"/>",
                "<Pump comosUid=\"P2\" uts=\"2026-12-01T08:00:00Z\" uuser=\"comos\"/>");
            IList<ProxyUpdateInformationBase> results = Executor(plant, batchFile).Execute();

            Assert.Equal(p1, results[0].CyvivexInstance.ID);
            BaseClass pump = Assert.Single(plant.Pumps());
            Assert.Equal(p1, pump.ID);
            // PROJECT comes from the projectUid attribute that WriteComosExport puts on the
            // ComosExport root, since the Pump entry has no such attribute.
            Assert.Equal(new[] { "P-101", "1500", "PRJ-1" }, new[] { "NAME", "SPEED", "PROJECT" }.Select(n => pump.TryGetValue(n, out string v) ? v : null));

            // One file was written per round, so two are renamed and each gets its own reply.
            Assert.Empty(Directory.GetFiles(plant.DataFolder, "*.xml"));
            Assert.Equal(2, Directory.GetFiles(plant.DataFolder, "*.xml.processed").Length);
            Assert.Equal(2, Directory.GetFiles(plant.ExportHandshakeFolder, "*_*.xml").Length);
            // Only the second reply has a Nak because only the Valve failed; the trashed P2 is
            // still answered under Ack.
            XElement reply = Directory.GetFiles(plant.ExportHandshakeFolder).Select(XElement.Load).Single(r => r.Element("Nak") != null);
            Assert.Equal("CyvivexHandshake", reply.Name.LocalName);
            Assert.Equal("PRJ-1", (string)reply.Attribute("projectUid"));
            Assert.Equal(p1, (string)reply.Element("Ack").Elements("Pump").Single(e => (string)e.Attribute("comosUid") == "P1").Attribute("cyvivexUid"));
            Assert.Single(reply.Element("Ack").Elements("Pump"), e => (string)e.Attribute("comosUid") == "P2");
            Assert.Equal("No MetaProxy mapping available", reply.Element("Nak").Element("Valve").Value);

            // The batch file may finish after Execute returns, so the test polls up to 50 times
            // 100 ms, about five seconds.
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void ExecuteWithAMissingAttributeReturnsNullAndLeavesTheFiles()
        {
            Plant plant = new Plant();
            plant.WriteComosExport(Plant.PumpEntry("P1", "P-101", "1450"));
            ComosInterfaceExecutor executor = Executor(plant, "none");
            executor.Attributes.Remove(ComosInterfaceExecutor.ImportHandshakeFolder);

            // Execute returns null both when one folder attribute is absent and when Attributes is
            // null, and in both cases the export file stays unrenamed.
            Assert.Null(executor.Execute());
            executor.Attributes = null;
            Assert.Null(executor.Execute());
            Assert.Single(Directory.GetFiles(plant.DataFolder, "*.xml"));
        }

        [Fact]
        public void HandshakeRepliesSetTheExportStatus()
        {
            Plant plant = new Plant();
            plant.Import(Plant.PumpEntry("P1", "P-101", "1450") + Plant.PumpEntry("P2", "P-102", "2900"));
            File.WriteAllText(Path.Combine(plant.ImportHandshakeFolder, "reply.xml"),
                "<ComosHandshake><Ack><Pump comosUid=\"P1\" cyvivexUid=\"" + plant.ObjectOf("P1").ID + "\"/></Ack><Nak><Pump comosUid=\"P2\">locked</Pump></Nak></ComosHandshake>");

            // The Ack for P1 carries its cyvivexUid and is expected to give OutOfSync, the Nak for
            // P2 gives Failed, and the reply is then renamed to .processed.
            new ComosImportManager(plant.DataFolder, plant.ExportHandshakeFolder, plant.ImportHandshakeFolder).ProcessHandshakeImport(plant.Environment);

            Assert.Equal(ProxyExportStatus.OutOfSync, plant.ProxyOf("P1").ExportStatus);
            Assert.Equal(ProxyExportStatus.Failed, plant.ProxyOf("P2").ExportStatus);
            Assert.Equal("reply.xml.processed", Path.GetFileName(Directory.GetFiles(plant.ImportHandshakeFolder).Single()));

            // After EXTERNAL_KEY of COMOS_UID is changed on the list from
            // ImportMetaProxyProperties, an Ack for P2 still moves it from Failed to OutOfSync.
            plant.Template.ImportMetaProxyProperties().Find(p => p.Name == "COMOS_UID").TrySetValue("EXTERNAL_KEY", "legacyUid");
            File.WriteAllText(Path.Combine(plant.ImportHandshakeFolder, "reply2.xml"), "<ComosHandshake><Ack><Pump comosUid=\"P2\" cyvivexUid=\"" + plant.ObjectOf("P2").ID + "\"/></Ack></ComosHandshake>");
            new ComosImportManager(plant.DataFolder, plant.ExportHandshakeFolder, plant.ImportHandshakeFolder).ProcessHandshakeImport(plant.Environment);
            Assert.Equal(ProxyExportStatus.OutOfSync, plant.ProxyOf("P2").ExportStatus);
        }

        [Fact]
        public void OneFailedFileOrUnwrittenReplyFailsTheImport()
        {
            string good = "<ComosExport><Data>" + Plant.PumpEntry("P1", "P-101", "1") + "</Data></ComosExport>";
            string bad = "<ComosExport><Data><Valve comosUid=\"V1\" uts=\"2026-12-01T08:00:00Z\"/></Data></ComosExport>";
            // Both file orders are tried so the false result cannot depend on whether the failing
            // file comes first or last.
            foreach (bool goodLast in new[] { false, true })
            {
                Plant plant = new Plant();
                File.WriteAllText(Path.Combine(plant.DataFolder, "a.xml"), goodLast ? bad : good);
                File.WriteAllText(Path.Combine(plant.DataFolder, "b.xml"), goodLast ? good : bad);
                ComosImportManager manager = new ComosImportManager(plant.DataFolder, plant.ExportHandshakeFolder, plant.ImportHandshakeFolder);
                Assert.False(manager.ProcessImport(plant.Environment, null, out var results));

                string ack = "<ComosHandshake><Ack><Pump comosUid=\"P1-NEW\" cyvivexUid=\"" + plant.ObjectOf("P1").ID + "\"/></Ack></ComosHandshake>";
                string unknown = "<ComosHandshake><Ack><Valve comosUid=\"V1\"/></Ack></ComosHandshake>";
                File.WriteAllText(Path.Combine(plant.ImportHandshakeFolder, "a.xml"), goodLast ? unknown : ack);
                File.WriteAllText(Path.Combine(plant.ImportHandshakeFolder, "b.xml"), goodLast ? ack : unknown);
                // The Valve Ack fails the handshake, yet the P1 Ack is still applied and the proxy
                // becomes reachable under its new comosUid P1-NEW.
                Assert.False(manager.ProcessHandshakeImport(plant.Environment));
                Assert.NotNull(plant.ProxyOf("P1-NEW"));
            }

            Plant other = new Plant();
            other.WriteComosExport(Plant.PumpEntry("P1", "P-101", "1"));
            // The export handshake folder here does not exist, so no reply can be written and the
            // import reports false.
            Assert.False(new ComosImportManager(other.DataFolder, Path.Combine(other.ExportHandshakeFolder, "missing"), other.ImportHandshakeFolder).ProcessImport(other.Environment, null, out var unanswered));
        }

        [Fact]
        public void CustomImportExecutorWritesThePreparedProxies()
        {
            Plant plant = new Plant();
            foreach (string comosUid in new[] { "P7", "P8" })
            {
                Proxy prepared = plant.Environment.GetProxyManager().FindOrPrepareProxy(plant.Template, new ExternalPrimaryKey<string>("COMOS_UID", comosUid));
                // Each proxy is saved with a SPEED import value, so ScanProxies finds it without
                // any export file.
                prepared.TrySetImportValue("SPEED", -1, 960.0, DateTime.Now);
                prepared.Save();
            }
            CustomImportExecutor executor = new CustomImportExecutor(plant.Environment);
            executor.ScanProxies(plant.Template);

            IList<ProxyUpdateInformationBase> results = executor.Execute();

            Assert.Equal(2, results.Count(r => r.Successfull));
            Assert.Equal(960.0, plant.ObjectOf("P8").TryGetProperty("SPEED", out BaseProperty speed) ? speed.GetValue() : null);
            // A second scan finds nothing, so executed proxies are no longer pending.
            executor.ScanProxies(plant.Template);
            Assert.Empty(executor.Proxies);
        }

        [Fact]
        public void ValidationValidatorClearsTheValidationOfAnEmptyValue()
        {
            Plant plant = new Plant();
            plant.Template.AddProperty("SPEED_TS", PropertyTypes.DateTime, "SPEED_TS", null, ProxyUpdateModes.ProxyToObject);
            plant.Template.AddProperty("SPEED_USER", PropertyTypes.String, "SPEED_USER", null, ProxyUpdateModes.ProxyToObject);
            string validation = "<SPEED_TS uts=\"2026-12-01T08:00:00Z\"><value>2026-11-30T10:00:00Z</value></SPEED_TS><SPEED_USER uts=\"2026-12-01T08:00:00Z\"><value>anna</value></SPEED_USER></Pump>";
            // P1 gets an empty SPEED and P2 gets 5, while both carry the same SPEED_TS and
            // SPEED_USER values, so any difference comes from the validator.
            plant.WriteComosExport(Plant.PumpEntry("P1", "P-101", "").Replace("</Pump>", validation) + Plant.PumpEntry("P2", "P-102", "5").Replace("</Pump>", validation));
            ComosImportManager manager = new ComosImportManager(plant.DataFolder, plant.ExportHandshakeFolder, plant.ImportHandshakeFolder);
            manager.SetImportValueValidator(new ValidationImportValidator());

            manager.ProcessImport(plant.Environment, null, out var results);

            // For P1 the validator clears SPEED_TS to DateTime.MinValue and SPEED_USER to null,
            // though the lookup still succeeds; P2 keeps both, so only an empty value loses its
            // validation.
            plant.ProxyOf("P1").TryGetImportValue("SPEED_TS", out DateTime cleared, out DateTime? ts);
            plant.ProxyOf("P2").TryGetImportValue("SPEED_TS", out DateTime kept, out ts);
            Assert.Equal(DateTime.MinValue, cleared);
            Assert.NotEqual(DateTime.MinValue, kept);
            Assert.True(plant.ProxyOf("P1").TryGetImportValue("SPEED_USER", out string user, out ts));
            Assert.Null(user);
            plant.ProxyOf("P2").TryGetImportValue("SPEED_USER", out user, out ts);
            Assert.Equal("anna", user);
        }
    }
}
