/*
 * Wraps the AutoCAD command-line prompts (entity, nested entity, keyword, yes/no, double, integer)
 * as Editor extension methods, and shows modal WinForms dialogs through
 * Application.ShowModalDialog for text, numbers, context menus, previews, combo lists and property
 * lists. Each prompt helper builds an options object, sets allowed classes, keywords, defaults or
 * limits, and returns the raw result, so the caller must check Status. Each dialog helper returns
 * the dialog's value on OK and otherwise null, NaN or the value passed in. It can also read a
 * drawing file into a separate Database and zoom the current view to a window. The class has no
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using csExtensions;
using frmsExtensions;
using frmsExtensions.PopupMenu;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace AcObjectExtensions
{
    internal static class _Editor
    {
        /// <summary>
        /// Imports the user32 function that brings the window with the given handle to the
        /// foreground.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Prompts for a single entity and accepts only block references.
        /// </summary>
        internal static PromptEntityResult dtSelectInsert(this Editor _ed, string _Message)
        {
            var opt = new PromptEntityOptions(_Message);
            opt.SetRejectMessage("\nKeine Blockreferenz gewählt. Erneut versuchen!");
            // Exact match is true, so types derived from BlockReference are refused with the
            // reject message.
            opt.AddAllowedClass(typeof(BlockReference), true);
            return _ed.GetEntity(opt);
        }

        internal static PromptEntityResult dtEntsel(this Editor _ed, string _Message)
        {
            var opt = new PromptEntityOptions(_Message);
            return _ed.GetEntity(opt);
        }

        internal static PromptEntityResult dtEntsel(this Editor _ed, string _Message, Type _AllowedClass)
        {
            var opt = new PromptEntityOptions(_Message);
            opt.SetRejectMessage("\nKeine " + _AllowedClass.Name + " gewählt. Erneut versuchen!");
            // Curve is abstract and lines, arcs and polylines all derive from it. Exact matching
            // is therefore turned off only for Curve, and every other type must match exactly.
            opt.AddAllowedClass(_AllowedClass, _AllowedClass != typeof(Curve));
            return _ed.GetEntity(opt);
        }

        internal static PromptEntityResult dtEntsel(this Editor _ed, string _Message,
            Type _AllowedClass, List<string> _KeyWords)
        {
            var opt = new PromptEntityOptions(_Message);
            foreach (var keyWord in _KeyWords)
                opt.Keywords.Add(keyWord);
            opt.SetRejectMessage("\nKeine " + _AllowedClass.Name + " gewählt. Erneut versuchen!");
            // Keywords are added before the allowed class. The caller must still check for
            // PromptStatus.Keyword in the result.
            opt.AddAllowedClass(_AllowedClass, _AllowedClass != typeof(Curve));

            return _ed.GetEntity(opt);
        }

        internal static PromptEntityResult dtEntsel(this Editor _ed, string _Message, List<Type> _AllowedClasses)
        {
            // Builds the type names for the reject message, comma-separated. For example, [Line,
            // Circle] gives "Line, Circle".
            var AllowedClasses = "";
            foreach (var _AllowedClass in _AllowedClasses)
                AllowedClasses += string.IsNullOrEmpty(AllowedClasses)
                    ? _AllowedClass.Name
                    : ", " + _AllowedClass.Name;

            var opt = new PromptEntityOptions(_Message);
            opt.SetRejectMessage("\nKein gültiges Element (" + AllowedClasses + ")gewählt. Erneut versuchen!");
            foreach (var type in _AllowedClasses)
                opt.AddAllowedClass(type,
                    !(type == typeof(Curve) || type == typeof(Entity)));
            return _ed.GetEntity(opt);
        }

        internal static PromptNestedEntityResult dtSelectAttribut(this Editor _ed, string _Message)
        {
            return _ed.dtNentsel(_Message, typeof(AttributeReference));
        }


        /// <summary>
        /// Picks a nested entity, such as one inside a block, with no type filter.
        /// </summary>
        internal static PromptNestedEntityResult dtNentsel(this Editor _ed, string _Message)
        {
            var opt = new PromptNestedEntityOptions(_Message);
            return _ed.GetNestedEntity(opt);
        }

        /// <summary>
        /// Repeats the nested pick until an entity of exactly _AddAllowedClass is chosen or the
        /// user cancels. Subclasses are refused because GetType() is compared for equality.
        /// Statuses other than OK and Cancel, such as None, prompt again. The last result is
        /// returned, so on cancel the caller sees PromptStatus.Cancel.
        /// </summary>
        internal static PromptNestedEntityResult dtNentsel(this Editor _ed, string _Message, Type _AddAllowedClass)
        {
            var res = ObjectId.Null;

            PromptNestedEntityResult promptNestedEntityResult = null;
            while (res == ObjectId.Null)
            {
                var opt = new PromptNestedEntityOptions(_Message);
                var _RejectMessage = "\nKein " + _AddAllowedClass.Name + " gewählt. Erneut versuchen!";

                promptNestedEntityResult = _ed.GetNestedEntity(opt);

                if (promptNestedEntityResult.Status == PromptStatus.OK)
                {
                    // A transaction is needed only to open the picked object read-only and check
                    // its runtime type.
                    using (var trans = _ed.Document.Database.TransactionManager.StartTransaction())
                    {
                        using (var ent = trans.GetObject(promptNestedEntityResult.ObjectId, OpenMode.ForRead))
                        {
                            if (ent.GetType() == _AddAllowedClass)
                                res = promptNestedEntityResult.ObjectId;
                            else
                                _ed.WriteMessage(_RejectMessage);
                        }
                    }
                }
                else if (promptNestedEntityResult.Status == PromptStatus.Cancel)
                {
                    // The current layer's id is just a non-null value that ends the loop. The
                    // result returned still carries the Cancel status.
                    res = _ed.Document.Database.Clayer;
                }
            }

            return promptNestedEntityResult;
        }

        /// <summary>
        /// Each entry's key becomes the local keyword name and its value becomes both the global
        /// and display name. The dictionary needs at least one entry, because the first keyword
        /// becomes the default.
        /// </summary>
        internal static PromptResult dtGetKeyword(this Editor _ed, Dictionary<string, string> _WordsDict,
            string _msg)
        {
            var opt = new PromptKeywordOptions(_msg);
            foreach (var _Word in _WordsDict)
                opt.Keywords.Add(_Word.Key, _Word.Value, _Word.Value, true, true);
            // The default is the global name, the dictionary value, of the first entry in
            // enumeration order.
            opt.Keywords.Default = opt.Keywords[0].GlobalName;


            opt.AppendKeywordsToMessage = true;

            return _ed.GetKeywords(opt);
        }

        internal static PromptResult dtGetKeyword(this Editor _ed, List<string> _Words, string _msg)
        {
            return dtGetKeyword(_ed, _Words, _msg, null);
        }

        /// <summary>
        /// Without _Preselect, the list first goes through dtToKeywordList and the first resulting
        /// keyword becomes the default. With _Preselect, the words are added unchanged and
        /// _Preselect is used as the default, so it has to match one of them.
        /// </summary>
        internal static PromptResult dtGetKeyword(this Editor _ed, List<string> _Words, string _msg, string _Preselect)
        {
            if (_Preselect == null)
                _Words = _Words.dtToKeywordList();

            var opt = new PromptKeywordOptions(_msg);
            foreach (var _Word in _Words)
                opt.Keywords.Add(_Word);

            if (_Preselect == null)
                opt.Keywords.Default = opt.Keywords[0].GlobalName;
            else
                opt.Keywords.Default = _Preselect;

            opt.AppendKeywordsToMessage = true;
            return _ed.GetKeywords(opt);
        }


        /// <summary>
        /// Uses the German "Ja" and "Nein" as the two keywords.
        /// </summary>
        internal static PromptResult dtGetYesNo(this Editor _ed, string _Message, bool _DefaultJA)
        {
            return _ed.dtGetYesNo(_Message, "Ja", "Nein", _DefaultJA);
        }

        internal static PromptResult dtGetYesNo(this Editor _ed, string _Message, string _yes, string _no, bool _DefaultJA)
        {
            var opt = new PromptKeywordOptions("\n" + _Message);
            opt.AppendKeywordsToMessage = true;
            opt.Keywords.Add(_yes);
            opt.Keywords.Add(_no);
            // AllowNone is false, so the prompt does not accept an empty reply as a result of its
            // own. The Default keyword decides which choice is preset.
            opt.AllowNone = false;

            if (_DefaultJA)
                opt.Keywords.Default = _yes;
            else
                opt.Keywords.Default = _no;

            return _ed.GetKeywords(opt);
        }


        /// <summary>
        /// Allows zero and negative values.
        /// </summary>
        internal static PromptDoubleResult dtGetDouble(this Editor _ed, string _Message, double _default)
        {
            return _ed.dtGetDouble(_Message, _default, true, true);
        }

        internal static PromptDoubleResult dtGetDouble(this Editor _ed, string _Message, double _default, bool _AllowZero,
            bool _AllowNegative)
        {
            var opt = new PromptDoubleOptions("\n" + _Message);
            opt.AllowNegative = _AllowNegative;
            opt.AllowZero = _AllowZero;
            opt.DefaultValue = _default;
            return _ed.GetDouble(opt);
        }


        /// <summary>
        /// Allows zero and negative values.
        /// </summary>
        internal static PromptIntegerResult dtGetInteger(this Editor _ed, string _Message, int _default)
        {
            return _ed.dtGetInteger(_Message, _default, true, true);
        }

        internal static PromptIntegerResult dtGetInteger(this Editor _ed, string _Message, int _default,
            bool _AllowZero, bool _AllowNegative)
        {
            var opt = new PromptIntegerOptions("\n" + _Message);
            opt.AllowNegative = _AllowNegative;
            opt.AllowZero = _AllowZero;
            opt.DefaultValue = _default;

            return _ed.GetInteger(opt);
        }


        /// <summary>
        /// Asks for a drawing file with a file dialog. Returns null when the dialog returns no
        /// path, and otherwise the result of the path overload.
        /// </summary>
        internal static Database dtGetDatabase(this Editor _ed)
        {
            var filepath = StandardDialogs.dtOpenFileDialog(null, StandardFileExtensions.AutoCADDrawing);

            if (!string.IsNullOrEmpty(filepath))
                return _ed.dtGetDatabase(filepath);
            return null;
        }

        /// <summary>
        /// Returns null if the file does not exist or reading throws. A partly built Database is
        /// disposed in the catch. The caller owns any Database returned and must dispose it.
        /// </summary>
        internal static Database dtGetDatabase(this Editor _ed, string _FullFileName)
        {
            Database db = null;
            if (File.Exists(_FullFileName))
                try
                {
                    // The arguments are false for no default drawing content and true for no
                    // document, which gives an empty side database for ReadDwgFile to fill.
                    db = new Database(false, true);
                    // FileShare.None opens the file without sharing. True allows code page
                    // conversion, and an empty password is passed.
                    db.ReadDwgFile(_FullFileName, FileShare.None, true, "");
                }
                catch
                {
                    db?.Dispose();
                    db = null;
                }

            return db;
        }


        internal static void dtZoomWindows(this Editor _ed, Point3d _min, Point3d _max)
        {
            _ed.dtZoomWindows(_min, _max, false);
        }

        internal static void dtZoomWindows(this Editor _ed, Point3d _min, Point3d _max, bool _ZoomOnLayout)
        {
            _ed.dtZoomWindows(_min, _max, _ZoomOnLayout, false);
        }

        /// <summary>
        /// Zooms the current view to the rectangle spanned by _min and _max. _ZoomOnLayout marks
        /// the view as paper space.
        /// </summary>
        internal static void dtZoomWindows(this Editor _ed, Point3d _min, Point3d _max, bool _ZoomOnLayout,
            bool _PointsInUCS)
        {
            if (_PointsInUCS)
            {
                // Converts the points from UCS to WCS with the current UCS matrix before the view
                // is built.
                _min = _min.TransformBy(_ed.CurrentUserCoordinateSystem);
                _max = _max.TransformBy(_ed.CurrentUserCoordinateSystem);
            }


            // Z is dropped. Only the XY extents define the view.
            var r_min = new Point2d(_min.X, _min.Y);
            var r_max = new Point2d(_max.X, _max.Y);


            var ViewTableRecord = new ViewTableRecord();
            ViewTableRecord.IsPaperspaceView = _ZoomOnLayout;
            // Centre is the midpoint and the size is the difference. For example, min (0,0) and
            // max (100,50) give centre (50,25), width 100 and height 50. Swapped corners make
            // width and height negative.
            ViewTableRecord.CenterPoint = r_min + (r_max - r_min) / 2.0;
            ViewTableRecord.Height = r_max.Y - r_min.Y;
            ViewTableRecord.Width = r_max.X - r_min.X;
            _ed.SetCurrentView(ViewTableRecord);
        }


        /// <summary>
        /// Builds a popup menu from (text, state) pairs and returns frm.SelectedItem on OK,
        /// otherwise null.
        /// </summary>
        internal static string dtShowContextMenu(this Editor _ed, List<KeyValuePair<string, int>> _Items)
        {
            string result = null;

            var ToolList = new List<ToolStripItem>();
            foreach (var item in _Items)
                if (item.Key == "")
                {
                    ToolList.Add(new ToolStripSeparator());
                    ToolList[ToolList.Count - 1].Enabled = false;
                }
                else
                {
                    var tsm = new ToolStripMenuItem(item.Key);
                    var value = item.Value;
                    // State codes: 1 is disabled, 2 is checked, and 3 is checked and disabled. Any
                    // other value gives a normal enabled item.
                    if (value == 1)
                        //disabled
                        tsm.Enabled = false;
                    else if (value == 2)
                        //checked
                        tsm.Checked = true;
                    else if (value == 3)
                    {
                        tsm.Checked = true;
                        tsm.Enabled = false;
                    }

                    ToolList.Add(tsm);
                }

            var frm = new frmPopUp(ToolList);
            if (Application.ShowModalDialog(frm) == DialogResult.OK)
                result = frm.SelectedItem;

            frm.Dispose();
            return result;
        }


        /// <summary>
        /// Uses the GetString dialog, which takes a maximum length. Returns its Result on OK and
        /// null otherwise.
        /// </summary>
        internal static string dtGetStringEditBox(this Editor _ed, string _title, string _prompt, string _default,
            int _MaxStringLength)
        {
            string result = null;

            var frm = new GetString(_title, _prompt, _default, _MaxStringLength);

            if (Application.ShowModalDialog(frm) == DialogResult.OK)
                result = frm.Result;

            frm.Dispose();


            return result;
        }

        /// <summary>
        /// Same contract as the overload above, but uses the Editbox dialog, which has no length
        /// limit.
        /// </summary>
        internal static string dtGetStringEditBox(this Editor _ed, string _title, string _prompt, string _default)
        {
            string result = null;

            var frm = new Editbox(_title, _prompt, _default);

            if (Application.ShowModalDialog(frm) == DialogResult.OK)
                result = frm.Result;

            frm.Dispose();


            return result;
        }

        /// <summary>
        /// Returns NaN when the dialog is cancelled or when it reports a null Result, which can
        /// happen when _CanEmpty allows an empty entry. Callers should test with double.IsNaN,
        /// because NaN never equals NaN.
        /// </summary>
        internal static double dtGetReal(this Editor _ed, string _title, string _prompt, string _default, double _MinValue,
            double _MaxValue, bool _CanEmpty, bool _CanZero, bool _CanNegative)
        {
            double result = double.NaN;

            var frm = new GetReal(_title, _prompt, _default, _CanEmpty, _CanZero, _CanNegative, _MinValue, _MaxValue);

            if (Application.ShowModalDialog(frm) == DialogResult.OK)
            {
                if (frm.Result != null)
                    result = Convert.ToDouble(frm.Result);
                else
                    result = double.NaN;
            }


            frm.Dispose();

            return result;
        }


        /// <summary>
        /// Returns object so that null can mean either cancel or empty input. On OK with a value it
        /// returns a boxed Int32.
        /// </summary>
        internal static object dtGetInt(this Editor _ed, string _title, string _prompt, string _default, int _MinValue,
            int _MaxValue, bool _CanEmpty, bool _CanZero, bool _CanNegative)
        {
            object result = null;

            var frm = new GetInt(_title, _prompt, _default, _CanEmpty, _CanZero, _CanNegative, _MinValue, _MaxValue);

            if (Application.ShowModalDialog(frm) == DialogResult.OK)
            {
                if (frm.Result != null)
                    result = Convert.ToInt32(frm.Result);
                else
                    result = null;
            }


            frm.Dispose();

            return result;
        }


        /// <summary>
        /// Shows a preview for a single path by wrapping it in a list. The dialog's result is
        /// discarded.
        /// </summary>
        internal static void dtShowPreviewDialog(this Editor _ed, string _title, string _path)
        {
            _ed.dtShowPreviewDialog(_title, new List<string>() {_path});
        }

        /// <summary>
        /// Returns frm.ResultValue cast to string on OK and null otherwise. The using block
        /// disposes the dialog on both paths.
        /// </summary>
        internal static string dtShowPreviewDialog(this Editor _ed, string _title, List<string> _paths)
        {
            string result = null;
            using (var frm = new DefaultDialog(_title, _paths))
                if (Application.ShowModalDialog(frm) == DialogResult.OK)
                    result = (string) frm.ResultValue;


            return result;
        }


        /// <summary>
        /// Returns _default on cancel, so the caller cannot tell a cancel from choosing the
        /// default.
        /// </summary>
        internal static object dtCombolist(this Editor _ed, string _title, string _prompt, List<object> _valuelist,
            string _default)
        {
            using (var frm = new DefaultDialog(_title, _prompt, _valuelist, _default))
                if (Application.ShowModalDialog(frm) == DialogResult.OK)
                    return frm.ResultValue;
            return _default;
        }


        /// <summary>
        /// Returns frm.ResultDic on OK. On cancel it returns the same dictionary instance that was
        /// passed in.
        /// </summary>
        internal static Dictionary<string, object> dtProplist(this Editor _ed, string _title, string _prompt,
            Dictionary<string, object> _keyvaluelist)
        {
            using (var frm = new DefaultDialog(_title, _prompt, _keyvaluelist))
                if (Application.ShowModalDialog(frm) == DialogResult.OK)
                    return frm.ResultDic;
            return _keyvaluelist;
        }
    }
}
