/*
 * Shows a Windows Forms lookup dialog that sends an ICD 9 value and a search date to a remote
 * session and lists the SNOMED CT concepts it returns in a grid. Each concept row can be expanded
 * to show its related parent and child concepts. A caller sets the session, search value, default
 * and selected subsets and size, then shows the form. Load applies the size and runs Startup,
 * which fills the subset list and, when a search value was given, searches at once. The subset
 * list filters the grid rows, and Select, double-click or Enter writes the chosen concept into
 * ConceptID, DescriptionID, Description and SearchValue before closing, so the caller reads them
 * afterward.
 */
namespace GalvoZa.SNOMEDCTSearch {
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Data;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;

    using GalvoZa.BMXNet;

    using Infragistics.Win;
    using Infragistics.Win.Misc;
    using Infragistics.Win.UltraWinGrid;
    using Infragistics.Win.UltraWinEditors;

    public class ICD9ToSNOMEDCTLookup : System.Windows.Forms.Form {
        /// <summary>
        /// Session used by RPMSDataTable for every server query; when it is null, Startup skips
        /// loading subsets and the subset list stays disabled.
        /// </summary>
        public RemoteSession _remoteSession;
        private string _strSearchValue;
        private string _strConceptID;
        private string _strDescriptionID;
        private string _strDescription;
        /// <summary>
        /// Subset names the caller wants shown; GetSubset empties this list as it reads it, and its
        /// being non-null (even when empty) limits the list to matches.
        /// </summary>
        private ArrayList _arrDefaultSubset=null;
        /// <summary>
        /// Subset names to preselect, each optionally suffixed ":1" to lock it; GetSubset also
        /// empties this list while reading it.
        /// </summary>
        private ArrayList _arrSelectedSubset=null;
        /// <summary>
        /// Size to apply on Load; a zero width and zero height leave the designer size in place.
        /// </summary>
        private Size _sizeForm;
        /// <summary>
        /// Names of locked subsets that lstSubset_SelectedIndexChanged keeps selected; created in
        /// Startup and filled by GetSubset.
        /// </summary>
        private ArrayList alLocked;
        private System.ComponentModel.IContainer components;
        private Infragistics.Win.Misc.UltraButton ubtnSelect;
        private Infragistics.Win.Misc.UltraButton ubtnCancel;
        private Infragistics.Win.Misc.UltraButton ubtnFindItem;
        private System.Windows.Forms.Label lblSearch;
        private System.Windows.Forms.TextBox txtSearch;
        private System.Windows.Forms.ToolTip ttTableSearch;
        private System.Windows.Forms.Panel pnlSNOMEDResults;
        private Infragistics.Win.UltraWinGrid.UltraGrid ugdSNOMEDResults;
        private Infragistics.Win.Misc.UltraExpandableGroupBox uegbSNOMEDFilters;
        private Infragistics.Win.Misc.UltraExpandableGroupBoxPanel uegbpSNOMEDFilters;
        private Infragistics.Win.UltraWinEditors.UltraDateTimeEditor udteSearchDate;
        private System.Windows.Forms.ListBox lstSubset;
        private System.Windows.Forms.Label lblSubset;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Holds the "AllData" concept table, the "SNOMED" relations table and the "SNOMED"
        /// relation between them; it is kept across searches and bound to the grid, so bands keep
        /// the table names.
        /// </summary>
        private DataSet m_dsSNOMEDCTLookup = new DataSet();
        
        #region Header Code
        public ICD9ToSNOMEDCTLookup() {
            InitializeComponent();
        }

        //instead of using:
        //  set {size=Size}
        //set size first
        public Size FormSize {
            // Only read in the Load handler, so it must be set before the form is shown to take
            // effect.
            get {
                return this._sizeForm;
            }
            set {
                this._sizeForm = value;
            }
        }

        //select and find
        public string SearchValue {
            // On entry, the value searched for at startup; after a row is returned, it holds the
            // text box contents at that moment.
            get {
                return _strSearchValue;
            }
            set {
                _strSearchValue = value;
            }
        }

        public string DescriptionID {
            get {
                return _strDescriptionID;
            }
            set {
                _strDescriptionID = value;
            }
        }

        public string Description {
            get {
                return _strDescription;
            }
            set {
                _strDescription = value;
            }
        }

        public string ConceptID {
            get {
                return _strConceptID;
            }
            set {
                _strConceptID = value;
            }
        }

        public ArrayList DefaultSubset {
            get {
                return _arrDefaultSubset;
            }
            set {
                _arrDefaultSubset = value;
            }
        }

        public ArrayList SelectedSubset {
            get {
                return _arrSelectedSubset;
            }
            set {
                _arrSelectedSubset = value;
            }
        }

        public RemoteSession SNOMEDCTRemoteSession {
            get {
                return _remoteSession;
            }
            set {
                _remoteSession = value;
            }
        }

        /// <summary>
        /// Must run after the controls exist, which the Load handler ensures; the designer's date
        /// is replaced with today so searches default to the current date.
        /// </summary>
        public void Startup() {
            //Establishes all values on the form upon loading
            alLocked = new ArrayList();     //this array is for locking subset
            udteSearchDate.DateTime = System.DateTime.Today;
            if (this.SNOMEDCTRemoteSession != null) {
                // GetSubset must come before any search so that ExecuteSearch can apply the
                // preselected subsets as a filter on its first results.
                this.GetSubset();
            }
            // The search reads the text box, not SearchValue, so the value is copied into the box
            // before searching.
            txtSearch.Text = this.SearchValue;

            Cursor.Current = Cursors.WaitCursor;
            // A null or empty search value skips the search and leaves the caret in the text box
            // for the user.
            if (SearchValue != string.Empty && SearchValue != null) {
                Cursor.Current = Cursors.WaitCursor;
                this.ubtnFindItem.Focus();
                this.ExecuteSearch(SearchValue);
                this.ubtnFindItem.Focus();
                Cursor.Current = Cursors.Default;
            }
            else {
                txtSearch.Select();
            }

            Cursor.Current = Cursors.Default;
        }
        #endregion

