/*
 * Shows a boilerplate template as a WinForms panel of check boxes and text panels inside a WPF
 * dialog, then reads back the text of the selected entries. Execute inserts field IDs, splits the
 * joined template text at each "^@@^" marker, records each entry's start, length and dialog
 * properties in FIndex, and calls BuildAllControls. BuildAllControls walks FIndex in order and
 * lets BuildCB create, refresh, move or remove each entry's control, hiding a child when its
 * parent's check box is unchecked. A check box click sets FRepaintBuild, and the next layout
 * update rebuilds. GetText resolves the text of the selected entries in index order. The static
 * Templates list, filled through ExpandTemplate and AddTemplate from the repository, is shared by
 * every instance and cleared by each Execute.
 */
using NORVOTRO.Base;
using NORVOTRO.Templates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NORVOTRO.Util;
using System.Windows.Controls;
using System.Drawing;
using System.Collections;
using MSC.VC.Common.Service.Message;
using NORVOTRO.Templates;
using MSC.VC.Common;
using NORVOTRO.Util;
using NORVOTRO.Model;
using MSC.VC.Controls;

namespace NORVOTRO.View
{
    /// <summary>
    /// TemplateView.xaml 的互動邏輯
    /// </summary>
    public partial class TemplateView : BaseDialogView
    {
        /// <summary>
        /// Pixels per indent level; also the offset of a check box's text panel to the right of the
        /// check box.
        /// </summary>
        const int INDENT_GAP = 20;
        /// <summary>
        /// Left margin in pixels added before any indent.
        /// </summary>
        const int GAP        =  4;

        /// <summary>
        /// Zero means not computed yet; FMaxPnlWidth fills it on first read.
        /// </summary>
        int       _maxPnlWidth;
        /// <summary>
        /// Scroll position saved by ItemChecked and restored at the end of BuildAllControls.
        /// </summary>
        System.Drawing.Point _fPosition;

        readonly     List<TemplateDialogEntry> _fEntries  = new List<TemplateDialogEntry>();
        /// <summary>
        /// IDs of entries whose text is "&lt;@&gt;"; BuildCB keeps the children of such entries
        /// without looking for a parent control.
        /// </summary>
        readonly     List<string>              _noTextID  = new List<string>();
        /// <summary>
        /// Static, so the list is shared by every TemplateView and cleared at the start of each
        /// Execute.
        /// </summary>
        readonly static  List<Template>         _templates    = new List<Template>();
        /// <summary>
        /// Maps each built entry's 1-based index, which is also its control Tag, to its dialog ID,
        /// so a rebuild can find the existing control for an ID.
        /// </summary>
        readonly     List<BuildIdxClass>       _buildIdx  = new List<BuildIdxClass>();

        List<BuildIdxClass>       FBuildIdx      { get { return _buildIdx;  } }
        bool                      FBuilding      { get;                    set; }
        int                       FCount         { get;                    set; }
        List<TemplateDialogEntry> FEntries       { get { return _fEntries;  } }
        int                       FFirstIndent   { get;                    set; }
        /// <summary>
        /// One piece per entry, "start~length~props^": start and length locate the entry text in
        /// the joined template, and props holds the dialog properties with IDs already suffixed by
        /// CountDlgProps.
        /// </summary>
        string                    FIndex         { get;                    set; }
        /// <summary>
        /// Computed from the panel font size on first read and cached; a zero result is recomputed
        /// on every read.
        /// </summary>
        int                       FMaxPnlWidth   { get { if (_maxPnlWidth == 0) _maxPnlWidth = (int)(MainPanel.Font.Size * TConst.MAX_ENTRY_WIDTH); return _maxPnlWidth; } }
        List<string>              FNoTextID      { get { return _noTextID;  } }
        /// <summary>
        /// Static and set by Execute; when set, BuildCB builds no check boxes and GetText collects
        /// every text panel.
        /// </summary>
        static bool               FOneOnly       { get;                    set; }
        bool                      FRepaintBuild  { get;                    set; }
        int                       FTabPos        { get;                    set; }
        List<string>              FTemplate      { get { return _fTemplate; } set { _fTemplate = value; } }
        public  System.Windows.Forms.Panel  MainPanel   { get; private set; }

