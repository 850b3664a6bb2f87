/*
 * A WinForms user control that lists the USB devices returned by MUSBExpressDevice.GetDeviceList
 * and lets the user connect to one, switch it between application and bootloader mode, flash a hex
 * firmware file and set its random ID. Selecting a row only enables Connect. A successful connect
 * stores the device in the shared field and enables the actions that fit its mode, judged by
 * whether its serial ends in "~". Mode switches and random-ID changes rebuild the list, which
 * disables every action again, so the user must reconnect before acting on a device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace VeltaDex.GUIControls
{
	public class USBXpressDeviceList : UserControl
	{
		/// <summary>
		/// Device opened by the last successful Connect. It is set to null on selection change,
		/// mode switch and reset. Handlers that dereference it rely on their buttons being enabled
		/// only after a connect.
		/// </summary>
		private VeltaDex.USB.MUSBExpressDevice device;
		/// <summary>
		/// Set by RefreshDeviceList when any listed serial ends in "~". It stops a second device
		/// from being sent to bootloader mode.
		/// </summary>
		private bool deviceInBootloaderModePresent;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button refreshListButton;
		private System.Windows.Forms.ProgressBar updateProgressbar;
		private System.Windows.Forms.Button updateFirmewareButton;
		private System.Windows.Forms.TextBox firmwareTextbox;
		private System.Windows.Forms.Button resetDeviceButton;
		private System.Windows.Forms.Button jumpToBootloaderButton;
		private System.Windows.Forms.Button browseFirmwareButton;
		private System.Windows.Forms.Button connectButton;
		private System.Windows.Forms.ColumnHeader deviceID;
		private System.Windows.Forms.ColumnHeader bootloaderVersion;
		private System.Windows.Forms.ColumnHeader appVersion;
		private System.Windows.Forms.ColumnHeader libraryVersion;
		private System.Windows.Forms.ListView deviceListview;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox randomIDTextbox;
		private System.Windows.Forms.Button setRandomIDButton;

		public USBXpressDeviceList()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Hides every action control, leaving only the device list and the Refresh button, so the
		/// control becomes a plain listing.
		/// </summary>
		public void DisableControl()
		{
			connectButton.Visible = false;
			jumpToBootloaderButton.Visible = false;
			resetDeviceButton.Visible = false;
			setRandomIDButton.Visible = false;
			updateFirmewareButton.Visible = false;
			firmwareTextbox.Visible = false;
			updateProgressbar.Visible = false;
			browseFirmwareButton.Visible = false;
			randomIDTextbox.Visible = false;
			label1.Visible = false;
		}

		private void OnLoad(object sender, EventArgs e)
		{
			RefreshDeviceList();
		}

		/// <summary>
		/// Rebuilds the rows with the serial only, leaving the three version cells blank until
		/// Connect fills them. A null device list leaves the view empty. All action buttons,
		/// Connect included, are disabled because no device is connected afterwards.
		/// </summary>
		private void RefreshDeviceList()
		{
			deviceListview.Items.Clear();
			string[] devlist = VeltaDex.USB.MUSBExpressDevice.GetDeviceList();
			deviceInBootloaderModePresent = false;
			if (devlist != null)
			{
				for (uint i = 0; i < devlist.Length; ++i)
				{
					deviceListview.Items.Add(
						new ListViewItem(new string[]{ devlist[i], "", "", "" }));
					// A trailing "~" marks a serial as being in bootloader mode, here and in
					// connectButton_Click.
					if (devlist[i].EndsWith("~"))
						deviceInBootloaderModePresent = true;
				}
			}
			connectButton.Enabled = false;
			resetDeviceButton.Enabled = false;
			updateFirmewareButton.Enabled = false;
			jumpToBootloaderButton.Enabled = false;
			setRandomIDButton.Enabled = false;
			randomIDTextbox.Text = "";
		}

		private void refreshListButton_Click(object sender, EventArgs e)
		{
			RefreshDeviceList();
		}

		private void jumpToBootloaderButton_Click(object sender, EventArgs e)
		{
			// Uses the flag from the last refresh, so a device that changed mode since then is not
			// seen.
			if (deviceInBootloaderModePresent)
			{
				MessageBox.Show("Only one device can be in bootloader mode at one time!");
				return;
			}
			device.JumpToBootloader();
			// The handle is dropped because the device restarts. The 2500 ms sleep blocks the UI
			// thread while the device re-enumerates, so the refresh can find it again.
			device = null;
			Thread.Sleep(2500);
			RefreshDeviceList();
		}

		private void resetDeviceButton_Click(object sender, EventArgs e)
		{
			device.Reset();
			device = null;
			Thread.Sleep(2500);
			RefreshDeviceList();
		}

		/// <summary>
		/// Re-calls itself through Invoke when the callback arrives off the UI thread. The percent
		/// goes straight into Value, so with the default 0–100 range, values outside it throw.
		/// </summary>
		private void UpdateProgress(int percent)
		{
			if (updateProgressbar.InvokeRequired)
			{
				updateProgressbar.Invoke((MethodInvoker)(() => UpdateProgress(percent)));
				return;
			}
			else
				updateProgressbar.Value = percent;
		}

		private void updateFirmewareButton_Click(object sender, EventArgs e)
		{
			// A blank or whitespace-only path is ignored without any message.
			if (firmwareTextbox.Text.Trim().Length > 0)
			{
				updateProgressbar.Value = 0;
				updateProgressbar.Visible = true;
				string randomID = null;
				// Only an empty box passes null. A box of spaces passes an empty string, because
				// the length is checked before trimming.
				if (randomIDTextbox.Text.Length > 0)
					randomID = randomIDTextbox.Text.Trim();
				bool updated = device.UpdateFirmware(firmwareTextbox.Text,
					UpdateProgress, randomID);
				if (updated)
				{
					MessageBox.Show("Successfully updated firmware for the selected device!\r\n" +
						"Press Reset Device Button to restart the device.",
						"Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show("Fail to update firmware for the selected device!\r\n",
						"Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				updateProgressbar.Visible = false;
			}
		}

		private void browseFirmwareButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog diag = new OpenFileDialog();
			diag.Title = "Select a hex file ...";
			diag.Filter = "Hex File(*.hex)|*.hex";
			if (diag.ShowDialog() == DialogResult.OK)
			{
				firmwareTextbox.Text = diag.FileName;
			}
		}

		private void selectedDevice_Changed(object sender, EventArgs e)
		{
			device = null;
			if (deviceListview.SelectedIndices.Count > 0)
				connectButton.Enabled = true;
			else
				connectButton.Enabled = false;
			resetDeviceButton.Enabled = false;
			updateFirmewareButton.Enabled = false;
			jumpToBootloaderButton.Enabled = false;
			setRandomIDButton.Enabled = false;
			randomIDTextbox.Text = "";
		}

		private void connectButton_Click(object sender, EventArgs e)
		{
			device = null;
			if (deviceListview.SelectedIndices.Count > 0)
			{
				// MultiSelect is off, so at most one index is selected.
				int selectedIdx = deviceListview.SelectedIndices[0];
				connectButton.Enabled = false;
				string serial = deviceListview.Items[selectedIdx].Text;
				device = VeltaDex.USB.MUSBExpressDevice.GetDevice(serial);
				if (device != null)
				{
					// A bootloader-mode device can be reset or flashed. An application-mode device
					// can be sent to bootloader mode or given a random ID.
					if (serial.EndsWith("~"))
					{
						resetDeviceButton.Enabled = true;
						updateFirmewareButton.Enabled = true;
						jumpToBootloaderButton.Enabled = false;
						setRandomIDButton.Enabled = false;
					}
					else
					{
						resetDeviceButton.Enabled = false;
						updateFirmewareButton.Enabled = false;
						jumpToBootloaderButton.Enabled = true;
						setRandomIDButton.Enabled = true;
					}
					// Sub-items 1–3 line up with the Bootloader Version, App Version and Library
					// Version columns.
					deviceListview.Items[selectedIdx].SubItems[1].Text =
						device.GetBootloaderFWVersion();
					deviceListview.Items[selectedIdx].SubItems[2].Text =
						device.GetRevision();
					deviceListview.Items[selectedIdx].SubItems[3].Text =
						device.GetLibFWVersion();
					randomIDTextbox.Text = device.GetRandomID();
				}
				else
					MessageBox.Show("Failed to connect to device '" +
						serial + "' !!!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void setRandomIDButton_Click(object sender, EventArgs e)
		{
			// MaxLength 4 limits typed input to four characters.
			if (randomIDTextbox.Text.Length > 0)
			{
				if (device.SetRandomID(randomIDTextbox.Text))
				{
					MessageBox.Show("The selected device's random id has been set successfully!\r\n",
						"Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
					// The refresh disables the action buttons, so a further change needs a new
					// connect.
					RefreshDeviceList();
				}
				else
					MessageBox.Show("Oops, failed to set the random id for the selected device!",
						"Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.refreshListButton = new System.Windows.Forms.Button();
			this.updateProgressbar = new System.Windows.Forms.ProgressBar();
			this.updateFirmewareButton = new System.Windows.Forms.Button();
			this.firmwareTextbox = new System.Windows.Forms.TextBox();
			this.resetDeviceButton = new System.Windows.Forms.Button();
			this.jumpToBootloaderButton = new System.Windows.Forms.Button();
			this.browseFirmwareButton = new System.Windows.Forms.Button();
			this.connectButton = new System.Windows.Forms.Button();
			this.deviceID = new System.Windows.Forms.ColumnHeader();
			this.bootloaderVersion = new System.Windows.Forms.ColumnHeader();
			this.appVersion = new System.Windows.Forms.ColumnHeader();
			this.libraryVersion = new System.Windows.Forms.ColumnHeader();
			this.deviceListview = new System.Windows.Forms.ListView();
			this.label1 = new System.Windows.Forms.Label();
			this.randomIDTextbox = new System.Windows.Forms.TextBox();
			this.setRandomIDButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// refreshListButton
			// 
			this.refreshListButton.Location = new System.Drawing.Point(4, 352);
			this.refreshListButton.Name = "refreshListButton";
			this.refreshListButton.Size = new System.Drawing.Size(119, 50);
			this.refreshListButton.TabIndex = 16;
			this.refreshListButton.Text = "Refresh Devices";
			this.refreshListButton.UseVisualStyleBackColor = true;
			this.refreshListButton.Click += new System.EventHandler(this.refreshListButton_Click);
			// 
			// updateProgressbar
			// 
			this.updateProgressbar.Location = new System.Drawing.Point(289, 384);
			this.updateProgressbar.Name = "updateProgressbar";
			this.updateProgressbar.Size = new System.Drawing.Size(238, 13);
			this.updateProgressbar.TabIndex = 14;
			this.updateProgressbar.Visible = false;
			// 
			// updateFirmewareButton
			// 
			this.updateFirmewareButton.Location = new System.Drawing.Point(169, 379);
			this.updateFirmewareButton.Name = "updateFirmewareButton";
			this.updateFirmewareButton.Size = new System.Drawing.Size(114, 23);
			this.updateFirmewareButton.TabIndex = 13;
			this.updateFirmewareButton.Text = "Update Firmware";
			this.updateFirmewareButton.UseVisualStyleBackColor = true;
			this.updateFirmewareButton.Click += new System.EventHandler(this.updateFirmewareButton_Click);
			// 
			// firmwareTextbox
			// 
			this.firmwareTextbox.Location = new System.Drawing.Point(289, 381);
			this.firmwareTextbox.Name = "firmwareTextbox";
			this.firmwareTextbox.Size = new System.Drawing.Size(238, 20);
			this.firmwareTextbox.TabIndex = 11;
			// 
			// resetDeviceButton
			// 
			this.resetDeviceButton.Location = new System.Drawing.Point(410, 352);
			this.resetDeviceButton.Name = "resetDeviceButton";
			this.resetDeviceButton.Size = new System.Drawing.Size(97, 23);
			this.resetDeviceButton.TabIndex = 10;
			this.resetDeviceButton.Text = "Application Mode";
			this.resetDeviceButton.UseVisualStyleBackColor = true;
			this.resetDeviceButton.Click += new System.EventHandler(this.resetDeviceButton_Click);
			// 
			// jumpToBootloaderButton
			// 
			this.jumpToBootloaderButton.Location = new System.Drawing.Point(289, 352);
			this.jumpToBootloaderButton.Name = "jumpToBootloaderButton";
			this.jumpToBootloaderButton.Size = new System.Drawing.Size(99, 23);
			this.jumpToBootloaderButton.TabIndex = 9;
			this.jumpToBootloaderButton.Text = "Bootloader Mode";
			this.jumpToBootloaderButton.UseVisualStyleBackColor = true;
			this.jumpToBootloaderButton.Click += new System.EventHandler(this.jumpToBootloaderButton_Click);
			// 
			// browseFirmwareButton
			// 
			this.browseFirmwareButton.Location = new System.Drawing.Point(533, 379);
			this.browseFirmwareButton.Name = "browseFirmwareButton";
			this.browseFirmwareButton.Size = new System.Drawing.Size(24, 23);
			this.browseFirmwareButton.TabIndex = 17;
			this.browseFirmwareButton.Text = "...";
			this.browseFirmwareButton.UseVisualStyleBackColor = true;
			this.browseFirmwareButton.Click += new System.EventHandler(this.browseFirmwareButton_Click);
			// 
			// connectButton
			// 
			this.connectButton.Location = new System.Drawing.Point(169, 352);
			this.connectButton.Name = "connectButton";
			this.connectButton.Size = new System.Drawing.Size(85, 23);
			this.connectButton.TabIndex = 18;
			this.connectButton.Text = "Connect";
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
			// 
			// deviceID
			// 
			this.deviceID.Text = "Serial";
			this.deviceID.Width = 120;
			// 
			// bootloaderVersion
			// 
			this.bootloaderVersion.Text = "Bootloader Version";
			this.bootloaderVersion.Width = 120;
			// 
			// appVersion
			// 
			this.appVersion.Text = "App Version";
			this.appVersion.Width = 100;
			// 
			// libraryVersion
			// 
			this.libraryVersion.Text = "Library Version";
			this.libraryVersion.Width = 100;
			// 
			// deviceListview
			// 
			this.deviceListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.deviceID,
            this.bootloaderVersion,
            this.appVersion,
            this.libraryVersion});
			this.deviceListview.FullRowSelect = true;
			this.deviceListview.HideSelection = false;
			this.deviceListview.Location = new System.Drawing.Point(3, 3);
			this.deviceListview.MultiSelect = false;
			this.deviceListview.Name = "deviceListview";
			this.deviceListview.Size = new System.Drawing.Size(564, 329);
			this.deviceListview.TabIndex = 15;
			this.deviceListview.UseCompatibleStateImageBehavior = false;
			this.deviceListview.View = System.Windows.Forms.View.Details;
			this.deviceListview.SelectedIndexChanged += new System.EventHandler(this.selectedDevice_Changed);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(222, 414);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(61, 13);
			this.label1.TabIndex = 19;
			this.label1.Text = "RandomID:";
			// 
			// randomIDTextbox
			// 
			this.randomIDTextbox.Location = new System.Drawing.Point(289, 411);
			this.randomIDTextbox.MaxLength = 4;
			this.randomIDTextbox.Name = "randomIDTextbox";
			this.randomIDTextbox.Size = new System.Drawing.Size(100, 20);
			this.randomIDTextbox.TabIndex = 20;
			// 
			// setRandomIDButton
			// 
			this.setRandomIDButton.Location = new System.Drawing.Point(410, 409);
			this.setRandomIDButton.Name = "setRandomIDButton";
			this.setRandomIDButton.Size = new System.Drawing.Size(64, 23);
			this.setRandomIDButton.TabIndex = 21;
			this.setRandomIDButton.Text = "Set";
			this.setRandomIDButton.UseVisualStyleBackColor = true;
			this.setRandomIDButton.Click += new System.EventHandler(this.setRandomIDButton_Click);
			// 
			// USBXpressDeviceList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.setRandomIDButton);
			this.Controls.Add(this.randomIDTextbox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.connectButton);
			this.Controls.Add(this.browseFirmwareButton);
			this.Controls.Add(this.refreshListButton);
			this.Controls.Add(this.deviceListview);
			this.Controls.Add(this.updateProgressbar);
			this.Controls.Add(this.updateFirmewareButton);
			this.Controls.Add(this.firmwareTextbox);
			this.Controls.Add(this.resetDeviceButton);
			this.Controls.Add(this.jumpToBootloaderButton);
			this.Name = "USBXpressDeviceList";
			this.Size = new System.Drawing.Size(570, 437);
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
