using System;
using System.Collections.Generic;
using System.IO;
using AcObjectExtensions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.DatabaseServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AcBlockLayerByAttributWert.Tests
{
    /// <summary>
    ///     The host's side for the tests: a new active drawing with the editor's input and output, and blocks in it.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Shared by all tests, and Console is one per process, which is why parallel test runs are
        /// turned off for the assembly.
        /// </summary>
        internal static StringWriter Ausgabe;

        internal static Document NeueZeichnung(string _Eingabe = "")
        {
            // Each new drawing replaces Console input and output, so Ausgabe holds only what was
            // written since this call.
            Console.SetIn(new StringReader(_Eingabe));
            Ausgabe = new StringWriter();
            Console.SetOut(Ausgabe);
            return Application.DocumentManager.Add("");
        }

        internal static BlockTableRecord Block(Transaction _Tr, Database _Db, string _Name, params string[] _Tags)
        {
            BlockTable _Bt = (BlockTable)_Tr.GetObject(_Db.BlockTableId, OpenMode.ForWrite);
            BlockTableRecord _Btr = new BlockTableRecord();
            _Btr.Name = _Name;
            _Bt.Add(_Btr);
            _Tr.AddNewlyCreatedDBObject(_Btr, true);
            foreach (string _Tag in _Tags)
            {
                // The tag doubles as the prompt; the default text stays empty.
                AttributeDefinition _AttDef = new AttributeDefinition(Point3d.Origin, "", _Tag, _Tag, ObjectId.Null);
                _Btr.AppendEntity(_AttDef);
                _Tr.AddNewlyCreatedDBObject(_AttDef, true);
            }
            return _Btr;
        }

        /// <summary>
        ///     Makes the block dynamic, with a visibility parameter of two states
        /// </summary>
        internal static void Dynamisch(Transaction _Tr, BlockTableRecord _Btr)
        {
            // The dictionary must exist before the graph can be stored in it.
            _Btr.CreateExtensionDictionary();
            EvalGraph _Graph = new EvalGraph();
            ((DBDictionary)_Tr.GetObject(_Btr.ExtensionDictionary, OpenMode.ForWrite)).SetAt("ACAD_ENHANCEDBLOCK", _Graph);
            // The first node added gets id 0, so the visibility parameter is node 0.
            _Graph.AddNode(new BlockVisibilityParameter("Sichtbarkeit", new[] { "Decke", "Wand" }));
        }

        /// <summary>
        ///     A reference in model space, its attributes set through the plug-in's helpers
        /// </summary>
        internal static BlockReference Einfuegen(Transaction _Tr, BlockTableRecord _Btr, string _Tag, string _Wert)
        {
            BlockReference _Br = _Btr.dtInsert(_Tr, Point3d.Origin);
            _Br.AttributeCollection.dtSetAttributes(_Tr, new Dictionary<string, string>() { { _Tag, _Wert } });
            return _Br;
        }
    }
}
