// Plain stand-in for AutoCAD's API (AutoCAD is not here): the ribbon, as plain classes (no WPF on Mono).
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Input;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>
        /// This stub always has a ribbon, unlike AutoCAD, where it stays null until the ribbon has
        /// been created.
        /// </summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();

        public RibbonTab FindTab(string _Id)
        {
            foreach (RibbonTab _Tab in Tabs)
            {
                if (_Tab.Id == _Id)
                    return _Tab;
            }
            return null;
        }
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    public enum RibbonItemSize
    {
        Standard = 0,
        Large = 1
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        public RibbonItemSize Size { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
        public object CommandParameter { get; set; }
        public ICommand CommandHandler { get; set; }
        /// <summary>
        /// This stub takes a System.Drawing image, whereas AutoCAD's ribbon button takes a WPF
        /// ImageSource.
        /// </summary>
        public Image LargeImage { get; set; }

        /// <summary>Seite des Hosts: ein Klick auf den Button; AutoCAD übergibt den Button selbst.</summary>
        internal void Click()
        {
            if (CommandHandler.CanExecute(this))
                CommandHandler.Execute(this);
        }
    }
}