        public  static List<Template>  Templates      { get { return _templates; } }

        /// <summary>
        /// These slots are set by AddTemplate; each new active template of a matching type replaces
        /// the one stored before.
        /// </summary>
        static Template RootTemplate            { get; set; }
        static Template MyTemplate              { get; set; }
        static Template TitlesTemplate          { get; set; }
        static Template ConsultsTemplate        { get; set; }
        static Template ProceduresTemplate      { get; set; }
        List<string>    _fTemplate = new List<string>();




        private void InitializeFlowLayoutPanel()
        {
            // MainPanel stays null when the hosted child is not a WinForms Panel.
            MainPanel = (FlowLayoutHost.Child as System.Windows.Forms.Panel);
            if ((MainPanel != null))
            {
                MainPanel.VerticalScroll.Enabled = true;
            }
        }

        public TemplateView()
        {
            InitializeComponent();
            InitializeFlowLayoutPanel();
        }


       /// <summary>
       /// Parses the boilerplate lines into entries and builds their controls. The caller's list is
       /// changed: field IDs are inserted into its lines, it becomes FTemplate, and it is emptied
       /// when no entry is found. Returns false on every path; errors are reported through
       /// MessageService rather than thrown.
       /// </summary>
       public bool Execute(List<string> boilerplate, string captionText, bool previewMode = false)
        {
            // Clearing both lists here drops templates and dialog entries left by an earlier
            // Execute before new field IDs and entries are created.
            Templates.Clear();
            TemplateField.UDlgEntries.Clear();
            try
            {
                var dlgIDCounts = new List<IDCount>();

                if (previewMode)
                  Height = 240;

                Title      = captionText;
                // Must run before FTemplate is joined into tx, since the inserted IDs shift every
                // offset later recorded in FIndex.
                AssignFieldIDs(ref boilerplate);
                FTemplate  = boilerplate;
                FIndex     = "";
                string tx  =  FTemplate.ToStr();
                // FOneOnly is set when PieceCount finds exactly one "^@@^"-delimited piece in the
                // text.
                FOneOnly   = (tx.PieceCount("^@@^") == 1);
                FCount     = 0;
                // Starts high so the first entry's indent always becomes the minimum; BuildCB
                // subtracts it so the least indented entry sits at level 0.
                FFirstIndent = 99999;
                // cnt is the offset in the full joined text at which the remaining tx begins.
                int cnt    =  0;
                int ix;

                do 
                {
                    ix  = tx.IndexOf("^@@^",StringComparison.Ordinal);

                    // A marker at position 0 is never counted and the loop stops there, since it
                    // goes on only while ix > 0.
                    if(ix >  0)
                    {
                        // When "^@=" is found past position 0, the entry text is tx up to jx and
                        // its properties lie between "^@=" and the marker.
                        int jx  = tx.IndexOf("^@=",StringComparison.Ordinal);
                        string p;
                        if(jx > 0)
                        {
                            p   = tx.Substring(jx + "^@=".Length, ix - jx - "^@=".Length);
                            // Entries must be counted in text order so a parent ID is registered
                            // before its children look up its count.
                            CountDlgProps(ref p, ref dlgIDCounts);
                        }
                        else        
                        {
                            p   = "";
                            // With no properties the entry text runs up to the marker.
                            jx  = ix;
                        }
                
                        FCount++;
                        // Example: tx "Hello^@=X^@@^World^@@^" gives ix 9, jx 5, p "X" and the
                        // piece "0~5~X^"; cnt becomes 13 and tx "World^@@^", which has no "^@=",
                        // so jx = ix = 5 and the piece is "13~5~^".
                        FIndex     += cnt.ToString() +"~"+jx.ToString() +"~"+p+"^";
                        cnt        += (ix + "^@@^".Length);
                        // Piece 5 of the properties is the indent level; missing or non-numeric
                        // gives 0.
                        int indent  = p.Piece(";",5).ToIntDef(0);
                
                        if (FFirstIndent > indent)
                            FFirstIndent = indent;
                    }

                    // Drops the processed entry and its marker so the next IndexOf finds the next
                    // entry.
                    if (ix > 0)
                        tx = tx.Remove(0, ix + "^@@^".Length);

                }while(ix > 0);

                // With no entry found no controls are built and the caller's list is emptied.
                if (FCount > 0)
                {
                    BuildAllControls();
                }
                else
                    boilerplate.Clear();
            }
            catch (Exception excp)
            {
                MessageService.ErrorMessage("Template Error", excp, "Execute()");
            }

            return false;
        }

