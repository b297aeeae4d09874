// The host's part of a try of the plug-in (AutoCAD is not here; this plays it on the stand-in in stubs/AutoCAD):
// builds a drawing, loads the plug-in as AutoCAD does, runs each line of standard input as a command,
// and prints each block reference with its attribute values and layer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace AcBlockLayerByAttributWert.Example
{
    /// <summary>
    /// Runs a whole session in one pass: it sets up the test drawing, loads the plug-in, dispatches
    /// commands read through the editor prompt, then terminates the plug-in and prints the result.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // All work uses the active document, so the drawing built here is the one the
            // plug-in's commands act on and the one printed at the end.
            Document _Doc = Application.DocumentManager.MdiActiveDocument;
            ZeichnungErstellen(_Doc.Database);

            // Laden wie AutoCAD (NETLOAD): IExtensionApplication anlegen, Initialize, einmal Idle
            Assembly _PlugIn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AcBlockLayerByAttributWert.dll"));
            // Takes the first public, non-abstract type that implements IExtensionApplication.
            // First throws if the assembly has none, so the run stops before any command is read.
            // The type needs a public parameterless constructor.
            IExtensionApplication _App = (IExtensionApplication)Activator.CreateInstance(
                _PlugIn.GetExportedTypes().First(_t => typeof(IExtensionApplication).IsAssignableFrom(_t) && !_t.IsAbstract));
            _App.Initialize();
            // Raised once after Initialize, so any idle handler attached during Initialize runs
            // before the first command is read.
            Application.OnIdle();

            // Maps each CommandMethod global name to its method. Lookup ignores case, so a name
            // typed in any case is found. GetMethods returns only public methods, and when two
            // methods share a global name, the one met last wins.
            Dictionary<string, MethodInfo> _Befehle = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (Type _Type in _PlugIn.GetExportedTypes())
            {
                foreach (MethodInfo _Method in _Type.GetMethods())
                {
                    foreach (CommandMethodAttribute _Attr in _Method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                    {
                        _Befehle[_Attr.GlobalName] = _Method;
                    }
                }
            }

            while (true)
            {
                // Any status other than OK ends the session; input that is empty after trimming is
                // skipped without a message.
                PromptResult _pr = _Doc.Editor.GetString("\nBefehl: ");
                if (_pr.Status != PromptStatus.OK)
                {
                    break;
                }
                // Strips surrounding blanks and then any leading underscores and dots, as AutoCAD
                // accepts prefixed names: " _.abc " becomes "abc".
                string _Name = _pr.StringResult.Trim().TrimStart('_', '.');
                MethodInfo _Befehl;
                if (_Name == "")
                {
                    continue;
                }
                if (!_Befehle.TryGetValue(_Name, out _Befehl))
                {
                    _Doc.Editor.WriteMessage("\nUnbekannter Befehl \"" + _Name + "\".");
                    continue;
                }
                try
                {
                    // Static command methods are called without a target, while instance methods
                    // get a new instance of their declaring type on every call. No arguments are
                    // passed, so only parameterless command methods can run.
                    _Befehl.Invoke(_Befehl.IsStatic ? null : Activator.CreateInstance(_Befehl.DeclaringType), null);
                }
                catch (TargetInvocationException _ex)
                {
                    // Reflection wraps an exception thrown inside the command, so the inner
                    // message is shown and the loop goes on with the next command.
                    _Doc.Editor.WriteMessage("\nFehler: " + _ex.InnerException.Message);
                }
            }
            // Terminate comes before the printout, which therefore shows the drawing as all
            // commands left it.
            _App.Terminate();
            Ausgeben(_Doc.Database);
        }

        /// <summary>
        /// Builds the test drawing in one transaction: the definitions Leuchte (attributes STATUS
        /// and TYP) and Schalter (STATUS only), with Leuchte made dynamic, plus five references
        /// placed along the x axis in model space. Nothing is stored unless Commit is reached.
        /// </summary>
        private static void ZeichnungErstellen(Database _Db)
        {
            using (Transaction _Tr = _Db.TransactionManager.StartTransaction())
            {
                BlockTable _Bt = (BlockTable)_Tr.GetObject(_Db.BlockTableId, OpenMode.ForWrite);
                BlockTableRecord _Leuchte = BlockErstellen(_Tr, _Bt, "Leuchte", "STATUS", "TYP");
                BlockTableRecord _Schalter = BlockErstellen(_Tr, _Bt, "Schalter", "STATUS");

                // Leuchte wird ein dynamischer Block mit zwei Sichtbarkeiten
                _Leuchte.CreateExtensionDictionary();
                // The graph is stored under ACAD_ENHANCEDBLOCK in the definition's extension
                // dictionary, and its visibility parameter gives each Leuchte reference one
                // dynamic property with the states Decke and Wand.
                EvalGraph _Graph = new EvalGraph();
                ((DBDictionary)_Tr.GetObject(_Leuchte.ExtensionDictionary, OpenMode.ForWrite)).SetAt("ACAD_ENHANCEDBLOCK", _Graph);
                _Graph.AddNode(new BlockVisibilityParameter("Sichtbarkeit", new[] { "Decke", "Wand" }));

                BlockTableRecord _Ms = (BlockTableRecord)_Tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(_Db), OpenMode.ForWrite);
                // Compared with the standard configuration (Bestand and Neu for Leuchte), these
                // give exact matches, a value differing only in case ("neu"), a value without a
                // mapping (Abbruch) and a block without a mapping (Schalter).
                Einfuegen(_Tr, _Ms, _Leuchte, 0, "Bestand");
                Einfuegen(_Tr, _Ms, _Leuchte, 10, "neu");
                // Index 0 is the visibility parameter, the only dynamic property Leuchte has; only
                // this reference is switched to the Wand state.
                Einfuegen(_Tr, _Ms, _Leuchte, 20, "Neu").DynamicBlockReferencePropertyCollection[0].Value = "Wand";
                Einfuegen(_Tr, _Ms, _Leuchte, 30, "Abbruch");
                Einfuegen(_Tr, _Ms, _Schalter, 40, "Neu");
                _Tr.Commit();
            }
        }

        /// <summary>
        /// Creates and registers a block definition, then adds one attribute definition per tag.
        /// Each has an empty default and the tag plus a colon as its prompt, and they are stacked 3
        /// units downward, so STATUS and TYP sit at y 0 and -3.
        /// </summary>
        private static BlockTableRecord BlockErstellen(Transaction _Tr, BlockTable _Bt, string _Name, params string[] _Tags)
        {
            BlockTableRecord _Btr = new BlockTableRecord();
            _Btr.Name = _Name;
            _Bt.Add(_Btr);
            _Tr.AddNewlyCreatedDBObject(_Btr, true);
            for (int i = 0; i < _Tags.Length; i++)
            {
                AttributeDefinition _AttDef = new AttributeDefinition(new Point3d(0, -3 * i, 0), "", _Tags[i], _Tags[i] + ":", ObjectId.Null);
                _Btr.AppendEntity(_AttDef);
                _Tr.AddNewlyCreatedDBObject(_AttDef, true);
            }
            return _Btr;
        }

        /// <summary>
        /// Inserts a reference at (x, 0, 0) and gives it one attribute reference per attribute
        /// definition. The reference is appended to model space and to the transaction first, since
        /// AutoCAD needs a database-resident block reference before attributes are appended to it.
        /// </summary>
        private static BlockReference Einfuegen(Transaction _Tr, BlockTableRecord _Ms, BlockTableRecord _Btr, double _X, string _Status)
        {
            BlockReference _Br = new BlockReference(new Point3d(_X, 0, 0), _Btr.ObjectId);
            _Ms.AppendEntity(_Br);
            _Tr.AddNewlyCreatedDBObject(_Br, true);
            // Every entity of the definition is cast to AttributeDefinition, which holds because
            // BlockErstellen adds nothing else.
            foreach (ObjectId _Id in _Btr)
            {
                AttributeDefinition _AttDef = (AttributeDefinition)_Tr.GetObject(_Id, OpenMode.ForRead);
                AttributeReference _AttRef = new AttributeReference();
                _AttRef.SetAttributeFromBlock(_AttDef, _Br.BlockTransform);
                // STATUS gets the given value and every other tag gets "A" plus x, so at x 20 TYP
                // becomes "A20".
                _AttRef.TextString = _AttDef.Tag == "STATUS" ? _Status : "A" + _X;
                _Br.AttributeCollection.AppendAttribute(_AttRef);
                _Tr.AddNewlyCreatedDBObject(_AttRef, true);
            }
            return _Br;
        }

        /// <summary>
        /// Prints one line per model-space entity, casting each to BlockReference because the test
        /// drawing holds nothing else. The transaction is only read from and is never committed.
        /// </summary>
        private static void Ausgeben(Database _Db)
        {
            Console.WriteLine("\n\nBlockreferenzen:");
            using (Transaction _Tr = _Db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId _Id in (BlockTableRecord)_Tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(_Db), OpenMode.ForRead))
                {
                    BlockReference _Br = (BlockReference)_Tr.GetObject(_Id, OpenMode.ForRead);
                    string _Werte = "";
                    foreach (ObjectId _AttId in _Br.AttributeCollection)
                    {
                        AttributeReference _AttRef = (AttributeReference)_Tr.GetObject(_AttId, OpenMode.ForRead);
                        _Werte += " " + _AttRef.Tag + "=" + _AttRef.TextString;
                    }
                    // The dynamic block record gives the definition name even when the reference's
                    // own Name differs. In that case the own Name follows in parentheses. An
                    // example line is "  Leuchte: STATUS=Bestand TYP=A0 -> Layer " followed by the
                    // layer name.
                    string _Block = ((BlockTableRecord)_Tr.GetObject(_Br.DynamicBlockTableRecord, OpenMode.ForRead)).Name;
                    Console.WriteLine("  " + _Block + (_Br.Name != _Block ? " (" + _Br.Name + ")" : "") + ":" + _Werte + " -> Layer " + _Br.Layer);
                }
            }
        }
    }
}
