using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions
{
    /// <summary>
    /// The order matters: the save loop in dtConvertBlockTableRecordToStream drops the first entry
    /// and tries the rest in this order.
    /// </summary>
    internal static class DwgVersionen
    {
        /// <summary>
        ///     Die DWG-Versionen zum Speichern, die aktuelle zuerst, dann absteigend
        /// </summary>
        internal static readonly DwgVersion[] DwgVersions = { DwgVersion.Current, DwgVersion.AC1021, DwgVersion.AC1800, DwgVersion.AC1015 };
    }
}
