/*
 * Writes and removes the current user's demand-loading entry for the tool under the AutoCAD
 * product key. The entry is one subkey per given name holding a description, load flags, the
 * loader path, a managed flag, and Commands and Groups subkeys.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;

namespace AcBlockLayerByAttributWert
{
    /// <summary>
    ///     Einträge für das automatische Laden (Demand Loading) unter HKCU\&lt;RegistryProductRootKey&gt;\Applications
    /// </summary>
    internal static class RegistryUpdate
    {
        private static string ApplicationsKey
        {
            get
            {
                return HostApplicationServices.Current.RegistryProductRootKey + @"\Applications";
            }
        }

        internal static void CreateDemandLoadingEntries(string _Name, string _DllPath, List<string> _CommandsGlobal, List<string> _CommandsLocal,
            List<string> _CommandGroups, int _LoadCtrls, bool _Managed)
        {
            // CreateSubKey also opens an existing key, so values are overwritten, but command or
            // group names from an earlier registration remain.
            using (RegistryKey _App = Registry.CurrentUser.CreateSubKey(ApplicationsKey + @"\" + _Name))
            {
                _App.SetValue("DESCRIPTION", _Name, RegistryValueKind.String);
                _App.SetValue("LOADCTRLS", _LoadCtrls, RegistryValueKind.DWord);
                _App.SetValue("LOADER", _DllPath, RegistryValueKind.String);
                _App.SetValue("MANAGED", _Managed ? 1 : 0, RegistryValueKind.DWord);

                using (RegistryKey _Commands = _App.CreateSubKey("Commands"))
                {
                    for (int i = 0; i < _CommandsGlobal.Count; i++)
                    {
                        // Each global name is paired with the local name at the same index,
                        // falling back to the global name. Globals A and B with local a give A=a
                        // and B=B, and any extra local names are ignored.
                        _Commands.SetValue(_CommandsGlobal[i], i < _CommandsLocal.Count ? _CommandsLocal[i] : _CommandsGlobal[i], RegistryValueKind.String);
                    }
                }
                using (RegistryKey _Groups = _App.CreateSubKey("Groups"))
                {
                    foreach (string _Group in _CommandGroups)
                    {
                        _Groups.SetValue(_Group, _Group, RegistryValueKind.String);
                    }
                }
            }
        }

        internal static void RemoveDemandLoadingEntries(string _Name)
        {
            using (RegistryKey _Applications = Registry.CurrentUser.OpenSubKey(ApplicationsKey, true))
            {
                // OpenSubKey returns null when the key doesn't exist yet, in which case there is
                // nothing to remove.
                if (_Applications != null)
                {
                    // Passing false means a missing entry is not an error.
                    _Applications.DeleteSubKeyTree(_Name, false);
                }
            }
        }
    }
}
