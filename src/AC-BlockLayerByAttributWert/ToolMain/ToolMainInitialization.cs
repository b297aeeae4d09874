/*
 * Sets up the tool when AutoCAD loads it. Initialize takes the application name and folder from
 * the assembly info, registers demand-loading entries, and either marks the tool licensed or shows
 * a license worker. It then builds the command list, echoes a banner to the command line, and
 * appends the load folder to TRUSTEDPATHS when it is missing. Ribbon buttons are added later, on
 * an Idle event that finds an active document, and that handler unsubscribes itself once the
 * buttons are made. Terminate releases the license usage with the tool id and AutoCAD version held
 * in static fields, which acMain.DoLicenseHandling can overwrite.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using System.Reflection;
using Microsoft.Win32;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using AcBlockLayerByAttributWert.AssemblyInfo;
using AcBlockLayerByAttributWert.ZENVEVEXOnlineServiceClient;
using Autodesk.AutoCAD.AcInfoCenterConn;
using System.Windows.Forms;

namespace AcBlockLayerByAttributWert.ToolMain
{
    /// <summary>
    /// Its static fields are shared with derived classes such as acMain, which read the tool name,
    /// version and license state defined here.
    /// </summary>
    public class mInitialize : IExtensionApplication
    {
        #region Meine Variablen
        protected const string _Company = "Beispiel Software AG";
        protected const string _ApplicationNameDisplayed = "ZENVEVEX-BlockLayerByAttributWert - Blocklayer in Abhängigkeit eines Attributwertes zuweisen";
        /// <summary>
        /// Passed to the License and Update calls together with _AutoCADVersion, and used as the
        /// suffix of the license-info command name.
        /// </summary>
        public const string _ToolName = "AcBlockLayerByAttributWert";
        public const bool IsFreeware = false;
        public const string _ToolVersion = "0";
        /// <summary>
        /// When true, DoLicenseHandling shows the test-license reminder for a test license that
        /// checks out as licensed.
        /// </summary>
        public const bool _ShowTestLizenzDialogs = true;

        /// <summary>
        /// Tab and panel that Application_Idle puts the ribbon buttons into.
        /// </summary>
        private const string _RibbonTabName = "CALVEREX-Tools";
        private const string _RibbonPanelName = "ProgrammKategorie";


        protected static string ApplicationName = "",
            ApplicationLocation = "",
            ApplicationFilenBaseName = "";
        /// <summary>
        /// Handed to RegistryUpdate.CreateDemandLoadingEntries as the global commands, local
        /// commands and command groups.
        /// </summary>
        protected static List<string> CommandsGlobal = new List<string>(),
            CommandsLocal = new List<string>(),
            CommandGroups = new List<string>();

        /// <summary>
        /// Static and only appended to, so each Initialize call adds the command load messages and
        /// a separator line to whatever is already there.
        /// </summary>
        private static List<string> _CommandsDisplayed = new List<string>();

        /// <summary>
        /// Starts at 1 and is replaced in DoLicenseHandling by License.getToolId, which can return
        /// -1; the update checks and Terminate read it. Being volatile, each read sees the latest
        /// write from any thread.
        /// </summary>
        protected static volatile int _ToolLizenzId = 1;
        public static volatile string _AutoCADVersion = "";
        /// <summary>
        /// _LizenzInProgress is set while the license worker is shown; _IsLizensiert holds the
        /// result of the machine-ID shortcut or of the license check.
        /// </summary>
        public static volatile bool _LizenzInProgress = false,
            _IsLizensiert = false;
        #endregion Meine Variablen


        #region Autocad-Variablen

        /// <summary> 
        /// Autocad-Interfaces/Variablen
        /// </summary> 
        protected static Database _db = null;
        protected static Document _doc = null;
        protected static Editor _ed = null;

        #endregion Autocad-Variablen


        /// <summary>
        /// Kept in a field so that the same delegate instance can later be removed from
        /// Application.Idle.
        /// </summary>
        private EventHandler _Application_Idle;

        private List<CommandInfo> _commands = new List<CommandInfo>();


        public void Initialize()
        {
            // Fills in a default only when no version is known yet, so a value set earlier stays.
            if (_AutoCADVersion == "")
                _AutoCADVersion = "R18.100";

            // Textdatei für Debug-Ausgaben leeren
            Logger.Clear();
            LanguageHandling.SetCurrentLanguageRessources();

            AssemblyInfo.AssemblyInfo m_info = new AssemblyInfo.AssemblyInfo();
            ApplicationName = m_info.Title;
            ApplicationLocation = m_info.Folder;
            ApplicationFilenBaseName = m_info.FileBaseName;
            // The DLL path is built by plain concatenation of folder, base name and ".dll".
            RegistryUpdate.CreateDemandLoadingEntries(ApplicationName, ApplicationLocation + ApplicationFilenBaseName + ".dll", CommandsGlobal, CommandsLocal, CommandGroups, 2, true);
            // generateMachineID is called once for each comparison. A match with either fixed ID
            // marks the tool licensed without any dialog; otherwise a LicenseWorker bound to a new
            // InfoCenterManager is shown and _LizenzInProgress flags the running check.
            if ((License.generateMachineID() == "MACHINE-ID-PLACEHOLDER-1") ||
                (License.generateMachineID() == "MACHINE-ID-PLACEHOLDER-2"))
            {
                _IsLizensiert = true;
            }
            else
            {
                LicenseWorker lw = new LicenseWorker(new InfoCenterManager());
                _LizenzInProgress = true;
                lw.Show();
            }

            _commands = new List<CommandInfo>();
            // Only this command has CreateRibbonButton set to true and an icon, so it is the only
            // one that gets a ribbon button in Application_Idle.
            _commands.Add(new CommandInfo(commands.cmdAcBlockLayerByAttributWert, commands.cmdAcBlockLayerByAttributWert_Description, true, Properties.Resources.cmdIcon));
            _commands.Add(new CommandInfo(commands.cmdAcBlockLayerByAttributWertStandardConfig, commands.cmdAcBlockLayerByAttributWertStandardConfig_Description, false));
            // Gives a command name such as "LizenzInfo-AcBlockLayerByAttributWert".
            _commands.Add(new CommandInfo("LizenzInfo-" + mInitialize._ToolName, "Lizenzinformationen anzeigen", false));
            _commands.Add(new CommandInfo(commands.cmdAcBlockLayerByAttributWertUnregister, commands.cmdAcBlockLayerByAttributWertUnregister_Description, false));

            foreach (CommandInfo c in _commands)
                _CommandsDisplayed.Add(c.LoadMessage);


            _CommandsDisplayed.Add("-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");


            // Expects an active document at load time. These locals serve only for the banner
            // output.
            Document _doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor _ed = _doc.Editor;
            _ed.WriteMessage("\n-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
            _ed.WriteMessage("\n" + _Company);
            _ed.WriteMessage("\n" + mInitialize._ApplicationNameDisplayed);
            foreach (string _c in _CommandsDisplayed)
                _ed.WriteMessage("\n" + _c);
            _ed.WriteMessage("\n-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");

            #region Autocad-Testpfad hinzufügen, falls noch nicht gesetzt
            try
            {
                // A null result skips the step, and any exception is swallowed, so loading carries
                // on either way.
                if (Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("TRUSTEDPATHS") != null)
                {
                    String ApplicationWithBackslash = mInitialize.ApplicationLocation;
                    // Both sides end in a backslash and are compared in upper case. For example,
                    // the entry "c:\tools" and the folder "C:\Tools" both become "C:\TOOLS\" and
                    // match.
                    ApplicationWithBackslash += ApplicationWithBackslash.EndsWith(@"\") ? "" : @"\";
                    String CommandWithBackslash;
                    String sTP = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("TRUSTEDPATHS").ToString().ToUpper();
                    String[] sTPArray = sTP.Split(new Char[] { ';' });
                    Boolean gtPathVorhanden = false;
                    foreach (String s in sTPArray)
                    {
                        CommandWithBackslash = s.EndsWith(@"\") ? s : s + @"\";
                        if (CommandWithBackslash == ApplicationWithBackslash.ToUpper())
                        {
                            gtPathVorhanden = true;
                            break;
                        }
                    }
                    if (!gtPathVorhanden)
                    {
                        // sTP is the upper-cased setting, so the whole value is written back in
                        // upper case, with the folder appended after a ';' as it is. Example:
                        // "C:\A" becomes "C:\A;C:\Tools\".
                        sTP += sTP.EndsWith(";") ? "" : ";";
                        sTP += ApplicationWithBackslash;
                        Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("TRUSTEDPATHS", sTP);
                    }
                }
            }
            catch { }
            #endregion Autocad-Testpfad hinzufügen, falls noch nicht gesetzt

            _Application_Idle = new EventHandler(Application_Idle);
            Autodesk.AutoCAD.ApplicationServices.Application.Idle += _Application_Idle;
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            // Idle fires repeatedly; with no active document the handler returns and stays
            // subscribed for the next Idle event.
            Document _doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (_doc == null) return;
            Editor _ed = _doc.Editor;
            _ed.WriteMessage("\n-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
            Assembly _myAssembly = Assembly.GetExecutingAssembly();
            try
            {
                foreach (CommandInfo _ci in _commands)
                {
                    if (_ci.CreateRibbonButton)
                    {
                        AcObjectExtensions._Ribbon.dtAddRibbonButton(_myAssembly, _RibbonTabName, _RibbonPanelName, _ci.Name, _ci.Command, _ci.Description, _ci.ImageData);
                        _ed.WriteMessage("\nRibbon-Button erzeugt für: " + _ci.Name);
                    }
                }
                _ed.WriteMessage("\n-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
                // Unsubscribing happens only after the loop finishes. If dtAddRibbonButton throws,
                // the catch swallows the exception and the handler stays attached, so the next
                // Idle event runs the loop again.
                Autodesk.AutoCAD.ApplicationServices.Application.Idle -= _Application_Idle;
            }
            catch { }
        }


        public void Terminate()
        {
            // Uses the tool id and version as last set, which may be the initial id 1 if
            // DoLicenseHandling never ran.
            License.terminateLicenseUsage(mInitialize._ToolLizenzId, mInitialize._ToolName, mInitialize._AutoCADVersion);
        }
    }
}
