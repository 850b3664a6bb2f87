namespace VeltaDex.GUIControls
{
    public partial class OpenVELVOVOFileDialog
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pbxPreview = new System.Windows.Forms.PictureBox();
            this.resolutionLabel = new System.Windows.Forms.Label();
            this.sizeLabel = new System.Windows.Forms.Label();
            this.sizeValue = new System.Windows.Forms.Label();
            this.resolutionValue = new System.Windows.Forms.Label();
            this.passValue = new System.Windows.Forms.Label();
            this.passLabel = new System.Windows.Forms.Label();
            this.dirValue = new System.Windows.Forms.Label();
            this.dirLabel = new System.Windows.Forms.Label();
            this.vdpiValue = new System.Windows.Forms.Label();
            this.vdpiLabel = new System.Windows.Forms.Label();
            this.layerValue = new System.Windows.Forms.Label();
            this.layerLabel = new System.Windows.Forms.Label();
            this.printmodeGroupbox = new System.Windows.Forms.GroupBox();
            this.bppValue = new System.Windows.Forms.Label();
            this.bppLabel = new System.Windows.Forms.Label();
            this.verValue = new System.Windows.Forms.Label();
            this.verLabel = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxPreview)).BeginInit();
            this.printmodeGroupbox.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.pbxPreview);
            this.groupBox1.Location = new System.Drawing.Point(5, 30);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(225, 213);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Preview";
            // 
            // pbxPreview
            // 
            this.pbxPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbxPreview.Location = new System.Drawing.Point(3, 16);
            this.pbxPreview.Name = "pbxPreview";
            this.pbxPreview.Size = new System.Drawing.Size(219, 194);
            this.pbxPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbxPreview.TabIndex = 4;
            this.pbxPreview.TabStop = false;
            // 
            // resolutionLabel
            // 
            this.resolutionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.resolutionLabel.Location = new System.Drawing.Point(5, 261);
            this.resolutionLabel.Name = "resolutionLabel";
            this.resolutionLabel.Size = new System.Drawing.Size(62, 13);
            this.resolutionLabel.TabIndex = 4;
            this.resolutionLabel.Text = "Resolution:";
            // 
            // sizeLabel
            // 
            this.sizeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.sizeLabel.Location = new System.Drawing.Point(5, 279);
            this.sizeLabel.Name = "sizeLabel";
            this.sizeLabel.Size = new System.Drawing.Size(60, 13);
            this.sizeLabel.TabIndex = 5;
            this.sizeLabel.Text = "Size(inch):";
            // 
            // sizeValue
            // 
            this.sizeValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.sizeValue.Location = new System.Drawing.Point(73, 279);
            this.sizeValue.Name = "sizeValue";
            this.sizeValue.Size = new System.Drawing.Size(158, 13);
            this.sizeValue.TabIndex = 8;
            // 
            // resolutionValue
            // 
            this.resolutionValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.resolutionValue.Location = new System.Drawing.Point(73, 261);
            this.resolutionValue.Name = "resolutionValue";
            this.resolutionValue.Size = new System.Drawing.Size(158, 13);
            this.resolutionValue.TabIndex = 7;
            // 
            // passValue
            // 
            this.passValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.passValue.Location = new System.Drawing.Point(80, 18);
            this.passValue.Name = "passValue";
            this.passValue.Size = new System.Drawing.Size(136, 13);
            this.passValue.TabIndex = 10;
            // 
            // passLabel
            // 
            this.passLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.passLabel.Location = new System.Drawing.Point(23, 18);
            this.passLabel.Name = "passLabel";
            this.passLabel.Size = new System.Drawing.Size(38, 13);
            this.passLabel.TabIndex = 9;
            this.passLabel.Text = "Pass:";
            // 
            // dirValue
            // 
            this.dirValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.dirValue.Location = new System.Drawing.Point(80, 32);
            this.dirValue.Name = "dirValue";
            this.dirValue.Size = new System.Drawing.Size(136, 13);
            this.dirValue.TabIndex = 12;
            // 
            // dirLabel
            // 
            this.dirLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.dirLabel.Location = new System.Drawing.Point(4, 32);
            this.dirLabel.Name = "dirLabel";
            this.dirLabel.Size = new System.Drawing.Size(56, 13);
            this.dirLabel.TabIndex = 11;
            this.dirLabel.Text = "Direction:";
            // 
            // vdpiValue
            // 
            this.vdpiValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.vdpiValue.Location = new System.Drawing.Point(80, 49);
            this.vdpiValue.Name = "vdpiValue";
            this.vdpiValue.Size = new System.Drawing.Size(136, 13);
            this.vdpiValue.TabIndex = 14;
            // 
            // vdpiLabel
            // 
            this.vdpiLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.vdpiLabel.Location = new System.Drawing.Point(3, 49);
            this.vdpiLabel.Name = "vdpiLabel";
            this.vdpiLabel.Size = new System.Drawing.Size(71, 13);
            this.vdpiLabel.TabIndex = 13;
            this.vdpiLabel.Text = "HDpi x VDpi:";
            // 
            // layerValue
            // 
            this.layerValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.layerValue.Location = new System.Drawing.Point(73, 294);
            this.layerValue.Name = "layerValue";
            this.layerValue.Size = new System.Drawing.Size(158, 13);
            this.layerValue.TabIndex = 16;
            // 
            // layerLabel
            // 
            this.layerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.layerLabel.Location = new System.Drawing.Point(5, 294);
            this.layerLabel.Name = "layerLabel";
            this.layerLabel.Size = new System.Drawing.Size(42, 13);
            this.layerLabel.TabIndex = 15;
            this.layerLabel.Text = "Layer:";
            // 
            // printmodeGroupbox
            // 
            this.printmodeGroupbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.printmodeGroupbox.Controls.Add(this.vdpiValue);
            this.printmodeGroupbox.Controls.Add(this.passValue);
            this.printmodeGroupbox.Controls.Add(this.vdpiLabel);
            this.printmodeGroupbox.Controls.Add(this.passLabel);
            this.printmodeGroupbox.Controls.Add(this.dirValue);
            this.printmodeGroupbox.Controls.Add(this.dirLabel);
            this.printmodeGroupbox.Location = new System.Drawing.Point(8, 310);
            this.printmodeGroupbox.Name = "printmodeGroupbox";
            this.printmodeGroupbox.Size = new System.Drawing.Size(223, 74);
            this.printmodeGroupbox.TabIndex = 17;
            this.printmodeGroupbox.TabStop = false;
            this.printmodeGroupbox.Text = "Print Mode";
            // 
            // bppValue
            // 
            this.bppValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bppValue.Location = new System.Drawing.Point(47, 246);
            this.bppValue.Name = "bppValue";
            this.bppValue.Size = new System.Drawing.Size(49, 13);
            this.bppValue.TabIndex = 19;
            // 
            // bppLabel
            // 
            this.bppLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bppLabel.Location = new System.Drawing.Point(5, 246);
            this.bppLabel.Name = "bppLabel";
            this.bppLabel.Size = new System.Drawing.Size(36, 13);
            this.bppLabel.TabIndex = 18;
            this.bppLabel.Text = "Bpp:";
            // 
            // verValue
            // 
            this.verValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.verValue.Location = new System.Drawing.Point(175, 246);
            this.verValue.Name = "verValue";
            this.verValue.Size = new System.Drawing.Size(49, 13);
            this.verValue.TabIndex = 21;
            // 
            // verLabel
            // 
            this.verLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.verLabel.Location = new System.Drawing.Point(133, 246);
            this.verLabel.Name = "verLabel";
            this.verLabel.Size = new System.Drawing.Size(36, 13);
            this.verLabel.TabIndex = 20;
            this.verLabel.Text = "Ver:";
            // 
            // OpenVELVOVOFileDialog
            // 
            this.Controls.Add(this.verValue);
            this.Controls.Add(this.verLabel);
            this.Controls.Add(this.bppValue);
            this.Controls.Add(this.bppLabel);
            this.Controls.Add(this.layerValue);
            this.Controls.Add(this.layerLabel);
            this.Controls.Add(this.printmodeGroupbox);
            this.Controls.Add(this.sizeValue);
            this.Controls.Add(this.resolutionValue);
            this.Controls.Add(this.sizeLabel);
            this.Controls.Add(this.resolutionLabel);
            this.Controls.Add(this.groupBox1);
            this.Name = "OpenVELVOVOFileDialog";
            this.Size = new System.Drawing.Size(236, 387);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbxPreview)).EndInit();
            this.printmodeGroupbox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.PictureBox pbxPreview;
        private System.Windows.Forms.Label resolutionLabel;
        private System.Windows.Forms.Label sizeLabel;
        private System.Windows.Forms.Label sizeValue;
        private System.Windows.Forms.Label resolutionValue;
        private System.Windows.Forms.Label passValue;
        private System.Windows.Forms.Label passLabel;
        private System.Windows.Forms.Label dirValue;
        private System.Windows.Forms.Label dirLabel;
        private System.Windows.Forms.Label vdpiValue;
        private System.Windows.Forms.Label vdpiLabel;
        private System.Windows.Forms.Label layerValue;
        private System.Windows.Forms.Label layerLabel;
        private System.Windows.Forms.GroupBox printmodeGroupbox;
        private System.Windows.Forms.Label bppValue;
        private System.Windows.Forms.Label bppLabel;
        private System.Windows.Forms.Label verValue;
        private System.Windows.Forms.Label verLabel;
    }
}
