/*
 * Loads template field definitions from the repository, keeps them in a shared static cache,
 * builds disabled WinForms controls for them on a dialog entry, and replaces "{FLD:...}" embeds in
 * text with what the user entered in those controls. GetTemplateField returns a cached field or
 * builds one from caret-delimited data, and the constructor adds each new instance to the cache.
 * CreateDialogControls must run before the font helpers, because it sets the entry they read and
 * resets their cached sizes. ResolveTemplateFields reads control text back through the static
 * UDlgEntries and can word-wrap the result at 80 columns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NORVOTRO.Model;
using NORVOTRO.Util;
using MSC.VC.Common;
using MSC.VC.Common.Service.Message;
using MSC.VC.Controls;

namespace NORVOTRO.Templates
{
    public class TemplateField
    {
        /// <summary>
        /// Upper bound on the visible row count of a word-processing box; FTextLen is held between
        /// 2 and this value when the box height is computed.
        /// </summary>
        private const int MAX_TFWP_LINES = 20;
        /// <summary>
        /// Cap in characters applied by TextWidth, so a long item or a large FMaxLen never makes a
        /// control wider than 70 font-width units.
        /// </summary>
        private const int MAX_TF_EDT_LEN = 70;
        /// <summary>
        /// Date types shown as a TvcDateCombo instead of a TvcDateBox; ResolveTemplateFields also
        /// keeps only the text before the first ':' for these types.
        /// </summary>
        private static readonly TmplFldDateType[] DateComboTypes =
        {
            TmplFldDateType.DtCombo,
            TmplFldDateType.DtYear,
            TmplFldDateType.DtYearMonth
        };
        /// <summary>
        /// Cached font height and width for the current entry; CreateDialogControls sets both to -1
        /// so that FontHeight and FontWidth read them again from Entry.FFont.
        /// </summary>
        private int _fntH;
        private int _fntW;
        private TemplateFieldType _fldType;
        private List<string> _items;
        private bool _required;
        private TemplateDialogEntry _entry;
     
        /// <summary>
        /// Counter shared by all instances that gives each new, unsaved field a distinct negative
        /// ID.
        /// </summary>
        private static int UNewTemplateFieldIDCnt { get; set; }

        /// <summary>
        /// Dialog entries that ResolveTemplateFields asks, in order, for the text of a selected
        /// control.
        /// </summary>
        public static TemplateDialogEntries UDlgEntries { get; set; }

        /// <summary>
        /// Group number for radio-button fields; each radio field raises it by one so that its
        /// buttons form a group apart from other fields.
        /// </summary>
        private static int URadioGroupIndex { get; set; }

        /// <summary>
        /// Lookup table from the stored date-type code to TmplFldDateType, searched by
        /// TemplateDateCode2DateType; an empty code matches the DtUnknown row.
        /// </summary>
        private readonly TemplateFldDateTypeCode[] _templateFieldDateCodes =
            {
                new TemplateFldDateTypeCode(TmplFldDateType.DtUnknown, "", "", ""),
                new TemplateFldDateTypeCode(TmplFldDateType.DtDate, "D", "Date", "Date"),
                new TemplateFldDateTypeCode(TmplFldDateType.DtDateTime, "T", "Date & Time", "Time"),
                new TemplateFldDateTypeCode(TmplFldDateType.DtDateReqTime, "R", "Date & Req Time", "R.Time"),
                new TemplateFldDateTypeCode(TmplFldDateType.DtCombo, "C", "Date Combo", "C.Date"),
                new TemplateFldDateTypeCode(TmplFldDateType.DtYear, "Y", "Year", "Year"),
                new TemplateFldDateTypeCode(TmplFldDateType.DtYearMonth, "M", "Year & Month", "Month")
            };

        /// <summary>
        /// Lookup table from the stored single-letter field-type code to TemplateFieldType, used by
        /// TemplateFieldCode2Field when a definition is parsed.
        /// </summary>
        private readonly DftTypeCode[] _templateFieldTypeCodes =
            {
                new DftTypeCode(TemplateFieldType.DftUnknown, "", "", ""),
                new DftTypeCode(TemplateFieldType.DftEditBox, "E", "Edit Box", "Edit"),
                new DftTypeCode(TemplateFieldType.DftComboBox, "C", "Combo Box", "Combo"),
                new DftTypeCode(TemplateFieldType.DftButton, "B", "Button", "Button"),
                new DftTypeCode(TemplateFieldType.DftCheckBoxes, "X", "Check Boxes", "Check"),
                new DftTypeCode(TemplateFieldType.DftRadioButtons, "R", "Radio Buttons", "Radio"),
                new DftTypeCode(TemplateFieldType.DftDate, "D", "Date", "Date"),
                new DftTypeCode(TemplateFieldType.DftNumber, "N", "Number", "Num"),
                new DftTypeCode(TemplateFieldType.DftHyperlink, "H", "Hyperlink", "Link"),
                new DftTypeCode(TemplateFieldType.DftWP, "W", "Word Processing", "WP"),
                new DftTypeCode(TemplateFieldType.DftText, "T", "Display Text", "Text")
            };

        /// <summary>
        /// Types for which the Required getter always returns false, since they only display text.
        /// </summary>
        private readonly TemplateFieldType[] _noRequired =
            {
                TemplateFieldType.DftHyperlink,
                TemplateFieldType.DftText
            };

        /// <summary>
        /// Types whose SepLines flag gives each item its own line ("NL" in StringData) and its own
        /// indent.
        /// </summary>
        private readonly TemplateFieldType[] _sepLinesTypes =
            {
                TemplateFieldType.DftCheckBoxes,
                TemplateFieldType.DftRadioButtons
            };

        /// <summary>
        /// Creates the cache and the shared entry list before any static member or instance can be
        /// used.
        /// </summary>
        static TemplateField()
        {
            FTmplFlds = new List<TemplateField>();
            UDlgEntries = new TemplateDialogEntries();
        }

        /// <summary>
        /// Parses a field definition. data[0] holds the ID, data[1] holds caret-delimited settings,
        /// and any further rows are "D^", "U^" or "I^" rows holding notes, the URL and the list
        /// items. Null data, or an ID that is not positive, gives a new field instead.
        /// </summary>
        private TemplateField(List<string> data)
        {
            FItemDefault = "";

            int vIDIEN = 0;

            if (data != null)
            {
                // Only a positive ID together with a settings row leads to parsing; with fewer
                // than two rows the ID stays in vIDIEN but no settings are read.
                if (data.Count > 0)
                    vIDIEN = data[0].ToIntDef();

                if (vIDIEN > 0 && data.Count > 1)
                {
                    FID = vIDIEN.ToString();
                    FFldName = data[1].Piece("^", 1);
                    // The FldType setter runs here while FMaxLen and FTextLen are still zero, so
                    // any defaults it applies to them are replaced when pieces 4 and 10 are read
                    // below.
                    FldType = TemplateFieldCode2Field(data[1].Piece("^", 2));

                    FInactive = data[1].Piece("^", 3) == "1"; // 3
                    FMaxLen = data[1].Piece("^", 4).ToIntDef(); // 4
                    EditDefault = data[1].Piece("^", 5); // 5
                    // Piece 7 is a 1-based item number and is shifted to 0-based. For example, "2"
                    // gives FDefaultIndex 1, so the second "I" row becomes FItemDefault.
                    FDefaultIndex = (data[1].Piece("^", 7).ToIntDef() - 1); // 7

                    var vInx = 0;
                    // Rows after the settings row carry a one-letter tag in piece 1 and the value
                    // in piece 2; rows with any other tag are skipped.
                    for (int i = 2; i < data.Count; i++)
                    {
                        var vDat = data[i];

                        var vPc1 = vDat.Piece("^", 1);

                        vDat = vDat.Piece("^", 2);
                        switch (vPc1)
                        {
                            case "D": // Description
                                FNotes += vDat + "\r\n";
                                break;

                            case "U": // URL
                                URL = vDat;
                                break;
                            case "I": // Item
                                Items.Add(vDat);
                                // vInx counts only "I" rows, so "D" and "U" rows placed between
                                // items do not shift the position that FDefaultIndex is compared
                                // against.
                                if (vInx == FDefaultIndex)
                                    FItemDefault = vDat;
                                vInx++;
                                break;
                        }
                    }

                    // Required is read only after the items, and its getter still forces false for
                    // hyperlink and display-text fields.
                    Required = data[1].Piece("^", 8) == "1";
                    FSepLines = data[1].Piece("^", 9) == "1";
                    FTextLen = data[1].Piece("^", 10).ToIntDef();
                    FIndent = data[1].Piece("^", 11).ToIntDef();
                    FPad = data[1].Piece("^", 12).ToIntDef();
                    FMinVal = data[1].Piece("^", 13).ToIntDef();
                    FMaxVal = data[1].Piece("^", 14).ToIntDef();
                    FIncrement = data[1].Piece("^", 15).ToIntDef();
                    // This assignment replaces the DtDate default that the FldType setter may have
                    // given a date field, so an empty or unknown code here leaves the lookup's
                    // result.
                    FDateType = TemplateDateCode2DateType(data[1].Piece("^", 16));
                }
            }

            // A new field, with no positive ID parsed, gets a negative ID so that it cannot match
            // a stored ID. For example, the first new field becomes "-1" and the second becomes
            // "-2".
            if (vIDIEN == 0)
            {
                // New template field
                var vNewID = ++UNewTemplateFieldIDCnt;

                FID = (-vNewID).ToString();
                FFldName = "NEW TEMPLATE FIELD";
            }
            // Every instance, parsed or new, joins the cache that GetTemplateField searches first.
            FTmplFlds.Add(this);
        }

        private int FDefaultIndex { get; set; }

        /// <summary>
        /// Cache of every field built so far; it is matched by FID or by FFldName, and nothing in
        /// this class removes entries.
        /// </summary>
        private static List<TemplateField> FTmplFlds { get; set; }

        private TmplFldDateType FDateType { get; set; }

        public string EditDefault { get; set; }

        private string FFldName { get; set; }

        /// <summary>
        /// Field type; changing it gives the size and value settings that the new type needs their
        /// minimum working values.
        /// </summary>
        public TemplateFieldType FldType
        {
            get { return _fldType; }
            private set
            {
                // Setting the type it already has does nothing, so the defaults below are applied
                // only when the type changes.
                if (_fldType == value) return;
                _fldType = value;

                // An edit box needs a length of at least 1, and its text length must not be below
                // the maximum length. For example, FMaxLen 0 and FTextLen 0 become 1 and 1.
                if (value == TemplateFieldType.DftEditBox)
                {
                    if (FMaxLen < 1)
                        FMaxLen = 1;

                    if (FTextLen < FMaxLen)
                        FTextLen = FMaxLen;
                }
                else if (value == TemplateFieldType.DftHyperlink && URL == null)
                {
                    URL = "http://";
                }
                else if (value == TemplateFieldType.DftComboBox && FMaxLen < 1)
                {
                    // A combo box without a set length takes the width of its longest item from
                    // TextWidth; that is -1 when there are no items, so the next check raises it
                    // to 1.
                    FMaxLen = TextWidth();
                    if (FMaxLen < 1)
                        FMaxLen = 1;
                }
                else if (value == TemplateFieldType.DftWP)
                {
                    // A word-processing box with no width gets 80 columns, and any smaller width
                    // is raised to 5. It also shows at least two rows.
                    if (FMaxLen == 0)
                        FMaxLen = 80;
                    else if (FMaxLen < 5)
                        FMaxLen = 5;

                    if (FTextLen < 2)
                        FTextLen = 2;
                }
                else if (value == TemplateFieldType.DftDate &&
                    FDateType == TmplFldDateType.DtUnknown)
                {
                    // A date field without a date type defaults to a plain date.
                    FDateType = TmplFldDateType.DtDate;
                }
            }
        }

        private string FID { get; set; }

        private bool FInactive { get; set; }

        /// <summary>
        /// Created on first read, so callers can always add to the list without checking for null.
        /// </summary>
        public List<string> Items
        {
            get { return _items ?? (_items = new List<string>()); }
        }

        private int FIncrement { get; set; }

        private int FIndent { get; set; }

        private string FItemDefault { get; set; }

        private int FMaxLen { get; set; }

        private int FMaxVal { get; set; }

        private int FMinVal { get; set; }

        private string FNotes { get; set; }

        private int FPad { get; set; }

        public bool Required
        {
            get
            {
                // Hyperlink and display-text fields can never be required; the forced false is
                // also written back into _required.
                _required = (!InTemplateFieldType(_noRequired, FldType) && _required);
                return _required;
            }
            private set { _required = value; }
        }

        private bool FSepLines { get; set; }

        private int FTextLen { get; set; }

        public string URL { get; private set; }

        /// <summary>
        /// Returns how many characters of text, starting at pos, go on the current line when the
        /// limit is max. It breaks before the last whitespace run inside the window, or at max
        /// exactly when there is none. For example, "hello world" with pos 0 and max 8 finds the
        /// space at index 5 and returns 5, giving "hello".
        /// </summary>
        private static int BreakLine(string text, int pos, int max)
        {
            var vCnt = max - 1;
            while (vCnt >= 0 && !Char.IsWhiteSpace(text[pos + vCnt]))
                vCnt--;
            // No whitespace in the window, so the word is cut hard at max characters.
            if (vCnt < 0)
                return max;

            // Moves back over the whole whitespace run so that the line ends on its last non-space
            // character.
            while (vCnt >= 0 && Char.IsWhiteSpace(text[pos + vCnt]))
                vCnt--;

            return vCnt + 1;
        }

        /// <summary>
        /// Width in characters used to size edit, combo and button controls. An edit box uses
        /// FMaxLen, and other types use FMaxLen when it is positive or else the longest item with
        /// embeds stripped. The result is capped at MAX_TF_EDT_LEN.
        /// </summary>
        private int TextWidth()
        {
            const int maxLen = MAX_TF_EDT_LEN;
            int vLen;
            if (FldType == TemplateFieldType.DftEditBox)
                vLen = FMaxLen;
            else
            {
                if (FMaxLen > 0)
                    vLen = FMaxLen;
                else
                {
                    // Starts at -1, so a field with no items and no FMaxLen yields -1. For
                    // example, items "Yes" and "Maybe" yield 5.
                    vLen = -1;
                    try
                    {
                        foreach (var vItm in Items)
                        {
                            var vTxt = StripEmbedded(vItm);
                            if (vLen < vTxt.Length)
                                vLen = vTxt.Length;
                        }
                    }
                    catch (Exception vEx)
                    {
                        MessageService.ErrorMessage(vEx, "TextWidth()");
                    }
                }
            }

            if (vLen > maxLen)
                vLen = maxLen;
            return vLen;
        }

        #region WordWrap

        /// <summary>
        /// Returns text of 80 characters or fewer unchanged; longer text is rebuilt from the
        /// elements of txt.ToList(), each wrapped by WrappedText.
        /// </summary>
        private static string WordWrapText(string txt)
        {
            if (txt.Length <= 80) return txt;

            var vLines = txt.ToList();
            txt = "";
            foreach (var vLn in vLines)
            {
                // Only the first piece is preceded by a CRLF, and ResolveTemplateFields removes
                // leading CR and LF characters after calling this.
                if (txt == "")
                    txt += "\r\n";
                txt += WrappedText(vLn);
            }
            return txt;
        }

        /// <summary>
        /// Wraps str at 80 columns without splitting inside a "{FLD:...}" embed. Spaces between a
        /// marker and its closing brace become char 1 before WrapText runs, and are then changed
        /// back to spaces.
        /// </summary>
        private static string WrappedText(string str)
        {
            const int maxCol = 80;

            int vEmbed;
            string vRet = str;
            string vStr = "";
            int endx = 0;
            do
            {
                // Each pass looks for the next marker in the text still left to scan; text that
                // has been handled moves from vRet to vStr.
                vEmbed = vRet.IndexOf("{FLD:", StringComparison.Ordinal);
                // brkt is the offset of "}" measured from the embed start.
                int brkt = vEmbed >= 0 ? vRet.Substring(vEmbed).IndexOf("}", StringComparison.Ordinal) : 0;
                if (brkt > 0)
                {
                    // endx marks where the next marker starts, or the end of the text when there
                    // is none, and decides whether this embed's closing brace belongs to it.
                    endx = vRet.Substring(vEmbed + "{FLD:".Length).IndexOf("{FLD:", StringComparison.Ordinal);
                    if (endx < 0) endx = vRet.Length;
                    else endx = vEmbed + "{FLD:".Length + endx - 1;
                }

                // A marker with no closing brace is treated as plain text and ends the scan.
                if (vEmbed >= 0 && brkt < 0) vEmbed = -1;

                if (vEmbed >= 0 && brkt > 0)
                {
                    // The closing brace found lies beyond the next marker, so the text before that
                    // marker is passed on unchanged and the scan starts again there.
                    if (brkt > endx)
                    {
                        vStr += vRet.Substring(0, endx - 1);
                        vRet = vRet.Remove(0, endx - 1);
                    }
                    else
                    {
                        // Spaces inside the embed become char 1, so BreakLine, which breaks only
                        // at whitespace, cannot break the line there.
                        var vStrB = new StringBuilder(vRet);
                        for (int vX = vEmbed + "{FLD:".Length; vX < (vEmbed + brkt); vX++)
                            if (vRet[vX] == ' ')
                                vStrB[vX] = (char)1;
                            else
                                vStrB[vX] = vRet[vX];
                        vRet = vStrB.ToString();
                        // Moves past the closing brace, so the embed and the text before it go to
                        // vStr as one piece.
                        vEmbed += brkt + 1;
                        vStr += vRet.Substring(0, vEmbed);
                        vRet = vRet.Remove(0, vEmbed);
                    }
                }
            } while (vEmbed >= 0);


            vStr += vRet;
            // Wrapping runs once over the whole reassembled text, after every embed has been
            // protected.
            vStr = WrapText(vStr, maxCol);
            vStr = MFunctions.Xlate(vStr, (char)1 + "", " ");
            return vStr;
        }

        /// <summary>
        /// Splits line at CRLF and wraps each paragraph to maxColumnSize with BreakLine, ending
        /// every output line with CRLF. A limit below 1 returns the input unchanged, and an empty
        /// input returns a single CRLF.
        /// </summary>
        private static string WrapText(string line, int maxColumnSize = 80)
        {
            var vStr = new StringBuilder();
            if (maxColumnSize < 1)
                return line;

            int start = 0;
            int index;
            for (; start < line.Length; start = index)
            {
                int vCrLf = line.IndexOf("\r\n", start, StringComparison.Ordinal);
                // With no further CRLF, the paragraph runs to the end of the text; otherwise the
                // next paragraph starts just after the CRLF.
                index = vCrLf == -1 ? vCrLf = line.Length : vCrLf + "\r\n".Length;

                // An empty paragraph, made by two CRLFs in a row, is written out as a bare CRLF.
                if (vCrLf > start)
                    do
                    {
                        int max = vCrLf - start;
                        // Only paragraphs longer than the limit are broken. For example, a
                        // 100-character paragraph with limit 80 is cut at the last whitespace
                        // before column 80.
                        if (max > maxColumnSize)
                            max = BreakLine(line, start, maxColumnSize);
                        vStr.Append(line, start, max);
                        vStr.Append("\r\n");
                        start += max;

                        // Skips the whitespace left at the break, so the next output line does not
                        // start with a space.
                        while (start < vCrLf && Char.IsWhiteSpace(line[start]))
                            start++;
                    } while (vCrLf > start);
                else
                    vStr.Append("\r\n");
            }
            if (line.Length == 0)
                vStr.Append("\r\n");
            return vStr.ToString();
        }

        #endregion

        /// <summary>
        /// Replaces every "{FLD:...}" embed in text. A "{FLD:`" embed carries a selected-control
        /// number, and is replaced by that control's text from the first dialog entry that reports
        /// a selection. Other embeds are removed, and with hidden set an unmatched selected embed
        /// is put back. Leading CR and LF characters are trimmed from the result.
        /// </summary>
        public static string ResolveTemplateFields(string text, bool autoWrap, bool hidden = false, bool includeEmbedded = false)
        {
            int vEmb;
            var vRet = text;
            // vEmbs is a shadow copy that is edited in step with vRet, but inserted text appears
            // in it as 'x' characters. Searching vEmbs therefore never finds a "{FLD:" marker
            // inside inserted control text, and offsets stay the same in both copies.
            var vEmbs = text;

            do
            {
                string vU;
                vEmb = vEmbs.IndexOf("{FLD:", StringComparison.Ordinal);
                // In a do-while, continue jumps to the loop condition, so no further marker ends
                // the loop.
                if (vEmb < 0)
                    continue;

                // if "{FLD:`", will be a selected editor text field
                int vSecMsg = 0;
                // A backtick after the marker introduces a five-character control number.
                // FIELD_ID_LEN characters are then removed from both copies, so the remaining
                // embed holds only the field name.
                if (vEmbs.Substring(vEmb + "{FLD:".Length, 1) == "`")
                {
                    vSecMsg = vEmbs.Substring(vEmb + "{FLD:".Length + 1, 5).ToIntDef();
                    vEmbs = vEmbs.Remove(vEmb + "{FLD:".Length, TConst.FIELD_ID_LEN);
                    vRet = vRet.Remove(vEmb + "{FLD:".Length, TConst.FIELD_ID_LEN);
                }

                // Strip off embed
                int vEnd = vEmbs.Substring(vEmb + "{FLD:".Length).IndexOf("}", StringComparison.Ordinal);

                string vSrcData = "";

                // vEnd is the offset of "}" after the marker. For example, in "A{FLD:NAME}B" vEmb
                // is 1 and the offset is 4, so vLen is 4, vSrcData is "NAME", and ten characters
                // are removed, leaving "AB".
                if (vEnd > 0)
                {
                    vEnd += vEmb + "{FLD:".Length - 1;
                    int vLen = vEnd - vEmb - "{FLD:".Length + 1;
                    vSrcData = vEmbs.Substring(vEmb + "{FLD:".Length, vLen);
                    vEmbs = vEmbs.Remove(vEmb, vLen + "{FLD:".Length + 1);
                    vRet = vRet.Remove(vEmb, vLen + "{FLD:".Length + 1);
                }
                else
                {
                    // With no closing brace, or an empty name, only the five-character marker is
                    // removed, and the text after it stays in place.
                    vEmbs = vEmbs.Remove(vEmb, "{FLD:".Length);
                    vRet = vRet.Remove(vEmb, "{FLD:".Length);
                }

                // An embed without a control number, or whose number is not positive, is removed
                // and gets no replacement.
                if (vSecMsg > 0)
                {
                    // Resolve a Single Selected editor field embed
                    bool vSel = false;
                    // Each entry is asked in turn and can add its text at the same position; the
                    // loop stops at the first entry whose GetControlText sets vSel.
                    foreach (var vEntry in UDlgEntries)
                    {
                        if (vEntry != null)
                        {
                            vU = vEntry.GetControlText(vSecMsg, false, ref vSel, autoWrap, includeEmbedded ? vSrcData : "");
                            var vFld = GetTemplateField(vSrcData, false);
                            // Year and year-month controls store extra data after a ':', and only
                            // the part before the first ':' goes into the text.
                            if (vFld != null && InDateComboTypes(vFld.FDateType))
                                vU = vU.Piece(":", 1);
                            if (vU != "")
                            {
                                // The same length is inserted into both copies, with 'x'
                                // characters in the shadow copy, so later offsets stay aligned.
                                vEmbs = vEmbs.Insert(vEmb, new string('x', vU.Length));
                                vRet = vRet.Insert(vEmb, vU);
                                vEmb += vU.Length;
                            }
                        }
                        if (vSel) break;
                    }
                    // When no entry selected the control, hidden mode puts back "{FLD:name}",
                    // without the control number, so the embed can be resolved again later.
                    if (hidden && !vSel && vSrcData != "")
                    {
                        vU = "{FLD:" + vSrcData + "}";
                        if (vU != "")
                        {
                            vEmbs = vEmbs.Insert(vEmb, new string('x', vU.Length));
                            vRet = vRet.Insert(vEmb, vU);
                            vEmb += vU.Length;
                        }
                    }
                }
            } while (vEmb >= 0);

            // autoWrap false means the text is wrapped here at 80 columns; when it is true,
            // GetControlText is given the flag instead.
            if (!autoWrap)
                vRet = WordWrapText(vRet);

            char[] vCr = {'\r', '\n'};
            // Removes the leading CRLF that WordWrapText adds, and any other leading line breaks.
            vRet = vRet.TrimStart(vCr);

            return vRet;
        }

        /// <summary>
        /// Returns the cached field whose FID (when byIEN) or name equals fld. Otherwise it loads
        /// the definition from TemplateRepo and builds a field, which caches itself. It returns
        /// null when the loaded data has fewer than two rows.
        /// </summary>
        public static TemplateField GetTemplateField(string fld, bool byIEN)
        {
            var vTmplFld = FTmplFlds.FirstOrDefault(tmplFld => (byIEN && tmplFld.FID == fld) || (!byIEN && tmplFld.FFldName == fld));
            if (vTmplFld == null)
            {
                List<string> vData;

                if (byIEN)
                    vData = Model.Repository.TemplateRepo.LoadTemplateFieldByIEN(fld);
                else
                    vData = Model.Repository.TemplateRepo.LoadTemplateField(fld);

                // Two rows, the ID and the settings, are the least the constructor needs to parse
                // a definition.
                if (vData.Count > 1)
                    vTmplFld = new TemplateField(vData);
            }
            return vTmplFld;
        }

        /// <summary>
        /// An unknown code yields default(TemplateFieldType), since FirstOrDefault finds no
        /// matching row.
        /// </summary>
        private TemplateFieldType TemplateFieldCode2Field(string code)
        {
            return
                (from typeCode in _templateFieldTypeCodes
                 where code == typeCode.Code select typeCode.Type).FirstOrDefault();
        }

        /// <summary>
        /// An unknown code yields default(TmplFldDateType), the same way as the field-type lookup.
        /// </summary>
        private TmplFldDateType TemplateDateCode2DateType(string code)
        {
            return
                (from typeCode in _templateFieldDateCodes
                 where code == typeCode.Code select typeCode.Type).FirstOrDefault();
        }

        /// <summary>
        /// Removes every "{FLD:...}" embed from value; null gives "". embPos is the next embed's
        /// offset from vRpOff, where the text after the last removed embed starts.
        /// </summary>
        public static string StripEmbedded(string value)
        {
            if (value == null) return "";
            var vRet = value;
            int embPos = vRet.IndexOf("{FLD:", StringComparison.Ordinal);
            int vRpOff = 0;
            while (embPos >= 0)
            {
                // The offset of the closing brace is counted from just after the marker, so a
                // brace directly after "{FLD:" gives 0, which ends the loop and leaves that embed
                // in place.
                int brkt = vRet.Substring(vRpOff + embPos + "{FLD:".Length).IndexOf("}", StringComparison.Ordinal);
                if (brkt > 0)
                {
                    // Removes the marker, the name and the closing brace together.
                    vRet = vRet.Remove(embPos + vRpOff, "{FLD:".Length + brkt + "}".Length);
                    vRpOff += embPos;
                    embPos = vRet.Substring(vRpOff).IndexOf("{FLD:", StringComparison.Ordinal);
                }
                else embPos = -1;
            }
            return vRet;
        }

        private static bool InTemplateFieldType(IEnumerable<TemplateFieldType> types, TemplateFieldType value)
        {
            return (types.Any(tt => tt == value));
        }

        /// <summary>
        /// True for the three date types that are shown as a TvcDateCombo.
        /// </summary>
        private static bool InDateComboTypes(TmplFldDateType value)
        {
            return (DateComboTypes.Any(tt => tt == value));
        }

        #region Create Dialog

        /// <summary>
        /// The entry set by the latest CreateDialogControls call; the font and indent helpers read
        /// it.
        /// </summary>
        private TemplateDialogEntry Entry
        {
            get { return _entry; }
        }

        /// <summary>
        /// Uses the font's point size as the width of one character and caches it until
        /// CreateDialogControls resets the cache to -1.
        /// </summary>
        private int FontWidth()
        {
            if (_fntW < 0)
                _fntW = (int)Entry.FFont.SizeInPoints;
            return _fntW;
        }

        /// <summary>
        /// Caches the entry font's line height in pixels, with the same -1 reset as FontWidth.
        /// </summary>
        private int FontHeight()
        {
            if (_fntH < 0)
                _fntH = Entry.FFont.Height;
            return _fntH;
        }

        /// <summary>
        /// Records one indent per control in Entry.FIndents, but only when the field has an indent
        /// or padding. Num is the pixel indent and the padding joined by '^'; for example, FIndent
        /// 2, a 9-point font and FPad 3 give "18^3".
        /// </summary>
        private void UpdateIndents(Control control)
        {
            if (FIndent > 0 || FPad > 0)
            {
                var vInd = Entry.FIndents.FirstOrDefault(ct => ct.Control == control);
                // A control that already has an indent record is not added again.
                if (vInd == null)
                {
                    vInd = new TemplateDialogEntry.IndentClass { Control = control, Num = (FIndent * FontWidth()) + "^" + FPad };
                    Entry.FIndents.Add(vInd);
                }
            }
        }

        /// <summary>
        /// Builds the control or controls for this field on entry's panel, each disabled, tagged
        /// with ctrlID and wired to the entry's change handler. Each control is inserted into
        /// Entry.FControls at the position after index, and index is raised by one for each, so the
        /// caller can go on at the returned position.
        /// </summary>
        public void CreateDialogControls(TemplateDialogEntry entry, ref int index, int ctrlID)
        {
            // Must be set first, because every Entry, FontWidth and FontHeight call below reads
            // it.
            _entry = entry;

            // Inactive fields and fields of unknown type add no controls and leave index
            // unchanged.
            if (FInactive || FldType == TemplateFieldType.DftUnknown) return;
            _fntW = -1;
            _fntH = -1;
            Control vCtrl = null;
            const int spinWidth = 20, spinHeight = 10;
            switch (FldType)
            {
                case TemplateFieldType.DftEditBox:
                    var vEdt = new TextBox
                    {
                        Parent = Entry.FPanel,
                        BorderStyle = BorderStyle.Fixed3D,
                        Width = FontWidth() * TextWidth(),
                        MaxLength = (FTextLen > 0 ? FTextLen : FMaxLen),
                        Text = EditDefault,
                        Enabled = false,
                        Tag = ctrlID
                    };
                    // Any text change is reported to the entry through DoChange.
                    vEdt.TextChanged += Entry.DoChange;
                    vCtrl = vEdt;
                    break;
                case TemplateFieldType.DftComboBox:
                    var vCbx = new TvcComboBox
                    {
                        Parent = Entry.FPanel,
                        TemplateField = true
                    };
                    // FTextLen limits typing only when it is set, and the drop-down items come
                    // from Items with embeds stripped.
                    if (FTextLen > 0)
                        vCbx.MaxLength = FTextLen;

                    foreach (string item in Items)
                        vCbx.Items.Add(StripEmbedded(item));

                    vCbx.SelectedText = StripEmbedded(FItemDefault);
                    vCbx.Tag = ctrlID;
                    vCbx.Enabled = false;
                    vCbx.Click += Entry.DoChange;
                    // A list of more than 12 items scrolls, so the width gets room for a scroll
                    // bar and the drop-down shows 12 rows.
                    if (vCbx.Items.Count > 12)
                    {
                        vCbx.Width = (FontWidth() * TextWidth()) + spinWidth;
                        vCbx.MaxDropDownItems = 12;
                    }
                    else
                    {
                        vCbx.Width = FontWidth() * TextWidth();
                        vCbx.MaxDropDownItems = Math.Max(vCbx.Items.Count, 1);
                    }
                    vCtrl = vCbx;
                    break;
                case TemplateFieldType.DftButton:
                    // The button is twice the text width and a little taller than one line; its
                    // items are the choices it offers, with embeds stripped.
                    var vBtn = new TemplateFieldButton
                    {
                        Parent = Entry.FPanel,
                        Text = StripEmbedded(FItemDefault),
                        Height = FontHeight() + 8,
                        Width = FontWidth() * TextWidth() * 2,
                        Tag = ctrlID,
                        Enabled = false,
                        OnChange = Entry.DoChange
                    };
                    foreach (string item in Items)
                        vBtn.Items.Add(StripEmbedded(item));
                    // Without a default the button shows its first item, embeds stripped.
                    if (vBtn.Text == "" && vBtn.Items.Count > 0)
                        vBtn.Text = vBtn.Items[0];
                    vCtrl = vBtn;
                    break;
                case TemplateFieldType.DftCheckBoxes:
                case TemplateFieldType.DftRadioButtons:
                    // Each radio field gets its own group number, so buttons from different fields
                    // do not uncheck each other.
                    if (FldType == TemplateFieldType.DftRadioButtons)
                        URadioGroupIndex++;

                    var vItems = new List<string>();
                    try
                    {
                        // One check box is made per item; each is inserted into FControls on its
                        // own, and vCtrl stays null, so the common insertion at the end is
                        // skipped.
                        vItems.AddRange(Items.Select(StripEmbedded));
                        for (int i = 0; i < vItems.Count; i++)
                        {
                            var vChk = new TvcCheckBox
                            {
                                Parent = Entry.FPanel,
                                Text = vItems[i],
                                TextAlign = ContentAlignment.MiddleRight,
                                ThreeState = false,
                                Enabled = false,
                                CheckState = CheckState.Unchecked,
                                Font = Entry.FFont
                            };

                            vChk.Width = FontWidth() * (vChk.Text.Length + 3);
                            if (FldType == TemplateFieldType.DftRadioButtons)
                            {
                                vChk.GroupIndex = URadioGroupIndex;
                                vChk.RadioStyle = true;
                            }

                            // An item that matches the default, once embeds are stripped from
                            // both, starts checked; with no default, no item matches unless an
                            // item is empty too.
                            if (vItems[i] == StripEmbedded(FItemDefault))
                                vChk.Checked = true;
                            vChk.Tag = ctrlID;

                            // "NL" in StringData marks the box to be laid out on a new line.
                            if (FSepLines && InTemplateFieldType(_sepLinesTypes, FldType))
                                vChk.StringData = "NL";

                            vChk.Click += Entry.DoChange;

                            index++;
                            var vLblCls = new TemplateDialogEntry.ControlsClass("", vChk);
                            try
                            {
                                Entry.FControls.Insert(index, vLblCls);
                            }
                            catch (Exception VEx)
                            {
                                MessageService.ErrorMessage("CreateDialogControls: CB RB", VEx);
                            }
                            // Only the first box gets the field's indent, unless SepLines gives
                            // every box its own line and indent.
                            if (i == 0 || FSepLines)
                                UpdateIndents(vChk);
                        }
                    }
                    catch (Exception VEx)
                    {
                        MessageService.ErrorMessage(VEx, "CreateDialogControls()");
                    }
                    break;
                case TemplateFieldType.DftDate:
                    // An empty default gives FMDate 0; any other default string is converted by
                    // FMDateStrToFMDate.
                    var vFmDate = EditDefault == "" ? 0 : DateFunctions.FMDateStrToFMDate(EditDefault);
                    // DtCombo shows day, month and the button, DtYearMonth shows month and year,
                    // and DtYear shows only the year.
                    if (InDateComboTypes(FDateType))
                    {
                        var vDtCbx = new TvcDateCombo
                        {
                            Parent = Entry.FPanel,
                            Tag = ctrlID,
                            IncludeBtn = FDateType == TmplFldDateType.DtCombo,
                            IncludeDay = FDateType == TmplFldDateType.DtCombo,
                            IncludeMonth = FDateType != TmplFldDateType.DtYear,
                            FMDate = vFmDate,
                            Enabled = false,
                            TemplateField = true,
                            BorderStyle = BorderStyle.None
                        };

                        vDtCbx.TextChanged += Entry.DoChange;
                        vCtrl = vDtCbx;
                    }
                    else
                    {
                        var vDateBox = new TvcDateBox
                        {
                            Parent = Entry.FPanel,
                            Tag = ctrlID,
                            DateOnly = FDateType == TmplFldDateType.DtDate,
                            RequireTime = FDateType == TmplFldDateType.DtDateReqTime,
                            TemplateField = true,
                            Enabled = false,
                            FMDateTime = vFmDate
                        };

                        // A date-only box is 12 character widths wide, and a date-and-time box is
                        // 17.
                        vDateBox.Width = FontWidth() * (FDateType == TmplFldDateType.DtDate ? 12 : 17);
                        vDateBox.BorderStyle = BorderStyle.Fixed3D;
                        vDateBox.TextChanged += Entry.DoChange;
                        vCtrl = vDateBox;
                    }
                    break;
                case TemplateFieldType.DftNumber:
                    // The spinner sits in a panel, and the panel carries the Tag and is the
                    // control registered with the entry.
                    var vSpnPnl = new Panel
                    {
                        Parent = Entry.FPanel,
                        Enabled = false,
                        Tag = ctrlID
                    };
                    // NumericUpDown requires Value to lie between Minimum and Maximum, so
                    // EditDefault must parse into the stored min and max range; the increment is
                    // raised to at least 1.
                    var vSpn = new NumericUpDown
                    {
                        Parent = vSpnPnl,
                        Minimum = FMinVal,
                        Maximum = FMaxVal,
                        Increment = Math.Max(FIncrement, 1),
                        ThousandsSeparator = false,
                        TextAlign = HorizontalAlignment.Right,
                        BorderStyle = BorderStyle.Fixed3D,
                        Width = FontWidth() * 10,
                        Value = EditDefault.ToIntDef()
                    };

                    vSpn.TextChanged += Entry.UpDownChange;
                    // The panel is taller than the spinner by spinHeight and exactly as wide.
                    vSpnPnl.Height = vSpn.Height + spinHeight;
                    vSpnPnl.Width = vSpn.Width;
                    vCtrl = vSpnPnl;
                    break;
                case TemplateFieldType.DftHyperlink:
                case TemplateFieldType.DftText:
                    // A hyperlink uses a WebLabel, and display text uses a plain FieldLabel;
                    // SepLines is passed on through Exclude.
                    var vFldLbl = FldType == TemplateFieldType.DftHyperlink ? (FieldLabel) new WebLabel() : new FieldLabel();
                    vFldLbl.Parent = Entry.FPanel;
                    vFldLbl.AutoSize = true;
                    vFldLbl.Exclude = FSepLines;
                    vFldLbl.Enabled = false;
                    // The link text is the stripped EditDefault when there is one, otherwise the
                    // URL.
                    if (FldType == TemplateFieldType.DftHyperlink)
                        vFldLbl.Text = (EditDefault != "" ? StripEmbedded(EditDefault) : URL);
                    else
                    {
                        var vTxt = "";
                        foreach (var item in Items)
                            vTxt += StripEmbedded(item) + "\r\n";
                        // The items are joined with CRLF; Trim then removes the trailing break and
                        // any whitespace at either end.
                        if (vTxt.EndsWith("\r\n"))
                            vTxt = vTxt.Trim();
                        vFldLbl.Text = vTxt;
                    }
                    if (vFldLbl is WebLabel)
                        ((WebLabel)vFldLbl).Init(URL);
                    vFldLbl.Tag = ctrlID;
                    vCtrl = vFldLbl;
                    break;
                case TemplateFieldType.DftWP:
                    // Width is FMaxLen character widths, at least 5, and height is FTextLen rows
                    // bounded by 2 and MAX_TFWP_LINES; the lines are the raw items, embeds
                    // included.
                    var vWP = new RichTextBox
                    {
                        Parent = Entry.FPanel,
                        Tag = ctrlID,
                        BorderStyle = BorderStyle.Fixed3D,
                        Width = FontWidth() * Math.Max(FMaxLen, 5),
                        Height = (FontHeight() * Utility.EnforceRange(FTextLen, 2, MAX_TFWP_LINES)) + spinHeight,
                        ScrollBars = RichTextBoxScrollBars.ForcedVertical,
                        Enabled = false,
                        Lines = Items.ToArray()
                    };
                    vWP.TextChanged += Entry.DoChange;
                    vCtrl = vWP;
                    break;
            }
            // Every single-control type ends here; check-box and radio fields already inserted
            // their own controls.
            if (vCtrl != null)
            {
                // Raising index before the insert places the control after the position passed in
                // and gives the caller the new last position.
                index++;
                var vLblCls = new TemplateDialogEntry.ControlsClass("", vCtrl);
                try
                {
                    Entry.FControls.Insert(index, vLblCls);
                }
                catch (Exception VEx)
                {
                    MessageService.ErrorMessage("CreateDialogControls: AtEnd ", VEx);
                }
                UpdateIndents(vCtrl);
            }
        }

        #endregion

        /// <summary>
        /// Measures txt in font, constrained to width and one line height, with
        /// TextRenderer.MeasureText, and returns the measured width in pixels.
        /// </summary>
        private static int NumCharsFitInWidth(System.Drawing.Font font, string txt, int width)
        {
            var constrainedSize = new System.Drawing.Size(width, font.Height);
            var resultSize = TextRenderer.MeasureText(txt, font, constrainedSize);
            return resultSize.Width;
        }
    }
}
