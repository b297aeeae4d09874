/*
 * Provides shared helpers built on the initialization class. _myInit binds the static database,
 * document and editor fields to the active document. ShowUpdateInfo asks the update service for a
 * newer version and shows an InfoCenter balloon whose click runs the update. DoLicenseHandling
 * works out the host version, records the assembly location in a per-version folder and runs the
 * license check. The overload that takes an object first reads a ShowUpdateInfo value under
 * Software\_Company\Global in HKCU, then in HKLM, and writes the result back to HKCU when HKCU had
 * none.
 */
using System;
using System.IO;
using System.Reflection;
using AcBlockLayerByAttributWert.AssemblyInfo;
using AcBlockLayerByAttributWert.ZENVEVEXOnlineServiceClient;
using AcBlockLayerByAttributWert.ToolMain;
using Logger = AcBlockLayerByAttributWert.Logger;
using RegistryUpdate = AcBlockLayerByAttributWert.RegistryUpdate;
using Microsoft.Win32;
using System.Management;
using AcObjectExtensions;
using Autodesk.AutoCAD.AcInfoCenterConn;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Internal.InfoCenter;
using csExtensions;
using _Ribbon = AcObjectExtensions._Ribbon;

namespace acMain
{
    /// <summary>
    /// Derives from mInitialize to share its static fields and is itself the base of
    /// StatusDialogByLisp.
    /// </summary>
    class acMain : mInitialize
    {
        #region Variablen

        /// <summary>
        /// Static, so it is shared by every derived class; StatusDialogByLisp creates it and checks
        /// whether it is disposed.
        /// </summary>
        protected static AcObjectExtensions.StatusDialog.StatusWindow _StatusDialog = null;

        #endregion Variablen

        #region Globale Funktionen

        /// <summary>
        /// Must run before code that uses _db, _doc or _ed. It expects an active document, because
        /// it reads _doc.Editor directly.
        /// </summary>
        internal static void _myInit()
        {
            _db = HostApplicationServices.WorkingDatabase;
            _doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            _ed = _doc.Editor;
        }

        /// <summary>
        /// Überprüft, ob für das aktuelle Tool und die verwendete AutoCAD-Version Updates zur Verfügung stehen und zeigt gegebenenfalls einen Hinweis in der Taskleiste an.
        /// </summary>
        public static void ShowUpdateInfo()
        {
            // A result that is empty or only whitespace means no update. The returned text is used
            // only for this test, because the balloon links to a fixed URI.
            String updateUrl = Update.checkUpdate(_ToolLizenzId, _ToolVersion);
            if (updateUrl.Trim() != "")
            {
                InfoCenterManager _ICM = new InfoCenterManager();
                ResultItem _ri = new ResultItem();
                _ri.Category = mInitialize._Company;
                _ri.Title = "AcBlockLayerByAttributWert - Neue Version verfügbar";
                _ri.Uri = new Uri("http://www.vendor.example/");
                _ri.TooltipText = "Zur Installation klicken";
                _ri.IsFavorite = true;
                _ri.IsNew = true;

                // Clicking the balloon downloads and runs the update with the current tool id,
                // version and AutoCAD version.
                _ri.ResultClicked += new EventHandler<Autodesk.Internal.InfoCenter.ResultClickEventArgs>(_ri_ResultClicked);
                _ICM.PaletteManager.ShowBalloon(_ri);
            }
        }

