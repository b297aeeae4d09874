// Plain stand-in for AutoCAD's Autodesk.AutoCAD.Runtime API (AutoCAD is not here): classes and errors.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus
    {
        OK = 0,
        NotApplicable,
        InvalidInput,
        KeyNotFound,
        DuplicateRecordName,
        WasErased,
        NullObjectId,
        UnknownHandle,
        InvalidExtents,
        FileNotFound,
        BadDwgHeader
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus _ErrorStatus) : base("e" + _ErrorStatus)
        {
            ErrorStatus = _ErrorStatus;
        }

        public ErrorStatus ErrorStatus { get; private set; }
    }

    [Serializable]
    public abstract class RXObject
    {
        private static readonly Dictionary<Type, RXClass> _Classes = new Dictionary<Type, RXClass>();

        public RXClass GetRXClass()
        {
            return GetClass(GetType());
        }

        public static RXClass GetClass(Type _Type)
        {
            RXClass _Class;
            if (!_Classes.TryGetValue(_Type, out _Class))
                _Classes[_Type] = _Class = new RXClass(_Type);
            return _Class;
        }
    }

    public class RXClass
    {
        private static readonly Dictionary<Type, string> _DxfNames = new Dictionary<Type, string>
        {
            { typeof(BlockReference), "INSERT" }, { typeof(DBText), "TEXT" }, { typeof(AttributeReference), "ATTRIB" },
            { typeof(AttributeDefinition), "ATTDEF" }, { typeof(Layout), "LAYOUT" }, { typeof(DBDictionary), "DICTIONARY" },
            { typeof(BlockTableRecord), "BLOCK_RECORD" }, { typeof(LayerTableRecord), "LAYER" }
        };

        internal RXClass(Type _Type)
        {
            // AcDb + the class name without its "DB" (DBText → AcDbText); the attribute reference is AcDbAttribute
            Name = _Type == typeof(AttributeReference) ? "AcDbAttribute" : "AcDb" + (_Type.Name.StartsWith("DB") ? _Type.Name.Substring(2) : _Type.Name);
            string _DxfName;
            // Any type missing from this table gets an empty DxfName in this stub, whereas AutoCAD
            // reports each registered class's own DXF name.
            DxfName = _DxfNames.TryGetValue(_Type, out _DxfName) ? _DxfName : "";
        }

        public string Name { get; private set; }

        public string DxfName { get; private set; }
    }
}