        /// <summary>
        /// Returns the template whose ID is piece 1 of dataString, reusing a listed one unless the
        /// ID is empty or "0", which always yield a new Template. A new active template of type
        /// TtRoot, TtMyRoot, TtTitles, TtConsults or TtProcedures is also stored in the matching
        /// static slot. When owner is given, the result is added as its child whether reused or
        /// new.
        /// </summary>
        private static Template AddTemplate(string dataString, Template owner = null)
        {
            Template result = null;
            string id = dataString.Piece("^", 1);

            if ((id != "") && (id != "0"))
            {
                result = Templates.FirstOrDefault(tid => tid.FID == id);
            }

            if (result == null)
            {
                result = new Template(dataString) { FID = id, Parent = owner };
                Templates.Add(result);

                if (result.FActive)
                    switch (result.FRealType)
                    {
                        case TemplateType.TtRoot:
                                RootTemplate = result;
                                break;
                        case TemplateType.TtMyRoot:
                                MyTemplate = result;
                                break;
                        case TemplateType.TtTitles:
                                TitlesTemplate = result;
                                break;
                        case TemplateType.TtConsults:
                                ConsultsTemplate = result;
                                break;
                        case TemplateType.TtProcedures:
                                ProceduresTemplate = result;
                                break;
                    }
            }

            if (owner != null)
                owner.AddChild(result);

            return result;
        }

        /// <summary>
        /// Loads a template's children once. They are fetched from the repository only when
        /// FChildren is nonzero; FExpanded is set even when the fetch fails, so later calls return
        /// at once instead of fetching again. Afterwards the current ItemIENs result is saved in
        /// FBkup.
        /// </summary>
        public static void ExpandTemplate(Template template)
        {
            if (template.FExpanded)
                return;

            if (template.FChildren != 0)
            {
                try
                {
                    var kids = Model.Repository.TemplateRepo.GetTemplateChildren(template.FID);
                    foreach (var kidDataString in kids)
                    {
                        AddTemplate(kidDataString, template);
                    }
                }
                catch (Exception excp)
                {
                    MessageService.ErrorMessage("Template Error", excp, "ExpandTemplate()");
                }
            }
            template.FExpanded = true;

            template.FBkup.BItemIENs = template.ItemIENs();
            template.FBkup.SavedItemIENs = true;
        }

        /// <summary>
        /// Attaches dialog properties to an entry's text as "^@=props^@@^", replacing an existing
        /// trailer, but only while TMShared.GettingDialogText is set. Empty text becomes
        /// "&lt;@&gt;", the placeholder BuildCB treats as an entry with no text. Example:
        /// "abc^@=old^@@^" with "new" gives jx 3 and ix 9, removes 10 characters and inserts to
        /// give "abc^@=new^@@^".
        /// </summary>
        public static string DlgText(string list, string dlgProps)
        {
            string result = list;

            if (!TMShared.GettingDialogText)
                return result;

            if (result == "")
                    result  = "<@>";

            var jx = result.IndexOf("^@=",  StringComparison.Ordinal);
            var ix = result.IndexOf("^@@^", StringComparison.Ordinal);
            // Both markers must lie past position 0; otherwise the trailer is appended at the end.
            if((jx > 0) && (ix > 0))
                    result = result.Remove(jx,ix-jx + "^@@^".Length);
            else                            
                    jx     = result.Length;

            result = result.Insert(jx,"^@="+dlgProps+"^@@^");

            return result;
        }

