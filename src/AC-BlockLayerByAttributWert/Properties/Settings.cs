/*
 * Keeps the tool's two per-user settings, the configuration file path and the accepted license
 * key, through .NET application settings. Both default to an empty string and persist only when
 * Save is called, as License does after storing a key.
 */
namespace AcBlockLayerByAttributWert.Properties
{
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, wrapped by Synchronized so that access from several threads is
        /// serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        ///     Pfad der Konfigurationsdatei; leer: AcBlockLayerByAttributWert.xml neben der DLL
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string KonfigurationsDatei
        {
            get
            {
                return ((string)(this["KonfigurationsDatei"]));
            }
            set
            {
                this["KonfigurationsDatei"] = value;
            }
        }

        /// <summary>
        ///     Der vom Lizenzserver angenommene Lizenzschlüssel
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LizenzKey
        {
            get
            {
                return ((string)(this["LizenzKey"]));
            }
            set
            {
                this["LizenzKey"] = value;
            }
        }
    }
}
