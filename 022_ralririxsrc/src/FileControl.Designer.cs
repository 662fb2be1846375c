namespace ralririx.src
{
    partial class FileControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlNew;
        private System.Windows.Forms.Panel pnlOpen;
        private System.Windows.Forms.Panel pnlClose;
        private System.Windows.Forms.Panel pnlEdit;
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.Label lblFileState;
        private System.Windows.Forms.Label lblNew;
        private System.Windows.Forms.Label lblOpen;
        private System.Windows.Forms.Label lblClose;
        private System.Windows.Forms.Label lblEdit;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Panel pnlFileImage;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileControl));
            this.pnlNew = new System.Windows.Forms.Panel();
            this.lblNew = new System.Windows.Forms.Label();
            this.pnlOpen = new System.Windows.Forms.Panel();
            this.lblOpen = new System.Windows.Forms.Label();
            this.pnlClose = new System.Windows.Forms.Panel();
            this.lblClose = new System.Windows.Forms.Label();
            this.pnlEdit = new System.Windows.Forms.Panel();
            this.lblEdit = new System.Windows.Forms.Label();
            this.lblFileName = new System.Windows.Forms.Label();
            this.lblFileState = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlFileImage = new System.Windows.Forms.Panel();
            this.pnlNew.SuspendLayout();
            this.pnlOpen.SuspendLayout();
            this.pnlClose.SuspendLayout();
            this.pnlEdit.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlNew
            // 
            this.pnlNew.BackColor = System.Drawing.Color.Transparent;
            this.pnlNew.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlNew.BackgroundImage")));
            this.pnlNew.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlNew.Controls.Add(this.lblNew);
            this.pnlNew.Location = new System.Drawing.Point(55, 20);
            this.pnlNew.Name = "pnlNew";
            this.pnlNew.Size = new System.Drawing.Size(50, 50);
            this.pnlNew.TabIndex = 1;
            // 
            // lblNew
            // 
            this.lblNew.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblNew.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblNew.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNew.Location = new System.Drawing.Point(0, 0);
            this.lblNew.Name = "lblNew";
            this.lblNew.Size = new System.Drawing.Size(50, 50);
            this.lblNew.TabIndex = 9;
            this.lblNew.Text = "New";
            this.lblNew.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.lblNew.Click += new System.EventHandler(this.lblNew_Click);
            // 
            // pnlOpen
            // 
            this.pnlOpen.BackColor = System.Drawing.Color.Transparent;
            this.pnlOpen.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlOpen.BackgroundImage")));
            this.pnlOpen.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlOpen.Controls.Add(this.lblOpen);
            this.pnlOpen.Location = new System.Drawing.Point(105, 20);
            this.pnlOpen.Name = "pnlOpen";
            this.pnlOpen.Size = new System.Drawing.Size(50, 50);
            this.pnlOpen.TabIndex = 2;
            // 
            // lblOpen
            // 
            this.lblOpen.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblOpen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblOpen.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOpen.ForeColor = System.Drawing.Color.Black;
            this.lblOpen.Location = new System.Drawing.Point(0, 0);
            this.lblOpen.Name = "lblOpen";
            this.lblOpen.Size = new System.Drawing.Size(50, 50);
            this.lblOpen.TabIndex = 8;
            this.lblOpen.Text = "Open";
            this.lblOpen.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.lblOpen.Click += new System.EventHandler(this.lblOpen_Click);
            // 
            // pnlClose
            // 
            this.pnlClose.BackColor = System.Drawing.Color.Transparent;
            this.pnlClose.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlClose.BackgroundImage")));
            this.pnlClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlClose.Controls.Add(this.lblClose);
            this.pnlClose.Location = new System.Drawing.Point(155, 20);
            this.pnlClose.Name = "pnlClose";
            this.pnlClose.Size = new System.Drawing.Size(50, 50);
            this.pnlClose.TabIndex = 3;
            // 
            // lblClose
            // 
            this.lblClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblClose.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblClose.ForeColor = System.Drawing.Color.Black;
            this.lblClose.Location = new System.Drawing.Point(0, 0);
            this.lblClose.Name = "lblClose";
            this.lblClose.Size = new System.Drawing.Size(50, 50);
            this.lblClose.TabIndex = 10;
            this.lblClose.Text = "Close";
            this.lblClose.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.lblClose.Click += new System.EventHandler(this.lblClose_Click);
            // 
            // pnlEdit
            // 
            this.pnlEdit.BackColor = System.Drawing.Color.Transparent;
            this.pnlEdit.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlEdit.BackgroundImage")));
            this.pnlEdit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlEdit.Controls.Add(this.lblEdit);
            this.pnlEdit.Location = new System.Drawing.Point(205, 20);
            this.pnlEdit.Name = "pnlEdit";
            this.pnlEdit.Size = new System.Drawing.Size(50, 50);
            this.pnlEdit.TabIndex = 2;
            // 
            // lblEdit
            // 
            this.lblEdit.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEdit.ForeColor = System.Drawing.Color.Black;
            this.lblEdit.Location = new System.Drawing.Point(0, 0);
            this.lblEdit.Name = "lblEdit";
            this.lblEdit.Size = new System.Drawing.Size(50, 50);
            this.lblEdit.TabIndex = 10;
            this.lblEdit.Text = "Edit";
            this.lblEdit.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.lblEdit.Click += new System.EventHandler(this.lblEdit_Click);
            // 
            // lblFileName
            // 
            this.lblFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFileName.BackColor = System.Drawing.Color.Transparent;
            this.lblFileName.Location = new System.Drawing.Point(0, 73);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Size = new System.Drawing.Size(538, 16);
            this.lblFileName.TabIndex = 5;
            this.lblFileName.Text = "No file selected yet";
            this.lblFileName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblFileState
            // 
            this.lblFileState.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFileState.BackColor = System.Drawing.Color.Red;
            this.lblFileState.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.lblFileState.ForeColor = System.Drawing.Color.White;
            this.lblFileState.Location = new System.Drawing.Point(415, 0);
            this.lblFileState.Name = "lblFileState";
            this.lblFileState.Size = new System.Drawing.Size(123, 18);
            this.lblFileState.TabIndex = 7;
            this.lblFileState.Text = "State";
            this.lblFileState.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTitle.BackColor = System.Drawing.Color.Red;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(0, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(416, 18);
            this.lblTitle.TabIndex = 10;
            this.lblTitle.Text = "Setup";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlFileImage
            // 
            this.pnlFileImage.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlFileImage.BackgroundImage")));
            this.pnlFileImage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlFileImage.Location = new System.Drawing.Point(0, 20);
            this.pnlFileImage.Name = "pnlFileImage";
            this.pnlFileImage.Size = new System.Drawing.Size(50, 50);
            this.pnlFileImage.TabIndex = 11;
            // 
            // FileControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.lblFileState);
            this.Controls.Add(this.pnlFileImage);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pnlClose);
            this.Controls.Add(this.pnlNew);
            this.Controls.Add(this.lblFileName);
            this.Controls.Add(this.pnlEdit);
            this.Controls.Add(this.pnlOpen);
            this.Name = "FileControl";
            this.Size = new System.Drawing.Size(538, 92);
            this.pnlNew.ResumeLayout(false);
            this.pnlOpen.ResumeLayout(false);
            this.pnlClose.ResumeLayout(false);
            this.pnlEdit.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
