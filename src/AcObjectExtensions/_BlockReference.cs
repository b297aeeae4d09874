/*
 * Extension methods that handle block attributes inside the caller's transaction.
 * dtAddBlockAttributes creates attribute references for a newly made reference, which has none of
 * its own, from each non-constant definition of its block. dtGetAttributes reads a collection into
 * a tag-to-text dictionary. dtSetAttributes writes texts back by tag.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions
{
    internal static class _BlockReference
    {
        /// <summary>
        ///     Hängt an die Blockreferenz die Attribute ihrer Blockdefinition an (ohne konstante)
        /// </summary>
        internal static void dtAddBlockAttributes(this BlockReference _br, Transaction _tr)
        {
            // The reference has to be open for write, since its attribute collection is extended.
            foreach (ObjectId _oid in (BlockTableRecord)_tr.GetObject(_br.BlockTableRecord, OpenMode.ForRead))
            {
                AttributeDefinition _attdef = _tr.GetObject(_oid, OpenMode.ForRead) as AttributeDefinition;
                // Constant attributes are skipped because their value exists only in the block
                // definition.
                if (_attdef != null && !_attdef.Constant)
                {
                    AttributeReference _attref = new AttributeReference();
                    // Takes tag, text and style from the definition and places it through the
                    // reference's transform, that is its insertion point, scale and rotation.
                    _attref.SetAttributeFromBlock(_attdef, _br.BlockTransform);
                    _br.AttributeCollection.AppendAttribute(_attref);
                    _tr.AddNewlyCreatedDBObject(_attref, true);
                }
            }
        }
    }

    internal static class _AttributeCollection
    {
        /// <returns>Tag → Text der Attribute</returns>
        internal static Dictionary<string, string> dtGetAttributes(this AttributeCollection _ac, Transaction _tr)
        {
            Dictionary<string, string> _Attribs = new Dictionary<string, string>();
            foreach (ObjectId _oid in _ac)
            {
                AttributeReference _attref = (AttributeReference)_tr.GetObject(_oid, OpenMode.ForRead);
                // A tag occurring twice keeps the text of the later attribute; lookups in the
                // result are case-sensitive.
                _Attribs[_attref.Tag] = _attref.TextString;
            }
            return _Attribs;
        }

        /// <summary>
        ///     Setzt die Texte der Attribute, deren Tag in _NewAttValues steht
        /// </summary>
        internal static void dtSetAttributes(this AttributeCollection _ac, Transaction _tr, Dictionary<string, string> _NewAttValues)
        {
            foreach (ObjectId _oid in _ac)
            {
                // Each attribute is opened for write, including those whose tag is not in
                // _NewAttValues.
                AttributeReference _attref = (AttributeReference)_tr.GetObject(_oid, OpenMode.ForWrite);
                // Tags with no entry keep their text; an empty dictionary changes nothing.
                if (_NewAttValues.ContainsKey(_attref.Tag))
                {
                    _attref.TextString = _NewAttValues[_attref.Tag];
                }
            }
        }
    }
}
