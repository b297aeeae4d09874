// Plain stand-in for AutoCAD's Autodesk.AutoCAD.Internal.DatabaseServices API (AutoCAD is not here): the graph of a dynamic block.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Internal.DatabaseServices
{
    /// <summary>
    ///     Steht im Erweiterungswörterbuch eines dynamischen Blocks unter "ACAD_ENHANCEDBLOCK";
    ///     AddNode ist der Weg des Hosts, einen dynamischen Block anzulegen.
    /// </summary>
    [Serializable]
    public class EvalGraph : DBObject
    {
        internal readonly List<DBObject> Nodes = new List<DBObject>();

        public uint AddNode(DBObject _Node)
        {
            Nodes.Add(_Node);
            return (uint)Nodes.Count - 1;
        }

        public int[] GetAllNodes()
        {
            int[] _Ids = new int[Nodes.Count];
            for (int i = 0; i < _Ids.Length; i++)
                _Ids[i] = i;
            return _Ids;
        }

        /// <summary>
        /// Mode and transaction are ignored in this stub and the node comes straight from the list,
        /// while AutoCAD opens it through the transaction.
        /// </summary>
        public DBObject GetNode(uint _NodeId, OpenMode _Mode, Transaction _Transaction)
        {
            return Nodes[(int)_NodeId];
        }
    }

    [Serializable]
    public class Block1PointParameter : DBObject
    {
        public BlockParameterPropertyDescriptorCollection PropertyDescription { get; } = new BlockParameterPropertyDescriptorCollection();
    }

    [Serializable]
    public class BlockVisibilityParameter : Block1PointParameter
    {
        public BlockVisibilityParameter(string _Name, string[] _States)
        {
            PropertyDescription.Descriptors.Add(new BlockParameterPropertyDescriptor(_Name, _States));
        }
    }

    [Serializable]
    public class BlockParameterPropertyDescriptorCollection : IEnumerable
    {
        internal readonly List<BlockParameterPropertyDescriptor> Descriptors = new List<BlockParameterPropertyDescriptor>();

        public IEnumerator GetEnumerator() => Descriptors.GetEnumerator();
    }

    [Serializable]
    public class BlockParameterPropertyDescriptor
    {
        internal BlockParameterPropertyDescriptor(string _Name, Array _ValueSetValues)
        {
            Name = _Name;
            ValueSetValues = _ValueSetValues;
        }

        public string Name { get; }

        /// <summary>Die erlaubten Werte, bei einer Sichtbarkeit die Namen der Zustände</summary>
        public Array ValueSetValues { get; }
    }
}
