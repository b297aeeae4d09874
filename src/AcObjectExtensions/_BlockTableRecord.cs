/*
 * Extension methods on block table records, editors and databases that place block references,
 * manage attribute definitions, change draw order and move block definitions in and out of byte
 * arrays. Every insert path ends in dtAppendEntity, which appends an entity to an owner only while
 * the entity is not yet in a database, and most insert paths then call
 * _BlockReference.dtAddBlockAttributes to give the new reference its attribute references. Methods
 * that receive a Transaction work inside the caller's transaction and never commit it, while the
 * BlockTableRecord overloads that take a point and an owner start and commit their own. Export
 * writes a block through Wblock into a temporary drawing file and returns its bytes, and import
 * writes bytes to a temporary file and hands that file to the _Database import helpers. The
 * counting methods gather direct references plus those of the anonymous records derived from a
 * block, and can climb through containing blocks up to a layout.
 */
using Autodesk.AutoCAD.ApplicationServices;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using Autodesk.AutoCAD.Runtime;
using csExtensions;
using System.Collections;
using System.Collections.Generic;
using System.IO;


namespace AcObjectExtensions
{

    internal static class _BlockTableRecord
    {

        #region Eigene MEthoden

        /// <summary>
        /// Appends one entity to the owner record and registers it with the transaction, returning
        /// its ObjectId; the owner has to be open for write for AppendEntity to succeed.
        /// </summary>
        internal static ObjectId dtAppendEntity(
            this BlockTableRecord _Owner, Transaction _tr, Entity _ent
            )
        {

            // An entity that already has an ObjectId is left where it is and only its existing id
            // is returned, so calling this twice for the same entity never appends it twice.
            if (_ent.ObjectId == ObjectId.Null)
            {
                _Owner.AppendEntity(_ent);
                _tr.AddNewlyCreatedDBObject(_ent, true);
            }

            return _ent.ObjectId;
        }

        /// <summary>
        /// Appends each entity in list order and returns the ids in the same order, one per input
        /// entity; already resident entities contribute their existing id, and an empty list gives
        /// an empty result.
        /// </summary>
        internal static List<ObjectId> dtAppendEntity(
            this BlockTableRecord _OwnerBtr, Transaction _tr, List<Entity> _ents
            )
        {
            List<ObjectId> _oids = new List<ObjectId>();


            foreach (Entity _ent in _ents)
            {
                _oids.Add(dtAppendEntity(_OwnerBtr, _tr, _ent));
            }

            return _oids;
        }

        #endregion //Eigene MEthoden

        #region Inseratmethoden

        /// <summary>
        /// Interactive insert without attribute values and at scale 1, leaving the rotation prompt
        /// to the caller's flag.
        /// </summary>
        internal static ObjectId dtInsert(
            this Editor _ed,
            Transaction _tr,
            ObjectId _BlockTableRecordId,
            bool _AskForRotate
        )
        {
            return dtInsert(_ed, _tr,
                _BlockTableRecordId,
                null, //Keine Initialisierung der Attribute
                _AskForRotate,
                1 //Normweit
            );
        }
        /// <summary>
        /// Interactive insert with all defaults: no attribute values, the rotation prompt shown,
        /// and scale 1.
        /// </summary>
        internal static ObjectId dtInsert(
            this Editor _ed,
            Transaction _tr,
            ObjectId _BlockTableRecordId
        )
        {
            return dtInsert(_ed, _tr,
                _BlockTableRecordId,
                null, //Keine Initialisierung der Attribute
                true, //Immer den Winkel abfragen
                1 //Immer und überall normweit
            );
        }
        /// <summary>
        /// Interactive insert at the given uniform scale, with the rotation prompt shown and no
        /// attribute values.
        /// </summary>
        internal static ObjectId dtInsert(
            this Editor _ed,
            Transaction _tr,
            ObjectId _BlockTableRecordId,
            double _ScaleFaktor
        )
        {
            return dtInsert(_ed, _tr,
                _BlockTableRecordId,
                null, //Keine Initialisierung der Attribute
                true, //Immer den Winkel abfragen
                _ScaleFaktor //Angegebene Skalierung
            );
        }

        /// <summary>
        /// Interactive insert that fills attributes from the dictionary and keeps scale 1.
        /// </summary>
        internal static ObjectId dtInsert(
            this Editor _ed,
            Transaction _tr,
            ObjectId _BlockTableRecordId,
            Dictionary<string, string> _NewAttValues,
            bool _AskForRotate
            )
        {
            return dtInsert(_ed, _tr, _BlockTableRecordId,
                _NewAttValues,
                _AskForRotate,
                1 //Skalo immer normweit
            );
        }

