/*
 * Sets the culture of both resource tables from the host product's language ID. Any culture whose
 * name begins with "DE" selects de-DE, and every other language falls back to en-US.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using System.Globalization;

namespace AcBlockLayerByAttributWert.ToolMain
{
    class LanguageHandling
    {
        internal static void SetCurrentLanguageRessources(){

            System.Globalization.CultureInfo _ci = new System.Globalization.CultureInfo(SystemObjects.DynamicLinker.ProductLcid);
            // ToUpper makes the prefix check case-insensitive, so regional variants such as de-AT
            // or de-CH also map to de-DE.
            if (_ci.Name.ToUpper().StartsWith("DE"))
            {
                AcBlockLayerByAttributWert.Resources.Res.Culture = CultureInfo.CreateSpecificCulture("de-DE");
                AcBlockLayerByAttributWert.Lizenz.CommonRes.Culture = CultureInfo.CreateSpecificCulture("de-DE");
            }
            else
            {
                AcBlockLayerByAttributWert.Resources.Res.Culture = CultureInfo.CreateSpecificCulture("en-US");
                AcBlockLayerByAttributWert.Lizenz.CommonRes.Culture = CultureInfo.CreateSpecificCulture("en-US");
            }
        }
    }
}
