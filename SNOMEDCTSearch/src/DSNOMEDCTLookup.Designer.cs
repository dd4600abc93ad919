using System;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
namespace GalvoZa.SNOMEDCTSearch 
{
    partial class DSNOMEDCTLookup
    {
        #region Designer generated code

        /// <summary>
        /// override dispose to clean up the component list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This function contains code to initialize the form's controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.UltraWinGrid.UltraGridBand ultraGridBand8 = new Infragistics.Win.UltraWinGrid.UltraGridBand("Band 0", -1);
            Infragistics.Win.UltraWinGrid.UltraGridColumn ultraGridColumn45 = new Infragistics.Win.UltraWinGrid.UltraGridColumn("LOINC CODE", 0);
            Infragistics.Win.Appearance appearance60 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance61 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance62 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance63 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance64 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance65 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance66 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance68 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance69 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance70 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance71 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance37 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance54 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar54 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("Main");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool5 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("Right Click Menu");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolExpandAll = new Infragistics.Win.UltraWinToolbars.ButtonTool("Expand All");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolCollapseAll = new Infragistics.Win.UltraWinToolbars.ButtonTool("Collapse All");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool6 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("Right Click Menu");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolExpandSelected = new Infragistics.Win.UltraWinToolbars.ButtonTool("Expand Selected");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolExpandAll3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Expand All");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolCollapseSelected = new Infragistics.Win.UltraWinToolbars.ButtonTool("Collapse Selected");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolCollapseAll2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Collapse All");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolExpandSelected2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Expand Selected");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonToolCollapseSelected2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Collapse Selected");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSNOMEDCTLookup));
            this.ubtnSelect = new Infragistics.Win.Misc.UltraButton();
            this.ubtnCancel = new Infragistics.Win.Misc.UltraButton();
            this.ubtnIHSSNOMED = new Infragistics.Win.Misc.UltraButton();
            this.lblSearch = new System.Windows.Forms.Label();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.ttTableSearch = new System.Windows.Forms.ToolTip(this.components);
            this.pnlSNOMEDResults = new System.Windows.Forms.Panel();
            this.ugdSNOMEDResults = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.uegbSNOMEDFilters = new Infragistics.Win.Misc.UltraExpandableGroupBox();
            this.uegbpSNOMEDFilters = new Infragistics.Win.Misc.UltraExpandableGroupBoxPanel();
            this.udteSearchDate = new Infragistics.Win.UltraWinEditors.UltraDateTimeEditor();
            this.lstSubset = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblSubset = new System.Windows.Forms.Label();
            this.lblDiagnosisLookup = new System.Windows.Forms.Label();
            this.radFully = new System.Windows.Forms.RadioButton();
            this.radSynonym = new System.Windows.Forms.RadioButton();
            this.ubtnALLSNOMED = new Infragistics.Win.Misc.UltraButton();
            this.radResults25 = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.radResults50 = new System.Windows.Forms.RadioButton();
            this.radResults100 = new System.Windows.Forms.RadioButton();
            this.radResults200 = new System.Windows.Forms.RadioButton();
            this.radResultsALL = new System.Windows.Forms.RadioButton();
            this.uegbMaxResults = new Infragistics.Win.Misc.UltraExpandableGroupBox();
            this.ultraExpandableGroupBoxPanel1 = new Infragistics.Win.Misc.UltraExpandableGroupBoxPanel();
            this.ubtnExpandAll = new Infragistics.Win.Misc.UltraButton();
            this.lblDescription = new System.Windows.Forms.Label();
            this.utbmSNOMED = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._PIPComponent_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._PIPComponent_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._PIPComponent_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._PIPComponent_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.ilSNOMED = new System.Windows.Forms.ImageList(this.components);
            this.pnlSNOMEDResults.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ugdSNOMEDResults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uegbSNOMEDFilters)).BeginInit();
            this.uegbSNOMEDFilters.SuspendLayout();
            this.uegbpSNOMEDFilters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udteSearchDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uegbMaxResults)).BeginInit();
            this.uegbMaxResults.SuspendLayout();
            this.ultraExpandableGroupBoxPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.utbmSNOMED)).BeginInit();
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
            // ubtnIHSSNOMED
            // 
            this.ubtnIHSSNOMED.Location = new System.Drawing.Point(578, 57);
            this.ubtnIHSSNOMED.Name = "ubtnIHSSNOMED";
            this.ubtnIHSSNOMED.Size = new System.Drawing.Size(91, 24);
            this.ubtnIHSSNOMED.TabIndex = 1;
            this.ubtnIHSSNOMED.Text = "GARRALIN SNOMED";
            this.ubtnIHSSNOMED.Click += new System.EventHandler(this.ubtnSearch_Click);
            // 
            // lblSearch
            // 
            this.lblSearch.Location = new System.Drawing.Point(13, 62);
            this.lblSearch.Name = "lblSearch";
            this.lblSearch.Size = new System.Drawing.Size(48, 16);
            this.lblSearch.TabIndex = 47;
            this.lblSearch.Text = "Search:";
            // 
            // txtSearch
            // 
            this.txtSearch.Location = new System.Drawing.Point(67, 59);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(505, 20);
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
            this.pnlSNOMEDResults.Location = new System.Drawing.Point(13, 87);
            this.pnlSNOMEDResults.Name = "pnlSNOMEDResults";
            this.pnlSNOMEDResults.Size = new System.Drawing.Size(762, 442);
            this.pnlSNOMEDResults.TabIndex = 64;
            this.pnlSNOMEDResults.Resize += new System.EventHandler(this.pnlSNOMEDResults_Resize);
            // 
            // ugdSNOMEDResults
            // 
            this.utbmSNOMED.SetContextMenuUltra(this.ugdSNOMEDResults, "Right Click Menu");
            appearance60.BackColor = System.Drawing.SystemColors.Window;
            appearance60.BorderColor = System.Drawing.SystemColors.InactiveCaption;
            this.ugdSNOMEDResults.DisplayLayout.Appearance = appearance60;
            ultraGridColumn45.Header.Caption = "LOINC Code";
            ultraGridColumn45.Header.VisiblePosition = 0;
            ultraGridColumn45.Hidden = true;
            ultraGridColumn45.Width = 100;
            ultraGridBand8.Columns.AddRange(new object[] {
            ultraGridColumn45});
            this.ugdSNOMEDResults.DisplayLayout.BandsSerializer.Add(ultraGridBand8);
            this.ugdSNOMEDResults.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.ugdSNOMEDResults.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
            appearance61.BackColor = System.Drawing.SystemColors.ActiveBorder;
            appearance61.BackColor2 = System.Drawing.SystemColors.ControlDark;
            appearance61.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance61.BorderColor = System.Drawing.SystemColors.Window;
            this.ugdSNOMEDResults.DisplayLayout.GroupByBox.Appearance = appearance61;
            appearance62.ForeColor = System.Drawing.SystemColors.GrayText;
            this.ugdSNOMEDResults.DisplayLayout.GroupByBox.BandLabelAppearance = appearance62;
            this.ugdSNOMEDResults.DisplayLayout.GroupByBox.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.ugdSNOMEDResults.DisplayLayout.GroupByBox.Hidden = true;
            appearance63.BackColor = System.Drawing.SystemColors.ControlLightLight;
            appearance63.BackColor2 = System.Drawing.SystemColors.Control;
            appearance63.BackGradientStyle = Infragistics.Win.GradientStyle.Horizontal;
            appearance63.ForeColor = System.Drawing.SystemColors.GrayText;
            this.ugdSNOMEDResults.DisplayLayout.GroupByBox.PromptAppearance = appearance63;
            this.ugdSNOMEDResults.DisplayLayout.MaxColScrollRegions = 1;
            this.ugdSNOMEDResults.DisplayLayout.MaxRowScrollRegions = 1;
            appearance64.BackColor = System.Drawing.SystemColors.Window;
            appearance64.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ugdSNOMEDResults.DisplayLayout.Override.ActiveCellAppearance = appearance64;
            this.ugdSNOMEDResults.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
            this.ugdSNOMEDResults.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            this.ugdSNOMEDResults.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
            this.ugdSNOMEDResults.DisplayLayout.Override.BorderStyleCell = Infragistics.Win.UIElementBorderStyle.Dotted;
            this.ugdSNOMEDResults.DisplayLayout.Override.BorderStyleRow = Infragistics.Win.UIElementBorderStyle.Dotted;
            appearance65.BackColor = System.Drawing.SystemColors.Window;
            this.ugdSNOMEDResults.DisplayLayout.Override.CardAreaAppearance = appearance65;
            appearance66.BorderColor = System.Drawing.Color.Silver;
            appearance66.TextTrimming = Infragistics.Win.TextTrimming.EllipsisCharacter;
            this.ugdSNOMEDResults.DisplayLayout.Override.CellAppearance = appearance66;
            this.ugdSNOMEDResults.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            this.ugdSNOMEDResults.DisplayLayout.Override.CellMultiLine = Infragistics.Win.DefaultableBoolean.True;
            this.ugdSNOMEDResults.DisplayLayout.Override.CellPadding = 0;
            appearance68.BackColor = System.Drawing.SystemColors.Control;
            appearance68.BackColor2 = System.Drawing.SystemColors.ControlDark;
            appearance68.BackGradientAlignment = Infragistics.Win.GradientAlignment.Element;
            appearance68.BackGradientStyle = Infragistics.Win.GradientStyle.Horizontal;
            appearance68.BorderColor = System.Drawing.SystemColors.Window;
            this.ugdSNOMEDResults.DisplayLayout.Override.GroupByRowAppearance = appearance68;
            appearance69.TextHAlignAsString = "Left";
            appearance69.TextTrimming = Infragistics.Win.TextTrimming.EllipsisCharacter;
            this.ugdSNOMEDResults.DisplayLayout.Override.HeaderAppearance = appearance69;
            this.ugdSNOMEDResults.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.ugdSNOMEDResults.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.WindowsXPCommand;
            appearance70.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ugdSNOMEDResults.DisplayLayout.Override.RowAlternateAppearance = appearance70;
            appearance71.BackColor = System.Drawing.SystemColors.Window;
            appearance71.BorderColor = System.Drawing.Color.Silver;
            this.ugdSNOMEDResults.DisplayLayout.Override.RowAppearance = appearance71;
            this.ugdSNOMEDResults.DisplayLayout.Override.RowSelectorHeaderStyle = Infragistics.Win.UltraWinGrid.RowSelectorHeaderStyle.ColumnChooserButton;
            this.ugdSNOMEDResults.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.True;
            this.ugdSNOMEDResults.DisplayLayout.Override.RowSizing = Infragistics.Win.UltraWinGrid.RowSizing.AutoFree;
            appearance37.BackColor = System.Drawing.SystemColors.Highlight;
            appearance37.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.ugdSNOMEDResults.DisplayLayout.Override.SelectedRowAppearance = appearance37;
            this.ugdSNOMEDResults.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.None;
            this.ugdSNOMEDResults.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.None;
            this.ugdSNOMEDResults.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
            appearance54.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ugdSNOMEDResults.DisplayLayout.Override.TemplateAddRowAppearance = appearance54;
            this.ugdSNOMEDResults.DisplayLayout.ScrollBounds = Infragistics.Win.UltraWinGrid.ScrollBounds.ScrollToFill;
            this.ugdSNOMEDResults.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
            this.ugdSNOMEDResults.DisplayLayout.TabNavigation = Infragistics.Win.UltraWinGrid.TabNavigation.NextControl;
            this.ugdSNOMEDResults.DisplayLayout.ViewStyleBand = Infragistics.Win.UltraWinGrid.ViewStyleBand.OutlookGroupBy;
            this.ugdSNOMEDResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ugdSNOMEDResults.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ugdSNOMEDResults.Location = new System.Drawing.Point(237, 0);
            this.ugdSNOMEDResults.Name = "ugdSNOMEDResults";
            this.ugdSNOMEDResults.Size = new System.Drawing.Size(525, 442);
            this.ugdSNOMEDResults.TabIndex = 93;
            this.ugdSNOMEDResults.Text = "ultraGrid1";
            this.ugdSNOMEDResults.AfterSelectChange += new Infragistics.Win.UltraWinGrid.AfterSelectChangeEventHandler(this.ugdSNOMEDResults_AfterSelectChange);
            this.ugdSNOMEDResults.BeforeCellActivate += new Infragistics.Win.UltraWinGrid.CancelableCellEventHandler(this.ugdSNOMEDResults_BeforeCellActivate);
            this.ugdSNOMEDResults.DoubleClickRow += new Infragistics.Win.UltraWinGrid.DoubleClickRowEventHandler(this.ugdSNOMEDResults_DoubleClickRow);
            this.ugdSNOMEDResults.Click += new System.EventHandler(this.ugdSNOMEDResults_Click);
            this.ugdSNOMEDResults.Enter += new System.EventHandler(this.ugd_Enter);
            this.ugdSNOMEDResults.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ugdSNOMEDResults_KeyPress);
            this.ugdSNOMEDResults.Leave += new System.EventHandler(this.ugd_Leave);
            // 
            // uegbSNOMEDFilters
            // 
            this.uegbSNOMEDFilters.Controls.Add(this.uegbpSNOMEDFilters);
            this.uegbSNOMEDFilters.Dock = System.Windows.Forms.DockStyle.Left;
            this.uegbSNOMEDFilters.ExpandedSize = new System.Drawing.Size(237, 442);
            this.uegbSNOMEDFilters.Location = new System.Drawing.Point(0, 0);
            this.uegbSNOMEDFilters.Name = "uegbSNOMEDFilters";
            this.uegbSNOMEDFilters.Size = new System.Drawing.Size(237, 442);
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
            this.uegbpSNOMEDFilters.Size = new System.Drawing.Size(231, 420);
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
            this.udteSearchDate.Location = new System.Drawing.Point(624, 7);
            this.udteSearchDate.Name = "udteSearchDate";
            this.udteSearchDate.Size = new System.Drawing.Size(144, 21);
            this.udteSearchDate.TabIndex = 70;
            this.udteSearchDate.Value = new System.DateTime(2013, 1, 17, 13, 40, 27, 0);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(537, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 16);
            this.label1.TabIndex = 69;
            this.label1.Text = "Search Date:";
            // 
            // lblDiagnosisLookup
            // 
            this.lblDiagnosisLookup.Location = new System.Drawing.Point(13, 9);
            this.lblDiagnosisLookup.Name = "lblDiagnosisLookup";
            this.lblDiagnosisLookup.Size = new System.Drawing.Size(102, 16);
            this.lblDiagnosisLookup.TabIndex = 65;
            this.lblDiagnosisLookup.Text = "Diagnosis Lookup:";
            // 
            // radFully
            // 
            this.radFully.AutoSize = true;
            this.radFully.Checked = true;
            this.radFully.Location = new System.Drawing.Point(121, 7);
            this.radFully.Name = "radFully";
            this.radFully.Size = new System.Drawing.Size(120, 17);
            this.radFully.TabIndex = 66;
            this.radFully.TabStop = true;
            this.radFully.Text = "Fully specified name";
            this.radFully.UseVisualStyleBackColor = true;
            this.radFully.CheckedChanged += new System.EventHandler(this.radFully_CheckedChanged);
            // 
            // radSynonym
            // 
            this.radSynonym.AutoSize = true;
            this.radSynonym.Location = new System.Drawing.Point(255, 8);
            this.radSynonym.Name = "radSynonym";
            this.radSynonym.Size = new System.Drawing.Size(68, 17);
            this.radSynonym.TabIndex = 67;
            this.radSynonym.Text = "Synonym";
            this.radSynonym.UseVisualStyleBackColor = true;
            this.radSynonym.CheckedChanged += new System.EventHandler(this.radSynonym_CheckedChanged);
            // 
            // ubtnALLSNOMED
            // 
            this.ubtnALLSNOMED.Location = new System.Drawing.Point(675, 57);
            this.ubtnALLSNOMED.Name = "ubtnALLSNOMED";
            this.ubtnALLSNOMED.Size = new System.Drawing.Size(93, 24);
            this.ubtnALLSNOMED.TabIndex = 69;
            this.ubtnALLSNOMED.Text = "ALL SNOMED";
            this.ubtnALLSNOMED.Click += new System.EventHandler(this.ubtnSearch_Click);
            // 
            // radResults25
            // 
            this.radResults25.AutoSize = true;
            this.radResults25.Location = new System.Drawing.Point(115, 0);
            this.radResults25.Name = "radResults25";
            this.radResults25.Size = new System.Drawing.Size(37, 17);
            this.radResults25.TabIndex = 71;
            this.radResults25.Text = "25";
            this.radResults25.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(7, 2);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(102, 16);
            this.label2.TabIndex = 70;
            this.label2.Text = "Maximum Results :";
            // 
            // radResults50
            // 
            this.radResults50.AutoSize = true;
            this.radResults50.Checked = true;
            this.radResults50.Location = new System.Drawing.Point(157, 0);
            this.radResults50.Name = "radResults50";
            this.radResults50.Size = new System.Drawing.Size(37, 17);
            this.radResults50.TabIndex = 72;
            this.radResults50.TabStop = true;
            this.radResults50.Text = "50";
            this.radResults50.UseVisualStyleBackColor = true;
            // 
            // radResults100
            // 
            this.radResults100.AutoSize = true;
            this.radResults100.Location = new System.Drawing.Point(201, 0);
            this.radResults100.Name = "radResults100";
            this.radResults100.Size = new System.Drawing.Size(43, 17);
            this.radResults100.TabIndex = 73;
            this.radResults100.Text = "100";
            this.radResults100.UseVisualStyleBackColor = true;
            // 
            // radResults200
            // 
            this.radResults200.AutoSize = true;
            this.radResults200.Location = new System.Drawing.Point(249, 0);
            this.radResults200.Name = "radResults200";
            this.radResults200.Size = new System.Drawing.Size(43, 17);
            this.radResults200.TabIndex = 74;
            this.radResults200.Text = "200";
            this.radResults200.UseVisualStyleBackColor = true;
            // 
            // radResultsALL
            // 
            this.radResultsALL.AutoSize = true;
            this.radResultsALL.Location = new System.Drawing.Point(298, 0);
            this.radResultsALL.Name = "radResultsALL";
            this.radResultsALL.Size = new System.Drawing.Size(44, 17);
            this.radResultsALL.TabIndex = 75;
            this.radResultsALL.Text = "ALL";
            this.radResultsALL.UseVisualStyleBackColor = true;
            // 
            // uegbMaxResults
            // 
            this.uegbMaxResults.BorderStyle = Infragistics.Win.Misc.GroupBoxBorderStyle.RectangularSolid;
            this.uegbMaxResults.Controls.Add(this.ultraExpandableGroupBoxPanel1);
            this.uegbMaxResults.ExpandedSize = new System.Drawing.Size(391, 25);
            this.uegbMaxResults.ExpansionIndicator = Infragistics.Win.Misc.GroupBoxExpansionIndicator.OutlookBarCaption;
            this.uegbMaxResults.Location = new System.Drawing.Point(5, 30);
            this.uegbMaxResults.Name = "uegbMaxResults";
            this.uegbMaxResults.Size = new System.Drawing.Size(391, 25);
            this.uegbMaxResults.TabIndex = 93;

            // 
            // ultraExpandableGroupBoxPanel1
            // 
            this.ultraExpandableGroupBoxPanel1.Controls.Add(this.label2);
            this.ultraExpandableGroupBoxPanel1.Controls.Add(this.radResults100);
            this.ultraExpandableGroupBoxPanel1.Controls.Add(this.radResultsALL);
            this.ultraExpandableGroupBoxPanel1.Controls.Add(this.radResults50);
            this.ultraExpandableGroupBoxPanel1.Controls.Add(this.radResults25);
            this.ultraExpandableGroupBoxPanel1.Controls.Add(this.radResults200);
            this.ultraExpandableGroupBoxPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ultraExpandableGroupBoxPanel1.Location = new System.Drawing.Point(1, 0);
            this.ultraExpandableGroupBoxPanel1.Name = "ultraExpandableGroupBoxPanel1";
            this.ultraExpandableGroupBoxPanel1.Size = new System.Drawing.Size(389, 24);
            this.ultraExpandableGroupBoxPanel1.TabIndex = 0;
            // 
            // ubtnExpandAll
            // 
            this.ubtnExpandAll.Location = new System.Drawing.Point(684, 30);
            this.ubtnExpandAll.Name = "ubtnExpandAll";
            this.ubtnExpandAll.Size = new System.Drawing.Size(84, 24);
            this.ubtnExpandAll.TabIndex = 99;
            this.ubtnExpandAll.Text = "Expand All";
            this.ubtnExpandAll.Click += new System.EventHandler(this.ubtnExpandAll_Click);
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(252, 540);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(356, 16);
            this.lblDescription.TabIndex = 100;
            // 
            // utbmSNOMED
            // 
            appearance37 = new Infragistics.Win.Appearance();
            appearance37.BackColor = System.Drawing.SystemColors.Control;
            appearance37.BackColor2 = System.Drawing.SystemColors.Control;
            appearance37.BackGradientAlignment = Infragistics.Win.GradientAlignment.Container;
            appearance37.BackGradientStyle = Infragistics.Win.GradientStyle.None;
            this.utbmSNOMED.Appearance = appearance37;
            this.utbmSNOMED.DesignerFlags = 1;
            this.utbmSNOMED.DockWithinContainer = this;
            this.utbmSNOMED.DockWithinContainerBaseType = typeof(System.Windows.Forms.Form);
            this.utbmSNOMED.ImageListLarge = this.ilSNOMED;
            this.utbmSNOMED.ImageListSmall = this.ilSNOMED;
            this.utbmSNOMED.LockToolbars = true;
            this.utbmSNOMED.RuntimeCustomizationOptions = Infragistics.Win.UltraWinToolbars.RuntimeCustomizationOptions.None;
            this.utbmSNOMED.ShowFullMenusDelay = 500;
            this.utbmSNOMED.ShowQuickCustomizeButton = false;
            this.utbmSNOMED.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2007;
            ultraToolbar54.DockedColumn = 0;
            ultraToolbar54.DockedRow = 0;
            ultraToolbar54.IsMainMenuBar = true;
            ultraToolbar54.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            popupMenuTool5});
            ultraToolbar54.Text = "Main";
            this.utbmSNOMED.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar54});
            buttonToolExpandAll.SharedPropsInternal.Caption = "Expand All";
            buttonToolCollapseAll.SharedPropsInternal.Caption = "Collapse All";
            popupMenuTool6.SharedPropsInternal.Caption = "Right Click Menu";
            popupMenuTool6.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonToolExpandSelected,
            buttonToolExpandAll3,
            buttonToolCollapseSelected,
            buttonToolCollapseAll2});
            buttonToolExpandSelected2.SharedPropsInternal.Caption = "Expand Selected";
            buttonToolCollapseSelected2.SharedPropsInternal.Caption = "Collapse Selected";
            this.utbmSNOMED.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonToolExpandAll,
            buttonToolCollapseAll,
            popupMenuTool6,
            buttonToolExpandSelected2,
            buttonToolCollapseSelected2});
            this.utbmSNOMED.Visible = false;
            this.utbmSNOMED.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.utbmSNOMED_ToolClick);
            // 
            // _PIPComponent_Toolbars_Dock_Area_Left
            // 
            this._PIPComponent_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._PIPComponent_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this._PIPComponent_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._PIPComponent_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._PIPComponent_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 22);
            this._PIPComponent_Toolbars_Dock_Area_Left.Name = "_PIPComponent_Toolbars_Dock_Area_Left";
            this._PIPComponent_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 540);
            this._PIPComponent_Toolbars_Dock_Area_Left.ToolbarsManager = this.utbmSNOMED;
            // 
            // _PIPComponent_Toolbars_Dock_Area_Right
            // 
            this._PIPComponent_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._PIPComponent_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this._PIPComponent_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._PIPComponent_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._PIPComponent_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(784, 22);
            this._PIPComponent_Toolbars_Dock_Area_Right.Name = "_PIPComponent_Toolbars_Dock_Area_Right";
            this._PIPComponent_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 540);
            this._PIPComponent_Toolbars_Dock_Area_Right.ToolbarsManager = this.utbmSNOMED;
            // 
            // _PIPComponent_Toolbars_Dock_Area_Top
            // 
            this._PIPComponent_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._PIPComponent_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this._PIPComponent_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._PIPComponent_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this._PIPComponent_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            this._PIPComponent_Toolbars_Dock_Area_Top.Name = "_PIPComponent_Toolbars_Dock_Area_Top";
            this._PIPComponent_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(784, 22);
            this._PIPComponent_Toolbars_Dock_Area_Top.ToolbarsManager = this.utbmSNOMED;
            // 
            // _PIPComponent_Toolbars_Dock_Area_Bottom
            // 
            this._PIPComponent_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._PIPComponent_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this._PIPComponent_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._PIPComponent_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._PIPComponent_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 562);
            this._PIPComponent_Toolbars_Dock_Area_Bottom.Name = "_PIPComponent_Toolbars_Dock_Area_Bottom";
            this._PIPComponent_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(784, 0);
            this._PIPComponent_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.utbmSNOMED;
            // 
            // ilSNOMED
            // 
            this.ilSNOMED.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilSNOMED.ImageStream")));
            this.ilSNOMED.TransparentColor = System.Drawing.Color.Transparent;
            this.ilSNOMED.Images.SetKeyName(0, "accept.png");
            // 
            // DSNOMEDCTLookup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.ubtnExpandAll);
            this.Controls.Add(this.udteSearchDate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.uegbMaxResults);
            this.Controls.Add(this.ubtnALLSNOMED);
            this.Controls.Add(this.ubtnIHSSNOMED);
            this.Controls.Add(this.radSynonym);
            this.Controls.Add(this.lblSearch);
            this.Controls.Add(this.txtSearch);
            this.Controls.Add(this.radFully);
            this.Controls.Add(this.lblDiagnosisLookup);
            this.Controls.Add(this.pnlSNOMEDResults);
            this.Controls.Add(this.ubtnSelect);
            this.Controls.Add(this.ubtnCancel);
            this.Controls.Add(this._PIPComponent_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._PIPComponent_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._PIPComponent_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._PIPComponent_Toolbars_Dock_Area_Bottom);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DSNOMEDCTLookup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SNOMED CT Lookup";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DSNOMEDCTLookup_FormClosing);
            this.Load += new System.EventHandler(this.DSNOMEDCTLookup_Load);
            this.pnlSNOMEDResults.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ugdSNOMEDResults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uegbSNOMEDFilters)).EndInit();
            this.uegbSNOMEDFilters.ResumeLayout(false);
            this.uegbpSNOMEDFilters.ResumeLayout(false);
            this.uegbpSNOMEDFilters.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udteSearchDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uegbMaxResults)).EndInit();
            this.uegbMaxResults.ResumeLayout(false);
            this.ultraExpandableGroupBoxPanel1.ResumeLayout(false);
            this.ultraExpandableGroupBoxPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.utbmSNOMED)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Infragistics.Win.Misc.UltraButton ubtnSelect;
        private Infragistics.Win.Misc.UltraButton ubtnCancel;
        private Infragistics.Win.Misc.UltraButton ubtnIHSSNOMED;
        private System.Windows.Forms.Label lblSearch;
        private System.Windows.Forms.TextBox txtSearch;
        private System.Windows.Forms.ToolTip ttTableSearch;
        private System.Windows.Forms.Panel pnlSNOMEDResults;
        private System.Windows.Forms.Label lblDiagnosisLookup;
        private System.Windows.Forms.RadioButton radFully;
        private System.Windows.Forms.RadioButton radSynonym;
        private Infragistics.Win.UltraWinGrid.UltraGrid ugdSNOMEDResults;
        private Infragistics.Win.Misc.UltraExpandableGroupBox uegbSNOMEDFilters;
        private Infragistics.Win.Misc.UltraExpandableGroupBoxPanel uegbpSNOMEDFilters;
        private Infragistics.Win.UltraWinEditors.UltraDateTimeEditor udteSearchDate;
        private ListBox lstSubset;
        private Label label1;
        private Label lblSubset;
        private Infragistics.Win.Misc.UltraButton ubtnALLSNOMED;
        private RadioButton radResults25;
        private Label label2;
        private RadioButton radResults50;
        private RadioButton radResults100;
        private RadioButton radResults200;
        private RadioButton radResultsALL;
        private Infragistics.Win.Misc.UltraExpandableGroupBox uegbMaxResults;
        private Infragistics.Win.Misc.UltraExpandableGroupBoxPanel ultraExpandableGroupBoxPanel1;
        private Infragistics.Win.Misc.UltraButton ubtnExpandAll;
        private Label lblDescription;
        public Infragistics.Win.UltraWinToolbars.UltraToolbarsManager utbmSNOMED;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _PIPComponent_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _PIPComponent_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _PIPComponent_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _PIPComponent_Toolbars_Dock_Area_Bottom;
        private System.Windows.Forms.ImageList ilSNOMED;
    }
}