        /// <summary>
        /// Lets the user drag a new reference into place, optionally rotate it, then appends it to
        /// the current space with its attributes. It returns the new reference id, or ObjectId.Null
        /// when the drag is not accepted or any exception occurs, since the empty catch below
        /// swallows every error. Nothing is committed here; the caller's transaction decides
        /// whether the reference is kept.
        /// </summary>
        internal static ObjectId dtInsert(
        this Editor _ed,
        Transaction _tr,
        ObjectId _BlockTableRecordId,
        Dictionary<string, string> _NewAttValues,
        bool _AskForRotate,
        double _ScaleFaktor
        )
        {

            ObjectId _BlockRefId = ObjectId.Null;

            // The target space is taken from the database that owns the block definition, so the
            // definition id also chooses the drawing the reference goes into.
            using (BlockTableRecord _Space = _Database.dtGetCurrentSpace(_BlockTableRecordId.Database, _tr))
            {
                try
                {
                    // The start point only seeds the reference; the jig moves it to the point the
                    // user picks.
                    Point3d _InsPoint = Point3d.Origin;

                    using (BlockReference _bref = new BlockReference(_InsPoint, _BlockTableRecordId))
                    {
                        // Scale3d with one argument applies the same factor to all three axes, so
                        // 2 gives (2, 2, 2).
                        _bref.ScaleFactors = new Scale3d(_ScaleFaktor);

                        BlockRefJig _BlockRefJig = new BlockRefJig(_bref);

                        // The jig edits _bref in place, so after a successful drag the reference
                        // already sits at the chosen point.
                        PromptResult _NewPointRes = _ed.Drag(_BlockRefJig);
                        // A status of Other triggers exactly one more drag; any other non-OK
                        // status skips the insert and leaves the result at ObjectId.Null.
                        if (_NewPointRes.Status == PromptStatus.Other)
                        {
                            _NewPointRes = _ed.Drag(_BlockRefJig); //Zweiter versuch
                        }

                        if (_NewPointRes.Status == PromptStatus.OK)
                        {
                            double _Winkel = 0;

                            // The angle stays 0 when no rotation is asked for or when the rotation
                            // prompt ends with any status other than OK, so cancelling the
                            // rotation still inserts the block unrotated.
                            if (_AskForRotate)
                            {
                                BlockJigRotate _JigRotate = new BlockJigRotate(_bref, "\nDrehwinkel: ");

                                PromptResult _ResRotate = _ed.Drag(_JigRotate);

                                if (_ResRotate.Status == PromptStatus.OK)
                                {
                                    _Winkel = _JigRotate.mActualRotation;
                                }
                            }

                            // Appending happens before the attributes are added, so the reference
                            // already has an id and an owner when its attribute references are
                            // created.
                            dtAppendEntity(_Space, _tr, _bref);

                            using (_bref)
                            {
                                _bref.Rotation = _Winkel;

                                // Attribute references come from the block definition; explicit
                                // values are written afterwards so they override the defaults
                                // copied here.
                                _BlockReference.dtAddBlockAttributes(_bref, _tr);

                                // A null or empty dictionary keeps the default attribute values
                                // from the definition.
                                if (_NewAttValues != null && _NewAttValues.Count > 0)
                                {
                                    _AttributeCollection.dtSetAttributes(_bref.AttributeCollection, _tr, _NewAttValues);
                                }
                                _BlockRefId = _bref.Id;
                            }
                        }
                    }
                }
                catch
                {
                }

            }

            // Holds the new reference id only when every step above finished; otherwise it is
            // still ObjectId.Null.
            return _BlockRefId;
        }
        #endregion //Inseratmethoden

        #region Methoden für neue Blockreferenz

        /// <summary>
        /// Places a reference at the given point in the model space of the definition's own
        /// database and returns the reference object rather than its id, all within the caller's
        /// transaction.
        /// </summary>
        internal static BlockReference dtInsert(
            this BlockTableRecord _btr,
            Transaction _tr,
            Point3d _ipt
            )
        {

            BlockReference _br = new BlockReference(_ipt, _btr.ObjectId);

            // Model space is used whatever space is current, unlike the Editor-based overloads
            // above.
            using (BlockTableRecord _Space = _Database.dtGetModelSpace(_btr.Database, _tr))
            {
                dtAppendEntity(_Space, _tr, _br);
            }

            // Attribute references are created after the append, following the same order as the
            // interactive insert.
            _BlockReference.dtAddBlockAttributes(_br, _tr);

            return _br;
        }

        /// <summary>
        /// Inserts with an empty layer name, which the next overload maps to the database's current
        /// layer.
        /// </summary>
        internal static ObjectId dtInsert(
            this BlockTableRecord _btr,
            Point3d _ipt,
            BlockTableRecord _Owner
            )
        {
            return dtInsert(_btr, _ipt, "", _Owner);

        }

        /// <summary>
        /// Inserts a reference at the point into the given owner record on a named layer, in a
        /// transaction of its own that is committed before the new id is returned.
        /// </summary>
        internal static ObjectId dtInsert(
            this BlockTableRecord _btr,
            Point3d _ipt,
            string _LayerName,
            BlockTableRecord _Owner
            )
        {

            ObjectId _oid = ObjectId.Null;
            BlockReference _br = new BlockReference(_ipt, _btr.ObjectId);

            Database _db = _Owner.Database;

            // The owner's database supplies both the transaction and the layer table, so the owner
            // and the definition are expected to live in the same database.
            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {
                ObjectId _NewLayerId = ObjectId.Null;

                // Only an exactly empty string selects the current layer; a name such as " " goes
                // through the lookup and may create a layer with that name.
                if (_LayerName == "")
                {
                    _NewLayerId = _db.Clayer;
                }
                else
                {
                    // An existing layer is reused; ObjectId.Null from the lookup means the layer
                    // must be created first.
                    _NewLayerId = _Database.dtGetLayerTableRecordId(_db, _tr, _LayerName);
                    if (_NewLayerId == ObjectId.Null)
                    {
                        _NewLayerId = _Database.dtAddLayer(_db, _tr, _LayerName);
                        if (_NewLayerId == ObjectId.Null)
                        {
                            // When the layer cannot be created, an error is printed and the
                            // reference falls back to the current layer instead of aborting the
                            // insert.
                            AcMain.ErrorHandler.PrintError(new System.Exception("Layer konnte nicht erzeugt werden"));
                            _NewLayerId = _db.Clayer;
                        }
                    }
                }
                _br.LayerId = _NewLayerId;

                _oid = dtAppendEntity(_Owner, _tr, _br);
                _BlockReference.dtAddBlockAttributes(_br, _tr);

                _tr.Commit();
            }

            return _oid;
        }

