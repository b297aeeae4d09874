/*
 * Builds a new collection that keeps the first occurrence of each point in the original order.
 * Each point is checked against all points kept so far, so the cost grows with the square of the
 * count.
 */
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    internal static class _PointCollection
    {
        /// <summary>
        ///     Entfernt doppelte Punkte
        /// </summary>
        internal static Point3dCollection dtRemoveDoops(Point3dCollection _Points)
        {
            Point3dCollection _Result = new Point3dCollection();
            foreach (Point3d _pt in _Points)
            {
                if (!_Result.Contains(_pt))
                {
                    _Result.Add(_pt);
                }
            }
            return _Result;
        }
    }
}
