/*
 * Tests drive the plug-in's start-up, mInitialize.Initialize, on a new drawing. They check what it
 * writes to the captured console, the registry entry it leaves, its licence flags and the ribbon
 * button it adds. The ribbon check depends on the order of idle events: the tab is missing right
 * after Initialize and present only after two more OnIdle calls. Other tests check the version
 * value in DoLicenseHandling, that TRUSTEDPATHS gains the plug-in folder only once, and that
 * resource language follows the host's LCID. Shared static values are set back at the end of each
 * test.
 */
using System.Linq;
using AcBlockLayerByAttributWert.Resources;
using AcBlockLayerByAttributWert.ToolMain;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Microsoft.Win32;
using Xunit;

namespace AcBlockLayerByAttributWert.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void Initialize_LaedtUnlizenziertMitBannerRegistryUndRibbonknopf()
        {
            Document _Doc = Host.NeueZeichnung();
            // Idle work left over from earlier tests runs first, so the tabs cleared on the next
            // line are not added again before Initialize runs.
            Application.OnIdle();
            ComponentManager.Ribbon.Tabs.Clear();
            mInitialize _App = new mInitialize();

            _App.Initialize();

            string _Ausgabe = Host.Ausgabe.ToString();
            // The banner is two lines joined by "\n", so both lines must be written together in
            // this order.
            Assert.Contains("Beispiel Software AG\n" + "ZENVEVEX-BlockLayerByAttributWert", _Ausgabe);
            // Each of the four command names must be printed in double quotes.
            foreach (string _Befehl in new[] { "\"AcBlockLayerByAttributWert\"", "\"AcBlockLayerByAttributWertStandardConfig\"", "\"LizenzInfo-AcBlockLayerByAttributWert\"", "\"AcBlockLayerByAttributWertUnregister\"" })
            {
                Assert.Contains(_Befehl, _Ausgabe);
            }
            using (RegistryKey _Key = Registry.CurrentUser.OpenSubKey(HostApplicationServices.Current.RegistryProductRootKey + @"\Applications\AcBlockLayerByAttributWert"))
            {
                // The loader entry must point at the assembly that holds mInitialize.
                Assert.Equal(typeof(mInitialize).Assembly.Location, _Key.GetValue("LOADER"));
                Assert.Equal(2, _Key.GetValue("LOADCTRLS"));
            }
            // Right after Initialize there is no licence, no licence check is running and no
            // ribbon tab exists yet.
            Assert.False(mInitialize._IsLizensiert);
            Assert.False(mInitialize._LizenzInProgress);
            Assert.Empty(ComponentManager.Ribbon.Tabs);

            // The tab and button appear only after these two idle events.
            Application.OnIdle();
            Application.OnIdle();

            RibbonPanel _Panel = Assert.Single(ComponentManager.Ribbon.FindTab("CALVEREX-Tools").Panels);
            Assert.Equal("ProgrammKategorie", _Panel.Source.Title);
            RibbonButton _Knopf = (RibbonButton)Assert.Single(_Panel.Source.Items);
            // Clicking the button queues the command name with a leading underscore, which the
            // editor then reads back as its next input.
            _Knopf.Click();
            Assert.Equal("_AcBlockLayerByAttributWert", _Doc.Editor.GetString("Befehl: ").StringResult);
            _App.Terminate();
        }

        [Fact]
        public void DoLicenseHandling_LiestDieVersionAusDemRegistrySchluessel()
        {
            Host.NeueZeichnung();
            // An empty version is filled in from the registry key. A non-empty one, as on the next
            // call, is left as it is.
            mInitialize._AutoCADVersion = "";
            acMain.acMain.DoLicenseHandling();
            Assert.Equal("R18.100", mInitialize._AutoCADVersion, ignoreCase: true);

            mInitialize._AutoCADVersion = "R##.###";
            acMain.acMain.DoLicenseHandling();
            Assert.Equal("R##.###", mInitialize._AutoCADVersion);
            // The expected value is restored for the tests that follow.
            mInitialize._AutoCADVersion = "R18.100";
        }

        [Fact]
        public void Initialize_FuegtDenOrdnerEinmalZuTrustedpathsHinzu()
        {
            Host.NeueZeichnung();
            // Another path is set first, so the test shows that it stays first in the list, in
            // upper case, after the plug-in folder is added.
            Application.SetSystemVariable("TRUSTEDPATHS", @"c:\andere\pfad");
            new mInitialize().Initialize();
            new mInitialize().Initialize();

            string[] _Pfade = ((string)Application.GetSystemVariable("TRUSTEDPATHS")).Split(';');
            string _Ordner = new AssemblyInfo.AssemblyInfo().Folder.ToUpper();
            Assert.Equal(@"C:\ANDERE\PFAD", _Pfade[0]);
            // Two Initialize calls must still leave exactly one entry that starts with the
            // assembly folder, compared in upper case.
            Assert.Single(_Pfade, _p => _p.ToUpper().StartsWith(_Ordner));
        }

        [Fact]
        public void SprachwahlFolgtDerSpracheDesHosts()
        {
            try
            {
                // LCID 1033 must select en-US resources, both for this plug-in and for the licence
                // texts.
                SystemObjects.DynamicLinker.ProductLcid = 1033;
                LanguageHandling.SetCurrentLanguageRessources();
                Assert.Equal("en-US", Res.Culture.Name);
                Assert.Equal("Choose a configuration", Res.KonfigurationWaehlen);
                Assert.StartsWith("There is no", Lizenz.CommonRes.KeineLizenz);
            }
            finally
            {
                // Resetting to 1031 in finally brings back the German resources even when an
                // assert above fails.
                SystemObjects.DynamicLinker.ProductLcid = 1031;
                LanguageHandling.SetCurrentLanguageRessources();
            }
            Assert.Equal("Konfiguration wählen", Res.KonfigurationWaehlen);
        }
    }
}
