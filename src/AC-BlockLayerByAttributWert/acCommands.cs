/*
 * Registers four AutoCAD commands: running the tool, creating a standard configuration, showing
 * license information for this machine, and removing the demand-loading registry entries. The
 * first two commands first pass through LizenzVorhanden, which reads the license state flags held
 * in mInitialize. When the check refuses, LizenzVorhanden writes the reason to the command line.
 * The other two commands run without that check. The messages written here go to the editor of
 * whichever document is active at the time.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using AcBlockLayerByAttributWert.CyveLio;
using AcBlockLayerByAttributWert.Lizenz;
using AcBlockLayerByAttributWert.Resources;
using AcBlockLayerByAttributWert.ToolMain;
using AcBlockLayerByAttributWert.ZENVEVEXOnlineServiceClient;

namespace AcBlockLayerByAttributWert
{
    /// <summary>
    ///     Die Befehle des Tools
    /// </summary>
    public class acCommands
    {
        [CommandMethod("AcBlockLayerByAttributWert")]
        public void cmdAcBlockLayerByAttributWert()
        {
            if (LizenzVorhanden())
            {
                Tool.RunTool(true, false);
            }
        }

        [CommandMethod("AcBlockLayerByAttributWertStandardConfig")]
        public void cmdAcBlockLayerByAttributWertStandardConfig()
        {
            if (LizenzVorhanden())
            {
                ConfigTemplate.StandardConfigErstellen(Editor);
            }
        }

        /// <summary>
        /// The command name is built from mInitialize._ToolName inside an attribute, so that value
        /// has to be a compile-time constant.
        /// </summary>
        [CommandMethod("LizenzInfo-" + mInitialize._ToolName)]
        public void cmdLizenzInfo()
        {
            string _MachineId = License.generateMachineID();
            Editor.WriteMessage("\n" + string.Format(CommonRes.MaschinenId, _MachineId));
            // Asks the license service for this machine's entries, sending the tool name and
            // AutoCAD version with the machine id; a null answer and an empty dictionary are both
            // reported as no license.
            Dictionary<string, string> _Info = ((ICyveLio)new CyveLioClient()).getLicenseInfoByMachineId(_MachineId, mInitialize._ToolName, mInitialize._AutoCADVersion);
            if (_Info == null || _Info.Count == 0)
            {
                Editor.WriteMessage("\n" + CommonRes.KeineLizenz);
                return;
            }
            foreach (KeyValuePair<string, string> _Eintrag in _Info)
            {
                Editor.WriteMessage("\n" + string.Format(CommonRes.LizenzInfoEintrag, _Eintrag.Key, _Eintrag.Value));
            }
        }

        [CommandMethod("AcBlockLayerByAttributWertUnregister")]
        public void cmdAcBlockLayerByAttributWertUnregister()
        {
            // The assembly title is both the name whose demand-loading entries are removed and the
            // name echoed in the message.
            string _Name = new AssemblyInfo.AssemblyInfo().Title;
            RegistryUpdate.RemoveDemandLoadingEntries(_Name);
            Editor.WriteMessage("\n" + string.Format(Res.Deregistriert, _Name));
        }

        /// <summary>
        /// Looked up anew on each access, so output follows the document that is active at that
        /// moment.
        /// </summary>
        private static Editor Editor
        {
            get
            {
                return Application.DocumentManager.MdiActiveDocument.Editor;
            }
        }

        /// <summary>
        ///     Lizenzprüfung der Tool-Befehle: meldet, wenn sie noch läuft oder keine Lizenz vorhanden ist
        /// </summary>
        private static bool LizenzVorhanden()
        {
            // A license check still in progress refuses the command even if _IsLizensiert is
            // already set, because this test comes first and its message wins.
            if (mInitialize._LizenzInProgress)
            {
                Editor.WriteMessage("\n" + CommonRes.LizenzpruefungLaeuft);
                return false;
            }
            if (!mInitialize._IsLizensiert)
            {
                Editor.WriteMessage("\n" + CommonRes.KeineLizenz);
                return false;
            }
            return true;
        }
    }
}
