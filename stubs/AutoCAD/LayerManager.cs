// Plain stand-in for AutoCAD's Autodesk.AutoCAD.LayerManager API (AutoCAD is not here): the layer filter tree, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.LayerManager
{
    [Serializable]
    public class LayerFilterTree
    {
        public LayerFilterTree(LayerFilter _Root, LayerFilter _Current)
        {
            Root = _Root;
            Current = _Current;
        }

        public LayerFilter Root { get; }

        public LayerFilter Current { get; }
    }

    [Serializable]
    public class LayerFilter
    {
        public LayerFilter()
        {
            NestedFilters = new LayerFilterCollection(this);
        }

        public string Name { get; set; } = "";

        public string FilterExpression { get; set; } = "";

        public LayerFilter Parent { get; internal set; }

        public LayerFilterCollection NestedFilters { get; }
    }

    [Serializable]
    public class LayerGroup : LayerFilter
    {
        public ObjectIdCollection LayerIds { get; } = new ObjectIdCollection();
    }

    [Serializable]
    public class LayerFilterCollection : IEnumerable
    {
        private readonly LayerFilter _Owner;
        private readonly List<LayerFilter> _Filters = new List<LayerFilter>();

        internal LayerFilterCollection(LayerFilter _Owner)
        {
            this._Owner = _Owner;
        }

        public int Count => _Filters.Count;

        public void Add(LayerFilter _Value)
        {
            _Value.Parent = _Owner;
            _Filters.Add(_Value);
        }

        public void Remove(LayerFilter _Value)
        {
            _Filters.Remove(_Value);
            _Value.Parent = null;
        }

        public IEnumerator GetEnumerator() => _Filters.GetEnumerator();
    }
}
