/*
 * Models dynamic block properties as a name and a short type code, with subclasses that also take
 * a list of strings when built. The visibility-state and lookup-table subclasses pass their
 * arguments straight up to DynamicPropertyState, which keeps the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    /// <summary>
    /// Plain name and type-code pair; both properties can still be changed after construction.
    /// </summary>
    internal class DynamicProperty
    {
        private string _Name;
        public String Name { get { return _Name; } set { _Name = value; } }
        private short _TypeCode;
        public short TypeCode { get { return _TypeCode; } set { _TypeCode = value; } }

        public DynamicProperty(string _PropName, short _PropTypecode)
        {
            _Name = _PropName;
            _TypeCode = _PropTypecode;
        }
    }

    internal class DynamicPropertyState : DynamicProperty
    {
        /// <summary>
        /// Holds the caller's list reference, not a copy, so later changes to that list show here.
        /// </summary>
        private List<string> _VisibilityStates;

        public DynamicPropertyState(string _PropName, short _PropTypecode, List<string> _VisStates)
            : base(_PropName, _PropTypecode)
        {
            _VisibilityStates = _VisStates;
        }
    }

    internal class DynamicPropertyVisibilityState : DynamicPropertyState
    {

        public DynamicPropertyVisibilityState(string _PropName, short _PropTypecode, List<string> _VisStates)
            : base(_PropName, _PropTypecode, _VisStates)
        {
        }
    }

    /// <summary>
    /// Chains to the same base constructor, with the list carrying table values.
    /// </summary>
    internal class DynamicPropertyLookupTable : DynamicPropertyState
    {
        public DynamicPropertyLookupTable(string _PropName, short _PropTypecode, List<string> _TableValues)
            : base(_PropName, _PropTypecode, _TableValues)
        {
        }
    }
}
