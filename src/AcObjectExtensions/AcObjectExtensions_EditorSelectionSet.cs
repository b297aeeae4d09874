/*
 * Extension methods on the AutoCAD Editor that run its selection prompts and queries, optionally
 * narrowed by a SelectionFilter on entity type (DXF group 0) or block name, and turn the results
 * into ObjectIdCollections. The type-list and single-type overloads build a filter string and pass
 * it to the string-based dtSelectObjects, which prints the message and then either prompts the
 * user or selects everything. The window, polygon and fence variants select by given points
 * instead of user picks. dtToObjectIdCollection converts results for the window and deselect
 * helpers, and the last methods read and replace the editor's implied (pickfirst) selection.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    internal static class _EditorSelectionSet
    {
        #region dtSelectInserts

        internal static PromptSelectionResult dtSelectInserts(this Editor _ed, String _Message, Boolean _SelectByUser)
        {
            // Shorthand that sends the fixed DXF name INSERT to the string-based overload, so it
            // matches block references of any name.
            return _ed.dtSelectObjects("INSERT", _Message, _SelectByUser);
        }

        #endregion
        #region dtSelectObjects

        /// <summary>
        /// Joins the DXF name of each type with commas, so one filter can match any of the listed
        /// types.
        /// </summary>
        internal static PromptSelectionResult dtSelectObjects(this Editor _ed, List<Type> _TypeofObjects, String _Message, Boolean _SelectByUser)
        {

            string dxfNames = "";
            foreach (var t in _TypeofObjects)
            {
                // Every name gets a leading comma. For example, if dtGetDxfName yields LINE and
                // then CIRCLE, the string becomes ",LINE,CIRCLE".
                dxfNames = dxfNames + "," + _Entity.dtGetDxfName(t);
            }
            if (dxfNames != "")
            {
                // Drops the first comma, turning ",LINE,CIRCLE" into "LINE,CIRCLE". An empty list
                // leaves "", which the string overload treats as no filter.
                dxfNames = dxfNames.Substring(1);
            }

            return _ed.dtSelectObjects( dxfNames, _Message, _SelectByUser);
        }
        internal static PromptSelectionResult dtSelectObjects(this Editor _ed, Type _TypeofObjects, String _Message, Boolean _SelectByUser)
        {

            string dxfNames =  _Entity.dtGetDxfName(_TypeofObjects);

            return _ed.dtSelectObjects(dxfNames, _Message, _SelectByUser);
        }

        /// <summary>
        /// If _SelectByUser is true, the user is prompted to pick objects; otherwise every matching
        /// object in the drawing is selected without a prompt. An empty _dxfName means no type
        /// filter is applied.
        /// </summary>
        internal static PromptSelectionResult dtSelectObjects(this Editor _ed, String _dxfName, String _Message, Boolean _SelectByUser)
        {
            // Group code 0 holds the entity type. A comma-separated value matches any of the
            // listed names.
            SelectionFilter sf = new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, _dxfName) });

            PromptSelectionResult psr = null;

            _ed.WriteMessage(_Message);

            if (_SelectByUser )
            {
                // The filter built above is used only when a name was given. With "", the prompt
                // or SelectAll runs unfiltered.
                psr = (_dxfName != "") ? _ed.GetSelection(sf) : _ed.GetSelection();
            }
            else
            {
                psr = (_dxfName != "") ? _ed.SelectAll(sf) : _ed.SelectAll();
            }

            return psr;
        }
        #endregion
        #region dtSelectInserts

        internal static PromptSelectionResult dtSelectInserts(this Editor _ed, String _Message, String _Name, Boolean _SelectByUser)
        {
            List<String> names = new List<String>() { _Name };
            
            return _ed.dtSelectInserts( _Message, names, _SelectByUser);
        }

        /// <summary>
        /// Restricts the selection to block references whose block name is one of _Names. An empty
        /// list leaves the block-name condition out.
        /// </summary>
        internal static PromptSelectionResult dtSelectInserts(this Editor _ed, String _Message, List<String> _Names, Boolean _SelectByUser)
        {
            String s = "";
            foreach (var o in _Names)
            {
                if (s == "")
                {
                    s += o;
                }
                else
                {
                    // Names are joined with commas. In a selection filter, a value such as "A,B"
                    // matches block name A or block name B.
                    s = s + "," + o;
                }
            }

            String dxfName = "INSERT";
            // The filter array has one slot for the type condition, or two when a block-name
            // condition is added.
            TypedValue[] tvs = new TypedValue[1];
            if (s != "")
            {
                tvs = new TypedValue[2];
                
            }
            tvs[0] = new TypedValue((int)DxfCode.Start, dxfName);
            if (s != "")
            {
                tvs[1] = new TypedValue((int)DxfCode.BlockName, s);

            }
            SelectionFilter sf = new SelectionFilter(tvs);

            PromptSelectionResult psr = null;

            _ed.WriteMessage(_Message);

            if (_SelectByUser)
            {
                psr = (dxfName != "") ? _ed.GetSelection(sf) : _ed.GetSelection();
            }
            else
            {
                psr = (dxfName != "") ? _ed.SelectAll(sf) : _ed.SelectAll();
            }

            return psr;

        }
        #endregion

        #region dtSelectWindow

        internal static ObjectIdCollection dtSelectWindow(this Editor _ed, Point3d _p1, Point3d _p2, Boolean _Crossing)
        {
            return _ed.dtSelectWindow(_p1, _p2, _Crossing, null);
        }
        /// <summary>
        /// Returns null when the editor returns no selection set. Otherwise it returns the selected
        /// ids. A crossing window also takes objects that only touch the rectangle, while a plain
        /// window takes only objects inside it.
        /// </summary>
        internal static ObjectIdCollection dtSelectWindow(this Editor _ed, Point3d _p1, Point3d _p2, Boolean _Crossing, SelectionFilter _sf)
        {

            if (_Crossing)
            {

                if (_sf == null)
                {
                    PromptSelectionResult psr = _ed.SelectCrossingWindow(_p1, _p2);

                    if (psr.Value != null)
                    {
                        return psr.dtToObjectIdCollection();
                    }
                }
                else
                {
                    PromptSelectionResult psr2 = _ed.SelectCrossingWindow(_p1, _p2, _sf);
                    if (psr2.Value != null)
                    {
                        return psr2.dtToObjectIdCollection();
                    }
                }
                return null;
            }


            if (_sf == null)
            {
                PromptSelectionResult psr = _ed.SelectWindow(_p1, _p2);
                if (psr.Value != null)
                {
                    return psr.dtToObjectIdCollection();
                }
                return null;
            }

            PromptSelectionResult psr2b = _ed.SelectWindow(_p1, _p2, _sf);
            if (psr2b.Value!=null )
            {
                return psr2b.dtToObjectIdCollection();
            }

            return null;
        }
        #endregion
        #region dtSelectWindowPolygon
        internal static PromptSelectionResult dtSelectWindowPolygon(this Editor _ed, Point3dCollection _points, String _Message)
        {
            // The cleaned collection from dtRemoveDoops replaces the caller's points before the
            // polygon is passed to the editor.
            _points = _PointCollection.dtRemoveDoops(_points);

            _ed.WriteMessage(_Message);

            return _ed.SelectWindowPolygon(_points);
        }
        #endregion
        #region dtSelectCrossingPolygon

        internal static PromptSelectionResult dtSelectCrossingPolygon(this Editor _ed, Point3dCollection _points, String _Message)
        {
            _points = _PointCollection.dtRemoveDoops(_points);

            _ed.WriteMessage(_Message);

            return _ed.SelectCrossingPolygon(_points);
        }


        internal static PromptSelectionResult dtSelectCrossingPolygon(this Editor _ed, Point3dCollection _points, String _Message, String _dxfName)
        {
            _points = _PointCollection.dtRemoveDoops(_points);

            // Unlike the string-based dtSelectObjects, this always applies the type filter, even
            // when _dxfName is empty.
            SelectionFilter sf = new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, _dxfName) });

            _ed.WriteMessage(_Message);

            return _ed.SelectCrossingPolygon(_points, sf);
        }
        #endregion
        /// <summary>
        /// Selects only objects of type _dxfName that cross the polyline through the points.
        /// </summary>
        internal static PromptSelectionResult dtSelectFence(this Editor _ed, Point3dCollection _points, String _Message, String _dxfName)
        {
            _points = _PointCollection.dtRemoveDoops(_points);
            SelectionFilter sf = new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, _dxfName) });

            _ed.WriteMessage(_Message);

            return _ed.SelectFence(_points, sf);

        }

        /// <summary>
        /// Always returns a collection, never null. It is empty when the result has no selection
        /// set or the set has no items.
        /// </summary>
        internal static ObjectIdCollection dtToObjectIdCollection(this PromptSelectionResult _psr)
        {
            ObjectIdCollection oids = new ObjectIdCollection();
            SelectionSet ss = _psr.Value;

            if (ss != null && ss.Count > 0)
            {
                for (int i = 0; i < ss.Count; i++)
                {
                    ObjectId item = ss[i].ObjectId;
                    oids.Add(item);
                }
            }

            return oids;
        }


        #region dtDeselectObjects

        /// <summary>
        /// Passing an empty id array clears the current implied selection.
        /// </summary>
        internal static void dtDeselectObjects(this Editor _ed)
        {
            ObjectId[] oids = new ObjectId[0];
            _ed.SetImpliedSelection(oids);
        }

        /// <summary>
        /// Removes only the ids in _oids from the implied selection and keeps the rest selected.
        /// </summary>
        internal static void dtDeselectObjects(this Editor _ed, ObjectIdCollection _oids)
        {
            // The current implied selection must be captured here, because the next step clears
            // it.
            PromptSelectionResult psr = _ed.SelectImplied();
            var oidsImplied = psr.dtToObjectIdCollection();

            ObjectId[] oids = new ObjectId[0];
            // Clearing first means the final SetImpliedSelection call sets the remaining ids as
            // the whole selection, without adding to the old one.
            _ed.SetImpliedSelection(oids);

            // Entferne alle Objekte die in _oids existieren aus den impliziert ausgewählten

            foreach (ObjectId item in _oids)
            {
                if (oidsImplied.Contains(item))
                {
                    oidsImplied.Remove(item);
                }
            }
            
            // If every implied id was removed, oids stays the empty array, so the final call
            // leaves nothing selected.
            if (oidsImplied.Count > 0 )
            {
                oids = new ObjectId[oidsImplied.Count];
                oidsImplied.CopyTo(oids, 0);
            }

            _ed.SetImpliedSelection(oids);

        }

        #endregion
        /// <summary>
        /// Makes _oids the implied selection. A null or empty collection returns early, so the
        /// current selection is kept rather than cleared.
        /// </summary>
        internal static void dtSelectObjects(this Editor _ed, ObjectIdCollection _oids)
        {

            if (_oids == null || _oids.Count == 0)
            {
                return;
            }

            ObjectId[] oids = new ObjectId[_oids.Count];
            _oids.CopyTo(oids, 0);

            _ed.SetImpliedSelection(oids);
        }
    }
}
