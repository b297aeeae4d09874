/*
 * Puts a large button on the AutoCAD ribbon, first finding the tab by id and the panel by title
 * and creating either one if it is missing. Repeated calls therefore gather their buttons in the
 * same panel. Each button stores its command name and gets its own handler instance. When the
 * button is clicked, the handler sends that name to the active drawing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Autodesk.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace AcObjectExtensions
{
    internal static class _Ribbon
    {
        /// <summary>
        ///     Sucht oder erzeugt Registerkarte und Gruppe im Ribbon und fügt einen Button hinzu, der den Befehl ausführt
        /// </summary>
        internal static void dtAddRibbonButton(Assembly _Assembly, string _TabName, string _PanelName, string _Name, string _Command,
            string _Description, byte[] _ImageData)
        {
            // FindTab searches by id, and a created tab uses _TabName as id, so a later call with
            // the same name finds it again.
            RibbonTab _Tab = ComponentManager.Ribbon.FindTab(_TabName);
            if (_Tab == null)
            {
                _Tab = new RibbonTab();
                _Tab.Id = _TabName;
                _Tab.Title = _TabName;
                ComponentManager.Ribbon.Tabs.Add(_Tab);
            }

            RibbonPanelSource _Source = null;
            // The loop does not stop at a match, so with several panels of that title the last one
            // is used.
            foreach (RibbonPanel _Panel in _Tab.Panels)
            {
                if (_Panel.Source.Title == _PanelName)
                {
                    _Source = _Panel.Source;
                }
            }
            if (_Source == null)
            {
                _Source = new RibbonPanelSource();
                _Source.Id = _TabName + "." + _PanelName;
                _Source.Title = _PanelName;
                RibbonPanel _Panel = new RibbonPanel();
                _Panel.Source = _Source;
                _Tab.Panels.Add(_Panel);
            }

            RibbonButton _Button = new RibbonButton();
            // For an assembly named Tool and the command RUN the id becomes Tool.RUN.
            _Button.Id = _Assembly.GetName().Name + "." + _Command;
            _Button.Text = _Name;
            _Button.Description = _Description;
            _Button.ShowText = true;
            _Button.Size = RibbonItemSize.Large;
            _Button.CommandParameter = _Command;
            _Button.CommandHandler = new RibbonCommandHandler();
            // Without image data the button shows only its text.
            if (_ImageData != null)
            {
                _Button.LargeImage = new Bitmap(new MemoryStream(_ImageData));
                _Button.ShowImage = true;
            }
            _Source.Items.Add(_Button);
        }

        /// <summary>
        ///     Sendet den Befehl des Buttons an das aktive Dokument
        /// </summary>
        private class RibbonCommandHandler : System.Windows.Input.ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object _Parameter)
            {
                return true;
            }

            public void Execute(object _Parameter)
            {
                RibbonButton _Button = _Parameter as RibbonButton;
                if (_Button != null)
                {
                    // The two escapes cancel a running command first, the leading underscore
                    // selects the English command name and the trailing space acts as Enter; the
                    // parameter is the clicked button, so the name comes from its
                    // CommandParameter.
                    Application.DocumentManager.MdiActiveDocument.SendStringToExecute("\x1b\x1b_" + _Button.CommandParameter + " ", true, false, true);
                }
            }
        }
    }
}