        /// <summary>
        /// Same as the layer overload above, with a uniform scale applied before appending.
        /// </summary>
        internal static ObjectId dtInsert(
            this BlockTableRecord _btr,
            Point3d _ipt,
            string _LayerName,
            double _ScaleFActor,
            BlockTableRecord _Owner
            )
        {

            ObjectId _oid = ObjectId.Null;
            BlockReference _br = new BlockReference(_ipt, _btr.ObjectId);

            Database _db = _Owner.Database;

            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {
                ObjectId _NewLayerId = ObjectId.Null;

                if (_LayerName == "")
                {
                    _NewLayerId = _db.Clayer;
                }
                else
                {
                    _NewLayerId = _Database.dtGetLayerTableRecordId(_db, _tr, _LayerName);
                    if (_NewLayerId == ObjectId.Null)
                    {
                        _NewLayerId = _Database.dtAddLayer(_db, _tr, _LayerName);
                        if (_NewLayerId == ObjectId.Null)
                        {
                            AcMain.ErrorHandler.PrintError(new System.Exception("Layer konnte nicht erzeugt werden"));
                            _NewLayerId = _db.Clayer;
                        }
                    }
                }
                _br.LayerId = _NewLayerId;
                // One factor is used on all three axes, so 0.5 halves the block in every
                // direction.
                _br.ScaleFactors = new Scale3d(_ScaleFActor);

                _oid = dtAppendEntity(_Owner, _tr, _br);

                _BlockReference.dtAddBlockAttributes(_br, _tr);

                _tr.Commit();
            }

            return _oid;
        }

        /// <summary>
        /// Inserts with a rotation in its own committed transaction; this overload and the next
        /// create no attribute references and set no layer.
        /// </summary>
        internal static ObjectId dtInsert(
            this BlockTableRecord _btr,
            Point3d _ipt,
            double _rotation,
            BlockTableRecord _Owner
            )
        {

            ObjectId _oid = ObjectId.Null;
            BlockReference _br = new BlockReference(_ipt, _btr.ObjectId);

            // The rotation is in radians, as with every AutoCAD entity angle, so Math.PI / 2 turns
            // the block a quarter turn.
            _br.Rotation = _rotation;

            Database _db = _Owner.Database;

            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {

                _oid = dtAppendEntity(_Owner, _tr, _br);

                _tr.Commit();
            }

            return _oid;
        }

        /// <summary>
        /// Rotated and uniformly scaled insert in a transaction of its own; like the rotation-only
        /// overload it adds no attribute references.
        /// </summary>
        internal static ObjectId dtInsert(
            this BlockTableRecord _btr,
            Point3d _ipt,
            double _rotation,
            double _ScaleFActor,
            BlockTableRecord _Owner
            )
        {

            ObjectId _oid = ObjectId.Null;
            BlockReference _br = new BlockReference(_ipt, _btr.ObjectId);
            Scale3d _Scale = new Scale3d(_ScaleFActor, _ScaleFActor, _ScaleFActor);

            _br.Rotation = _rotation;
            _br.ScaleFactors = _Scale;

            Database _db = _Owner.Database;

            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {

                _oid = dtAppendEntity(_Owner, _tr, _br);

                _tr.Commit();
            }

            return _oid;
        }

        #endregion //Methoden für neue Blockreferenz

        /// <summary>
        /// Opens the source record by id and copies its missing attribute definitions into this
        /// record.
        /// </summary>
        internal static void dtCopyAttributeDefinitionsBy(
            this BlockTableRecord _btr,
            Transaction _tr,
            ObjectId _copyByBtrId
            )
        {
            BlockTableRecord _copyByBtr = (BlockTableRecord)_tr.GetObject(_copyByBtrId, OpenMode.ForRead);
            dtCopyAttributeDefinitionsBy(_btr, _tr, _copyByBtr);
            _copyByBtr.Close();

        }

        /// <summary>
        /// Adds to this record clones of the source record's attribute definitions whose tags this
        /// record lacks. Tags are compared in upper case, so if this record has NAME and the source
        /// has name and Type, only Type is cloned. Only definitions change; existing references
        /// gain no new attribute references here.
        /// </summary>
        internal static void dtCopyAttributeDefinitionsBy(
            this BlockTableRecord _btr,
            Transaction _tr,
            BlockTableRecord _copyByBtr
            )
        {
            // Collects the upper-cased tags already defined in the target so duplicates can be
            // skipped in the second loop.
            List<string> _AttDefs = new List<string>();
            foreach (ObjectId _oid in _btr)
            {
                Entity _ent = (Entity)_tr.GetObject(_oid, OpenMode.ForRead);
                // The exact type is compared, so only objects whose runtime type is precisely
                // AttributeDefinition count as definitions.
                if (_ent.GetType() == typeof(AttributeDefinition))
                {
                    _AttDefs.Add(((AttributeDefinition)_ent).Tag.ToUpper());
                }

                _ent.Close();

            }

            foreach (ObjectId _oid in _copyByBtr)
            {
                Entity _ent = (Entity)_tr.GetObject(_oid, OpenMode.ForRead);
                if (_ent.GetType() == typeof(AttributeDefinition)
                    && !_AttDefs.Contains(((AttributeDefinition)_ent).Tag.ToUpper()))
                {
                    // The clone is a new, non-resident object, so dtAppendEntity really appends it
                    // to the target record.
                    AttributeDefinition _attdef = (AttributeDefinition)_ent.Clone();

                    dtAppendEntity(_btr, _tr, _attdef);
                    _attdef.Close();
                }
                _ent.Close();
            }
        }

        #region Methoden für Blockattribute