        #region Search
        /// <summary>
        /// Fills lstSubset from the server, narrows it to the caller's default subsets, preselects
        /// the caller's selected subsets and records which of them are locked.
        /// </summary>
        public void GetSubset() {
            //Populates the Subset listbox with choices
            lstSubset.Enabled = false;

            if (this.SNOMEDCTRemoteSession != null) {
                string strRPMSQuery = string.Empty;
                // The command differs only by its trailing parameter: without defaults the
                // trailing "1" is sent, with defaults it is left empty.
                if (this.DefaultSubset != null) {
                    strRPMSQuery = "BSTS GET SUBSET LIST^|||";
                } 
                else {
                    strRPMSQuery = "BSTS GET SUBSET LIST^|||1";
                }

                System.Data.DataTable dt;
                try {
                    dt = RPMSDataTable(strRPMSQuery, "Subset");
                }
                catch (Exception ex) {
                    // An "RPC Call Failed:" error, on the exception or its inner exception, is
                    // reported and the list stays disabled; any other error is rethrown.
                    if (ex.Message != null && ex.Message.StartsWith("RPC Call Failed:")) {
                        MessageBox.Show("A problem was encountered while trying to locate subsets." +
                                            "\n\n" + ex.Message,
                                        "ICD 9 To SNOMED Lookup - Error during lookup");
                        return;
                    }
                    else if (ex.InnerException != null &&
                             ex.InnerException.Message != null &&
                             ex.InnerException.Message.StartsWith("RPC Call Failed:")) {
                        MessageBox.Show("A problem was encountered while trying to locate subsets." +
                                            "\n\n" + ex.InnerException.Message,
                                        "ICD 9 To SNOMED Lookup - Error during lookup");
                        return;
                    }
                    throw;
                }

                // Case-insensitive matching together with SUBSET as primary key lets Rows.Contains
                // below find a default subset regardless of case.
                dt.CaseSensitive = false;
                DataColumn dcThisTable = dt.Columns["SUBSET"];
                DataColumn[] DataColumns = new DataColumn[1];
                DataColumns[0] = dcThisTable;
                /* add the primary key to the subset table */
                dt.PrimaryKey = DataColumns;

                if (this.lstSubset.DataSource != null) {
                    this.lstSubset.DataSource = null;
                }

                string strFilter = string.Empty;
                // Builds an OR filter of the defaults that exist on the server, doubling single
                // quotes for the filter syntax; for defaults "A" and "B" where only "A" exists,
                // the filter becomes SUBSET = 'A'.
                if (this.DefaultSubset != null && this.DefaultSubset.Count > 0) {  //subsets passed by the caller for default selections
                    string strThisSubset = string.Empty;
                    do {
                        strThisSubset = this.DefaultSubset[0] as string;
                        if (dt.Rows.Contains(strThisSubset)) {
                            string strEscapedSubset = strThisSubset == null ? null : strThisSubset.Replace("'", "''");
                            if (strFilter != "") {
                                strFilter = strFilter + " OR SUBSET = '" + strEscapedSubset + "'";
                            }
                            else {
                                strFilter = "SUBSET = '" + strEscapedSubset + "'";
                            }
                        }
                        // Removing the head item each pass empties the caller's list; the loop
                        // runs at least once because the count was checked above.
                        this.DefaultSubset.RemoveAt(0);
                    } while (this.DefaultSubset.Count > 0);
                }

                lstSubset.DisplayMember = "DISPLAY_SUBSETS";
                lstSubset.ValueMember = "SUBSET";
                if (strFilter != "") {
                    dt.DefaultView.RowFilter = strFilter; 
                }
                else {
                    // The list is empty now but still non-null, so defaults were given yet none
                    // matched; the empty-name filter then hides every named subset instead of
                    // showing all of them.
                    if (this.DefaultSubset != null) {
                        dt.DefaultView.RowFilter = "SUBSET = ''"; //no matching defaults found - this puts a filter so default subset wont show
                    }
                }
                
                // The handler is detached while binding and preselecting so each SetSelected call
                // does not rerun the lock check and grid filter.
                lstSubset.SelectedIndexChanged -= (new System.EventHandler(this.lstSubset_SelectedIndexChanged));
                lstSubset.DataSource = dt.DefaultView;
                // Binding can select the first row; clearing it leaves only the caller's choices
                // selected.
                lstSubset.ClearSelected();

                if (this.SelectedSubset != null && this.SelectedSubset.Count > 0) {
                    do {
                        string strThisSubset = this.SelectedSubset[0] as string;
                        // An entry such as "NAME:1" is cut to "NAME" and locked; "NAME:0" or any
                        // other suffix is cut but not locked.
                        if(strThisSubset.Contains(":")) { //check for lock
                            string[] strThisSubsetSplit = strThisSubset.Split(':');
                            strThisSubset = strThisSubsetSplit[0];
                            if(strThisSubsetSplit[1].ToString() == "1") {
                                alLocked.Add(strThisSubset);
                            }
                        }
                        string strListItem = string.Empty;
                        for (int i = 0; i < lstSubset.Items.Count; i++) {
                            DataRowView drvThisSubset = (DataRowView)lstSubset.Items[i];
                            strListItem = drvThisSubset["SUBSET"].ToString();
                            // Compared without regard to case, so "name" preselects a list row
                            // "NAME"; rows with an empty SUBSET are never selected.
                            if (strListItem.Length > 0 && strThisSubset.ToUpper() == strListItem.ToUpper()) {
                                lstSubset.SetSelected(i, true);
                            }
                        }
                        this.SelectedSubset.RemoveAt(0);
                    } while (this.SelectedSubset.Count > 0);
                }
                lstSubset.SelectedIndexChanged += (new System.EventHandler(this.lstSubset_SelectedIndexChanged));
                lstSubset.Enabled = true;
            }            
        }

