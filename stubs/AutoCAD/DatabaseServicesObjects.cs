// Plain stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices API (AutoCAD is not here); in memory: tables, blocks, entities, dictionaries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    #region Symboltabellen

    /// <summary>Namen ohne Beachtung der Groß-/Kleinschreibung; gelöschte Einträge zählen nicht</summary>
    [Serializable]
    public abstract class SymbolTable : DBObject, IEnumerable
    {
        internal readonly List<SymbolTableRecord> Records = new List<SymbolTableRecord>();

        public ObjectId this[string _Key] => (Find(_Key) ?? throw new Exception(ErrorStatus.KeyNotFound)).ObjectId;

        public bool Has(string _Key) => Find(_Key) != null;

        public bool Has(ObjectId _Id) => !_Id.IsErased && Records.Contains(_Id.Obj as SymbolTableRecord);

        public ObjectId Add(SymbolTableRecord _Value)
        {
            if (Has(_Value.Name))
                throw new Exception(ErrorStatus.DuplicateRecordName);
            Records.Add(_Value);
            return Database.AddObject(_Value, this);
        }

        public IEnumerator GetEnumerator() => ObjectIdCollection.Live(Records).GetEnumerator();

        private SymbolTableRecord Find(string _Name) => Records.Find(r => !r.IsErased && string.Equals(r.Name, _Name, StringComparison.OrdinalIgnoreCase));
    }

    [Serializable]
    public class BlockTable : SymbolTable
    {
    }

    [Serializable]
    public class LayerTable : SymbolTable
    {
    }

    [Serializable]
    public class LinetypeTable : SymbolTable
    {
    }

    [Serializable]
    public class TextStyleTable : SymbolTable
    {
    }

    [Serializable]
    public class DimStyleTable : SymbolTable
    {
    }

    [Serializable]
    public class RegAppTable : SymbolTable
    {
    }

    [Serializable]
    public class ViewTable : SymbolTable
    {
    }

    [Serializable]
    public class UcsTable : SymbolTable
    {
    }

    [Serializable]
    public class ViewportTable : SymbolTable
    {
    }

    [Serializable]
    public abstract class SymbolTableRecord : DBObject
    {
        /// <summary>Eintrag der Vorgabezeichnung (Layer 0, Linientypen, Standard, Bereiche): Purge lässt ihn</summary>
        internal bool IsDefault;

        public string Name { get; set; } = "";
    }

    [Serializable]
    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);

        public ObjectId LinetypeObjectId { get; set; }

        internal override IEnumerable<ObjectId> Uses() => new[] { LinetypeObjectId };
    }

    [Serializable]
    public class LinetypeTableRecord : SymbolTableRecord
    {
    }

    [Serializable]
    public class TextStyleTableRecord : SymbolTableRecord
    {
    }

    [Serializable]
    public class DimStyleTableRecord : SymbolTableRecord
    {
    }

    [Serializable]
    public class RegAppTableRecord : SymbolTableRecord
    {
    }

    [Serializable]
    public class UcsTableRecord : SymbolTableRecord
    {
    }

    [Serializable]
    public class ViewportTableRecord : SymbolTableRecord
    {
    }

    [Serializable]
    public class ViewTableRecord : SymbolTableRecord
    {
        public bool IsPaperspaceView { get; set; }

        public Point2d CenterPoint { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }
    }

    #endregion

    #region Blöcke

    [Serializable]
    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        internal readonly List<Entity> Entities = new List<Entity>();
        /// <summary>Die anonymen Kopien (*U…) eines dynamischen Blocks</summary>
        internal readonly List<BlockTableRecord> AnonymousBlocks = new List<BlockTableRecord>();
        private ObjectId _DrawOrderTableId;

        public Point3d Origin { get; set; }

        public ObjectId LayoutId { get; set; }

        public bool IsLayout => !LayoutId.IsNull;

        public bool IsAnonymous => Name.StartsWith("*") && !IsLayout;

        /// <summary>Der Stand-in kennt keine externen Referenzen</summary>
        public bool IsFromExternalReference => false;

        public bool IsFromOverlayReference => false;

        public bool IsDynamicBlock => Graph != null;

        public ObjectId DrawOrderTableId => _DrawOrderTableId.IsNull ? _DrawOrderTableId = Database.AddObject(new DrawOrderTable(), this) : _DrawOrderTableId;

        /// <summary>Der Graph unter "ACAD_ENHANCEDBLOCK" im Erweiterungswörterbuch, null: kein dynamischer Block</summary>
        internal EvalGraph Graph
        {
            get
            {
                DBDictionary _Dict = ExtensionDictionary.Obj as DBDictionary;
                return _Dict != null && _Dict.Contains("ACAD_ENHANCEDBLOCK") ? _Dict.GetAt("ACAD_ENHANCEDBLOCK").Obj as EvalGraph : null;
            }
        }

        public ObjectId AppendEntity(Entity _Entity)
        {
            Entities.Add(_Entity);
            return Database.AddEntity(_Entity, this);
        }

        public IEnumerator GetEnumerator() => ObjectIdCollection.Live(Entities).GetEnumerator();

        /// <summary>Die Referenzen auf diesen Block; ohne _DirectOnly auch die der Blöcke, in denen sie stehen</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool _DirectOnly, bool _ForceValidity)
        {
            // _ForceValidity is only handed on to the nested calls and changes nothing in this
            // stub, whereas in AutoCAD passing true asks for the reference data to be brought up
            // to date before the ids are collected.
            ObjectIdCollection _Ids = new ObjectIdCollection();
            foreach (DBObject _Obj in Database.Objects)
            {
                BlockReference _Br = _Obj as BlockReference;
                if (_Br == null || _Br.IsErased || _Br.BlockTableRecord != ObjectId)
                    continue;
                _Ids.Add(_Br.ObjectId);
                BlockTableRecord _Owner = _Br.Owner as BlockTableRecord;
                if (!_DirectOnly && _Owner != null && !_Owner.IsLayout)
                    foreach (ObjectId _Id in _Owner.GetBlockReferenceIds(false, _ForceValidity))
                        _Ids.Add(_Id);
            }
            return _Ids;
        }

        public ObjectIdCollection GetAnonymousBlockIds() => ObjectIdCollection.Live(AnonymousBlocks);
    }

    /// <summary>Die Zeichenreihenfolge der Elemente eines Blocks; neue Elemente liegen oben</summary>
    [Serializable]
    public class DrawOrderTable : DBObject
    {
        private List<ObjectId> _Order = new List<ObjectId>();

        public void MoveToTop(ObjectIdCollection _ObjectIds)
        {
            List<ObjectId> _Full = FullOrder();
            foreach (ObjectId _Id in _ObjectIds)
            {
                _Full.Remove(_Id);
                _Full.Add(_Id);
            }
            _Order = _Full;
        }

        public void MoveToBottom(ObjectIdCollection _ObjectIds)
        {
            List<ObjectId> _Full = FullOrder();
            for (int i = _ObjectIds.Count - 1; i >= 0; i--)
            {
                _Full.Remove(_ObjectIds[i]);
                _Full.Insert(0, _ObjectIds[i]);
            }
            _Order = _Full;
        }

        private List<ObjectId> FullOrder()
        {
            ObjectIdCollection _Ids = ObjectIdCollection.Live(((BlockTableRecord)Owner).Entities);
            List<ObjectId> _Full = _Order.FindAll(_Ids.Contains);
            _Full.AddRange(_Ids.Where(i => !_Full.Contains(i)));
            return _Full;
        }
    }

    #endregion

    #region Elemente

    [Serializable]
    public abstract class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }

        /// <summary>Der Name des Layers; ein unbekannter: KeyNotFound</summary>
        public string Layer
        {
            get { return LayerId.IsNull ? "" : ((LayerTableRecord)LayerId.Obj).Name; }
            set { LayerId = ((LayerTable)Database.LayerTableId.Obj)[value]; }
        }

        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);

        public short ColorIndex
        {
            get { return Color.ColorIndex; }
            set { Color = Color.FromColorIndex(ColorMethod.ByAci, value); }
        }

        public ObjectId LinetypeId { get; set; }

        public abstract Extents3d GeometricExtents { get; }

        internal override IEnumerable<ObjectId> Uses() => new[] { LayerId, LinetypeId };

        /// <summary>Eine Kopie für die Zeichnung _Db (Layer, Linientyp, Stil, Block dort nach Namen)</summary>
        internal virtual Entity CopyTo(Database _Db)
        {
            Entity _Copy = (Entity)Clone();
            _Copy.LayerId = _Db.Map(LayerId);
            _Copy.LinetypeId = _Db.Map(LinetypeId);
            return _Copy;
        }
    }

    [Serializable]
    public abstract class Curve : Entity
    {
    }

    [Serializable]
    public class DBText : Entity
    {
        public Point3d Position { get; set; }

        public string TextString { get; set; } = "";

        public double Height { get; set; } = 2.5;

        public ObjectId TextStyleId { get; set; }

        /// <summary>Ohne Schrift: jedes Zeichen so breit wie hoch</summary>
        public override Extents3d GeometricExtents => new Extents3d(Position, Position + new Vector3d(TextString.Length * Height, Height, 0));

        internal override IEnumerable<ObjectId> Uses() => base.Uses().Concat(new[] { TextStyleId });

        internal override Entity CopyTo(Database _Db)
        {
            DBText _Copy = (DBText)base.CopyTo(_Db);
            _Copy.TextStyleId = _Db.Map(TextStyleId);
            return _Copy;
        }
    }

    [Serializable]
    public class AttributeDefinition : DBText
    {
        public AttributeDefinition()
        {
        }

        public AttributeDefinition(Point3d _Position, string _Text, string _Tag, string _Prompt, ObjectId _Style)
        {
            Position = _Position;
            TextString = _Text;
            Tag = _Tag;
            Prompt = _Prompt;
            TextStyleId = _Style;
        }

        public string Tag { get; set; } = "";

        public string Prompt { get; set; } = "";

        public bool Constant { get; set; }

        public bool Invisible { get; set; }
    }

    [Serializable]
    public class AttributeReference : DBText
    {
        public string Tag { get; set; } = "";

        public bool Invisible { get; set; }

        public void SetAttributeFromBlock(AttributeDefinition _AttDef, Matrix3d _BlockTransform)
        {
            Tag = _AttDef.Tag;
            TextString = _AttDef.TextString;
            Height = _AttDef.Height;
            Invisible = _AttDef.Invisible;
            TextStyleId = _AttDef.TextStyleId;
            LayerId = _AttDef.LayerId;
            LinetypeId = _AttDef.LinetypeId;
            Color = _AttDef.Color;
            Position = _AttDef.Position.TransformBy(_BlockTransform);
        }
    }

    [Serializable]
    public class BlockReference : Entity
    {
        internal List<AttributeReference> Attributes = new List<AttributeReference>();
        /// <summary>Die gesetzten Werte der dynamischen Eigenschaften, nach Name</summary>
        internal Dictionary<string, object> DynamicValues = new Dictionary<string, object>();
        private ObjectId _DynamicBlockTableRecord;

        public BlockReference(Point3d _Position, ObjectId _BlockTableRecord)
        {
            Position = _Position;
            BlockTableRecord = _BlockTableRecord;
        }

        public Point3d Position { get; set; }

        public double Rotation { get; set; }

        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);

        public ObjectId BlockTableRecord { get; set; }

        /// <summary>Bei einer anonymen Kopie (*U…) der dynamische Block, sonst der Block selbst</summary>
        public ObjectId DynamicBlockTableRecord => _DynamicBlockTableRecord.IsNull ? BlockTableRecord : _DynamicBlockTableRecord;

        public string Name => ((BlockTableRecord)BlockTableRecord.Obj).Name;

        public bool IsDynamicBlock => ((BlockTableRecord)DynamicBlockTableRecord.Obj).IsDynamicBlock;

        public AttributeCollection AttributeCollection => new AttributeCollection(this);

        /// <summary>Verschieben · Drehen · Skalieren · Blockbasispunkt in den Ursprung</summary>
        public Matrix3d BlockTransform => Matrix3d.Displacement(Position - Point3d.Origin)
            * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin)
            * new Matrix3d(new double[] { ScaleFactors.X, 0, 0, 0, 0, ScaleFactors.Y, 0, 0, 0, 0, ScaleFactors.Z, 0, 0, 0, 0, 1 })
            * Matrix3d.Displacement(Point3d.Origin - ((BlockTableRecord)BlockTableRecord.Obj).Origin);

        /// <summary>Eine Sichtbarkeitseigenschaft je Sichtbarkeitsparameter des dynamischen Blocks</summary>
        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection
        {
            get
            {
                List<DynamicBlockReferenceProperty> _Props = new List<DynamicBlockReferenceProperty>();
                EvalGraph _Graph = ((BlockTableRecord)DynamicBlockTableRecord.Obj).Graph;
                if (_Graph != null)
                    foreach (BlockVisibilityParameter _Param in _Graph.Nodes.OfType<BlockVisibilityParameter>())
                        foreach (BlockParameterPropertyDescriptor _Desc in _Param.PropertyDescription)
                            _Props.Add(new DynamicBlockReferenceProperty(this, _Desc));
                return new DynamicBlockReferencePropertyCollection(_Props);
            }
        }

        /// <summary>Der Kasten um die Elemente des Blocks (ohne Attributdefinitionen) und die sichtbaren Attribute; leer: InvalidExtents</summary>
        public override Extents3d GeometricExtents
        {
            get
            {
                List<Extents3d> _Boxes = new List<Extents3d>();
                foreach (Entity _Ent in ((BlockTableRecord)BlockTableRecord.Obj).Entities)
                {
                    if (_Ent.IsErased || _Ent is AttributeDefinition)
                        continue;
                    Extents3d _Box = _Ent.GeometricExtents;
                    _Box.TransformBy(BlockTransform);
                    _Boxes.Add(_Box);
                }
                _Boxes.AddRange(Attributes.Where(a => !a.IsErased && !a.Invisible).Select(a => a.GeometricExtents));
                if (_Boxes.Count == 0)
                    throw new Exception(ErrorStatus.InvalidExtents);
                Extents3d _All = _Boxes[0];
                foreach (Extents3d _Box in _Boxes)
                    _All.AddExtents(_Box);
                return _All;
            }
        }

        internal override IEnumerable<ObjectId> Uses() => base.Uses().Concat(new[] { BlockTableRecord, _DynamicBlockTableRecord });

        public override object Clone()
        {
            BlockReference _Copy = (BlockReference)base.Clone();
            _Copy.Attributes = Attributes.ConvertAll(a => (AttributeReference)a.Clone());
            _Copy.DynamicValues = new Dictionary<string, object>(DynamicValues);
            return _Copy;
        }

        internal override Entity CopyTo(Database _Db)
        {
            BlockReference _Copy = (BlockReference)base.CopyTo(_Db);
            _Copy.BlockTableRecord = _Db.Map(BlockTableRecord);
            _Copy._DynamicBlockTableRecord = _Db.Map(_DynamicBlockTableRecord);
            _Copy.Attributes = Attributes.ConvertAll(a => (AttributeReference)a.CopyTo(_Db));
            return _Copy;
        }

        /// <summary>Wie AutoCAD: die erste Änderung macht eine anonyme Kopie des Blocks (*U…), auf die die Referenz dann zeigt</summary>
        internal void SetDynamicValue(string _Name, object _Value)
        {
            DynamicValues[_Name] = _Value;
            if (!_DynamicBlockTableRecord.IsNull)
                return;
            BlockTableRecord _Dynamic = (BlockTableRecord)BlockTableRecord.Obj;
            BlockTableRecord _Anonymous = new BlockTableRecord { Name = Database.AnonymousName(), Origin = _Dynamic.Origin };
            ((BlockTable)Database.BlockTableId.Obj).Add(_Anonymous);
            Database.CopyEntities(_Dynamic, _Anonymous);
            _Dynamic.AnonymousBlocks.Add(_Anonymous);
            _DynamicBlockTableRecord = BlockTableRecord;
            BlockTableRecord = _Anonymous.ObjectId;
        }
    }

    public class AttributeCollection : IEnumerable
    {
        private readonly BlockReference _Owner;

        internal AttributeCollection(BlockReference _Owner)
        {
            this._Owner = _Owner;
        }

        public int Count => Ids.Count;

        public ObjectId this[int _Index] => Ids[_Index];

        private ObjectIdCollection Ids => ObjectIdCollection.Live(_Owner.Attributes);

        public ObjectId AppendAttribute(AttributeReference _AttributeReference)
        {
            _Owner.Attributes.Add(_AttributeReference);
            return _Owner.Database == null ? ObjectId.Null : _Owner.Database.AddEntity(_AttributeReference, _Owner);
        }

        public IEnumerator GetEnumerator() => Ids.GetEnumerator();
    }

    public class DynamicBlockReferencePropertyCollection : ReadOnlyCollection<DynamicBlockReferenceProperty>
    {
        internal DynamicBlockReferencePropertyCollection(IList<DynamicBlockReferenceProperty> _Props) : base(_Props)
        {
        }
    }

    public class DynamicBlockReferenceProperty
    {
        private readonly BlockReference _Reference;
        private readonly BlockParameterPropertyDescriptor _Descriptor;

        internal DynamicBlockReferenceProperty(BlockReference _Reference, BlockParameterPropertyDescriptor _Descriptor)
        {
            this._Reference = _Reference;
            this._Descriptor = _Descriptor;
        }

        public string PropertyName => _Descriptor.Name;

        /// <summary>5: ein Sichtbarkeitszustand, die einzige Art dynamischer Eigenschaft hier</summary>
        public short PropertyTypeCode => 5;

        /// <summary>Ohne gesetzten Wert der erste Zustand; ein Wert außerhalb der erlaubten: InvalidInput</summary>
        public object Value
        {
            get
            {
                object _Value;
                return _Reference.DynamicValues.TryGetValue(PropertyName, out _Value) ? _Value : _Descriptor.ValueSetValues.GetValue(0);
            }
            set
            {
                if (Array.IndexOf(_Descriptor.ValueSetValues, value) < 0)
                    throw new Exception(ErrorStatus.InvalidInput);
                if (!Equals(Value, value))
                    _Reference.SetDynamicValue(PropertyName, value);
            }
        }
    }

    #endregion

    #region Wörterbücher und Layouts

    /// <summary>Schlüssel ohne Beachtung der Groß-/Kleinschreibung, sortiert</summary>
    [Serializable]
    public class DBDictionary : DBObject, IEnumerable
    {
        private readonly SortedDictionary<string, DBObject> _Entries = new SortedDictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);

        public int Count => _Entries.Count;

        public ObjectId SetAt(string _SearchKey, DBObject _NewValue)
        {
            if (_NewValue.Database == null)
                Database.AddObject(_NewValue, this);
            _NewValue.Owner = this;
            _Entries[_SearchKey] = _NewValue;
            return _NewValue.ObjectId;
        }

        public ObjectId GetAt(string _EntryName)
        {
            DBObject _Obj;
            if (!_Entries.TryGetValue(_EntryName, out _Obj))
                throw new Exception(ErrorStatus.KeyNotFound);
            return _Obj.ObjectId;
        }

        public bool Contains(string _EntryName) => _Entries.ContainsKey(_EntryName);

        public ObjectId Remove(string _EntryName)
        {
            ObjectId _Id = GetAt(_EntryName);
            _Entries.Remove(_EntryName);
            return _Id;
        }

        public IEnumerator GetEnumerator() => _Entries.Select(e => new DBDictionaryEntry(e.Key, e.Value.ObjectId)).GetEnumerator();
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string _Key, ObjectId _Value)
        {
            Key = _Key;
            Value = _Value;
        }

        public string Key { get; }

        public ObjectId Value { get; }
    }

    [Serializable]
    public class Layout : DBObject
    {
        public string LayoutName { get; set; } = "";

        public ObjectId BlockTableRecordId { get; set; }

        public int TabOrder { get; set; }

        /// <summary>Das Modell hat die Reiterposition 0</summary>
        public bool ModelType => TabOrder == 0;
    }

    #endregion
}