        /// <summary>
        /// Returns the id-to-tag map of all attribute definitions, constant ones included.
        /// </summary>
        internal static Dictionary<ObjectId, string> dtGetAttributeDefinitions(
            this BlockTableRecord _btr,
            Transaction _tr)
        {
            return dtGetAttributeDefinitions(_btr, _tr, true);
        }

        /// <summary>
        /// Maps each attribute definition's id to its tag as written, without case changes;
        /// constant definitions are only kept when the flag is set. A record without definitions
        /// gives an empty dictionary.
        /// </summary>
        internal static Dictionary<ObjectId, string> dtGetAttributeDefinitions(
            this BlockTableRecord _btr, Transaction _tr,
            
            /// <summary>
            /// Bei einem dynamischen Block müssen konstante Attribute immer berücksichtigt werden
            /// </summary>
            bool _IncludeConstantAttributes
            )
        {
            Dictionary<ObjectId, string> _attdefs = new Dictionary<ObjectId, string>();

            foreach (ObjectId _oid in _btr)
            {
                Entity _ent = (Entity)_tr.GetObject(_oid, OpenMode.ForRead);

                try
                {
                    if (_ent.GetType() == typeof(AttributeDefinition))
                    {
                        // Constant definitions are skipped unless requested, while non-constant
                        // ones are always taken.
                        if (((AttributeDefinition)_ent).Constant)
                        {
                            if (_IncludeConstantAttributes)
                            {
                                _attdefs.Add(_oid, ((AttributeDefinition)_ent).Tag);
                            }
                        }
                        else
                        {
                            _attdefs.Add(_oid, ((AttributeDefinition)_ent).Tag);
                        }
                    }

                }
                finally
                {
                    if (_ent != null) _ent.Dispose();
                }
            }

            return _attdefs;
        }

        /// <summary>
        /// Attributdefinition zu einem Block hinzufügen
        /// </summary>
        /// <param name="_btr">Blockdefinition</param>
        /// <param name="_AttdefObjects">Liste mit neu zu vergebenen Attributen</param>
        internal static void dtAddAttributes(this BlockTableRecord _btr, 
            Transaction _tr,List<AttributeDefinition> _AttdefObjects)
        {
            // Adds the given definitions to this record when their tags are missing and adds a
            // matching attribute reference to each reference of the block. Tags are keyed in upper
            // case, so two input definitions with the same tag in any case make Hashtable.Add
            // throw. The record has to be open for write for AppendEntity.
            Hashtable _Attributes = new Hashtable();
            foreach (AttributeDefinition _attdef in _AttdefObjects)
            {
                _Attributes.Add(_attdef.Tag.ToUpper(), _attdef);
            }

            // A second table is filled so tags already on the record can be removed from it while
            // the first stays intact for the lookups below.
            Hashtable _mAttributs = new Hashtable();
            foreach (string _tag in _Attributes.Keys)
            {
                _mAttributs.Add(_tag, _Attributes[_tag]);
            }

            // Proxies, erased records, external or overlay references and layout records are left
            // unchanged.
            if (!_btr.IsAProxy && !_btr.IsErased && !_btr.IsFromExternalReference
                && !_btr.IsFromOverlayReference && !_btr.IsLayout)
            {

                foreach (ObjectId _oid in _btr)
                {
                    Entity _ent = (Entity)_tr.GetObject(_oid, OpenMode.ForRead);

                    // Non-definition entities keep an empty tag, which matches no input key unless
                    // an input definition has an empty tag.
                    string _tag = "";
                    if (_ent.GetType() == typeof(AttributeDefinition))
                    {
                        _tag = ((AttributeDefinition)_ent).Tag;
                    }

                    _ent.Close();

                    // A tag the record already has is dropped from the set to add, so existing
                    // definitions are neither duplicated nor replaced.
                    if (_Attributes.Contains(_tag.ToUpper()))
                    {
                        _mAttributs.Remove(_tag.ToUpper());
                    }

                }

                if (_mAttributs.Count > 0)
                {
                    foreach (string _tag in _mAttributs.Keys)
                    {
                        // Each remaining input definition is cloned, so the caller's objects are
                        // never appended themselves.
                        AttributeDefinition _AttdefToAdd =
                            (AttributeDefinition)((Entity)_mAttributs[_tag]).Clone();

                        _btr.AppendEntity(_AttdefToAdd);
                        _tr.AddNewlyCreatedDBObject(_AttdefToAdd, true);

                        // The first argument false asks for indirect references as well, so
                        // references nested inside other blocks also receive the new attribute.
                        ObjectIdCollection _brefIds = _btr.GetBlockReferenceIds(false, true);
                        foreach (ObjectId _Bid in _brefIds)
                        {
                            try
                            {
                                BlockReference _bref =
                                    (BlockReference)_tr.GetObject(_Bid, OpenMode.ForWrite);

                                AttributeReference _NewRef = new AttributeReference();
                                // SetAttributeFromBlock copies the definition's settings into the
                                // new attribute reference through the reference's block transform.
                                _NewRef.SetAttributeFromBlock(_AttdefToAdd, _bref.BlockTransform);

                                // The position is moved into drawing coordinates with the same
                                // transform; for a reference at (10, 5) with scale 1 and no
                                // rotation, a definition at (1, 0) lands at (11, 5).
                                _NewRef.Position = _AttdefToAdd.Position.TransformBy(_bref.BlockTransform);
                                _bref.AttributeCollection.AppendAttribute(_NewRef);
                                _tr.AddNewlyCreatedDBObject(_NewRef, true);

                                _bref.Close();
                            }
                            catch
                            { }
                        }


                    }

                }
            }


        }
        #endregion //Methoden für Blockattribute

        #region Draworder

