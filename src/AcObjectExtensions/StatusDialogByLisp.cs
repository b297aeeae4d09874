using acMain;
using AcBlockLayerByAttributWert.ZENVEVEXOnlineServiceClient;
using AcBlockLayerByAttributWert.ToolMain;
using AcObjectExtensions.StatusDialog;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using _Editor = AcObjectExtensions._Editor;
using _Ribbon = AcObjectExtensions._Ribbon;
using Autodesk.AutoCAD.AcInfoCenterConn;

namespace AcObjectExtensions
{
    /// <summary>
    /// All SD_ methods share the one static _StatusDialog from acMain. Each _myInit replaces it
    /// without closing the previous window.
    /// </summary>
    class StatusDialogByLisp : acMain.acMain
    {
        #region Globale Funktionen

        /// <summary>
        /// The database, document and editor statics are refreshed together with the new dialog.
        /// </summary>
        internal static void _myInit(string _DialogTitle, string _Title, string _tabTitle)
        {
            _db = HostApplicationServices.WorkingDatabase;
            _doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            _ed = _doc.Editor;

            _StatusDialog = new StatusDialog.StatusWindow(_DialogTitle, _Title, _tabTitle);
        }

        internal static void _myInit(List<string> _StatusEntries)
        {
            _db = HostApplicationServices.WorkingDatabase;
            _doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            _ed = _doc.Editor;

            // The window title is always _ApplicationNameDisplayed, and the entries are added in
            // list order.
            _StatusDialog = new StatusDialog.StatusWindow(mInitialize._ApplicationNameDisplayed);
            foreach (string _StatusEntry in _StatusEntries)
            {
                _StatusDialog.AddItem(_StatusEntry);
            }
        }

        internal static void _myInit(Dictionary<string, int> _StatusEntries)
        {
            _db = HostApplicationServices.WorkingDatabase;
            _doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            _ed = _doc.Editor;

            // Each entry is added with its int value from the dictionary.
            _StatusDialog = new StatusDialog.StatusWindow(mInitialize._ApplicationNameDisplayed);
            foreach (KeyValuePair<string, int> _StatusEntry in _StatusEntries)
            {
                _StatusDialog.AddItem(_StatusEntry.Key, _StatusEntry.Value);
            }
        }

        /// <summary>
        /// Ruft den StatusDialog auf.
        /// </summary>
        /// <param name="_DialogTitle">Fenstertitel</param>
        /// <param name="_Title">Überschrift im Dialog</param>
        /// <param name="_tabTitle">Ribbontitel</param>
        /// <returns>Wahr, falls es geklappt hat, Falsch im Fehlerfalle</returns>
        internal static bool SD_Initialize(string _DialogTitle, string _Title, string _tabTitle)
        {
            // Any exception while creating or showing the dialog makes this return false.
            try
            {
                _myInit(_DialogTitle, _Title, _tabTitle);
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_StatusDialog);
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Ruft den StatusDialog auf.
        /// </summary>
        /// <param name="_Items">Liste mit den Einträgen für die ToDo-Liste links im Dialog.</param>
        /// <returns>Wahr, falls es geklappt hat, Falsch im Fehlerfalle</returns>
        internal static bool SD_Initialize(List<string> _Items)
        {
            try
            {
                _myInit(_Items);
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_StatusDialog);
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Fügt in den StatusDialog oder falls er nicht vorhanden ist, erstellt ihn (neuer Dialog) eine Liste von Einträgen ein.
        /// </summary>
        /// <param name="_Items">Liste mit Einträgen</param>
        /// <returns>Wahr, falls es geklappt hat, Falsch im Fehlerfalle</returns>
        internal static bool SD_AddItem(List<string> _Items)
        {
            // This always returns true. A failed single item does not stop the loop or change the
            // result.
            foreach (string _Item in _Items)
            {
                SD_AddItem(_Item);
            }
            return true;
        }

        /// <summary>
        /// Fügt in den StatusDialog oder falls er nicht vorhanden ist, erstellt ihn (neuer Dialog) einen neuen Eintrag ein.
        /// </summary>
        /// <param name="_Item">aktuelle Bezeichnung (rechts im Dialog)</param>
        /// <returns>Wahr, falls es geklappt hat, Falsch im Fehlerfalle</returns>
        internal static bool SD_AddItem(string _Item)
        {
            // falls der Dialog nicht existiert, starten...
            if ((_StatusDialog != null) && (!_StatusDialog.IsDisposed))
            {
                // A live dialog gets the item appended. When it is null or disposed, a new dialog
                // is opened with this item as its only entry.
                _StatusDialog.AddItem(_Item);
                return true;
            }
            else
            {
                try
                {
                    _myInit(new List<string>() { _Item });
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_StatusDialog);
                    return true;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Setzt den StatusDialog auf den nächsten Balken.
        /// </summary>
        /// <param name="_EndWithError">Wahr, falls der vorige Schritt des StatusDialog nicht erfolgreich beendet wurde.</param>
        /// <returns>Wahr, falls es geklappt hat, Falsch im Fehlerfalle</returns>
        internal static bool SD_PerformStep(bool _EndWithError)
        {
            // Returns false when there is no live dialog, so the caller can tell that no step was
            // performed.
            if ((_StatusDialog != null) && (!_StatusDialog.IsDisposed))
            {
                _StatusDialog.PerformStep(_EndWithError);
                return true;
            }
            return false;
        }

        /// <summary>
        /// _Closing true closes and disposes the window. False only calls Finish, which leaves the
        /// window open. Returns false when there is no live dialog.
        /// </summary>
        internal static bool SD_Close(bool _Closing)
        {
            if ((_StatusDialog != null) && (!_StatusDialog.IsDisposed))
            {
                if (_Closing)
                {
                    _StatusDialog.Close();
                    _StatusDialog.Dispose();
                }
                else
                {
                    _StatusDialog.Finish();
                }
                return true;
            }
            return false;
        }
        #endregion Globale Funktionen

    }
}
