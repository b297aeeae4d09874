// Plain stand-in for AutoCAD's Autodesk.AutoCAD.Geometry API (AutoCAD is not here): points, vectors, matrices.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.Geometry
{
    [Serializable]
    public struct Point3d
    {
        public Point3d(double _X, double _Y, double _Z)
        {
            X = _X;
            Y = _Y;
            Z = _Z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public Point3d TransformBy(Matrix3d _Transform)
        {
            double[] m = _Transform.Data;
            return new Point3d(m[0] * X + m[1] * Y + m[2] * Z + m[3], m[4] * X + m[5] * Y + m[6] * Z + m[7], m[8] * X + m[9] * Y + m[10] * Z + m[11]);
        }

        /// <summary>
        /// The tolerance is fixed at 1e-10 here; AutoCAD's IsEqualTo uses Tolerance.Global, whose
        /// equal-point value defaults to 1e-10 but can be changed.
        /// </summary>
        public bool IsEqualTo(Point3d _Point) => DistanceTo(_Point) <= 1e-10;

        public double DistanceTo(Point3d _Point) => (this - _Point).Length;

        public static Point3d operator +(Point3d _P, Vector3d _V) => new Point3d(_P.X + _V.X, _P.Y + _V.Y, _P.Z + _V.Z);
        public static Point3d operator -(Point3d _P, Vector3d _V) => new Point3d(_P.X - _V.X, _P.Y - _V.Y, _P.Z - _V.Z);
        public static Vector3d operator -(Point3d _P, Point3d _Q) => new Vector3d(_P.X - _Q.X, _P.Y - _Q.Y, _P.Z - _Q.Z);
        public static bool operator ==(Point3d _P, Point3d _Q) => _P.IsEqualTo(_Q);
        public static bool operator !=(Point3d _P, Point3d _Q) => !_P.IsEqualTo(_Q);
        public override bool Equals(object _Obj) => _Obj is Point3d && IsEqualTo((Point3d)_Obj);
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
    }

    [Serializable]
    public struct Vector3d
    {
        public Vector3d(double _X, double _Y, double _Z)
        {
            X = _X;
            Y = _Y;
            Z = _Z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    [Serializable]
    public struct Point2d
    {
        public Point2d(double _X, double _Y)
        {
            X = _X;
            Y = _Y;
        }

        public double X { get; }
        public double Y { get; }

        public static Vector2d operator -(Point2d _P, Point2d _Q) => new Vector2d(_P.X - _Q.X, _P.Y - _Q.Y);
        public static Point2d operator +(Point2d _P, Vector2d _V) => new Point2d(_P.X + _V.X, _P.Y + _V.Y);
    }

    [Serializable]
    public struct Vector2d
    {
        public Vector2d(double _X, double _Y)
        {
            X = _X;
            Y = _Y;
        }

        public double X { get; }
        public double Y { get; }

        public static Vector2d operator *(Vector2d _V, double _Factor) => new Vector2d(_V.X * _Factor, _V.Y * _Factor);
        public static Vector2d operator /(Vector2d _V, double _Divisor) => new Vector2d(_V.X / _Divisor, _V.Y / _Divisor);
    }

    [Serializable]
    public struct Scale3d
    {
        public Scale3d(double _Factor) : this(_Factor, _Factor, _Factor)
        {
        }

        public Scale3d(double _X, double _Y, double _Z)
        {
            X = _X;
            Y = _Y;
            Z = _Z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>4×4, zeilenweise; ein Punkt wird als Spalte (x, y, z, 1) transformiert</summary>
    [Serializable]
    public struct Matrix3d
    {
        public Matrix3d(double[] _Data)
        {
            Data = (double[])_Data.Clone();
        }

        /// <summary>
        /// A default Matrix3d here has null Data, so transforming or multiplying with it throws;
        /// AutoCAD's Matrix3d is a value struct whose default is the all-zero matrix.
        /// </summary>
        internal double[] Data { get; }

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public static Matrix3d Displacement(Vector3d _V) => new Matrix3d(new double[] { 1, 0, 0, _V.X, 0, 1, 0, _V.Y, 0, 0, 1, _V.Z, 0, 0, 0, 1 });

        public static Matrix3d Rotation(double _Angle, Vector3d _Axis, Point3d _Center)
        {
            double l = _Axis.Length, x = _Axis.X / l, y = _Axis.Y / l, z = _Axis.Z / l;
            double c = Math.Cos(_Angle), s = Math.Sin(_Angle), t = 1 - c;
            return Around(_Center, new Matrix3d(new double[]
            {
                t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0,
                0, 0, 0, 1
            }));
        }

        private static Matrix3d Around(Point3d _Center, Matrix3d _M) => Displacement(_Center - Point3d.Origin) * _M * Displacement(Point3d.Origin - _Center);

        public static Matrix3d operator *(Matrix3d _A, Matrix3d _B)
        {
            double[] _R = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        _R[i * 4 + j] += _A.Data[i * 4 + k] * _B.Data[k * 4 + j];
            return new Matrix3d(_R);
        }
    }

    [Serializable]
    public class Point3dCollection : Collection<Point3d>
    {
        public Point3dCollection()
        {
        }

        public Point3dCollection(Point3d[] _Points) : base(new List<Point3d>(_Points))
        {
        }
    }

    [Serializable]
    public struct Extents3d
    {
        public Extents3d(Point3d _Min, Point3d _Max) : this()
        {
            MinPoint = _Min;
            MaxPoint = _Max;
        }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d _Pt)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, _Pt.X), Math.Min(MinPoint.Y, _Pt.Y), Math.Min(MinPoint.Z, _Pt.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, _Pt.X), Math.Max(MaxPoint.Y, _Pt.Y), Math.Max(MaxPoint.Z, _Pt.Z));
        }

        public void AddExtents(Extents3d _Src)
        {
            AddPoint(_Src.MinPoint);
            AddPoint(_Src.MaxPoint);
        }

        /// <summary>Der Kasten um die acht transformierten Ecken</summary>
        public void TransformBy(Matrix3d _Mat)
        {
            Point3d a = MinPoint, b = MaxPoint;
            MinPoint = MaxPoint = a.TransformBy(_Mat);
            for (int i = 1; i < 8; i++)
                AddPoint(new Point3d(i % 2 == 0 ? a.X : b.X, i / 2 % 2 == 0 ? a.Y : b.Y, i < 4 ? a.Z : b.Z).TransformBy(_Mat));
        }
    }
}