        /// <summary>
        /// Überprüft, ob für das aktuelle Tool und die verwendete AutoCAD-Version Updates zur Verfügung stehen und zeigt gegebenenfalls einen Hinweis in der Taskleiste an.
        /// </summary>
        public static void ShowUpdateInfo(object _ICM)
        {
            // Starts at HKCU and becomes the key that the chosen value is written to.
            RegistryKey _reg = Registry.CurrentUser;
            bool _ShowUpdateInfo = true;

            // Lookup order: HKCU first, HKLM only when HKCU has no entry, and the default true
            // when neither has one. Example: HKCU lacks the value and HKLM holds "0", so
            // _ShowUpdateInfo becomes false and "0" is copied to HKCU.
            bool _regEntryExist = ShowUpdateInfoExist(Registry.CurrentUser, out _ShowUpdateInfo);
            if (!_regEntryExist)
            {
                _ShowUpdateInfo = true;
                _regEntryExist = ShowUpdateInfoExist(Registry.LocalMachine, out _ShowUpdateInfo);
                if (!_regEntryExist)
                {
                    // The failed HKLM lookup left the out value at false, so the default true is
                    // restored here.
                    _ShowUpdateInfo = true;
                }

                // Writes the chosen value to HKCU so the next call finds it there first.
                // CreateSubKey also opens keys that already exist.
                _reg = csExtensions._Registry.dtGetSubKey(_reg, "Software", true);
                _reg = _reg.CreateSubKey(_Company);
                _reg = _reg.CreateSubKey("Global");
                csExtensions._Registry.dtSetValue(_reg, "ShowUpdateInfo", _ShowUpdateInfo ? "1" : "0", RegistryValueKind.String);
            }

            if (_ShowUpdateInfo)
            {
                String updateUrl = Update.checkUpdate(_ToolLizenzId, _ToolVersion);
                if (updateUrl.Trim() != "")
                {
                    // The argument must be an InfoCenterManager; any other type makes this cast
                    // throw.
                    InfoCenterManager _IC = (InfoCenterManager)_ICM;
                    ResultItem _ri = new ResultItem();
                    _ri.Category = mInitialize._Company;
                    _ri.Title = "AcBlockLayerByAttributWert - Neue Version verfügbar";
                    _ri.Uri = new Uri("http://www.vendor.example/");
                    _ri.TooltipText = "Zur Installation klicken";
                    _ri.IsFavorite = true;
                    _ri.IsNew = true;

                    _ri.ResultClicked += new EventHandler<Autodesk.Internal.InfoCenter.ResultClickEventArgs>(_ri_ResultClicked);
                    _IC.PaletteManager.ShowBalloon(_ri);
                }
            }
        }

        /// <summary>
        /// Walks Software, then _Company, then Global below the given hive. It returns false with
        /// the out value false when a level or the value is missing, and true otherwise.
        /// </summary>
        private static bool ShowUpdateInfoExist(RegistryKey _reg, out bool _ShowUpdateInfo)
        {
            _ShowUpdateInfo = false;
            bool _regEntryExist = false;
            _reg = _reg.OpenSubKey("Software");
            if (csExtensions._Registry.dtSubKey_Exist(_reg, mInitialize._Company))
            {
                _reg = _reg.OpenSubKey(mInitialize._Company);
                if (csExtensions._Registry.dtSubKey_Exist(_reg, "Global"))
                {
                    _reg = _reg.OpenSubKey("Global");
                    if (csExtensions._Registry.dtValue_Exist(_reg, "ShowUpdateInfo"))
                    {
                        _regEntryExist = true;
                        // Only the string "1" counts as true; "0" or any other text gives false.
                        _ShowUpdateInfo = _reg.GetValue("ShowUpdateInfo").ToString() == "1";
                    }
                }
            }
            return _regEntryExist;
        }

        private static void _ri_ResultClicked(object sender, Autodesk.Internal.InfoCenter.ResultClickEventArgs e)
        {
            Update.loadAndExecuteUpdate(_ToolLizenzId, _ToolVersion, mInitialize._ToolName, mInitialize._AutoCADVersion);
        }

