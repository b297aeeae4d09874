/*
 * Extension methods on Database that work inside the caller's transaction. They open model or
 * current space for writing, find or create layers and import a block from a DWG file. They also
 * query the block table and the layouts, and purge unused symbol table entries. dtBlockExist alone
 * starts and commits its own transaction, so it needs none from the caller. dtGetBlockTableRecord
 * reports a missing entry as null. dtAddLayer reports an entry it cannot create as ObjectId.Null
 * rather than throwing.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace AcObjectExtensions
{
    internal static class _Database
    {
        internal static BlockTableRecord dtGetCurrentSpace(this Database _db, Transaction _tr)
        {
            // Opened for write so callers can append entities directly.
            return (BlockTableRecord)_tr.GetObject(_db.CurrentSpaceId, OpenMode.ForWrite);
        }

        internal static BlockTableRecord dtGetModelSpace(this Database _db, Transaction _tr)
        {
            return (BlockTableRecord)_tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(_db), OpenMode.ForWrite);
        }

        #region Layer

        internal static ObjectId dtGetLayerTableRecordId(this Database _db, Transaction _tr, string _Name)
        {
            // dtAddLayer relies on this lookup giving ObjectId.Null for a missing layer.
            return ((LayerTable)_tr.GetObject(_db.LayerTableId, OpenMode.ForRead)).dtGetLayerTableRecordId(_tr, _Name);
        }

        /// <summary>
        ///     Liefert den Layer, legt ihn an, falls er fehlt
        /// </summary>
        /// <returns>ObjectId des Layers, ObjectId.Null, falls er nicht angelegt werden konnte</returns>
        internal static ObjectId dtAddLayer(this Database _db, Transaction _tr, string _Name)
        {
            ObjectId _idLtr = _db.dtGetLayerTableRecordId(_tr, _Name);
            if (_idLtr == ObjectId.Null)
            {
                // Any failure while creating the layer, such as a name AutoCAD rejects, is
                // swallowed, and ObjectId.Null is returned.
                try
                {
                    // The table is reopened for write because Add needs write access.
                    LayerTable _lt = (LayerTable)_tr.GetObject(_db.LayerTableId, OpenMode.ForWrite);
                    LayerTableRecord _ltr = new LayerTableRecord();
                    _ltr.Name = _Name;
                    _idLtr = _lt.Add(_ltr);
                    _tr.AddNewlyCreatedDBObject(_ltr, true);
                }
                catch { }
            }
            return _idLtr;
        }

        #endregion

        #region Blöcke

        internal static void dtImportBlockDWG(this Database _db, Transaction _tr, string _DwgName, out ObjectId _BlockId, string _BlockName)
        {
            // A separate database without a document serves only to read the file; it is disposed
            // once its content has been copied in.
            using (Database _SourceDwg = new Database(false, true))
            {
                // A missing or unreadable file throws out of this method.
                _SourceDwg.ReadDwgFile(_DwgName, FileShare.Read, true, "");
                // Insert copies the source drawing's model space into a block named _BlockName,
                // redefining a block of that name if it already exists.
                _BlockId = _db.Insert(_BlockName, _SourceDwg, true);
            }
        }

        internal static void dtImportBlockDWGAndSetAllToLayer0(this Database _db, Transaction _tr, string _DwgName, out ObjectId _BlockId, string _BlockName)
        {
            _db.dtImportBlockDWG(_tr, _DwgName, out _BlockId, _BlockName);
            // Every entity of the block goes to layer 0, so that in an inserted reference it takes
            // the properties of the layer the reference is on.
            foreach (ObjectId _oid in (BlockTableRecord)_tr.GetObject(_BlockId, OpenMode.ForRead))
            {
                ((Entity)_tr.GetObject(_oid, OpenMode.ForWrite)).Layer = "0";
            }
        }

        internal static bool dtBlockExist(this Database _db, Editor _ed, string _Name, bool _Meldung)
        {
            bool _Exist;
            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {
                _Exist = ((BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForRead)).Has(_Name);
                _tr.Commit();
            }
            // _Meldung only controls the message; the returned result is the same either way.
            if (!_Exist && _Meldung)
            {
                _ed.WriteMessage("\nBlock " + _Name + " ist in der Zeichnung nicht vorhanden.");
            }
            return _Exist;
        }

        /// <returns>der Blocktabelleneintrag, null, falls der Block fehlt</returns>
        internal static BlockTableRecord dtGetBlockTableRecord(this Database _db, Transaction _tr, string _Name)
        {
            BlockTable _bt = (BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForRead);
            // Checked with Has first, so a missing name gives null instead of an exception from
            // the indexer.
            return _bt.Has(_Name) ? (BlockTableRecord)_tr.GetObject(_bt[_Name], OpenMode.ForRead) : null;
        }

        internal static List<ObjectId> dtGetBlockTableRecords(this Database _db, Transaction _tr, bool _OhneLayouts)
        {
            List<ObjectId> _oids = new List<ObjectId>();
            foreach (ObjectId _oid in (BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForRead))
            {
                // Each record is only opened when _OhneLayouts is true; IsLayout then drops model
                // space and paper space records.
                if (!_OhneLayouts || !((BlockTableRecord)_tr.GetObject(_oid, OpenMode.ForRead)).IsLayout)
                {
                    _oids.Add(_oid);
                }
            }
            return _oids;
        }

        #endregion

        /// <summary>
        ///     Löscht die nicht verwendeten Einträge einer Symboltabelle (Name aus AcTableNames)
        /// </summary>
        internal static void dtPurgeTable(this Database _db, Transaction _tr, string _TableName)
        {
            // _TableName must be one of these keys; any other name throws KeyNotFoundException.
            Dictionary<string, ObjectId> _Tabellen = new Dictionary<string, ObjectId>()
            {
                { AcTableNames.Layer, _db.LayerTableId }, { AcTableNames.Block, _db.BlockTableId },
                { AcTableNames.Style, _db.TextStyleTableId }, { AcTableNames.LTyp, _db.LinetypeTableId },
                { AcTableNames.Appid, _db.RegAppTableId }, { AcTableNames.DimStyle, _db.DimStyleTableId },
                { AcTableNames.ViewPort, _db.ViewportTableId }, { AcTableNames.View, _db.ViewTableId },
                { AcTableNames.Ucs, _db.UcsTableId }
            };
            ObjectIdCollection _oids = new ObjectIdCollection();
            // Collects every entry of the table; Purge then removes from the collection the ids
            // still referenced, leaving only the unused ones.
            foreach (ObjectId _oid in (SymbolTable)_tr.GetObject(_Tabellen[_TableName], OpenMode.ForRead))
            {
                _oids.Add(_oid);
            }
            _db.Purge(_oids);
            foreach (ObjectId _oid in _oids)
            {
                // Each remaining entry is opened for write in the caller's transaction and erased;
                // nothing is erased when Purge keeps every id.
                _tr.GetObject(_oid, OpenMode.ForWrite).Erase();
            }
        }
    }
}
