namespace VeltaDex.GUIControls
{
    partial class DataGraph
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

        private void InitializeComponent()
        {
            this.pensListview = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.capacityTextbox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.displayCombobox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.xGridWidthCombobox = new System.Windows.Forms.ComboBox();
            this.leftButton = new System.Windows.Forms.Button();
            this.rightButton = new System.Windows.Forms.Button();
            this.goStartButton = new System.Windows.Forms.Button();
            this.goEndButton = new System.Windows.Forms.Button();
            this.graphPanel = new VeltaDex.GUIControls.DataGraph.DoubleBufferPanel();
            this.rmsLengthCombobox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // pensListview
            // 
            this.pensListview.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pensListview.CheckBoxes = true;
            this.pensListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader4,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader5});
            this.pensListview.GridLines = true;
            this.pensListview.Location = new System.Drawing.Point(12, 476);
            this.pensListview.MultiSelect = false;
            this.pensListview.Name = "pensListview";
            this.pensListview.Size = new System.Drawing.Size(740, 93);
            this.pensListview.TabIndex = 1;
            this.pensListview.UseCompatibleStateImageBehavior = false;
            this.pensListview.View = System.Windows.Forms.View.Details;
            this.pensListview.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listview_ItemCheck);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Pen Name";
            this.columnHeader1.Width = 150;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Color";
            this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader4.Width = 80;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Scale_Min";
            this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader2.Width = 70;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Scale_Max";
            this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader3.Width = 70;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 457);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Data capacity:";
            // 
            // capacityTextbox
            // 
            this.capacityTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.capacityTextbox.Location = new System.Drawing.Point(84, 454);
            this.capacityTextbox.Name = "capacityTextbox";
            this.capacityTextbox.ReadOnly = true;
            this.capacityTextbox.Size = new System.Drawing.Size(49, 20);
            this.capacityTextbox.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(135, 457);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Display:";
            // 
            // displayCombobox
            // 
            this.displayCombobox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.displayCombobox.FormattingEnabled = true;
            this.displayCombobox.Items.AddRange(new object[] {
            "All",
            "Half",
            "Quarter",
            "One Tenth"});
            this.displayCombobox.Location = new System.Drawing.Point(185, 453);
            this.displayCombobox.Name = "displayCombobox";
            this.displayCombobox.Size = new System.Drawing.Size(77, 21);
            this.displayCombobox.TabIndex = 5;
            this.displayCombobox.SelectionChangeCommitted += new System.EventHandler(this.displayCombobox_SelectionChangeCommitted);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(265, 457);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "X-Grid Width:";
            // 
            // xGridWidthCombobox
            // 
            this.xGridWidthCombobox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.xGridWidthCombobox.FormattingEnabled = true;
            this.xGridWidthCombobox.Items.AddRange(new object[] {
            "10",
            "20",
            "30",
            "40",
            "50",
            "100"});
            this.xGridWidthCombobox.Location = new System.Drawing.Point(341, 453);
            this.xGridWidthCombobox.Name = "xGridWidthCombobox";
            this.xGridWidthCombobox.Size = new System.Drawing.Size(59, 21);
            this.xGridWidthCombobox.TabIndex = 7;
            this.xGridWidthCombobox.SelectionChangeCommitted += new System.EventHandler(this.xGridWidthCombobox_SelectionChangeCommitted);
            // 
            // leftButton
            // 
            this.leftButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.leftButton.Location = new System.Drawing.Point(435, 451);
            this.leftButton.Name = "leftButton";
            this.leftButton.Size = new System.Drawing.Size(30, 23);
            this.leftButton.TabIndex = 8;
            this.leftButton.Text = "<";
            this.leftButton.UseVisualStyleBackColor = true;
            this.leftButton.Click += new System.EventHandler(this.leftButton_Click);
            // 
            // rightButton
            // 
            this.rightButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.rightButton.Location = new System.Drawing.Point(465, 451);
            this.rightButton.Name = "rightButton";
            this.rightButton.Size = new System.Drawing.Size(30, 23);
            this.rightButton.TabIndex = 9;
            this.rightButton.Text = ">";
            this.rightButton.UseVisualStyleBackColor = true;
            this.rightButton.Click += new System.EventHandler(this.rightButton_Click);
            // 
            // goStartButton
            // 
            this.goStartButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.goStartButton.Location = new System.Drawing.Point(406, 451);
            this.goStartButton.Name = "goStartButton";
            this.goStartButton.Size = new System.Drawing.Size(30, 23);
            this.goStartButton.TabIndex = 10;
            this.goStartButton.Text = "|<";
            this.goStartButton.UseVisualStyleBackColor = true;
            this.goStartButton.Click += new System.EventHandler(this.goStartButton_Click);
            // 
            // goEndButton
            // 
            this.goEndButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.goEndButton.Location = new System.Drawing.Point(495, 451);
            this.goEndButton.Name = "goEndButton";
            this.goEndButton.Size = new System.Drawing.Size(30, 23);
            this.goEndButton.TabIndex = 11;
            this.goEndButton.Text = ">|";
            this.goEndButton.UseVisualStyleBackColor = true;
            this.goEndButton.Click += new System.EventHandler(this.goEndButton_Click);
            // 
            // graphPanel
            // 
            this.graphPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.graphPanel.BackColor = System.Drawing.SystemColors.Window;
            this.graphPanel.Location = new System.Drawing.Point(12, 1);
            this.graphPanel.Name = "graphPanel";
            this.graphPanel.Size = new System.Drawing.Size(740, 447);
            this.graphPanel.TabIndex = 0;
            this.graphPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.graphPanel_MouseDoubleClick);
            // 
            // rmsLengthCombobox
            // 
            this.rmsLengthCombobox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.rmsLengthCombobox.FormattingEnabled = true;
            this.rmsLengthCombobox.Items.AddRange(new object[] {
            "10",
            "20",
            "30",
            "40",
            "50",
            "100",
            "200",
            "500",
            "1000"});
            this.rmsLengthCombobox.Location = new System.Drawing.Point(607, 451);
            this.rmsLengthCombobox.Name = "rmsLengthCombobox";
            this.rmsLengthCombobox.Size = new System.Drawing.Size(59, 21);
            this.rmsLengthCombobox.TabIndex = 13;
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(531, 455);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "RMS Length:";
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "MISC";
            this.columnHeader5.Width = 400;
            // 
            // DataGraph
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rmsLengthCombobox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.goEndButton);
            this.Controls.Add(this.goStartButton);
            this.Controls.Add(this.rightButton);
            this.Controls.Add(this.leftButton);
            this.Controls.Add(this.xGridWidthCombobox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.displayCombobox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.capacityTextbox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pensListview);
            this.Controls.Add(this.graphPanel);
            this.Name = "DataGraph";
            this.Size = new System.Drawing.Size(764, 570);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListView pensListview;
        private DoubleBufferPanel graphPanel;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox capacityTextbox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox displayCombobox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox xGridWidthCombobox;
        private System.Windows.Forms.Button leftButton;
        private System.Windows.Forms.Button rightButton;
        private System.Windows.Forms.Button goStartButton;
        private System.Windows.Forms.Button goEndButton;
        private System.Windows.Forms.ComboBox rmsLengthCombobox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
    }
}