        /// <summary>
        /// Brings the given entities to the front of this record's draw order using its
        /// DrawOrderTable, opened for write.
        /// </summary>
        internal static void dtDraworder_ToTop(
            this BlockTableRecord _btr,
            Transaction _tr,
            ObjectIdCollection _doOids
            )
        {

            DrawOrderTable _Dot =
                (DrawOrderTable)_tr.GetObject(_btr.DrawOrderTableId, OpenMode.ForWrite);

            _Dot.MoveToTop(_doOids);
            _Dot.Close();
        }

        /// <summary>
        /// Sends the given entities to the back of this record's draw order using its
        /// DrawOrderTable, opened for write.
        /// </summary>
        internal static void dtDraworder_ToBottom(
            this BlockTableRecord _btr,
            Transaction _tr,
            ObjectIdCollection _doOids
            )
        {

            DrawOrderTable _Dot =
                (DrawOrderTable)_tr.GetObject(_btr.DrawOrderTableId, OpenMode.ForWrite);

            _Dot.MoveToBottom(_doOids);
            _Dot.Close();

        }
        #endregion //Draworder

        /// <summary>
        /// Copies the block under a new name in the same database by writing it to a temporary
        /// database and inserting that back; the returned id is the new definition. The transaction
        /// argument is not used.
        /// </summary>
        internal static ObjectId dtCloneBlockTableRecord(this BlockTableRecord _btr,
            Transaction _tr,
            string _Name)
        {
            // Wblock turns the block's contents into the model space of a new database; Insert
            // with false leaves that source database intact, and the using disposes it afterwards.
            using (Database _SourceDwg = _btr.Database.Wblock(_btr.ObjectId))
                return _btr.Database.Insert(_Name, _SourceDwg, false);

        }

        #region Methode für Import in DB oder von DB

        /// <summary>
        /// Writes a block definition into a temporary drawing file and returns its bytes, or null
        /// when no drawing version could be saved. With the layer flag set, every model space
        /// entity moves to layer 0 while keeping the color and linetype it inherited from its
        /// layer.
        /// </summary>
        internal static byte[] dtConvertBlockTableRecordToStream(
            this Database _db,
            ObjectId _btrId,
            string _Name,
            bool _ChanegeToLayer0
            )
        {
            // GetTempFileName creates the file immediately; SaveAs overwrites it with the drawing
            // below.
            string _DwgName = System.IO.Path.GetTempFileName();
            bool _SavedOk = false;

            using (Database _SourceDwg = _db.Wblock(_btrId))
            {

                if (_ChanegeToLayer0)
                {

                    using (Transaction _tr = _SourceDwg.TransactionManager.StartTransaction())
                    {

                        // After Wblock the block's entities are in the model space of the new
                        // database, so this loop covers the whole block content.
                        using (BlockTableRecord _Space = _Database.dtGetModelSpace(_SourceDwg, _tr))
                        {
                            foreach (ObjectId _ent in _Space)
                            {

                                // The last argument true opens entities on locked layers as well,
                                // so the later UpgradeOpen can change them.
                                DBObject _obj =
                                    (DBObject)_tr.GetObject(_ent, OpenMode.ForRead, false, true);

                                try
                                {
                                    // Non-entity objects in the space are passed over.
                                    if (typeof(Entity).IsAssignableFrom(_obj.GetType()))
                                    {
                                        Entity _newEnt = (Entity)_obj;
                                        Color _NewColor = _newEnt.Color;
                                        ObjectId _NewLinetypeId = _newEnt.LinetypeId;

                                        // Entities already on layer 0 keep their own color and
                                        // linetype.
                                        if (_newEnt.Layer != "0")
                                        {
                                            LayerTableRecord _ltr = (LayerTableRecord)_tr.GetObject(
                                                _newEnt.LayerId, OpenMode.ForRead);
                                            try
                                            {
                                                // ByLayer values are resolved from the original
                                                // layer before the move, so an entity on a red layer
                                                // with color ByLayer becomes an explicit red entity
                                                // on layer 0.
                                                if (_newEnt.Color == _Color._ByLayer)
                                                {
                                                    _NewColor = _ltr.Color;
                                                }
                                                if (_newEnt.LinetypeId == _SourceDwg.ByLayerLinetype)
                                                {
                                                    _NewLinetypeId = _ltr.LinetypeObjectId;
                                                }
                                            }
                                            finally
                                            {

                                                if (_ltr != null) _ltr.Dispose();
                                            }
                                        }

                                        // The entity was opened for read; UpgradeOpen switches it
                                        // to write before the layer, color and linetype are set.
                                        _newEnt.UpgradeOpen();
                                        _newEnt.Layer = "0";
                                        _newEnt.Color = _NewColor;
                                        _newEnt.LinetypeId = _NewLinetypeId;
                                    }
                                }
                                finally
                                {

                                    if (_obj != null) _obj.Dispose();
                                }
                            }


                        }


                        // Once nothing references the old layers any more, purging the layer table
                        // removes them from the exported drawing.
                        _Database.dtPurgeTable(_SourceDwg, _tr, AcTableNames.Layer);

                        _tr.Commit();
                    }
                }

                bool _SaveFehlerfrei = true;
                // Copies the known drawing versions into a list so tried entries can be removed
                // one at a time.
                List<DwgVersion> _LstDwgVersions = new List<DwgVersion>();
                foreach (DwgVersion _ver in DwgVersionen.DwgVersions) { _LstDwgVersions.Add(_ver); }

                // The first entry is removed before saving starts, so the first attempt uses the
                // second entry of DwgVersionen.DwgVersions.
                _LstDwgVersions.RemoveAt(0); //Höchste Version ist die aktuelle

                // Tries the versions in list order until one SaveAs succeeds; with remaining
                // versions A and B, a failure on A leads to B, and a failure on B shows the alert
                // and ends the loop with nothing saved.
                while (_SaveFehlerfrei)
                {
                    DwgVersion _dwgVer = _LstDwgVersions[0];
                    _LstDwgVersions.RemoveAt(0); //immer die erste entfernen

                    try
                    {
                        _SourceDwg.SaveAs(_DwgName, _dwgVer);
                        _SaveFehlerfrei = false;
                        _SavedOk = true;
                    }
                    catch
                    {
                        //Nächste Version versuchen
                    }

                    // When the last version has also failed, the loop flag is cleared so the loop
                    // stops, and the user gets an alert.
                    if (_SaveFehlerfrei && _LstDwgVersions.Count == 0)
                    {
                        _SaveFehlerfrei = false; //Zwingender Abbruch der Schleife
                        Application.ShowAlertDialog("Fehler beim Speichern des Blocks");
                    }
                }

                // CloseInput(true) reads everything still pending from the database and releases
                // its input file before the database is disposed.
                _SourceDwg.CloseInput(true);
            }
            byte[] _daten = null;

            // Only a saved file is read into the byte array and deleted; otherwise null is
            // returned.
            if (_SavedOk)
            {
                System.IO.FileInfo _SourceFileInfo = new FileInfo(_DwgName);
                _daten = _SourceFileInfo.dtToBlob();
                System.IO.File.Delete(_DwgName);
            }

            return _daten;

        }

