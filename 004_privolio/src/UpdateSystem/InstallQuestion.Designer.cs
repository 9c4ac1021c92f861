namespace privolio.UpdateSystem
{
    partial class InstallQuestion
    {
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Forma Designer generated code

        private void InitializeComponent()
        {
            this.lQuestion = new System.Windows.Forms.Label();
            this.bWaitForEnd = new System.Windows.Forms.Button();
            this.bCloseProcess = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lQuestion
            // 
            this.lQuestion.Location = new System.Drawing.Point(12, 12);
            this.lQuestion.Name = "lQuestion";
            this.lQuestion.Size = new System.Drawing.Size(470, 40);
            // 
            // bWaitForEnd
            // 
            this.bWaitForEnd.Location = new System.Drawing.Point(12, 64);
            this.bWaitForEnd.Name = "bWaitForEnd";
            this.bWaitForEnd.Size = new System.Drawing.Size(190, 26);
            this.bWaitForEnd.Click += new System.EventHandler(this.bWaitForEnd_Click);
            // 
            // bCloseProcess
            // 
            this.bCloseProcess.Location = new System.Drawing.Point(208, 64);
            this.bCloseProcess.Name = "bCloseProcess";
            this.bCloseProcess.Size = new System.Drawing.Size(190, 26);
            this.bCloseProcess.Text = "Zamknij program i instaluj";
            this.bCloseProcess.Click += new System.EventHandler(this.bCloseProcess_Click);
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(404, 64);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(78, 26);
            this.bCancel.Text = "Anuluj";
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // InstallQuestion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(494, 102);
            this.Controls.Add(this.lQuestion);
            this.Controls.Add(this.bWaitForEnd);
            this.Controls.Add(this.bCloseProcess);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "InstallQuestion";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Instalacja aktualizacji";
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Label lQuestion;
        private System.Windows.Forms.Button bWaitForEnd;
        private System.Windows.Forms.Button bCloseProcess;
        private System.Windows.Forms.Button bCancel;
    }
}
