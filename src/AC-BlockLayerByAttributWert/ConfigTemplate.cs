/*
 * Holds the named configurations that map a block name and an attribute tag to value-to-layer
 * pairs, and reads and writes them as one XML list at the path from the settings. Laden returns an
 * empty list when the file is missing, and SelectConfig reports that with a hint at the command
 * that writes the standard configuration. StandardConfigErstellen writes that default only when no
 * file exists yet. SelectConfig returns a single configuration directly and asks by name when
 * there are several.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using AcBlockLayerByAttributWert.Resources;
using AcBlockLayerByAttributWert.ToolMain;
using AcObjectExtensions;
using csExtensions;

namespace AcBlockLayerByAttributWert
{
    /// <summary>
    ///     Eine benannte Konfiguration: welche Blöcke nach welchem Attributwert auf welchen Layer kommen
    /// </summary>
    public class ConfigTemplate
    {
        public string Name { get; set; }
        /// <summary>
        /// Initialized so that a new configuration starts with an empty list rather than null.
        /// </summary>
        public List<BlockAttributLayerZuordnung> BlockZuordnungDefinition { get; set; } = new List<BlockAttributLayerZuordnung>();

        /// <summary>
        ///     Pfad der Konfigurationsdatei aus den Einstellungen; leer: AcBlockLayerByAttributWert.xml neben der DLL
        /// </summary>
        internal static string Dateipfad
        {
            get
            {
                string _Pfad = Properties.Settings.Default.KonfigurationsDatei;
                // Read on every access, so a changed setting takes effect at the next load or
                // save.
                return _Pfad != "" ? _Pfad : Path.Combine(new AssemblyInfo.AssemblyInfo().Folder, mInitialize._ToolName + ".xml");
            }
        }

        internal static List<ConfigTemplate> Laden()
        {
            // A missing file is not an error, but an unreadable or malformed file makes
            // Deserialize throw.
            if (!File.Exists(Dateipfad))
            {
                return new List<ConfigTemplate>();
            }
            using (FileStream _fs = File.OpenRead(Dateipfad))
            {
                return (List<ConfigTemplate>)new XmlSerializer(typeof(List<ConfigTemplate>)).Deserialize(_fs);
            }
        }

        internal static void Speichern(List<ConfigTemplate> _Configs)
        {
            // File.Create replaces any existing file completely, so the list passed in becomes the
            // whole content.
            using (FileStream _fs = File.Create(Dateipfad))
            {
                new XmlSerializer(typeof(List<ConfigTemplate>)).Serialize(_fs, _Configs);
            }
        }

        /// <summary>
        ///     Die Standardkonfiguration: ein Block, ein Attribut, zwei Werte
        /// </summary>
        internal static ConfigTemplate StandardConfig()
        {
            ConfigTemplate _Config = new ConfigTemplate() { Name = "Standard" };
            BlockAttributLayerZuordnung _BAZ = new BlockAttributLayerZuordnung() { BlockName = "Leuchte", AttributTAG = "STATUS" };
            _BAZ.LayerZuWerten.Add(new WertLayerZuordnung() { Wert = "Bestand", Layer = "Leuchte_Bestand" });
            _BAZ.LayerZuWerten.Add(new WertLayerZuordnung() { Wert = "Neu", Layer = "Leuchte_Neu" });
            _Config.BlockZuordnungDefinition.Add(_BAZ);
            return _Config;
        }

        /// <summary>
        ///     Schreibt die Standardkonfiguration, falls noch keine Konfigurationsdatei vorhanden ist, und sagt, wo sie steht
        /// </summary>
        internal static void StandardConfigErstellen(Editor _ed)
        {
            // An existing file is never overwritten, even if it holds no configuration.
            if (File.Exists(Dateipfad))
            {
                _ed.WriteMessage("\n" + string.Format(Res.KonfigurationVorhanden, Dateipfad));
                return;
            }
            Speichern(new List<ConfigTemplate>() { StandardConfig() });
            _ed.WriteMessage("\n" + string.Format(Res.KonfigurationErstellt, Dateipfad));
        }

        /// <summary>
        ///     Liest die Konfigurationen und lässt bei mehreren eine wählen
        /// </summary>
        /// <returns>die gewählte Konfiguration, null ohne Konfiguration oder bei Abbruch</returns>
        public static ConfigTemplate SelectConfig(Editor _ed)
        {
            List<ConfigTemplate> _Configs = Laden();
            if (_Configs.Count == 0)
            {
                _ed.WriteMessage("\n" + string.Format(Res.KeineKonfiguration, Dateipfad, commands.cmdAcBlockLayerByAttributWertStandardConfig));
                return null;
            }
            // A single configuration is used without asking.
            if (_Configs.Count == 1)
            {
                return _Configs[0];
            }

            List<string> _Namen = _Configs.ConvertAll(_c => _c.Name);
            PromptResult _pr = _ed.dtGetKeyword(_Namen, "\n" + Res.KonfigurationWaehlen);
            if (_pr.Status != PromptStatus.OK)
            {
                return null;
            }
            // The answer is looked up in the keyword form of the names, and its position is taken
            // as the position in _Configs. This relies on both lists keeping the same order.
            return _Configs[_Namen.dtToKeywordList().IndexOf(_pr.StringResult)];
        }
    }

    /// <summary>
    /// One rule of a configuration: which block, by the value of which attribute, goes to which
    /// layer.
    /// </summary>
    public class BlockAttributLayerZuordnung
    {
        public string BlockName { get; set; }
        public string AttributTAG { get; set; }
        public List<WertLayerZuordnung> LayerZuWerten { get; set; } = new List<WertLayerZuordnung>();
    }

    public class WertLayerZuordnung
    {
        public string Wert { get; set; }
        public string Layer { get; set; }

        /// <summary>
        /// Not written to or read from XML, so after Laden it holds the default ObjectId until it
        /// is set at run time.
        /// </summary>
        [XmlIgnore]
        public ObjectId LayerID { get; set; }
    }
}