        /// <summary>
        /// Writes the bytes to a temporary file and imports the drawing in it as a block of the
        /// given name through _Database.dtImportBlockDWG, returning the id it reports.
        /// </summary>
        internal static ObjectId dtInsertBlockByStream(
            this Database _db,
            byte[] _daten,
            Transaction _tr,
            string _BlockName
            )
        {
            string _Name = System.IO.Path.GetTempFileName();
            _Name.dtBlobToFile(_daten);
            // Stays ObjectId.Null unless the import helper sets it through its out parameter.
            ObjectId _BlkId = ObjectId.Null;

            _Database.dtImportBlockDWG(_db, _tr, _Name, out _BlkId, _BlockName);

            return _BlkId;
        }

        /// <summary>
        /// Same as dtInsertBlockByStream, but imports through the helper that also moves the
        /// imported content to layer 0.
        /// </summary>
        internal static ObjectId dtInsertBlockByStreamAndSetAllToLayer0(
            this Database _db,
            byte[] _daten,
            Transaction _tr,
            string _BlockName
            )
        {
            string _Name = System.IO.Path.GetTempFileName();
            _Name.dtBlobToFile(_daten);
            ObjectId _BlkId = ObjectId.Null;

            _Database.dtImportBlockDWGAndSetAllToLayer0(_db, _tr, _Name, out _BlkId, _BlockName);

            return _BlkId;
        }
        #endregion //Methode für Import in DB oder von DB

        #region Methode wegen Ansichten von dynamischen Blöcken

        /// <summary>
        /// Returns the visibility state names of a dynamic block, read from the visibility
        /// parameter in its ACAD_ENHANCEDBLOCK evaluation graph; a non-dynamic block gives an empty
        /// list.
        /// </summary>
        internal static List<string> dtGetViewStates(
            this BlockTableRecord _btr,
            Transaction _tr
            )
        {
            /// <summary>
            /// Sucht die Ansichten eines dynamischen Blocks auf Blockreferenzebene
            /// </summary>
            /// <param name="_btr">Blocktabelleneintrag</param>
            /// <returns>Liste mit Ansichtsnamen</returns>

            List<string> _Ansichten = new List<string>();

            if (_btr.IsDynamicBlock)
            {

                // A dynamic block's parameters live in the record's extension dictionary, under
                // the ACAD_ENHANCEDBLOCK entry.
                ObjectId _oid = _btr.ExtensionDictionary;
                DBObject _dbo = _tr.GetObject(_oid, OpenMode.ForRead);
                DBDictionary _dbd = (DBDictionary)_dbo;

                List<string> _dNames = _DbDictionary.dtGetKeys(_dbd);
                bool _found = false;

                foreach (string _name in _dNames)
                {
                    // The key is compared in upper case, so any spelling in case matches.
                    if (_name.ToUpper() == "ACAD_ENHANCEDBLOCK")
                    {
                        DBObject _dbo2 = _tr.GetObject(_dbd.GetAt(_name), OpenMode.ForRead);
                        if (_dbo2.GetType() == typeof(Autodesk.AutoCAD.Internal.DatabaseServices.EvalGraph))
                        {
                            Autodesk.AutoCAD.Internal.DatabaseServices.EvalGraph _eg
                                = (Autodesk.AutoCAD.Internal.DatabaseServices.EvalGraph)_dbo2;

                            // Walks every node of the graph, looking for the visibility parameter
                            // by its runtime class name.
                            int[] _nodeids = _eg.GetAllNodes();
                            foreach (int _nodeidx in _nodeids)
                            {
                                uint _id = (uint)(_nodeidx);
                                DBObject _node = _eg.GetNode(_id, OpenMode.ForRead, _tr);

                                // Only the first node whose class name matches is read; later
                                // nodes are skipped through the break below.
                                if ("AcDbBlockVisibilityParameter".ToUpper() == _node.GetRXClass().Name.ToUpper())
                                {
                                    Autodesk.AutoCAD.Internal.DatabaseServices.Block1PointParameter _pathParam =
                                        (Autodesk.AutoCAD.Internal.DatabaseServices.Block1PointParameter)_node;

                                    // Each value in the value set of the parameter's property
                                    // descriptions is one visibility state name, added in the
                                    // stored order.
                                    foreach (Autodesk.AutoCAD.Internal.DatabaseServices.BlockParameterPropertyDescriptor _propDesc in
                                        _pathParam.PropertyDescription)
                                    {
                                        // reading data from options
                                        for (int i = 0; i < _propDesc.ValueSetValues.Length; i++)
                                        {
                                            string _txt = (string)_propDesc.ValueSetValues.GetValue(i);
                                            _Ansichten.Add(_txt);
                                        }
                                    }

                                    ObjectIdCollection _oIds = _btr.GetBlockReferenceIds(
                                        true, // 1st - direct references only or not
                                        true // 2nd - include dynamic or not
                                        );

                                    foreach (ObjectId _AnonymousBlockId in _btr.GetAnonymousBlockIds())
                                    {
                                        BlockTableRecord _Annobtr = (BlockTableRecord)_tr.GetObject(_AnonymousBlockId, OpenMode.ForRead);
                                        foreach (ObjectId _boid in _Annobtr.GetBlockReferenceIds(
                                            true, // 1st - direct references only or not
                                            true // 2nd - include dynamic or not
                                        ))
                                        {
                                            _oIds.Add(_boid);
                                        }
                                        _Annobtr.Close();
                                    }

                                    _found = true;
                                }
                                _node.Close();

                                // Leaves the node loop and, through the outer check, the
                                // dictionary loop once the visibility parameter has been handled.
                                if (_found)
                                {
                                    break;
                                }
                            }
                        }
                        _dbo2.Close();
                    }
                    if (_found)
                    {
                        break;
                    }
                }

                _dbo.Close();
            }

            return _Ansichten;
        }
        #endregion //Methode wegen Ansichten von dynamischen Blöcken

