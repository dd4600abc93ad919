/*
 * Shows prenatal pick lists from the remote session on the left and the terms of the selected list
 * as a check list on the right; ticking or unticking a term adds or removes that problem through
 * server commands. The Load event runs Startup, which hooks context and session events, sets the
 * column count and calls RefreshAll. RefreshAll queries edit status, patient sex, visit lock and
 * the EDD header to decide which controls are enabled, then calls BuildPIPPL, which reloads the
 * list box and calls UpdatePickingList to refill the terms. UpdatePickingList keeps a copy of the
 * last term response in PIPPLTable, and the hover handlers read it to show a term's full name.
 * Whenever the code changes items or check states itself, it detaches the check-state handler
 * first and reattaches it afterwards, so that its own changes never start an add or a delete.
 */
using System;
using System.Data;
using System.Windows.Forms;

using GalvoZa.BMXNet;
using GalvoZa.BMXNet.Model;
using GalvoZa.BMXNet.WinForm;
using Infragistics.Win;
using Infragistics.Win.UltraWinListView;

namespace GalvoZa.Xo.Components.PrenatalPickList.Forms
{
    internal partial class PIPPLComponent : UserControl, RemoteSessionConsumer, LocalConsumer
    {
        /// <summary>
        /// Every server request in this class goes through TableFromCommand on this session. Only
        /// the RemoteSession property setter assigns it.
        /// </summary>
        private RemoteSession _remoteSession;
        /// <summary>
        /// Supplies both the Context (patient and visit) and the EventServices used for
        /// subscriptions and refresh events.
        /// </summary>
        private LocalSession _localSession;
        /// <summary>
        /// Holds a copy of the most recent term table loaded by UpdatePickingList. The hover
        /// handler filters this copy by HIDDEN_PKIEN to find FULL_NAME, so it is null until a term
        /// list has been loaded.
        /// </summary>
        private DataTable _dtPIPPLTable;
        /// <summary>
        /// RefreshAll sets this back to true on every run. Only a CAN_EDIT status of "0" clears it.
        /// </summary>
        private bool _ViewOnly;

        public PIPPLComponent()
        {
            InitializeComponent();
        }

        #region Properties

        #region Consumer Properties
        /// <summary>
        /// Returns null when no LocalSession is set. HookEvents, SetPIPPLEnabled and RefreshAll
        /// test for that null. UpdatePickingList and the event handlers dereference it directly, so
        /// they need a session to be present.
        /// </summary>
        public Context Context
        {
            get
            {
                if (this.LocalSession != null)
                    return this.LocalSession.Context;
                else
                    return null;
            }
        }

        public LocalSession LocalSession
        {
            get { return _localSession; }
            set { _localSession = value; }
        }

        public RemoteSession RemoteSession
        {
            get { return _remoteSession; }
            set { _remoteSession = value; }
        }
        #endregion

        #region Class Properties
        private DataTable PIPPLTable
        {
            get { return _dtPIPPLTable; }
            set { _dtPIPPLTable = value; }
        }

        /// <summary>
        /// RefreshAll overwrites this value at the start of each run, so a value set from outside
        /// lasts only until the next refresh.
        /// </summary>
        public bool ViewOnly
        {
            get { return _ViewOnly; }
            set { _ViewOnly = value; }
        }

        /// <summary>
        /// Holds the IEN of the patient whose PCC topics were last subscribed. It is empty until
        /// the first patient is seen, and the empty value is what tells the code that there is
        /// nothing to unsubscribe.
        /// </summary>
        private string _strPatientIEN = System.String.Empty;
        private string PatientIEN
        {
            get { return _strPatientIEN; }
            set { _strPatientIEN = value; }
        }

        #endregion

        #endregion

        #region Methods

        #region Main Methods

        /// <summary>
        /// Called from the Load handler. txtColumn must be filled before RefreshAll runs, because
        /// BuildPIPPL reads it to size the list columns.
        /// </summary>
        public void Startup()
        {
            this.HookEvents();

            // The column count is 10 minus the scroll value. For example, Value 3 gives "7". The
            // designer starts Value at 9, so the list opens with one column.
            // vsbColumn_ValueChanged uses the same mapping.
            switch (this.vsbColumn.Value.ToString())
            {
                case "1": this.txtColumn.Text = "9"; break;
                case "2": this.txtColumn.Text = "8"; break;
                case "3": this.txtColumn.Text = "7"; break;
                case "4": this.txtColumn.Text = "6"; break;
                case "5": this.txtColumn.Text = "5"; break;
                case "6": this.txtColumn.Text = "4"; break;
                case "7": this.txtColumn.Text = "3"; break;
                case "8": this.txtColumn.Text = "2"; break;
                case "9": this.txtColumn.Text = "1"; break;
                default: this.txtColumn.Text = ""; break;
            }

            RefreshAll();
        }

