namespace GalvoZa.Xo.Components.PrenatalPickList.Forms
{
    partial class PIPPLComponent
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox lbPickLists;
        private System.Windows.Forms.Label lblSNOMEDFullDescription;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Infragistics.Win.Appearance ultraListViewItemAppearance1 = new Infragistics.Win.Appearance();
            this.lbPickLists = new System.Windows.Forms.ListBox();
            this.lblSNOMEDFullDescription = new System.Windows.Forms.Label();
            this.cbShowAll = new System.Windows.Forms.CheckBox();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.lblPIP = new System.Windows.Forms.Label();
            this.txtColumn = new System.Windows.Forms.TextBox();
            this.vsbColumn = new System.Windows.Forms.VScrollBar();
            this.lblColumns = new System.Windows.Forms.Label();
            this.cbFreqRank = new System.Windows.Forms.CheckBox();
            this.pnlPickList = new System.Windows.Forms.Panel();
            this.scPickList = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.ulvPickList = new Infragistics.Win.UltraWinListView.UltraListView();
            this.pnlTop.SuspendLayout();
            this.pnlPickList.SuspendLayout();
            this.scPickList.Panel1.SuspendLayout();
            this.scPickList.Panel2.SuspendLayout();
            this.scPickList.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ulvPickList)).BeginInit();
            this.SuspendLayout();
            // 
            // lbPickLists
            // 
            this.lbPickLists.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbPickLists.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbPickLists.FormattingEnabled = true;
            this.lbPickLists.Location = new System.Drawing.Point(0, 0);
            this.lbPickLists.MultiColumn = true;
            this.lbPickLists.Name = "lbPickLists";
            this.lbPickLists.Size = new System.Drawing.Size(200, 266);
            this.lbPickLists.Sorted = true;
            this.lbPickLists.TabIndex = 0;
            this.lbPickLists.SelectedIndexChanged += new System.EventHandler(this.lbPickLists_SelectedIndexChanged);
            // 
            // lblSNOMEDFullDescription
            // 
            this.lblSNOMEDFullDescription.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblSNOMEDFullDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSNOMEDFullDescription.Location = new System.Drawing.Point(0, 270);
            this.lblSNOMEDFullDescription.Name = "lblSNOMEDFullDescription";
            this.lblSNOMEDFullDescription.Size = new System.Drawing.Size(575, 18);
            this.lblSNOMEDFullDescription.TabIndex = 16;
            // 
            // cbShowAll
            // 
            this.cbShowAll.AutoSize = true;
            this.cbShowAll.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.cbShowAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbShowAll.Location = new System.Drawing.Point(0, 266);
            this.cbShowAll.Name = "cbShowAll";
            this.cbShowAll.Padding = new System.Windows.Forms.Padding(5, 0, 0, 5);
            this.cbShowAll.Size = new System.Drawing.Size(200, 22);
            this.cbShowAll.TabIndex = 1;
            this.cbShowAll.Text = "Show All";
            this.cbShowAll.UseVisualStyleBackColor = true;
            this.cbShowAll.CheckedChanged += new System.EventHandler(this.cbShowAll_CheckedChanged);
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(211)))), ((int)(((byte)(206)))));
            this.pnlTop.Controls.Add(this.lblPIP);
            this.pnlTop.Controls.Add(this.txtColumn);
            this.pnlTop.Controls.Add(this.vsbColumn);
            this.pnlTop.Controls.Add(this.lblColumns);
            this.pnlTop.Controls.Add(this.cbFreqRank);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(779, 30);
            this.pnlTop.TabIndex = 29;
            // 
            // lblPIP
            // 
            this.lblPIP.AutoSize = true;
            this.lblPIP.BackColor = System.Drawing.Color.Transparent;
            this.lblPIP.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPIP.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblPIP.Location = new System.Drawing.Point(3, 4);
            this.lblPIP.Name = "lblPIP";
            this.lblPIP.Size = new System.Drawing.Size(140, 18);
            this.lblPIP.TabIndex = 132;
            this.lblPIP.Text = "Prenatal Pick List";
            // 
            // txtColumn
            // 
            this.txtColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtColumn.Location = new System.Drawing.Point(730, 3);
            this.txtColumn.Name = "txtColumn";
            this.txtColumn.ReadOnly = true;
            this.txtColumn.Size = new System.Drawing.Size(23, 20);
            this.txtColumn.TabIndex = 1;
            // 
            // vsbColumn
            // 
            this.vsbColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vsbColumn.LargeChange = 1;
            this.vsbColumn.Location = new System.Drawing.Point(754, 2);
            this.vsbColumn.Maximum = 9;
            this.vsbColumn.Minimum = 1;
            this.vsbColumn.Name = "vsbColumn";
            this.vsbColumn.Size = new System.Drawing.Size(17, 22);
            this.vsbColumn.TabIndex = 130;
            this.vsbColumn.Value = 9;
            this.vsbColumn.ValueChanged += new System.EventHandler(this.vsbColumn_ValueChanged);
            // 
            // lblColumns
            // 
            this.lblColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblColumns.AutoSize = true;
            this.lblColumns.BackColor = System.Drawing.Color.Transparent;
            this.lblColumns.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblColumns.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblColumns.Location = new System.Drawing.Point(686, 5);
            this.lblColumns.Name = "lblColumns";
            this.lblColumns.Size = new System.Drawing.Size(39, 18);
            this.lblColumns.TabIndex = 128;
            this.lblColumns.Text = "Cols";
            // 
            // cbFreqRank
            // 
            this.cbFreqRank.AutoSize = true;
            this.cbFreqRank.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbFreqRank.Location = new System.Drawing.Point(206, 4);
            this.cbFreqRank.Name = "cbFreqRank";
            this.cbFreqRank.Size = new System.Drawing.Size(141, 17);
            this.cbFreqRank.TabIndex = 0;
            this.cbFreqRank.Text = "Sort by Frequency Rank";
            this.cbFreqRank.UseVisualStyleBackColor = true;
            this.cbFreqRank.CheckedChanged += new System.EventHandler(this.cbFreqRank_CheckedChanged);
            // 
            // pnlPickList
            // 
            this.pnlPickList.Controls.Add(this.scPickList);
            this.pnlPickList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPickList.Location = new System.Drawing.Point(0, 30);
            this.pnlPickList.Name = "pnlPickList";
            this.pnlPickList.Size = new System.Drawing.Size(779, 288);
            this.pnlPickList.TabIndex = 33;
            // 
            // scPickList
            // 
            this.scPickList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scPickList.Location = new System.Drawing.Point(0, 0);
            this.scPickList.Name = "scPickList";
            // 
            // scPickList.Panel1
            // 
            this.scPickList.Panel1.Controls.Add(this.panel1);
            // 
            // scPickList.Panel2
            // 
            this.scPickList.Panel2.Controls.Add(this.panel2);
            this.scPickList.Size = new System.Drawing.Size(779, 288);
            this.scPickList.SplitterDistance = 200;
            this.scPickList.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(211)))), ((int)(((byte)(206)))));
            this.panel1.Controls.Add(this.lbPickLists);
            this.panel1.Controls.Add(this.cbShowAll);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(200, 288);
            this.panel1.TabIndex = 33;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(211)))), ((int)(((byte)(206)))));
            this.panel2.Controls.Add(this.ulvPickList);
            this.panel2.Controls.Add(this.lblSNOMEDFullDescription);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(575, 288);
            this.panel2.TabIndex = 33;
            // 
            // ulvPickList
            // 
            this.ulvPickList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ulvPickList.ItemSettings.HotTracking = true;
            ultraListViewItemAppearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.ulvPickList.ItemSettings.HotTrackingAppearance = ultraListViewItemAppearance1;
            this.ulvPickList.ItemSettings.SelectionType = Infragistics.Win.UltraWinListView.SelectionType.Single;
            this.ulvPickList.Location = new System.Drawing.Point(0, 0);
            this.ulvPickList.Name = "ulvPickList";
            this.ulvPickList.Size = new System.Drawing.Size(575, 270);
            this.ulvPickList.TabIndex = 0;
            this.ulvPickList.View = Infragistics.Win.UltraWinListView.UltraListViewStyle.List;
            this.ulvPickList.ViewSettingsList.CheckBoxStyle = Infragistics.Win.UltraWinListView.CheckBoxStyle.CheckBox;
            this.ulvPickList.ViewSettingsList.ImageSize = new System.Drawing.Size(0, 0);
            this.ulvPickList.ItemCheckStateChanging += new Infragistics.Win.UltraWinListView.ItemCheckStateChangingEventHandler(this.ulvPickList_ItemCheckStateChanging);
            this.ulvPickList.MouseEnterElement += new Infragistics.Win.UIElementEventHandler(this.ulvPickList_MouseEnterElement);
            this.ulvPickList.MouseLeaveElement += new Infragistics.Win.UIElementEventHandler(this.ulvPickList_MouseLeaveElement);
            // 
            // PIPPLComponent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(211)))), ((int)(((byte)(206)))));
            this.Controls.Add(this.pnlPickList);
            this.Controls.Add(this.pnlTop);
            this.Name = "PIPPLComponent";
            this.Size = new System.Drawing.Size(779, 318);
            this.Load += new System.EventHandler(this.PIPPLComponent_Load);
            this.VisibleChanged += new System.EventHandler(this.PIPPLComponent_VisibleChanged);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.pnlPickList.ResumeLayout(false);
            this.scPickList.Panel1.ResumeLayout(false);
            this.scPickList.Panel2.ResumeLayout(false);
            this.scPickList.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ulvPickList)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Label lblPIP;
        private System.Windows.Forms.TextBox txtColumn;
        private System.Windows.Forms.VScrollBar vsbColumn;
        private System.Windows.Forms.Label lblColumns;
        private System.Windows.Forms.CheckBox cbShowAll;
        private System.Windows.Forms.CheckBox cbFreqRank;
        private System.Windows.Forms.Panel pnlPickList;
        private System.Windows.Forms.SplitContainer scPickList;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private Infragistics.Win.UltraWinListView.UltraListView ulvPickList;
    }
}
