/*
 * Shows a fixed-size reminder dialog about the evaluation state, with buttons that open the
 * registration dialog, open the purchase page in the default browser, or close the dialog as its
 * cancel button. When the dialog is shown, the "30" in the second label is replaced with the
 * remaining day count. Outside a trial, or when no expiry date is set, that label is hidden and
 * the evaluate button is disabled instead.
 */
using System;
using System.Windows.Forms;
using CADImport;

namespace App.Registration
{
	internal class EvaluationForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button evalButton;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

		public EvaluationForm()
		{
			InitializeComponent();
		}

		private void Eval_shown(object sender, EventArgs e)
		{
			if (Protection.IsTrial && Protection.ExpiryDate != new DateTime(0))
			{
				int i = (Protection.ExpiryDate - System.DateTime.Now).Days;
				int j = Protection.TrialDays - (System.DateTime.Now - Protection.InstallDate).Days;
				// Takes the smaller of the days left to the expiry date and the trial days not yet
				// used since install. For example, expiry 40 days away, TrialDays 30 and installed
				// 12 days ago give i=40, j=18 and d=18. TimeSpan.Days truncates partial days.
				int d = ( i < j ) ? i : j;
				label2.Text = label2.Text.Replace("30", d.ToString());
			}
			else
			{
				label2.Visible = false;
				evalButton.Enabled = false;
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
            using (CADImport.CADImportForms.RegForm f = new CADImport.CADImportForms.RegForm())
			{
				f.ShowDialog();
			}
		}

		private void button2_Click(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start("http://vendor.example/products/cad_import_net/buy/");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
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
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.evalButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.Location = new System.Drawing.Point(82, 83);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(96, 23);
			this.button1.TabIndex = 0;
			this.button1.Text = "&Enter License";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.Location = new System.Drawing.Point(184, 83);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(96, 23);
			this.button2.TabIndex = 1;
			this.button2.Text = "&Buy Now";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.evalButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.evalButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.evalButton.Location = new System.Drawing.Point(286, 83);
			this.evalButton.Name = "button3";
			this.evalButton.Size = new System.Drawing.Size(96, 23);
			this.evalButton.TabIndex = 2;
			this.evalButton.Text = "Evaluate";
			this.evalButton.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(353, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "This is an evaluation version reminder. It will be removed after registration.";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 33);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(248, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "You still have 30 days left in your evaluation period.";
			// 
			// EvalForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.evalButton;
			this.ClientSize = new System.Drawing.Size(394, 118);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.evalButton);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "EvalForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Evaluation version";
			this.Shown += new System.EventHandler(this.Eval_shown);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
