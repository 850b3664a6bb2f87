/*
 * Lists the USB devices reported by UsbFpgaCore and lets the user either write a new EEPROM ID to
 * one of them or load an FPGA file onto it. A refresh runs on Load and on the refresh button. It
 * clears the list, opens each device by index, reads its vendor and product IDs and maps them to a
 * type name. It then adds one row per index. The write and load actions read the device index back
 * from the first column of the selected row. Each opens its own UsbFpgaCore on that index, does
 * its work and closes it, so a row only points at the right device while the enumeration order
 * matches the last refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using VeltaDex.USB;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// Summary description for DeviceList.
	/// </summary>
	public class CypressEZUsbDeviceList : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Only devices with this vendor ID are looked up in the type table; any other vendor is
        /// reported as "UNKNOWN".
        /// </summary>
        private const int VENDOR_ID = 0xFBB;
        /// <summary>
        /// Maps a product ID to a type name; it is filled once by InitTypes and only read
        /// afterwards.
        /// </summary>
        private Dictionary<int, string> types;
        /// <summary>
        /// The EEPROM ID is always written as a fixed 16-byte block starting at this address.
        /// </summary>
        private const ushort EEPROM_ID_ADDRESS = 0x20;
        private const ushort EEPROM_ID_LENGTH = 16;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button refreshDevicesButton;
		private System.Windows.Forms.ListView idListview;
		private System.Windows.Forms.ColumnHeader deviceIDColumn;
		private System.Windows.Forms.ColumnHeader ProductIDColumn;
		private System.Windows.Forms.TextBox nameTextbox;
		private System.Windows.Forms.Button changeEepromIDButton;
		private System.Windows.Forms.Button fpgaLoadButton;
		private System.Windows.Forms.TextBox fpgaPathTextbox;
		private System.Windows.Forms.ColumnHeader vendorIDColumn;
		private System.Windows.Forms.ColumnHeader typeColumn;
		private System.Windows.Forms.ColumnHeader idColumn;
		private System.Windows.Forms.Button browseFpgaFileButton;
		private ColumnHeader revisionColumn;


		public CypressEZUsbDeviceList()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // The table must exist before the first refresh, which the Load event triggers after
            // construction.
            InitTypes();
		}

        private void InitTypes()
        {
            // Dictionary.Add throws on a duplicate key, so every product ID in this list must be
            // distinct.
            this.types = new Dictionary<int, string>(16);
            this.types.Add(0x3210, "VelvovoMHexU");
            this.types.Add(0x3211, "VelvovoMHex");
            this.types.Add(0x3212, "IrisCarriageU");
            this.types.Add(0x3213, "IrisCarriage");
            this.types.Add(0x3214, "FpgaTesterU");
            this.types.Add(0x3215, "FpgaTester");
            this.types.Add(0x3216, "XaarPrintheadU");
            this.types.Add(0x3217, "XaarPrinthead");
            this.types.Add(0x3218, "MilanoCarrigeU");
            this.types.Add(0x3219, "MilanoCarrige");
            this.types.Add(0x3220, "TTecCarrigeU");
            this.types.Add(0x3221, "TTecCarrige");
            this.types.Add(0x3222, "FpgaTesterU_Spartan3A");
            this.types.Add(0x3223, "FpgaTester_Spartan3A");
            this.types.Add(0x3224, "TTecCarrigeU_Spartan3A");
            this.types.Add(0x3225, "TTecCarrige_Spartan3A");
        }

		private void refreshDevicesButton_Click(object sender, System.EventArgs e)
		{
			//First remove all devices
			this.idListview.Items.Clear();
			
			// A new core is created on each refresh and is not shared with the other handlers.
			UsbFpgaCore core = new UsbFpgaCore();

			//Get number of connected devices
            int count = core.GetDeviceCount();
			if(count > 0)
			{
				//Iterate over devices
				for(int i=0; i<count; ++i)
				{
					//Open device by index
					bool open = core.Open(i);
					// When the open fails, the row still appears but holds only placeholder
					// values.
					if(open)
					{
						//Device opened - get Vendor-ID and Product-ID
						int vendorID = (int)core.GetVendorID();
						int productID = (int)core.GetProductID();

                        //Check if device is a known module by Vendor-ID and Product-ID pair
                        string deviceType = GetTypeByVidPid(vendorID, productID);
                        //Type can be unknown even there is known VID and PID
                        //This is happened when the firmware is downloaded but the carriage is not restarted
                        if (deviceType != "UNKNOWN")
                        {
                            //The type found in VID_PID lookup table - go on with carriage specific tests
                            //Get Unique Eeprom BufferID
                            string id = core.GetEepromID();
                            //Add new row with all informations of that device
                            string fwRevisionString = core.GetRevision();
                            // Close follows the EEPROM ID and revision reads, because both need
                            // the device open.
                            core.Close();

                            this.idListview.Items.Add(new ListViewItem(new string[] { i.ToString(), 
                                string.Format("0x{0:x}", vendorID), string.Format("0x{0:x}", productID), deviceType, id, fwRevisionString }));
                        }
                        else
                        {
                            // An unknown type still shows its revision, but the EEPROM ID cell is
                            // left empty.
                            string fwRevisionString = core.GetRevision();
                            core.Close();

                            this.idListview.Items.Add(new ListViewItem(new string[] { i.ToString(), 
                                string.Format("0x{0:x}", vendorID), string.Format("0x{0:x}", productID), deviceType, /*leave id empty*/String.Empty, fwRevisionString }));
                        }
					} //Opened device
					else
					{
                        // Formatted with {0:x}, -1 appears as 0xffffffff and marks a device that
                        // could not be opened.
                        int vendorID = -1;
                        int productID = -1;
                        string fwRevisionString = String.Empty;
                        string id = String.Empty;
                        string deviceType = String.Empty;
                        //Leave row empty - only basic info mark
                        this.idListview.Items.Add(new ListViewItem(new string[] { i.ToString(),
                                string.Format("0x{0:x}", vendorID), string.Format("0x{0:x}", productID), deviceType, id, fwRevisionString }));
						continue;
					}
				}
			}
		}

        /// <summary>
        /// Returns the type name only when the vendor matches VENDOR_ID and the product ID is in
        /// the table. For example, vendor 0xFBB with product 0x3213 gives "IrisCarriage", while
        /// 0x3226 or any other vendor gives "UNKNOWN". TryGetValue sets the out value to null on a
        /// miss, so the default has to be assigned again.
        /// </summary>
        private string GetTypeByVidPid(int vendorid, int productid)
        {
            string type = "UNKNOWN";

            if (vendorid == VENDOR_ID)
            {
                    //This type is proper - look for it in dictionary
                    //Get type
                    if (!this.types.TryGetValue(productid, out type))
                        type = "UNKNOWN";
            }

            //return type
            return type;
        }


		private void changeEepromidButton_Click(object sender, System.EventArgs e)
		{
			// Checks the selection first and the text second, so the user sees only the first
			// problem found.
			if(this.idListview.SelectedIndices.Count == 0)
			{
				MessageBox.Show("Please select a device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if(this.nameTextbox.Text.Length == 0)
			{
				MessageBox.Show("Please type in the new eeprom id!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Column 0 holds the device index as a decimal string, written by the refresh.
			System.Int32 deviceIndex = Convert.ToInt32(this.idListview.Items[this.idListview.SelectedIndices[0]].SubItems[0].Text);
			UsbFpgaCore core = new UsbFpgaCore();
			bool open = core.Open(deviceIndex);
			if(open)
			{
				// A new array is zero-filled, so a short name is padded with zero bytes. "ABC"
				// becomes three bytes followed by 13 zeros.
				byte[] id = new byte[16];
				// ASCII encoding replaces any non-ASCII character with '?'.
				byte[] unicode = System.Text.Encoding.ASCII.GetBytes(this.nameTextbox.Text);
				int length = unicode.Length;
				// A name longer than 16 bytes is cut to its first 16. A 20-character name stores
				// characters 1 to 16 only.
				if(length > EEPROM_ID_LENGTH)
					length = EEPROM_ID_LENGTH;

				System.Array.Copy(unicode, id, length);

				bool write = core.WriteEeprom(id, EEPROM_ID_LENGTH, EEPROM_ID_ADDRESS);
				if(write == false)
					MessageBox.Show("Failed to write new id to EEPROM!", "Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				else
				{
					// Only the list cell changes, and it takes the text as typed; the EEPROM is
					// not read back.
					this.idListview.Items[this.idListview.SelectedIndices[0]].SubItems[4].Text = this.nameTextbox.Text;
				}
				// The device is closed whether or not the write succeeded.
				core.Close();
			}
			else
				MessageBox.Show("Oops, failed to open device by index " + deviceIndex, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void fpgaLoadButton_Click(object sender, System.EventArgs e)
		{
			if(this.idListview.SelectedIndices.Count == 0)
			{
				MessageBox.Show("Please select a device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if(this.fpgaPathTextbox.Text.Length == 0)
			{
				MessageBox.Show("Please select the fpga file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Uses the same index lookup as the EEPROM ID change, so it depends on the list being
			// current.
			System.Int32 deviceIndex = Convert.ToInt32(this.idListview.Items[this.idListview.SelectedIndices[0]].SubItems[0].Text);
			UsbFpgaCore core = new UsbFpgaCore();
			bool open = core.Open(deviceIndex);
			if(open)
			{
				// The core receives the file path as typed or browsed; the outcome is reported
				// only through a message box.
				bool load = core.LoadFPGA(this.fpgaPathTextbox.Text);
				if(load == false)
					MessageBox.Show("failed to load - " + this.fpgaPathTextbox.Text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				else
					MessageBox.Show(this.fpgaPathTextbox.Text + " loaded successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				// Close runs after either message box has been dismissed.
				core.Close();
			}
			else
				MessageBox.Show("Oops, failed to open device by index " + deviceIndex, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		
		private void browseFpgaFileButton_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = "Select a fpga file ...";
			// Restricts the dialog to .bin files; a cancelled dialog leaves the path text
			// unchanged.
			dlg.Filter = "Fpga File(*.bin)|*.bin";
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				this.fpgaPathTextbox.Text = dlg.FileName;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are disposed only on an explicit Dispose, not during
			// finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.refreshDevicesButton = new System.Windows.Forms.Button();
            this.idListview = new System.Windows.Forms.ListView();
            this.deviceIDColumn = new System.Windows.Forms.ColumnHeader();
            this.vendorIDColumn = new System.Windows.Forms.ColumnHeader();
            this.ProductIDColumn = new System.Windows.Forms.ColumnHeader();
            this.typeColumn = new System.Windows.Forms.ColumnHeader();
            this.idColumn = new System.Windows.Forms.ColumnHeader();
            this.nameTextbox = new System.Windows.Forms.TextBox();
            this.changeEepromIDButton = new System.Windows.Forms.Button();
            this.fpgaLoadButton = new System.Windows.Forms.Button();
            this.fpgaPathTextbox = new System.Windows.Forms.TextBox();
            this.browseFpgaFileButton = new System.Windows.Forms.Button();
            this.revisionColumn = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            //
            // refreshDevicesButton
            //
            this.refreshDevicesButton.Location = new System.Drawing.Point(3, 274);
            this.refreshDevicesButton.Name = "refreshDevicesButton";
            this.refreshDevicesButton.Size = new System.Drawing.Size(109, 52);
            this.refreshDevicesButton.TabIndex = 0;
            this.refreshDevicesButton.Text = "Refresh Devices";
            this.refreshDevicesButton.UseVisualStyleBackColor = true;
            this.refreshDevicesButton.Click += new System.EventHandler(this.refreshDevicesButton_Click);
            //
            // idListview
            //
            this.idListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.deviceIDColumn,
            this.vendorIDColumn,
            this.ProductIDColumn,
            this.typeColumn,
            this.idColumn,
            this.revisionColumn});
            this.idListview.FullRowSelect = true;
            this.idListview.HideSelection = false;
            this.idListview.Location = new System.Drawing.Point(3, 3);
            this.idListview.MultiSelect = false;
            this.idListview.Name = "idListview";
            this.idListview.Size = new System.Drawing.Size(568, 252);
            this.idListview.TabIndex = 1;
            this.idListview.UseCompatibleStateImageBehavior = false;
            this.idListview.View = System.Windows.Forms.View.Details;
            //
            // deviceIDColumn
            //
            this.deviceIDColumn.Text = "Device Index";
            this.deviceIDColumn.Width = 80;
            //
            // vendorIDColumn
            //
            this.vendorIDColumn.Text = "Vendor ID";
            this.vendorIDColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.vendorIDColumn.Width = 80;
            //
            // ProductIDColumn
            //
            this.ProductIDColumn.Text = "Product ID";
            this.ProductIDColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ProductIDColumn.Width = 80;
            //
            // typeColumn
            //
            this.typeColumn.Text = "Type";
            this.typeColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.typeColumn.Width = 126;
            //
            // idColumn
            //
            this.idColumn.Text = "Eeprom ID";
            this.idColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.idColumn.Width = 133;
            //
            // nameTextbox
            //
            this.nameTextbox.Location = new System.Drawing.Point(277, 276);
            this.nameTextbox.Name = "nameTextbox";
            this.nameTextbox.Size = new System.Drawing.Size(100, 20);
            this.nameTextbox.TabIndex = 2;
            //
            // changeEepromIDButton
            //
            this.changeEepromIDButton.Location = new System.Drawing.Point(149, 274);
            this.changeEepromIDButton.Name = "changeEepromIDButton";
            this.changeEepromIDButton.Size = new System.Drawing.Size(109, 23);
            this.changeEepromIDButton.TabIndex = 3;
            this.changeEepromIDButton.Text = "Change Eeprom ID";
            this.changeEepromIDButton.UseVisualStyleBackColor = true;
            this.changeEepromIDButton.Click += new System.EventHandler(this.changeEepromidButton_Click);
            //
            // fpgaLoadButton
            //
            this.fpgaLoadButton.Location = new System.Drawing.Point(149, 303);
            this.fpgaLoadButton.Name = "fpgaLoadButton";
            this.fpgaLoadButton.Size = new System.Drawing.Size(109, 23);
            this.fpgaLoadButton.TabIndex = 4;
            this.fpgaLoadButton.Text = "Load FPGA Code";
            this.fpgaLoadButton.UseVisualStyleBackColor = true;
            this.fpgaLoadButton.Click += new System.EventHandler(this.fpgaLoadButton_Click);
            //
            // fpgaPathTextbox
            //
            this.fpgaPathTextbox.Location = new System.Drawing.Point(277, 305);
            this.fpgaPathTextbox.Name = "fpgaPathTextbox";
            this.fpgaPathTextbox.Size = new System.Drawing.Size(258, 20);
            this.fpgaPathTextbox.TabIndex = 5;
            //
            // browseFpgaFileButton
            //
            this.browseFpgaFileButton.Location = new System.Drawing.Point(538, 302);
            this.browseFpgaFileButton.Name = "browseFpgaFileButton";
            this.browseFpgaFileButton.Size = new System.Drawing.Size(33, 23);
            this.browseFpgaFileButton.TabIndex = 6;
            this.browseFpgaFileButton.Text = "...";
            this.browseFpgaFileButton.UseVisualStyleBackColor = true;
            this.browseFpgaFileButton.Click += new System.EventHandler(this.browseFpgaFileButton_Click);
            //
            // revisionColumn
            //
            this.revisionColumn.Text = "Revision";
            //
            // CypressEZUsbDeviceList
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.browseFpgaFileButton);
            this.Controls.Add(this.fpgaPathTextbox);
            this.Controls.Add(this.fpgaLoadButton);
            this.Controls.Add(this.changeEepromIDButton);
            this.Controls.Add(this.nameTextbox);
            this.Controls.Add(this.idListview);
            this.Controls.Add(this.refreshDevicesButton);
            this.Name = "CypressEZUsbDeviceList";
            this.Size = new System.Drawing.Size(575, 328);
            this.Load += new System.EventHandler(this.refreshDevicesButton_Click);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
