/*
 * String helpers: an int-to-char conversion and a way to turn free texts into keywords for editor
 * prompts, each cut down to letters, digits and hyphens and made unique within the list.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace csExtensions
{
    static class _String
    {
        internal static Char dtToChar(int _Ascii)
        {
            return Convert.ToChar(_Ascii);
        }

        /// <summary>
        ///     Macht aus den Texten eindeutige Schlüsselwörter für Editor-Abfragen (nur Buchstaben, Ziffern und '-')
        /// </summary>
        internal static List<string> dtToKeywordList(this List<string> _Words)
        {
            List<string> _Keywords = new List<string>();
            foreach (string _Word in _Words)
            {
                string _Keyword = Regex.Replace(_Word, @"[^\p{L}\p{N}-]", "");
                // An empty or already taken keyword gets the list count plus one appended until it
                // is free; e.g. "A B" then "AB" give "AB" and "AB2".
                while (_Keyword == "" || _Keywords.Contains(_Keyword))
                {
                    _Keyword += (_Keywords.Count + 1);
                }
                _Keywords.Add(_Keyword);
            }
            return _Keywords;
        }
    }
}
