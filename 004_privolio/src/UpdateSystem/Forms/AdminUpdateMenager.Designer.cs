namespace privolio.UpdateSystem.Forms
{
    partial class AdminUpdateMenager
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
            this.lvAvaibleVersions = new System.Windows.Forms.ListView();
            this.chLp = new System.Windows.Forms.ColumnHeader();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chVersion = new System.Windows.Forms.ColumnHeader();
            this.chSize = new System.Windows.Forms.ColumnHeader();
            this.chMd5 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // lvAvaibleVersions
            // 
            this.lvAvaibleVersions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvAvaibleVersions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chLp,
            this.chName,
            this.chVersion,
            this.chSize,
            this.chMd5});
            this.lvAvaibleVersions.Location = new System.Drawing.Point(12, 12);
            this.lvAvaibleVersions.Name = "lvAvaibleVersions";
            this.lvAvaibleVersions.Size = new System.Drawing.Size(627, 210);
            this.lvAvaibleVersions.TabIndex = 0;
            this.lvAvaibleVersions.UseCompatibleStateImageBehavior = false;
            this.lvAvaibleVersions.View = System.Windows.Forms.View.Details;
            // 
            // chLp
            // 
            this.chLp.Text = "Lp.";
            // 
            // chName
            // 
            this.chName.Text = "Name";
            // 
            // chVersion
            // 
            this.chVersion.Text = "Version";
            // 
            // chSize
            // 
            this.chSize.Text = "Size";
            // 
            // chMd5
            // 
            this.chMd5.Text = "MD5";
            // 
            // AdminUpdateMenager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(651, 340);
            this.Controls.Add(this.lvAvaibleVersions);
            this.Name = "AdminUpdateMenager";
            this.Text = "AdminUpdateMenager";
            this.Load += new System.EventHandler(this.AdminUpdateMenager_Load);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.ListView lvAvaibleVersions;
        private System.Windows.Forms.ColumnHeader chLp;
        private System.Windows.Forms.ColumnHeader chName;
        private System.Windows.Forms.ColumnHeader chVersion;
        private System.Windows.Forms.ColumnHeader chSize;
        private System.Windows.Forms.ColumnHeader chMd5;
    }
}