        #region Methode für das Zählen von Blockreferenzen

        /// <summary>
        /// Liefert alle Blockreferenzen, inkl. dynamische
        /// </summary>
        /// <param name="_btr">BlockTableRecord</param>
        /// <param name="_tr">die Transaktion</param>
        /// <returns>Objektliste mit allen Blockreferenzen auf diesen BTR</returns>
        internal static ObjectIdCollection dtGetBlockreferencies(
            this BlockTableRecord _btr,
            Transaction _tr,
            bool _IncludeDynamicReferencies
            )
        {

            ObjectIdCollection _brefIds = _btr.GetBlockReferenceIds(
                true, // 1st - direct references only or not
                true // 2nd - include dynamic or not
                );

            // With the flag false only direct references are returned.
            if (_IncludeDynamicReferencies)
            {
                ObjectIdCollection _ann = _btr.GetAnonymousBlockIds();


                // Each anonymous record is opened only to collect its own direct references into
                // the same collection.
                foreach (ObjectId _AnonymousBlockId in _ann)
                {
                    BlockTableRecord _Annobtr = (BlockTableRecord)_tr.GetObject(_AnonymousBlockId, OpenMode.ForRead);
                    foreach (ObjectId _boid in _Annobtr.GetBlockReferenceIds(
                        true, // 1st - direct references only or not
                        true // 2nd - include dynamic or not
                        ))
                    {
                        _brefIds.Add(_boid);
                    }
                    _Annobtr.Close();
                }
            }
            return _brefIds;
        }

        /// <summary>
        /// Returns this record's name followed by each distinct name reported by its references,
        /// including those of anonymous records; with the flag false the list holds only the
        /// record's own name.
        /// </summary>
        internal static List<string> dtGetBlockDynamicNames(
            this BlockTableRecord _btr, Transaction _tr,
            bool _IncludeDynamicReferencies
            )
        {
            /// <summary>
            /// Liste der Blocknamen, auch die dynamischer Blöcke
            /// </summary>
            /// <param name="_btr"></param>
            /// <param name="_tr"></param>
            /// <returns></returns>
            List<string> _result = new List<string>();

            // The record's own name always comes first.
            _result.Add(_btr.Name);

            if (!_IncludeDynamicReferencies) return _result;

            ObjectIdCollection _brefIds = _btr.GetBlockReferenceIds(
                true, // 1st - direct references only or not
                true // 2nd - include dynamic or not
                );


            if (_IncludeDynamicReferencies)
            {
                ObjectIdCollection _ann = _btr.GetAnonymousBlockIds();


                foreach (ObjectId _AnonymousBlockId in _ann)
                {
                    BlockTableRecord _Annobtr = (BlockTableRecord)_tr.GetObject(_AnonymousBlockId, OpenMode.ForRead);
                    foreach (ObjectId _boid in _Annobtr.GetBlockReferenceIds(
                        true, // 1st - direct references only or not
                        true // 2nd - include dynamic or not
                        ))
                    {
                        _brefIds.Add(_boid);
                    }
                    _Annobtr.Close();
                }
            }

            // Names are added once each, in the order references are found; a reference reporting
            // a name already in the list adds nothing.
            foreach (ObjectId _oid in _brefIds)
            {
                BlockReference _br = (BlockReference)_tr.GetObject(_oid, OpenMode.ForRead);

                try
                {
                    if (!_result.Contains(_br.Name))
                    {
                        _result.Add(_br.Name);
                    }
                }
                finally
                {
                    if (_br != null) _br.Dispose();
                }

            }

            return _result;

        }