         /// <summary>
         /// Appends an occurrence suffix to id: the first time an ID is seen it becomes "ID.0" and
         /// is registered with Count 0; each later occurrence increments Count, giving "ID.1",
         /// "ID.2" and so on.
         /// </summary>
         static void IncDlgID(ref string id, ref List<IDCount> dlgIDCounts)
        {
            // A ref parameter cannot be used inside a lambda, so the value is copied to a local
            // first.
            var lid = id;
            var idCount = dlgIDCounts.Find(type => type.ID == lid);
            if (idCount != null)
            {
                    idCount.Count++;
                    id += "." + idCount.Count.ToString();
            }
            else
            {
                    idCount = new IDCount();
                    idCount.ID = id;
                    dlgIDCounts.Add(idCount);
                    id += ".0";
            }
        }

        /// <summary>
        /// Makes the IDs in a properties string unique by occurrence: piece 3, the entry's own ID,
        /// goes through IncDlgID, and piece 4, its parent ID, gets that ID's current count, linking
        /// a child to the most recent earlier entry with that ID. The parent ID must already be
        /// registered by an earlier entry for its lookup to find a count.
        /// </summary>
        static void CountDlgProps(ref string dlgProps, ref List<IDCount> dlgIDCounts)
        {
                string t = dlgProps.Piece(";", 3);
                string p = dlgProps.Piece(";", 4);
                if (p != "")
                {
                    var pid1 = p;    
                    var idCount = dlgIDCounts.Find(type => type.ID == pid1);
                    // Example: after two entries with ID "A", now "A.0" and "A.1", a child whose
                    // parent is "A" gets "A.1".
                    p = p + "." + idCount.Count.ToString();
                }

                // The own ID is counted after the parent lookup, so the parent count read above is
                // not affected by this entry.
                if (t != "")
                    IncDlgID(ref t, ref dlgIDCounts);

                MFunctions.SetPiece(ref dlgProps, ";", t, 3, 0);
                MFunctions.SetPiece(ref dlgProps, ";", p, 4, 0);
        }

        /// <summary>
        /// Gives every "{FLD:" field without an ID a new one from GetNewFieldID, inserted right
        /// after "{FLD:". A field whose next character is "`" already has an ID and is left alone,
        /// so running this twice on the same text adds nothing. txt.Length is reread each pass
        /// because insertions lengthen the text.
        /// </summary>
        static string AssignFieldIDs(string txt)
        {
            if (txt.IndexOf("{FLD:", StringComparison.Ordinal) == -1)
                return txt;

            int idx = 0;
            // The bound keeps the five-character Substring inside the string.
            while (idx < txt.Length - "{FLD:".Length)
            {
                if (txt.Substring(idx, "{FLD:".Length) == "{FLD:")      // Search for "{FLD:" text
                {
                    idx += "{FLD:".Length;                      // Skip Leading text
                    if (idx < txt.Length)
                        if (txt.Substring(idx, 1) != "`")       // If already has and ID[non text defines lookup]
                        {
                            txt =  txt.Insert(idx, TemplateField.UDlgEntries.GetNewFieldID());  // Add a new ID field beginning with "`" followed by 5 digits and another "`"
                            idx += TConst.FIELD_ID_LEN;                                       // Skip the new text just added
                        }
                }
                idx++;
            }
            return txt;
        }

        /// <summary>
        /// Rewrites each line of the list in place; the list object itself is kept.
        /// </summary>
        static void AssignFieldIDs(ref List<string> sl)
        {
            for (int i = 0; i < sl.Count; i++)
                sl[i] = AssignFieldIDs(sl[i]);
        }

        /// <summary>
        /// The rebuild is deferred: flowLayoutHost_LayoutUpdated sees FRepaintBuild on the next
        /// layout update and calls BuildAllControls.
        /// </summary>
        void ItemChecked(object sender, EventArgs e) // ### Management for user selections from Template
        {
            FRepaintBuild = true;
            InvalidateVisual();
            // Captured now, before the deferred rebuild moves controls, and restored at the end of
            // BuildAllControls.
            _fPosition = MainPanel.AutoScrollPosition;  // To retain after rebuild
        }

