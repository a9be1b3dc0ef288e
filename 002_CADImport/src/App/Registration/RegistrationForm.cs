/*
 * Shows a licensing dialog that works out the remaining evaluation days from CADImport.Protection
 * and lets the user continue, register or open a link. The Shown handler sets daysLeft and may
 * collapse the registration panel, which the Register button reopens before any attempt. The
 * closing handler reads daysLeft and ends the application when an unregistered copy has none left.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
namespace App.Registration
{
    public class RegistrationForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Left at 0 when registered, but the closing check tests Registered first, so that 0 never
        /// exits.
        /// </summary>
        private int daysLeft;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.LinkLabel linkBuyNow;
        private System.Windows.Forms.Label labelEvaluation;
        private System.Windows.Forms.Label labelDaysLeft;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Panel panelRegistration;
        private System.Windows.Forms.Button buttonTrial;
        private System.Windows.Forms.Button buttonRegister;
        private System.Windows.Forms.LinkLabel linkSite;
        private System.Windows.Forms.LinkLabel linkMail;
        private System.Windows.Forms.TextBox textBoxKey;
        private System.Windows.Forms.Label labelKey;
        private System.Windows.Forms.TextBox textBoxMail;
        private System.Windows.Forms.Label labelMail;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.LinkLabel linkAdditionalTrial;
        public RegistrationForm()
        {
            this.InitializeComponent();
        }
        private void RegistrationForm_Shown(object sender, System.EventArgs e)
        {
            if (!CADImport.Protection.Registered)
            {
                // A zero-tick ExpiryDate means no expiry is set, so int.MaxValue lets the trial
                // count decide the minimum below.
                int daysToExpiry  = CADImport.Protection.ExpiryDate  != new DateTime(0L) ? (CADImport.Protection.ExpiryDate  - DateTime.Now).Days                  : int.MaxValue;
                int trialDaysLeft = CADImport.Protection.TrialDays - (DateTime.Now - CADImport.Protection.InstallDate).Days;
                // Takes the smaller count: TrialDays 30 with an install 18 days ago gives 12, and
                // an expiry 40 days away leaves 12.
                this.daysLeft = ((daysToExpiry < trialDaysLeft) ? daysToExpiry : trialDaysLeft);
                if (this.daysLeft < 0)
                {
                    this.daysLeft = 0;
                }
                // Turns the designer text "Days left: 0" into, say, "Days left: 12" by replacing
                // each 0 character.
                this.labelDaysLeft.Text = this.labelDaysLeft.Text.Replace("0", this.daysLeft.ToString());
                if (CADImport.Protection.IsTrial && this.daysLeft > 0)
                {
                    this.panelRegistration.Visible = false;
                    // At design size this shrinks the form by the panel height less 8 (127 - 8 =
                    // 119); the Register button's first click restores it and returns.
                    base.Height -= this.panelRegistration.Height - 8;
                }
                // At zero days Trial becomes Exit, because closing then quits the application.
                if (this.daysLeft == 0)
                {
                    this.buttonTrial.Text = "&Exit";
                }
            }

        }
        private void ButtonRegister_Click(object sender, System.EventArgs e)
        {
            if (!this.panelRegistration.Visible)
            {
                this.panelRegistration.Visible = true;
                base.Height += this.panelRegistration.Height - 8;
                return;
            }
            // Any empty field makes the click do nothing; whitespace-only text passes this check
            // and is trimmed to empty.
            if (!string.IsNullOrEmpty(this.textBoxName.Text) && !string.IsNullOrEmpty(this.textBoxMail.Text) && !string.IsNullOrEmpty(this.textBoxKey.Text))
            {
                System.Collections.ArrayList userData = new System.Collections.ArrayList();
                userData.Add(this.textBoxName.Text.Trim());
                userData.Add(this.textBoxMail.Text.Trim());
                // The key box is multiline, so a pasted key loses spaces and line breaks before
                // Register sees it.
                string key = this.textBoxKey.Text.Trim().Replace(" ", "").Replace("\r", "").Replace("\n", "");
                try
                {
                    if (CADImport.Protection.Register(key, userData, true))
                    {
                        CADImport.CADConst.ShowMessageBox("Registration successful!\r\n" + CADImport.Protection.RegData, "CAD .NET registration", CADImport.CADConst.MsgBoxIconEx.Asterisk);
                        this.Close();
                    }
                    else
                    {
                        // A rejected key clears the stored registration data and resets RegData,
                        // leaving the form open without a message.
                        CADImport.Protection.RemoveDataFromRegistry();
                        CADImport.Protection.RegData = "trial";
                    }
                }
                catch
                {
                    CADImport.CADConst.ShowMessageBox("Error in the registration key!", "CAD .NET", CADImport.CADConst.MsgBoxIconEx.Exclamation);
                }
            }
        }
        private void ButtonTrial_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
        private void RegistrationForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // ControlBox is off, so closing comes from Trial/Exit or a successful registration; if
            // the copy is unregistered with no days left, it quits the whole application.
            if (!CADImport.Protection.Registered && this.daysLeft < 1)
            {
                System.Windows.Forms.Application.Exit();
            }
        }
        private void Link_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Each link's target is held in its Tag, set in InitializeComponent, and is opened
            // through the shell.
            string target = (sender as System.Windows.Forms.LinkLabel).Tag.ToString();
            if (!string.IsNullOrEmpty(target))
            {
                System.Diagnostics.Process.Start(target);
            }
        }
        private void LinkAdditionalTrial_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            string target = (sender as System.Windows.Forms.LinkLabel).Tag.ToString();
            if (!string.IsNullOrEmpty(target))
            {
                System.Diagnostics.Process.Start(target);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The heights add up: 52 above the docked panels, 127 for registration and 36 for the
        /// buttons give the 215 client height.
        /// </summary>
        private void InitializeComponent()
        {
            this.linkBuyNow          = new System.Windows.Forms.LinkLabel();
            this.labelEvaluation     = new System.Windows.Forms.Label();
            this.labelDaysLeft       = new System.Windows.Forms.Label();
            this.panelBottom         = new System.Windows.Forms.Panel();
            this.buttonTrial         = new System.Windows.Forms.Button();
            this.buttonRegister      = new System.Windows.Forms.Button();
            this.linkSite            = new System.Windows.Forms.LinkLabel();
            this.linkMail            = new System.Windows.Forms.LinkLabel();
            this.panelRegistration   = new System.Windows.Forms.Panel();
            this.textBoxKey          = new System.Windows.Forms.TextBox();
            this.labelKey            = new System.Windows.Forms.Label();
            this.textBoxMail         = new System.Windows.Forms.TextBox();
            this.labelMail           = new System.Windows.Forms.Label();
            this.textBoxName         = new System.Windows.Forms.TextBox();
            this.labelName           = new System.Windows.Forms.Label();
            this.linkAdditionalTrial = new System.Windows.Forms.LinkLabel();
            this.panelBottom.SuspendLayout();
            this.panelRegistration.SuspendLayout();
            base.SuspendLayout();
            this.linkBuyNow.AutoSize  = true;
            this.linkBuyNow.Font      = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 204);
            this.linkBuyNow.Location  = new System.Drawing.Point(369, 30);
            this.linkBuyNow.Name      = "linkLabel1";
            this.linkBuyNow.Size      = new System.Drawing.Size(65, 16);
            this.linkBuyNow.TabIndex  = 3;
            this.linkBuyNow.TabStop   = true;
            this.linkBuyNow.Tag       = "http://vendor.example/products/cad_net/buy/";
            this.linkBuyNow.Text      = "Buy now";
            this.linkBuyNow.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Link_LinkClicked);
            this.labelEvaluation.AutoSize = true;
            this.labelEvaluation.Font     = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 204);
            this.labelEvaluation.Location = new System.Drawing.Point(12, 9);
            this.labelEvaluation.Name     = "label6";
            this.labelEvaluation.Size     = new System.Drawing.Size(270, 13);
            this.labelEvaluation.TabIndex = 0;
            this.labelEvaluation.Text     = "The unregistered version is for evaluation only";
            this.labelDaysLeft.AutoSize = true;
            this.labelDaysLeft.Font     = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 204);
            this.labelDaysLeft.Location = new System.Drawing.Point(12, 30);
            this.labelDaysLeft.Name     = "lbDaysLeft";
            this.labelDaysLeft.Size     = new System.Drawing.Size(85, 16);
            this.labelDaysLeft.TabIndex = 1;
            this.labelDaysLeft.Text     = "Days left: 0";
            this.panelBottom.Controls.Add(this.buttonTrial);
            this.panelBottom.Controls.Add(this.buttonRegister);
            this.panelBottom.Controls.Add(this.linkSite);
            this.panelBottom.Controls.Add(this.linkMail);
            this.panelBottom.Dock     = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 179);
            this.panelBottom.Name     = "panel2";
            this.panelBottom.Size     = new System.Drawing.Size(473, 36);
            this.panelBottom.TabIndex = 5;
            this.buttonTrial.Location = new System.Drawing.Point(386, 6);
            this.buttonTrial.Name     = "btnTrial";
            this.buttonTrial.Size     = new System.Drawing.Size(75, 23);
            this.buttonTrial.TabIndex = 3;
            this.buttonTrial.Text     = "&Trial";
            this.buttonTrial.UseVisualStyleBackColor = true;
            this.buttonTrial.Click   += new System.EventHandler(this.ButtonTrial_Click);
            this.buttonRegister.Location = new System.Drawing.Point(305, 6);
            this.buttonRegister.Name     = "btnRegister";
            this.buttonRegister.Size     = new System.Drawing.Size(75, 23);
            this.buttonRegister.TabIndex = 2;
            this.buttonRegister.Text     = "&Register";
            this.buttonRegister.UseVisualStyleBackColor = true;
            this.buttonRegister.Click   += new System.EventHandler(this.ButtonRegister_Click);
            this.linkSite.AutoSize = true;
            this.linkSite.Location = new System.Drawing.Point(149, 11);
            this.linkSite.Name     = "linkLabel3";
            this.linkSite.Size     = new System.Drawing.Size(123, 13);
            this.linkSite.TabIndex = 1;
            this.linkSite.TabStop  = true;
            this.linkSite.Tag      = "http://vendor.example/";
            this.linkSite.Text     = "http://vendor.example/";
            this.linkSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Link_LinkClicked);
            this.linkMail.AutoSize = true;
            this.linkMail.Location = new System.Drawing.Point(12, 11);
            this.linkMail.Name     = "linkLabel2";
            this.linkMail.Size     = new System.Drawing.Size(115, 13);
            this.linkMail.TabIndex = 0;
            this.linkMail.TabStop  = true;
            this.linkMail.Tag      = "mailto:info@vendor.example";
            this.linkMail.Text     = "info@vendor.example";
            this.linkMail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Link_LinkClicked);
            this.panelRegistration.Controls.Add(this.textBoxKey);
            this.panelRegistration.Controls.Add(this.labelKey);
            this.panelRegistration.Controls.Add(this.textBoxMail);
            this.panelRegistration.Controls.Add(this.labelMail);
            this.panelRegistration.Controls.Add(this.textBoxName);
            this.panelRegistration.Controls.Add(this.labelName);
            this.panelRegistration.Dock     = System.Windows.Forms.DockStyle.Bottom;
            this.panelRegistration.Location = new System.Drawing.Point(0, 52);
            this.panelRegistration.Name     = "panel1";
            this.panelRegistration.Size     = new System.Drawing.Size(473, 127);
            this.panelRegistration.TabIndex = 4;
            this.textBoxKey.Location = new System.Drawing.Point(59, 58);
            this.textBoxKey.Multiline = true;
            this.textBoxKey.Name     = "tbKey";
            this.textBoxKey.Size     = new System.Drawing.Size(401, 64);
            this.textBoxKey.TabIndex = 5;
            this.labelKey.AutoSize = true;
            this.labelKey.Location = new System.Drawing.Point(22, 61);
            this.labelKey.Name     = "lbKey";
            this.labelKey.Size     = new System.Drawing.Size(28, 13);
            this.labelKey.TabIndex = 4;
            this.labelKey.Text     = "Key:";
            this.textBoxMail.Location = new System.Drawing.Point(59, 32);
            this.textBoxMail.Name     = "tbMail";
            this.textBoxMail.Size     = new System.Drawing.Size(401, 20);
            this.textBoxMail.TabIndex = 3;
            this.labelMail.AutoSize = true;
            this.labelMail.Location = new System.Drawing.Point(15, 35);
            this.labelMail.Name     = "lbMail";
            this.labelMail.Size     = new System.Drawing.Size(35, 13);
            this.labelMail.TabIndex = 2;
            this.labelMail.Text     = "Email:";
            this.textBoxName.Location = new System.Drawing.Point(59, 6);
            this.textBoxName.Name     = "tbName";
            this.textBoxName.Size     = new System.Drawing.Size(401, 20);
            this.textBoxName.TabIndex = 1;
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(18, 9);
            this.labelName.Name     = "lbName";
            this.labelName.Size     = new System.Drawing.Size(32, 13);
            this.labelName.TabIndex = 0;
            this.labelName.Text     = "User:";
            this.linkAdditionalTrial.AutoSize = true;
            this.linkAdditionalTrial.Font     = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 204);
            this.linkAdditionalTrial.Location = new System.Drawing.Point(168, 30);
            this.linkAdditionalTrial.Name     = "linkLabel4";
            this.linkAdditionalTrial.Size     = new System.Drawing.Size(135, 16);
            this.linkAdditionalTrial.TabIndex = 6;
            this.linkAdditionalTrial.TabStop  = true;
            this.linkAdditionalTrial.Tag      = "http://vendor.example/products/cad-net/trial-prolongation";
            this.linkAdditionalTrial.Text     = "Get additional trial";
            this.linkAdditionalTrial.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkAdditionalTrial_LinkClicked);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize          = new System.Drawing.Size(473, 215);
            base.ControlBox          = false;
            base.Controls.Add(this.linkAdditionalTrial);
            base.Controls.Add(this.panelRegistration);
            base.Controls.Add(this.panelBottom);
            base.Controls.Add(this.labelDaysLeft);
            base.Controls.Add(this.labelEvaluation);
            base.Controls.Add(this.linkBuyNow);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            base.MaximizeBox     = false;
            base.MinimizeBox     = false;
            base.Name            = "EvalRegForm";
            base.ShowIcon        = false;
            base.ShowInTaskbar   = false;
            base.StartPosition   = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text            = "CAD .NET Registration";
            base.Shown          += new System.EventHandler(this.RegistrationForm_Shown);
            base.FormClosing    += new System.Windows.Forms.FormClosingEventHandler(this.RegistrationForm_FormClosing);
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.panelRegistration.ResumeLayout(false);
            this.panelRegistration.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
