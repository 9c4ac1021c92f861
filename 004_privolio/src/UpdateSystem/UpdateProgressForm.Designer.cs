namespace privolio.UpdateSystem
{
    partial class UpdateProgressForm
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
            this.pbImage = new System.Windows.Forms.PictureBox();
            this.lSmall = new System.Windows.Forms.Label();
            this.pbSmall = new System.Windows.Forms.ProgressBar();
            this.lBig = new System.Windows.Forms.Label();
            this.pbBig = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // pbImage
            // 
            this.pbImage.Location = new System.Drawing.Point(12, 12);
            this.pbImage.Name = "pbImage";
            this.pbImage.Size = new System.Drawing.Size(128, 128);
            this.pbImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // lSmall
            // 
            this.lSmall.Location = new System.Drawing.Point(152, 20);
            this.lSmall.Name = "lSmall";
            this.lSmall.Size = new System.Drawing.Size(330, 20);
            this.lSmall.Text = "Ściąganie pakietu...";
            // 
            // pbSmall
            // 
            this.pbSmall.Location = new System.Drawing.Point(152, 44);
            this.pbSmall.Name = "pbSmall";
            this.pbSmall.Size = new System.Drawing.Size(330, 20);
            // 
            // lBig
            // 
            this.lBig.Location = new System.Drawing.Point(152, 84);
            this.lBig.Name = "lBig";
            this.lBig.Size = new System.Drawing.Size(330, 20);
            this.lBig.Text = "Całkowity postęp ściągania";
            // 
            // pbBig
            // 
            this.pbBig.Location = new System.Drawing.Point(152, 108);
            this.pbBig.Name = "pbBig";
            this.pbBig.Size = new System.Drawing.Size(330, 20);
            // 
            // UpdateProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(494, 152);
            this.Controls.Add(this.pbImage);
            this.Controls.Add(this.lSmall);
            this.Controls.Add(this.pbSmall);
            this.Controls.Add(this.lBig);
            this.Controls.Add(this.pbBig);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "UpdateProgressForm";
            this.Text = "Aktualizacja oprogramowania";
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.PictureBox pbImage;
        private System.Windows.Forms.Label lSmall;
        private System.Windows.Forms.ProgressBar pbSmall;
        private System.Windows.Forms.Label lBig;
        private System.Windows.Forms.ProgressBar pbBig;
    }
}