        /// <summary>
        /// Lays out every entry top to bottom by calling BuildCB with each FIndex piece in order.
        /// FBuilding blocks re-entry while a build runs and is reset in the finally block.
        /// </summary>
        void BuildAllControls()
        {
            if (FBuilding)
                return;

            FBuilding = true;
            try
            {
                MainPanel.SuspendLayout();

                FTabPos = 0;
                // An empty panel means no control exists yet, so BuildCB skips looking for one to
                // reuse.
                bool firstTime = MainPanel.Controls.Count == 0;
                FNoTextID.Clear();
                // y is the top of the next row; each BuildCB call adds the height of what it
                // placed.
                int y = 4;
                // Scrolling to the top first keeps the Top values set below from being offset by
                // the current scroll.
                MainPanel.VerticalScroll.Value = 0;

                var iCount = FIndex.PieceCount("^");   // See if we didn't get all build pieces (caused by focus field with cursor placement)
                for (int cnt = 1; cnt <= FCount; cnt++)
                {
                    if (cnt <= iCount)
                        BuildCB(FIndex.Piece("^", cnt), cnt, ref y, firstTime); // the last character i the text is "^"
                    else
                        BuildCB("", cnt, ref y, firstTime);                     // New text has been added to the template
                } //for

                // The AutoScrollPosition getter returns negative coordinates while the setter
                // takes positive ones, so Y is made positive before restoring.
                _fPosition.Y = Math.Abs(_fPosition.Y);
                MainPanel.AutoScrollPosition = _fPosition;
                // false skips an immediate layout pass; every position was set directly.
                MainPanel.ResumeLayout(false);
            }
            finally
            {
                FBuilding = false;
            }
        }

        /// <summary>
        /// Fills dest with the resolved text of each selected entry, ordered by build index.
        /// Selected means a checked check box or, in one-only mode, any text panel; display-only
        /// entries are bare panels, so outside one-only mode they are never collected. Errors are
        /// reported, leaving dest with what was added before the failure.
        /// </summary>
        public void GetText(ref List<string> dest, bool includeEmbeddedFields)
        {
            string text = FTemplate.ToStr();
            List<ControlsClass> ca = new List<ControlsClass>();

            dest.Clear();
            try
            {
                string pc;
                foreach (var ctrl in MainPanel.Controls)
                {
                    if (((System.Windows.Forms.Control)ctrl).Tag == null)
                        continue;

                    pc = ((System.Windows.Forms.Control)ctrl).Tag.ToString();
                    // Zero-padding to seven digits makes the ordinal sort follow numeric order:
                    // tags 2 and 10 become "0000002" and "0000010", while unpadded "10" would sort
                    // before "2".
                    pc = new string('0', 7 - pc.Length) + pc;
                    ControlsClass sItem = new ControlsClass(pc, (System.Windows.Forms.Control)ctrl);
                    ca.Add(sItem);
                } //foreach

                var comparer = new TmplComparer();
                ca.Sort(comparer);

                foreach (var cc in ca)
                {
                    bool Collect = false;
                    if (cc.Control is TvcCheckBox && ((TvcCheckBox)cc.Control).Checked)
                        Collect = true;
                    else
                        if (FOneOnly && (cc.Control is System.Windows.Forms.Panel))        // Only one item is allowed
                            Collect = true;                                                // is enabled then it is the only item

                    if (Collect)
                    {
                        // Tag is the entry's 1-based index, which is also its piece number in
                        // FIndex.
                        pc = FIndex.Piece("^", (int)cc.Control.Tag);
                        var textStart = pc.Piece("~", 1).ToIntDef(0);
                        int textLength = pc.Piece("~", 2).ToIntDef(0);
                        // Index 1 of the properties is the flag BuildCB reads as
                        // cbNeedsMeaningfulText, passed here as onOff.
                        bool onOff = (pc.Piece("~", 3).Substring(1, 1) == "1");

                        string s = TemplateField.ResolveTemplateFields(text.Substring(textStart, textLength), false, onOff, includeEmbeddedFields);
                        dest.Add(s);
                    } //if
                } //foreach
            }
            catch (Exception excp)
            {
                MessageService.ErrorMessage("Template Error", excp, "GetText()");
            }
        }