        /// <summary>
        /// Adds the handlers; it never replaces them, so it is only meant to run once, from
        /// Startup. Without a Context nothing is hooked, and the control then reacts only to Load
        /// and VisibleChanged.
        /// </summary>
        private void HookEvents()
        {
            if (this.Context != null)
            {
                this.Context.Changed += new EventHandler<ContextChangedArgs>(Context_Changed);
                this.LocalSession.EventServices.RefreshRequested += new EventHandler(Session_RefreshRequested);

                // The new patient's three topics are subscribed first. The old patient's topics
                // are dropped only when a different IEN was recorded. For example, a recorded "12"
                // and a current "34" subscribe the three topics for 34 and unsubscribe those for
                // 12. The same IEN twice subscribes again and unsubscribes nothing.
                if (this.Context.HasPatient == true)
                {
                    // if patient exist and patient changes in IPL then unsubscribe old patient and subscribe to new patient
                    this.LocalSession.EventServices.Subscribe("PCC." + this.Context.Patient.Ien.ToString() + ".PIP");
                    this.LocalSession.EventServices.Subscribe("PCC." + this.Context.Patient.Ien.ToString() + ".REP");
                    this.LocalSession.EventServices.Subscribe("PCC." + this.Context.Patient.Ien.ToString() + ".PRB");

                    if (this.PatientIEN.ToString() != "" && this.PatientIEN.ToString() != this.Context.Patient.Ien.ToString())
                    {
                        this.LocalSession.EventServices.Unsubscribe("PCC." + this.PatientIEN.ToString() + ".PIP");
                        this.LocalSession.EventServices.Unsubscribe("PCC." + this.PatientIEN.ToString() + ".REP");
                        this.LocalSession.EventServices.Unsubscribe("PCC." + this.PatientIEN.ToString() + ".PRB");
                    }
                    // Recorded so that the next patient change, here or in Context_Changed, knows
                    // which topics to drop.
                    this.PatientIEN = this.Context.Patient.Ien.ToString();
                }

                // Any application event, whatever its arguments, leads to a full RefreshAll.
                this.LocalSession.EventServices.ApplicationEvent += new EventHandler<LocalEventArgs>(Session_ApplicationEvent);
            }
        }

        /// <summary>
        /// With a context but no visit, every control except the pick-list box is disabled and the
        /// method returns. Otherwise blnEnabled drives the browsing controls, and blnViewOnly
        /// disables only the check list so lists can still be browsed.
        /// </summary>
        private void SetPIPPLEnabled(bool blnEnabled, bool blnViewOnly)
        {
            // When Context is null this branch is skipped, and the flags below apply as passed in.
            // In this branch lbPickLists keeps whatever state it already had.
            if (this.Context != null && !this.Context.HasVisit)
            {
                this.ulvPickList.Enabled = false;
                this.cbFreqRank.Enabled = false;
                this.cbShowAll.Enabled = false;
                this.txtColumn.Enabled = false;
                this.vsbColumn.Enabled = false;
                return;
            }

            // Disabling also empties the pick-list box by dropping its data source. BuildPIPPL
            // rebinds it later.
            if (!blnEnabled)
            {
                this.lbPickLists.DataSource = null;
            }

            // While Show All is ticked the list box stays disabled even when blnEnabled is true.
            // This matches cbShowAll_CheckedChanged, which disables it on tick.
            if (this.cbShowAll.Checked)
            {
                this.lbPickLists.Enabled = false;
            }
            else
            {
                this.lbPickLists.Enabled = blnEnabled;
            }
            this.cbFreqRank.Enabled = blnEnabled;
            this.cbShowAll.Enabled = blnEnabled;
            this.txtColumn.Enabled = blnEnabled;
            this.vsbColumn.Enabled = blnEnabled;

            // A view-only call still leaves the browsing controls on, so lists can be switched and
            // sorted while no tick can be changed.
            if (blnViewOnly)
                this.ulvPickList.Enabled = false;
            else
                this.ulvPickList.Enabled = blnEnabled;
        }

        /// <summary>
        /// Needs a non-null Context. With no patient it does nothing. The two branches build the
        /// items the same way and differ only in the request: Show All always sends an empty
        /// pick-list piece, while the other branch sends the selected list's HIDDEN_PLIEN, or an
        /// empty piece when nothing is selected.
        /// </summary>
        private void UpdatePickingList()
        {
            if (this.Context.HasPatient)
            {
                if (this.cbShowAll.Checked)
                {
                    // The request is caret-separated: command name, pick-list IEN (left empty here
                    // by the double caret), then patient IEN.
                    DataTable rspGetPickingList = this.RemoteSession.TableFromCommand("BJPN GET PICK LIST^^" + this.Context.Patient.Ien.ToString(), "BJPNRPC");
                    // The copy is taken before sorting. The hover lookup depends only on
                    // HIDDEN_PKIEN and FULL_NAME, not on the order of rows.
                    this.PIPPLTable = rspGetPickingList.Copy();

                    // With frequency rank, terms are listed by FREQ from highest to lowest;
                    // otherwise they are listed alphabetically by SNOMED_TERM.
                    if (this.cbFreqRank.Checked)
                        rspGetPickingList.DefaultView.Sort = "FREQ DESC";
                    else
                        rspGetPickingList.DefaultView.Sort = "SNOMED_TERM";

                    // Detached so that clearing and rebuilding the items cannot reach the add or
                    // delete logic in ulvPickList_ItemCheckStateChanging.
                    this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    this.ulvPickList.Items.Clear();
                    foreach (DataRowView drv in rspGetPickingList.DefaultView)
                    {
                        UltraListViewItem ulviTerm = new UltraListViewItem();
                        // The key carries HIDDEN_PKIEN. The check handler sends it as the problem
                        // IEN, and the hover handler filters PIPPLTable by it.
                        ulviTerm.Key = drv["HIDDEN_PKIEN"].ToString();
                        ulviTerm.Value = drv["SNOMED_TERM"];

                        // The comparison ignores case, so "y" and "Y" both tick the item. Any
                        // other value, including an empty one, leaves it unchecked.
                        if (drv["PIP"].ToString().ToUpper() == "Y")
                        {
                            ulviTerm.CheckState = CheckState.Checked;
                        }

                        // A DISABLE flag of "Y" greys the item out, so its box cannot be toggled.
                        if (drv["DISABLE"].ToString().ToUpper() == "Y")
                        {
                            ulviTerm.Enabled = false;
                        }

                        this.ulvPickList.Items.Add(ulviTerm);
                    }
                    this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                }
                else
                {
                    DataTable rspGetPickingList;
                    // Without a selection, for example when the server returned no pick lists, the
                    // request is the same as the Show All request.
                    if (this.lbPickLists.SelectedItem != null)
                    {
                        DataRowView drvSelectedItem = (DataRowView)this.lbPickLists.SelectedItem;
                        string strPickingListIEN = drvSelectedItem["HIDDEN_PLIEN"].ToString();

                        // The selected list's HIDDEN_PLIEN fills the second piece of the request.
                        rspGetPickingList = this.RemoteSession.TableFromCommand("BJPN GET PICK LIST^" + strPickingListIEN + "^" + this.Context.Patient.Ien.ToString(), "BJPNRPC");
                    }
                    else
                    {
                        rspGetPickingList = this.RemoteSession.TableFromCommand("BJPN GET PICK LIST^^" + this.Context.Patient.Ien.ToString(), "BJPNRPC");
                    }
                    // As in the Show All branch, the unsorted copy is what the hover lookup reads.
                    this.PIPPLTable = rspGetPickingList.Copy();

                    if (this.cbFreqRank.Checked)
                        rspGetPickingList.DefaultView.Sort = "FREQ DESC";
                    else
                        rspGetPickingList.DefaultView.Sort = "SNOMED_TERM";

                    // Detached for the same reason as in the Show All branch.
                    this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    this.ulvPickList.Items.Clear();
                    foreach (DataRowView drv in rspGetPickingList.DefaultView)
                    {
                        UltraListViewItem ulviTerm = new UltraListViewItem();
                        ulviTerm.Key = drv["HIDDEN_PKIEN"].ToString();
                        ulviTerm.Value = drv["SNOMED_TERM"];

                        if (drv["PIP"].ToString().ToUpper() == "Y")
                        {
                            ulviTerm.CheckState = CheckState.Checked;
                        }

                        if (drv["DISABLE"].ToString().ToUpper() == "Y")
                        {
                            ulviTerm.Enabled = false;
                        }

                        this.ulvPickList.Items.Add(ulviTerm);
                    }
                    this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                }

            }
        }

