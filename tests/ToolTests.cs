/*
 * Tests for the layer tool store configurations through ConfigTemplate.Speichern. The file path
 * comes from a random temp file name put in the settings, so each test starts without a
 * configuration file. RunTool is run on a drawing with block references, and the test checks the
 * layer each reference ends up on. The commands are called without a licence to check their
 * messages. SelectConfig is tested for no file, one configuration, several configurations with
 * typed input, and cancel.
 */
using System.Collections.Generic;
using System.IO;
using AcBlockLayerByAttributWert.Lizenz;
using AcBlockLayerByAttributWert.ToolMain;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace AcBlockLayerByAttributWert.Tests
{
    public class ToolTests
    {
        private static WertLayerZuordnung Wert(string _Wert, string _Layer)
        {
            return new WertLayerZuordnung() { Wert = _Wert, Layer = _Layer };
        }

        /// <summary>
        /// The configuration maps two STATUS values of "Leuchte" to layers. It also has a mapping
        /// for "Fehlt", a block that the tool test never creates.
        /// </summary>
        private static ConfigTemplate Config(string _Name)
        {
            ConfigTemplate _Config = new ConfigTemplate() { Name = _Name };
            _Config.BlockZuordnungDefinition.Add(new BlockAttributLayerZuordnung()
            {
                BlockName = "Leuchte",
                AttributTAG = "STATUS",
                LayerZuWerten = { Wert("Bestand", "L_Bestand"), Wert("Neu", "L_Neu") }
            });
            _Config.BlockZuordnungDefinition.Add(new BlockAttributLayerZuordnung()
            {
                BlockName = "Fehlt",
                AttributTAG = "STATUS",
                LayerZuWerten = { Wert("Neu", "F_Neu") }
            });
            return _Config;
        }

        [Fact]
        public void RunTool_SetztDenLayerJederReferenzNachIhremAttributwert()
        {
            // A new random file name means no configuration file exists yet. It also keeps this
            // test apart from other runs.
            Properties.Settings.Default.KonfigurationsDatei = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            ConfigTemplate.Speichern(new List<ConfigTemplate>() { Config("Test") });
            Database _Db = Host.NeueZeichnung().Database;
            BlockReference _Bestand, _Neu, _Dynamisch, _Abbruch, _Schalter;
            using (Transaction _Tr = _Db.TransactionManager.StartTransaction())
            {
                BlockTableRecord _Leuchte = Host.Block(_Tr, _Db, "Leuchte", "STATUS", "TYP");
                Host.Dynamisch(_Tr, _Leuchte);
                _Bestand = Host.Einfuegen(_Tr, _Leuchte, "STATUS", "Bestand");
                // "neu" and "NEU" are both expected to land on L_Neu, so value matching ignores
                // case.
                _Neu = Host.Einfuegen(_Tr, _Leuchte, "STATUS", "neu");
                _Dynamisch = Host.Einfuegen(_Tr, _Leuchte, "STATUS", "NEU");
                // Setting the visibility state to "Wand" makes the reference anonymous ("*U…",
                // checked below). The tool must still treat it as "Leuchte".
                _Dynamisch.DynamicBlockReferencePropertyCollection[0].Value = "Wand";
                // "Abbruch" has no mapping, so this reference must stay on layer "0".
                _Abbruch = Host.Einfuegen(_Tr, _Leuchte, "STATUS", "Abbruch");
                // "Schalter" has no configuration entry, so its matching STATUS value "Neu" must
                // not move it.
                _Schalter = Host.Einfuegen(_Tr, Host.Block(_Tr, _Db, "Schalter", "STATUS"), "STATUS", "Neu");
                _Tr.Commit();
            }

            Tool.RunTool(true, false);
            // The file is deleted before the asserts, so a failing assert does not leave it in the
            // temp folder.
            File.Delete(ConfigTemplate.Dateipfad);

            Assert.Equal("L_Bestand", _Bestand.Layer);
            Assert.Equal("L_Neu", _Neu.Layer);
            Assert.StartsWith("*U", _Dynamisch.Name);
            Assert.Equal("L_Neu", _Dynamisch.Layer);
            Assert.Equal("0", _Abbruch.Layer);
            Assert.Equal("0", _Schalter.Layer);
        }

        [Fact]
        public void ToolBefehle_OhneLizenz_SagenEsUndHoerenAuf()
        {
            Properties.Settings.Default.KonfigurationsDatei = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Host.NeueZeichnung();
            try
            {
                // While a licence check is running, the command is expected only to report that
                // and to stop.
                mInitialize._LizenzInProgress = true;
                new acCommands().cmdAcBlockLayerByAttributWert();
                Assert.Contains(CommonRes.LizenzpruefungLaeuft, Host.Ausgabe.ToString());

                mInitialize._LizenzInProgress = false;
                new acCommands().cmdAcBlockLayerByAttributWertStandardConfig();
                new acCommands().cmdAcBlockLayerByAttributWert();
            }
            finally
            {
                mInitialize._LizenzInProgress = false;
            }
            Assert.False(mInitialize._IsLizensiert);
            // Both commands report the missing licence once each. Splitting the output on that
            // text gives one more piece than there are matches, for example 3 pieces for 2
            // matches.
            Assert.Equal(2, Host.Ausgabe.ToString().Split(new[] { CommonRes.KeineLizenz }, System.StringSplitOptions.None).Length - 1);
            // The standard-config command stopped before its own work: its name is not printed and
            // no configuration file is written.
            Assert.DoesNotContain(commands.cmdAcBlockLayerByAttributWertStandardConfig, Host.Ausgabe.ToString());
            Assert.False(File.Exists(ConfigTemplate.Dateipfad));
        }

        [Fact]
        public void SelectConfig_KeineEineMehrereUndAbbruch()
        {
            Properties.Settings.Default.KonfigurationsDatei = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Document _Doc = Host.NeueZeichnung();

            // With no file there is nothing to choose, so the result is null and the message names
            // the standard-config command.
            Assert.Null(ConfigTemplate.SelectConfig(_Doc.Editor));
            Assert.Contains(commands.cmdAcBlockLayerByAttributWertStandardConfig, Host.Ausgabe.ToString());

            ConfigTemplate.Speichern(new List<ConfigTemplate>() { Config("Eine") });
            // With a single configuration, it is returned even though the input stream is empty.
            ConfigTemplate _Eine = ConfigTemplate.SelectConfig(_Doc.Editor);
            Assert.Equal("Eine", _Eine.Name);
            Assert.Equal("L_Neu", _Eine.BlockZuordnungDefinition[0].LayerZuWerten[1].Layer);

            ConfigTemplate.Speichern(new List<ConfigTemplate>() { Config("Erste"), Config("Zweite Konfiguration") });
            // Typing "zweitek" is expected to pick "Zweite Konfiguration".
            Host.NeueZeichnung("zweitek\n");
            Assert.Equal("Zweite Konfiguration", ConfigTemplate.SelectConfig(Application.DocumentManager.MdiActiveDocument.Editor).Name);

            // Empty input at the prompt gives null.
            Host.NeueZeichnung("");
            Assert.Null(ConfigTemplate.SelectConfig(Application.DocumentManager.MdiActiveDocument.Editor));
            File.Delete(ConfigTemplate.Dateipfad);
        }
    }
}
