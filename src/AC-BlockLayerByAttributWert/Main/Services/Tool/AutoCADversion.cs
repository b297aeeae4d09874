using System;

namespace AcBlockLayerByAttributWert.ToolMain
{
    /// <summary>
    ///     Stores constants for current CAD version and system
    /// </summary>
    public static class AutoCADversion
    {
        /// <summary>
        ///     Current CAD System
        /// </summary>
        public const string CADSystem = "AutoCAD";
        /// <summary>
        ///     Version of current CAD System
        /// </summary>
        public const string Version = "R18.100";
    }
}