        /// <summary>
        /// Decides, in order, from the edit status, the patient's sex, the visit lock and the EDD
        /// header, calling SetPIPPLEnabled at each step. The last call made wins. For example,
        /// CAN_EDIT "4" first disables everything, but ViewOnly stays true, so the header step can
        /// later re-enable the controls as view-only. Only the status request is inside the try; an
        /// exception from a later request leaves this method.
        /// </summary>
        private void RefreshAll()
        {
            // Reset here so that a stale edit permission from an earlier patient cannot survive
            // into this refresh.
            this.ViewOnly = true;
            if (this.Context == null)
            {
                this.SetPIPPLEnabled(false, false);
            }
            else if (this.Context != null && !this.Context.HasPatient)
            {
                // if there is no patient and visit then leave components
                this.SetPIPPLEnabled(false, false);
            }
            else
            {
                try
                {
                    //Check to see if patient is welcomed in
                    //this is needed first because if no welcome event then IPL and PIP are disabled
                    DataTable rspChkStatus = this.RemoteSession.TableFromCommand("BJPN CAN EDIT PIP^" + this.Context.Patient.Ien, "BJPNRPC");
                    // Only a single-row answer is read. With any other count no status branch
                    // runs, ViewOnly stays true, and the later steps decide the state alone.
                    if (rspChkStatus.Rows.Count == 1)
                    {
                        DataRow row = rspChkStatus.Rows[0];

                        string strViewOnlyReason = row["VIEW_ONLY_REASON"].ToString();

                        // A code not listed below changes nothing here and lets the later steps
                        // run. Only code "1" returns at once; every other listed code continues to
                        // the sex, lock and EDD checks.
                        switch (row["CAN_EDIT"].ToString())
                        {
                            case "0": //Open and not locked (Editable)
                                // Enabled first, and only then marked editable, so the later EDD
                                // step can keep the check list active.
                                this.SetPIPPLEnabled(true, false);
                                this.ViewOnly = false;
                                break;
                            case "1": // Patient has not been welcomed in
                                // The patient has not been welcomed in, so both lists are emptied
                                // with the check handler detached, and the controls are disabled
                                // before returning.
                                this.lbPickLists.DataSource = null;
                                this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                this.ulvPickList.Items.Clear();
                                this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                this.SetPIPPLEnabled(false, false);
                                return;
                            case "2": // View Only (DoD, VA patient)
                                this.SetPIPPLEnabled(true, true);
                                break;
                            case "3": // View only (pending or waiting/room and state)
                                this.SetPIPPLEnabled(true, true);
                                break;
                            case "4": // Patient on Mode of Transfer
                                this.SetPIPPLEnabled(false, false);
                                break;
                            case "5": // Pending Admission
                                this.SetPIPPLEnabled(false, false);
                                break;
                            case "6": //Closed (View Only)
                                this.SetPIPPLEnabled(true, true);
                                break;

                        }

                    }
                }
                catch (Exception ex)
                {

                    // Either branch empties both lists with the check handler detached. The
                    // control is then disabled, and nothing more is loaded.
                    if (ex.InnerException != null && (ex.InnerException.Message.Contains("BMXRPC") || ex.InnerException.Message.Contains("BJPNRPC")))
                    {
                        this.lbPickLists.DataSource = null;
                        this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                        this.ulvPickList.Items.Clear();
                        this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    }
                    else
                    {
                        this.lbPickLists.DataSource = null;
                        this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                        this.ulvPickList.Items.Clear();
                        this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    }

                    SetPIPPLEnabled(false, false);
                    return;
                }

                // Only enable and build form if patient is a female (is copied from health factors rules)
                if (this.Context != null && this.Context.HasPatient && this.Context.Patient.Sex.ToUpper().ToString() != "F")
                {
                    // The sex test uppercases first, so "f" and "F" both pass. Any other value
                    // empties the lists and disables the controls. Because blnEnabled is false,
                    // the check list ends up disabled whatever ViewOnly holds.
                    this.lbPickLists.DataSource = null;
                    this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    this.ulvPickList.Items.Clear();
                    this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    if (this.ViewOnly)
                        this.SetPIPPLEnabled(false, true);
                    else
                        this.SetPIPPLEnabled(false, false);
                    return;
                }

                if (this.Context != null && this.Context.HasPatient && this.Context.Patient.Sex.ToUpper().ToString() != "F")
                {
                    if (this.ViewOnly)
                        this.SetPIPPLEnabled(false, true);
                    else
                        this.SetPIPPLEnabled(false, false);
                    return;
                }

                if (this.Context.HasPatient)
                {
                    // The lock check runs only for a real visit. A stub visit, or no visit at all,
                    // skips straight to the EDD header.
                    if (this.Context.HasVisit && this.Context.Visit != null && !this.Context.Visit.IsStub)
                    {
                        //Don't allow updates on an open visit locked by someone else
                        DataTable rspVisitLocked = this.RemoteSession.TableFromCommand("BJPN VISIT LOCK CHK^" + this.Context.Visit.Ien, "BJPNRPC");
                        if (rspVisitLocked.Rows.Count == 1)
                        {
                            DataRow row = rspVisitLocked.Rows[0];

                            // A visit locked by someone else gives view-only controls. The return
                            // skips BuildPIPPL, so the lists keep whatever they held before.
                            if (row["VISIT_LOCKED"].ToString() == "1") // Visit locked by someone else
                            {
                                this.SetPIPPLEnabled(true, true);
                                return;
                            }
                        }
                    }

                    //compare definitive EDD and prenatal (estimated) and disable if they are the same
                    DataTable rspPreHeader = this.RemoteSession.TableFromCommand("BJPN GET PRLIST HDR^" + this.Context.Patient.Ien, "BJPNRPC");
                    // With any count other than one row, no call is made here, and the state set
                    // by the status step stays. BuildPIPPL still runs.
                    if (rspPreHeader.Rows.Count == 1)
                    {
                        DataRow row = rspPreHeader.Rows[0];

                        // A DBNull value reads as an empty string through ToString, so the
                        // empty-string test is the one that catches a missing date. A missing date
                        // leaves editability to ViewOnly.
                        if (row["DEFINITIVE_EDD"] == null || row["DEFINITIVE_EDD"].ToString() == "")
                        {
                            if (this.ViewOnly)
                                this.SetPIPPLEnabled(true, true);
                            else
                                this.SetPIPPLEnabled(true, false);
                        }
                        else if (row["PRLIST_EDD"] == null || row["PRLIST_EDD"].ToString() == "")
                        {
                            if (this.ViewOnly)
                                this.SetPIPPLEnabled(true, true);
                            else
                                this.SetPIPPLEnabled(true, false);
                        }
                        else if (((DateTime)row["DEFINITIVE_EDD"]).ToString("MMM dd, yyyy") == ((DateTime)row["PRLIST_EDD"]).ToString("MMM dd, yyyy"))
                        {
                            if (this.ViewOnly)
                                this.SetPIPPLEnabled(true, true);
                            else
                                this.SetPIPPLEnabled(true, false);
                        }
                        else if (((DateTime)row["DEFINITIVE_EDD"]).ToString("MMM dd, yyyy") != ((DateTime)row["PRLIST_EDD"]).ToString("MMM dd, yyyy"))
                        {
                            this.SetPIPPLEnabled(true, true);
                        }
                    }
                    // Reached on every path that survives the checks above, whether view-only or
                    // editable, so the lists are reloaded in both cases.
                    BuildPIPPL();
                    return;
                }
                else
                {
                    this.lbPickLists.DataSource = null;
                    this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    this.ulvPickList.Items.Clear();
                    this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    cbShowAll.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Sizes the columns from txtColumn, reloads the pick lists, restores the earlier
        /// selection, then loads the terms. For example, a width of 575 with "3" gives a column
        /// width of 191 by integer division. Any text other than "1" to "9" gives one full-width
        /// column.
        /// </summary>
        private void BuildPIPPL()
        {
            string strColumns = this.txtColumn.Text.ToString();
            switch (strColumns)
            {
                case "1": this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 1; break;
                case "2": this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 2; break;
                case "3": this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 3; break;
                case "4": this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 4; break;
                case "5": this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 5; break;
                case "6": this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 6; break;
                case "7": this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 7; break;
                case "8": this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 8; break;
                case "9": this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 9; break;
                default: this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width; break;
            }

            //hold last selected to make sure we visually place them back on the same item in list after refresh of list
            string strPickList = System.String.Empty;
            // The selection is remembered by its display text in PICK_LISTS, not by its IEN,
            // because FindStringExact below matches on display text.
            if (this.lbPickLists.SelectedItem != null)
            {
                DataRowView drLastSelectedPickList = (DataRowView)this.lbPickLists.SelectedItem;
                strPickList = drLastSelectedPickList["PICK_LISTS"].ToString();
            }

            //get pick list and assign to lbPickLists.DataBind
            DataTable rspGetPickLists = this.RemoteSession.TableFromCommand("BJPN GET PICK LISTS", "BJPNRPC");

            // Detached so that rebinding and reselecting do not each run UpdatePickingList. A
            // single explicit call at the end loads the terms.
            this.lbPickLists.SelectedIndexChanged -= new EventHandler(lbPickLists_SelectedIndexChanged);
            this.lbPickLists.DisplayMember = "PICK_LISTS";
            this.lbPickLists.ValueMember = "HIDDEN_PLIEN";
            this.lbPickLists.DataSource = rspGetPickLists.DefaultView;

            // With no earlier selection, or when the earlier one is no longer listed, the first
            // pick list is chosen if any exist.
            if (strPickList == "")
            {
                if (rspGetPickLists.Rows.Count > 0)
                {
                    this.lbPickLists.SelectedIndex = 0;
                }
            }
            else
            {
                if (this.lbPickLists.Items.Count > 0)
                {
                    // FindStringExact returns -1 when the remembered text is missing, and Math.Max
                    // turns that into 0, which is the first list. A remembered text found at index
                    // 4 selects index 4.
                    this.lbPickLists.SetSelected(Math.Max(this.lbPickLists.FindStringExact(strPickList), 0), true);
                }

                // Forces the list box to repaint so the restored selection is shown at once.
                this.lbPickLists.Update();
            }
            this.lbPickLists.SelectedIndexChanged += new EventHandler(lbPickLists_SelectedIndexChanged);
            // Runs after the handler is reattached, so the terms always match the final selection.
            UpdatePickingList();
        }
        #endregion

        #region Event Methods
        /// <summary>
        /// This is the only caller of Startup, so the events are hooked when the control first
        /// loads.
        /// </summary>
        private void PIPPLComponent_Load(object sender, EventArgs e)
        {
            this.Startup();
        }

        /// <summary>
        /// A refresh request re-runs the whole RefreshAll chain, including all of its server
        /// requests.
        /// </summary>
        private void Session_RefreshRequested(object sender, EventArgs e)
        {
            RefreshAll();
        }

        private void Session_ApplicationEvent(object sender, LocalEventArgs e)
        {
            RefreshAll();
        }

        /// <summary>
        /// A refresh happens only when the control becomes visible; hiding it does nothing.
        /// </summary>
        private void PIPPLComponent_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible == true)
            {
                RefreshAll();
            }
        }

        /// <summary>
        /// Only a patient or visit change refreshes the control. A visit change alone refreshes
        /// without touching the subscriptions. A patient change swaps the PCC topics in the same
        /// order as HookEvents: subscribe the new ones, then drop the old ones.
        /// </summary>
        private void Context_Changed(object sender, ContextChangedArgs e)
        {
            if (e.IsPatientChange || e.IsVisitChange)
            {
                if (e.IsPatientChange)
                {
                    if (this.Context.HasPatient)
                    {
                        //if patient changes in IPL then unsubscribe old patient and subscribe to new patient
                        this.LocalSession.EventServices.Subscribe("PCC." + this.Context.Patient.Ien.ToString() + ".PIP");
                        this.LocalSession.EventServices.Subscribe("PCC." + this.Context.Patient.Ien.ToString() + ".REP");
                        this.LocalSession.EventServices.Subscribe("PCC." + this.Context.Patient.Ien.ToString() + ".PRB");

                        if (this.PatientIEN.ToString() != "" && this.PatientIEN.ToString() != this.Context.Patient.Ien.ToString())
                        {
                            this.LocalSession.EventServices.Unsubscribe("PCC." + this.PatientIEN.ToString() + ".PIP");
                            this.LocalSession.EventServices.Unsubscribe("PCC." + this.PatientIEN.ToString() + ".REP");
                            this.LocalSession.EventServices.Unsubscribe("PCC." + this.PatientIEN.ToString() + ".PRB");
                        }

                        this.PatientIEN = this.Context.Patient.Ien.ToString();
                    }
                }

                RefreshAll();
            }
        }

        /// <summary>
        /// Show All disables the list box and hides the frequency box. A hidden frequency box still
        /// keeps its Checked value, and UpdatePickingList still sorts by it.
        /// </summary>
        private void cbShowAll_CheckedChanged(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            if (cbShowAll.Checked)
            {
                lbPickLists.Enabled = false;
                cbFreqRank.Visible = false;
            }
            else
            {
                lbPickLists.Enabled = true;
                cbFreqRank.Visible = true;
            }

            Cursor.Current = Cursors.WaitCursor;
            this.UpdatePickingList();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Any change of selection reloads the terms. BuildPIPPL detaches this handler while it
        /// rebinds, so reloading there does not pass through here.
        /// </summary>
        private void lbPickLists_SelectedIndexChanged(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            this.UpdatePickingList();

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// The column count is 10 minus the scroll value, and the column width is the list width
        /// divided by that count. For example, Value 7 gives three columns, and a width of 575
        /// gives 191. Unlike Startup, this path sets the width directly and leaves txtColumn
        /// unchanged when the value falls outside 1 to 9.
        /// </summary>
        private void vsbColumn_ValueChanged(object sender, EventArgs e)
        {

            int intValue = ((VScrollBar)sender).Value;
            intValue.ToString();
            switch (vsbColumn.Value.ToString())
            {
                case "9":
                    this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 1;
                    this.txtColumn.Text = "1";
                    break;
                case "8":
                    this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 2;
                    this.txtColumn.Text = "2";
                    break;
                case "7":
                    this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 3;
                    this.txtColumn.Text = "3";
                    break;
                case "6":
                    this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 4;
                    this.txtColumn.Text = "4";
                    break;
                case "5":
                    this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 5;
                    this.txtColumn.Text = "5";
                    break;
                case "4":
                    this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 6;
                    this.txtColumn.Text = "6";
                    break;
                case "3":
                    this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 7;
                    this.txtColumn.Text = "7";
                    break;
                case "2":
                    this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 8;
                    this.txtColumn.Text = "8";
                    break;
                case "1":
                    this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width / 9;
                    this.txtColumn.Text = "9";
                    break;
                default:
                    this.ulvPickList.ViewSettingsList.ColumnWidth = this.ulvPickList.Width;
                    break;
            }
            //This forces the UltraListView to re-draw to eliminate flicker.
            //WORKAROUND - There is no public method to force the UltraListView to re-draw itself.
            int intTempWidth = this.ulvPickList.Width;
            // Shrinking the width by one pixel, repainting, and then restoring the width makes the
            // list lay out again with the new column width.
            this.ulvPickList.Width = intTempWidth - 1;
            this.ulvPickList.Refresh();
            this.ulvPickList.Width = intTempWidth;
        }

        /// <summary>
        /// Re-sorting goes back to the server rather than re-sorting the rows already held.
        /// </summary>
        private void cbFreqRank_CheckedChanged(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            this.UpdatePickingList();

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Runs before an item's check state changes. Assigning e.NewValue sets the state that will
        /// actually be applied, and this is how every refusal below puts the box back. Each of
        /// those assignments is wrapped in a detach and reattach of this handler so it cannot run
        /// again on itself. Unticking starts the delete flow; ticking starts the add flow.
        /// </summary>
        private void ulvPickList_ItemCheckStateChanging(object sender, ItemCheckStateChangingEventArgs e)
        {
            //Add or Delete Problem from PIPPL
            Cursor.Current = Cursors.WaitCursor;

            // When the visit is only a stub, Create() is tried first. If it fails, the handler
            // returns without sending any add or delete request.
            if (this.Context.Visit != null && this.Context.Visit.IsStub)
            {
                if (!this.Context.Visit.Create())
                {
                    MessageBox.Show(this, "Unable to establish visit.", "PIPPL - Add to PIP");
                    this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    // Setting NewValue back undoes the tick or the untick, so the item still shows
                    // as it was.
                    e.NewValue = e.NewValue == CheckState.Unchecked ? CheckState.Checked : CheckState.Unchecked;
                    this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);

                    return;
                }
            }

            // An unchecked new value means the user is removing the problem. Any other new value
            // is treated as an add.
            if (e.NewValue == CheckState.Unchecked)
            {
                //Problem delete
                if (MessageBox.Show("Are you sure you want to delete this problem?", "Remove Problem?", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    e.NewValue = CheckState.Checked;
                    this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);

                    return;
                }

                string strPIPStatus = System.String.Empty;
                string strLockedValue = System.String.Empty;
                string strSelectedItemText = System.String.Empty;
                string strCanDelete = System.String.Empty;

                // The key is the HIDDEN_PKIEN that was assigned when the items were built.
                string strProblemIEN = e.Item.Key.ToString();
                //strSelectedItemText = value text
                strSelectedItemText = e.Item.Text;

                // The request carries the problem IEN and then the patient IEN. Only an answer of
                // exactly one row is accepted; any other count shows an error and puts the tick
                // back.
                string strRequest1 = "BJPN CAN DELETE^" + strProblemIEN;
                strRequest1 += "^" + this.Context.Patient.Ien.ToString();

                DataTable rspRequest1 = this.RemoteSession.TableFromCommand(strRequest1, "BJPNRPC");
                if (rspRequest1.Rows.Count == 1)
                {
                    DataRow row = rspRequest1.Rows[0];
                    strCanDelete = row["CAN_DELETE"].ToString();
                    strPIPStatus = row["PIP_STATUS"].ToString();
                }
                else
                {
                    MessageBox.Show(this, "Can not determine if problem can be deleted.", "Delete Problem");
                    this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    e.NewValue = CheckState.Checked;
                    this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);

                    return;
                }


                // Only "Y" allows a real delete. Yes sends a soft delete, No sends a hard delete,
                // and Cancel puts the tick back. Any other CAN_DELETE value leads to the
                // inactivate path below.
                if (strCanDelete == "Y")
                {
                    //Problem deleted or it has no care planning or visits
                    DialogResult dlgResult1 = MessageBox.Show("Do you want to delete from IPL and PIP? ", "Delete Problem", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                    switch (dlgResult1)
                    {
                        case DialogResult.Yes:// Delete out of IPL and PIP - Soft Delete
                            // The note dialog collects a reason. Only OK sends the delete; any
                            // other result puts the tick back.
                            PIPPLDeleteNote fm = new PIPPLDeleteNote(this.RemoteSession, this.LocalSession);
                            fm.StartPosition = FormStartPosition.CenterParent;
                            fm.ProblemDescription = strSelectedItemText;

                            if (fm.ShowDialog(this) == DialogResult.OK)
                            {
                                // The pieces are visit IEN, problem IEN, reason, other reason, and
                                // a final flag. This needs a visit in the Context.
                                string strRequest2 = "BJPN PICK LIST PRB DELETE^" + this.Context.Visit.Ien.ToString();
                                strRequest2 += "^" + strProblemIEN;
                                strRequest2 += "^" + fm.Reason.ToString();
                                strRequest2 += "^" + fm.OtherReason.ToString();
                                strRequest2 += "^1"; // True = soft delete
                                DataTable rspRequest2 = this.RemoteSession.TableFromCommand(strRequest2, "BJPNRPC");
                                // A result of "-1" shows the server's message and puts the tick
                                // back. Any other result, or a row count other than one, lets the
                                // untick stand.
                                if (rspRequest2.Rows.Count == 1)
                                {
                                    DataRow row = rspRequest2.Rows[0];
                                    //result (1=sucess, -1=failure)
                                    string strResult1 = row["RESULT"].ToString();
                                    if (strResult1 == "-1")
                                    {
                                        string strErrorMessage1 = row["ERROR_MESSAGE"].ToString();
                                        MessageBox.Show(this, "Unable to delete problem.\n\nError message: " + strErrorMessage1, "Delete Problem");
                                        this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                        e.NewValue = CheckState.Checked;
                                        this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                    }
                                }
                            }
                            else
                            {
                                this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                e.NewValue = CheckState.Checked;
                                this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                            }

                            break;
                        // Same flow as the Yes case, except that the final flag piece is left
                        // empty.
                        case DialogResult.No:// Delete out of IPL and PIP - Hard Delete
                            PIPPLDeleteNote fm2 = new PIPPLDeleteNote(this.RemoteSession, this.LocalSession);
                            fm2.StartPosition = FormStartPosition.CenterParent;
                            fm2.ProblemDescription = strSelectedItemText;

                            if (fm2.ShowDialog(this) == DialogResult.OK)
                            {
                                string strRequest2 = "BJPN PICK LIST PRB DELETE^" + this.Context.Visit.Ien.ToString();
                                strRequest2 += "^" + strProblemIEN;
                                strRequest2 += "^" + fm2.Reason.ToString();
                                strRequest2 += "^" + fm2.OtherReason.ToString();
                                strRequest2 += "^";//False = hard delete
                                DataTable rspRequest2 = this.RemoteSession.TableFromCommand(strRequest2, "BJPNRPC");
                                if (rspRequest2.Rows.Count == 1)
                                {
                                    DataRow row = rspRequest2.Rows[0];
                                    //result (1=sucess, -1=failure)
                                    string strResult1 = row["RESULT"].ToString();
                                    if (strResult1 == "-1")
                                    {
                                        string strErrorMessage1 = row["ERROR_MESSAGE"].ToString();
                                        MessageBox.Show(this, "Unable to delete problem.\n\nError message: " + strErrorMessage1, "Delete Problem");
                                        this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                        e.NewValue = CheckState.Checked;
                                        this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                    }
                                }
                            }
                            else
                            {
                                this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                e.NewValue = CheckState.Checked;
                                this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                            }

                            break;
                        case DialogResult.Cancel:
                            this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                            e.NewValue = CheckState.Checked;
                            this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);

                            break;
                    }
                }
                else
                {
                    // An entry that is already inactive cannot be changed from here. The message
                    // is shown and the tick is put back.
                    if (strPIPStatus == "I") //Inactive
                    {
                        DialogResult dlgResult1 = MessageBox.Show("This problem has care planning or visit data related to it and may not be deleted and has already been made inactive on the PIP.", "Delete Problem", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                        e.NewValue = CheckState.Checked;
                        this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);

                        return;
                    }
                    else
                    {
                        //Don't allow Inactive if activity is in care plan or visit
                        DialogResult dlgResult1 = MessageBox.Show("This problem has care planning or visit data related to it and may not be deleted.  Do you want to Inactivate the PIP entry? ", "Delete Problem", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        switch (dlgResult1)
                        {
                            // The toggle request carries the problem IEN and the patient IEN. On
                            // success the box stays unticked; a "-1" result or a row count other
                            // than one puts the tick back.
                            case DialogResult.Yes:
                                string strRequest2 = "BJPN PICK LIST TOGGLE STATUS^" + strProblemIEN + "^" + this.Context.Patient.Ien.ToString();
                                DataTable rspRequest2 = this.RemoteSession.TableFromCommand(strRequest2, "BJPNRPC");
                                if (rspRequest2.Rows.Count == 1)
                                {
                                    DataRow row = rspRequest2.Rows[0];
                                    //result (1=sucess, -1=failure)
                                    string strResult1 = row["RESULT"].ToString();
                                    if (strResult1 == "-1")
                                    {
                                        string strErrorMessage1 = row["ERROR_MESSAGE"].ToString();
                                        MessageBox.Show(this, "Unable to toggle status for problem.\n\nError message: " + strErrorMessage1, "Problem - Toggle Status");
                                        this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                        e.NewValue = CheckState.Checked;
                                        this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);

                                        return;
                                    }

                                }
                                else
                                {
                                    this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                    e.NewValue = CheckState.Checked;
                                    this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                }

                                return;
                            // Declining to inactivate keeps the entry ticked.
                            case DialogResult.No:
                                this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                                e.NewValue = CheckState.Checked;
                                this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);

                                break;
                        }
                    }
                }
            }
            else
            {
                //Problem add
                string strProblemIEN = e.Item.Key.ToString();
                string strPRBIEN = String.Empty;
                bool blnCancel = false;

                //Check that problem does not already exist for patient in PIP or IPL
                string strRequest1 = "BJPN CHECK FOR PROBLEM^" + this.Context.Patient.Ien.ToString();
                strRequest1 += "^^" + this.Context.Visit.Ien.ToString();
                strRequest1 += "^" + strProblemIEN;

                DataTable rspRequest1 = this.RemoteSession.TableFromCommand(strRequest1, "BJPNRPC");
                // A response with no rows is reported as a failed duplicate check, and the box is
                // set back to Unchecked.
                if (rspRequest1.Rows.Count == 0)
                {
                    MessageBox.Show(this, "Unable to check for duplicate problem.\n\n", "Add Problem - Check for Duplicate Problem Error");
                    this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    e.NewValue = CheckState.Unchecked;
                    this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    return;
                }
                else if (rspRequest1.Rows.Count == 1)
                {
                    DataRow row = rspRequest1.Rows[0];
                    string strResult1 = row["RESULT"].ToString();
                    strPRBIEN = row["PRBIEN"].ToString();

                    // NOTE: 0=do not exist in IPL or PIP, 1=exist in IPL, 2=exist in PIP
                    switch (strResult1)
                    {
                        case "0":
                            break;
                        // OK goes ahead and reuses the PRBIEN from the existing problem; Cancel
                        // puts the box back to unticked.
                        case "1":
                            if (MessageBox.Show(this, "This problem already exists on the IPL as: " + row["DESC_TERM"].ToString() + "\n\nAdd this problem to the PIP?", "Add Problem - Problem exists in IPL", MessageBoxButtons.OKCancel) == DialogResult.OK)
                            {
                                break;
                            }
                            else
                            {
                                blnCancel = true;
                            }
                            break;
                        case "2":
                            MessageBox.Show(this, "This problem already exists on the PIP as: " + row["DESC_TERM"].ToString() + "\n\nPlease use that entry to track the problem.", "Add Problem - Problem exists in PIP");
                            blnCancel = true;
                            break;
                        default:
                            MessageBox.Show(this, "Problem checking for duplicate problem.\n\n", "Add Problem - Check for Duplicate Problem Error");
                            blnCancel = true;
                            break;
                    }

                    if (blnCancel == true)
                    {
                        this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                        e.NewValue = CheckState.Unchecked;
                        this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);

                        return;
                    }
                }

                string strPickList = String.Empty;
                // The pick-list IEN is sent only while the pick-list box is enabled and a list is
                // selected. Under Show All the box is disabled, so adds carry an empty pick-list
                // piece, as do adds when the server has no pick lists.
                if (this.lbPickLists.Enabled == true && this.lbPickLists.SelectedItem != null)
                {
                    DataRowView drPickList = (DataRowView)this.lbPickLists.SelectedItem;
                    strPickList = drPickList["HIDDEN_PLIEN"].ToString();
                }
                else
                {
                    strPickList = "";
                }

                //Add problem to PIP
                string strRequest2 = "BJPN SET PROB TO PIP^" + this.Context.Visit.Ien.ToString();
                strRequest2 += "^" + strProblemIEN;
                strRequest2 += "^" + strPRBIEN;
                strRequest2 += "^" + strPickList;

                DataTable rspRequest2 = this.RemoteSession.TableFromCommand(strRequest2, "BJPNRPC");
                // Only a "-1" result untakes the tick. Any other result, or a row count other than
                // one, leaves the item ticked.
                if (rspRequest2.Rows.Count == 1)
                {
                    DataRow row = rspRequest2.Rows[0];
                    //result (1=sucess, -1=failure)
                    string strResult1 = row["RESULT"].ToString();
                    string strErrorMessage1 = row["ERROR_MESSAGE"].ToString();

                    if (strResult1 == "-1")
                    {
                        MessageBox.Show(this, "Unable to add SNOMED to PIP.\n\n Error message: " + strErrorMessage1, "PIPPL - Add to PIP");
                        this.ulvPickList.ItemCheckStateChanging -= new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                        e.NewValue = CheckState.Unchecked;
                        this.ulvPickList.ItemCheckStateChanging += new ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
                    }
                }
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Shows the full name of the item under the mouse in the label below the list. Elements
        /// that are not list items are ignored, so the label keeps its text over empty space.
        /// </summary>
        private void ulvPickList_MouseEnterElement(object sender, UIElementEventArgs e)
        {

            
            Infragistics.Win.UIElement element = e.Element;

            // make sure the item is in our uvlList and determine validity of the item clicked		    
            if (!(element is UltraListViewItemUIElement))
                return;

            UltraListViewItem viewItem = element.GetContext(typeof(UltraListViewItem)) as UltraListViewItem;

            if (viewItem != null)
            {
                // A copy is filtered so that the row filter never changes the default view of
                // PIPPLTable itself.
                DataTable rspPIPPLTable = this.PIPPLTable.Copy();
                rspPIPPLTable.DefaultView.RowFilter = "HIDDEN_PKIEN = '" + viewItem.Key.ToString() + "'";
                DataTable rspPIPPLTable2 = rspPIPPLTable.DefaultView.ToTable();
                // The name is shown only when exactly one row matches the key. With no match the
                // label keeps its earlier text.
                if (rspPIPPLTable2.Rows.Count == 1)
                {
                    DataRow row = rspPIPPLTable2.Rows[0];
                    this.lblSNOMEDFullDescription.Text = row["FULL_NAME"].ToString();
                }
            }
            else
            {
                // Reached when an item element has no item in its context.
                this.lblSNOMEDFullDescription.Text = "";
            }
        }

        /// <summary>
        /// Clears the label only when the mouse leaves a list item element.
        /// </summary>
        private void ulvPickList_MouseLeaveElement(object sender, UIElementEventArgs e)
        {
            Infragistics.Win.UIElement element = e.Element;

            // make sure the item is in our uvlList and determine validity of the item clicked		    
            if (!(element is UltraListViewItemUIElement))
                return;

            this.lblSNOMEDFullDescription.Text = "";
        }
        #endregion


        #endregion

    }
}
