/*
 * A shared ByLayer color, index 256, for entities that follow their layer.
 */
using Autodesk.AutoCAD.Colors;

namespace AcObjectExtensions
{
    internal static class _Color
    {
        internal static readonly Color _ByLayer = Color.FromColorIndex(ColorMethod.ByLayer, 256);
    }
}