        /// <summary>
        /// Steuert den Ablauf der Lizenzprüfung
        /// </summary>
        public static void DoLicenseHandling()
        {
            RegistryKey _regHlpReadProductVersion = Registry.CurrentUser;
            string _RegistryProductRootKey = "";
            // Reflection picks RegistryProductRootKey where the host type has it and falls back to
            // MachineRegistryProductRootKey otherwise, so both kinds of host work.
            if (HostApplicationServices.Current.GetType().GetProperty("RegistryProductRootKey") != null)
            {
                _RegistryProductRootKey = (HostApplicationServices.Current.GetType().GetProperty("RegistryProductRootKey").GetValue(HostApplicationServices.Current, null)).ToString();
            }
            else // AtPreAC2007
            {
                _RegistryProductRootKey = (HostApplicationServices.Current.GetType().GetProperty("MachineRegistryProductRootKey").GetValue(HostApplicationServices.Current, null)).ToString();
            }
            // The key is opened under HKCU with write access.
            RegistryKey _regHlpReadRegistryProductRootKey = _regHlpReadProductVersion.OpenSubKey(_RegistryProductRootKey, true);
            // Unless the version holds the literal R##.### marker, it is rebuilt from the
            // second-to-last segment of the key path. Example: a key ending in
            // "\R18.1\ACAD-8001:409" gives "R18.1", which splits on '.' into "R18" and "1";
            // padding gives "R18" + "." + "100" = "R18.100". In the _BrICS case the split is on
            // 'x', so "V10x64" becomes "V10.000".
            if (mInitialize._AutoCADVersion != "R##.###")
            {
                bool _BrICS = _regHlpReadRegistryProductRootKey.Name.ToUpper().Contains("BRICSCAD");
                char[] _splitChar = new char[] { '.' };
                if (_BrICS)
                {
                    _splitChar = new char[] { 'x' };
                }
                string[] _RegistryKeySplitted = _regHlpReadRegistryProductRootKey.Name.Split(new char[] { '\\' });
                string[] _AcadVersionArray = _RegistryKeySplitted[_RegistryKeySplitted.Length - 2].Split(_splitChar);
                mInitialize._AutoCADVersion = (!_BrICS ? ((_AcadVersionArray[0]).PadLeft(3, '0') + "." + (_AcadVersionArray.Length == 1 ? "000" : (_AcadVersionArray[1]).PadRight(3, '0'))) : ((_AcadVersionArray[0]).PadLeft(3, '0') + ".000"));
            }
            // The target is a folder named after the tool and version under the local application
            // data folder, for example ending in "AcBlockLayerByAttributWert_R18.100\".
            string _LocalFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\";
            string _LocalTarget = _LocalFolder + "ZENVEVEX\\" + mInitialize._ToolName + "_" + mInitialize._AutoCADVersion + "\\";
            string _mypathdat = "mypath.dat";
            // The part below the local application data folder is split into segments, and each
            // segment is created one level at a time with CreateSubdirectory. This is skipped when
            // the target already exists.
            string _LocalPathExistence = _LocalTarget.Substring(_LocalFolder.Length);

            Assembly _myAssembly = Assembly.GetExecutingAssembly();
            string[] _LocalPathExistenceArray = _LocalPathExistence.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
            DirectoryInfo _DirInfo = new DirectoryInfo(_LocalFolder);
            if (!Directory.Exists(_LocalTarget))
            {
                foreach (string _Pathpart in _LocalPathExistenceArray)
                {
                    _DirInfo = _DirInfo.CreateSubdirectory(_Pathpart);
                }
            }
            try
            {
                // Records the loaded DLL path in mypath.dat in that folder. Write failures are
                // ignored, and licensing continues.
                File.WriteAllText(_LocalTarget + _mypathdat, _myAssembly.Location);
            }
            catch { }

            // A result of -1 skips the whole check and leaves _IsLizensiert as it was before.
            _ToolLizenzId = License.getToolId(mInitialize._ToolName, mInitialize._AutoCADVersion);
            if (_ToolLizenzId != -1)
            {
                mInitialize._IsLizensiert = License.checkLicense(mInitialize._ToolLizenzId, mInitialize._AutoCADVersion, mInitialize._ToolName);
                // The license type is tested again after updateLicense, and the reminder appears
                // only for a test license that is licensed while _ShowTestLizenzDialogs is on.
                if (LicenseInfo.licenseType.ToUpper() == "TESTLICENSE")
                {
                    License.updateLicense(mInitialize._ToolName, mInitialize._AutoCADVersion);
                    if ((LicenseInfo.licenseType.ToUpper() == "TESTLICENSE") &&
                        (_IsLizensiert) &&
                        (_ShowTestLizenzDialogs))
                        License.showTestLicenseReminder(mInitialize._ToolName, mInitialize._AutoCADVersion);
                }

                // When the check fails, doLicenseProcess sets the final license state.
                if (!mInitialize._IsLizensiert)
                {
                    mInitialize._IsLizensiert = License.doLicenseProcess(mInitialize._ToolName, mInitialize._AutoCADVersion);
                }
            }
        }
        #endregion Globale Funktionen
    }
}
