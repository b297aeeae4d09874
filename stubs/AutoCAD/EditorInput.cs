// Plain stand-in for AutoCAD's API (AutoCAD is not here): the editor, its prompts, selections and jigs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    #region Ergebnisse

    public enum PromptStatus
    {
        None = 5000,
        Other = 5028,
        OK = 5100,
        Keyword = -5005,
        Cancel = -5002,
        Error = -5001
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus _Status, string _StringResult)
        {
            Status = _Status;
            StringResult = _StringResult;
        }

        public PromptStatus Status { get; private set; }
        public string StringResult { get; private set; }
    }

    public sealed class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus _Status, double _Value) : base(_Status, "")
        {
            Value = _Value;
        }

        public double Value { get; private set; }
    }

    public sealed class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus _Status, int _Value) : base(_Status, "")
        {
            Value = _Value;
        }

        public int Value { get; private set; }
    }

    public sealed class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus _Status, Point3d _Value) : base(_Status, "")
        {
            Value = _Value;
        }

        public Point3d Value { get; private set; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus _Status, string _StringResult, ObjectId _Id) : base(_Status, _StringResult)
        {
            ObjectId = _Id;
        }

        public ObjectId ObjectId { get; private set; }
    }

    public sealed class PromptNestedEntityResult : PromptEntityResult
    {
        internal PromptNestedEntityResult(PromptStatus _Status, string _StringResult, ObjectId _Id) : base(_Status, _StringResult, _Id)
        {
        }
    }

    public sealed class SelectedObject
    {
        internal SelectedObject(ObjectId _Id)
        {
            ObjectId = _Id;
        }

        public ObjectId ObjectId { get; private set; }
    }

    public sealed class SelectionSet
    {
        private readonly List<ObjectId> _Ids;

        internal SelectionSet(List<ObjectId> _ObjectIds)
        {
            _Ids = _ObjectIds;
        }

        public int Count
        {
            get
            {
                return _Ids.Count;
            }
        }

        public SelectedObject this[int _Index]
        {
            get
            {
                return new SelectedObject(_Ids[_Index]);
            }
        }
    }

    public sealed class PromptSelectionResult
    {
        /// <summary>Eine leere Auswahl ergibt, wie in AutoCAD, Error und keinen SelectionSet.</summary>
        internal PromptSelectionResult(PromptStatus _Status, List<ObjectId> _Ids)
        {
            Status = _Ids != null && _Ids.Count == 0 ? PromptStatus.Error : _Status;
            Value = Status == PromptStatus.OK ? new SelectionSet(_Ids) : null;
        }

        public PromptStatus Status { get; private set; }
        public SelectionSet Value { get; private set; }
    }

    #endregion Ergebnisse

    #region Optionen

    public sealed class Keyword
    {
        internal Keyword(string _GlobalName, string _LocalName, string _DisplayName, bool _Visible, bool _Enabled)
        {
            GlobalName = _GlobalName;
            LocalName = _LocalName;
            DisplayName = _DisplayName;
            Visible = _Visible;
            Enabled = _Enabled;
        }

        public string GlobalName { get; private set; }
        public string LocalName { get; private set; }
        public string DisplayName { get; private set; }
        public bool Visible { get; private set; }
        public bool Enabled { get; private set; }
    }

    public sealed class KeywordCollection
    {
        private readonly List<Keyword> _Keywords = new List<Keyword>();

        public string Default { get; set; } = "";

        public int Count
        {
            get
            {
                return _Keywords.Count;
            }
        }

        public Keyword this[int _Index]
        {
            get
            {
                return _Keywords[_Index];
            }
        }

        public void Add(string _GlobalName)
        {
            Add(_GlobalName, _GlobalName, _GlobalName, true, true);
        }

        public void Add(string _GlobalName, string _LocalName, string _DisplayName, bool _Visible, bool _Enabled)
        {
            _Keywords.Add(new Keyword(_GlobalName, _LocalName, _DisplayName, _Visible, _Enabled));
        }

        /// <summary>
        ///     Der globale Name des Schlüsselworts, das die Antwort nennt (globaler, lokaler oder angezeigter Name,
        ///     oder ein eindeutiger Anfang des lokalen Namens; ohne Groß-/Kleinschreibung), sonst null
        /// </summary>
        internal string Find(string _Answer)
        {
            List<Keyword> _Starts = new List<Keyword>();
            foreach (Keyword _Kw in _Keywords)
            {
                foreach (string _Name in new string[] { _Kw.GlobalName, _Kw.LocalName, _Kw.DisplayName })
                {
                    if (string.Equals(_Name, _Answer, StringComparison.OrdinalIgnoreCase))
                        return _Kw.GlobalName;
                }
                if (_Kw.LocalName.StartsWith(_Answer, StringComparison.OrdinalIgnoreCase))
                    _Starts.Add(_Kw);
            }
            return _Starts.Count == 1 ? _Starts[0].GlobalName : null;
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string _Message)
        {
            Message = _Message;
        }

        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; }

        /// <summary>Die Meldung, bei AppendKeywordsToMessage mit " [A/B/C] &lt;Vorgabe&gt;: "</summary>
        internal string GetPrompt()
        {
            if (!AppendKeywordsToMessage)
                return Message;
            List<string> _Names = new List<string>();
            for (int i = 0; i < Keywords.Count; i++)
            {
                if (Keywords[i].Visible)
                    _Names.Add(Keywords[i].DisplayName);
            }
            return Message + " [" + string.Join("/", _Names) + "]" + (Keywords.Default != "" ? " <" + Keywords.Default + ">" : "") + ": ";
        }
    }

    public sealed class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string _Message) : base(_Message)
        {
        }

        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; } = "";
        public bool UseDefaultValue { get; set; }
    }

    public sealed class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string _Message) : base(_Message)
        {
        }

        public bool AllowNone { get; set; }
    }

    public abstract class PromptNumericalOptions : PromptOptions
    {
        protected PromptNumericalOptions(string _Message) : base(_Message)
        {
        }

        public bool AllowNegative { get; set; } = true;
        public bool AllowZero { get; set; } = true;
        public bool UseDefaultValue { get; set; }
    }

    public sealed class PromptDoubleOptions : PromptNumericalOptions
    {
        public PromptDoubleOptions(string _Message) : base(_Message)
        {
        }

        public double DefaultValue { get; set; }
    }

    public sealed class PromptIntegerOptions : PromptNumericalOptions
    {
        public PromptIntegerOptions(string _Message) : base(_Message)
        {
        }

        public int DefaultValue { get; set; }
    }

    public sealed class PromptEntityOptions : PromptOptions
    {
        private readonly Dictionary<Type, bool> _AllowedClasses = new Dictionary<Type, bool>();
        private string _RejectMessage = "";

        public PromptEntityOptions(string _Message) : base(_Message)
        {
        }

        public void SetRejectMessage(string _Message)
        {
            _RejectMessage = _Message;
        }

        /// <summary>
        /// This stub accepts AddAllowedClass at any time, while AutoCAD throws unless
        /// SetRejectMessage has been called first.
        /// </summary>
        public void AddAllowedClass(Type _Type, bool _ExactMatch)
        {
            _AllowedClasses[_Type] = _ExactMatch;
        }

        /// <summary>Erlaubt die Klasse das Element? Sonst schreibt es die Ablehnung.</summary>
        internal bool Allows(Entity _Ent, Editor _Ed)
        {
            foreach (KeyValuePair<Type, bool> _Class in _AllowedClasses)
            {
                if (_Class.Value ? _Ent.GetType() == _Class.Key : _Class.Key.IsInstanceOfType(_Ent))
                    return true;
            }
            if (_AllowedClasses.Count == 0)
                return true;
            _Ed.WriteMessage(_RejectMessage);
            return false;
        }
    }

    public sealed class PromptNestedEntityOptions : PromptOptions
    {
        public PromptNestedEntityOptions(string _Message) : base(_Message)
        {
        }
    }

    public sealed class SelectionFilter
    {
        private readonly TypedValue[] _Values;

        public SelectionFilter(TypedValue[] _Value)
        {
            _Values = _Value;
        }

        /// <summary>Passt das Element auf jeden Wert (Objekttyp 0, Blockname 2, Layer 8)?</summary>
        internal bool Matches(Entity _Ent)
        {
            foreach (TypedValue _Tv in _Values)
            {
                string _Text = null;
                switch ((DxfCode)_Tv.TypeCode)
                {
                    case DxfCode.Start:
                        _Text = _Ent.GetRXClass().DxfName;
                        break;
                    case DxfCode.BlockName:
                        if (_Ent is BlockReference)
                            _Text = ((BlockReference)_Ent).Name;
                        break;
                    case DxfCode.LayerName:
                        _Text = _Ent.Layer;
                        break;
                }
                // Only DXF codes 0, 2 and 8 are read here, so any other code, including AutoCAD's
                // -4 grouping operators, makes every entity fail the filter, whereas AutoCAD
                // supports them.
                if (_Text == null || !WcMatch(_Text, Convert.ToString(_Tv.Value, CultureInfo.InvariantCulture)))
                    return false;
            }
            return true;
        }

        /// <summary>AutoCAD-Platzhalter: durch Komma getrennte Muster mit * ? # @, ohne Groß-/Kleinschreibung</summary>
        private static bool WcMatch(string _Text, string _Patterns)
        {
            foreach (string _Pattern in _Patterns.Split(','))
            {
                string _Regex = "";
                foreach (char _c in _Pattern)
                    _Regex += _c == '*' ? ".*" : _c == '?' ? "." : _c == '#' ? "[0-9]" : _c == '@' ? "\\p{L}" : Regex.Escape(_c.ToString());
                if (Regex.IsMatch(_Text, "^" + _Regex + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline))
                    return true;
            }
            return false;
        }
    }

    #endregion Optionen

    #region Jigs

    public enum SamplerStatus
    {
        OK = 0,
        NoChange = 1,
        Cancel = 2
    }

    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts _Prompts);
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity _Entity)
        {
            Entity = _Entity;
        }

        protected Entity Entity { get; private set; }

        protected internal abstract bool Update();
    }

    public abstract class JigPromptGeometryOptions : PromptOptions
    {
        protected JigPromptGeometryOptions(string _Message) : base(_Message)
        {
        }

        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public sealed class JigPromptPointOptions : JigPromptGeometryOptions
    {
        public JigPromptPointOptions(string _Message) : base(_Message)
        {
        }
    }

    public sealed class JigPromptAngleOptions : JigPromptGeometryOptions
    {
        public JigPromptAngleOptions(string _Message) : base(_Message)
        {
        }
    }

    public sealed class JigPrompts
    {
        private readonly Editor _Ed;

        internal JigPrompts(Editor _Editor)
        {
            _Ed = _Editor;
        }

        /// <summary>Die Antwort "x,y[,z]"</summary>
        public PromptPointResult AcquirePoint(JigPromptPointOptions _Options)
        {
            while (true)
            {
                // Typed keywords are not matched here and count as bad input, whereas AutoCAD's
                // jig point prompt returns PromptStatus.Keyword for them.
                string _Answer = _Ed.Ask(_Options.GetPrompt(), false);
                if (_Answer == null)
                    return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                string[] _Parts = _Answer.Split(',');
                double[] _Xyz = new double[3];
                bool _Ok = _Parts.Length == 2 || _Parts.Length == 3;
                for (int i = 0; _Ok && i < _Parts.Length; i++)
                    _Ok = double.TryParse(_Parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out _Xyz[i]);
                if (_Ok)
                    return new PromptPointResult(PromptStatus.OK, new Point3d(_Xyz[0], _Xyz[1], _Xyz[2]));
                _Ed.WriteMessage("\nPunkt oder Option-Schlüsselwort erforderlich.");
            }
        }

        /// <summary>Die Antwort in Grad, der Wert im Bogenmaß</summary>
        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions _Options)
        {
            while (true)
            {
                string _Answer = _Ed.Ask(_Options.GetPrompt(), false);
                if (_Answer == null)
                    return new PromptDoubleResult(PromptStatus.Cancel, 0);
                double _Degrees;
                if (double.TryParse(_Answer, NumberStyles.Float, CultureInfo.InvariantCulture, out _Degrees))
                    return new PromptDoubleResult(PromptStatus.OK, _Degrees * Math.PI / 180.0);
                _Ed.WriteMessage("\nErfordert gültigen numerischen Winkel oder zweiten Punkt.");
            }
        }
    }

    #endregion Jigs

    public sealed class Editor
    {
        private string _PendingInput = "";
        private ObjectId[] _ImpliedSelection = new ObjectId[0];
        private ViewTableRecord _View;

        internal Editor(Document _Doc)
        {
            Document = _Doc;
        }

        public Document Document { get; private set; }
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        /// <summary>
        /// Output goes to the console, whereas AutoCAD writes to its command line.
        /// </summary>
        public void WriteMessage(string _Message, params object[] _Parameter)
        {
            Console.Write(_Parameter.Length > 0 ? string.Format(_Message, _Parameter) : _Message);
        }

        #region Eingabe

        /// <summary>Seite von SendStringToExecute: Text für die Befehlszeile</summary>
        internal void AddPendingInput(string _Text)
        {
            _PendingInput += _Text;
        }

        /// <summary>
        ///     Schreibt die Aufforderung und liest eine Antwort: zuerst aus der anstehenden Eingabe (Leerzeichen oder
        ///     Zeilenende beendet sie), sonst eine Zeile der Standardeingabe; null: Ende der Eingabe
        /// </summary>
        internal string Ask(string _Prompt, bool _AllowSpaces)
        {
            Console.Write(_Prompt);
            if (_PendingInput != "")
            {
                int _End = _PendingInput.IndexOfAny(_AllowSpaces ? new char[] { '\n' } : new char[] { ' ', '\n' });
                string _Answer = _End < 0 ? _PendingInput : _PendingInput.Substring(0, _End);
                _PendingInput = _End < 0 ? "" : _PendingInput.Substring(_End + 1);
                return _Answer;
            }
            string _Line = Console.In.ReadLine();
            if (_Line != null && Console.IsInputRedirected)
                Console.Write(_Line);
            return _Line;
        }

        public PromptResult GetString(string _Message)
        {
            return GetString(new PromptStringOptions(_Message));
        }

        public PromptResult GetString(PromptStringOptions _Options)
        {
            string _Answer = Ask(_Options.GetPrompt(), _Options.AllowSpaces);
            if (_Answer == null)
                return new PromptResult(PromptStatus.Cancel, "");
            return new PromptResult(PromptStatus.OK, _Answer == "" && _Options.UseDefaultValue ? _Options.DefaultValue : _Answer);
        }

        public PromptResult GetKeywords(PromptKeywordOptions _Options)
        {
            while (true)
            {
                string _Answer = Ask(_Options.GetPrompt(), false);
                if (_Answer == null)
                    return new PromptResult(PromptStatus.Cancel, "");
                if (_Answer == "")
                {
                    if (_Options.Keywords.Default != "")
                        return new PromptResult(PromptStatus.OK, _Options.Keywords.Default);
                    if (_Options.AllowNone)
                        return new PromptResult(PromptStatus.None, "");
                    continue;
                }
                string _Global = _Options.Keywords.Find(_Answer);
                if (_Global != null)
                    return new PromptResult(PromptStatus.OK, _Global);
                WriteMessage("\nUngültige Option.");
            }
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions _Options)
        {
            double _Value;
            PromptStatus _Status = GetNumber(_Options, false, _Options.DefaultValue, out _Value);
            return new PromptDoubleResult(_Status, _Value);
        }

        public PromptIntegerResult GetInteger(PromptIntegerOptions _Options)
        {
            double _Value;
            PromptStatus _Status = GetNumber(_Options, true, _Options.DefaultValue, out _Value);
            return new PromptIntegerResult(_Status, (int)_Value);
        }

        /// <summary>Fragt, bis eine erlaubte Zahl kommt (invariant); leer: die Vorgabe bei UseDefaultValue, sonst None</summary>
        private PromptStatus GetNumber(PromptNumericalOptions _Options, bool _Integer, double _Default, out double _Value)
        {
            while (true)
            {
                _Value = _Default;
                string _Answer = Ask(_Options.GetPrompt(), false);
                if (_Answer == null)
                    return PromptStatus.Cancel;
                if (_Answer == "")
                    return _Options.UseDefaultValue ? PromptStatus.OK : PromptStatus.None;
                // The options' keywords are never matched, so a typed keyword is rejected as not a
                // number, whereas AutoCAD returns PromptStatus.Keyword with the keyword in
                // StringResult.
                int _Int = 0;
                bool _Ok = _Integer
                    ? int.TryParse(_Answer, NumberStyles.Integer, CultureInfo.InvariantCulture, out _Int)
                    : double.TryParse(_Answer, NumberStyles.Float, CultureInfo.InvariantCulture, out _Value);
                if (_Integer)
                    _Value = _Int;
                if (!_Ok)
                    WriteMessage(_Integer ? "\nErfordert eine ganze Zahl." : "\nErfordert eine Zahl.");
                else if (_Value == 0 && !_Options.AllowZero)
                    WriteMessage("\nWert muss ungleich Null sein.");
                else if (_Value < 0 && !_Options.AllowNegative)
                    WriteMessage("\nWert muss positiv sein.");
                else
                    return PromptStatus.OK;
            }
        }

        /// <summary>Die Antwort ist das Handle (hex) eines Elements der Zeichnung, oder ein Schlüsselwort.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions _Options)
        {
            while (true)
            {
                // The object is named by typing its hexadecimal handle rather than picked on
                // screen as in AutoCAD.
                string _Answer = Ask(_Options.GetPrompt(), false);
                if (_Answer == null)
                    return new PromptEntityResult(PromptStatus.Cancel, "", ObjectId.Null);
                if (_Answer == "")
                    return new PromptEntityResult(PromptStatus.None, "", ObjectId.Null);
                string _Global = _Options.Keywords.Find(_Answer);
                if (_Global != null)
                    return new PromptEntityResult(PromptStatus.Keyword, _Global, ObjectId.Null);
                Entity _Ent = FindEntity(_Answer);
                if (_Ent == null)
                    WriteMessage("\nKein Objekt gefunden.");
                else if (_Options.Allows(_Ent, this))
                    return new PromptEntityResult(PromptStatus.OK, "", _Ent.ObjectId);
            }
        }

        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions _Options)
        {
            while (true)
            {
                string _Answer = Ask(_Options.GetPrompt(), false);
                if (_Answer == null)
                    return new PromptNestedEntityResult(PromptStatus.Cancel, "", ObjectId.Null);
                if (_Answer == "")
                    return new PromptNestedEntityResult(PromptStatus.None, "", ObjectId.Null);
                string _Global = _Options.Keywords.Find(_Answer);
                if (_Global != null)
                    return new PromptNestedEntityResult(PromptStatus.Keyword, _Global, ObjectId.Null);
                // Only the entity's own id is returned, found by handle, whereas AutoCAD lets the
                // user pick inside block references and also reports the containing blocks and
                // their transform.
                Entity _Ent = FindEntity(_Answer);
                if (_Ent != null)
                    return new PromptNestedEntityResult(PromptStatus.OK, "", _Ent.ObjectId);
                WriteMessage("\nKein Objekt gefunden.");
            }
        }

        /// <summary>Das Element zum Handle (hex), null: keins (geöffnet ohne Transaktion, die Objekte der Transaktionen des Aufrufers bleiben offen)</summary>
        private Entity FindEntity(string _Handle)
        {
            long _Value;
            if (!long.TryParse(_Handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _Value))
                return null;
            try
            {
                return Document.Database.GetObjectId(false, new Handle(_Value), 0).GetObject(OpenMode.ForRead) as Entity;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                return null;
            }
        }

        #endregion Eingabe

        #region Auswahl

        public void SetImpliedSelection(ObjectId[] _SelectedObjects)
        {
            _ImpliedSelection = (ObjectId[])_SelectedObjects.Clone();
        }

        public PromptSelectionResult SelectImplied()
        {
            return new PromptSelectionResult(PromptStatus.OK, new List<ObjectId>(_ImpliedSelection));
        }

        public PromptSelectionResult GetSelection()
        {
            return GetSelection(null);
        }

        /// <summary>Die Antwort: Handles, durch Leerzeichen getrennt</summary>
        public PromptSelectionResult GetSelection(SelectionFilter _Filter)
        {
            // Handles are read as typed text, whereas AutoCAD lets the user pick objects
            // interactively.
            string _Answer = Ask("\nObjekte wählen: ", false);
            if (_Answer == null)
                return new PromptSelectionResult(PromptStatus.Cancel, null);
            List<ObjectId> _Ids = new List<ObjectId>();
            foreach (string _Handle in _Answer.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Entity _Ent = FindEntity(_Handle);
                if (_Ent != null && (_Filter == null || _Filter.Matches(_Ent)) && !_Ids.Contains(_Ent.ObjectId))
                    _Ids.Add(_Ent.ObjectId);
            }
            return new PromptSelectionResult(PromptStatus.OK, _Ids);
        }

        public PromptSelectionResult SelectAll()
        {
            return SelectAll(null);
        }

        public PromptSelectionResult SelectAll(SelectionFilter _Filter)
        {
            return Select(_Filter, null);
        }

        public PromptSelectionResult SelectWindow(Point3d _Pt1, Point3d _Pt2)
        {
            return SelectWindow(_Pt1, _Pt2, null);
        }

        public PromptSelectionResult SelectWindow(Point3d _Pt1, Point3d _Pt2, SelectionFilter _Filter)
        {
            return SelectWindowPolygon(Rectangle(_Pt1, _Pt2), _Filter);
        }

        public PromptSelectionResult SelectCrossingWindow(Point3d _Pt1, Point3d _Pt2)
        {
            return SelectCrossingWindow(_Pt1, _Pt2, null);
        }

        public PromptSelectionResult SelectCrossingWindow(Point3d _Pt1, Point3d _Pt2, SelectionFilter _Filter)
        {
            return SelectCrossingPolygon(Rectangle(_Pt1, _Pt2), _Filter);
        }

        public PromptSelectionResult SelectWindowPolygon(Point3dCollection _Polygon)
        {
            return SelectWindowPolygon(_Polygon, null);
        }

        /// <summary>Elemente, deren Ausdehnung ganz im Polygon liegt</summary>
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection _Polygon, SelectionFilter _Filter)
        {
            return Select(_Filter, _Box => CornersInside(_Box, _Polygon) == 4 && !EdgesTouch(_Polygon, true, _Box));
        }

        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection _Polygon)
        {
            return SelectCrossingPolygon(_Polygon, null);
        }

        /// <summary>Elemente, deren Ausdehnung das Polygon berührt</summary>
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection _Polygon, SelectionFilter _Filter)
        {
            return Select(_Filter, _Box => CornersInside(_Box, _Polygon) > 0 || EdgesTouch(_Polygon, true, _Box));
        }

        /// <summary>Elemente, deren Ausdehnung ein Abschnitt des Zauns kreuzt</summary>
        public PromptSelectionResult SelectFence(Point3dCollection _Fence, SelectionFilter _Filter)
        {
            return Select(_Filter, _Box => EdgesTouch(_Fence, false, _Box));
        }

        /// <summary>
        ///     Die Elemente, die zum Filter passen: ohne Bereich die aller Layoutblöcke (Modell- und Papierbereich),
        ///     mit Bereich die des aktuellen Bereichs, deren Ausdehnung passt (ohne Ausdehnung: keins)
        /// </summary>
        private PromptSelectionResult Select(SelectionFilter _Filter, Func<Extents3d, bool> _InArea)
        {
            List<ObjectId> _Ids = new List<ObjectId>();
            foreach (ObjectId _BtrId in (BlockTable)Document.Database.BlockTableId.GetObject(OpenMode.ForRead))
            {
                BlockTableRecord _Btr = (BlockTableRecord)_BtrId.GetObject(OpenMode.ForRead);
                // The whole current space is scanned for area selections, whereas AutoCAD's
                // window, crossing and fence selections only consider objects visible in the
                // current view.
                if (!_Btr.IsLayout || _InArea != null && _BtrId != Document.Database.CurrentSpaceId)
                    continue;
                foreach (ObjectId _Id in _Btr)
                {
                    Entity _Ent = (Entity)_Id.GetObject(OpenMode.ForRead);
                    if ((_Filter == null || _Filter.Matches(_Ent)) && (_InArea == null || InArea(_Ent, _InArea)))
                        _Ids.Add(_Id);
                }
            }
            return new PromptSelectionResult(PromptStatus.OK, _Ids);
        }

        private static bool InArea(Entity _Ent, Func<Extents3d, bool> _InArea)
        {
            try
            {
                // Only the entity's bounding box is tested, whereas AutoCAD tests the actual
                // geometry, so crossing and fence selections here can catch objects whose box, but
                // not whose shape, reaches the area.
                return _InArea(_Ent.GeometricExtents);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                return false;
            }
        }

        private static Point3dCollection Rectangle(Point3d _Pt1, Point3d _Pt2)
        {
            Point3dCollection _Points = new Point3dCollection();
            _Points.Add(_Pt1);
            _Points.Add(new Point3d(_Pt2.X, _Pt1.Y, 0));
            _Points.Add(_Pt2);
            _Points.Add(new Point3d(_Pt1.X, _Pt2.Y, 0));
            return _Points;
        }

        /// <summary>Wie viele Ecken des Kastens liegen im Polygon (Strahlverfahren, in X/Y)?</summary>
        private static int CornersInside(Extents3d _Box, Point3dCollection _Polygon)
        {
            int _Count = 0;
            foreach (double _X in new double[] { _Box.MinPoint.X, _Box.MaxPoint.X })
            {
                foreach (double _Y in new double[] { _Box.MinPoint.Y, _Box.MaxPoint.Y })
                {
                    bool _In = false;
                    for (int i = 0, j = _Polygon.Count - 1; i < _Polygon.Count; j = i++)
                    {
                        Point3d _A = _Polygon[i], _B = _Polygon[j];
                        if ((_A.Y > _Y) != (_B.Y > _Y) && _X < (_B.X - _A.X) * (_Y - _A.Y) / (_B.Y - _A.Y) + _A.X)
                            _In = !_In;
                    }
                    if (_In)
                        _Count++;
                }
            }
            return _Count;
        }

        /// <summary>Berührt ein Abschnitt des Linienzugs den Kasten (Liang-Barsky, in X/Y)?</summary>
        private static bool EdgesTouch(Point3dCollection _Points, bool _Closed, Extents3d _Box)
        {
            for (int i = 0; i < _Points.Count - (_Closed ? 0 : 1); i++)
            {
                Point3d _A = _Points[i], _B = _Points[(i + 1) % _Points.Count];
                double[] _P = { _A.X - _B.X, _B.X - _A.X, _A.Y - _B.Y, _B.Y - _A.Y };
                double[] _Q = { _A.X - _Box.MinPoint.X, _Box.MaxPoint.X - _A.X, _A.Y - _Box.MinPoint.Y, _Box.MaxPoint.Y - _A.Y };
                double _T0 = 0, _T1 = 1;
                for (int k = 0; k < 4; k++)
                {
                    if (_P[k] == 0)
                        _T1 = _Q[k] < 0 ? -1 : _T1;
                    else if (_P[k] < 0)
                        _T0 = Math.Max(_T0, _Q[k] / _P[k]);
                    else
                        _T1 = Math.Min(_T1, _Q[k] / _P[k]);
                }
                if (_T0 <= _T1)
                    return true;
            }
            return false;
        }

        #endregion Auswahl

        #region Ansicht und Jigs

        public void SetCurrentView(ViewTableRecord _Value)
        {
            // The view is only stored, whereas AutoCAD changes what the drawing window shows.
            _View = _Value;
        }

        /// <summary>Sampler einmal, dann Update, wenn nicht abgebrochen</summary>
        public PromptResult Drag(Jig _Jig)
        {
            // Sampler runs once and Update at most once, with NoChange treated like OK, whereas
            // AutoCAD keeps sampling and updating as the cursor moves until the user accepts or
            // cancels.
            if (_Jig.Sampler(new JigPrompts(this)) == SamplerStatus.Cancel)
                return new PromptResult(PromptStatus.Cancel, "");
            if (_Jig is EntityJig)
                ((EntityJig)_Jig).Update();
            return new PromptResult(PromptStatus.OK, "");
        }

        #endregion Ansicht und Jigs
    }
}
