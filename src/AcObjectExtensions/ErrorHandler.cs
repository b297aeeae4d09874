using System;
using Autodesk.AutoCAD.ApplicationServices;

namespace AcMain
{
    internal static class ErrorHandler
    {
        /// <summary>
        ///     Gibt den Fehler im Editor des aktiven Dokuments aus
        /// </summary>
        internal static void PrintError(Exception _ex)
        {
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nFehler: " + _ex.Message);
        }
    }
}
