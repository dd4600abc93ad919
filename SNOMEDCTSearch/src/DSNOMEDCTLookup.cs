/*
 * Runs a SNOMED CT lookup dialog over a RemoteSession. The caller sets the public input
 * properties. The Load handler then applies the title, size and namespace and calls Startup, which
 * loads the subset list through GetSubset and may run an automatic search. Each search builds a
 * command string split by '^' and '|', fetches a table through RPMSDataTable, and reshapes it into
 * an AllData table. In fully-specified-name mode it also builds a SYNS child table linked by
 * CONCID, and binds both to the grid. The subset list hides grid rows through ExecuteSubsetFilter
 * and keeps locked subsets (alLocked) selected. Choosing a row fills the return properties, may
 * ask for laterality, and closes the form, and the chosen result count is written back when the
 * form closes.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using GalvoZa.BMXNet;//Required for RemoteSession
using System.IO;
using System.Collections;
using System.Drawing;

namespace GalvoZa.SNOMEDCTSearch 
{
    /// <summary>
    /// This form is used by clinical users to look up SNOMED CT terms, and to review the search results.
    /// Additionally, clinical users can select a SNOMED CT term and return to an associated data entry form.
    /// </summary>
    public partial class DSNOMEDCTLookup : System.Windows.Forms.Form
    {
        #region Class Protected Properties

        //Initial Values
        public RemoteSession _remoteSession;
        /// <summary>
        /// A non-empty namespace hides the ALL button, renames the GARRALIN button, is sent with each
        /// request, and turns off the client-side ICD and "is a" formatting.
        /// </summary>
        string _strNamespace;
        /// <summary>
        /// Text that Startup places in the search box; when it is neither null nor empty it also
        /// triggers an automatic search as the form opens.
        /// </summary>
        string _strSearchValue;
        /// <summary>
        /// Replaces the window caption at Load when it is not null or empty; otherwise the designer
        /// caption "SNOMED CT Lookup" stays.
        /// </summary>
        string _strFormTitle;

        //Return Values
        string _strConceptID;
        /// <summary>
        /// The return values are filled from the chosen grid row by ReturnSelectedSNOMED; which
        /// column supplies each one depends on the row's band and on the name-type radio.
        /// </summary>
        string _strDescriptionID;
        string _strDescription;
        string _strICD;
        /// <summary>
        /// Holds "25", "50", "100", "200" or "ALL". Startup reads it to preselect the result-count
        /// radio, and the form writes the checked radio back into it when it closes, so a caller
        /// can pass it in again next time.
        /// </summary>
        string _strNumberofRecords;

        /// <summary>
        /// Subset names the list should be narrowed to. GetSubset removes every entry as it reads
        /// it, so the caller's list is empty afterwards.
        /// </summary>
        ArrayList _arrDefaultSubset;
        /// <summary>
        /// Subset names to preselect; an entry of the form "NAME:1" also locks that subset.
        /// GetSubset empties this list as it reads it.
        /// </summary>
        ArrayList _arrSelectedSubset;

        /// <summary>
        /// Holds the AllData table and, in fully-specified-name mode, the SYNS table and their
        /// relation. The first search creates the tables; later searches clear and refill the same
        /// tables, so the grid keeps the same bands.
        /// </summary>
        private DataSet m_dsSNOMEDCTLookup = new DataSet();
        /// <summary>
        /// Names of subsets the user cannot deselect. It is created in Startup, so the handlers
        /// that read it (Enter in the search box, the search buttons, the subset list) need Startup
        /// to have run first.
        /// </summary>
        private ArrayList alLocked = null;

        // Form size
        private System.Drawing.Size _sizeForm;

        /// <summary>
        /// Set once the user accepts the single-word warning for an ALL-results search; after that
        /// the warning is not shown again while this form instance exists.
        /// </summary>
        bool blnALLConfirmed = false;

        /// <summary>
        /// Laterality results are written by ReturnSelectedSNOMED as pipe-joined pairs; both
        /// strings are empty when no laterality was asked for or the dialog returned an unknown
        /// value.
        /// </summary>
        string _strInternalLateralityValues;
        string _strExternalLateralityValues;
        string _strDefaultStatus;
        int _intDisplayLaterality;
        /// <summary>
        /// Set to 1 when the chosen row's REQUIRE_EPISODICITY is "1", and to 0 for any other value,
        /// including an empty one.
        /// </summary>
        int _intRequireEpisodicity;

        /// <summary>
        /// Turns on both the laterality note under the grid and the laterality dialog when a row is
        /// chosen; it is false unless the caller sets it.
        /// </summary>
        bool _blnEnableLaterality;
        /// <summary>
        /// Static, so the most recent laterality dialog is shared by every instance of this form.
        /// </summary>
        public static Laterality m_Laterality;
        #endregion

        #region Constructor, Dispose Functions

        public DSNOMEDCTLookup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Owns designer components such as the tool tip, toolbars manager and image list; the
        /// designer's Dispose releases them through this container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion

        #region Class Public Properties

        /// <summary>
        /// Applied to the window caption at Load; null or empty keeps the designer caption.
        /// </summary>
        public string FormTitle
        {
            get
            {
                return _strFormTitle;
            }
            set
            {
                _strFormTitle = value;
            }
        }

        /// <summary>
        /// A size of 0 by 0, the default, keeps the designer's size. Any other value is applied at
        /// Load as the outer window size, not the client size.
        /// </summary>
        public System.Drawing.Size FormSize
        {
            get
            {
                return _sizeForm;
            }
            set
            {
                _sizeForm = value;
            }
        }

        public string SearchValue
        {
            get
            {
                return _strSearchValue;
            }
            set
            {
                _strSearchValue = value;
            }
        }

        public string Namespace
        {
            get
            {
                return _strNamespace;
            }
            set
            {
                _strNamespace = value;
            }
        }

        /// <summary>
        /// Returns the Description ID of the SNOMED CT term selected in the SNOMED CT Search Form Grid.
        /// </summary>
        public string DescriptionID
        {
            get
            {
                return _strDescriptionID;
            }

            set
            {
                _strDescriptionID = value;
            }
        }

        /// <summary>
        /// Returns the Description of the SNOMED CT term selected in the SNOMED CT Search Form Grid.
        /// </summary>
        public string Description
        {
            get
            {
                return _strDescription;
            }

            set
            {
                _strDescription = value;
            }
        }

        /// <summary>
        /// Returns the Concept ID of the SNOMED CT term selected in the SNOMED CT Search Form Grid.
        /// </summary>
        public string ConceptID
        {
            get
            {
                return _strConceptID;
            }

            set
            {
                _strConceptID = value;
            }
        }

        /// <summary>
        /// Returns the ICD of the SNOMED CT term selected in the SNOMED CT Search Form Grid.
        /// </summary>
        public string ICD
        {
            get
            {
                return _strICD;
            }

            set
            {
                _strICD = value;
            }
        }

        public string NumberofRecords
        {
            get
            {
                return _strNumberofRecords;
            }

            set
            {
                _strNumberofRecords = value;
            }
        }

        public ArrayList DefaultSubset
        {
            get
            {
                return _arrDefaultSubset;
            }

            set
            {
                _arrDefaultSubset = value;
            }
        }

        public ArrayList SelectedSubset
        {
            get
            {
                return _arrSelectedSubset;
            }

            set
            {
                _arrSelectedSubset = value;
            }
        }

        /// <summary>
        /// Every remote request goes through this session in RPMSDataTable; when it is null,
        /// Startup skips loading subsets and the subset list stays empty and disabled.
        /// </summary>
        public RemoteSession SNOMEDCTRemoteSession
        {
            get
            {
                return _remoteSession;
            }

            set
            {
                _remoteSession = value;
            }
        }

        /// <summary>
        /// Read both when a row is clicked or selected (for the "Laterality Required" note) and
        /// when the selection is returned (for the dialog).
        /// </summary>
        public bool EnableLaterality
        {
            get
            {
                return _blnEnableLaterality;
            }
            set
            {
                _blnEnableLaterality = value;
            }
        }

        /// <summary>
        /// Copied from the chosen row's DEFAULT_STATUS cell; it is empty when the cell is DBNull.
        /// </summary>
        public string DefaultStatus
        {
            get { return _strDefaultStatus; }
            set { _strDefaultStatus = value; }
        }

        public string InternalLateralityValues
        {
            get { return _strInternalLateralityValues; }
            set { _strInternalLateralityValues = value; }
        }

        public string ExternalLateralityValues
        {
            get { return _strExternalLateralityValues; }
            set { _strExternalLateralityValues = value; }
        }

        /// <summary>
        /// Set to 1 when the chosen row asks for laterality and to 0 when it does not. It is left
        /// unchanged when EnableLaterality is false or the row's band has no PROMPT_LATERALITY
        /// column.
        /// </summary>
        public int DisplayLaterality
        {
            get { return _intDisplayLaterality; }
            set { _intDisplayLaterality = value; }
        }

        public int RequireEpisodicity
        {
            get { return _intRequireEpisodicity; }
            set { _intRequireEpisodicity = value; }
        }


        #endregion

        #region Form Class Specific Protected Functions

        /// <summary>
        /// Prepares the form and must run before any search or subset handling. It creates
        /// alLocked, sets the search date to today, preselects the result count and loads subsets.
        /// It then either runs a search for SearchValue or puts focus in the search box.
        /// </summary>
        public void Startup()
        {
            alLocked = new System.Collections.ArrayList();

            udteSearchDate.DateTime = DateTime.Today;

            //IF the user has specified the number of records they want to search for, then set the data entry form to match.
            if (this.NumberofRecords != null && this.NumberofRecords != "")
            {
                // A value other than these five leaves the designer's default, 50, checked.
                switch (this.NumberofRecords)
                {
                    case "25":
                        radResults25.Checked = true;
                        break;
                    case "50":
                        radResults50.Checked = true;
                        break;
                    case "100":
                        radResults100.Checked = true;
                        break;
                    case "200":
                        radResults200.Checked = true;
                        break;
                    case "ALL":
                        radResultsALL.Checked = true;
                        break;
                }
            }

            //Load in the list of Defaulted Subsets from RPMS, if a RPMS connection exists.
            if (this.SNOMEDCTRemoteSession != null)
            {
                // GetSubset also fills alLocked, which the lock test below and the choice of
                // search type depend on.
                GetSubset();
            }

            //Check to see if all of the subsets in the list box are locked, if so disable the list box.
            if (lstSubset.Items.Count == alLocked.Count)
            {
                // Every listed subset is locked, so no selection could change; for example, 3
                // listed and 3 locked disables the list. With no session both counts are 0, so the
                // list stays disabled too, even though GetSubset enables it on success.
                lstSubset.Enabled = false;
            }

            //Pre-load the search values if you were called with a SearchValue
            txtSearch.Text = this.SearchValue;

            //IF the user has specified the search value, then perform a search and return the results in the SNOMED Grid.
            //Only do this if the SearchValue is not blank
            if (this.SearchValue != string.Empty && this.SearchValue != null) 
            {
                //For the time when the local search is taking place, set the form cursor to the hourglass
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // Locked subsets send the automatic search to the ALL path, which becomes FILTERED
                // when every subset is locked; otherwise the GARRALIN search runs.
                if (alLocked.Count > 0)
                {
                    ubtnALLSNOMED.Focus();

                    if (lstSubset.Items.Count == alLocked.Count)
                    {
                        // FILTERED sends the selected subsets, which at this point are exactly the
                        // locked ones, because GetSubset selected them.
                        ExecuteSearch(this.SearchValue, "FILTERED");
                    }
                    else
                    {
                        ExecuteSearch(this.SearchValue, "ALL");
                    }
                    ////process all the the window messages currently in the message queue.
                    Application.DoEvents();

                    ubtnALLSNOMED.Focus();
                }
                else
                {
                    ubtnIHSSNOMED.Focus();
                    // Without locked subsets the automatic search uses the GARRALIN list, even
                    // when a namespace is set; the search button handler sends FILTERED in that
                    // case instead.
                    ExecuteSearch(this.SearchValue, "GARRALIN");
                    ////process all the the window messages currently in the message queue.
                    Application.DoEvents();

                    ubtnIHSSNOMED.Focus();
                }

                //Now that the local search is complete, return the form cursor to the default.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                // Returning here skips the txtSearch.Select below, so focus stays on the search
                // button that matches the search type.
                return;
            }

            // Reached only when no search value was given, so the user starts by typing.
            txtSearch.Select();
        }

        /// <summary>
        /// Loads the subset names into the list through one remote request. It then narrows the
        /// list to DefaultSubset, preselects and locks entries from SelectedSubset, and finally
        /// enables the list. An RPC failure leaves the list disabled and unfilled.
        /// </summary>
        public void GetSubset()
        {
            // The list stays disabled until loading finishes, so any early return leaves it
            // disabled.
            lstSubset.Enabled = false;
            // The GARRALIN button is the default Enter target unless a locked subset later makes
            // the ALL button the default.
            this.AcceptButton = this.ubtnIHSSNOMED;

            if (this.SNOMEDCTRemoteSession != null)
            {
                //remote File (80) call to retrieve ALL Entries in the SNOMED CT Subset file.
                DataTable dtbREMOTE;

                string strSQL = string.Empty;

                if (this.Namespace != null && this.Namespace != string.Empty)
                {
                    // With a namespace, the namespace and a 1 fill the first two fields; for
                    // example, namespace "XYZ" gives "BSTS GET SUBSET LIST^XYZ|1||".
                    strSQL = "BSTS GET SUBSET LIST^" + this.Namespace + "|1||";
                }
                else
                {
                    // A non-null DefaultSubset, even an empty one, sends no flag in the fourth
                    // field; a null one sends 1 there.
                    if(this.DefaultSubset != null)
                    {
                        strSQL = "BSTS GET SUBSET LIST^|||";
                    }
                    else
                    {
                        strSQL = "BSTS GET SUBSET LIST^|||1";
                    }
                }

                try
                {
                    // RPMSDataTable ends the process on a broken connection, so only other errors
                    // reach this catch.
                    dtbREMOTE = RPMSDataTable(strSQL, "Subset");

                }
                catch (Exception exception)
                {
                    // Only "RPC Call Failed:" errors, on the exception or its inner exception, are
                    // shown and swallowed; anything else is rethrown. On the swallowed path the
                    // subset list stays disabled and the GARRALIN button stays the accept button.
                    if (exception.Message != null && exception.Message.StartsWith("RPC Call Failed:"))
                    {
                        MessageBox.Show("A problem was encountered while trying to locate subsets.\n\n" + exception.Message, "SNOMED CT Lookup  - Error during lookup");
                        return;
                    }
                    else if (exception.InnerException != null && exception.InnerException.Message != null && exception.InnerException.Message.StartsWith("RPC Call Failed:"))
                    {
                        MessageBox.Show("A problem was encountered while trying to locate subsets.\n\n" + exception.InnerException.Message, "SNOMED CT Lookup  - Error during lookup");
                        return;
                    }
                    else
                    {
                        throw;
                    }
                }

                // Makes the key lookup below ignore case, so a default "abc" finds a row whose
                // SUBSET is "ABC"; RowFilter comparisons on this table ignore case too.
                dtbREMOTE.CaseSensitive = false;

                DataColumn[] keycol = new DataColumn[1];
                DataColumn colKey = dtbREMOTE.Columns["SUBSET"];
                keycol[0] = colKey;

                // The SUBSET key is what lets Rows.Contains look up each default name; the list
                // uses the same column as its value member.
                dtbREMOTE.PrimaryKey = keycol;

                if (lstSubset.DataSource != null)
                {
                    // The old binding is removed so the new view is bound from scratch.
                    lstSubset.DataSource = null;
                }

                string strLocked = string.Empty;
                // Whether the caller gave defaults is kept, because the loop below empties the list.
                bool blnDefaults = this.DefaultSubset != null && this.DefaultSubset.Count > 0;
                if (blnDefaults)
                {
                    string strFind = string.Empty;

                    // Consumes DefaultSubset from the front; names not found in the table are
                    // dropped without notice. For defaults "A" and "B's", both present, the filter
                    // becomes SUBSET = 'A' OR SUBSET = 'B''s'.
                    do
                    {
                        strFind = this.DefaultSubset[0] as string;

                        if (dtbREMOTE.Rows.Contains(strFind))
                        {
                            // Single quotes are doubled so that the name stays one string literal
                            // inside the RowFilter expression.
                            string strFilterValue = strFind.Replace("'", "''");

                            if (strLocked != "")
                            {
                                strLocked = strLocked + " OR SUBSET = '" + strFilterValue + "'";
                            }
                            else
                            {
                                strLocked = "SUBSET = '" + strFilterValue + "'";
                            }
                        }
                        this.DefaultSubset.RemoveAt(0);
                    } while (this.DefaultSubset.Count > 0);
                }

                lstSubset.DisplayMember = "DISPLAY_SUBSETS";
                lstSubset.ValueMember = "SUBSET";

                if (strLocked != "")
                {
                    // When defaults were found, only those subsets appear in the list; when none
                    // of them was found, no subset is listed; with no defaults, every subset is.
                    dtbREMOTE.DefaultView.RowFilter = strLocked;
                }
                else if (blnDefaults)//if nothing was found, then filter them out
                {
                    // This filter matches only a row whose SUBSET is empty, so the list shows
                    // nothing unless such a row exists.
                    dtbREMOTE.DefaultView.RowFilter = "SUBSET = ''";
                }

                // The change handler is detached while binding and preselecting, so these
                // programmatic selections do not run the lock reselect and ExecuteSubsetFilter
                // once per item.
                lstSubset.SelectedIndexChanged -= new System.EventHandler(this.lstSubset_SelectedIndexChanged);
                lstSubset.DataSource = dtbREMOTE.DefaultView;
                // Clears any selection left by the binding, so only entries from SelectedSubset
                // end up selected.
                lstSubset.ClearSelected();

                if (this.SelectedSubset != null && this.SelectedSubset.Count > 0)
                {
                    do
                    {
                        string strFind = this.SelectedSubset[0] as string;
                        // An entry of the form "NAME:1" is locked: the user cannot deselect it,
                        // and the ALL button becomes the accept button. Without a namespace the
                        // GARRALIN button is also disabled. "NAME" alone, or "NAME" with any other
                        // suffix, is only preselected.
                        if (strFind.Contains(":"))
                        {
                            string[] strFindSplit = strFind.Split(':');
                            // Only the part before the first ':' is matched against the list; the
                            // part after it decides the lock.
                            strFind = strFindSplit[0];

                            if (strFindSplit[1].ToString() == "1")
                            {
                                alLocked.Add(strFind);
                                this.AcceptButton = ubtnALLSNOMED;

                                if (this.Namespace == null || this.Namespace == string.Empty)
                                {
                                    ubtnIHSSNOMED.Enabled = false;
                                }
                            }
                        }

                        string currentStr = string.Empty;

                        // Every list item whose SUBSET matches ignoring case is selected. The
                        // length test stops an empty name from matching an empty entry.
                        for (int i = 0; i < lstSubset.Items.Count; i++)
                        {
                            System.Data.DataRowView temp = (System.Data.DataRowView)lstSubset.Items[i];
                            currentStr = temp["SUBSET"].ToString();

                            if (currentStr.Length > 0 && strFind.ToUpper() == currentStr.ToUpper())
                            {
                                lstSubset.SetSelected(i, true);
                            }
                        }
                        // Entries are consumed from the front, so SelectedSubset is empty after
                        // the loop.
                        this.SelectedSubset.RemoveAt(0);
                    } while (this.SelectedSubset.Count > 0);
                }

                // Reattached only after preselection; from here on, user changes reselect locked
                // items and refilter the grid.
                lstSubset.SelectedIndexChanged += new System.EventHandler(this.lstSubset_SelectedIndexChanged);
                // Startup may disable the list again when every listed subset is locked.
                lstSubset.Enabled = true;
            }
        }

        /// <summary>
        /// Builds the search request and rebinds the results grid. For example, "chest pain" with
        /// Fully specified name, no namespace, the GARRALIN type and 50 results gives "BSTS SNOMED
        /// SEARCH^chest pain|F||GARRALIN Problem List|&lt;date&gt;|50".
        /// </summary>
        private void ExecuteSearch(string strSearchText, string strSearchType)
        {

            // '^' and '|' separate the parts of the request built below, so text holding either
            // one would shift its fields. The search stops with a message and puts focus back in
            // the box.
            if (strSearchText.Contains("^"))
            {
                MessageBox.Show("The \"^\" character is not allowed in the search criteria, please remove this character and try again.", "SNOMED CT Lookup");
                txtSearch.Select();
                return;
            }

            if (strSearchText.Contains("|"))
            {
                MessageBox.Show("The \"|\" character is not allowed in the search criteria, please remove this character and try again.", "SNOMED CT Lookup");
                txtSearch.Select();
                return;
            }
            
            // Select stays disabled until a row of the new results is clicked or selected.
            ubtnSelect.Enabled = false;
            lblDescription.Text = "";

            //remote File call to retrieve SNOMED CT record(s) based on value entered in search text.
            string strSQL = "BSTS SNOMED SEARCH^" + txtSearch.Text;

            // The request text is read from the search box, not from strSearchText; every caller
            // either sets the box to the same value first or passes the box's text. F asks for
            // fully specified names and S for synonyms.
            if (radFully.Checked)
            {
                strSQL += "|F";
            }
            if (radSynonym.Checked)
            {
                strSQL += "|S";
            }

            // The namespace field is sent empty when no namespace is set, which keeps the later
            // fields in their places.
            if (this.Namespace != null && this.Namespace != string.Empty)
            {
                strSQL = strSQL + "|" + this.Namespace;
            }
            else
            {
                strSQL += "|";
            }

            if (strSearchType == "ALL")
            {
                strSQL += "|ALL";
            }
            else if (strSearchType == "GARRALIN")
            {
                strSQL += "|GARRALIN Problem List";
            }
            else if (strSearchType == "FILTERED")
            {
                // FILTERED sends the selected SUBSET values joined by '~'; for example, subsets
                // "A" and "B" give "|A~B". With no selection the field is sent empty.
                string strSubset = string.Empty;

                foreach (System.Data.DataRowView row in lstSubset.SelectedItems)
                {
                    if (strSubset == string.Empty)
                    {
                        strSubset += row["SUBSET"].ToString();
                    }
                    else
                    {
                        strSubset = strSubset + "~" + row["SUBSET"].ToString();
                    }
                }
                strSQL = strSQL + "|" + strSubset;
            }

            // The date is written in the current culture's short date format.
            strSQL = strSQL + "|" + udteSearchDate.DateTime.Date.ToShortDateString();

            if (radResults25.Checked)
            {
                strSQL = strSQL + "|" + 25;
            }
            else if (radResults50.Checked)
            {
                strSQL = strSQL + "|" + 50;
            }
            else if (radResults100.Checked)
            {
                strSQL = strSQL + "|" + 100;
            }
            else if (radResults200.Checked)
            {
                strSQL = strSQL + "|" + 200;
            }
            else if (radResultsALL.Checked)
            {
                // ALL is sent as a cap of 1000000 rows.
                strSQL = strSQL + "|" + 1000000;
            }

            DataTable dtbREMOTE;
            try
            {
                // RPMSDataTable names the table AllData. The lines below read the PRB_TRM,
                // MAPPED_ICD, ISA, CONCID, SYNONYMS and SUBSETS columns, among others, from the
                // reply.
                dtbREMOTE = RPMSDataTable(strSQL, "AllData");
                // These captions become the grid's column headers.
                dtbREMOTE.Columns["PRB_TRM"].Caption = "Problem";
                dtbREMOTE.Columns["MAPPED_ICD"].Caption = "Mapped ICD";
                dtbREMOTE.Columns["ISA"].Caption = "'is a' relationship";

                dtbREMOTE.AcceptChanges();

                // Old results are cleared only after the request has succeeded, so a failed
                // request leaves the previous results on screen. The SYNS relation is removed
                // because this method adds it again under the same name.
                if (this.ugdSNOMEDResults.DataSource != null)
                {
                    if (m_dsSNOMEDCTLookup.Relations.IndexOf("SYNS") != -1)
                    {
                        m_dsSNOMEDCTLookup.Relations.Remove("SYNS");
                    }

                    if (m_dsSNOMEDCTLookup.Tables.IndexOf("AllData") != -1)
                    {
                        m_dsSNOMEDCTLookup.Tables["AllData"].Constraints.Clear();

                        if (m_dsSNOMEDCTLookup.Tables.IndexOf("SYNS") != -1)
                        {
                            m_dsSNOMEDCTLookup.Tables["SYNS"].Constraints.Clear();
                            m_dsSNOMEDCTLookup.Tables["SYNS"].Clear();
                        }

                        m_dsSNOMEDCTLookup.Tables["AllData"].Clear();
                        // Rebinding to the emptied DataSet refreshes the grid before the new rows
                        // are imported.
                        ugdSNOMEDResults.DataSource = m_dsSNOMEDCTLookup;
                    }
                }
            }
            catch (Exception exception)
            {
                // Same RPC error test as GetSubset; the grid and its tables are left as they were.
                if (exception.Message != null && exception.Message.StartsWith("RPC Call Failed:"))
                {
                    MessageBox.Show("A problem was encountered while trying to locate a record for the given search text.\n\n" + exception.Message, "SNOMED CT Lookup - Error during lookup");
                    txtSearch.Select();
                    return;
                }
                else if (exception.InnerException != null && exception.InnerException.Message != null && exception.InnerException.Message.StartsWith("RPC Call Failed:"))
                {
                    MessageBox.Show("A problem was encountered while trying to locate a record for the given search text.\n\n" + exception.InnerException.Message, "SNOMED CT Lookup - Error during lookup");
                    txtSearch.Select();
                    return;
                }
                else
                {
                    throw;
                }
            }
            
            #region Format to SYNS and AllData datasets

            ////Format Mapped ICD column before populating search grid.
            if (this.Namespace == null || this.Namespace == string.Empty)
            {
                // The MAPPED_ICD and ISA cells are reshaped for display only when no namespace is
                // set. In both cells character 28 separates entries. In ISA, each entry's fields
                // are split on character 29, and field 2 holds the parent text, so each entry
                // needs at least three fields.
                foreach (DataRow row in dtbREMOTE.Rows)
                {
                    string strMappedICD = row["MAPPED_ICD"].ToString();
                    // Each character 28 becomes a line feed, so several codes show on separate
                    // lines of the multi-line cell. ReturnSelectedSNOMED later turns those line
                    // feeds into '^', so two codes A and B come back as "A^B".
                    row["MAPPED_ICD"] = strMappedICD.Replace(Convert.ToChar(28).ToString(), Convert.ToChar(10).ToString());

                    if (radFully.Checked)
                    {
                        string strISA = row["ISA"].ToString();
                        row["ISA"] = string.Empty;
                        foreach (string str in strISA.Split(Convert.ToChar(28)))
                        {
                            string[] strISAFields = str.Split(Convert.ToChar(29));
                            // For two ISA entries whose field 2 is "Heart" and "Organ", the cell
                            // becomes "is a Heart", a line feed, "is a Organ" and a final line
                            // feed.
                            row["ISA"] = row["ISA"] + "is a " + strISAFields[2].ToString() + Convert.ToString(Convert.ToChar(10));
                        }
                    }
                    else
                    {
                        string strISA = row["ISA"].ToString();
                        row["ISA"] = string.Empty;
                        foreach (string str in strISA.Split(Convert.ToChar(28)))
                        {

                            // The cell is set to the row's FSN_TRM, with "synonym for " in front
                            // when ISA_SYN_HDR is "S"; each pass of this loop writes the same
                            // value.
                            if (row["ISA_SYN_HDR"].ToString() == "S")
                            {
                                row["ISA"] = "synonym for " + row["FSN_TRM"].ToString() + Convert.ToString(Convert.ToChar(10));
                            }
                            else
                            {
                                row["ISA"] = row["FSN_TRM"].ToString() + Convert.ToString(Convert.ToChar(10));
                            }
                        }

                        // The parents are then appended on indented lines, so a synonym row reads
                        // "synonym for <FSN_TRM>" followed by lines such as "   is a Pain".
                        foreach (string str in strISA.Split(Convert.ToChar(28)))
                        {
                            string[] strISAFields = str.Split(Convert.ToChar(29));
                            if (radFully.Checked)
                            {
                                row["ISA"] = row["ISA"] + "is a " + strISAFields[2].ToString() + Convert.ToString(Convert.ToChar(10));
                            }
                            else
                            {
                                row["ISA"] = row["ISA"] + "   is a " + strISAFields[2].ToString() + Convert.ToString(Convert.ToChar(10));
                            }
                        }
                    }
                }
                // Marks the reformatted rows unchanged before they are imported.
                dtbREMOTE.AcceptChanges();
            }

            ////Populate the AllData grid
            if (m_dsSNOMEDCTLookup.Tables.IndexOf("AllData") != -1)
            {
                // Later searches copy rows into the existing AllData table, so its columns stay
                // those of the first result, matched by name. The first search adds the fetched
                // table itself.
                foreach (DataRow row in dtbREMOTE.Rows)
                {
                    m_dsSNOMEDCTLookup.Tables["AllData"].ImportRow(row);
                }
            }
            else
            {
                m_dsSNOMEDCTLookup.Tables.Add(dtbREMOTE);
            }

            ////IF the selected search type was synonymns, then .... create the SYNS tablem, populate it and then create a relationship with the AllData table.
            if (radFully.Checked)
            {
                // In fully-specified-name mode, each concept's synonyms become child rows in a
                // SYNS table. Each character-28 entry of SYNONYMS is split on character 29 into a
                // description ID, the synonym text and a sort value, so it needs at least three
                // fields.
                DataTable dtbREMOTENEW = new DataTable();
                dtbREMOTENEW.TableName = "SYNS";

                dtbREMOTENEW.Columns.Add("CONCID", typeof(string));
                dtbREMOTENEW.Columns.Add("DESC_ID", typeof(string));
                dtbREMOTENEW.Columns.Add("MAPPED_ICD", typeof(string));
                dtbREMOTENEW.Columns.Add("SYNONYMS", typeof(string));
                dtbREMOTENEW.Columns.Add("SYN_SORT", typeof(string));
                dtbREMOTENEW.Columns.Add("SUBSETS", typeof(string));
                dtbREMOTENEW.Columns.Add("PROMPT_LATERALITY", typeof(string));
                dtbREMOTENEW.Columns.Add("DEFAULT_STATUS", typeof(string));
                dtbREMOTENEW.Columns.Add("REQUIRE_EPISODICITY", typeof(string));

                dtbREMOTENEW.AcceptChanges();

                foreach (DataRow row in dtbREMOTE.Rows)
                {
                    string strSYNS = row["SYNONYMS"].ToString();
                    // A concept with two synonym entries gives two SYNS rows. Both share the
                    // parent's CONCID, MAPPED_ICD, SUBSETS and flag columns, which lets
                    // ReturnSelectedSNOMED read them from a child row.
                    foreach (string str in strSYNS.Split(Convert.ToChar(28)))
                    {
                        string[] strSynonymFields = str.Split(Convert.ToChar(29));

                        DataRow rowREMOTENEW = dtbREMOTENEW.NewRow();
                        rowREMOTENEW["CONCID"] = row["CONCID"].ToString();
                        rowREMOTENEW["DESC_ID"] = strSynonymFields[0].ToString();
                        rowREMOTENEW["MAPPED_ICD"] = row["MAPPED_ICD"].ToString();
                        rowREMOTENEW["SYNONYMS"] = strSynonymFields[1].ToString();
                        rowREMOTENEW["SYN_SORT"] = strSynonymFields[2].ToString();
                        rowREMOTENEW["SUBSETS"] = row["SUBSETS"].ToString();
                        rowREMOTENEW["PROMPT_LATERALITY"] = row["PROMPT_LATERALITY"].ToString();
                        rowREMOTENEW["DEFAULT_STATUS"] = row["DEFAULT_STATUS"].ToString();
                        rowREMOTENEW["REQUIRE_EPISODICITY"] = row["REQUIRE_EPISODICITY"].ToString();
             
                        dtbREMOTENEW.Rows.Add(rowREMOTENEW);
                        dtbREMOTENEW.AcceptChanges();
                    }
                }

                // The caption is set here, although ExecuteSearch later hides the SYNS headers.
                dtbREMOTENEW.Columns["SYNONYMS"].Caption = "Synonyms";
                dtbREMOTENEW.AcceptChanges();

                //Populate the SYNS grid
                if (m_dsSNOMEDCTLookup.Tables.IndexOf("SYNS") != -1)
                {
                    // A SYNS table left from an earlier search is cleared and refilled, rather
                    // than replaced, so the table object stays the same.
                    m_dsSNOMEDCTLookup.Tables["SYNS"].Constraints.Clear();
                    m_dsSNOMEDCTLookup.Tables["SYNS"].Clear();

                    foreach (DataRow row in dtbREMOTENEW.Rows)
                    {
                        m_dsSNOMEDCTLookup.Tables["SYNS"].ImportRow(row);
                    }
                }
                else
                {
                    // The relation added next uses CONCID and no constraints, so AllData needs no
                    // unique CONCID and SYNS rows need no matching parent.
                    m_dsSNOMEDCTLookup.Tables.Add(dtbREMOTENEW);
                }

                //Create the data releation between the AllData grid and the SYNS grid using the CONCID (Concept ID) values 
                m_dsSNOMEDCTLookup.Relations.Add("SYNS", m_dsSNOMEDCTLookup.Tables["AllData"].Columns["CONCID"], m_dsSNOMEDCTLookup.Tables["SYNS"].Columns["CONCID"], false);
            }

            // Binding the DataSet makes AllData the root band and, when the relation exists, SYNS
            // its child band.
            ugdSNOMEDResults.DataSource = m_dsSNOMEDCTLookup;

            //Set the SearchGrid to hide all but the PRB_TRM (Problem) and MAPPED_ICD columns
            //used to hide values the are needed to allow for the Tree structure style of the SYNS grid.
            foreach (UltraGridColumn column in ugdSNOMEDResults.Rows.Band.Columns)
            {
                // Every root column is hidden first. Only PRB_TRM is shown again, plus ISA and
                // MAPPED_ICD when no namespace is set.
                column.Hidden = true;
            }

            if (ugdSNOMEDResults.DisplayLayout.Bands.Exists("AllData"))
            {
                if (ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns.Exists("PRB_TRM"))
                {
                    ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns["PRB_TRM"].Hidden = false;
                }

                if (this.Namespace == null || this.Namespace == string.Empty)
                {
                    if (ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns.Exists("ISA"))
                    {
                        ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns["ISA"].Hidden = false;
                        ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns["ISA"].CellMultiLine = Infragistics.Win.DefaultableBoolean.True;

                    }
                    if (ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns.Exists("MAPPED_ICD"))
                    {
                        ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns["MAPPED_ICD"].Hidden = false;
                        // Keeps the code column at least 75 pixels wide when the columns are
                        // fitted to the grid.
                        ugdSNOMEDResults.DisplayLayout.Bands["AllData"].Columns["MAPPED_ICD"].MinWidth = 75;
                    }
                }
            }

            ////Set the SearchGrid SYNS columns to hide the internal columns
            if (radFully.Checked)
            {
                if (ugdSNOMEDResults.DisplayLayout.Bands.Exists("SYNS"))
                {
                    ////Hide all values that the user is NOT suppose to be able to see, mainly used to allow additional  
                    ////features to go behind the scene.
                    if (ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns.Exists("CONCID"))
                    {
                        ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns["CONCID"].Hidden = true;
                    }
                    if (ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns.Exists("DESC_ID"))
                    {
                        ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns["DESC_ID"].Hidden = true;
                    }
                    if (ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns.Exists("MAPPED_ICD"))
                    {
                        ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns["MAPPED_ICD"].Hidden = true;
                    }
                    if (ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns.Exists("SUBSETS"))
                    {
                        ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns["SUBSETS"].Hidden = true;
                    }
                    if (ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns.Exists("PROMPT_LATERALITY"))
                    {
                        ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns["PROMPT_LATERALITY"].Hidden = true;
                    }
                    if (ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns.Exists("DEFAULT_STATUS"))
                    {
                        ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns["DEFAULT_STATUS"].Hidden = true;
                    }
                    //Hide SYN_SORT column for external users
                    if (this.Namespace != null && this.Namespace != string.Empty)
                    {
                        if (ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns.Exists("SYN_SORT"))
                        {
                            ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns["SYN_SORT"].Hidden = true;

                        }
                    }
                }
            }

            //Set grid headers to hide SYNS headers and wrap AllData Grid Headers
            if (radFully.Checked)
            {
                // The child band shows no header row of its own.
                ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].ColHeadersVisible = false;

                ugdSNOMEDResults.DisplayLayout.Bands["SYNS"].Columns["SYNONYMS"].ColSpan = 2;  ////Make this column span, the hidden Concept ID and Description ID columns
            }
            // AllData headers get two lines, so wrapped captions such as "'is a' relationship"
            // fit.
            ugdSNOMEDResults.DisplayLayout.Bands["AllData"].ColHeaderLines = 2; ////Sets the AllData column height to wrap two lines

            ugdSNOMEDResults.DisplayLayout.Override.WrapHeaderText = Infragistics.Win.DefaultableBoolean.True;
            // Sizes the columns to the visible rows, then fits all columns to the grid width.
            ugdSNOMEDResults.DisplayLayout.PerformAutoResizeColumns(false, PerformAutoSizeType.VisibleRows, true);
            ugdSNOMEDResults.DisplayLayout.AutoFitStyle = AutoFitStyle.ResizeAllColumns;
                        
            if (ugdSNOMEDResults.Rows.Count > 0)
            {
                // Applies the current subset selection to the new rows.
                ExecuteSubsetFilter();

                if (radFully.Checked)
                {
                    // The expand and collapse tools are enabled only for fully-specified-name
                    // results, because only those have a child band.
                    utbmSNOMED.Tools["Right Click Menu"].SharedProps.Visible = true;
                    utbmSNOMED.Enabled = true;
                    utbmSNOMED.Tools["Expand All"].SharedProps.Enabled = true;
                    utbmSNOMED.Tools["Expand Selected"].SharedProps.Enabled = true;
                    utbmSNOMED.Tools["Collapse All"].SharedProps.Enabled = true;
                    utbmSNOMED.Tools["Collapse Selected"].SharedProps.Enabled = true;
                    ubtnExpandAll.Enabled = true;
                }
                else
                {
                    utbmSNOMED.Tools["Right Click Menu"].SharedProps.Visible = false;
                    utbmSNOMED.Enabled = false;
                    utbmSNOMED.Tools["Expand All"].SharedProps.Enabled = false;
                    utbmSNOMED.Tools["Expand Selected"].SharedProps.Enabled = false;
                    utbmSNOMED.Tools["Collapse All"].SharedProps.Enabled = false;
                    utbmSNOMED.Tools["Collapse Selected"].SharedProps.Enabled = false;
                    ubtnExpandAll.Enabled = false;
                }
                // The expand toggle starts again at "Expand All" for each new result.
                ubtnExpandAll.Text = "Expand All";
            }
            else
            {
                // With no rows, the expand tools are disabled and the right-click menu is hidden.
                utbmSNOMED.Tools["Expand All"].SharedProps.Enabled = false;
                utbmSNOMED.Tools["Expand Selected"].SharedProps.Enabled = false;
                utbmSNOMED.Tools["Collapse All"].SharedProps.Enabled = false;
                utbmSNOMED.Tools["Collapse Selected"].SharedProps.Enabled = false;
                ubtnExpandAll.Enabled = false;
                utbmSNOMED.Tools["Right Click Menu"].SharedProps.Visible = false;
            }

            #endregion

        }

        /// <summary>
        /// Hides the top-level grid rows that belong to none of the selected subsets, and shows
        /// every row when there is no selection or there are no rows. A row's SUBSETS cell lists
        /// names split by character 28, compared exactly with each selected SUBSET value. For
        /// example, a row listing "A" and "C" stays visible when "C" is selected and is hidden when
        /// only "B" is.
        /// </summary>
        private void ExecuteSubsetFilter()
        {
            if (lstSubset.SelectedItems.Count > 0 && ugdSNOMEDResults.Rows.Count > 0)
            {
                foreach (UltraGridRow row in ugdSNOMEDResults.Rows)
                {
                    // All rows start hidden, so only the matching rows reappear.
                    row.Hidden = true;
                }

                foreach (UltraGridRow row in ugdSNOMEDResults.Rows)
                {
                    string[] temp = UGCToStr(row, "SUBSETS").Split(Convert.ToChar(28));

                    foreach (string str in temp)
                    {
                        if (str != "")
                        {
                            foreach (System.Data.DataRowView rw in lstSubset.SelectedItems)
                            {
                                if (str == rw["SUBSET"].ToString())
                                {
                                    row.Hidden = false;
                                    // Ends the scan of selected items for this name; later names
                                    // in the same row can only show it again.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (UltraGridRow row in ugdSNOMEDResults.Rows)
                {
                    row.Hidden = false;
                }
            }
            // Refits the columns, because the set of visible rows has changed.
            ugdSNOMEDResults.DisplayLayout.PerformAutoResizeColumns(false, PerformAutoSizeType.VisibleRows, true);
            ugdSNOMEDResults.DisplayLayout.AutoFitStyle = AutoFitStyle.ResizeAllColumns;
        }

        #endregion
        
        #region MISCELLANEOUS FUNCTIONS

        /// <summary>
        /// Returns the Concept ID and the Description of the term selected in the SNOMED CT Grid.
        /// </summary>
        private void ReturnSelectedSNOMED()
        {
            // Does nothing unless exactly one row is selected. Otherwise it fills the return
            // properties, may ask for laterality, and closes the form.
            if (this.ugdSNOMEDResults.Selected.Rows.Count == 1)
            {
                UltraGridRow row = this.ugdSNOMEDResults.Selected.Rows[0];

                if (radFully.Checked)
                {
                    // Both bands carry CONCID, because SYNS rows copy it from their parent.
                    this.ConceptID = UGCToStr(row, "CONCID");

                    //A synonym row returns its own Description ID and synonym text.
                    if (row.Band.Columns.Exists("DESC_ID"))
                    {
                        this.DescriptionID = UGCToStr(row, "DESC_ID");
                        this.Description = UGCToStr(row, "SYNONYMS");
                    }
                    else
                    {
                        // A concept row in this mode returns its preferred description ID and
                        // preferred term.
                        this.DescriptionID = UGCToStr(row, "PREF_DSC");
                        this.Description = UGCToStr(row, "PREF_TRM");
                    }
                }

                if (radSynonym.Checked)
                {
                    this.ConceptID = UGCToStr(row, "CONCID");
                    // In synonym mode, the matched description's ID and text are returned.
                    this.DescriptionID = UGCToStr(row, "PRB_DSC");
                    this.Description = UGCToStr(row, "PRB_TRM");
                }

                string temp = UGCToStr(row, "MAPPED_ICD");

                // Line feeds become '^', so codes shown on separate lines are returned joined, for
                // example "A^B".
                this.ICD = temp.Replace(Convert.ToChar(10).ToString(), Convert.ToChar(94).ToString());

                this.DefaultStatus = UGCToStr(row, "DEFAULT_STATUS");

                // Any value other than "1", including an empty one, gives 0.
                if (UGCToStr(row, "REQUIRE_EPISODICITY") == "1")
                {
                    this.RequireEpisodicity = 1;
                }
                else
                {
                    this.RequireEpisodicity = 0;
                }


                if (EnableLaterality)
                {
                    if (row.Band.Columns.Exists("PROMPT_LATERALITY"))
                    {
                        // Laterality is asked for only when EnableLaterality is on and the row's
                        // PROMPT_LATERALITY is "1".
                        if (UGCToStr(row, "PROMPT_LATERALITY") == "1")
                        {
                            DisplayLaterality = 1;
                            InternalLateralityValues = "";
                            ExternalLateralityValues = "";
                            // A new dialog is created for each prompt and stored in the static
                            // field.
                            m_Laterality = new Laterality();
                            // The dialog is disposed once closed; its LateralityValue stays readable.
                            DialogResult drLaterality = m_Laterality.ShowDialog();
                            m_Laterality.Dispose();

                            if (drLaterality == DialogResult.OK)
                            {
                                // Each choice sets a code pair and a readable pair, both joined by
                                // '|'. "Unspecified" keeps only the first part of each pair, and
                                // any other value clears both.
                                switch (m_Laterality.LateralityValue)
                                {
                                    case "Left":
                                        InternalLateralityValues = "272741003|7771000";
                                        ExternalLateralityValues = "Laterality|Left";
                                        break;
                                    case "Right":
                                        InternalLateralityValues = "272741003|24028007";
                                        ExternalLateralityValues = "Laterality|Right";
                                        break;
                                    case "Bilateral":
                                        InternalLateralityValues = "272741003|51440002";
                                        ExternalLateralityValues = "Laterality|Bilateral";
                                        break;
                                    case "Unspecified":
                                        InternalLateralityValues = "272741003|";
                                        ExternalLateralityValues = "Laterality|";
                                        break;
                                    default:
                                        InternalLateralityValues = "";
                                        ExternalLateralityValues = "";
                                        break;
                                }
                            }
                            else
                            {
                                // Cancelling the laterality dialog leaves the lookup open with
                                // nothing returned; DisplayLaterality stays 1 and both laterality
                                // strings stay empty.
                                return;
                            }
                        }
                        else
                        {
                            DisplayLaterality = 0;
                            InternalLateralityValues = "";
                            ExternalLateralityValues = "";
                        }
                    }
                }

                // The result count is saved before closing; FormClosing saves it again.
                ReturnNumberofRecords();

                ubtnSelect.Focus();
                // No DialogResult is set here; when the form is shown with ShowDialog, Close
                // reports Cancel, as the Cancel button does.
                this.Close();
            }
        }

        /// <summary>
        /// Writes the checked result-count radio back to NumberofRecords as "25", "50", "100",
        /// "200" or "ALL", the same strings Startup reads.
        /// </summary>
        private void ReturnNumberofRecords()
        {
            if (radResults25.Checked)
            {
                NumberofRecords = Convert.ToString(25);
            }
            else if (radResults50.Checked)
            {
                NumberofRecords = Convert.ToString(50);
            }
            else if (radResults100.Checked)
            {
                NumberofRecords = Convert.ToString(100);
            }
            else if (radResults200.Checked)
            {
                NumberofRecords = Convert.ToString(200);
            }
            else if (radResultsALL.Checked)
            {
                NumberofRecords = "ALL";
            }
        }

        /// <summary>
        /// This is a wrapper function to quickly return the row value of the user specified column
        /// </summary>
        /// <param name="row"></param>
        /// <param name="strColumnName"></param>
        /// <returns></returns>
        public static string UGCToStr(UltraGridRow row, string strColumnName)
        {
            try
            {
                object objValue;

                // A missing column shows a message naming it and returns an empty string.
                if (row.Band.Columns.Exists(strColumnName))
                {
                    objValue = row.GetCellValue(row.Band.Columns[strColumnName]);
                }
                else
                {
                    MessageBox.Show("Invalid Column Name Referenced: " + strColumnName);
                    return string.Empty;
                }

                // DBNull gives an empty string. A null value throws at GetType inside the try and
                // also ends as an empty string through the catch.
                if (objValue.GetType() == typeof(System.DBNull))
                {
                    return string.Empty;
                }

                string strResult = objValue.ToString();

                if (strResult == null)
                {
                    return string.Empty;
                }

                return strResult;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// This function returns the Remote Query Results.
        /// It keeps trying until a valid result is obtained from RPMS, and exits the application
        /// when the network connection to the server is found to be broken.
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public DataTable RPMSDataTable(string strSQL, string strTableName)
        {
            DataTable dbTableRPMSTemp = null;

            // Loops until the session returns a table. Network failures end the process with exit
            // code 1 after a message: an InvalidOperationException, an IOException, or another
            // exception whose message, and inner message if any, mention BMXNetLib.ReceiveString.
            // Other exceptions go to the caller.
            do
            {
                try
                {
                    DateTime dtTemp1 = DateTime.Now;
                    dbTableRPMSTemp = SNOMEDCTRemoteSession.TableFromCommand(strSQL);
                    // Naming the table here is what lets the callers find it in the DataSet as
                    // "AllData" or bind it as "Subset".
                    dbTableRPMSTemp.TableName = strTableName;

                    break;
                }
                catch (System.InvalidOperationException fexception)
                {
                    Type type;
                    type = fexception.GetType();

                    if (MessageBox.Show("It appears that the network connection to the server has been broken.", "SNOMED CT Lookup network connection to server broken", MessageBoxButtons.OK, MessageBoxIcon.Hand) == DialogResult.OK)
                    {
                        // Pressing OK ends the whole process with code 1, not just this form.
                        Environment.Exit(1);
                    }
                    else
                    {
                        dbTableRPMSTemp = this.RPMSDataTable(strSQL, strTableName);
                        break;
                    }
                }
                catch (System.IO.IOException fexception)
                {
                    Type type;
                    type = fexception.GetType();

                    if (MessageBox.Show("It appears that the network connection to the server has been broken.", "SNOMED CT Lookup network connection to server broken", MessageBoxButtons.OK, MessageBoxIcon.Hand) == DialogResult.OK)
                    {
                        Environment.Exit(1);
                    }
                    else
                    {
                        dbTableRPMSTemp = this.RPMSDataTable(strSQL, strTableName);
                        break;
                    }
                }
                catch (System.Exception fexception)
                {
                    if (fexception.Message != null && !fexception.Message.Contains("BMXNetLib.ReceiveString"))
                    {
                        // Exceptions not tied to BMXNetLib.ReceiveString are passed on, which is
                        // where the callers' RPC error checks apply.
                        throw;
                    }
                    else if (fexception.InnerException != null && fexception.InnerException.Message != null && !fexception.InnerException.Message.Contains("BMXNetLib.ReceiveString"))
                    {
                        throw;
                    }
                    else
                    {
                        if (MessageBox.Show("It appears that the network connection to the server has been broken.", "SNOMED CT Lookup network connection to server broken", MessageBoxButtons.OK, MessageBoxIcon.Hand) == DialogResult.OK)
                        {
                            Environment.Exit(1);
                        }
                        else
                        {
                            dbTableRPMSTemp = null;
                        }
                    }
                }

            } while (dbTableRPMSTemp == null);

            return dbTableRPMSTemp;
        }

        /// <summary>
        /// This function clears the display grid whenever 
        /// changes are made to the selected search options.
        /// </summary>
        private void ClearGrid()
        {
            //clear the SNOMED CT Grid.
            if (this.ugdSNOMEDResults.DataSource != null)
            {

                // Removes the relation and empties the tables but keeps them in the DataSet, so
                // the next search imports into the same tables.
                if (m_dsSNOMEDCTLookup.Relations.IndexOf("SYNS") != -1)
                {
                    m_dsSNOMEDCTLookup.Relations.Remove("SYNS");
                }

                if (m_dsSNOMEDCTLookup.Tables.IndexOf("AllData") != -1)
                {
                    m_dsSNOMEDCTLookup.Tables["AllData"].Constraints.Clear();

                    if (m_dsSNOMEDCTLookup.Tables.IndexOf("SYNS") != -1)
                    {
                        m_dsSNOMEDCTLookup.Tables["SYNS"].Constraints.Clear();
                        m_dsSNOMEDCTLookup.Tables["SYNS"].Clear();
                    }
                    
                    m_dsSNOMEDCTLookup.Tables["AllData"].Clear();
                    ugdSNOMEDResults.DataSource = m_dsSNOMEDCTLookup;

                    // The toggle caption is reset along with the rows it refers to.
                    ubtnExpandAll.Text = "Expand All";
                }
            }
            // The status label is cleared even when no results were bound.
            lblDescription.Text = "";
        }

        #endregion

        #region Grid.Enter and Grid.Leave Common Functions

        /// <summary>
        /// This function is used to modify the header appearance when the grids get focus.  
        /// </summary>
        /// <param name="ugd"></param>
        public static void ugd_Enter_Common(UltraGrid ugd)
        {
            if (ugd != null && !ugd.Disposing)
            {
                // Darkens the caption and header backgrounds while the grid has focus;
                // ugd_Leave_Common resets them to their defaults.
                ugd.DisplayLayout.CaptionAppearance.BackColor = System.Drawing.SystemColors.ControlDark;
                ugd.DisplayLayout.Override.HeaderAppearance.BackColor = System.Drawing.SystemColors.ControlDark;
            }
        }

        /// <summary>
        /// This function is used to modify the header appearance when the grids lose focus. 
        /// </summary>
        /// <param name="ugd"></param>
        public static void ugd_Leave_Common(UltraGrid ugd)
        {
            if (ugd != null && !ugd.Disposing)
            {
                ugd.DisplayLayout.CaptionAppearance.ResetBackColor();
                ugd.DisplayLayout.Override.HeaderAppearance.ResetBackColor();
            }
        }
        #endregion

        #region BUTTON - CONTROL FUNCTIONS

        /// <summary>
        /// Returns the selection only when exactly one row is selected; zero or several rows show
        /// an error instead.
        /// </summary>
        private void ubtnSelect_Click(object sender, System.EventArgs e)
        {
            if(ugdSNOMEDResults.Selected.Rows.Count == 1)
            {
                ReturnSelectedSNOMED();
                return;
            }
            
            if(ugdSNOMEDResults.Selected.Rows.Count == 0)
            {
                MessageBox.Show(this, "Please select a SNOMED to return.", "SNOMED CT Lookup  Error" , MessageBoxButtons.OK,MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show(this, "Please select only 1 SNOMED to return.", "SNOMED CT Lookup  Error" , MessageBoxButtons.OK,MessageBoxIcon.Error);
            return;
        }

        private void txtSearch_Enter(object sender, System.EventArgs e)
        {
            //automatically select the text inside of the textbox.
            this.txtSearch.Select();
        }

        /// <summary>
        /// Deal with possible multiple selected rows in Searche Results grid.
        /// Also, prevent selection of entries in Searche Results grid by user clicks.
        /// </summary>
        private void ugdSNOMEDResults_BeforeCellActivate(object sender, CancelableCellEventArgs e)
        {
            // prevent Searche Results grid selection by user click like that did 
            // but that returns current row to current (selected) state only if had 
            // only single row selected, otherwise is lost forever...

            e.Cancel = true;

            // solution? and Searche Results grid right click context menu use of selected row.
            // clear before setting current selected row must know in case another row
            // was selected and needs to be decolored (by clearing it).
            this.ugdSNOMEDResults.Selected.Rows.Clear();

            // Since cell activation is cancelled, selecting the row here is what makes a click
            // select it; clearing the selection first keeps at most one row selected and removes
            // the old highlight.
            e.Cell.Row.Selected = true;
            ((Infragistics.Win.ISelectionManager)this.ugdSNOMEDResults).SetPivotItem(e.Cell.Row, false);
        }
        //Added to prevent users from entering a ^ into the search box
        private void txtSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            // '^' is blocked only as a typed key; pasted text holding '^' or '|' is still stopped
            // by ExecuteSearch.
            if (e.KeyChar == '^')    
            {                
                e.Handled = true;            
            }

            // Enter (character 13) makes the same search choice as Startup: ALL or FILTERED when
            // subsets are locked, else GARRALIN. Unlike the search buttons, this path does not
            // test for empty text, show the single-word warning, or switch to FILTERED for a
            // namespace.
            if (e.KeyChar == Convert.ToChar(13))
            {
                if(alLocked.Count > 0)
                {
                    this.ubtnALLSNOMED.Focus();

                    if(lstSubset.Items.Count == alLocked.Count)
                    {
                        ExecuteSearch(this.txtSearch.Text, "FILTERED");
                    }
                    else
                    {
                        ExecuteSearch(this.txtSearch.Text, "ALL");
                    }
                }
                else
                {
                    this.ubtnIHSSNOMED.Focus();
                    ExecuteSearch(this.txtSearch.Text, "GARRALIN");
                }
            }
        }

        /// <summary>
        /// This function is called when search button is clicked or enter is hit after text is entered in the text box.
        /// </summary>
        private void ubtnSearch_Click(object sender, System.EventArgs e)
        {
            
            // Empty text stops here, before the warning and before any request.
            if (this.txtSearch.Text == "")
            {
                MessageBox.Show(this, "Please enter search text, before clicking either GARRALIN SNOMED or ALL SNOMED buttons.");
                return;
            }

            if (!blnALLConfirmed)
            {
                // The warning appears for ALL results when the text has no space; for example,
                // "pain" triggers it and "chest pain" does not.
                if (radResultsALL.Checked && !txtSearch.Text.Contains(" "))
                {
                    if (MessageBox.Show(this, "Warning:  Searching on one word could return a large result set and take a long time to complete.\n\nDo you wish to continue?", "SNOMED CT Lookup Warning" , MessageBoxButtons.OKCancel,MessageBoxIcon.Error) == DialogResult.Cancel)
                    {
                        // Cancelling leaves the form and its results as they were, and the warning
                        // appears again on the next try.
                        return;
                    }
                    else
                    {
                        blnALLConfirmed = true;
                    }
                }
            }

            //For the time when the local search is taking place, set the form cursor to the hourglass
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            //If GARRALIN Problem List Search, then search for type GARRALIN
            //ELSE search for type ALL
            if (((Infragistics.Win.Misc.UltraButton)sender).Name.ToString() == "ubtnIHSSNOMED")
            {
                ubtnIHSSNOMED.Focus();
                // With a namespace, the GARRALIN button (captioned "Search") runs a FILTERED search
                // over the selected subsets.
                if (this.Namespace != null && this.Namespace != string.Empty)
                {
                    ExecuteSearch(this.txtSearch.Text, "FILTERED");
                }
                else
                {
                    ExecuteSearch(this.txtSearch.Text, "GARRALIN");
                }
            }
            else
            {
                ubtnALLSNOMED.Focus();
                // The ALL button switches to FILTERED only when every listed subset is locked. The
                // first test keeps ALL when nothing is locked and nothing is listed, where both
                // counts are 0.
                if (alLocked.Count > 0 && lstSubset.Items.Count == alLocked.Count)
                {
                    ExecuteSearch(this.txtSearch.Text, "FILTERED");
                }
                else
                {
                    ExecuteSearch(this.txtSearch.Text, "ALL");
                }
            }

            //Now that the local search is complete, return the form cursor to the default.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Closes without changing the return properties; only the result count is saved, and the
        /// button's DialogResult is Cancel.
        /// </summary>
        private void ubtnCancel_Click(object sender, System.EventArgs e)
        {
            ReturnNumberofRecords();
            this.Close();
        }

        /// <summary>
        /// Double-clicking a row returns it through the same path as Select.
        /// </summary>
        private void ugdSNOMEDResults_DoubleClickRow(object sender, DoubleClickRowEventArgs e)
        {
            ReturnSelectedSNOMED();
        }

        /// <summary>
        /// Used as the results grid's Enter handler, so the sender is cast to UltraGrid.
        /// </summary>
        private void ugd_Enter(object sender, System.EventArgs e)
        {
            if (sender != null)
            {
                ugd_Enter_Common((UltraGrid)sender);
            }
        }

        private void ugd_Leave(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Enter pressed in the grid returns the single selected row, or shows a message when none
        /// or several rows are selected; Handled is set to true only on success.
        /// </summary>
        private void ugdSNOMEDResults_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == Convert.ToChar(13) && !this.txtSearch.Focused)
            {
                e.Handled = false;

                if (ugdSNOMEDResults.Focused)
                {
                    if (ugdSNOMEDResults.Selected.Rows.Count == 1)
                    {
                        ReturnSelectedSNOMED();
                        e.Handled = true;
                        return;
                    }

                    if (ugdSNOMEDResults.Selected.Rows.Count == 0)
                    {
                        MessageBox.Show(this, "Please select a SNOMED to return.", "SNOMED CT Lookup Error" , MessageBoxButtons.OK,MessageBoxIcon.Error);
                        return;
                    }

                    MessageBox.Show(this, "Please select only 1 SNOMED to return.", "SNOMED CT Lookup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
        }
        #endregion

        #region Control Events - Load, onResize, etc.

        /// <summary>
        /// Closing by any button or by the window's close box saves the result count for the
        /// caller.
        /// </summary>
        private void DSNOMEDCTLookup_FormClosing(object sender, FormClosingEventArgs e)
        {
            ReturnNumberofRecords();
        }

        /// <summary>
        /// Caller settings are applied before Startup, so the namespace changes to the buttons are
        /// in place before any automatic search runs.
        /// </summary>
        private void DSNOMEDCTLookup_Load(object sender, EventArgs e)
        {
            // If either dimension is nonzero the whole size is applied, so only 0 by 0 keeps the
            // designer size.
            if (this.FormSize.Width != 0 || this.FormSize.Height != 0)
            {
                this.Size = this.FormSize;
            }

            if (this.FormTitle != null && this.FormTitle != string.Empty)
            {
                this.Text = this.FormTitle;
            }

            if (this.Namespace != null && this.Namespace != string.Empty)
            {
                //Hides the ALLSNOMED Search Button for external users
                ubtnALLSNOMED.Enabled = false;
                ubtnALLSNOMED.Visible = false;

                //Renames the GARRALIN SNOMED Button to Search for external users
                ubtnIHSSNOMED.Text = "Search";
            }

            Startup();
        }

        /// <summary>
        /// When collapsed, the filter box shows its caption vertically on the left in a larger bold
        /// font, so it stays readable as a narrow strip; when expanded, it returns to the normal
        /// header.
        /// </summary>
        private void uegbSNOMEDFilters_ExpandedStateChanged(object sender, EventArgs e)
        {
            Infragistics.Win.Misc.UltraExpandableGroupBox temp = (Infragistics.Win.Misc.UltraExpandableGroupBox)sender;

            if (temp.Expanded)
            {
                temp.HeaderPosition = Infragistics.Win.Misc.GroupBoxHeaderPosition.Default;
                temp.VerticalTextOrientation = Infragistics.Win.Misc.GroupBoxVerticalTextOrientation.Default;
                temp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            }
            else
            {
                temp.HeaderPosition = Infragistics.Win.Misc.GroupBoxHeaderPosition.Left;
                temp.VerticalTextOrientation = Infragistics.Win.Misc.GroupBoxVerticalTextOrientation.Up;
                temp.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Bold);
            }
        }

        /// <summary>
        /// Runs on each user change to the subset list. Locked subsets are selected again, so a
        /// locked item cannot be deselected, and then the grid is refiltered.
        /// </summary>
        private void lstSubset_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Suspends drawing while the controls are being updated.
            lstSubset.SuspendLayout();

            if (alLocked.Count > 0)
            {
                for (int i = 0; i < alLocked.Count; i++)
                {
                    string currentStr = string.Empty;

                    for (int j = 0; j < lstSubset.Items.Count; j++)
                    {
                        System.Data.DataRowView temp = (System.Data.DataRowView)lstSubset.Items[j];
                        currentStr = temp["SUBSET"].ToString();
                        if (currentStr.Length > 0 && alLocked[i].ToString().ToUpper() == currentStr.ToUpper())
                        {
                            // The handler is detached around SetSelected, so the reselect does not
                            // run this method again.
                            lstSubset.SelectedIndexChanged -= new System.EventHandler(this.lstSubset_SelectedIndexChanged);
                            lstSubset.SetSelected(j, true);
                            lstSubset.SelectedIndexChanged += new System.EventHandler(this.lstSubset_SelectedIndexChanged);
                        }
                    }
                }
            }

            //Resumes drawing on the specified control after it has been suspended
            lstSubset.ResumeLayout();
            ExecuteSubsetFilter();
        }

        /// <summary>
        /// Refits the grid columns whenever the results panel changes size.
        /// </summary>
        private void pnlSNOMEDResults_Resize(object sender, EventArgs e)
        {
            ugdSNOMEDResults.DisplayLayout.Override.WrapHeaderText = Infragistics.Win.DefaultableBoolean.True;
            ugdSNOMEDResults.DisplayLayout.PerformAutoResizeColumns(false, PerformAutoSizeType.VisibleRows, true);
            ugdSNOMEDResults.DisplayLayout.AutoFitStyle = AutoFitStyle.ResizeAllColumns;
        }

        /// <summary>
        /// Enables Select and shows the row's default status. When laterality is on and the row
        /// asks for it, a note is added; for example, status "A" plus the note gives "Default
        /// Status: A            * Laterality Required".
        /// </summary>
        private void ugdSNOMEDResults_Click(object sender, EventArgs e)
        {
            if(ugdSNOMEDResults.Selected.Rows.Count > 0)
            {
                UltraGridRow row = ugdSNOMEDResults.Selected.Rows[0];
                ubtnSelect.Enabled = true;

                // Without a DEFAULT_STATUS column, the label keeps its previous text and any
                // laterality note is added after it.
                if (row.Band.Columns.Exists("DEFAULT_STATUS"))
                {
                    if (UGCToStr(row, "DEFAULT_STATUS") != "")
                    {
                        lblDescription.Text = "Default Status: " + UGCToStr(row, "DEFAULT_STATUS");
                    }
                    else
                    {
                        lblDescription.Text = "";
                    }
                }

                if (this.EnableLaterality)
                {
                    if (row.Band.Columns.Exists("PROMPT_LATERALITY"))
                    {
                        if (UGCToStr(row, "PROMPT_LATERALITY") == "1")
                        {
                            if (lblDescription.Text == "")
                                lblDescription.Text = lblDescription.Text + "* Laterality Required";
                            else
                                lblDescription.Text = lblDescription.Text + "            * Laterality Required";
                        }
                    }
                }

            }
            else
            {
                ubtnSelect.Enabled = false;
            }
        }

        /// <summary>
        /// The caption holds the toggle's state: "Expand All" expands every row and its
        /// descendants, and any other caption collapses them.
        /// </summary>
        private void ubtnExpandAll_Click(object sender, EventArgs e)
        {
            if (ubtnExpandAll.Text == "Expand All")
            {
                ugdSNOMEDResults.Rows.ExpandAll(true);
                ubtnExpandAll.Text = "Collapse All";
            }
            else
            {
                ugdSNOMEDResults.Rows.CollapseAll(true);
                ubtnExpandAll.Text = "Expand All";
            }
        }

        /// <summary>
        /// Same logic as the Click handler, so selection changes made without a click also update
        /// the Select button and the status label.
        /// </summary>
        private void ugdSNOMEDResults_AfterSelectChange(object sender, AfterSelectChangeEventArgs e)
        {
            if(ugdSNOMEDResults.Selected.Rows.Count > 0)
            {
                UltraGridRow row = ugdSNOMEDResults.Selected.Rows[0];
                ubtnSelect.Enabled = true;

                if (row.Band.Columns.Exists("DEFAULT_STATUS"))
                {
                    if (UGCToStr(row, "DEFAULT_STATUS") != "")
                    {
                        lblDescription.Text = "Default Status: " + UGCToStr(row, "DEFAULT_STATUS");
                    }
                    else
                    {
                        lblDescription.Text = "";
                    }
                }

                if (this.EnableLaterality)
                {
                    if (row.Band.Columns.Exists("PROMPT_LATERALITY"))
                    {
                        if (UGCToStr(row, "PROMPT_LATERALITY") == "1")
                        {
                            if(lblDescription.Text == "")
                                lblDescription.Text =  lblDescription.Text + "* Laterality Required";
                            else
                                lblDescription.Text =  lblDescription.Text + "            * Laterality Required";
                        }
                    }
                }
            }
            else
            {
                ubtnSelect.Enabled = false;
            }
        }

        /// <summary>
        /// Handles the right-click menu tools. Expanding all sets the toolbar button caption to
        /// "Collapse All", and any collapse sets it back, so the button's next press does the
        /// opposite; "Expand Selected" leaves the caption unchanged.
        /// </summary>
        private void utbmSNOMED_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            switch (e.Tool.Key)
            {
                case "Expand Selected":
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    foreach (UltraGridRow row in ugdSNOMEDResults.Selected.Rows)
                    {
                        row.Expanded = true;
                    }
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    break;
                case "Expand All":
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    ugdSNOMEDResults.Rows.ExpandAll(true);
                    ubtnExpandAll.Text = "Collapse All";
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    break;
                case "Collapse Selected":
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    foreach (UltraGridRow row in ugdSNOMEDResults.Selected.Rows)
                    {
                        row.Expanded = false;
                    }
                    ubtnExpandAll.Text = "Expand All";
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    break;
                case "Collapse All":
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    ugdSNOMEDResults.Rows.CollapseAll(true);
                    ubtnExpandAll.Text = "Expand All";
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    break;
            }
        }

        /// <summary>
        /// Runs on any change of this radio, checked or unchecked, since Checked is not tested. It
        /// clears the results and hides and disables every expand and collapse tool, because
        /// synonym results have no child band.
        /// </summary>
        private void radSynonym_CheckedChanged(object sender, EventArgs e)
        {

            ClearGrid();
            utbmSNOMED.Enabled = false;
            utbmSNOMED.Tools["Right Click Menu"].SharedProps.Visible = false;
            utbmSNOMED.Tools["Expand All"].SharedProps.Visible = false;
            utbmSNOMED.Tools["Expand Selected"].SharedProps.Visible = false;
            utbmSNOMED.Tools["Collapse All"].SharedProps.Visible = false;
            utbmSNOMED.Tools["Collapse Selected"].SharedProps.Visible = false;
            ubtnExpandAll.Visible = false;

            utbmSNOMED.Tools["Expand All"].SharedProps.Enabled = false;
            utbmSNOMED.Tools["Expand Selected"].SharedProps.Enabled = false;
            utbmSNOMED.Tools["Collapse All"].SharedProps.Enabled = false;
            utbmSNOMED.Tools["Collapse Selected"].SharedProps.Enabled = false;
            ubtnExpandAll.Enabled = false;
        }

        /// <summary>
        /// Also runs on any change of its radio. It clears the results and makes the expand tools
        /// visible but disabled; ExecuteSearch enables them once fully-specified-name results with
        /// rows arrive.
        /// </summary>
        private void radFully_CheckedChanged(object sender, EventArgs e)
        {
            ClearGrid();
            utbmSNOMED.Enabled = true;
            utbmSNOMED.Tools["Right Click Menu"].SharedProps.Visible = true;
            utbmSNOMED.Tools["Expand All"].SharedProps.Visible = true;
            utbmSNOMED.Tools["Expand Selected"].SharedProps.Visible = true;
            utbmSNOMED.Tools["Collapse All"].SharedProps.Visible = true;
            utbmSNOMED.Tools["Collapse Selected"].SharedProps.Visible = true;
            ubtnExpandAll.Visible = true;

            utbmSNOMED.Tools["Expand All"].SharedProps.Enabled = false;
            utbmSNOMED.Tools["Expand Selected"].SharedProps.Enabled = false;
            utbmSNOMED.Tools["Collapse All"].SharedProps.Enabled = false;
            utbmSNOMED.Tools["Collapse Selected"].SharedProps.Enabled = false;
            ubtnExpandAll.Enabled = false;
        }
        #endregion
    }
}
