/*
 * Runs the plug-in's commands against the in-process host and checks what they write to
 * Host.Ausgabe, the configuration file, the registry and the licence settings. Every test opens a
 * new drawing through Host.NeueZeichnung before it runs a command. The licence test answers a
 * modal dialog from the WinForms Idle event and finds that dialog's controls with the recursive
 * Alle helper.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AcBlockLayerByAttributWert.Lizenz;
using AcBlockLayerByAttributWert.Resources;
using AcBlockLayerByAttributWert.ToolMain;
using AcBlockLayerByAttributWert.ZENVEVEXOnlineServiceClient;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;
using Xunit;

namespace AcBlockLayerByAttributWert.Tests
{
    public class CommandTests
    {
        [Fact]
        public void StandardConfig_SchreibtDieDateiEinmalUndSagtWo()
        {
            // Points the configuration setting at a new random file in the temp folder, so the
            // test starts without an existing file.
            Properties.Settings.Default.KonfigurationsDatei = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The path is read after the setting is changed; the messages below are expected to
            // name this same path.
            string _Pfad = ConfigTemplate.Dateipfad;
            Autodesk.AutoCAD.EditorInput.Editor _Ed = Host.NeueZeichnung().Editor;

            // The first call writes the file and reports KonfigurationErstellt; the second finds
            // it and reports KonfigurationVorhanden instead of writing again.
            ConfigTemplate.StandardConfigErstellen(_Ed);
            ConfigTemplate.StandardConfigErstellen(_Ed);

            Assert.Contains(string.Format(Res.KonfigurationErstellt, _Pfad), Host.Ausgabe.ToString());
            Assert.Contains(string.Format(Res.KonfigurationVorhanden, _Pfad), Host.Ausgabe.ToString());
            // The loaded template must hold exactly one configuration with exactly one block
            // mapping, whose values point to two different layers.
            BlockAttributLayerZuordnung _BAZ = Assert.Single(Assert.Single(ConfigTemplate.Laden()).BlockZuordnungDefinition);
            Assert.Equal(2, _BAZ.LayerZuWerten.Select(_w => _w.Layer).Distinct().Count());
            File.Delete(_Pfad);
        }

        [Fact]
        public void LizenzInfo_ZeigtMaschinenIdUndKeineLizenz()
        {
            Host.NeueZeichnung();
            new acCommands().cmdLizenzInfo();
            // Assert.Equal needs the whole output to be exactly these two lines, each led by a
            // newline: the machine id, then the no-licence text.
            Assert.Equal("\n" + string.Format(CommonRes.MaschinenId, License.generateMachineID()) + "\n" + CommonRes.KeineLizenz, Host.Ausgabe.ToString());
        }

        [Fact]
        public void Unregister_EntferntDieEintraegeZumLaden()
        {
            string _Key = HostApplicationServices.Current.RegistryProductRootKey + @"\Applications\AcBlockLayerByAttributWert";
            // Demand-loading entries are written first, so the unregister command has a key to
            // remove.
            RegistryUpdate.CreateDemandLoadingEntries("AcBlockLayerByAttributWert", "x.dll", new List<string>(), new List<string>(), new List<string>(), 2, true);
            Host.NeueZeichnung();

            new acCommands().cmdAcBlockLayerByAttributWertUnregister();

            // The whole application key must be gone from the current user's registry.
            Assert.Null(Registry.CurrentUser.OpenSubKey(_Key));
            Assert.Contains(string.Format(Res.Deregistriert, "AcBlockLayerByAttributWert"), Host.Ausgabe.ToString());
        }

        [Fact]
        public void Lizenzcode_BekommtVomLizenzserverNurAblehnungen()
        {
            Host.NeueZeichnung();
            // Each licence-server call must come back refused or empty: tool id -1, no licence, no
            // licence type and no update location.
            Assert.Equal(-1, License.getToolId(mInitialize._ToolName, "R18.100"));
            Assert.False(License.checkLicense(1, "R18.100", mInitialize._ToolName));
            Assert.Equal("", LicenseInfo.licenseType);
            Assert.Equal("", Update.checkUpdate(1, mInitialize._ToolVersion));

            // Den Schlüssel-Dialog beantworten, sobald er offen ist
            System.EventHandler _Antworten = null;
            // doLicenseProcess waits on the key dialog, so the answer is given from
            // Application.Idle, which WinForms keeps raising inside the dialog's message loop.
            _Antworten = (_s, _e) =>
            {
                frmsExtensions.Editbox _Box = Application.OpenForms.OfType<frmsExtensions.Editbox>().FirstOrDefault();
                if (_Box != null)
                {
                    // The handler unsubscribes before it acts, so it types and confirms only once.
                    Application.Idle -= _Antworten;
                    // The first TextBox in the dialog's control tree gets the key, and the accept
                    // button then confirms it.
                    Alle(_Box).OfType<TextBox>().First().Text = "ABCD-1234";
                    ((Button)_Box.AcceptButton).PerformClick();
                }
            };
            Application.Idle += _Antworten;
            // The entered key is refused: the process returns false, reports the refusal and
            // leaves the saved key empty.
            Assert.False(License.doLicenseProcess(mInitialize._ToolName, "R18.100"));
            Assert.Contains(CommonRes.LizenzschluesselAbgelehnt, Host.Ausgabe.ToString());
            Assert.Equal("", Properties.Settings.Default.LizenzKey);
        }

        internal static IEnumerable<Control> Alle(Control _Control)
        {
            // Lists all descendants depth first: each child, then everything inside it,
            // recursively.
            return _Control.Controls.Cast<Control>().SelectMany(_c => new[] { _c }.Concat(Alle(_c)));
        }
    }
}
