using System.IO;

namespace AcBlockLayerByAttributWert
{
    internal static class Logger
    {
        /// <summary>
        ///     Textdatei für Debug-Ausgaben
        /// </summary>
        private static readonly string _LogDatei = Path.Combine(Path.GetTempPath(), ToolMain.mInitialize._ToolName + "_Debug.txt");

        /// <summary>
        ///     Textdatei für Debug-Ausgaben leeren
        /// </summary>
        internal static void Clear()
        {
            File.WriteAllText(_LogDatei, "");
        }
    }
}