        /// <summary>
        /// FTabPos restarts at 0 each build, so tab order follows placement order, a check box
        /// before its text panel.
        /// </summary>
        void NextTabCtrl(ref System.Windows.Forms.Control ctrl)
        {
            if (ctrl != null)
            {
                FTabPos++;
                ctrl.TabIndex = FTabPos;
            }
        }

        /// <summary>
        /// Creates, refreshes or removes the control for one entry and advances y past it. Entries
        /// whose text is "&lt;@&gt;" get no control; their ID goes into FNoTextID. cbIdx is the
        /// entry's 1-based position and becomes the control's Tag.
        /// </summary>
        void BuildCB(string indexPiece, int cbIdx, ref int y, bool firstTime) // ### Users selection field for templates
        {
            bool RemoveCB;
            bool SkipCBtext;

           int textStart   = indexPiece.Piece("~", 1).ToIntDef(0);
            int textLength  = indexPiece.Piece("~", 2).ToIntDef(0);
            string props    = indexPiece.Piece("~", 3);
            // The first three flags are fixed positions in props: plain (no checkbox), needs
            // meaningful text, and skip line.
            bool displayOnly = (props.Substring(0, 1) == "1");
            bool cbNeedsMeaningfulText = props.Substring(1, 1) == "1";
            bool cbSkipLine = props.Substring(2, 1) == "1";
            byte cbTextIndent = 0;
            // Index 4 is the number of leading line breaks to strip from the entry text.
            if (props.Length >= 5)
                cbTextIndent = (byte)props.Substring(4, 1).ToIntDef(0);

            int GroupID       = props.Piece(";",2).ToIntDef(0);
            string cbID       = props.Piece(";",3);
            string parentID   = props.Piece(";",4);
            // Indent relative to the least indented entry, so the outermost entries sit at level
            // 0.
            int dlgIndent     = props.Piece(";",5).ToIntDef(0) - FFirstIndent;
            System.Windows.Forms.Control newControl = null;
            System.Windows.Forms.Control parentControl = null;

            // A parent control is looked up only when the parent has text; children of a "<@>"
            // parent end up kept.
            if (parentID != "")
                SkipCBtext = FNoTextID.IndexOf(parentID) < 0;
            else
                SkipCBtext = true;

            // See if controls are already on the panel [meaning they get rebuilt]
            foreach (System.Windows.Forms.Control ctrl in MainPanel.Controls)
            {
                if (ctrl.Tag == null)
                    continue;

                var idx = (int)ctrl.Tag;
                BuildIdxClass fnd = FBuildIdx.Find(item => item.Index == idx);
                // f is the control's own dialog ID, from FBuildIdx or, for an unrecorded index,
                // piece 3 of its FIndex properties.
                string f = fnd != null ? fnd.Text : FIndex.Piece("^", idx).Piece("~", 3).Piece(";", 3);

                // On a rebuild an existing control with the same ID is reused instead of created.
                if (!firstTime && newControl == null)
                    if (f == cbID)
                        newControl = ctrl;

                if (SkipCBtext && parentControl == null && parentID != "")
                    if (f == parentID)
                        parentControl = ctrl;

                // Stops once the reused control and, where needed, the parent control are found.
                if(newControl != null && (!SkipCBtext || parentControl != null || parentID == "") )
                    break;
            } // foreach

            // Removed when the parent has text and its control is missing, which carries removal
            // down nested children, or when the parent is an unchecked check box and cbSkipLine is
            // off.
            if (parentID == "")                                 // determine whether to remove the control
                RemoveCB = false;
            else
                if (parentControl != null)
                    if (parentControl is TvcCheckBox && !cbSkipLine)
                        RemoveCB = ((TvcCheckBox)parentControl).Checked == false;
                    else
                        RemoveCB = false;
                else
                    RemoveCB = SkipCBtext;

            if (RemoveCB)
            {
                if (newControl == null)
                    return;

                // The text panel is only hidden; the check box itself is removed below.
                if (newControl is TvcCheckBox && ((TvcCheckBox)newControl).Associate != null)
                    ((TvcCheckBox)newControl).Associate.Hide();

                BuildIdxClass fnd = FBuildIdx.Find(item => item.Index == (int)newControl.Tag);
                // Only a control recorded in FBuildIdx is removed, and its record goes with it, so
                // a later rebuild treats the entry as new.
                if (fnd == null)
                    return;

                MainPanel.Controls.Remove(newControl);
                FBuildIdx.Remove(fnd);
            } //if
            else // Build new or revise existing control
            {
                // The text is cut from the joined template with the offsets recorded by Execute.
                string txtValue = FTemplate.ToStr().Substring(textStart, textLength);
                // Trim removes whitespace at both ends, not only the trailing line break.
                if (txtValue.EndsWith("\r\n"))
                    txtValue = txtValue.Trim();

                while (cbTextIndent > 0)
                {
                    if (txtValue.Substring(0, 2) == "\r\n")
                    {
                        txtValue = txtValue.Remove(0, 2);
                        cbTextIndent--;
                    }
                    else
                        cbTextIndent = 0;
                }

                // "<@>" is the placeholder DlgText writes for empty text.
                if (txtValue != "<@>")
                {
                    if (newControl == null)
                    {
                        // Dialog entries are keyed by "DLG" plus the index, so an entry removed
                        // and rebuilt reuses the one already in UDlgEntries.
                        var eid = "DLG" + cbIdx.ToString();
                        var dlgEntry = TemplateField.UDlgEntries.Find(item => item.FID == eid);

                        if (dlgEntry == null)   //  If dlg props not already entered in fEntries
                        {
                            if (cbNeedsMeaningfulText)
                            {
                                int w = txtValue.IndexOf("\r\n", StringComparison.Ordinal);
                                // Truncation happens only when a line break follows the first
                                // character; single-line text is kept whole.
                                if (w > 0)
                                {
                                    // w is the first line's length. Lines over 70 characters are
                                    // cut before the last space at or before column 71; with no
                                    // space they are cut at 70, and " ..." is appended.
                                    if (w > 70)
                                    {
                                        w = 70;
                                        while (w > 0 && txtValue[w] != ' ')
                                            w--;

                                        if (w == 0)
                                            w = 70;
                                    }

                                    // Example: a 40-character first line gives those 40 characters
                                    // plus " ...", dropping the lines after it.
                                    txtValue = txtValue.Substring(0, (w)) + " ...";
                                }
                            }

                            dlgEntry = TemplateField.UDlgEntries.GetDialogEntry(MainPanel, eid, txtValue);
                            // Lets FEntries drop the entry when it is destroyed.
                            dlgEntry.FOnDestroy = EntryDestroyed;
                            FEntries.Add(dlgEntry);
                        }


                        System.Windows.Forms.Panel p = (dlgEntry.GetPanel(FMaxPnlWidth, MainPanel));
                        p.Show();
                        // Display-only entries and one-only mode use the bare text panel as the
                        // control; otherwise a 15-pixel check box holds the panel as its
                        // Associate.
                        if (!displayOnly && !FOneOnly)
                        {
                            TvcCheckBox cb = new TvcCheckBox();
                            cb.AutoSize         = false;
                            cb.MinimumSize      = new System.Drawing.Size(15, 15);
                            cb.Parent           = MainPanel;
                            cb.Width            = 15;
                            newControl          = cb;
                            ((TvcCheckBox)newControl).Associate = p;

                        }
                        else
                            newControl = p;

                        // Read back as an int by GetText and by the rebuild loop.
                        newControl.Tag  = cbIdx;

                        // Display-only text starts where a check box's text would: with indent 1 a
                        // check box sits at 24 and its text at 44, and display-only text at 44.
                        if (displayOnly)
                            dlgIndent++;

                        newControl.Left = GAP + dlgIndent * INDENT_GAP;

                        var ctl = newControl as TvcCheckBox;
                        if (ctl != null)
                        {
                            p.Left = ctl.Left + INDENT_GAP;  // Indent the panel within the check box
                            // A nonzero group index makes the check box radio-style within that
                            // group, and a click starts the deferred rebuild through ItemChecked.
                            ctl.GroupIndex = GroupID;
                            if (ctl.GroupIndex != 0)
                                ctl.RadioStyle = true;
                            ((System.Windows.Forms.Control)ctl).Click += ItemChecked;
                            ctl.StringData = props;
                        }


                        // The ID is recorded once per index, so repeated rebuilds add no
                        // duplicates.
                        var ok     = FBuildIdx.Any(itm => itm.Index == cbIdx);
                        if (!ok)
                        {                                           // If row not previously accessed [first time]
                            var b  = new BuildIdxClass(FIndex.Piece("^", cbIdx).Piece("~", 3).Piece(";", 3), cbIdx);
                            FBuildIdx.Add(b);
                        }

                    } //if
                    else
                    {
                        if (newControl is TvcCheckBox)
                        {
                            // On a rebuild the entry's field controls are enabled only while its
                            // check box is checked.
                            var eid = "DLG" + cbIdx.ToString();
                            var tmpl = TemplateField.UDlgEntries.Find(item => item.FID == eid);
                            foreach (var cc in tmpl.FControls)
                                SetControl(cc.Control, ((TvcCheckBox)newControl).Checked);
                        } //if
                    } //if

                    // Each placed control moves to the current y, so rows close up when entries
                    // above are removed.
                    newControl.Top = y;
                    NextTabCtrl(ref newControl);
                    if (newControl is TvcCheckBox)
                    {
                        System.Windows.Forms.Control associate = ((TvcCheckBox)newControl).Associate;
                        associate.Top = newControl.Top;
                        NextTabCtrl(ref associate);
                        // The row advances by the text panel's height, not the check box's.
                        y += associate.Height + 1;
                    } //if
                    else
                    {
                        y += newControl.Height + 1;
                    }
                } //if
                else if (FNoTextID.IndexOf(cbID) < 0)
                    FNoTextID.Add(cbID);
            } //if
        }

