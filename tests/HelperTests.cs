/*
 * Tests the extension methods the commands rest on, grouped in regions by the file that holds
 * them: block references and attributes, layers and layer filters, selection sets, editor prompts,
 * and bit and registry helpers. All tests but the last open a new drawing through
 * Host.NeueZeichnung. They then build blocks, layers or entities with Host helpers or the
 * extensions themselves before calling the method under test. Many asserts compare whole
 * sequences, so they also fix the order in which a helper returns its results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcObjectExtensions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.LayerManager;
using csExtensions;
using Xunit;

namespace AcBlockLayerByAttributWert.Tests
{
    /// <summary>
    ///     The rules of the helper libraries that the commands rest on, by file
    /// </summary>
    public class HelperTests
    {
        #region _BlockTableRecord.cs

        [Fact]
        public void BlockTableRecord_ReferenzenMitAnonymenKopienUndAnsichten()
        {
            Database _Db = Host.NeueZeichnung().Database;
            using (Transaction _Tr = _Db.TransactionManager.StartTransaction())
            {
                // Leuchte is a block with a STATUS attribute and is made dynamic; two references
                // get STATUS values A and B.
                BlockTableRecord _Leuchte = Host.Block(_Tr, _Db, "Leuchte", "STATUS");
                Host.Dynamisch(_Tr, _Leuchte);
                BlockReference _Decke = Host.Einfuegen(_Tr, _Leuchte, "STATUS", "A");
                BlockReference _Wand = Host.Einfuegen(_Tr, _Leuchte, "STATUS", "B");
                // Changing a dynamic property puts _Wand on an anonymous copy of the block, so
                // from here on it is found only when anonymous copies are included (true), as the
                // next two asserts require.
                _Wand.DynamicBlockReferencePropertyCollection[0].Value = "Wand";

                Assert.Equal(new[] { _Decke.ObjectId }, _Leuchte.dtGetBlockreferencies(_Tr, false).Cast<ObjectId>());
                Assert.Equal(new[] { _Decke.ObjectId, _Wand.ObjectId }, _Leuchte.dtGetBlockreferencies(_Tr, true).Cast<ObjectId>());
                // With anonymous copies included, the names list the block itself and then the
                // anonymous name that _Wand now carries.
                Assert.Equal(new List<string>() { "Leuchte", _Wand.Name }, _Leuchte.dtGetBlockDynamicNames(_Tr, true));
                // The visibility states come back in the order Decke, Wand.
                Assert.Equal(new List<string>() { "Decke", "Wand" }, _Leuchte.dtGetViewStates(_Tr));
                // The state is asked for as "WAND" but matches "Wand", so the lookup is expected
                // to ignore case; only _Wand was set to that state.
                Assert.Equal(new[] { _Wand.ObjectId }, _Leuchte.dtGetBlockReferencesByViewState(_Tr, "WAND").Cast<ObjectId>());
            }
        }

        [Fact]
        public void BlockTableRecord_AttributeLesenSchreibenUndNachtragen()
        {
            Database _Db = Host.NeueZeichnung().Database;
            using (Transaction _Tr = _Db.TransactionManager.StartTransaction())
            {
                BlockTableRecord _Block = Host.Block(_Tr, _Db, "Block", "A");
                // A constant definition (text "K", tag "KONST") lives only in the block; AutoCAD
                // creates no attribute reference for it, which the third assert relies on.
                AttributeDefinition _Konstant = new AttributeDefinition(Point3d.Origin, "K", "KONST", "", ObjectId.Null);
                _Konstant.Constant = true;
                _Block.AppendEntity(_Konstant);
                _Tr.AddNewlyCreatedDBObject(_Konstant, true);
                BlockReference _Br = Host.Einfuegen(_Tr, _Block, "A", "Wert A");

                Assert.Equal(new[] { "A", "KONST" }, _Block.dtGetAttributeDefinitions(_Tr).Values);
                // With false as the second argument, constant definitions are left out; by default
                // they are listed with the others.
                Assert.Equal(new[] { "A" }, _Block.dtGetAttributeDefinitions(_Tr, false).Values);
                Assert.Equal(new Dictionary<string, string>() { { "A", "Wert A" } }, _Br.AttributeCollection.dtGetAttributes(_Tr));

                // B is a new tag with default text "Vorgabe"; "a" repeats the existing tag A in
                // different case.
                AttributeDefinition _Neu = new AttributeDefinition(Point3d.Origin, "Vorgabe", "B", "", ObjectId.Null);
                AttributeDefinition _Doppelt = new AttributeDefinition(Point3d.Origin, "", "a", "", ObjectId.Null);
                _Block.dtAddAttributes(_Tr, new List<AttributeDefinition>() { _Neu, _Doppelt });

                // Only B is appended, so the added "a" counts as a duplicate of A regardless of
                // case.
                Assert.Equal(new[] { "A", "KONST", "B" }, _Block.dtGetAttributeDefinitions(_Tr).Values);
                // The reference inserted before the call also gains B, filled with the
                // definition's default text.
                Assert.Equal(new Dictionary<string, string>() { { "A", "Wert A" }, { "B", "Vorgabe" } }, _Br.AttributeCollection.dtGetAttributes(_Tr));
            }
        }

        [Fact]
        public void BlockTableRecord_EinfuegenAufLayerUndZaehlenVerschachtelt()
        {
            Database _Db = Host.NeueZeichnung().Database;
            ObjectId _Innen, _Aussen, _Ms;
            using (Transaction _Tr = _Db.TransactionManager.StartTransaction())
            {
                // The blocks are made and committed in a transaction of their own, so the dtInsert
                // calls below, which get opened records rather than a transaction, see them.
                _Innen = Host.Block(_Tr, _Db, "Innen").ObjectId;
                _Aussen = Host.Block(_Tr, _Db, "Aussen").ObjectId;
                _Ms = SymbolUtilityServices.GetBlockModelSpaceId(_Db);
                _Tr.Commit();
            }
            Func<ObjectId, BlockTableRecord> _Btr = _Id => (BlockTableRecord)_Id.GetObject(OpenMode.ForRead);

            // Resulting layout: Innen once in model space on layer "Neuer Layer" and once inside
            // Aussen; Aussen twice in model space.
            ObjectId _Br = _Btr(_Innen).dtInsert(Point3d.Origin, "Neuer Layer", _Btr(_Ms));
            _Btr(_Innen).dtInsert(Point3d.Origin, _Btr(_Aussen));
            _Btr(_Aussen).dtInsert(Point3d.Origin, _Btr(_Ms));
            _Btr(_Aussen).dtInsert(Point3d.Origin, _Btr(_Ms));

            Assert.Equal("Neuer Layer", ((BlockReference)_Br.GetObject(OpenMode.ForRead)).Layer);
            using (Transaction _Tr = _Db.TransactionManager.StartTransaction())
            {
                // Both counts are expected to be 4 for this layout, the same as the number of
                // dtInsert calls made above.
                Assert.Equal(4, _Btr(_Innen).dtGetBlockReferencesCountIncludeNested(_Tr, _Db, false, true));
                Assert.Equal(4, _Db.dtGetBlockReferencesCountAll(_Tr).Count);
            }
        }

        #endregion

        #region _LayerTable.cs

        [Fact]
        public void LayerTable_XRefLayerFilternUndLayerfilter()
        {
            Database _Db = Host.NeueZeichnung().Database;
            using (Transaction _Tr = _Db.TransactionManager.StartTransaction())
            {
                _Db.dtAddLayer(_Tr, "Wand");
                // "XREF|Wand" has the form AutoCAD gives layers that come from an external
                // reference, with the vertical bar after the reference name.
                _Db.dtAddLayer(_Tr, "XREF|Wand");
                LayerTable _Lt = (LayerTable)_Tr.GetObject(_Db.LayerTableId, OpenMode.ForRead);

                // With no flags all three layers, including 0, are listed; the first flag drops
                // the "|" name, and both flags together keep only it.
                Assert.Equal(new[] { "0", "Wand", "XREF|Wand" }, _Lt.dtGetLayerTableRecord(_Tr).Keys);
                Assert.Equal(new[] { "0", "Wand" }, _Lt.dtGetLayerTableRecord(_Tr, true).Keys);
                Assert.Equal(new[] { "XREF|Wand" }, _Lt.dtGetLayerTableRecord(_Tr, true, true).Keys);
                // A missing name gives ObjectId.Null rather than an exception.
                Assert.Equal(ObjectId.Null, _Lt.dtGetLayerTableRecordId(_Tr, "Fehlt"));
            }

            // The filter is placed under "All" and matches exactly the two listed layer names.
            Assert.True(_Db.dtLayerFilterByNameAdd("Waende", "All", new List<string>() { "Wand", "XREF|Wand" }, typeof(LayerFilter)));
            Assert.True(_Db.dtLayerFilterGroupAdd("Gruppe"));
            // Searching for "WAENDE" finds "Waende", so filter names are compared without case.
            LayerFilter _Filter = _Db.LayerFilters.Root.dtLayerFilterSearch("WAENDE", typeof(LayerFilter));
            // The expression joins one NAME== term per layer with OR, in list order.
            Assert.Equal("NAME==\"Wand\" OR NAME==\"XREF|Wand\"", _Filter.FilterExpression);
            Assert.IsType<LayerGroup>(_Db.LayerFilters.Root.dtLayerFilterSearch("Gruppe", typeof(LayerGroup)));

            Assert.True(_Db.dtLayerFilterDelete("Waende", typeof(LayerFilter)));
            // After deletion the search returns null; this call passes an extra false between name
            // and type.
            Assert.Null(_Db.LayerFilters.Root.dtLayerFilterSearch("Waende", false, typeof(LayerFilter)));

            // With "Fehlt" in the first list, no filter "Neu" is made, as the next assert checks.
            _Db.dtLayerFilterByNameAdd("Neu", new List<string>() { "Fehlt" }, new List<string>() { "Wand" }, typeof(LayerFilter));
            Assert.Null(_Db.LayerFilters.Root.dtLayerFilterSearch("Neu", typeof(LayerFilter)));

            // Innen1 and Innen2 are nested in Aussen; deleting Aussen by name must still remove it
            // although it holds nested filters.
            _Db.dtLayerFilterByNameAdd("Aussen", "All", "Wand", typeof(LayerFilter));
            _Db.dtLayerFilterByNameAdd("Innen1", "Aussen", "Wand", typeof(LayerFilter));
            _Db.dtLayerFilterByNameAdd("Innen2", "Aussen", "Wand", typeof(LayerFilter));
            _Db.dtLayerFilterByNameDelete("Aussen", typeof(LayerFilter));
            Assert.Null(_Db.LayerFilters.Root.dtLayerFilterSearch("Aussen", typeof(LayerFilter)));
        }

        #endregion

        #region AcObjectExtensions_EditorSelectionSet.cs

        [Fact]
        public void EditorSelectionSet_FilterAusTypenUndBlocknamen()
        {
            Document _Doc = Host.NeueZeichnung();
            ObjectId _Leuchte, _Schalter, _Text;
            using (Transaction _Tr = _Doc.Database.TransactionManager.StartTransaction())
            {
                // Two block references with attribute A and one text are added to model space and
                // committed before the editor is asked to select.
                _Leuchte = Host.Einfuegen(_Tr, Host.Block(_Tr, _Doc.Database, "Leuchte", "A"), "A", "1").ObjectId;
                _Schalter = Host.Einfuegen(_Tr, Host.Block(_Tr, _Doc.Database, "Schalter", "A"), "A", "2").ObjectId;
                DBText _DbText = new DBText();
                _Text = _Doc.Database.dtGetModelSpace(_Tr).dtAppendEntity(_Tr, _DbText);
                _Tr.Commit();
            }
            Editor _Ed = _Doc.Editor;

            // Results come back in the order the entities were created, with the wanted types
            // given as a list.
            Assert.Equal(new[] { _Leuchte, _Schalter, _Text }, _Ed.dtSelectObjects(new List<Type>() { typeof(BlockReference), typeof(DBText) }, "", false).dtToObjectIdCollection().Cast<ObjectId>());
            Assert.Equal(new[] { _Text }, _Ed.dtSelectObjects(typeof(DBText), "", false).dtToObjectIdCollection().Cast<ObjectId>());
            // The block name is passed as "schalter" and still matches Schalter, so the name
            // filter ignores case.
            Assert.Equal(new[] { _Schalter }, _Ed.dtSelectInserts("", "schalter", false).dtToObjectIdCollection().Cast<ObjectId>());
            // An empty name list selects every block reference but not the text.
            Assert.Equal(new[] { _Leuchte, _Schalter }, _Ed.dtSelectInserts("", new List<string>(), false).dtToObjectIdCollection().Cast<ObjectId>());

            // These two calls change the implied selection, which SelectImplied then reads back
            // without _Schalter.
            _Ed.dtSelectObjects(new ObjectIdCollection(new[] { _Leuchte, _Schalter, _Text }));
            _Ed.dtDeselectObjects(new ObjectIdCollection(new[] { _Schalter }));
            Assert.Equal(new[] { _Leuchte, _Text }, _Ed.SelectImplied().dtToObjectIdCollection().Cast<ObjectId>());
        }

        #endregion

        #region _Editor.cs

        [Fact]
        public void Editor_AbfragenMitVorgabenUndPruefungen()
        {
            // Scripted answers, one per line: an empty line, then "zwei", "0", "-2.5" and "nein".
            Editor _Ed = Host.NeueZeichnung("\nzwei\n0\n-2.5\nnein\n").Editor;

            // The empty answer takes the first keyword as the default.
            Assert.Equal("Erste", _Ed.dtGetKeyword(new List<string>() { "Erste", "Zweite Wahl" }, "Wahl").StringResult);
            // "zwei" picks the second keyword, whose space was removed when the keyword list was
            // built.
            Assert.Equal("ZweiteWahl", _Ed.dtGetKeyword(new List<string>() { "Erste", "Zweite Wahl" }, "Wahl").StringResult);
            // The answer 0 is not accepted and the prompt reads again, taking -2.5, so a negative
            // value passes with these arguments.
            Assert.Equal(-2.5, _Ed.dtGetDouble("Wert", 1, false, true).Value);
            // "nein" comes back as the keyword "Nein".
            Assert.Equal("Nein", _Ed.dtGetYesNo("Weiter?", true).StringResult);

            // A fresh temporary file is not a drawing, and opening it gives null instead of an
            // exception.
            string _KeinDwg = System.IO.Path.GetTempFileName();
            Assert.Null(_Ed.dtGetDatabase(_KeinDwg));
            System.IO.File.Delete(_KeinDwg);
        }

        #endregion

        #region csExtensions.cs

        [Fact]
        public void CsExtensions_BitsUndRegistry()
        {
            // 10 is 1010 in binary; the string has 32 digits, so its last four start at index 28.
            Assert.Equal("1010", 10.dtToBinär32String().Substring(28));
            // 10 is 8 + 2, so bit 8 is set and bit 4 is not.
            Assert.True(10.dtLogand(8));
            Assert.False(10.dtLogand(4));

            Microsoft.Win32.RegistryKey _Software = Microsoft.Win32.Registry.CurrentUser.dtGetSubKey("SOFTWARE", true);
            // A missing subkey gives null.
            Assert.Null(_Software.dtGetSubKey("GibtEsNicht", false));
            _Software.CreateSubKey("AcBlockLayerTest").dtSetValue("Wert", "1", Microsoft.Win32.RegistryValueKind.String);
            // The value was written as "Wert" and is found as "WERT".
            Assert.True(_Software.dtGetSubKey("AcBlockLayerTest", false).dtValue_Exist("WERT"));
            _Software.DeleteSubKeyTree("AcBlockLayerTest");

            // An extension that has a class name but no shell\open\command key has no application,
            // which gives an empty string.
            Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(".acblt").SetValue(null, "AcBlt.Datei");
            Assert.Equal("", ".acblt".dtGetAssociatedApplication());
            Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"AcBlt.Datei\shell\open\command").SetValue(null, "\"C:\\Programme\\AcBlt.exe\" \"%1\"");
            // Once the command is registered, the quotes and the "%1" argument are stripped and
            // only the program path remains.
            Assert.Equal(@"C:\Programme\AcBlt.exe", ".acblt".dtGetAssociatedApplication());
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(".acblt");
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree("AcBlt.Datei");
        }

        #endregion
    }
}