        /// <summary>
        /// Methode, die alle Blockreferenzen des Namens (dynamischer) Block
        /// mit einem bestimmten Ansichtszustand liefert
        /// </summary>
        /// <param name="_btr">BlocktableRecord des Blocks</param>
        /// <param name="_tr">Transaction</param>
        /// <param name="_ViewState">Name der Ansicht</param>
        /// <returns></returns>
        internal static ObjectIdCollection dtGetBlockReferencesByViewState(
            this BlockTableRecord _btr,
            Transaction _tr,
            string _ViewState)
        {
            ObjectIdCollection _oids = new ObjectIdCollection();

            ObjectIdCollection _brefIds =
                dtGetBlockreferencies(_btr, _tr, true);

            foreach (ObjectId _oid in _brefIds)
            {
                DBObject _dbobj = _tr.GetObject(_oid, OpenMode.ForRead);

                // Only objects whose exact type is BlockReference and that belong to a dynamic
                // block are examined.
                if (_dbobj.GetType() == typeof(BlockReference)
                    && ((BlockReference)_dbobj).IsDynamicBlock)
                {
                    BlockReference _brefDyn = (BlockReference)_dbobj;
                    DynamicBlockReferencePropertyCollection _prop =
                        _brefDyn.DynamicBlockReferencePropertyCollection;

                    for (int i = 0; i < _prop.Count; i++)
                    {
                        DynamicBlockReferenceProperty _dynProp = _prop[i];
                        // Only properties with type code 5 are read, and their value is cast to a
                        // string before the comparison.
                        if (_dynProp.PropertyTypeCode == 5)
                        {
                            string _txt = (string)_dynProp.Value;
                            // A reference is added once for each matching property, so several
                            // matching properties add it several times.
                            if (_ViewState.ToUpper() == _txt.ToUpper()) _oids.Add(_oid);
                        }
                    }
                }
            }

            return _oids;
        }

        /// <summary>
        /// Counts references of this block plus the references of every block that contains it,
        /// climbing until the owner is a layout or model space. If one reference of A lies in block
        /// B and B is referenced three times in model space, the count is 1 + 3 = 4.
        /// </summary>
        internal static int dtGetBlockReferencesCountIncludeNested(
            this BlockTableRecord _btr, Transaction _tr, 
            Database _db,
            bool _IncludeLayouts,
            bool _IncludeDynamicReferencies)
        {

            int _cnt = 0;

            // The stop set is the layout records plus model space, added when it is not already
            // listed.
            List<ObjectId> _Layouts = _Layout.dtGetLayouts(_db, _tr, true);
            ObjectId _ms = SymbolUtilityServices.GetBlockModelSpaceId(_db);
            if (!_Layouts.Contains(_ms))
            {
                _Layouts.Add(_ms);
            }

            // Each reference of this block starts a separate owner walk with its own collection,
            // so a containing block's references are counted again for every reference of this
            // block; two references of A inside B give 8 in the example above.
            ObjectIdCollection _oids = dtGetBlockreferencies(_btr, _tr, _IncludeDynamicReferencies);
            foreach (ObjectId _oid in _oids)
            {
                ObjectIdCollection _Brefs = new ObjectIdCollection();
                using (BlockReference _bref =
                    (BlockReference)_tr.GetObject(_oid, OpenMode.ForRead))
                {
                    // The reference itself is counted as 1 before its containing references are
                    // added.
                    _Brefs.Add(_oid);
                    GetOwners(_tr, _bref, _Layouts, ref _Brefs);
                }

                _cnt += _Brefs.Count;
            }
            return _cnt;
        }

        /// <summary>
        /// Adds every reference of the block that owns _br, then repeats for each of those, until
        /// an owner is in the stop set.
        /// </summary>
        private static void GetOwners(
            Transaction _tr,
            BlockReference _br,
            List<ObjectId> _Layouts,
            ref ObjectIdCollection _oids)
        {

            // An owner found in the layouts list ends the walk for this branch.
            if (!_Layouts.Contains(_br.OwnerId))
            {
                ObjectIdCollection _brefs = new ObjectIdCollection();
                using (BlockTableRecord _Owner =
                    (BlockTableRecord)_tr.GetObject(_br.OwnerId, OpenMode.ForRead))
                {
                    // References of anonymous records are included here, so dynamic instances of a
                    // containing block are counted as well.
                    _brefs = _Owner.dtGetBlockreferencies(_tr, true);
                }

                foreach (ObjectId _oid in _brefs)
                {
                    // References already collected are not visited again, which stops the
                    // recursion from looping and keeps each reference counted once per walk.
                    if (!_oids.Contains(_oid))
                    {
                        _oids.Add(_oid);
                        using (BlockReference _brN =
                            (BlockReference)_tr.GetObject(_oid, OpenMode.ForRead))
                        {
                            GetOwners(_tr, _brN, _Layouts, ref _oids);
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Builds one OwnerByBlockreference entry for each direct reference of each block table
        /// record returned by dtGetBlockTableRecords.
        /// </summary>
        internal static OwnersByBlockreference dtGetBlockReferencesCountAll(
            this Database _db, 
            Transaction _tr)
        {
            OwnersByBlockreference _OwnersByBlockreference = new OwnersByBlockreference();

            foreach (ObjectId _oid in _db.dtGetBlockTableRecords(_tr, true))
            {
                using (BlockTableRecord _btr =
                    (BlockTableRecord)_tr.GetObject(_oid, OpenMode.ForRead))
                {
                    // Only direct references are taken here, so references to anonymous records
                    // appear under those records rather than under their dynamic block.
                    foreach (ObjectId _brOid in
                        _btr.dtGetBlockreferencies(_tr, false))
                    {
                        using (BlockReference _br =
                            (BlockReference)_tr.GetObject(_brOid, OpenMode.ForRead))
                        {
                            _OwnersByBlockreference.Add(new OwnerByBlockreference(_br));
                        }
                    }
                }
            }

            return _OwnersByBlockreference;

        }
        #endregion //Methode für das Zählen von Blockreferenzen

    }

}
