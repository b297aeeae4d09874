/*
 * Gathers Windows helper extension methods for AutoCAD add-in code. The groups cover file-system
 * paths and copying, access-control lists, WMI machine queries, integer formatting and bit tests,
 * and registry keys and values. Most public helpers are thin wrappers: the string path helpers
 * forward to private `dtGet…` methods built on `DirectoryInfo` and `Uri`, and the registry helpers
 * check for existence by listing names before they open or read anything. No state is shared
 * between calls. Many methods swallow exceptions and report failure as `null`, `""` or `false`, so
 * callers must check those results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.IO;


using db = Autodesk.AutoCAD.DatabaseServices;
using ed = Autodesk.AutoCAD.EditorInput;
using gem = Autodesk.AutoCAD.Geometry;
using co = Autodesk.AutoCAD.Colors;
using ap = Autodesk.AutoCAD.ApplicationServices;
using ent = Autodesk.AutoCAD.EditorInput;

using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Permissions;
using System.Management;

namespace csExtensions
{
    #region _Directory + File Extensions
    /// <summary>
    /// Path, file and folder helpers. All path splitting here uses the backslash separator, so
    /// forward-slash paths are treated as a single segment.
    /// </summary>
    static class _Directory
    {

        


        /// <summary>
        /// Returns full paths of files in `_directory` whose last dot-separated name part equals
        /// `_ext`. The match ignores case and `_ext` has no leading dot, e.g. "dwg". The list is
        /// filled by the recursive `RecurseFolders`.
        /// </summary>
        internal static List<String> dtRecurseFolders(this System.IO.DirectoryInfo _directory,
                                      String _ext,
                                      bool _IncludeSubfolders)
        {
            List<String> _filepaths = new List<string>();
            // A fresh list is passed in and threaded through every recursion level, so one list
            // collects all matches.
            return RecurseFolders(_directory.FullName, _filepaths, _ext, _IncludeSubfolders);
        }
        /// <summary>
        /// Returns the named child folder of `_directory`, creating it only if it does not exist
        /// yet, so repeated calls with the same name are harmless.
        /// </summary>
        internal static System.IO.DirectoryInfo dtAddDirectory(this System.IO.DirectoryInfo _directory, String _NewFolderName)
        {
            string DirectoryName = _directory.FullName;
            // Adds a separator only when missing, so "C:\a" and "C:\a\" both give "C:\a\" + name.
            DirectoryName += DirectoryName.EndsWith("\\") ? "" : "\\";
            DirectoryName += _NewFolderName;
            if (!Directory.Exists(DirectoryName))
            {
                return System.IO.Directory.CreateDirectory(DirectoryName);
            }
            else
            {
                return new System.IO.DirectoryInfo(DirectoryName);
            }
        }
        /// <summary>
        /// Depth-first walk that returns the same list it was given, with items appended. Matches
        /// from each subfolder are added before the files lying directly in `_folder`.
        /// </summary>
        static List<String> RecurseFolders(string _folder, List<string> _ListItems, string _SearchExtension, bool _SearchSubDirectories)
        {
            string[] _files;
            // Lower-casing the pattern once, together with lower-casing each file extension below,
            // makes the comparison case-insensitive: "DWG" matches "x.dwg".
            _SearchExtension = _SearchExtension.ToLower();
            // Subfolders are listed even when recursion is off; an inaccessible folder throws
            // here, and the exception is not caught anywhere in the walk.
            string[] _subDirs = Directory.GetDirectories(_folder);
            if (_SearchSubDirectories)
            {
                for (int i = 0; i < _subDirs.Length; i++)
                {
                    _ListItems = RecurseFolders(_subDirs[i], _ListItems, _SearchExtension, _SearchSubDirectories);
                }
            }

            _files = Directory.GetFiles(_folder);
            for (int i = 0; i < _files.Length; i++)
            {
                string _fileName = GetFileName(_files[i]);
                string _fileExt = GetFileNameExtension(_files[i]);
                // The extension is the text after the last dot. A file with no dot yields its
                // whole name, so "readme" would match a file called "README".
                if (_fileExt.ToLower() == _SearchExtension)
                {
                    String _fileFullName = "";
                    if (_folder.EndsWith("\\"))
                    { _fileFullName = (_folder + _fileName); }
                    else
                    { _fileFullName = (_folder + "\\" + _fileName); }

                    _ListItems.Add(_fileFullName);
                } //end if exten
            } //end for _files
            // Returning the list lets each recursive call reassign `_ListItems` and keep the
            // combined result.
            return _ListItems;
        }
        /// <summary>
        /// Last backslash segment of a path, e.g. "C:\a\b.dwg" gives "b.dwg".
        /// </summary>
        static String GetFileName(string _file)
        {
            string[] parts = _file.Split(Char.Parse("\\"));
            return parts[parts.Length - 1];
        }
        /// <summary>
        /// Text before the first dot of the file name, e.g. "a.b.dwg" gives "a".
        /// </summary>
        static String GetFileNameBase(string _file)
        {
            string[] parts = _file.Split(Char.Parse("\\"));
            string[] nameParts = parts[parts.Length - 1].Split(Char.Parse("."));
            return nameParts[0];
        }
        /// <summary>
        /// Text after the last dot of the file name, e.g. "a.b.dwg" gives "dwg".
        /// </summary>
        static String GetFileNameExtension(string _file)
        {
            string[] parts = _file.Split(Char.Parse("\\"));
            string[] nameParts = parts[parts.Length - 1].Split(Char.Parse("."));
            return nameParts[nameParts.Length - 1];
        }
        /// <summary>
        /// Path up to and including the last backslash, e.g. "C:\a\b.dwg" gives "C:\a\".
        /// </summary>
        static String GetFilePath(string _file)
        {
            string[] parts = _file.Split(Char.Parse("\\"));
            string lastPart = parts[parts.Length - 1];
            return _file.Substring(0, _file.Length - lastPart.Length);
        }
        /// <summary>
        /// Reads a file's bytes by first copying it to the user's local application-data folder
        /// under the same name, then reading that copy and deleting it. Any file of that name
        /// already there is overwritten.
        /// </summary>
        internal static byte[] dtToBlob(this FileInfo _fi)
        {
            string _LocalFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _fi.Name);
            System.IO.File.Copy(_fi.FullName, _LocalFile, true);
            System.IO.FileStream _fs = new System.IO.FileStream(_LocalFile, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read);
            Byte[] _bImage = new Byte[_fs.Length];
            // A single `Read` call fills the buffer, which is sized from the stream length.
            _fs.Read(_bImage, 0, System.Convert.ToInt32(_fs.Length));
            _fs.Close();
            // The temporary copy is removed before returning; the original file is left untouched.
            System.IO.File.Delete(_LocalFile);
            return _bImage;
        }
        /// <summary>
        /// Writes `_blobData` to `_FileName`, replacing any existing file, and returns its
        /// `FileInfo`, or `null` if the file is not present afterwards.
        /// </summary>
        internal static FileInfo dtBlobToFile(this string _FileName, Byte[] _blobData)
        {
            int UB = 0;
            // The upper bound is length minus one, so `UB + 1` below writes the whole array; an
            // empty array gives -1 and an empty file.
            UB = _blobData.GetUpperBound(0);
            System.IO.FileStream fs = new System.IO.FileStream(_FileName,
                                      System.IO.FileMode.Create, System.IO.FileAccess.Write);
            //Write block of bytes to stream.
            fs.Write(_blobData, 0, UB + 1);
            //Close stream.
            fs.Close();
            fs.Dispose();
            if (System.IO.File.Exists(_FileName))
            {
                return new System.IO.FileInfo(_FileName);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// For every account in the directory's explicit and inherited rules whose rights are not
        /// exactly FullControl, this adds Allow FullControl rules and writes the ACL back. Accounts
        /// that already have FullControl are skipped.
        /// </summary>
        internal static void SetAccessRigthsToFullControl(this System.IO.DirectoryInfo _di)
        {
            DirectorySecurity _dSecurity = System.IO.Directory.GetAccessControl(_di.FullName);
            // Identities are translated to NTAccount form so `IdentityReference.Value` is a
            // "DOMAIN\name" string usable in new rules.
            AuthorizationRuleCollection _accRules = _dSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
            foreach (FileSystemAccessRule ar in _accRules)
            {
                string _userName = ar.IdentityReference.Value;
                if (ar.FileSystemRights != FileSystemRights.FullControl)
                {
                    // The ACL is re-read for each account, so rules written in earlier iterations
                    // are kept in what is saved here.
                    DirectorySecurity _dirSecurity = System.IO.Directory.GetAccessControl(_di.FullName);
                    // Three rules together cover subfolders only through inheritance
                    // (InheritOnly), this folder and its subfolders, and files in the folder.
                    FileSystemAccessRule _newRule = new FileSystemAccessRule(_userName,
                                                                          FileSystemRights.FullControl,
                                                                          InheritanceFlags.ContainerInherit,
                                                                          PropagationFlags.InheritOnly,
                                                                          AccessControlType.Allow);
                    _dirSecurity.AddAccessRule(_newRule);

                    _newRule = new FileSystemAccessRule(_userName,
                                                                          FileSystemRights.FullControl,
                                                                          InheritanceFlags.ContainerInherit,
                                                                          PropagationFlags.None,
                                                                          AccessControlType.Allow);
                    _dirSecurity.AddAccessRule(_newRule);
                    _newRule = new FileSystemAccessRule(_userName,
                       FileSystemRights.FullControl,
                       InheritanceFlags.ObjectInherit,
                       PropagationFlags.None,
                       AccessControlType.Allow);
                    _dirSecurity.AddAccessRule(_newRule);
                    // Each account's rules are saved immediately rather than once after the loop.
                    System.IO.Directory.SetAccessControl(_di.FullName, _dirSecurity);
                }

            }
        }
        /// <summary>
        /// File counterpart of the directory overload. Files have no children, so a single
        /// non-inheriting FullControl rule is added per account lacking it.
        /// </summary>
        internal static void SetAccessRigthsToFullControl(this FileInfo _fi)
        {
            FileSecurity _fSecurity = System.IO.File.GetAccessControl(_fi.FullName);
            AuthorizationRuleCollection _accRules = _fSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
            foreach (FileSystemAccessRule ar in _accRules)
            {
                string _userName = ar.IdentityReference.Value;
                if (ar.FileSystemRights != FileSystemRights.FullControl)
                {
                    // Despite its name, `_dirSecurity` holds the file's freshly read ACL.
                    FileSecurity _dirSecurity = System.IO.File.GetAccessControl(_fi.FullName);
                    FileSystemAccessRule _newRule = new FileSystemAccessRule(_userName,
                                                                          FileSystemRights.FullControl,
                                                                          AccessControlType.Allow);
                    _dirSecurity.AddAccessRule(_newRule);

                    System.IO.File.SetAccessControl(_fi.FullName, _dirSecurity);
                }

            }
        }
        /// <summary>
        /// String overload; wraps the name in `FileInfo` so relative input is resolved against the
        /// current directory first.
        /// </summary>
        internal static String dtGetPathRelative(this string _filename, string _BasePath)
        {
            FileInfo fi = new FileInfo(_filename);
            return dtGetPathRelative(fi, _BasePath);
        }
        /// <summary>
        /// Builds a relative path with `Uri.MakeRelativeUri`, e.g. base "C:\a" and file "C:\a\b
        /// c\d+e.txt" give "b c/d+e.txt". The separators are forward slashes because the result
        /// comes from a URI.
        /// </summary>
        internal static String dtGetPathRelative(this FileInfo _fi, string _BasePath)
        {
            int _Ascii = 255;
            // The trailing backslash makes the URI treat the base's last segment as a folder;
            // without it, the path would be made relative to the base's parent.
            _BasePath += _BasePath.EndsWith("\\") ? "" : "\\";
            Uri _uriBaseFolder = new Uri(_BasePath);
            Uri _uriFile = new Uri(_fi.FullName);

            //erstellt relativen Pfad
            Uri _diffUri = _uriBaseFolder.MakeRelativeUri(_uriFile);
            // `UrlDecode` turns escapes such as "%20" back into characters but would also turn '+'
            // into a space. Each '+' is therefore swapped for a placeholder char built from 255
            // before decoding, and swapped back on the next line.
            string _uriString = System.Web.HttpUtility.UrlDecode(_diffUri.OriginalString.Replace('+', _String.dtToChar(_Ascii)), Encoding.UTF8);
            return _uriString.Replace(_String.dtToChar(_Ascii), '+');
        }
        /// <summary>
        /// Resolves `_FileNameRelative` against `_BasePath`, e.g. base "C:\a" and "..\b\c.txt" give
        /// "C:\b\c.txt". An already absolute second argument replaces the base.
        /// </summary>
        internal static String dtGetPathAbsolute(this string _FileNameRelative, string _BasePath)
        {
            // As in `dtGetPathRelative`, the trailing backslash keeps the last folder of the base
            // in the resolved path.
            _BasePath += _BasePath.EndsWith("\\") ? "" : "\\";
            Uri _base = new Uri(_BasePath);
            Uri _uri = new Uri(_base, _FileNameRelative, true);
            // `LocalPath` yields a Windows path with backslashes and unescaped characters.
            return _uri.LocalPath;
        }

        /// <summary>
        /// These public string wrappers only forward to the private helpers below.
        /// </summary>
        internal static String dtGetFileBaseName(this string _fileFullPath)
        {
            return dtGetBaseName(_fileFullPath);
        }
        internal static String dtGetFileName(this string _fileFullPath)
        {
            return dtGetName(_fileFullPath);
        }
        internal static String dtGetFilePath(this string _fileFullPath)
        {
            return dtGetPath(_fileFullPath);
        }
        internal static String[] dtGetFilePathStructur(this string _fileFullPath)
        {
            return dtGetStructure(_fileFullPath);
        }
        internal static String dtGetFileExtension(this string _fileFullPath)
        {
            return dtGetExtension(_fileFullPath);
        }
        internal static String dtGetFilePartition(this string _fileFullPath)
        {
            return dtGetPartition(_fileFullPath);
        }
        internal static String dtGetFileUNCBase(this string _fileFullPath)
        {
            return dtGetUNCBase(_fileFullPath);
        }
        internal static string dtGetFileFullName(this string _fileName, string _path)
        {
            return System.IO.Path.Combine(_path, _fileName);
        }
        internal static string dtGetFileFullName(this string _fileName, string _path, string _extension)
        {
            // Joins name and extension with exactly one dot, whether or not `_extension` starts
            // with one: ("a", "dwg") and ("a", ".dwg") both give "a.dwg".
            _fileName = !_extension.StartsWith(".") ? _fileName + "." + _extension : _fileName + _extension;
            return System.IO.Path.Combine(_path, _fileName);
        }

        /// <summary>
        /// Name without its last extension, e.g. "C:\x\a.b.dwg": extension ".dwg", name "a.b.dwg",
        /// result "a.b".
        /// </summary>
        static String dtGetBaseName(this string _fileFullPath)
        {
            string _extension = dtGetExtension(_fileFullPath);
            // A name with no dot has an empty extension, so nothing is cut off.
            int _extensionLength = _extension != null && _extension != "" ? _extension.Length : 0;
            string _name = dtGetName(_fileFullPath);
            return _name.Substring(0, _name.Length - _extensionLength);
        }
        /// <summary>
        /// `DirectoryInfo` is used only as a path parser; the path need not exist and may name a
        /// file.
        /// </summary>
        static String dtGetName(this string _fileFullPath)
        {
            return new System.IO.DirectoryInfo(_fileFullPath).Name;
        }
        /// <summary>
        /// Parent folder's full path, e.g. "C:\x\a.dwg" gives "C:\x".
        /// </summary>
        static String dtGetPath(this string _fileFullPath)
        {
            return new System.IO.DirectoryInfo(_fileFullPath).Parent.FullName;
        }
        /// <summary>
        /// Extension including its dot, e.g. ".dwg".
        /// </summary>
        static String dtGetExtension(this string _fileFullPath)
        {
            return new System.IO.DirectoryInfo(_fileFullPath).Extension;
        }
        static String dtGetPartition(this string _fileFullPath)
        {
            // Returns the drive letter when the second character is ':' ("D:\x" gives "D"),
            // otherwise `null`. Input shorter than two characters makes `Substring` throw.
            return _fileFullPath.Substring(1, 1) == ":" ? _fileFullPath.Substring(0, 1) : null;
        }
        /// <summary>
        /// Prefixes the first backslash-separated segment with two backslashes, e.g.
        /// "server\share\f.txt" gives "\\server".
        /// </summary>
        static String dtGetUNCBase(this string _fileFullPath)
        {
            string[] _Structure = dtGetStructure(_fileFullPath);
            if (_Structure != null && _Structure.Length > 0)
            {
                return "\\\\" + _Structure[0];
            }
            else
            {
                return null;
            }
        }
        static String[] dtGetStructure(this string _fileFullPath)
        {
            return _fileFullPath.Split(Char.Parse("\\"));
        }
        /// <summary>
        /// Copies files and returns true if at least one copy succeeded. A target ending in a
        /// backslash is treated as a folder, and the last segment of `_filePattern` as a wildcard
        /// pattern; otherwise it is one file copied to the exact target path. Existing files are
        /// overwritten.
        /// </summary>
        internal static Boolean dtCopy(this string _filePattern, String _Target)
        {
            Boolean _result = false;

            Boolean _isPath = _Target.EndsWith("\\");
            if (_isPath)
            {
                // Creates the target folder tree if needed; `null` means it could not be made, and
                // the method returns false.
                string _target = dtMkDir(_Target);
                if (_target == null) return _result;
                // `dtMkDir` returns the path without a trailing separator. Adding one here matters
                // because file names are later appended to it by plain concatenation.
                _target += _target.EndsWith("\\") ? "" : "\\";
                string[] _structure = _filePattern.Split(new string[] { "\\" },
                                              StringSplitOptions.RemoveEmptyEntries);
                Boolean _isUnc = _filePattern.StartsWith("\\\\");
                // Rebuilds the root from the split segments: "\\server\share\" for UNC paths (two
                // segments), otherwise the drive such as "C:\".
                System.IO.DirectoryInfo _di = new System.IO.DirectoryInfo(_isUnc ? "\\\\" + _structure[0] + "\\" + _structure[1] + "\\" : _structure[0] + "\\");

                // Walks the middle segments. `CreateSubdirectory` also creates source folders that
                // do not exist, e.g. "C:\src\*.dwg" descends into "C:\src".
                for (int i = _isUnc ? 2 : 1; i < _structure.Length - 1; i++)
                {
                    _di = _di.CreateSubdirectory(_structure[i]);
                }
                // The last segment is the search pattern, so "*.dwg" selects all matching files in
                // the source folder.
                System.IO.FileInfo[] _fis = _di.GetFiles(_structure[_structure.Length - 1]);
                System.IO.DirectoryInfo _Target_di = new System.IO.DirectoryInfo(_target);
                foreach (System.IO.FileInfo _fi in _fis)
                {
                    string _fileName = _Target_di.FullName + _fi.Name;
                    try
                    {
                        System.IO.File.Copy(_fi.FullName, _fileName, true);
                        // Failures of single files are ignored; one success is enough for a true
                        // result.
                        _result = true;
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // In single-file mode the source must exist, and a failing copy simply leaves the
                // result false.
                if (System.IO.File.Exists(_filePattern))
                {
                    try
                    {
                        System.IO.File.Copy(_filePattern, _Target, true);
                        _result = true;
                    }
                    catch
                    {
                    }
                }

            }
            return _result;
        }
        /// <summary>
        /// Makes sure a folder path exists, creating missing levels one by one. Returns its full
        /// path, or `null` if creation failed or the path has fewer than two segments.
        /// </summary>
        internal static String dtMkDir(this string _filepath)
        {
            // Normalising to a trailing backslash lets "C:\a" and "C:\a\" behave the same in the
            // existence check and split.
            _filepath += _filepath.EndsWith("\\") ? "" : "\\";
            String _result = null;
            Boolean _error = false;
            if (!System.IO.Directory.Exists(_filepath))
            {
                string[] _structure = _filepath.Split(new string[] { "\\" },
                                              StringSplitOptions.RemoveEmptyEntries);
                // A single segment, such as a bare drive "X:" that does not exist, cannot be built
                // and yields `null`.
                if (_structure.Length > 1)
                {
                    Boolean _isUnc = _filepath.StartsWith("\\\\");
                    // UNC roots take two segments, e.g. "\\srv\share\a\b" gives root
                    // "\\srv\share\", then creates "a" and "b" starting at index 2.
                    System.IO.DirectoryInfo _di = new System.IO.DirectoryInfo(_isUnc ? "\\\\" + _structure[0] + "\\" + _structure[1] + "\\" : _structure[0] + "\\");

                    for (int i = _isUnc ? 2 : 1; i < _structure.Length; i++)
                    {
                        try
                        {
                            _di = _di.CreateSubdirectory(_structure[i]);
                        }
                        catch
                        {
                            // The first failing level stops the walk, and `_result` stays `null`
                            // instead of pointing at a partly built path.
                            _error = true;
                            break;
                        }
                    }
                    if (!_error)
                    {
                        _result = _di.FullName;
                    }
                }
            }
            else
            {
                _result = new System.IO.DirectoryInfo(_filepath).FullName;
            }
            return _result;
        }

        internal static string dtGetAssociatedApplication(this FileInfo _fi)
        {
            return dtGetAssociatedApplication(_fi.Extension);
        }
        /// <summary>
        /// Looks up the executable registered to open a file type. It reads the extension's default
        /// value (a class name) and then that class's "shell\open\command" default value. Returns
        /// "" on any failure.
        /// </summary>
        internal static string dtGetAssociatedApplication(this string _exts)
        {
            string _AppPath = "";

            // Accepts "dwg" or ".dwg", since registry keys for file types start with a dot.
            if (!_exts.StartsWith(".")) _exts = "." + _exts;
            try
            {
                Microsoft.Win32.RegistryKey keyCR = Microsoft.Win32.Registry.ClassesRoot;
                using (Microsoft.Win32.RegistryKey keyExtIAS = keyCR.OpenSubKey(_exts))
                    _AppPath = keyExtIAS.GetValue(null).ToString();
                using (Microsoft.Win32.RegistryKey keyShellCmd = keyCR.OpenSubKey(_AppPath + @"\shell\open\command"))
                    _AppPath = keyShellCmd.GetValue(null).ToString();
                // Takes the first quoted part of the command, e.g. "\"C:\P\app.exe\" \"%1\""
                // splits into "", "C:\P\app.exe", ... and index 1 is the path. A command without
                // quotes has no index 1 and ends in the catch.
                string[] _appParts = _AppPath.Split(new string[] { "\"" }, StringSplitOptions.None);
                _AppPath = _appParts[1];
            }
            catch
            {
                _AppPath = "";
            }
            return _AppPath;
        }

    }

    /// <summary>
    /// Machine and user queries through WMI and the Windows identity API.
    /// </summary>
    static class Hardware
    {
        #region Hardware
        /// <summary>
        /// Reads the volume serial of a logical disk through WMI; `drive` is the bare letter such
        /// as "C", because ':' is appended here.
        /// </summary>
        internal static string dtGetVolumeSerial(string drive)
        {
            ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + drive + @":""");
            // `Get` loads the object's properties; without it the indexer below has nothing bound.
            disk.Get();
            string volumeSerial = disk["VolumeSerialNumber"].ToString();
            disk.Dispose();
            return volumeSerial;
        }
        /// <summary>
        /// Returns the `domain` property of the first `Win32_ComputerSystem` instance, or "" if
        /// there are none.
        /// </summary>
        internal static string dtgetDomainName()
        {
            string _r = "";
            ManagementClass _mc = new ManagementClass("Win32_ComputerSystem");
            ManagementObjectCollection _moc = _mc.GetInstances();
            // The loop stops after the first instance, because `break` follows the first
            // assignment.
            foreach (ManagementObject mo in _moc)
            {
                if (_r == "")
                {
                    _r = mo.Properties["domain"].Value.ToString();
                    break;
                }
            }
            return _r;
        }
        internal static String dtget_current_user()
        {
            try
            {
                System.Security.Principal.WindowsIdentity _identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                string _domainUserName = _identity.Name;
                return _domainUserName;
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Fehler! Der aktuell angemeldete Benutzer konnte nicht ermittelt werden!");
                return @"";
            }
        }
        #endregion
    }

    /// <summary>
    /// Integer formatting and single-bit testing.
    /// </summary>
    static class _Int
    {
        /// <summary>
        /// Left-pads the decimal text, e.g. (7, 3, '0') gives "007". Longer numbers are returned
        /// whole, never cut.
        /// </summary>
        internal static string dtToString(this Int32 _d1, int _PadCount, Char _PadWith)
        {
            return _d1.ToString().PadLeft(_PadCount, _PadWith);
        }
        internal static string dtToString(this Int32 _d1, int _PadCount, string _PadWith)
        {
            // `Convert.ToChar(string)` requires exactly one character, so an empty or longer pad
            // string throws `FormatException`.
            return _d1.ToString().PadLeft(_PadCount, Convert.ToChar(_PadWith));
        }
        internal static String dtToBinär32String(this Int32 x)
        {
            return dtToBinär32String(x, true);
        }
        /// <summary>
        /// Builds the 32-bit two's-complement pattern, e.g. 5 gives "000…0101" when reversed (most
        /// significant bit first) and "1010…000" when not.
        /// </summary>
        internal static String dtToBinär32String(this Int32 x, Boolean _reverse)
        {
            char[] array = new char[32];

            // Pre-filling with '0' keeps leading positions set once the loop stops at the highest
            // set bit.
            for (int i = 0; i < array.Length; i++)
                array[i] = '0';
            int place = 0;
            // Casting to `uint` makes the shift logical, so negative numbers end after 32 steps,
            // e.g. -1 gives 32 ones.
            for (uint bits = (uint)x; bits != 0; bits = bits >> 1)
                array[place++] = ((bits & 1) == 1) ? '1' : '0';
            if (_reverse)
                Array.Reverse(array);
            return new string(array);
        }
        /// <summary>
        /// Tests whether the bit valued `_SearchedBit` is set in `x`, e.g. x = 10 (binary 1010)
        /// with 2 gives true and with 4 gives false.
        /// </summary>
        internal static Boolean dtLogand(this Int32 x, Int32 _SearchedBit)
        {
            Dictionary<Int64, int> _r = new Dictionary<Int64, int>();
            string _x = x.dtToBinär32String();
            for (int i = 0; i < _x.Length; i++)
            {
                char _c = _x[i];
                // Maps each character of the most-significant-first string to its bit value: index
                // 0 to 2^31, down to index 31 to 1.
                _r.Add((long)Math.Pow(2, 32 - _r.Count - 1), Convert.ToInt16(_c.ToString()));
            }
            // `_SearchedBit` must be a power of two; any other value is not a key and throws
            // `KeyNotFoundException`.
            return _r[_SearchedBit] == 1;
        }
    }
    #endregion


    #region Registry
    /// <summary>
    /// Registry key access, existence checks and permission changes.
    /// </summary>
    static class _Registry
    {
        /// <summary>
        /// Grants FullControl to every account already named in the key's ACL, writing the ACL
        /// after each account. It then re-enables inheritance from the parent key. Any exception
        /// ends the method silently.
        /// </summary>
        internal static void SetRegistryKeyPermissions(this Microsoft.Win32.RegistryKey key)
        {
            try
            {
                RegistrySecurity _rSecurity = key.GetAccessControl();
                AuthorizationRuleCollection _accRules = _rSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
                foreach (RegistryAccessRule ar in _accRules)
                {
                    string _userName = ar.IdentityReference.Value;
                    // Three rules together cover subkeys through inheritance only, this key and
                    // subkeys, and object inheritance.
                    _rSecurity.AddAccessRule(new RegistryAccessRule(_userName,
                                               RegistryRights.FullControl,
                                               InheritanceFlags.ContainerInherit,
                                               PropagationFlags.InheritOnly,
                                               AccessControlType.Allow));
                    _rSecurity.AddAccessRule(new RegistryAccessRule(_userName,
                                               RegistryRights.FullControl,
                                               InheritanceFlags.ContainerInherit,
                                               PropagationFlags.None,
                                               AccessControlType.Allow));
                    _rSecurity.AddAccessRule(new RegistryAccessRule(_userName,
                                               RegistryRights.FullControl,
                                               InheritanceFlags.ObjectInherit,
                                               PropagationFlags.None,
                                               AccessControlType.Allow));
                    if (key != null)
                        key.SetAccessControl(_rSecurity);
                }
                {
                    // This block stands on its own and runs once after the loop. It reads only the
                    // access section before changing protection.
                    RegistrySecurity _rs1 = key.GetAccessControl(AccessControlSections.Access);
                    // `isProtected` false lets parent rules flow in again, and
                    // `preserveInheritance` true keeps the inherited rules as they are.
                    _rs1.SetAccessRuleProtection(false, true);
                    key.SetAccessControl(_rs1);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Opens the local machine hive through the remote-key API addressed to this computer's own
        /// name. The caller owns and should dispose the returned key.
        /// </summary>
        internal static Microsoft.Win32.RegistryKey Get_HKLM()
        {
            return Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                                                            System.Environment.MachineName);
        }
        /// <summary>
        /// Same as `Get_HKLM`, for the current-user hive.
        /// </summary>
        internal static Microsoft.Win32.RegistryKey Get_HKCU()
        {
            return Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.CurrentUser,
                                                            System.Environment.MachineName);
        }
        /// <summary>
        /// Checks for a direct child name, ignoring case by upper-casing both sides. Nested names
        /// with backslashes never match, because `GetSubKeyNames` lists only immediate children.
        /// </summary>
        internal static Boolean dtSubKey_Exist(this Microsoft.Win32.RegistryKey _regKey, string _key)
        {
            List<string> _keys = new List<string>();
            foreach (string _subKeyName in _regKey.GetSubKeyNames())
            {
                _keys.Add(_subKeyName.ToUpper());
            }
            return _keys.Contains(_key.ToUpper());
        }
        /// <summary>
        /// Opens an existing direct subkey, or returns `null` when it is missing or opening throws.
        /// </summary>
        internal static Microsoft.Win32.RegistryKey dtGetSubKey(this Microsoft.Win32.RegistryKey _regKey, string _SubKeyName, Boolean _Writeable)
        {
            try
            {
                
                return _regKey.dtSubKey_Exist(_SubKeyName) ? _regKey.OpenSubKey(_SubKeyName, _Writeable) : null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Chooses between create-if-missing and plain open.
        /// </summary>
        internal static Microsoft.Win32.RegistryKey dtGetSubKey(this Microsoft.Win32.RegistryKey _regKey, string _SubKeyName, Boolean _Writeable, Boolean _AddIfDoesntExist)
        {
            return _AddIfDoesntExist ? dtGetOrCreateSubKey(_regKey, _SubKeyName, _Writeable) : dtGetSubKey(_regKey, _SubKeyName, _Writeable);
        }
        /// <summary>
        /// Opens the subkey if it exists. Otherwise it creates it with a copy of the parent's ACL,
        /// extended by FullControl rules for every account listed there. Returns `null` if anything
        /// outside the per-rule adds throws.
        /// </summary>
        internal static Microsoft.Win32.RegistryKey dtGetOrCreateSubKey(this Microsoft.Win32.RegistryKey _regKey, string _SubKeyName, Boolean _Writeable)
        {
            try
            {
                
                if (_regKey.dtSubKey_Exist(_SubKeyName))
                {
                    return _regKey.OpenSubKey(_SubKeyName, _Writeable);
                }
                else
                {
                    // Each rule add has its own try, so one rejected rule does not stop the
                    // others. A newly created key is opened read-write whatever `_Writeable` says.
                    RegistrySecurity _rSecurity = _regKey.GetAccessControl();
                    AuthorizationRuleCollection _accRules = _rSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
                    foreach (RegistryAccessRule ar in _accRules)
                    {
                        string _userName = ar.IdentityReference.Value;
                        try
                        {
                            _rSecurity.AddAccessRule(new RegistryAccessRule(_userName,
                                                   RegistryRights.FullControl,
                                                   InheritanceFlags.ContainerInherit,
                                                   PropagationFlags.InheritOnly,
                                                   AccessControlType.Allow));
                        }
                        catch
                        {
                        }
                        try
                        {
                            _rSecurity.AddAccessRule(new RegistryAccessRule(_userName,
                                                       RegistryRights.FullControl,
                                                       InheritanceFlags.ContainerInherit,
                                                       PropagationFlags.None,
                                                       AccessControlType.Allow));
                        }
                        catch
                        {
                        }
                        try
                        {
                            _rSecurity.AddAccessRule(new RegistryAccessRule(_userName,
                                                       RegistryRights.FullControl,
                                                       InheritanceFlags.ObjectInherit,
                                                       PropagationFlags.None,
                                                       AccessControlType.Allow));
                        }
                        catch
                        {
                        }
                    }
                    // empty key eröffnen
                    return _regKey.CreateSubKey(_SubKeyName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, _rSecurity);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Case-insensitive check that a value name exists directly in this key.
        /// </summary>
        internal static Boolean dtValue_Exist(this Microsoft.Win32.RegistryKey _regKey, string _value)
        {
            List<string> _values = new List<string>();
            foreach (string _valueName in _regKey.GetValueNames())
            {
                _values.Add(_valueName.ToUpper());
            }
            return _values.Contains(_value.ToUpper());
        }
        /// <summary>
        /// Returns the stored value, or `null` when the name is not present, instead of relying on
        /// `GetValue`'s own missing-value handling.
        /// </summary>
        internal static object dtGetValue(this Microsoft.Win32.RegistryKey _regKey, string _ValueName)
        {
            if (!_regKey.dtValue_Exist(_ValueName))
            {
                return null;
            }
            else
            {
                return _regKey.GetValue(_ValueName);
            }
        }
        /// <summary>
        /// Writes a value of the given kind and reports success. A read-only key or a value that
        /// does not fit the kind makes `SetValue` throw, which gives false.
        /// </summary>
        internal static Boolean dtSetValue(this Microsoft.Win32.RegistryKey _regKey, string _ValueName, object _Value, Microsoft.Win32.RegistryValueKind _valType)
        {
            try
            {
                
                _regKey.SetValue(_ValueName, _Value, _valType);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
    #endregion
}
