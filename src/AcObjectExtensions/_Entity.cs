using System;
using Autodesk.AutoCAD.Runtime;

namespace AcObjectExtensions
{
    internal static class _Entity
    {
        /// <returns>DXF-Name der Klasse, z.B. "INSERT" für BlockReference</returns>
        internal static string dtGetDxfName(Type _Type)
        {
            // Goes through the runtime class registered for the managed type, so no object
            // instance is needed.
            return RXObject.GetClass(_Type).DxfName;
        }
    }
}