        /// <summary>
        /// Queries the server for the ICD 9 text, rebuilds the dataset's concept and relation
        /// tables, binds them to the grid, sets column layout and then applies the subset filter.
        /// </summary>
        private void ExecuteSearch(string strSearchText) {
            // The '^' character separates the command name from its parameters in the query built
            // below, so a search text containing it is rejected.
            if (strSearchText.Contains("^")) {
                MessageBox.Show("The \"^\" character is not allowed in the search criteria, " +
                                    "please remove this character and try again.", 
                                    "ICD 9 To SNOMED Lookup");
                txtSearch.Select();
                return;
            }

            // Select stays disabled unless this search ends with at least one grid row.
            this.ubtnSelect.Enabled = false;

            string strRPMSQuery = "BSTS ICD9 TO SNOMED^" + this.txtSearch.Text + "|";
            // Parameters are separated by '|': for search text 250.00 the query is "BSTS ICD9 TO
            // SNOMED^250.00||" followed by the date in the current culture's short format, without
            // time.
            strRPMSQuery = strRPMSQuery + "|" + udteSearchDate.DateTime.Date.ToShortDateString();

            System.Data.DataTable dtTableList;
            try {
                dtTableList = RPMSDataTable(strRPMSQuery, "AllData");
                dtTableList.Columns["PREF_TRM"].Caption = "SNOMED Concept";
                dtTableList.Columns["RELATIONS"].Caption = "Relations";
                dtTableList.Columns["ICD9"].Caption = "ICD 9";
                // Accepting changes after setting captions leaves the table with no pending edits
                // before its rows are copied into the dataset.
                dtTableList.AcceptChanges();

                //reset all tables in dataset except for snomedctSubset table
                if (this.ugdSNOMEDResults.DataSource != null) {
                    // The relation is removed before the tables are cleared so a new relation with
                    // the same name can be added after this search.
                    if (m_dsSNOMEDCTLookup.Relations.IndexOf("SNOMED") != -1) {
                        m_dsSNOMEDCTLookup.Relations.Remove("SNOMED");
                    }
                    if (m_dsSNOMEDCTLookup.Tables.IndexOf("AllData") != -1) {
                        m_dsSNOMEDCTLookup.Tables["AllData"].Constraints.Clear();
                        if (m_dsSNOMEDCTLookup.Tables.IndexOf("SNOMED") != -1) {
                            m_dsSNOMEDCTLookup.Tables["SNOMED"].Constraints.Clear();
                            m_dsSNOMEDCTLookup.Tables["SNOMED"].Clear();
                        }
                        m_dsSNOMEDCTLookup.Tables["AllData"].Clear();
                        // Rebinding after clearing makes the grid drop rows of the previous search
                        // before the new ones arrive.
                        this.ugdSNOMEDResults.DataSource = m_dsSNOMEDCTLookup;
                    }
                }
            } catch (Exception ex) {
                // "RPC Call Failed:" errors on the exception or its inner exception are shown and
                // the previous results stay in the grid; anything else is rethrown.
                if (ex.Message != null && ex.Message.StartsWith("RPC Call Failed:")) {
                    MessageBox.Show("A problem was encountered while trying to locate a record " +
                                        "for the given search text." +
                                        "\n\n" + ex.Message,
                                    "ICD 9 To SNOMED Lookup - Error during lookup");
                    txtSearch.Select();
                    return;
                }
                else if (ex.InnerException != null &&
                         ex.InnerException.Message != null &&
                         ex.InnerException.Message.StartsWith("RPC Call Failed:")) {
                    MessageBox.Show("A problem was encountered while trying to locate a record " +
                                        "for the given search text." +
                                        "\n\n" + ex.InnerException.Message,
                                    "ICD 9 To SNOMED Lookup - Error during lookup");
                    txtSearch.Select();
                    return;
                }
                throw;
            }

            //replacing returned new lines
            foreach (DataRow thisRow in dtTableList.Rows) {
                string thisField = thisRow["ICD9"].ToString();
                // The server sends line breaks in the ICD 9 field as the \x1C character; they
                // become newlines so multi-line cells show them.
                thisRow["ICD9"] = thisField.Replace("\x1C", "\n");
            }
            dtTableList.AcceptChanges();
            // After the first search the dataset already holds a table named "AllData", and adding
            // a second with that name would fail, so the new rows are imported instead.
            if (m_dsSNOMEDCTLookup.Tables.IndexOf("AllData") != -1) {
                foreach (DataRow thisRow in dtTableList.Rows) {
                    m_dsSNOMEDCTLookup.Tables["AllData"].ImportRow(thisRow);
                }
            } else {
                m_dsSNOMEDCTLookup.Tables.Add(dtTableList);
            }

            //create relations table
            System.Data.DataTable dtSNOMEDCT = new System.Data.DataTable();
            dtSNOMEDCT.TableName = "SNOMED";
            dtSNOMEDCT.Columns.Add("CONCID", typeof(string));
            dtSNOMEDCT.Columns.Add("RETURNCONCID", typeof(string));
            dtSNOMEDCT.Columns.Add("DESC_ID", typeof(string));
            dtSNOMEDCT.Columns.Add("TERM", typeof(string));
            dtSNOMEDCT.Columns.Add("RELATION", typeof(string));
            dtSNOMEDCT.Columns.Add("ICD9", typeof(string));
            dtSNOMEDCT.AcceptChanges();

            //Create new rows in the related SNOMED table for each row found in the AllData table
            foreach (DataRow row in dtTableList.Rows) {
                string strRelations = row["RELATIONS"].ToString();
                if (strRelations != "") {
                    string[] rowsplit = strRelations.Split('\x1C');
                    foreach (string relationrow in rowsplit) {
                        string[] relationrowsplit;
                        relationrowsplit = relationrow.Split('\x1D');
                        DataRow newrow = dtSNOMEDCT.NewRow();
                        newrow["CONCID"] = row["CONCID"].ToString();
                        // Entries with fewer than five \x1D fields make these indexes fail; the
                        // entry "P\x1D123\x1D456\x1DTerm\x1D250.00" gives RETURNCONCID 123,
                        // DESC_ID 456, TERM Term and relation "Parent (IsA)".
                        newrow["RETURNCONCID"] = relationrowsplit[1].ToString();
                        newrow["DESC_ID"] = relationrowsplit[2].ToString();
                        newrow["TERM"] = relationrowsplit[3].ToString();
                        newrow["ICD9"] = relationrowsplit[4].ToString();
                        string thisField = newrow["ICD9"].ToString();
                        // Inside relation entries, line breaks come as \x1A instead of \x1C,
                        // because \x1C already separates the entries.
                        newrow["ICD9"] = thisField.Replace("\x1A", "\n");       //replacing returned new lines
                        if (relationrowsplit[0].ToUpper().ToString() == "P") {
                            newrow["RELATION"] = "Parent (IsA)";
                        } else if (relationrowsplit[0].ToUpper().ToString() == "C") {
                            newrow["RELATION"] = "Child";
                        } else {
                            // Kinds other than P or C are shown as sent.
                            newrow["RELATION"] = relationrowsplit[0].ToString();
                        }
                        dtSNOMEDCT.Rows.Add(newrow);
                        dtSNOMEDCT.AcceptChanges();
                    }
                }
            }

            dtSNOMEDCT.Columns["TERM"].Caption = "Description";
            dtSNOMEDCT.Columns["RELATION"].Caption = "Relationship";
            dtSNOMEDCT.Columns["ICD9"].Caption = "ICD 9";
            dtSNOMEDCT.AcceptChanges();

            // As with "AllData", an existing "SNOMED" table is reused by clearing it and importing
            // rows, since a second table of that name can't be added.
            if (m_dsSNOMEDCTLookup.Tables.IndexOf("SNOMED") != -1) {
                m_dsSNOMEDCTLookup.Tables["SNOMED"].Constraints.Clear();
                m_dsSNOMEDCTLookup.Tables["SNOMED"].Clear();
                foreach (DataRow thisRow in dtSNOMEDCT.Rows) {
                    m_dsSNOMEDCTLookup.Tables["SNOMED"].ImportRow(thisRow);
                }
            } else {
                m_dsSNOMEDCTLookup.Tables.Add(dtSNOMEDCT);
            }
            // The relation links each concept to its related rows by CONCID, which makes the grid
            // show them as a nested band; passing false creates no constraints, so rows without a
            // parent don't fail.
            m_dsSNOMEDCTLookup.Relations.Add("SNOMED",
                                 m_dsSNOMEDCTLookup.Tables["AllData"].Columns["CONCID"],
                                 m_dsSNOMEDCTLookup.Tables["SNOMED"].Columns["CONCID"],
                                 false);
            // Rebinding here makes the grid build both bands, and the band and column settings
            // below need those bands to exist.
            this.ugdSNOMEDResults.DataSource = m_dsSNOMEDCTLookup;
            //END CODE FOR CREATING NESTED TABLE

            ugdSNOMEDResults.DisplayLayout.Bands["SNOMED"].ColHeadersVisible = true;
            ugdSNOMEDResults.DisplayLayout.Bands["SNOMED"].Columns["RELATION"].SortIndicator = SortIndicator.Descending;
            ugdSNOMEDResults.DisplayLayout.Bands["SNOMED"].Columns["TERM"].SortIndicator = SortIndicator.Ascending;
            ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns["PREF_TRM"].ColSpan = 2;
            ugdSNOMEDResults.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.ugdSNOMEDResults.DisplayLayout.PerformAutoResizeColumns(false,
                         Infragistics.Win.UltraWinGrid.PerformAutoSizeType.VisibleRows, true);

            //General Post Processing
            foreach (UltraGridColumn column in ugdSNOMEDResults.Rows.Band.Columns) {
                column.Hidden = true;
            }
            if (ugdSNOMEDResults.DisplayLayout.Bands.Exists("AllData")) {
                if (ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns.Exists("PREF_TRM")) {
                    ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns["PREF_TRM"].Hidden = false;
                }
                if (ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns.Exists("ICD9")) {
                    ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns["ICD9"].Hidden = false;
                    ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns["ICD9"].MinWidth = 75;
                }
            }
            if (ugdSNOMEDResults.DisplayLayout.Bands.Exists("SNOMED")) {
                if (ugdSNOMEDResults.DisplayLayout.Bands["SNOMED"].Columns.Exists("CONCID")) {
                    ugdSNOMEDResults.DisplayLayout.Bands["SNOMED"].Columns["CONCID"].Hidden = true;
                }
                if (ugdSNOMEDResults.DisplayLayout.Bands["SNOMED"].Columns.Exists("RETURNCONCID")) {
                    ugdSNOMEDResults.DisplayLayout.Bands["SNOMED"].Columns["RETURNCONCID"].Hidden = true;
                }
                if (ugdSNOMEDResults.DisplayLayout.Bands["SNOMED"].Columns.Exists("DESC_ID")) {
                    ugdSNOMEDResults.DisplayLayout.Bands["SNOMED"].Columns["DESC_ID"].Hidden = true;
                }
                // This line assumes the "SNOMED" band has an ICD9 column, which the table built
                // above always has.
                ugdSNOMEDResults.DisplayLayout.Bands["SNOMED"].Columns["ICD9"].MinWidth = 75;
            }

            if (ugdSNOMEDResults.Rows.Count > 0) {
                //apply subset filter on new data immediately
                ExecuteSubsetFilter();
                ubtnSelect.Enabled = true;
            }
        }

