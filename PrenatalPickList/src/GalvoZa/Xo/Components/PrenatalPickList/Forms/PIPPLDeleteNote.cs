/*
 * A fixed dialog that asks why an item is being deleted. Before showing it, the caller sets
 * ProblemDescription, which Load copies into a read-only label. The choices are Duplicate, Entered
 * in Error, or Other with free text of up to 160 characters. OK stays disabled until a choice is
 * made, and for Other until some text is typed. Clicking OK stores a one-letter code in Reason and
 * any free text in OtherReason, for the caller to read after the dialog closes. The two sessions
 * are only stored; Context reads from LocalSession.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalvoZa.BMXNet;
using GalvoZa.BMXNet.Model;

namespace GalvoZa.Xo.Components.PrenatalPickList.Forms
{
	/// <summary>
	/// Internal to its assembly, since no access modifier is given.
	/// </summary>
	class PIPPLDeleteNote : System.Windows.Forms.Form
	{     
        private RemoteSession _remoteSession = null;
        private LocalSession _localSession = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Label lblOtherLength;
        private System.Windows.Forms.RadioButton radOther;
        private System.Windows.Forms.RadioButton radError;
        private System.Windows.Forms.RadioButton radDuplicate;
        private System.Windows.Forms.TextBox tbOther;
        private System.Windows.Forms.Label lblReason;
        private System.Windows.Forms.Label lblProblemDescription;
		#region UserVariables
		/// <summary>
		/// Stays empty after Cancel, because only btnSave_Click assigns Reason and OtherReason.
		/// </summary>
		private string _strReason = string.Empty;
        private string _strOtherReason = string.Empty;
        private string _strProblemDescription = string.Empty;
		#endregion

		public PIPPLDeleteNote(RemoteSession remotesession, LocalSession localsession)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            this.RemoteSession = remotesession;
            this.LocalSession = localsession;

		}

		/// <summary>
		/// Access to the curret <see cref="GalvoZa.BMXNet.Model.Context">Context</see>.
		/// </summary>
        public GalvoZa.BMXNet.Model.Context Context
        {
            get
            {
                // Returns null when the dialog was built with a null LocalSession.
                if (this.LocalSession != null)
                    return this.LocalSession.Context;
                else
                    return null;
            }
        }

		/// <summary>
		/// Underlying <see cref="GalvoZa.BMXNet.RemoteSession">RemoteSession</see> that the control refers to.
		/// </summary>
        public RemoteSession RemoteSession
        {
            get { return _remoteSession; }
            set { _remoteSession = value; }
        }

		/// <summary>
		/// Underlying <see cref="GalvoZa.BMXNet.LocalSession">LocalSession</see> that the control refers to.
		/// </summary>
        public LocalSession LocalSession
        {
            get { return _localSession; }
            set { _localSession = value; }
        }

		#region BrokerServices
        public string ProblemDescription
        {
            get { return _strProblemDescription; }
            set { _strProblemDescription = value; }
        }

		public string Reason
		{
			get{ return _strReason; }
			set{ _strReason = value; }
		}

        public string OtherReason
        {
            get { return _strOtherReason; }
            set { _strOtherReason = value; }
        }

		#endregion

        private void PIPPLDeleteNote_Load(object sender, EventArgs e)
        {
            // Shows the full allowance, "160 characters left", before anything is typed.
            this.lblOtherLength.Text = this.tbOther.MaxLength.ToString() + " characters left";
            this.lblProblemDescription.Text = this.ProblemDescription;
        }

		/// <summary>
		/// Sets Reason to "D", "E" or "O". The three radio buttons share a panel, so at most one
		/// branch runs. The designer sets this button's DialogResult to OK, so ShowDialog returns
		/// OK after this.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
            Cursor.Current = Cursors.WaitCursor;

            if (radDuplicate.Checked)
            {
                this.Reason = "D";
                this.OtherReason = "";
            }

            if (radError.Checked)
            {
                this.Reason = "E";
                this.OtherReason = "";
            }

            if (radOther.Checked)
            {
                this.Reason = "O";
                // Holds at most 160 characters, because tbOther.MaxLength caps the input.
                this.OtherReason = this.tbOther.Text;
            }

            Cursor.Current = Cursors.Default;
            this.Close();
		}

		/// <summary>
		/// Leaves Reason and OtherReason as they were, so the caller has to check DialogResult.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
            Cursor.Current = Cursors.WaitCursor;
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Cursor.Current = Cursors.Default;
            this.Close();
		}

        private void radOther_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radOther.Checked)
            {
                // Text typed earlier is kept when Other is chosen again, so OK comes back enabled
                // if that text is still there.
                this.btnSave.Enabled = this.tbOther.TextLength > 0;
                this.lblOtherLength.Visible = true;
                this.tbOther.Visible = true;
                // With MaxLength 160 and 40 characters typed, this shows "120 characters left".
                this.lblOtherLength.Text = (this.tbOther.MaxLength - this.tbOther.TextLength).ToString() + " characters left";
            }
            else
            {
                // Hiding the box keeps its text, but the text is only read when Other is checked.
                this.lblOtherLength.Visible = false;
                this.tbOther.Visible = false;
            }
        }

        private void tbOther_TextChanged(object sender, EventArgs e)
        {
            // A single space counts as text and enables OK; clearing the box disables OK.
            if (this.tbOther.TextLength > 0)
                this.btnSave.Enabled = true;
            else
                this.btnSave.Enabled = false;

            this.lblOtherLength.Text = (this.tbOther.MaxLength - this.tbOther.TextLength).ToString() +  " characters left";
        }

        /// <summary>
        /// CheckedChanged also fires on uncheck, and this handler enables OK in both directions.
        /// </summary>
        private void radDuplicate_CheckedChanged(object sender, EventArgs e)
        {
            this.btnSave.Enabled = true;
        }

        private void radError_CheckedChanged(object sender, EventArgs e)
        {
            this.btnSave.Enabled = true;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblProblemDescription = new System.Windows.Forms.Label();
            this.radOther = new System.Windows.Forms.RadioButton();
            this.radError = new System.Windows.Forms.RadioButton();
            this.radDuplicate = new System.Windows.Forms.RadioButton();
            this.tbOther = new System.Windows.Forms.TextBox();
            this.lblReason = new System.Windows.Forms.Label();
            this.lblOtherLength = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(314, 260);
            this.panel2.TabIndex = 12;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblProblemDescription);
            this.panel1.Controls.Add(this.radOther);
            this.panel1.Controls.Add(this.radError);
            this.panel1.Controls.Add(this.radDuplicate);
            this.panel1.Controls.Add(this.tbOther);
            this.panel1.Controls.Add(this.lblReason);
            this.panel1.Controls.Add(this.lblOtherLength);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnSave);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(314, 260);
            this.panel1.TabIndex = 19;
            // 
            // lblProblemDescription
            // 
            this.lblProblemDescription.BackColor = System.Drawing.Color.LightGray;
            this.lblProblemDescription.Location = new System.Drawing.Point(12, 28);
            this.lblProblemDescription.Name = "lblProblemDescription";
            this.lblProblemDescription.Size = new System.Drawing.Size(289, 80);
            this.lblProblemDescription.TabIndex = 137;
            // 
            // radOther
            // 
            this.radOther.AutoSize = true;
            this.radOther.Location = new System.Drawing.Point(14, 178);
            this.radOther.Name = "radOther";
            this.radOther.Size = new System.Drawing.Size(51, 17);
            this.radOther.TabIndex = 2;
            this.radOther.TabStop = true;
            this.radOther.Text = "Other";
            this.radOther.UseVisualStyleBackColor = true;
            this.radOther.CheckedChanged += new System.EventHandler(this.radOther_CheckedChanged);
            // 
            // radError
            // 
            this.radError.AutoSize = true;
            this.radError.Location = new System.Drawing.Point(15, 148);
            this.radError.Name = "radError";
            this.radError.Size = new System.Drawing.Size(98, 17);
            this.radError.TabIndex = 1;
            this.radError.TabStop = true;
            this.radError.Text = "Entered in Error";
            this.radError.UseVisualStyleBackColor = true;
            this.radError.CheckedChanged += new System.EventHandler(this.radError_CheckedChanged);
            // 
            // radDuplicate
            // 
            this.radDuplicate.AutoSize = true;
            this.radDuplicate.Location = new System.Drawing.Point(15, 118);
            this.radDuplicate.Name = "radDuplicate";
            this.radDuplicate.Size = new System.Drawing.Size(70, 17);
            this.radDuplicate.TabIndex = 0;
            this.radDuplicate.TabStop = true;
            this.radDuplicate.Text = "Duplicate";
            this.radDuplicate.UseVisualStyleBackColor = true;
            this.radDuplicate.CheckedChanged += new System.EventHandler(this.radDuplicate_CheckedChanged);
            // 
            // tbOther
            // 
            this.tbOther.Location = new System.Drawing.Point(71, 178);
            this.tbOther.MaxLength = 160;
            this.tbOther.Name = "tbOther";
            this.tbOther.Size = new System.Drawing.Size(233, 20);
            this.tbOther.TabIndex = 3;
            this.tbOther.Visible = false;
            this.tbOther.TextChanged += new System.EventHandler(this.tbOther_TextChanged);
            // 
            // lblReason
            // 
            this.lblReason.BackColor = System.Drawing.Color.Transparent;
            this.lblReason.Location = new System.Drawing.Point(12, 9);
            this.lblReason.Name = "lblReason";
            this.lblReason.Size = new System.Drawing.Size(184, 19);
            this.lblReason.TabIndex = 131;
            this.lblReason.Text = "Reason for deleting?";
            // 
            // lblOtherLength
            // 
            this.lblOtherLength.AutoSize = true;
            this.lblOtherLength.BackColor = System.Drawing.Color.Transparent;
            this.lblOtherLength.Location = new System.Drawing.Point(74, 201);
            this.lblOtherLength.Name = "lblOtherLength";
            this.lblOtherLength.Size = new System.Drawing.Size(0, 13);
            this.lblOtherLength.TabIndex = 130;
            this.lblOtherLength.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleDescription = "";
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(227, 228);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(146, 228);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 4;
            this.btnSave.Text = "OK";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // PIPPLDeleteNote
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(314, 260);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "PIPPLDeleteNote";
            this.ShowIcon = false;
            this.Text = "Delete Reason";
            this.Load += new System.EventHandler(this.PIPPLDeleteNote_Load);
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
