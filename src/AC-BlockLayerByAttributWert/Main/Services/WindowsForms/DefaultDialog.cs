/*
 * Builds three kinds of modal choice dialogs on one form class: a file list, a drop-down list and
 * a key/value table. Each is laid out by dtAufbauen with its own OK handler. The OK handlers store
 * the answer in ResultValue or ResultDic and set DialogResult to OK, which closes a modally shown
 * form. Cancel leaves both fields unset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace frmsExtensions
{
    public class DefaultDialog : Form
    {
        public object ResultValue;
        public Dictionary<string, object> ResultDic;

        /// <summary>
        /// Liste der Dateien; ResultValue ist der gewählte Pfad.
        /// </summary>
        public DefaultDialog(string _title, List<string> _paths)
        {
            var liste = new ListBox { Width = 400, HorizontalScrollbar = true };
            liste.Items.AddRange(_paths.ToArray());
            // The first entry is preselected; with an empty list nothing is selected and OK
            // returns null.
            if (liste.Items.Count > 0)
                liste.SelectedIndex = 0;
            this.dtAufbauen(_title, (s, e) => OK(liste.SelectedItem), liste);
        }

        /// <summary>
        /// Auswahlliste; ResultValue ist der gewählte Wert.
        /// </summary>
        public DefaultDialog(string _title, string _prompt, List<object> _valuelist, string _default)
        {
            var combo = new ComboBox { Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(_valuelist.ToArray());
            // A default that is not in the list gives index -1, so nothing is selected and OK
            // returns null.
            combo.SelectedIndex = _valuelist.FindIndex(_Wert => Convert.ToString(_Wert) == _default);
            this.dtAufbauen(_title, (s, e) => OK(combo.SelectedItem), _Form.dtLabel(_prompt), combo);
        }

        /// <summary>
        /// Eine Zeile je Schlüssel; ResultDic enthält die Werte im Typ des jeweiligen Ausgangswerts.
        /// </summary>
        public DefaultDialog(string _title, string _prompt, Dictionary<string, object> _keyvaluelist)
        {
            var tabelle = new TableLayoutPanel { AutoSize = true, ColumnCount = 2 };
            var felder = new Dictionary<string, TextBox>();
            foreach (var paar in _keyvaluelist)
            {
                // Each value is shown through its type's converter in the current culture, so the
                // double 1.5 appears as "1,5" under a German culture. A null value shows as empty
                // text.
                var txt = new TextBox { Width = 200, Text = paar.Value == null ? "" : Konverter(paar.Value).ConvertToString(null, CultureInfo.CurrentCulture, paar.Value) };
                tabelle.Controls.Add(new Label { Text = paar.Key, AutoSize = true, Anchor = AnchorStyles.Left });
                tabelle.Controls.Add(txt);
                felder.Add(paar.Key, txt);
            }

            var fehler = _Form.dtLabel("");
            fehler.ForeColor = System.Drawing.Color.Red;

            this.dtAufbauen(_title, (s, e) =>
            {
                var werte = new Dictionary<string, object>();
                foreach (var feld in felder)
                {
                    var wert = _keyvaluelist[feld.Key];
                    try
                    {
                        // Text is converted back to the type of the start value, so "2,5" for a
                        // double gives 2.5 under a German culture, while a null start value comes
                        // back as plain text. At the first failing field the error is shown and
                        // the dialog stays open without setting ResultDic.
                        werte.Add(feld.Key, wert == null ? feld.Value.Text : Konverter(wert).ConvertFromString(null, CultureInfo.CurrentCulture, feld.Value.Text));
                    }
                    catch
                    {
                        fehler.Text = "Ungültige Eingabe für \"" + feld.Key + "\".";
                        return;
                    }
                }

                ResultDic = werte;
                DialogResult = DialogResult.OK;
            }, _Form.dtLabel(_prompt), tabelle, fehler);
        }

        private static TypeConverter Konverter(object _Wert)
        {
            // Needs a non-null value, which is why null values bypass the converter above.
            return TypeDescriptor.GetConverter(_Wert.GetType());
        }

        private void OK(object _Wert)
        {
            ResultValue = _Wert;
            DialogResult = DialogResult.OK;
        }
    }
}
