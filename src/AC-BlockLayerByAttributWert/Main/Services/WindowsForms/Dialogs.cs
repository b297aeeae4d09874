/*
 * Gives forms a common layout and validated text input. dtAufbauen stacks the given controls above
 * an OK and a Cancel button and wires OK to the caller's handler. GetString runs its OK handler
 * through the overridable Pruefen and closes only when that returns null, otherwise showing the
 * reason. GetReal adds number rules on top of that, and GetInt only swaps the parser those rules
 * use.
 */
using System;
using System.Windows.Forms;

namespace frmsExtensions
{
    internal static class _Form
    {
        /// <summary>
        /// Ordnet die Steuerelemente untereinander an, darunter OK/Abbrechen.
        /// </summary>
        internal static void dtAufbauen(this Form _frm, string _title, EventHandler _OK, params Control[] _Controls)
        {
            _frm.Text = _title;
            _frm.FormBorderStyle = FormBorderStyle.FixedDialog;
            _frm.MinimizeBox = _frm.MaximizeBox = _frm.ShowInTaskbar = false;
            _frm.StartPosition = FormStartPosition.CenterScreen;
            _frm.AutoSize = true;
            _frm.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var ok = new Button { Text = "OK" };
            // Cancel closes a modal form through its DialogResult alone. OK has none, so the form
            // stays open until the handler sets DialogResult itself; this is how invalid input
            // stays on screen.
            var abbrechen = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            ok.Click += _OK;
            // Enter and Escape act as the OK and Cancel buttons.
            _frm.AcceptButton = ok;
            _frm.CancelButton = abbrechen;

            var buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
            buttons.Controls.AddRange(new Control[] { ok, abbrechen });

            var panel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            panel.Controls.AddRange(_Controls);
            panel.Controls.Add(buttons);
            _frm.Controls.Add(panel);
        }

        internal static Label dtLabel(string _Text)
        {
            // A height of 0 leaves the height free, so text wider than 300 pixels wraps onto more
            // lines.
            return new Label { Text = _Text, AutoSize = true, MaximumSize = new System.Drawing.Size(300, 0) };
        }
    }

    /// <summary>
    /// Texteingabe mit Prüfung beim OK; Basis für Editbox, GetReal und GetInt.
    /// </summary>
    public class GetString : Form
    {
        private readonly TextBox _txtEingabe;
        private readonly Label _lblFehler = _Form.dtLabel("");

        public string Result;

        public GetString(string _title, string _prompt, string _default, int _MaxStringLength)
        {
            // MaxLength limits typing to _MaxStringLength characters; Editbox and GetReal pass
            // 32767.
            _txtEingabe = new TextBox { Text = _default, Width = 300, MaxLength = _MaxStringLength };
            _lblFehler.ForeColor = System.Drawing.Color.Red;
            this.dtAufbauen(_title, OK_Click, _Form.dtLabel(_prompt), _txtEingabe, _lblFehler);
        }

        /// <summary>
        /// Prüft die Eingabe.
        /// </summary>
        /// <returns>null, falls gültig, sonst der Grund</returns>
        protected virtual string Pruefen(string _Text)
        {
            return null;
        }

        private void OK_Click(object sender, EventArgs e)
        {
            var fehler = Pruefen(_txtEingabe.Text);
            // A null reason clears the error text left by an earlier attempt.
            _lblFehler.Text = fehler;
            if (fehler != null)
                return;

            // An empty box yields null, not an empty string.
            Result = _txtEingabe.Text == "" ? null : _txtEingabe.Text;
            DialogResult = DialogResult.OK;
        }
    }

    public class Editbox : GetString
    {
        public Editbox(string _title, string _prompt, string _default)
            : base(_title, _prompt, _default, 32767)
        {
        }
    }

    public class GetReal : GetString
    {
        private readonly bool _CanEmpty, _CanZero, _CanNegative;
        private readonly double _Min, _Max;

        public GetReal(string _title, string _prompt, string _default, bool _canEmpty, bool _canZero,
            bool _canNegative, double _min, double _max)
            : base(_title, _prompt, _default, 32767)
        {
            _CanEmpty = _canEmpty;
            _CanZero = _canZero;
            _CanNegative = _canNegative;
            _Min = _min;
            _Max = _max;
        }

        protected virtual bool Lesen(string _Text, out double _Wert)
        {
            // double.TryParse uses the current culture, so the decimal separator follows the
            // system setting.
            return double.TryParse(_Text, out _Wert);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is reported. With negatives forbidden
        /// and a range of -10 to 10, "-5" gets the negative message, not the range one. Empty text
        /// passes only when allowed and skips all other checks.
        /// </summary>
        protected override string Pruefen(string _Text)
        {
            double wert;
            if (_Text == "")
                return _CanEmpty ? null : "Bitte einen Wert eingeben.";
            if (!Lesen(_Text, out wert))
                return "Ungültige Eingabe: keine gültige Zahl.";
            if (wert == 0 && !_CanZero)
                return "Null ist nicht zulässig.";
            if (wert < 0 && !_CanNegative)
                return "Negative Werte sind nicht zulässig.";
            if (wert < _Min || wert > _Max)
                return "Der Wert muss zwischen " + _Min + " und " + _Max + " liegen.";
            return null;
        }
    }

    public class GetInt : GetReal
    {
        public GetInt(string _title, string _prompt, string _default, bool _canEmpty, bool _canZero,
            bool _canNegative, int _min, int _max)
            : base(_title, _prompt, _default, _canEmpty, _canZero, _canNegative, _min, _max)
        {
        }

        /// <summary>
        /// Only whole numbers in int range parse, so "2.5" or "3000000000" is rejected as not a
        /// valid number.
        /// </summary>
        protected override bool Lesen(string _Text, out double _Wert)
        {
            int wert;
            var ok = int.TryParse(_Text, out wert);
            _Wert = wert;
            return ok;
        }
    }
}
