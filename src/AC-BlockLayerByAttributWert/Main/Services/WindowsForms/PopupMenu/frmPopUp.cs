/*
 * Shows a list of menu items at the mouse position as a modal choice, using a borderless form that
 * holds a ToolStripDropDownMenu as a child control. Clicking an enabled item stores its text in
 * SelectedItem and sets DialogResult to OK. Escape, or the menu closing with nothing chosen, sets
 * Cancel.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace frmsExtensions.PopupMenu
{
    /// <summary>
    /// Kontextmenü an der Mausposition; SelectedItem ist der Text des angeklickten Eintrags.
    /// </summary>
    public class frmPopUp : Form
    {
        public string SelectedItem;

        public frmPopUp(List<ToolStripItem> _Items)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = Cursor.Position;

            // TopLevel must be false for the drop-down to be placed inside the form as a control.
            var menu = new ToolStripDropDownMenu { TopLevel = false };
            menu.Items.AddRange(_Items.ToArray());
            // The form takes the menu's size before docking, so it fits the items.
            ClientSize = menu.Size;
            menu.Dock = DockStyle.Fill;
            menu.ItemClicked += (s, e) =>
            {
                // Clicks on disabled items neither select anything nor close the menu.
                if (!e.ClickedItem.Enabled)
                    return;
                SelectedItem = e.ClickedItem.Text;
                DialogResult = DialogResult.OK;
            };
            // schließt sich das Menü selbst (Escape, Klick daneben), ist die Auswahl abgebrochen
            menu.Closed += (s, e) =>
            {
                if (SelectedItem == null)
                    DialogResult = DialogResult.Cancel;
            };
            Controls.Add(menu);
            menu.Show();
        }

        protected override bool ProcessDialogKey(Keys _KeyData)
        {
            if (_KeyData != Keys.Escape)
                return base.ProcessDialogKey(_KeyData);
            DialogResult = DialogResult.Cancel;
            return true;
        }
    }
}
