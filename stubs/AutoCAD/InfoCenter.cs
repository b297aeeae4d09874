// Plain stand-in for AutoCAD's API (AutoCAD is not here): the info center.
using System;
using Autodesk.Internal.InfoCenter;

namespace Autodesk.AutoCAD.AcInfoCenterConn
{
    public class InfoCenterManager
    {
        public PaletteManager PaletteManager { get; } = new PaletteManager();
    }
}

namespace Autodesk.Internal.InfoCenter
{
    public class PaletteManager
    {
        internal PaletteManager()
        {
        }

        /// <summary>Der Host hat kein Fenster: die Sprechblase geht auf die Standardausgabe.</summary>
        public void ShowBalloon(ResultItem _Item)
        {
            Console.Write("\n[InfoCenter] " + _Item.Category + ": " + _Item.Title);
        }
    }

    public class ResultItem
    {
        public string Category { get; set; }
        public string Title { get; set; }
        public Uri Uri { get; set; }
        public string TooltipText { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsNew { get; set; }

        public event EventHandler<ResultClickEventArgs> ResultClicked;
    }

    public class ResultClickEventArgs : EventArgs
    {
    }
}
