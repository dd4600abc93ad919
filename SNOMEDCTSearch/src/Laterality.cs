/*
 * A modal dialog that lets the user pick one of four laterality labels and exposes the pick
 * through LateralityValue. Select starts disabled and is enabled by the first CheckedChanged from
 * any radio button. Select stores the checked label and closes the form. Cancel closes it without
 * touching the value. The buttons' DialogResult values, OK and Cancel, tell the caller which
 * button closed it, and the caller then reads LateralityValue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace GalvoZa.SNOMEDCTSearch
{
    /// <summary>
	/// Summary description for Laterality.
	/// </summary>
    public class Laterality : System.Windows.Forms.Form
    {
        public Laterality()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Holds whatever was last assigned. Cancel leaves it untouched, so a caller that reuses
        /// the form or presets the property still sees the earlier value.
        /// </summary>
        private string _strLaterality;
        public string LateralityValue
        {
            get { return _strLaterality; }
            set { _strLaterality = value; }
        }

        private void ubtnSelect_Click(object sender, System.EventArgs e)
        {
            if (!radLeft.Checked && radRight.Checked && radBilateral.Checked && radUnspecified.Checked)
            {
                MessageBox.Show(this, "No laterality selected.", "SNOMED CT Lookup  Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ubtnSelect.Focus();
            }

            // The four radio buttons share one container, so at most one of them is checked. Only
            // one branch runs, and its text, for example "Right", becomes the result.
            if (radLeft.Checked)
            {
                LateralityValue = "Left";
                Close();
            }
            if (radRight.Checked)
            {
                LateralityValue = "Right";
                Close();
            }
            if (radBilateral.Checked)
            {
                LateralityValue = "Bilateral";
                Close();
            }
            if (radUnspecified.Checked)
            {
                LateralityValue = "Unspecified";
                Close();
            }
        }

        private void ubtnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// All four radio buttons share this handler. Nothing disables Select again, because once
        /// one option is checked, a choice always remains.
        /// </summary>
        private void rad_CheckedChanged(object sender, System.EventArgs e)
        {
            ubtnSelect.Enabled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Contained components are released only on an explicit Dispose, not during
            // finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.radUnspecified = new System.Windows.Forms.RadioButton();
            this.radBilateral = new System.Windows.Forms.RadioButton();
            this.radRight = new System.Windows.Forms.RadioButton();
            this.radLeft = new System.Windows.Forms.RadioButton();
            this.lblLaterality = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ubtnSelect = new Infragistics.Win.Misc.UltraButton();
            this.ubtnCancel = new Infragistics.Win.Misc.UltraButton();
            this.SuspendLayout();
            // 
            // radUnspecified
            // 
            this.radUnspecified.AutoSize = true;
            this.radUnspecified.Location = new System.Drawing.Point(252, 45);
            this.radUnspecified.Name = "radUnspecified";
            this.radUnspecified.Size = new System.Drawing.Size(81, 17);
            this.radUnspecified.TabIndex = 103;
            this.radUnspecified.Text = "Unspecified";
            this.radUnspecified.UseVisualStyleBackColor = true;
            this.radUnspecified.CheckedChanged += new System.EventHandler(this.rad_CheckedChanged);
            // 
            // radBilateral
            // 
            this.radBilateral.AutoSize = true;
            this.radBilateral.Location = new System.Drawing.Point(184, 45);
            this.radBilateral.Name = "radBilateral";
            this.radBilateral.Size = new System.Drawing.Size(62, 17);
            this.radBilateral.TabIndex = 102;
            this.radBilateral.Text = "Bilateral";
            this.radBilateral.UseVisualStyleBackColor = true;
            this.radBilateral.CheckedChanged += new System.EventHandler(this.rad_CheckedChanged);
            // 
            // radRight
            // 
            this.radRight.AutoSize = true;
            this.radRight.Location = new System.Drawing.Point(130, 45);
            this.radRight.Name = "radRight";
            this.radRight.Size = new System.Drawing.Size(50, 17);
            this.radRight.TabIndex = 101;
            this.radRight.Text = "Right";
            this.radRight.UseVisualStyleBackColor = true;
            this.radRight.CheckedChanged += new System.EventHandler(this.rad_CheckedChanged);
            // 
            // radLeft
            // 
            this.radLeft.AutoSize = true;
            this.radLeft.Location = new System.Drawing.Point(81, 45);
            this.radLeft.Name = "radLeft";
            this.radLeft.Size = new System.Drawing.Size(43, 17);
            this.radLeft.TabIndex = 100;
            this.radLeft.Text = "Left";
            this.radLeft.UseVisualStyleBackColor = true;
            this.radLeft.CheckedChanged += new System.EventHandler(this.rad_CheckedChanged);
            // 
            // lblLaterality
            // 
            this.lblLaterality.Location = new System.Drawing.Point(24, 47);
            this.lblLaterality.Name = "lblLaterality";
            this.lblLaterality.Size = new System.Drawing.Size(61, 16);
            this.lblLaterality.TabIndex = 99;
            this.lblLaterality.Text = "Laterality:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(24, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(291, 16);
            this.label1.TabIndex = 104;
            this.label1.Text = "Please select a laterality to associate with this SNOMED:";
            // 
            // ubtnSelect
            // 
            this.ubtnSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ubtnSelect.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ubtnSelect.Enabled = false;
            this.ubtnSelect.Location = new System.Drawing.Point(176, 80);
            this.ubtnSelect.Name = "ubtnSelect";
            this.ubtnSelect.Size = new System.Drawing.Size(75, 23);
            this.ubtnSelect.TabIndex = 105;
            this.ubtnSelect.Text = "Select";
            this.ubtnSelect.Click += new System.EventHandler(this.ubtnSelect_Click);
            // 
            // ubtnCancel
            // 
            this.ubtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ubtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ubtnCancel.Location = new System.Drawing.Point(257, 80);
            this.ubtnCancel.Name = "ubtnCancel";
            this.ubtnCancel.Size = new System.Drawing.Size(75, 23);
            this.ubtnCancel.TabIndex = 106;
            this.ubtnCancel.Text = "Cancel";
            this.ubtnCancel.Click += new System.EventHandler(this.ubtnCancel_Click);
            // 
            // Laterality
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(342, 115);
            this.Controls.Add(this.ubtnSelect);
            this.Controls.Add(this.ubtnCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.radUnspecified);
            this.Controls.Add(this.radBilateral);
            this.Controls.Add(this.radRight);
            this.Controls.Add(this.radLeft);
            this.Controls.Add(this.lblLaterality);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Laterality";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Set Laterality";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton radUnspecified;
        private System.Windows.Forms.RadioButton radBilateral;
        private System.Windows.Forms.RadioButton radRight;
        private System.Windows.Forms.RadioButton radLeft;
        private System.Windows.Forms.Label lblLaterality;
        private System.Windows.Forms.Label label1;
        private Infragistics.Win.Misc.UltraButton ubtnSelect;
        private Infragistics.Win.Misc.UltraButton ubtnCancel;
    }
}
