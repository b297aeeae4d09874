/*
 * Collects every entry key of a DBDictionary into a new list, in the order the dictionary
 * enumerates them; an empty dictionary gives an empty list.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions
{
    internal static class _DbDictionary
    {
        internal static List<string> dtGetKeys(this DBDictionary _dbd)
        {
            List<string> _Keys = new List<string>();
            foreach (DBDictionaryEntry _Entry in _dbd)
            {
                _Keys.Add(_Entry.Key);
            }
            return _Keys;
        }
    }
}
