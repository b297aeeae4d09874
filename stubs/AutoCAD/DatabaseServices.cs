// Plain stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices API (AutoCAD is not here); in memory: ids, objects, databases, transactions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.AutoCAD.LayerManager;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2
    }

    public enum DwgVersion
    {
        AC1015 = 25,
        AC1800 = 29,
        AC1021 = 31,
        AC1024 = 33,
        AC1027 = 36,
        Current = AC1027
    }

    public enum DxfCode
    {
        Start = 0,
        Text = 1,
        BlockName = 2,
        LayerName = 8
    }

    public struct TypedValue
    {
        public TypedValue(int _TypeCode, object _Value)
        {
            TypeCode = (short)_TypeCode;
            Value = _Value;
        }

        public short TypeCode { get; }

        public object Value { get; }
    }

    [Serializable]
    public struct Handle
    {
        public Handle(long _Value)
        {
            Value = _Value;
        }

        public long Value { get; }

        public override string ToString() => Value.ToString("X");
    }

    /// <summary>Ein Verweis auf das Objekt selbst</summary>
    [Serializable]
    public struct ObjectId
    {
        internal readonly DBObject Obj;

        internal ObjectId(DBObject _Obj)
        {
            Obj = _Obj;
        }

        public static ObjectId Null => default(ObjectId);

        public bool IsNull => Obj == null;

        public bool IsErased => Obj != null && Obj.IsErased;

        public Handle Handle => Obj == null ? new Handle(0) : Obj.Handle;

        public Database Database => Obj?.Database;

        public DBObject GetObject(OpenMode _Mode) => Open(_Mode, false);

        internal DBObject Open(OpenMode _Mode, bool _OpenErased)
        {
            if (Obj == null)
                throw new Exception(ErrorStatus.NullObjectId);
            if (Obj.IsErased && !_OpenErased)
                throw new Exception(ErrorStatus.WasErased);
            if (_Mode == OpenMode.ForWrite)
                Obj.UpgradeOpen();
            return Obj;
        }

        public static bool operator ==(ObjectId _A, ObjectId _B) => _A.Obj == _B.Obj;
        public static bool operator !=(ObjectId _A, ObjectId _B) => _A.Obj != _B.Obj;
        public override bool Equals(object _Obj) => _Obj is ObjectId && (ObjectId)_Obj == this;
        public override int GetHashCode() => Obj == null ? 0 : Obj.GetHashCode();
        public override string ToString() => "(" + Handle.Value + ")";
    }

    [Serializable]
    public class ObjectIdCollection : Collection<ObjectId>
    {
        public ObjectIdCollection()
        {
        }

        public ObjectIdCollection(ObjectId[] _Ids) : base(new List<ObjectId>(_Ids))
        {
        }

        /// <summary>Die Ids der nicht gelöschten Objekte</summary>
        internal static ObjectIdCollection Live(IEnumerable<DBObject> _Objects)
        {
            ObjectIdCollection _Ids = new ObjectIdCollection();
            foreach (DBObject _Obj in _Objects)
                if (!_Obj.IsErased)
                    _Ids.Add(_Obj.ObjectId);
            return _Ids;
        }
    }

    [Serializable]
    public class DBObject : RXObject, IDisposable
    {
        internal long HandleValue;
        internal DBObject Owner;
        private ObjectId _ExtensionDictionary;

        /// <summary>null, solange das Objekt in keiner Zeichnung ist</summary>
        public Database Database { get; internal set; }

        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);

        public ObjectId Id => ObjectId;

        public ObjectId OwnerId => Owner == null ? ObjectId.Null : Owner.ObjectId;

        public Handle Handle => new Handle(HandleValue);

        public bool IsErased { get; private set; }

        public bool IsWriteEnabled { get; private set; } = true;

        /// <summary>Der Stand-in kennt keine Proxies</summary>
        public bool IsAProxy => false;

        public ObjectId ExtensionDictionary => _ExtensionDictionary;

        public void CreateExtensionDictionary()
        {
            if (_ExtensionDictionary.IsNull)
                _ExtensionDictionary = Database.AddObject(new DBDictionary(), this);
        }

        public void Erase() => Erase(true);

        public void Erase(bool _Erasing) => IsErased = _Erasing;

        public void UpgradeOpen() => IsWriteEnabled = true;

        public void Close() => IsWriteEnabled = false;

        public void Dispose() => Close();

        /// <summary>Eine Kopie außerhalb jeder Zeichnung</summary>
        public virtual object Clone()
        {
            DBObject _Copy = (DBObject)MemberwiseClone();
            _Copy.Database = null;
            _Copy.HandleValue = 0;
            _Copy.Owner = null;
            _Copy._ExtensionDictionary = ObjectId.Null;
            return _Copy;
        }

        /// <summary>Die Ids, auf die das Objekt verweist (für Purge)</summary>
        internal virtual IEnumerable<ObjectId> Uses() => new ObjectId[0];
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database _Db) => ((BlockTable)_Db.BlockTableId.Obj)[BlockTableRecord.ModelSpace];
    }

    public class TransactionManager
    {
        /// <summary>
        /// Each call gives an independent transaction here; AutoCAD nests a transaction started
        /// while another one is open.
        /// </summary>
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    /// <summary>Änderungen gelten sofort; Commit und Dispose beenden die Transaktion und schließen ihre Objekte, nichts wird zurückgenommen</summary>
    public class Transaction : IDisposable
    {
        private readonly List<DBObject> _Objects = new List<DBObject>();

        public DBObject GetObject(ObjectId _Id, OpenMode _Mode) => GetObject(_Id, _Mode, false, false);

        public DBObject GetObject(ObjectId _Id, OpenMode _Mode, bool _OpenErased) => GetObject(_Id, _Mode, _OpenErased, false);

        /// <summary>
        /// _ForceOpenOnLockedLayers is ignored and no layer is checked, whereas AutoCAD refuses to
        /// open an entity on a locked layer for write unless forced.
        /// </summary>
        public DBObject GetObject(ObjectId _Id, OpenMode _Mode, bool _OpenErased, bool _ForceOpenOnLockedLayers)
        {
            DBObject _Obj = _Id.Open(_Mode, _OpenErased);
            _Objects.Add(_Obj);
            return _Obj;
        }

        public void AddNewlyCreatedDBObject(DBObject _Obj, bool _Add)
        {
            if (_Add)
                _Objects.Add(_Obj);
            else
                _Objects.Remove(_Obj);
        }

        /// <summary>
        /// Commit and Dispose do the same here; in AutoCAD, disposing a transaction without Commit
        /// aborts it and undoes its changes.
        /// </summary>
        public void Commit() => Dispose();

        public void Dispose()
        {
            foreach (DBObject _Obj in _Objects)
                _Obj.Close();
            _Objects.Clear();
        }
    }

    /// <summary>Hält ihre Objekte in einer Liste; das Handle ist die Stelle in der Liste (ab 1)</summary>
    [Serializable]
    public class Database : IDisposable
    {
        /// <summary>Die Zeichnungen, die SaveAs in diesem Prozess behalten hat, nach dem Schlüssel in ihrer Datei</summary>
        private static readonly Dictionary<string, Database> _SavedDrawings = new Dictionary<string, Database>();

        internal List<DBObject> Objects = new List<DBObject>();
        [NonSerialized] private TransactionManager _TransactionManager;
        [NonSerialized] private FileStream _Input;

        /// <summary>
        /// _NoDocument is ignored in this stub; without _BuildDefaultDrawing the database has no
        /// tables until ReadDwgFile fills it, as in AutoCAD.
        /// </summary>
        public Database(bool _BuildDefaultDrawing, bool _NoDocument)
        {
            if (!_BuildDefaultDrawing)
                return;
            BlockTableId = AddObject(new BlockTable(), null);
            LayerTableId = AddObject(new LayerTable(), null);
            LinetypeTableId = AddObject(new LinetypeTable(), null);
            TextStyleTableId = AddObject(new TextStyleTable(), null);
            DimStyleTableId = AddObject(new DimStyleTable(), null);
            RegAppTableId = AddObject(new RegAppTable(), null);
            ViewTableId = AddObject(new ViewTable(), null);
            UcsTableId = AddObject(new UcsTable(), null);
            ViewportTableId = AddObject(new ViewportTable(), null);
            LayoutDictionaryId = AddObject(new DBDictionary(), null);
            ByBlockLinetype = AddDefault(LinetypeTableId, new LinetypeTableRecord { Name = "ByBlock" });
            ByLayerLinetype = AddDefault(LinetypeTableId, new LinetypeTableRecord { Name = "ByLayer" });
            ObjectId _Continuous = AddDefault(LinetypeTableId, new LinetypeTableRecord { Name = "Continuous" });
            Clayer = AddDefault(LayerTableId, new LayerTableRecord { Name = "0", LinetypeObjectId = _Continuous });
            AddDefault(TextStyleTableId, new TextStyleTableRecord { Name = "Standard" });
            ObjectId _Model = AddDefault(BlockTableId, new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            ObjectId _Paper = AddDefault(BlockTableId, new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            DBDictionary _Layouts = (DBDictionary)LayoutDictionaryId.Obj;
            ((BlockTableRecord)_Model.Obj).LayoutId = _Layouts.SetAt("Model", new Layout { LayoutName = "Model", BlockTableRecordId = _Model });
            ((BlockTableRecord)_Paper.Obj).LayoutId = _Layouts.SetAt("Layout1", new Layout { LayoutName = "Layout1", BlockTableRecordId = _Paper, TabOrder = 1 });
            LayerFilter _All = new LayerFilter { Name = "All" };
            LayerFilters = new LayerFilterTree(_All, _All);
        }

        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId LinetypeTableId { get; private set; }
        public ObjectId TextStyleTableId { get; private set; }
        public ObjectId DimStyleTableId { get; private set; }
        public ObjectId RegAppTableId { get; private set; }
        public ObjectId ViewTableId { get; private set; }
        public ObjectId UcsTableId { get; private set; }
        public ObjectId ViewportTableId { get; private set; }
        public ObjectId LayoutDictionaryId { get; private set; }
        public ObjectId ByLayerLinetype { get; private set; }
        public ObjectId ByBlockLinetype { get; private set; }
        public ObjectId Clayer { get; set; }
        public LayerFilterTree LayerFilters { get; set; }

        /// <summary>Der Modellbereich</summary>
        public ObjectId CurrentSpaceId => SymbolUtilityServices.GetBlockModelSpaceId(this);

        public TransactionManager TransactionManager => _TransactionManager ?? (_TransactionManager = new TransactionManager());

        public ObjectId GetObjectId(bool _CreateIfNotFound, Handle _ObjHandle, int _Identifier)
        {
            // _CreateIfNotFound and _Identifier are ignored, so an unknown handle always throws;
            // in AutoCAD, _CreateIfNotFound true gives an id instead.
            if (_ObjHandle.Value < 1 || _ObjHandle.Value > Objects.Count)
                throw new Exception(ErrorStatus.UnknownHandle);
            return Objects[(int)_ObjHandle.Value - 1].ObjectId;
        }

        /// <summary>Nimmt aus der Sammlung, was noch verwendet wird: was ein Objekt nennt, den aktuellen Layer und die Einträge der Vorgabezeichnung</summary>
        public void Purge(ObjectIdCollection _Ids)
        {
            HashSet<ObjectId> _Used = new HashSet<ObjectId> { Clayer };
            foreach (DBObject _Obj in Objects)
                if (!_Obj.IsErased)
                    _Used.UnionWith(_Obj.Uses());
            foreach (ObjectId _Id in new List<ObjectId>(_Ids))
                if (_Used.Contains(_Id) || _Id.Obj is SymbolTableRecord && ((SymbolTableRecord)_Id.Obj).IsDefault)
                    _Ids.Remove(_Id);
        }

        /// <summary>Eine neue Zeichnung, deren Modellbereich Kopien der Elemente des Blocks hält</summary>
        public Database Wblock(ObjectId _BlockId)
        {
            Database _Db = new Database(true, true);
            _Db.CopyEntities((BlockTableRecord)_BlockId.Obj, (BlockTableRecord)_Db.CurrentSpaceId.Obj);
            return _Db;
        }

        /// <summary>Ein Block mit Kopien der Elemente des Modellbereichs von _DataBase; ein vorhandener gleichen Namens wird neu definiert</summary>
        public ObjectId Insert(string _BlockName, Database _DataBase, bool _PreserveSourceDatabase)
        {
            // _PreserveSourceDatabase is ignored in this stub.
            BlockTable _Bt = (BlockTable)BlockTableId.Obj;
            BlockTableRecord _Btr = new BlockTableRecord { Name = _BlockName };
            if (_Bt.Has(_BlockName))
            {
                _Btr = (BlockTableRecord)_Bt[_BlockName].Obj;
                foreach (Entity _Ent in _Btr.Entities)
                    _Ent.Erase();
            }
            else
                _Bt.Add(_Btr);
            CopyEntities((BlockTableRecord)_DataBase.CurrentSpaceId.Obj, _Btr);
            return _Btr.ObjectId;
        }

        /// <summary>
        ///     Der Stand-in kann kein DWG schreiben: er behält eine tiefe Kopie der Zeichnung in diesem Prozess
        ///     und schreibt ihren Schlüssel in die Datei; ReadDwgFile lädt über ihn eine Kopie davon.
        /// </summary>
        public void SaveAs(string _FileName, DwgVersion _Version)
        {
            // _Version is ignored; every save is the same in-process copy.
            string _Key = Guid.NewGuid().ToString();
            _SavedDrawings[_Key] = Copy(this);
            File.WriteAllText(_FileName, _Key);
        }

        /// <summary>Lädt eine Kopie der Zeichnung, deren Schlüssel SaveAs in die Datei geschrieben hat; die Datei bleibt bis CloseInput offen</summary>
        public void ReadDwgFile(string _FileName, FileShare _ShareMode, bool _AllowCPConversion, string _Password)
        {
            // _AllowCPConversion and _Password are ignored, and a file not written by SaveAs in
            // this process throws BadDwgHeader, whereas AutoCAD reads any DWG file.
            if (!File.Exists(_FileName))
                throw new Exception(ErrorStatus.FileNotFound);
            FileStream _File = new FileStream(_FileName, FileMode.Open, FileAccess.Read, _ShareMode);
            Database _Saved;
            if (!_SavedDrawings.TryGetValue(new StreamReader(_File).ReadToEnd(), out _Saved))
            {
                _File.Close();
                throw new Exception(ErrorStatus.BadDwgHeader);
            }
            Database _Copy = Copy(_Saved);
            foreach (FieldInfo _Field in typeof(Database).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                _Field.SetValue(this, _Field.GetValue(_Copy));
            foreach (DBObject _Obj in Objects)
                _Obj.Database = this;
            _Input = _File;
        }

        public void CloseInput(bool _CloseFile)
        {
            if (_CloseFile)
                _Input?.Close();
        }

        /// <summary>
        /// Dispose only closes the input file here and leaves the objects in memory, unlike
        /// AutoCAD, where it releases the database.
        /// </summary>
        public void Dispose() => CloseInput(true);

        private static Database Copy(Database _Db)
        {
            BinaryFormatter _Formatter = new BinaryFormatter();
            using (MemoryStream _Stream = new MemoryStream())
            {
                _Formatter.Serialize(_Stream, _Db);
                _Stream.Position = 0;
                return (Database)_Formatter.Deserialize(_Stream);
            }
        }

        private ObjectId AddDefault(ObjectId _TableId, SymbolTableRecord _Record)
        {
            _Record.IsDefault = true;
            return ((SymbolTable)_TableId.Obj).Add(_Record);
        }

        internal ObjectId AddObject(DBObject _Obj, DBObject _Owner)
        {
            Objects.Add(_Obj);
            _Obj.Database = this;
            _Obj.HandleValue = Objects.Count;
            _Obj.Owner = _Owner;
            return _Obj.ObjectId;
        }

        /// <summary>Wie AutoCAD: ohne Layer der aktuelle, ohne Linientyp VonLayer; die Attribute einer Blockreferenz kommen mit</summary>
        internal ObjectId AddEntity(Entity _Ent, DBObject _Owner)
        {
            if (_Ent.LayerId.IsNull)
                _Ent.LayerId = Clayer;
            if (_Ent.LinetypeId.IsNull)
                _Ent.LinetypeId = ByLayerLinetype;
            ObjectId _Id = AddObject(_Ent, _Owner);
            if (_Ent is BlockReference)
                foreach (AttributeReference _Att in ((BlockReference)_Ent).Attributes)
                    if (_Att.Database == null)
                        AddEntity(_Att, _Ent);
            return _Id;
        }

        internal void CopyEntities(BlockTableRecord _From, BlockTableRecord _To)
        {
            foreach (Entity _Ent in _From.Entities)
                if (!_Ent.IsErased)
                    _To.AppendEntity(_Ent.CopyTo(this));
        }

        /// <summary>
        ///     Der Eintrag hier für einen Symboltabelleneintrag (Layer, Linientyp, Stil, Block) einer anderen Zeichnung:
        ///     der gleichnamige, sonst eine Kopie; ein anonymer Block wird immer kopiert.
        /// </summary>
        internal ObjectId Map(ObjectId _Id)
        {
            if (_Id.IsNull || _Id.Database == this)
                return _Id;
            SymbolTableRecord _Rec = (SymbolTableRecord)_Id.Obj;
            BlockTableRecord _Btr = _Rec as BlockTableRecord;
            SymbolTable _Table = (SymbolTable)Objects.Find(o => o.GetType() == _Rec.Owner.GetType());
            if (_Table.Has(_Rec.Name) && (_Btr == null || !_Btr.IsAnonymous))
                return _Table[_Rec.Name];
            SymbolTableRecord _Copy = _Btr == null ? (SymbolTableRecord)_Rec.Clone()
                : new BlockTableRecord { Name = _Btr.IsAnonymous ? AnonymousName() : _Btr.Name, Origin = _Btr.Origin };
            ObjectId _CopyId = _Table.Add(_Copy);
            if (_Copy is LayerTableRecord)
                ((LayerTableRecord)_Copy).LinetypeObjectId = Map(((LayerTableRecord)_Copy).LinetypeObjectId);
            if (_Btr != null)
                CopyEntities(_Btr, (BlockTableRecord)_Copy);
            return _CopyId;
        }

        internal string AnonymousName()
        {
            BlockTable _Bt = (BlockTable)BlockTableId.Obj;
            int n = 1;
            while (_Bt.Has("*U" + n))
                n++;
            return "*U" + n;
        }
    }
}