        /// <summary>
        /// Sets Enabled on a control and all its descendants; null is ignored.
        /// </summary>
        void SetControl(System.Windows.Forms.Control control, bool enabled)
        {
            if (control == null)
                return;

            control.Enabled = enabled;

            foreach (System.Windows.Forms.Control ctrl in control.Controls)
                SetControl(ctrl, enabled);
        }

        /// <summary>
        /// Hooked through FOnDestroy in BuildCB.
        /// </summary>
        void EntryDestroyed(object sender, EventArgs e)
        {
            FEntries.Remove((TemplateDialogEntry)sender);
        }

        /// <summary>
        /// Pairs a control with its zero-padded tag text for sorting in GetText.
        /// </summary>
        class ControlsClass
        {
            public readonly System.Windows.Forms.Control Control;
            public readonly string Text;
            public ControlsClass(string text, System.Windows.Forms.Control ctrl)
            {
                Text = text;
                Control = ctrl;
            }
        }

        class BuildIdxClass
        {
            public readonly string Text;
            public readonly int Index;
            public BuildIdxClass(string text, int indx)
            {
                Text = text;
                Index = indx;
            }

        }

        /// <summary>
        /// Occurrence counter for one dialog ID while Execute parses a template.
        /// </summary>
        class IDCount
        {
            public string ID;
            public int    Count;
        }

        /// <summary>
        /// Null text sorts before any string; other texts compare ordinally, which matches the
        /// zero-padded tags.
        /// </summary>
        class TmplComparer : IComparer<ControlsClass>
        {
            public int Compare(ControlsClass x, ControlsClass y)
            {
                if (x.Text == null)
                {
                    if (y.Text == null)
                        return 0;
                    else
                        return -1;
                }
                else
                    if (y.Text == null)
                        return 1;
                    else
                        return string.Compare(x.Text, y.Text, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// The flag is cleared before rebuilding so a layout update raised during the rebuild does
        /// not start another.
        /// </summary>
        private void flowLayoutHost_LayoutUpdated(object sender, EventArgs e)
        {
            if (FRepaintBuild)
            {
                FRepaintBuild = false;
                BuildAllControls();
            }
        }

        private void Panel_Click(object sender, EventArgs e)
        {

        }

        private void Panel_Validated(object sender, EventArgs e)
        {

        }
    }
}
