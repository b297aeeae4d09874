/*
 * Walks the layout dictionary and collects the block table record behind each layout, in the
 * dictionary's enumeration order. With _OhneModel true the model layout is skipped, so only paper
 * space records remain.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions
{
    internal static class _Layout
    {
        /// <returns>die Blocktabelleneinträge der Layouts</returns>
        internal static List<ObjectId> dtGetLayouts(this Database _db, Transaction _tr, bool _OhneModel)
        {
            List<ObjectId> _Layouts = new List<ObjectId>();
            foreach (DBDictionaryEntry _Entry in (DBDictionary)_tr.GetObject(_db.LayoutDictionaryId, OpenMode.ForRead))
            {
                Layout _Layout = (Layout)_tr.GetObject(_Entry.Value, OpenMode.ForRead);
                if (!_OhneModel || !_Layout.ModelType)
                {
                    _Layouts.Add(_Layout.BlockTableRecordId);
                }
            }
            return _Layouts;
        }
    }
}
