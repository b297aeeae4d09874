using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace frmsExtensions
{
    public enum StandardFileExtensions
    {
        AutoCADDrawing
    }

    public static class StandardDialogs
    {
        /// <summary>
        /// Lässt eine Datei wählen, beginnend im Ordner der Assembly (falls angegeben).
        /// </summary>
        /// <returns>Pfad der gewählten Datei oder null</returns>
        public static string dtOpenFileDialog(Assembly _Assembly, StandardFileExtensions _Extension)
        {
            using (var dlg = new OpenFileDialog { Filter = "AutoCAD-Zeichnung (*.dwg)|*.dwg" })
            {
                if (_Assembly != null)
                    dlg.InitialDirectory = Path.GetDirectoryName(_Assembly.Location);
                return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
            }
        }
    }
}
