// Plain stand-in for AutoCAD's Autodesk.AutoCAD.Colors API (AutoCAD is not here): index colours.
using System;

namespace Autodesk.AutoCAD.Colors
{
    /// <summary>
    /// Only ByLayer, ByBlock and ByAci exist here; AutoCAD's ColorMethod also has other members,
    /// such as ByColor for true colours.
    /// </summary>
    public enum ColorMethod
    {
        ByLayer = 192,
        ByBlock = 193,
        ByAci = 195
    }

    [Serializable]
    public sealed class Color
    {
        private Color(ColorMethod _ColorMethod, short _ColorIndex)
        {
            ColorMethod = _ColorMethod;
            ColorIndex = _ColorIndex;
        }

        public ColorMethod ColorMethod { get; }

        public short ColorIndex { get; }

        /// <summary>Index 256 ist VonLayer, 0 VonBlock, wie in AutoCAD</summary>
        public static Color FromColorIndex(ColorMethod _ColorMethod, short _ColorIndex)
        {
            if (_ColorMethod == ColorMethod.ByLayer || _ColorIndex == 256)
                return new Color(ColorMethod.ByLayer, 256);
            if (_ColorMethod == ColorMethod.ByBlock || _ColorIndex == 0)
                return new Color(ColorMethod.ByBlock, 0);
            return new Color(_ColorMethod, _ColorIndex);
        }

        public override bool Equals(object _Obj) => _Obj is Color && ((Color)_Obj).ColorMethod == ColorMethod && ((Color)_Obj).ColorIndex == ColorIndex;

        public override int GetHashCode() => ColorIndex;

        public static bool operator ==(Color _A, Color _B) => Equals(_A, _B);

        public static bool operator !=(Color _A, Color _B) => !Equals(_A, _B);
    }
}
