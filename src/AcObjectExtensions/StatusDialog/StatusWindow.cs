/*
 * A Windows Forms progress window shows the list of steps on the left, each marked by a grey,
 * green or red square, and the current step's text in the middle. The current step is always the
 * first list entry still showing image index 0. AddItem appends steps, and PerformStep marks the
 * current step as done or failed. Finish marks every remaining open step as done and enables the
 * close button. Each change sets the label and calls Refresh, which repaints at once instead of
 * waiting for the message loop.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AcObjectExtensions.StatusDialog
{
    /// <summary>
    /// Statusfenster: links die Schritte (offen / erledigt / fehlgeschlagen), rechts der aktuelle Schritt.
    /// </summary>
    public class StatusWindow : Form
    {
        private readonly ListView _lvSchritte = new ListView
        {
            Name = "_lvSchritte", View = View.Details, HeaderStyle = ColumnHeaderStyle.None, Dock = DockStyle.Fill
        };

        private readonly Label _lblAktuell = new Label
        {
            Name = "_lblAktuell", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter
        };

        private readonly Button _btnSchliessen = new Button { Text = "Schließen", Enabled = false };

        public StatusWindow(string _title) : this(_title, _title, "Schritte")
        {
        }

        public StatusWindow(string _dialogTitle, string _title, string _tabTitle)
        {
            Text = _dialogTitle;
            ClientSize = new Size(520, 300);
            StartPosition = FormStartPosition.CenterScreen;

            var bilder = new ImageList();
            // The order here defines the state values used everywhere else: image 0 grey means
            // open, 1 green means done and 2 red means failed.
            foreach (var farbe in new[] { Color.Gray, Color.Green, Color.Red })
            {
                var bild = new Bitmap(16, 16);
                using (var g = Graphics.FromImage(bild))
                using (var pinsel = new SolidBrush(farbe))
                    g.FillRectangle(pinsel, 3, 3, 10, 10);
                bilder.Images.Add(bild);
            }

            _lvSchritte.SmallImageList = bilder;
            // In Details view items are only shown when at least one column exists; the header
            // itself is hidden.
            _lvSchritte.Columns.Add("", 200);

            var gruppe = new GroupBox { Text = _tabTitle, Dock = DockStyle.Left, Width = 230 };
            gruppe.Controls.Add(_lvSchritte);

            var unten = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            unten.Controls.Add(_btnSchliessen);
            _btnSchliessen.Click += (s, e) => Close();

            var ueberschrift = new Label { Text = _title, Dock = DockStyle.Top, Height = 32, Font = new Font(Font.FontFamily, 12, FontStyle.Bold) };

            // Docking is applied from the end of the Controls collection backwards, so the title,
            // bottom bar and left group are placed first and the Fill label at index 0 takes the
            // remaining space.
            Controls.AddRange(new Control[] { _lblAktuell, gruppe, unten, ueberschrift });
        }

        /// <summary>
        /// Neuer offener Schritt.
        /// </summary>
        public void AddItem(string _text)
        {
            AddItem(_text, 0);
        }

        /// <summary>
        /// Neuer Schritt mit Status (0 offen, 1 erledigt, 2 fehlgeschlagen).
        /// </summary>
        public void AddItem(string _text, int _state)
        {
            // Only state 0 makes an entry eligible as the current step; an entry added with 1 or 2
            // is skipped by Aktuell.
            _lvSchritte.Items.Add(_text, _state);
            Aktualisieren();
        }

        /// <summary>
        /// Schließt den aktuellen Schritt als erledigt (bzw. fehlgeschlagen) ab; der nächste offene wird aktuell.
        /// </summary>
        public void PerformStep(bool _endWithError)
        {
            var aktuell = Aktuell();
            if (aktuell != null)
                aktuell.ImageIndex = _endWithError ? 2 : 1;
            Aktualisieren();
        }

        /// <summary>
        /// Schließt alle offenen Schritte als erledigt ab; der Benutzer schließt das Fenster.
        /// </summary>
        public void Finish()
        {
            // Aktuell is searched again after every change, so each pass turns the next grey entry
            // green until none is left.
            for (var aktuell = Aktuell(); aktuell != null; aktuell = Aktuell())
                aktuell.ImageIndex = 1;
            _btnSchliessen.Enabled = true;
            // Enter now closes the window through the button.
            AcceptButton = _btnSchliessen;
            Aktualisieren();
        }

        private ListViewItem Aktuell()
        {
            foreach (ListViewItem item in _lvSchritte.Items)
                if (item.ImageIndex == 0)
                    return item;
            return null;
        }

        private void Aktualisieren()
        {
            var aktuell = Aktuell();
            // The label becomes empty once no open step remains.
            _lblAktuell.Text = aktuell == null ? "" : aktuell.Text;
            Refresh();
        }
    }
}
