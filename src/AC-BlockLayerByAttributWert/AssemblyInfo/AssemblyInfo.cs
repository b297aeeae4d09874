using System.IO;
using System.Reflection;

namespace AcBlockLayerByAttributWert.AssemblyInfo
{
    /// <summary>
    ///     Titel, Ordner und Dateiname (ohne Endung) der Assembly
    /// </summary>
    public class AssemblyInfo
    {
        private Assembly _Assembly = Assembly.GetExecutingAssembly();

        public string Title
        {
            get
            {
                return ((AssemblyTitleAttribute)_Assembly.GetCustomAttribute(typeof(AssemblyTitleAttribute))).Title;
            }
        }

        public string Folder
        {
            get
            {
                return Path.GetDirectoryName(_Assembly.Location) + Path.DirectorySeparatorChar;
            }
        }

        public string FileBaseName
        {
            get
            {
                return Path.GetFileNameWithoutExtension(_Assembly.Location);
            }
        }
    }
}
