/*
 * Wraps the calls to the license server client: registering the tool, checking and activating a
 * license, switching to a test key, ending a license use and looking up an update. Each server
 * call sits in a try block, so a failure becomes a fallback result (-1, false or an empty string)
 * or is ignored. The exception is loadAndExecuteUpdate, where the download and start can throw. An
 * accepted key is kept in Settings.LizenzKey and saved, and the license type last read is held in
 * LicenseInfo.licenseType. LicenseWorker runs the license handling and the update notice, then
 * clears mInitialize._LizenzInProgress.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using AcBlockLayerByAttributWert.CyveLio;
using AcBlockLayerByAttributWert.Lizenz;
using AcBlockLayerByAttributWert.Properties;
using Autodesk.AutoCAD.AcInfoCenterConn;
using frmsExtensions;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace AcBlockLayerByAttributWert.ZENVEVEXOnlineServiceClient
{
    /// <summary>
    /// Lizenzprüfung über den Lizenzserver; ist er nicht erreichbar, gilt die ablehnende Antwort
    /// </summary>
    public static class License
    {
        /// <summary>
        /// Stabile Maschinen-ID: MD5 aus Rechner- und Domänenname (hexadezimal, Großbuchstaben)
        /// </summary>
        public static string generateMachineID()
        {
            // The separator keeps the machine and domain names apart, so "AB"+"C" and "A"+"BC"
            // hash differently. Removing BitConverter's dashes leaves 32 hex digits.
            using (MD5 _md5 = MD5.Create())
                return BitConverter.ToString(_md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserDomainName))).Replace("-", "");
        }

        public static int getToolId(string _toolName, string _acadVersion)
        {
            try
            {
                ICyveLio _client = new CyveLioClient();
                // Any failure, such as an unreachable server, returns -1 instead of an id.
                return _client.registerTool(_toolName, _acadVersion);
            }
            catch { return -1; }
        }

        public static bool checkLicense(int _toolId, string _acadVersion, string _toolName)
        {
            string _machineId = generateMachineID();
            try
            {
                ICyveLio _client = new CyveLioClient();
                // The license type is read after the check, and an exception from either call
                // returns false.
                bool _executable = _client.isExecutable(_machineId, Environment.MachineName, Environment.UserDomainName, Environment.OSVersion.ToString(), Settings.Default.LizenzKey);
                readLicenseInfo(_client, _machineId, _toolName, _acadVersion);
                return _executable;
            }
            catch { return false; }
        }

        public static void updateLicense(string _toolName, string _acadVersion)
        {
            string _machineId = generateMachineID();
            try
            {
                ICyveLio _client = new CyveLioClient();
                string _key = _client.getActiveTestLicenseKey(_machineId, Settings.Default.LizenzKey);
                // Only a non-empty key from the server replaces the stored one, and it is saved at
                // once.
                if (!string.IsNullOrEmpty(_key))
                {
                    Settings.Default.LizenzKey = _key;
                    Settings.Default.Save();
                    readLicenseInfo(_client, _machineId, _toolName, _acadVersion);
                }
            }
            catch { }
        }

        public static void showTestLicenseReminder(string _toolName, string _acadVersion)
        {
            MessageBox.Show(string.Format(CommonRes.TestlizenzHinweis, _toolName), _toolName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Fragt einen Lizenzschlüssel ab und lässt ihn vom Lizenzserver aktivieren; ein angenommener Schlüssel wird behalten
        /// </summary>
        public static bool doLicenseProcess(string _toolName, string _acadVersion)
        {
            string _key = null;
            // The box starts with the stored key. Cancel leaves _key null, and an emptied box also
            // yields null; both end with false.
            using (Editbox _box = new Editbox(CommonRes.LizenzschluesselTitel, CommonRes.LizenzschluesselPrompt, Settings.Default.LizenzKey))
                if (Application.ShowModalDialog(_box) == DialogResult.OK)
                    _key = _box.Result;
            if (string.IsNullOrWhiteSpace(_key))
                return false;

            // Trimmed so that the server and the settings get the same key without surrounding
            // blanks.
            _key = _key.Trim();
            bool _activated;
            try
            {
                ICyveLio _client = new CyveLioClient();
                _activated = _client.activateLicense(generateMachineID(), Environment.MachineName, Environment.UserDomainName, Environment.OSVersion.ToString(), _key);
            }
            catch { _activated = false; }

            if (_activated)
            {
                Settings.Default.LizenzKey = _key;
                Settings.Default.Save();
            }
            else
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + CommonRes.LizenzschluesselAbgelehnt);
            return _activated;
        }

        public static void terminateLicenseUsage(int _toolId, string _toolName, string _acadVersion)
        {
            try
            {
                ICyveLio _client = new CyveLioClient();
                _client.killLicenseUsage(_toolId.ToString(), _toolName, _acadVersion, generateMachineID(), Settings.Default.LizenzKey);
            }
            catch { }
        }

        private static void readLicenseInfo(ICyveLio _client, string _machineId, string _toolName, string _acadVersion)
        {
            string _type;
            // A missing licenseType entry resets the cached type to an empty string rather than
            // keeping the old one.
            LicenseInfo.licenseType = _client.getLicenseInfoByMachineId(_machineId, _toolName, _acadVersion).TryGetValue("licenseType", out _type) ? _type : "";
        }
    }

    public static class LicenseInfo
    {
        public static string licenseType = "";
    }

    /// <summary>
    /// Lizenzprüfung und Update-Hinweis nach dem Laden des Tools
    /// </summary>
    public class LicenseWorker
    {
        private InfoCenterManager _ICM;

        public LicenseWorker(InfoCenterManager _icm)
        {
            _ICM = _icm;
        }

        public void Show()
        {
            acMain.acMain.DoLicenseHandling();
            acMain.acMain.ShowUpdateInfo(_ICM);
            AcBlockLayerByAttributWert.ToolMain.mInitialize._LizenzInProgress = false;
        }
    }

    public static class Update
    {
        public static string checkUpdate(int _id, string _version)
        {
            try
            {
                ICyveLio _client = new CyveLioClient();
                // A null location from the server becomes "", which loadAndExecuteUpdate treats as
                // no update.
                return _client.getUpdateLocation(_id, _version) ?? "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Lädt das Update in den Temp-Ordner und startet es
        /// </summary>
        public static void loadAndExecuteUpdate(int _id, string _version, string _name, string _acadVersion)
        {
            string _location = checkUpdate(_id, _version);
            if (_location.Trim() == "")
                return;

            // The file name comes from the URL path only, so a query string never reaches it. A
            // path ending in /dl/setup.exe gives setup.exe in the temp folder, replacing any file
            // of that name.
            string _file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(_location).AbsolutePath));
            using (WebClient _wc = new WebClient())
                _wc.DownloadFile(_location, _file);
            // Starting through the shell lets the file's association decide how it runs.
            Process.Start(_file);
        }
    }
}