        /// <summary>
        /// Hides each top-level grid row whose SUBSETS field, split on \x1C, names none of the
        /// selected subsets; with nothing selected, or an empty grid, all rows are shown.
        /// </summary>
        private void ExecuteSubsetFilter() {
            //Executes the subset filter on the UltraGrid if a selection was chosen
            if (lstSubset.SelectedItems.Count > 0 && this.ugdSNOMEDResults.Rows.Count > 0) {
                // Rows start hidden and a row is shown once any one of its subsets matches, so a
                // row with an empty SUBSETS field stays hidden while a filter is active.
                foreach (UltraGridRow row in ugdSNOMEDResults.Rows) {
                    row.Hidden = true;
                }
                foreach (UltraGridRow resultRow in ugdSNOMEDResults.Rows) {
                    string strConceptSubsets = UGCToStr(resultRow, "SUBSETS");
                    string[] strSubsets = strConceptSubsets.Split('\x1C');
                    foreach (string strThisSubset in strSubsets) {
                        if (strThisSubset != "") {
                            foreach (DataRowView row in lstSubset.SelectedItems) {
                                // Matching here is exact and case-sensitive, unlike the
                                // case-insensitive matching used when preselecting subsets.
                                if (strThisSubset == row["SUBSET"].ToString()) {
                                    resultRow.Hidden = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else {
                foreach (UltraGridRow row in this.ugdSNOMEDResults.Rows) {
                    row.Hidden = false;
                }
            }
            // Column widths are refitted to the visible rows because hiding rows changes which
            // cell contents need room.
            ugdSNOMEDResults.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            ugdSNOMEDResults.DisplayLayout.PerformAutoResizeColumns(false,
             Infragistics.Win.UltraWinGrid.PerformAutoSizeType.VisibleRows, true);
        }
        #endregion

        #region ReturnData
        /// <summary>
        /// Only acts when exactly one row is selected; nested relation rows are recognised by their
        /// RETURNCONCID column and return the related concept, while top-level rows return their
        /// own concept and preferred term.
        /// </summary>
        private void ReturnSelectedSNOMED() {
            if (this.ugdSNOMEDResults.Selected.Rows.Count == 1) {
                UltraGridRow activeRow = ugdSNOMEDResults.Selected.Rows[0];
                if (activeRow.Band.Columns.Exists("RETURNCONCID")) {
                    this.ConceptID = UGCToStr(activeRow,"RETURNCONCID");
                    this.DescriptionID = UGCToStr(activeRow,"DESC_ID");
                    this.Description = UGCToStr(activeRow, "TERM");
                    this.SearchValue = txtSearch.Text;
                } else {
                    this.ConceptID = UGCToStr(activeRow, "CONCID");
                    this.DescriptionID = UGCToStr(activeRow, "DESC_ID");
                    this.Description = UGCToStr(activeRow, "PREF_TRM");
                    this.SearchValue = txtSearch.Text;
                }
                this.ubtnSelect.Focus();
                // Closing ends the dialog; the caller reads the properties set above afterward.
                Close();
                return;
            }
        }
        #endregion

        #region MiscUtilities
        /// <summary>
        /// Returns the cell text for the named column, or an empty string for a missing column, a
        /// DBNull or null value, or any exception; a missing column also shows a message box.
        /// </summary>
        public static string UGCToStr(UltraGridRow row, string strColumnName) {
            //Common function to get a cell value from an ultragrid and change
            //it into a string.
            try {
                object objValue;
                if (row.Band.Columns.Exists(strColumnName)) {
                    objValue = row.GetCellValue(row.Band.Columns[strColumnName]);
                } else {
                    MessageBox.Show("Invalid Column Name Referenced: " + strColumnName);
                    return string.Empty;
                }

                if (objValue.GetType() == typeof(DBNull)) {
                    return string.Empty;
                } else if (objValue.ToString() != null) {
                    return (objValue.ToString());
                }
                else {
                    return string.Empty;
                }
            }
            catch {
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs a command on the remote session and names the returned table; the loop only ends
        /// once a table is returned.
        /// </summary>
        public System.Data.DataTable RPMSDataTable(string strSQL, string strTableName) {
            //This function gets a table from the server but traps for timeouts of the
            //socket connection and gives the user a message if there is a timeout.
            //The call is repeated while no table has been returned.
            System.Data.DataTable dt = null;

            do
            {
                try
                {
                    DateTime dtStart = DateTime.Now;
                    dt = SNOMEDCTRemoteSession.TableFromCommand(strSQL);
                    dt.TableName = strTableName;
                }
                catch (System.InvalidOperationException e)
                { //for some reason IntelliSense believes e is not used.  Keep the e GetType so IntelliSense
                  //doesn't "fix" the code when the project is opened on another computer.
                    e.GetType();

                    // On a broken connection the user is told and, once OK is returned, the
                    // process exits; otherwise the call is tried again recursively.
                    if (MessageBox.Show("It appears that the network connection to the server has been broken.",
                            "ICD 9 To SNOMED Lookup network connection to server broken",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1) == DialogResult.OK) {
                        System.Environment.Exit(1);
                    }
                    dt = RPMSDataTable(strSQL, strTableName);
                }
                catch (System.IO.IOException e)
                { //for some reason IntelliSense believes e is not used.  Keep the e GetType so IntelliSense
                  //doesn't "fix" the code when the project is opened on another computer.
                    e.GetType();

                    if (MessageBox.Show("It appears that the network connection to the server has been broken.",
                            "ICD 9 To SNOMED Lookup network connection to server broken",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1) == DialogResult.OK) {
                        System.Environment.Exit(1);
                    }
                    dt = RPMSDataTable(strSQL, strTableName);
                }
                catch (Exception ex)
                {
                    // Other errors are passed on; only errors whose message and inner message both
                    // mention BMXNetLib.ReceiveString, or have none, are handled as a broken
                    // connection.
                    if (ex.Message != null && !ex.Message.Contains("BMXNetLib.ReceiveString"))
                    {
                        throw;
                    }
                    if (ex.InnerException != null &&
                        ex.InnerException.Message != null &&
                        !ex.InnerException.Message.Contains("BMXNetLib.ReceiveString"))
                    {
                        throw;
                    }
                    if (MessageBox.Show("It appears that the network connection to the server has been broken.",
                        "ICD 9 To SNOMED Lookup network connection to server broken",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1) == DialogResult.OK)
                    {
                        System.Environment.Exit(1);
                    }
                    // Leaving dt null makes the loop send the same command again.
                    dt = null;
                }
            } while (dt == null);
            return dt;
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// Shared enter handler for grids; the Disposing check keeps it from touching a grid that
        /// is being torn down.
        /// </summary>
        public static void ugd_Enter_Common(UltraGrid ugd) {
            // Darken the header background and the grid caption while the grid has focus.
            if (ugd != null && ugd.Disposing == false) {
                ugd.DisplayLayout.CaptionAppearance.BackColor = SystemColors.ControlDark;
                ugd.DisplayLayout.Override.HeaderAppearance.BackColor = SystemColors.ControlDark;
            }
        }

        public static void ugd_Leave_Common(UltraGrid ugd) {
            // Restore the header background and the grid caption.

            if (ugd != null && ugd.Disposing == false) {
                ugd.DisplayLayout.CaptionAppearance.ResetBackColor();
                ugd.DisplayLayout.Override.HeaderAppearance.ResetBackColor();
            }
        }

        /// <summary>
        /// Same single-row check as the grid's Enter key handling: exactly one selected row returns
        /// it, otherwise a message asks for one.
        /// </summary>
        private void ubtnSelect_Click(object sender, System.EventArgs e) {
            /* Ensure that the user has selected at least one row */
            if (ugdSNOMEDResults.Selected.Rows.Count == 1) {
                ReturnSelectedSNOMED();
            } else if (ugdSNOMEDResults.Selected.Rows.Count == 0) {
                MessageBox.Show(this, "Please select a SNOMED to return.", "ICD 9 To SNOMED Lookup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } else {
                MessageBox.Show(this, "Please select only 1 SNOMED to return.", "ICD 9 To SNOMED Lookup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void txtSearch_Enter(object sender, System.EventArgs e) {
            this.txtSearch.Select();
        }

        /// <summary>
        /// Clicking a cell selects its whole row instead of activating the cell; the row becomes
        /// the only selection and the pivot for range selection.
        /// </summary>
        private void ugdSNOMEDResults_BeforeCellActivate(object sender, Infragistics.Win.UltraWinGrid.CancelableCellEventArgs e) {
            e.Cancel = true;
            this.ugdSNOMEDResults.Selected.Rows.Clear();
            e.Cell.Row.Selected = true;
            Infragistics.Win.ISelectionManager iSelMgr = this.ugdSNOMEDResults as ISelectionManager;
            iSelMgr.SetPivotItem(e.Cell.Row, false);
        }

        private void txtSearch_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
            // Typing '^' is swallowed here, matching the rule in ExecuteSearch, though pasted text
            // can still contain it.
            if (e.KeyChar == '^') {
                e.Handled = true;
            }
            // Enter in the text box runs the Find button.
            if(e.KeyChar == '\r') {
                ubtnFindItem.PerformClick();
            }
        }

        private void ubtnFindItem_Click(object sender, System.EventArgs e) {
            //If nothing is entered then don't do anything
            if (txtSearch.Text != "") {
                Cursor.Current = Cursors.WaitCursor;
                this.ExecuteSearch(txtSearch.Text);
                Cursor.Current = Cursors.Default;
                return;
            }
            MessageBox.Show(this, "Please enter search text, before clicking the Find button.");
        }

        private void ubtnCancel_Click(object sender, System.EventArgs e) {
            Close();
        }

        private void ugdSNOMEDResults_DoubleClickRow(object sender, Infragistics.Win.UltraWinGrid.DoubleClickRowEventArgs e) {
            this.ReturnSelectedSNOMED();
        }

        private void ugd_Enter(object sender, System.EventArgs e) {
            if (sender != null) {
                ugd_Enter_Common((UltraGrid)sender);
            }
        }

        private void ugd_Leave(object sender, System.EventArgs e) {
            if (sender != null && !this.Disposing) {
                ugd_Leave_Common((UltraGrid)sender);
            }
        }

        private void ugdSNOMEDResults_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
            //Must suppress this key press event or it beeps.
            if (e.KeyChar == '\r' && !txtSearch.Focused) {
                e.Handled = false;
                if (ugdSNOMEDResults.Focused) {
                    if (ugdSNOMEDResults.Selected.Rows.Count == 1) {
                        this.ReturnSelectedSNOMED();
                        e.Handled = true;
                    } else if (ugdSNOMEDResults.Selected.Rows.Count == 0) {
                        MessageBox.Show(this, "Please select a SNOMED to return.", "ICD 9 To SNOMED Lookup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    } else {
                        MessageBox.Show(this, "Please select only 1 SNOMED to return.", "ICD 9 To SNOMED Lookup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void ICD9ToSNOMEDCTLookup_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
            // When Tag is "Locked", one close request is refused and Tag is cleared, so the next
            // close request goes through.
            if (this.Tag != null && this.Tag.ToString() == "Locked") {
                this.Tag = "";
                e.Cancel = true;
            }
        }

        private void ICD9ToSNOMEDCTLookup_Load(object sender, System.EventArgs e) {
            // A FormSize with either dimension set replaces the designer size before Startup runs.
            if (this.FormSize.Width != 0 || this.FormSize.Height != 0) {
                this.Size = this.FormSize;
            }
            this.Startup();
        }

        /// <summary>
        /// When collapsed, the header moves to the right edge with bottom-to-top text in a larger
        /// bold font so the narrow strip stays readable; expanding restores the defaults.
        /// </summary>
        private void uegbSNOMEDFilters_ExpandedStateChanged(object sender, System.EventArgs e) {
            Infragistics.Win.Misc.UltraExpandableGroupBox uegbSender = (Infragistics.Win.Misc.UltraExpandableGroupBox)sender;
            if (uegbSender.Expanded == true) {
                uegbSender.HeaderPosition = GroupBoxHeaderPosition.Default;
                uegbSender.VerticalTextOrientation = GroupBoxVerticalTextOrientation.Default;
                uegbSender.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            } else {
                uegbSender.HeaderPosition = GroupBoxHeaderPosition.RightInsideBorder;
                uegbSender.VerticalTextOrientation = GroupBoxVerticalTextOrientation.BottomToTop;
                uegbSender.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Bold);
            }
        }

        /// <summary>
        /// Reselects every locked subset the user tried to clear, then refilters the grid with the
        /// resulting selection.
        /// </summary>
        private void lstSubset_SelectedIndexChanged(object sender, System.EventArgs e) {
            this.lstSubset.SuspendLayout();

            if (alLocked.Count > 0) {
                for (int i = 0; i < alLocked.Count; i++) {
                    string strListItem = string.Empty;
                    for (int j = 0; j < lstSubset.Items.Count; j++) { 
                        DataRowView drvThisSubset = (DataRowView)lstSubset.Items[j];
                        strListItem = drvThisSubset["SUBSET"].ToString();
                        if (strListItem.Length > 0 && alLocked[i].ToString().ToUpper() == strListItem.ToUpper()) {
                            // The handler is detached around SetSelected so reselecting a locked
                            // item does not call this handler again.
                            lstSubset.SelectedIndexChanged -= (new System.EventHandler(this.lstSubset_SelectedIndexChanged));
                            lstSubset.SetSelected(j, true);
                            lstSubset.SelectedIndexChanged += (new System.EventHandler(this.lstSubset_SelectedIndexChanged));
                        }
                    }
                }
            }

            this.lstSubset.ResumeLayout();
            ExecuteSubsetFilter();
        }

        /// <summary>
        /// Refits the grid columns to the visible rows whenever the results panel changes size.
        /// </summary>
        private void pnlSNOMEDResults_Resize(object sender, System.EventArgs e) {
            ugdSNOMEDResults.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            ugdSNOMEDResults.DisplayLayout.PerformAutoResizeColumns(false,
                         Infragistics.Win.UltraWinGrid.PerformAutoSizeType.VisibleRows, true);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Disposes the designer's component container, which owns the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout: the grid allows single row selection and no editing, the subset
        /// list allows multiple selections, Find is the accept button and Cancel sets a Cancel
        /// dialog result.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinGrid.UltraGridBand ultraGridBand1 = new Infragistics.Win.UltraWinGrid.UltraGridBand("Band 0", -1);
            Infragistics.Win.UltraWinGrid.UltraGridColumn ultraGridColumn1 = new Infragistics.Win.UltraWinGrid.UltraGridColumn("LOINC CODE", 0);
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance13 = new Infragistics.Win.Appearance();
            this.ubtnSelect = new Infragistics.Win.Misc.UltraButton();
            this.ubtnCancel = new Infragistics.Win.Misc.UltraButton();
            this.ubtnFindItem = new Infragistics.Win.Misc.UltraButton();
            this.lblSearch = new System.Windows.Forms.Label();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.ttTableSearch = new System.Windows.Forms.ToolTip(this.components);
            this.pnlSNOMEDResults = new System.Windows.Forms.Panel();
            this.ugdSNOMEDResults = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.uegbSNOMEDFilters = new Infragistics.Win.Misc.UltraExpandableGroupBox();
            this.uegbpSNOMEDFilters = new Infragistics.Win.Misc.UltraExpandableGroupBoxPanel();
            this.lstSubset = new System.Windows.Forms.ListBox();
            this.lblSubset = new System.Windows.Forms.Label();
            this.udteSearchDate = new Infragistics.Win.UltraWinEditors.UltraDateTimeEditor();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlSNOMEDResults.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ugdSNOMEDResults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uegbSNOMEDFilters)).BeginInit();
            this.uegbSNOMEDFilters.SuspendLayout();
            this.uegbpSNOMEDFilters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udteSearchDate)).BeginInit();
            this.SuspendLayout();
            // 
            // ubtnSelect
            // 
            this.ubtnSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ubtnSelect.Enabled = false;
            this.ubtnSelect.Location = new System.Drawing.Point(614, 535);
            this.ubtnSelect.Name = "ubtnSelect";
            this.ubtnSelect.Size = new System.Drawing.Size(75, 23);
            this.ubtnSelect.TabIndex = 59;
            this.ubtnSelect.Text = "Select";
            this.ubtnSelect.Click += new System.EventHandler(this.ubtnSelect_Click);
            // 
            // ubtnCancel
            // 
            this.ubtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ubtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ubtnCancel.Location = new System.Drawing.Point(695, 535);
            this.ubtnCancel.Name = "ubtnCancel";
            this.ubtnCancel.Size = new System.Drawing.Size(75, 23);
            this.ubtnCancel.TabIndex = 60;
            this.ubtnCancel.Text = "Cancel";
            this.ubtnCancel.Click += new System.EventHandler(this.ubtnCancel_Click);
            // 
            // ubtnFindItem
            // 
            this.ubtnFindItem.Location = new System.Drawing.Point(711, 27);
            this.ubtnFindItem.Name = "ubtnFindItem";
            this.ubtnFindItem.Size = new System.Drawing.Size(64, 24);
            this.ubtnFindItem.TabIndex = 1;
            this.ubtnFindItem.Text = "Find...";
            this.ubtnFindItem.Click += new System.EventHandler(this.ubtnFindItem_Click);
            // 
            // lblSearch
            // 
            this.lblSearch.Location = new System.Drawing.Point(19, 32);
            this.lblSearch.Name = "lblSearch";
            this.lblSearch.Size = new System.Drawing.Size(68, 16);
            this.lblSearch.TabIndex = 47;
            this.lblSearch.Text = "ICD 9 value:";
            // 
            // txtSearch
            // 
            this.txtSearch.Location = new System.Drawing.Point(103, 29);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(602, 20);
            this.txtSearch.TabIndex = 0;
            this.txtSearch.Enter += new System.EventHandler(this.txtSearch_Enter);
            this.txtSearch.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSearch_KeyPress);
            // 
            // pnlSNOMEDResults
            // 
            this.pnlSNOMEDResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlSNOMEDResults.Controls.Add(this.ugdSNOMEDResults);
            this.pnlSNOMEDResults.Controls.Add(this.uegbSNOMEDFilters);
            this.pnlSNOMEDResults.Location = new System.Drawing.Point(13, 57);
            this.pnlSNOMEDResults.Name = "pnlSNOMEDResults";
            this.pnlSNOMEDResults.Size = new System.Drawing.Size(762, 459);
            this.pnlSNOMEDResults.TabIndex = 64;
            this.pnlSNOMEDResults.Resize += new System.EventHandler(this.pnlSNOMEDResults_Resize);
            // 
            // ugdSNOMEDResults
            // 
            appearance1.BackColor = System.Drawing.SystemColors.Window;
            appearance1.BorderColor = System.Drawing.SystemColors.InactiveCaption;
            this.ugdSNOMEDResults.DisplayLayout.Appearance = appearance1;
            ultraGridColumn1.Header.Caption = "LOINC Code";
            ultraGridColumn1.Header.VisiblePosition = 0;
            ultraGridColumn1.Hidden = true;
            ultraGridColumn1.Width = 100;
            ultraGridBand1.Columns.AddRange(new object[] {
            ultraGridColumn1});
            this.ugdSNOMEDResults.DisplayLayout.BandsSerializer.Add(ultraGridBand1);
            this.ugdSNOMEDResults.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.ugdSNOMEDResults.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
            appearance2.BackColor = System.Drawing.SystemColors.ActiveBorder;
            appearance2.BackColor2 = System.Drawing.SystemColors.ControlDark;
            appearance2.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance2.BorderColor = System.Drawing.SystemColors.Window;
            this.ugdSNOMEDResults.DisplayLayout.GroupByBox.Appearance = appearance2;
            appearance3.ForeColor = System.Drawing.SystemColors.GrayText;
            this.ugdSNOMEDResults.DisplayLayout.GroupByBox.BandLabelAppearance = appearance3;
            this.ugdSNOMEDResults.DisplayLayout.GroupByBox.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.ugdSNOMEDResults.DisplayLayout.GroupByBox.Hidden = true;
            appearance4.BackColor = System.Drawing.SystemColors.ControlLightLight;
            appearance4.BackColor2 = System.Drawing.SystemColors.Control;
            appearance4.BackGradientStyle = Infragistics.Win.GradientStyle.Horizontal;
            appearance4.ForeColor = System.Drawing.SystemColors.GrayText;
            this.ugdSNOMEDResults.DisplayLayout.GroupByBox.PromptAppearance = appearance4;
            this.ugdSNOMEDResults.DisplayLayout.MaxColScrollRegions = 1;
            this.ugdSNOMEDResults.DisplayLayout.MaxRowScrollRegions = 1;
            appearance5.BackColor = System.Drawing.SystemColors.Window;
            appearance5.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ugdSNOMEDResults.DisplayLayout.Override.ActiveCellAppearance = appearance5;
            this.ugdSNOMEDResults.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
            this.ugdSNOMEDResults.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            this.ugdSNOMEDResults.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
            this.ugdSNOMEDResults.DisplayLayout.Override.BorderStyleCell = Infragistics.Win.UIElementBorderStyle.Dotted;
            this.ugdSNOMEDResults.DisplayLayout.Override.BorderStyleRow = Infragistics.Win.UIElementBorderStyle.Dotted;
            appearance6.BackColor = System.Drawing.SystemColors.Window;
            this.ugdSNOMEDResults.DisplayLayout.Override.CardAreaAppearance = appearance6;
            appearance7.BorderColor = System.Drawing.Color.Silver;
            appearance7.TextTrimming = Infragistics.Win.TextTrimming.EllipsisCharacter;
            this.ugdSNOMEDResults.DisplayLayout.Override.CellAppearance = appearance7;
            this.ugdSNOMEDResults.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            this.ugdSNOMEDResults.DisplayLayout.Override.CellMultiLine = Infragistics.Win.DefaultableBoolean.True;
            this.ugdSNOMEDResults.DisplayLayout.Override.CellPadding = 0;
            appearance8.BackColor = System.Drawing.SystemColors.Control;
            appearance8.BackColor2 = System.Drawing.SystemColors.ControlDark;
            appearance8.BackGradientAlignment = Infragistics.Win.GradientAlignment.Element;
            appearance8.BackGradientStyle = Infragistics.Win.GradientStyle.Horizontal;
            appearance8.BorderColor = System.Drawing.SystemColors.Window;
            this.ugdSNOMEDResults.DisplayLayout.Override.GroupByRowAppearance = appearance8;
            appearance9.TextHAlignAsString = "Left";
            appearance9.TextTrimming = Infragistics.Win.TextTrimming.EllipsisCharacter;
            this.ugdSNOMEDResults.DisplayLayout.Override.HeaderAppearance = appearance9;
            this.ugdSNOMEDResults.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.ugdSNOMEDResults.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.WindowsXPCommand;
            appearance10.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ugdSNOMEDResults.DisplayLayout.Override.RowAlternateAppearance = appearance10;
            appearance11.BackColor = System.Drawing.SystemColors.Window;
            appearance11.BorderColor = System.Drawing.Color.Silver;
            this.ugdSNOMEDResults.DisplayLayout.Override.RowAppearance = appearance11;
            this.ugdSNOMEDResults.DisplayLayout.Override.RowSelectorHeaderStyle = Infragistics.Win.UltraWinGrid.RowSelectorHeaderStyle.SeparateElement;
            this.ugdSNOMEDResults.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.True;
            this.ugdSNOMEDResults.DisplayLayout.Override.RowSizing = Infragistics.Win.UltraWinGrid.RowSizing.AutoFree;
            appearance12.BackColor = System.Drawing.SystemColors.Highlight;
            appearance12.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.ugdSNOMEDResults.DisplayLayout.Override.SelectedRowAppearance = appearance12;
            this.ugdSNOMEDResults.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.None;
            this.ugdSNOMEDResults.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.None;
            this.ugdSNOMEDResults.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
            appearance13.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ugdSNOMEDResults.DisplayLayout.Override.TemplateAddRowAppearance = appearance13;
            this.ugdSNOMEDResults.DisplayLayout.ScrollBounds = Infragistics.Win.UltraWinGrid.ScrollBounds.ScrollToFill;
            this.ugdSNOMEDResults.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
            this.ugdSNOMEDResults.DisplayLayout.TabNavigation = Infragistics.Win.UltraWinGrid.TabNavigation.NextControl;
            this.ugdSNOMEDResults.DisplayLayout.ViewStyleBand = Infragistics.Win.UltraWinGrid.ViewStyleBand.OutlookGroupBy;
            this.ugdSNOMEDResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ugdSNOMEDResults.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ugdSNOMEDResults.Location = new System.Drawing.Point(237, 0);
            this.ugdSNOMEDResults.Name = "ugdSNOMEDResults";
            this.ugdSNOMEDResults.Size = new System.Drawing.Size(525, 459);
            this.ugdSNOMEDResults.TabIndex = 93;
            this.ugdSNOMEDResults.Text = "ultraGrid1";
            this.ugdSNOMEDResults.BeforeCellActivate += new Infragistics.Win.UltraWinGrid.CancelableCellEventHandler(this.ugdSNOMEDResults_BeforeCellActivate);
            this.ugdSNOMEDResults.DoubleClickRow += new Infragistics.Win.UltraWinGrid.DoubleClickRowEventHandler(this.ugdSNOMEDResults_DoubleClickRow);
            this.ugdSNOMEDResults.Enter += new System.EventHandler(this.ugd_Enter);
            this.ugdSNOMEDResults.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ugdSNOMEDResults_KeyPress);
            this.ugdSNOMEDResults.Leave += new System.EventHandler(this.ugd_Leave);
            // 
            // uegbSNOMEDFilters
            // 
            this.uegbSNOMEDFilters.Controls.Add(this.uegbpSNOMEDFilters);
            this.uegbSNOMEDFilters.Dock = System.Windows.Forms.DockStyle.Left;
            this.uegbSNOMEDFilters.ExpandedSize = new System.Drawing.Size(237, 459);
            this.uegbSNOMEDFilters.Location = new System.Drawing.Point(0, 0);
            this.uegbSNOMEDFilters.Name = "uegbSNOMEDFilters";
            this.uegbSNOMEDFilters.Size = new System.Drawing.Size(237, 459);
            this.uegbSNOMEDFilters.TabIndex = 92;
            this.uegbSNOMEDFilters.Text = "Subset";
            this.uegbSNOMEDFilters.ExpandedStateChanged += new System.EventHandler(this.uegbSNOMEDFilters_ExpandedStateChanged);
            // 
            // uegbpSNOMEDFilters
            // 
            this.uegbpSNOMEDFilters.AutoScroll = true;
            this.uegbpSNOMEDFilters.Controls.Add(this.lstSubset);
            this.uegbpSNOMEDFilters.Controls.Add(this.lblSubset);
            this.uegbpSNOMEDFilters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uegbpSNOMEDFilters.Location = new System.Drawing.Point(3, 19);
            this.uegbpSNOMEDFilters.Name = "uegbpSNOMEDFilters";
            this.uegbpSNOMEDFilters.Size = new System.Drawing.Size(231, 437);
            this.uegbpSNOMEDFilters.TabIndex = 0;
            // 
            // lstSubset
            // 
            this.lstSubset.Enabled = false;
            this.lstSubset.FormattingEnabled = true;
            this.lstSubset.Location = new System.Drawing.Point(6, 28);
            this.lstSubset.Name = "lstSubset";
            this.lstSubset.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lstSubset.Size = new System.Drawing.Size(219, 121);
            this.lstSubset.TabIndex = 131;
            this.lstSubset.SelectedIndexChanged += new System.EventHandler(this.lstSubset_SelectedIndexChanged);
            // 
            // lblSubset
            // 
            this.lblSubset.AutoSize = true;
            this.lblSubset.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSubset.Location = new System.Drawing.Point(3, 9);
            this.lblSubset.Name = "lblSubset";
            this.lblSubset.Size = new System.Drawing.Size(50, 13);
            this.lblSubset.TabIndex = 55;
            this.lblSubset.Text = "Subset:";
            // 
            // udteSearchDate
            // 
            this.udteSearchDate.DateTime = new System.DateTime(2013, 1, 17, 13, 40, 27, 0);
            this.udteSearchDate.Location = new System.Drawing.Point(103, 5);
            this.udteSearchDate.Name = "udteSearchDate";
            this.udteSearchDate.Size = new System.Drawing.Size(144, 21);
            this.udteSearchDate.TabIndex = 70;
            this.udteSearchDate.Value = new System.DateTime(2013, 1, 17, 13, 40, 27, 0);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(19, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 16);
            this.label1.TabIndex = 70;
            this.label1.Text = "Search Date:";
            // 
            // ICD9ToSNOMEDCTLookup
            // 
            this.AcceptButton = this.ubtnFindItem;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.udteSearchDate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ubtnFindItem);
            this.Controls.Add(this.lblSearch);
            this.Controls.Add(this.txtSearch);
            this.Controls.Add(this.pnlSNOMEDResults);
            this.Controls.Add(this.ubtnSelect);
            this.Controls.Add(this.ubtnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ICD9ToSNOMEDCTLookup";
            this.Text = "ICD 9 To SNOMED CT Lookup";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ICD9ToSNOMEDCTLookup_FormClosing);
            this.Load += new System.EventHandler(this.ICD9ToSNOMEDCTLookup_Load);
            this.pnlSNOMEDResults.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ugdSNOMEDResults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uegbSNOMEDFilters)).EndInit();
            this.uegbSNOMEDFilters.ResumeLayout(false);
            this.uegbpSNOMEDFilters.ResumeLayout(false);
            this.uegbpSNOMEDFilters.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udteSearchDate)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
