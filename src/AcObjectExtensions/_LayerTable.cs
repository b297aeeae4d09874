/*
 * Extension methods that look up layers in an AutoCAD layer table and edit the drawing's layer
 * filter tree (property filters with NAME== expressions, and layer groups). Layer lookups swallow
 * lookup failures and return null, ObjectId.Null or a partial dictionary instead of throwing.
 * Filter methods read Database.LayerFilters, find nodes either with the case-insensitive,
 * exact-type depth-first search in RecurseSearchLayerFilter or with a direct-child scan, change
 * the nodes, and then assign the tree back to Database.LayerFilters. Most overloads only fill in
 * defaults and forward to a few worker methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.LayerManager;
using Autodesk.AutoCAD.DatabaseServices;

using AcObjectExtensions;

namespace AcObjectExtensions
{
    internal static class _LayerTable
    {
        /// <summary>
        /// Opens the named record for read in the caller's transaction; if the indexer throws for
        /// an unknown name, the catch leaves the result null.
        /// </summary>
        internal static LayerTableRecord dtGetLayerTableRecord(this LayerTable _lt, Transaction _tr, string _Name)
        {
            LayerTableRecord _ltr = null;
            try
            {
                _ltr = (LayerTableRecord)_tr.GetObject(_lt[_Name], OpenMode.ForRead);
            }
            catch { }
            return _ltr;
        }

        /// <summary>
        /// Only the table indexer is used; an unknown name ends in the empty catch and yields
        /// ObjectId.Null.
        /// </summary>
        internal static ObjectId dtGetLayerTableRecordId(this LayerTable _lt, Transaction _tr, string _Name)
        {
            ObjectId _idLtr = ObjectId.Null;
            try
            {
                _idLtr = _lt[_Name];
            }
            catch { }
            return _idLtr;
        }

        /// <summary>
        /// Include xref layers and do not restrict to them, so every record in the table is
        /// returned.
        /// </summary>
        internal static Dictionary<string, ObjectId> dtGetLayerTableRecord(this LayerTable _lt, Transaction _tr)
        {
            return dtGetLayerTableRecord(_lt, _tr, true, false);
        }

        /// <summary>
        /// The flag is inverted: true means xref-dependent layers are left out.
        /// </summary>
        internal static Dictionary<string, ObjectId> dtGetLayerTableRecord(this LayerTable _lt, Transaction _tr, bool _OhneXRefLayer)
        {
            return dtGetLayerTableRecord(_lt, _tr, !_OhneXRefLayer, false);
        }

        /// <summary>
        /// Builds a name-to-id map, with keys compared case-sensitively. A "|" in the name marks an
        /// xref-dependent layer. Include without Only gives all layers; not Include gives only
        /// names without "|", and in that case Only has no effect; Include with Only gives only
        /// names with "|".
        /// </summary>
        internal static Dictionary<string, ObjectId> dtGetLayerTableRecord(this LayerTable _lt, Transaction _tr, bool _IncludeXRefLayers, bool _OnlyXRefLayers)
        {
            Dictionary<string, ObjectId> dlt = new Dictionary<string, ObjectId>();

            foreach (ObjectId Id in _lt)
            {
                using (LayerTableRecord ltr = (LayerTableRecord)_tr.GetObject(Id, OpenMode.ForRead))
                {
                    try
                    {
                        // Example: with Include=true and Only=true, a layer "Site|Walls" passes
                        // the third clause and "Walls" fails all three.
                        if (_IncludeXRefLayers && !_OnlyXRefLayers || (!_IncludeXRefLayers && !ltr.Name.Contains("|"))
                            || (_IncludeXRefLayers==true && _OnlyXRefLayers!=false && ltr.Name.Contains("|")))
                        {
                            // A failed Add or a failed name access is caught, so that record is
                            // skipped and the loop goes on.
                            dlt.Add(ltr.Name, Id);
                        }
                    }
                    catch { }
                }
            }
            return dlt;
        }

        /// <summary>
        /// The parent is found anywhere in the tree by name and _FilterType; if there is no match,
        /// false is returned without writing anything.
        /// </summary>
        internal static bool dtLayerFilterByNameAdd(this Database _db, string _Name, string _ParentName, string _NameFilterString, Type _FilterType)
        {
            LayerFilter lf = dtLayerFilterSearch(_db.LayerFilters.Root, _ParentName, _FilterType);

            if (lf == null) return false;

            return dtLayerFilterByNameAdd(_db, _Name, lf, _NameFilterString, _FilterType);
        }

        /// <summary>
        /// Same as the single-string form, but the worker joins the strings with OR.
        /// </summary>
        internal static bool dtLayerFilterByNameAdd(this Database _db, string _Name, string _ParentName, List<string> _NameFilterStrings, Type _FilterType)
        {
            LayerFilter lf = dtLayerFilterSearch(_db.LayerFilters.Root, _ParentName, _FilterType);

            if (lf == null) return false;

            return dtLayerFilterByNameAdd(_db, _Name, lf, _NameFilterStrings, _FilterType);
        }

        /// <summary>
        /// fügt einen Layerfilter _Name unterhalb des durch _ParentNames angegebenen Pfads hinzu.
        /// NAME=="..." wird für die Einträge in _NameFilterStrings an den Filterausdruck angehängt.
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_Name"></param>
        /// <param name="_ParentNames">Hierarchieliste, in der der Filter abgelegt wird</param>
        /// <param name="_NameFilterStrings">Liste mit Layernamen für "NAME==" Ausdrücke</param>
        /// <param name="_FilterType"></param>
        internal static void dtLayerFilterByNameAdd(this Database _db, string _Name, List<string> _ParentNames, List<string> _NameFilterStrings, Type _FilterType)
        {
            dtLayerFilterByNameAdd(_db, _Name, _ParentNames, _NameFilterStrings, false, "", _FilterType);
        }
        
        /// <summary>
        /// fügt einen Layerfilter _Name unterhalb des durch _ParentNames angegebenen Pfads hinzu.
        /// NAME=="..." wird für die Einträge in _NameFilterStrings an den Filterausdruck angehängt.
        /// _Attach wird verwendet um die neuen _NameFilterStrings an bestehende FilterExpressions anzuhängen. Z.B: "AND", "OR" -> falls _Overwrite auf false ist.
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_Name"></param>
        /// <param name="_ParentNames">Hierarchieliste, in der der Filter abgelegt wird</param>
        /// <param name="_NameFilterStrings">Liste mit Layernamen für "NAME==" Ausdrücke</param>
        /// <param name="_Overwrite">true, falls vorhandener Filter überschrieben werden soll oder false, um _NameFilterStrings anzuhängen</param>
        /// <param name="_FilterType"></param>
        internal static void dtLayerFilterByNameAdd(this Database _db, string _Name, List<string> _ParentNames, List<string> _NameFilterStrings,
            bool _Overwrite, string _Attach, Type _FilterType)
        {
            // The parent path is walked one level at a time through direct children only. The
            // names match case-insensitively and the filter type is not checked at this stage.
            LayerFilterTree lft = _db.LayerFilters;
            LayerFilter lf = lft.Root;

            foreach (string ParentName in _ParentNames)
            {
                lf = dtLayerFilterSearch(lf, ParentName, false, typeof(LayerFilter));
                // A missing path element ends the call before the tree is assigned back, so
                // nothing is changed.
                if (lf == null) return;
            }
            // Only direct children of the resolved parent are checked for an existing filter with
            // this name.
            LayerFilter lfnew = dtLayerFilterSearch(lf, _Name, false, typeof(LayerFilter));

            if (lfnew == null)
            {
                // The resolved parent is passed as both the target and the parent argument; the
                // new filter is added directly under it.
                dtLayerFilterByNameAdd(lf, _Name, lf, _NameFilterStrings, _FilterType);
            }
            else // gibts schon, soll überschrieben werden oder _Attach
            {
                if (_Overwrite)
                {
                    // Overwrite deletes the existing filter together with all its nested filters,
                    // then creates it again from _NameFilterStrings.
                    dtLayerFilterDelete(lfnew, true);
                    dtLayerFilterByNameAdd(lf, _Name, lf, _NameFilterStrings, _FilterType);
                }
                else if (_Attach != "")
                {
                    // Appends each name to the existing expression. Example: 'NAME=="A"' with
                    // _Attach "OR" and ["B"] becomes 'NAME=="A" OR NAME=="B"'. If _Overwrite is
                    // false and _Attach is "", the existing filter is left unchanged.
                    string SearchString = lfnew.FilterExpression;
                    foreach (string NameFilterString in _NameFilterStrings)
                    {
                        SearchString += " " + _Attach.Trim() + " NAME==\"" + NameFilterString + "\"";
                    }
                    lfnew.FilterExpression = SearchString;
                }
            }
            // Assigning the tree back to the database applies the edits made to its nodes.
            _db.LayerFilters = lft;
        }

        internal static bool dtLayerFilterByNameAdd(this Database _db, string _Name, LayerFilter _Parent, string _NameFilterString, Type _FilterType)
        {
            try
            {
                LayerFilterTree lft = _db.LayerFilters;
                // The name is searched recursively across the whole tree, so a same-named filter
                // of _FilterType anywhere counts as existing, not only one under _Parent.
                LayerFilter lf = dtLayerFilterSearch(lft.Root, _Name, _FilterType);
                // The parent is looked up again by name inside lft, so the new child is added to
                // the tree that is assigned back. If no parent is found, lfparent is null and the
                // resulting exception makes the method return false.
                LayerFilter lfparent = dtLayerFilterSearch(lft.Root, _Parent, _FilterType);

                if (lf == null)
                {
                    LayerFilter newlf = new LayerFilter();
                    newlf.Name = _Name;

                    newlf.FilterExpression = "NAME==\"" + _NameFilterString + "\"";
                    lfparent.NestedFilters.Add(newlf);
                }
                else
                {
                    // Only an exact LayerFilter has its expression replaced; any other exact type
                    // makes the method return false, and nothing is written.
                    if (lf.GetType() == typeof(LayerFilter))
                    {
                        lf.FilterExpression = "NAME==\"" + _NameFilterString + "\"";
                    }
                    else
                        return false;
                }
                _db.LayerFilters = lft;
                return true;
            }
            catch { return false; }
        }

        internal static bool dtLayerFilterByNameAdd(this Database _db, string _Name, LayerFilter _Parent, List<string> _NameFilterStrings, Type _FilterType)
        {
            try
            {
                LayerFilterTree lft = _db.LayerFilters;
                LayerFilter lf = dtLayerFilterSearch(lft.Root, _Name, _FilterType);
                LayerFilter lfparent = dtLayerFilterSearch(lft.Root, _Parent, _FilterType);

                // Joins the names with OR. Example: ["A","B"] gives 'NAME=="A" OR NAME=="B"'. An
                // empty list gives "".
                string SearchString = "";
                bool first = true;
                foreach (string NameFilterString in _NameFilterStrings)
                {
                    if (!first)
                    {
                        SearchString += " OR ";
                    }
                    SearchString += "NAME==\"" + NameFilterString + "\""; first = false;
                }

                if (lf == null)
                {
                    LayerFilter newlf = new LayerFilter();
                    newlf.Name = _Name;

                    newlf.FilterExpression = SearchString;
                    lfparent.NestedFilters.Add(newlf);
                }
                else
                {
                    if (lf.GetType() == typeof(LayerFilter))
                    {
                        lf.FilterExpression = SearchString;
                    }
                    else
                        return false;
                }
                _db.LayerFilters = lft;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Gibt null zurück, falls der gefundene Filter mit _Name kein LayerFilter ist.
        /// </summary>
        /// <param name="_Name"></param>
        /// <param name="_Parent"></param>
        /// <param name="_NameFilterStrings"></param>
        /// <param name="_FilterType"></param>
        /// <returns></returns>
        internal static LayerFilter dtLayerFilterByNameAdd(this LayerFilter _parentFilterFounded, string _Name,
            LayerFilter _Parent, List<string> _NameFilterStrings, Type _FilterType)
        {
            try
            {
                // The non-recursive search ignores _FilterType, so any direct child with this
                // name, whatever its type, is found here.
                LayerFilter lf = dtLayerFilterSearch(_parentFilterFounded, _Name, false, _FilterType);

                string SearchString = "";
                bool first = true;
                foreach (string NameFilterString in _NameFilterStrings)
                {
                    if (!first)
                    {
                        SearchString += " OR ";
                    }
                    SearchString += "NAME==\"" + NameFilterString + "\""; first = false;
                }

                if (lf == null)
                {
                    LayerFilter newlf = new LayerFilter();
                    newlf.Name = _Name;

                    newlf.FilterExpression = SearchString;
                    _parentFilterFounded.NestedFilters.Add(newlf);
                    return newlf;
                }
                else
                {
                    // An existing child of a type other than LayerFilter is left untouched, and
                    // null is returned.
                    if (lf.GetType() == typeof(LayerFilter))
                    {
                        lf.FilterExpression = SearchString;
                        return lf;
                    }
                    else
                        return null;
                }
            }
            catch { return null; }
        }

        internal static void dtLayerFilterByNameDelete(this Database _db, string _Name, Type _FilterType)
        {
            // Defaults to deleting the filter together with its nested filters.
            dtLayerFilterByNameDelete(_db, _Name, true, _FilterType);
        }

        internal static void dtLayerFilterByNameDelete(this Database _db, string _Name, bool _DeleteIfHasNestedFilters, Type _Filtertype)
        {
            LayerFilterTree lft = _db.LayerFilters;

            // Recursive search by name and type; if nothing is found, the tree is written back
            // unchanged.
            LayerFilter lf = dtLayerFilterSearch(lft.Root, _Name, _Filtertype);

            if (lf != null)
            {
                dtLayerFilterDelete(lf, _DeleteIfHasNestedFilters);
            }

            _db.LayerFilters = lft;
        }

        internal static void dtLayerFilterReName(this Database _db, string _NameVon, string _NameNach, Type _FilterType)
        {
            LayerFilterTree lft = _db.LayerFilters;

            // Renames only the first depth-first match of the given name and type; if there is no
            // match, nothing is renamed.
            LayerFilter lf = dtLayerFilterSearch(lft.Root, _NameVon, _FilterType);

            if (lf != null)
            {
                lf.Name = _NameNach;
            }

            _db.LayerFilters = lft;
        }

        /// <summary>
        /// Expects a filter that has a parent. With the flag set, nested filters are deleted first,
        /// depth-first. With the flag clear, a filter that has nested filters is kept.
        /// </summary>
        internal static void dtLayerFilterDelete(this LayerFilter _lf, bool _DeleteIfHasNestedFilters)
        {
            if (_DeleteIfHasNestedFilters)
            {
                    // ToList takes a snapshot, because each recursive call removes the child from
                    // the collection that is being walked.
                    foreach (LayerFilter nlf in _lf.NestedFilters.Cast<LayerFilter>().ToList())
                    {
                        dtLayerFilterDelete(nlf, _DeleteIfHasNestedFilters);
                    }
            }
            // The filter is removed only once it has no children left, so children are removed
            // before their parent.
            if (_lf.NestedFilters.Count == 0)
            {
                _lf.Parent.NestedFilters.Remove(_lf);
            }
        }

        internal static bool dtLayerFilterGroupAdd(this Database _db, string _Name)
        {
           // With no parent given, the group goes under the root of the tree.
           return  dtLayerFilterGroupAdd(_db, _Name, _db.LayerFilters.Root);
        }

        internal static bool dtLayerFilterGroupAdd(this Database _db, string _Name, ObjectIdCollection _ToAddLayerIds)
        {
            return  dtLayerFilterGroupAdd(_db, _Name, _db.LayerFilters.Root, _ToAddLayerIds);
        }
            
        internal static bool dtLayerFilterGroupAdd(this Database _db, string _Name, string _ParentName)
        {
           // The parent must be a LayerGroup, or the root matched by name; otherwise false is
           // returned.
           LayerFilter lf = dtLayerFilterSearch(_db.LayerFilters.Root, _ParentName, typeof(LayerGroup));

            if (lf == null) return false;

            return  dtLayerFilterGroupAdd(_db, _Name, lf);
        }

        internal static bool dtLayerFilterGroupAdd(this Database _db, string _Name, string _ParentName, ObjectIdCollection _ToAddLayerIds)
        {
            LayerFilter lf = dtLayerFilterSearch(_db.LayerFilters.Root, _ParentName, typeof(LayerGroup));

            if (lf == null) return false;

            return  dtLayerFilterGroupAdd(_db, _Name, lf, _ToAddLayerIds);
        }

        internal static bool dtLayerFilterGroupAdd(this Database _db, string _Name, LayerFilter _Parent)
        {
            // Creates an empty group, or leaves an existing one unchanged.
            return  dtLayerFilterGroupAdd(_db, _Name, _Parent, new ObjectIdCollection());
        }

        internal static bool dtLayerFilterGroupAdd(this Database _db, string _Name, LayerFilter _Parent, ObjectIdCollection _ToAddLayerIds)
        {
            try
            {
                LayerFilterTree lft = _db.LayerFilters;
                LayerFilter lf = dtLayerFilterSearch(lft.Root, _Name, typeof(LayerGroup));
                // As in the property-filter worker, the parent is looked up again by name in lft.
                // A null parent ends in the catch, and false is returned.
                LayerFilter lfparent = dtLayerFilterSearch(lft.Root, _Parent, typeof(LayerGroup));

                if (lf == null)
                {
                    LayerGroup newlf = new LayerGroup();
                    newlf.Name = _Name;
                    foreach (ObjectId Id in _ToAddLayerIds)
                    {
                        // The new group gets every id from the collection, in the order given.
                        newlf.LayerIds.Add(Id);
                    }
                    lfparent.NestedFilters.Add(newlf);
                }
                else
                {
                    // If the root itself matched _Name, its type decides the result here; a match
                    // of any type other than LayerGroup makes the method return false.
                    if (lf.GetType() == typeof(LayerGroup))
                    {
                        LayerGroup lg = (LayerGroup)lf;
                        foreach (ObjectId Id in _ToAddLayerIds)
                        {
                            // Ids already in the group are skipped, so calling the method again
                            // with the same collection adds no duplicates.
                            if (!lg.LayerIds.Contains(Id)) lg.LayerIds.Add(Id);
                        }
                    }
                    else
                        return false;
                }
                _db.LayerFilters = lft;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// RecursiveSearch
        /// </summary>
        /// <param name="_lffilter"></param>
        /// <param name="_Name"></param>
        /// <returns></returns>
        internal static LayerFilter dtLayerFilterSearch(this LayerFilter _lffilter, string _Name, Type _FilterType)
        {
            return RecurseSearchLayerFilter(_lffilter, _Name, _FilterType);
        }

        internal static LayerFilter dtLayerFilterSearch(this LayerFilter _parentFilter, string _Name, bool _Recursive, Type _FilterType)
        {
            // A recursive call is handed to the typed depth-first search; otherwise only direct
            // children are compared.
            if (_Recursive) { return dtLayerFilterSearch(_parentFilter, _Name, _FilterType); }

            LayerFilter founded = null;

            // This scan compares names case-insensitively, takes the first match and does not look
            // at _FilterType.
            foreach (LayerFilter lf in _parentFilter.NestedFilters)
            {
                if (lf.Name.ToUpper() == _Name.ToUpper())
                {
                    founded = lf;
                    break;
                }
            }

            return founded;
        }

        internal static LayerFilter dtLayerFilterSearch(this LayerFilter _lffilter, LayerFilter _ToSearchFilter, Type _FilterType)
        {
            // Only the name of the given filter is used. The search runs in the tree below
            // _lffilter, so it can find a different object that has the same name.
            return RecurseSearchLayerFilter(_lffilter, _ToSearchFilter.Name, _FilterType);
        }

        private static LayerFilter RecurseSearchLayerFilter(LayerFilter _LF, string _Name, Type _FilterType)
        {
            // A node matches if its name matches case-insensitively and its exact runtime type
            // equals _FilterType. The root, which has no parent, matches on name alone, whatever
            // its type.
            if ((_LF.Name.ToUpper() == _Name.ToUpper() && _LF.GetType() == _FilterType)
                || (_LF.Parent == null && _LF.Name.ToUpper() == _Name.ToUpper()))
            {
                return _LF;
            }
            else
            {
                // Pre-order depth-first search: each child is tested, then its subtree, and the
                // first hit is returned. Example: searching "Walls" as LayerGroup passes over a
                // LayerFilter named "Walls" but still searches its children.
                foreach (LayerFilter lf in _LF.NestedFilters)
                {
                    if (lf.Name.ToUpper() == _Name.ToUpper() && lf.GetType() == _FilterType)
                    {
                        return lf;
                    }
                    else
                    {
                        LayerFilter lfr = RecurseSearchLayerFilter(lf, _Name, _FilterType);
                        if (lfr != null) return lfr;
                    }
                }
            }
            return null;
        }

        internal static void dtLayerFilterDeleteAll(this Database _db)
        {
            // Replaces the whole tree with a new one whose root and current filter are fresh
            // LayerFilter objects, so every existing filter and group is dropped.
            LayerFilterTree nlft = new LayerFilterTree(new LayerFilter(), new LayerFilter());
            _db.LayerFilters = nlft;
        }

        internal static bool dtLayerFilterDelete(this Database _db, string _Name, Type _FilterType)
        {
            // This first search only checks that the filter exists; if it does not, false is
            // returned without touching the database.
            LayerFilter lf = dtLayerFilterSearch(_db.LayerFilters.Root, _Name,_FilterType);
            if (lf == null) return false;

            LayerFilterTree lft = _db.LayerFilters;

            try
            {
                // The filter is found again in lft, so it is removed from the tree that is
                // assigned back. Nested filters go with it. A match on the root has no parent, and
                // the exception path then returns false.
                lf = dtLayerFilterSearch(lft.Root, _Name, _FilterType);
                lf.Parent.NestedFilters.Remove(lf);
            }
            catch
            {
                return false;
            }
            _db.LayerFilters=lft;

            return true;
        }
    }
}
