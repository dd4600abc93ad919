/*
 * Turns a template dialog's text lines into a panel of labels and field controls, and reads values
 * back out of those controls. The constructor splits each line at {FLD:id} markers into text
 * fragments and control entries, hands each found TemplateField to CreateDialogControls, and adds
 * the entry to TemplateField.UDlgEntries. GetPanel lays the entries out in rows no wider than
 * maxLen, wrapping text at spaces, and keeps the result until maxLen changes. GetControlText finds
 * the controls tagged with a field's ID and turns their state into text, using GetOriginalItem to
 * map displayed items back to the field's original items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NORVOTRO.Util;
using System.Linq;
using MSC.VC.Common;
using MSC.VC.Common.Service.Message;
using MSC.VC.Controls;
using NORVOTRO.Model;

namespace NORVOTRO.Templates
{
    public class TemplateDialogEntry
    {
        /// <summary>
        /// One layout entry, either a text fragment or a control; GetPanel places Control only when
        /// Text is empty, and a leading '¶' in Text starts a new row.
        /// </summary>
        public class ControlsClass
        {
            public string Text;
            public readonly Control Control;

            public ControlsClass(string text, Control ctrl)
            {
                Text = text;
                Control = ctrl;
            }
        }

        /// <summary>
        /// Links a control to its indent string Num; GetPanel uses its first '^' piece as a pixel
        /// offset and GetControlText uses its second as a count of spaces.
        /// </summary>
        public class IndentClass
        {
            public string Num;
            public Control Control;
        }

        public readonly List<ControlsClass> FControls;
        /// <summary>
        /// Set by the constructor so the first GetPanel call lays out even when maxLen equals the
        /// initial _maxLen of 0.
        /// </summary>
        private bool FFirstBuild { get; set; }
        public Font FFont { get; set; }
        public string FID { get; private set; }
        public List<IndentClass> FIndents { get; set; }
        private EventHandler OnChange { get; set; }
        public EventHandler FOnDestroy { get; set; }
        public FieldPanel FPanel { get; set; }
        /// <summary>
        /// Layout cursor shared by GetPanel, DoLabel and NextLine: _x/_y is the next position,
        /// _maxX the widest row so far, _yinc the current row height, _ybase the default row height
        /// and _maxLen the width of the last layout.
        /// </summary>
        private int _x;
        private int _y;
        private int _maxX;
        private int _yinc;
        private int _ybase;
        private int _maxLen;
        /// <summary>
        /// While true, DoChange does not forward change events.
        /// </summary>
        private bool FUpdating { get; set; }

        public TemplateDialogEntry(Control parent, string aid, List<string> textList)
        {
            TemplateField.UDlgEntries.Add(this);
            FID = aid;
            FControls = new List<ControlsClass>();
            FIndents = new List<IndentClass>();
            FFont = parent.Font;
            foreach (string s in textList)
            {
                ControlsClass entry = new ControlsClass(s, null);
                FControls.Add(entry);
            }
            // With more than one line, each line gets a '¶' prefix so GetPanel starts it on a new
            // row; a single line gets none.
            if (FControls.Count > 1)
                foreach (ControlsClass entry in FControls) entry.Text = "¶" + entry.Text;
            FFirstBuild = true;
            FPanel = new FieldPanel { AutoSize = true, FEntry = this, Parent = parent, Font = FFont };
            // FControls grows while it is scanned: CreateDialogControls may add entries and move
            // idx, and the text after each marker is inserted after them, so later markers on the
            // same line are found on a later pass.
            for (var idx = 0; idx < FControls.Count; idx++)
            {
                string txt = FControls[idx].Text;
                int n = txt.IndexOf("{FLD:", StringComparison.InvariantCultureIgnoreCase);
                if (n < 0) continue;
                var size = 0;
                // A backtick after the marker carries a five-character size, read here;
                // TConst.FIELD_ID_LEN characters are then removed from after the marker before the
                // id is read.
                if (txt.Substring(n + "{FLD:".Length, 1) == "`")
                {
                    size = txt.Substring(n + "{FLD:".Length + 1, 5).ToIntDef(0);
                    txt = txt.Remove(n + "{FLD:".Length, TConst.FIELD_ID_LEN);
                }
                // i is the offset of "}" after the marker; i > 0 requires a field id of at least
                // one character, so "{FLD:}" and a missing "}" both fall to the else branch.
                int i = txt.Substring(n + "{FLD:".Length).IndexOf("}", StringComparison.InvariantCultureIgnoreCase);
                if (i > 0)
                {
                    // For "Age {FLD:AB} yrs": n = 4 and the '}' offset is 2, so i = 2 + 4 + 5 - 1
                    // = 10 (the 'B'), idLength = 2, id = "AB", and removing 8 characters leaves
                    // "Age  yrs"; the entry keeps "Age " and " yrs" becomes a new entry.
                    i += n + "{FLD:".Length - 1;
                    int idLength = i - n - "{FLD:".Length + 1;
                    string id = txt.Substring(n + "{FLD:".Length, idLength);
                    TemplateField templateField = TemplateField.GetTemplateField(id, false);
                    txt = txt.Remove(n, idLength + "{FLD:".Length + 1);
                    if (templateField != null)
                    {
                        FControls[idx].Text = txt.Substring(0, n);
                        // Required fields get a '*' after the text that came before the marker.
                        if (templateField.Required)
                            FControls[idx].Text += '*';

                        try
                        {
                            // If this throws, the error is shown and the text after the marker is
                            // not added as an entry.
                            templateField.CreateDialogControls(this, ref idx, size);
                            ControlsClass rest = new ControlsClass(txt.Substring(n), null);
                            FControls.Insert(idx + 1, rest);
                        }
                        catch (Exception ex)
                        {
                            MessageService.ErrorMessage(ex, null);
                        }
                    }
                    else
                    {
                        FControls[idx].Text = txt;
                        // Unknown field: the marker is removed from the text and idx is stepped
                        // back so the same entry is scanned again for further markers.
                        idx--;
                    }
                }
                else
                {
                    txt = txt.Remove(n, "{FLD:".Length);
                    FControls[idx].Text = txt;
                    // Without a closing '}' or an id, only "{FLD:" is removed and the entry is
                    // scanned again.
                    idx--;
                }
            }
        }

        /// <summary>
        /// Forwards control changes to OnChange, suppressed while FUpdating is set.
        /// </summary>
        public void DoChange(object sender, EventArgs e)
        {
            if (!FUpdating && OnChange != null) OnChange(this, e);
        }

        /// <summary>
        /// Maps istr, a displayed item of field emField, back to the original item at the same
        /// position; returns "" when emField is empty, the field is unknown, istr is not among the
        /// stripped items, or an error occurs. If StripEmbedded turns Items [P, Q] into [p, q],
        /// istr p gives idx 0 and the combined list [p, q, P, Q] yields list[2] = P.
        /// </summary>
        private static string GetOriginalItem(string istr, string emField)
        {
            if (emField == "") return "";
            TemplateField templateField = TemplateField.GetTemplateField(emField, false);
            if (templateField == null) return "";
            try
            {
                List<string> list = templateField.Items.Select(TemplateField.StripEmbedded).ToList();
                int idx = list.IndexOf(istr);
                if (idx >= 0)
                {
                    // The originals are appended after the stripped items, so the original of
                    // item idx sits Items.Count further on in this combined list.
                    list.AddRange(templateField.Items);
                    return list[templateField.Items.Count + idx];
                }

            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "GetOriginalItem()");
            }
            return "";
        }

        /// <summary>
        /// Builds the text for the controls whose Tag equals ctrlID, stopping at the first match
        /// except for check boxes, whose checked captions are all collected. foundEntry is only
        /// ever set to true, never cleared. noCommas joins check boxes with '|' instead of ", " and
        /// drops the leading indent; autoWrap joins rich-text lines with spaces.
        /// </summary>
        public string GetControlText(int ctrlID, bool noCommas, ref bool foundEntry, bool autoWrap, string emField = "")
        {
            string result = "";
            bool found = false;
            int indent = -1;
            foreach (ControlsClass control in FControls)
            {
                if (control.Control != null && control.Control.Tag != null && (int)control.Control.Tag == ctrlID)
                {
                    foundEntry = true;
                    found = true;
                    // Indent is read once, from the first matching control: piece 2 of its
                    // '^'-separated Num through ToIntDef(5), or 0 when it has no indent entry.
                    if (indent < 0)
                    {
                        string indentNum = "";
                        IndentClass indentClass = FIndents
                            .FirstOrDefault(ct => ct.Control == control.Control);
                        if (indentClass != null) indentNum = indentClass.Num;
                        indent = indentNum == "" ? 0 : indentNum.Piece("^", 2).ToIntDef(5);
                    }
                    if (control.Control is FieldLabel)
                    {
                        if (!((FieldLabel)control.Control).Exclude)
                        {
                            // For an embedded field, hyperlinks give EditDefault or else URL, text
                            // fields give their Items joined, and other types use the label's own
                            // text.
                            if (emField != "")
                            {
                                TemplateField templateField = TemplateField.GetTemplateField(emField, false);
                                if (templateField != null)
                                {
                                    switch (templateField.FldType)
                                    {
                                        case TemplateFieldType.DftHyperlink:
                                            result = templateField.EditDefault != "" ? templateField.EditDefault : templateField.URL;
                                            break;
                                        case TemplateFieldType.DftText:
                                            string itemsText = templateField.Items.ToStr();
                                            if(itemsText.EndsWith("\r\n"))  itemsText = itemsText.Trim();
                                            result = itemsText;
                                            break;
                                        default:
                                            result = control.Control.Text;
                                            break;
                                    }
                                }
                                else
                                    Utility.ShowError(@"GetControlText: Unknown TemplateField - " + emField);
                            }
                            else
                                result = control.Control.Text;
                        }
                    }
                    else if (control.Control is TextBox)
                        result = control.Control.Text;
                    else if (control.Control is TvcComboBox)
                    {
                        result = control.Control.Text;
                        string original = GetOriginalItem(result, emField);
                        if (original != "")
                            result = original;
                    }
                    else if (control.Control is TvcDateCombo)
                        result = ((TvcDateCombo)control.Control).DateText() + ":" + ((TvcDateCombo)control.Control).FMDate;
                    else if (control.Control is TvcDateBox)
                        result = ((TvcDateBox)control.Control).Text;
                    else if (control.Control is RichTextBox)
                    {
                        // With no indent and no wrapping the text is returned as is; otherwise
                        // lines are joined by spaces (autoWrap) or each line is indented on its
                        // own row, and indent is then reset to 0 so the final prefix is not added
                        // again.
                        if (indent == 0 && !autoWrap)
                            result = control.Control.Text;
                        else
                        {
                            foreach (string line in ((RichTextBox)control.Control).Lines)
                            {
                                if (autoWrap)
                                {
                                    if (result != "") result += " ";
                                    result += line;
                                }
                                else
                                {
                                    if (result != "") result += "\r\n";
                                    result = result + new string(' ', indent) + line;
                                }
                            }
                            indent = 0;
                        }
                    }
                    else if (control.Control is TvcCheckBox)
                    {
                        // Clearing found keeps the loop running so every check box with this tag
                        // is visited; checked ones are appended, e.g. "A, C", or "A|C" with
                        // noCommas.
                        found = false;
                        if (((TvcCheckBox)control.Control).@Checked)
                        {
                            if (result != "")
                            {
                                result += noCommas ? "|" : ", ";
                            }
                            var s = GetOriginalItem(control.Control.Text, emField);
                            if (s != "")
                                result += s;
                            else
                                result += control.Control.Text;
                        }
                    }
                    else if (control.Control is TemplateFieldButton)
                    {
                        result = control.Control.Text;
                        string original = GetOriginalItem(result, emField);
                        if (original != "")
                            result = original;
                    }
                    else if (control.Control is Panel)
                    {
                        // A panel yields the value of its first NumericUpDown child, formatted
                        // with the invariant culture.
                        foreach (object child in control.Control.Controls)
                        {
                            if (child is NumericUpDown)
                            {
                                result = ((NumericUpDown)child).Value
                                    .ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        }
                    }
                }
                if (found)
                {
                    break;
                }
            }
            // The indent, as spaces, goes before the whole result unless noCommas is set; e.g.
            // indent 3 turns "x" into "   x".
            if (indent > 0 && !noCommas) result = new string(' ', indent) + result;
            return result;
        }

        /// <summary>
        /// Adds an auto-sized label at the cursor and advances _x by its width; _y and the row
        /// height are left to NextLine.
        /// </summary>
        private void DoLabel(string text)
        {
            Label label = new Label() {AutoSize = true, Parent = FPanel, Text = text, Left = _x, Top = _y};
            _x += label.Width;
        }

        /// <summary>
        /// Closes the current row: records its width in _maxX, moves down by the tallest item in
        /// the row, and resets the row height to _ybase.
        /// </summary>
        private void NextLine()
        {
            if (_maxX < _x) _maxX = _x;
            _x = 0;
            _y += _yinc;
            _yinc = _ybase;
        }
        /// <summary>
        /// Lays out all entries into FPanel within maxLen pixels, only on the first call or when
        /// maxLen differs from the last layout; otherwise the existing panel is returned unchanged.
        /// When parent is a checked TvcCheckBox, check boxes placed after the row start are checked
        /// too.
        /// </summary>
        public Panel GetPanel(int maxLen, Control parent)
        {
            if (FFirstBuild || _maxLen != maxLen)
            {
                if (FFirstBuild) FFirstBuild = false;
                _maxLen = maxLen;
                _y = 0;
                _x = 0;
                _maxX = 0;
                // Font height plus 5 pixels of spacing; a height of 13.6 is truncated to 13,
                // giving 18.
                _ybase = (int)FFont.GetHeight() + 5;
                _yinc = _ybase;
                bool emptyLine = false;
                foreach (ControlsClass fcontrol in FControls)
                {
                    string text = fcontrol.Text;
                    if (text.StartsWith('¶'.ToString()))
                    {
                        // A row is closed if it holds something, or if the previous paragraph was
                        // empty, so an empty '¶' line yields a blank row.
                        if (_x > 0 || emptyLine)
                            NextLine();

                        text = text.Remove(0, 1);
                        emptyLine = text == "";
                    }

                    if (text != "")
                    {
                        while (text != "")
                        {
                            // fit is the number of characters that fit in the rest of the row.
                            int fit = NumCharsFitInWidth(FFont, text, maxLen - _x);
                            if (fit >= text.Length)
                            {
                                DoLabel(text);
                                text = "";
                            }
                            else if (fit < 1)
                            {
                                NextLine();
                            }
                            else
                            {
                                // Searches back from fit for a space: text[fit] is the first
                                // character that does not fit, so a space there lets exactly fit
                                // characters go on this row and the space is dropped. For "hello
                                // world" with fit 7, text[7] and text[6] are not spaces but
                                // text[5] is, so "hello" is placed and "world" moves on; with no
                                // space the loop ends at fit 0.
                                do
                                {
                                    if (text[fit] == ' ')
                                    {
                                        DoLabel(text.Substring(0, fit));
                                        NextLine();
                                        text = text.Substring(fit + 1);
                                        break;
                                    }
                                } while (--fit > 0);
                                if (fit == 0)
                                {
                                    // No space was found: at row start the text is cut after the
                                    // characters that fit in maxLen; otherwise the text moves to a
                                    // new row and is tried again.
                                    if (_x == 0)
                                    {
                                        fit = NumCharsFitInWidth(FFont, text, maxLen);
                                        DoLabel(text.Substring(0, fit));
                                        NextLine();
                                        text = text.Substring(fit);
                                    }
                                    else
                                        NextLine();
                                }
                            }

                        }
                    }
                    else
                    {
                        // Entries with no text and no control add nothing.
                        if(fcontrol.Control is null) continue;
                        var nIndent = "";
                        IndentClass indentClass = FIndents.FirstOrDefault(ic => ic.Control == fcontrol.Control);
                        if (indentClass != null)
                            nIndent = indentClass.Num;
                        // Piece 1 of the indent string gives a pixel offset placed before the
                        // control.
                        int indent = nIndent == "" ? 0 : nIndent.Piece("^", 1).ToIntDef(5);
                        if (_x > 0)
                        {
                            // A check box with StringData "NL" pushes _x to maxLen, so the width
                            // test below starts a new row for it.
                            if (_x < maxLen && fcontrol.Control is TvcCheckBox && ((TvcCheckBox)fcontrol.Control).StringData == "NL")
                                _x = maxLen;
                            if (parent is TvcCheckBox && ((TvcCheckBox)parent).@Checked && fcontrol.Control is TvcCheckBox)
                                ((TvcCheckBox)fcontrol.Control).@Checked = true;
                            if (fcontrol.Control.Width + _x + indent > maxLen)
                                NextLine();
                        }

                        _x += indent;
                        fcontrol.Control.Left = _x + 3;
                        fcontrol.Control.Top = _y - 1;
                        _x += fcontrol.Control.Width;
                        // The row grows to fit the tallest control plus one pixel.
                        if (_yinc <= fcontrol.Control.Height)
                            _yinc = fcontrol.Control.Height + 1;
                        // Rich text boxes, and labels with a line break after their first
                        // character, take the rest of the row so the next item goes on a new row.
                        if (_x < maxLen && (fcontrol.Control is RichTextBox ||
                                            (fcontrol.Control is Label && fcontrol.Control.Text.IndexOf("\r\n", StringComparison.InvariantCultureIgnoreCase) > 0)))
                            _x = maxLen;
                    }
                }
                // The final NextLine closes the last row so its height counts in _y and its width
                // in _maxX.
                NextLine();
                FPanel.Height = _y - 1;
                FPanel.Width = _maxX;
            }
            return FPanel;
        }

        /// <summary>
        /// Returns the longest prefix length whose measured width is at most width, shrinking one
        /// character at a time; returns 0 for empty text or when even one character is too wide,
        /// which includes a zero or negative width.
        /// </summary>
        private static int NumCharsFitInWidth(Font font, string txt, int width)
        {
            int fit = txt.Length;
            while (fit > 0 && TextRenderer.MeasureText(txt.Substring(0, fit), font).Width > width)
                fit--;
            return fit;
        }

        /// <summary>
        /// Handler for numeric up-down changes; it forwards to DoChange.
        /// </summary>
        public void UpDownChange(object sender, EventArgs e)
        {
            DoChange(sender, e);
        }
    }
}
