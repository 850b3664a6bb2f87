// Stand-in for the outside OpenFileDialogEx control, an Open File dialog extended with a user
// control (OpenVELVOVOFileDialog derives from it). Here ShowDialog shows a small dialog of its own:
// the folder's entries in a list, the derived control beside them, and OK / Cancel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
    public class OpenFileDialogEx : UserControl
    {
        private string initialDirectory = Environment.CurrentDirectory;
        private string fileName;
        private ListBox fileList;
        private Label folderLabel;
        private List<string> entries = new List<string>();

        /// <summary>
        /// Folder listed when the dialog opens.
        /// </summary>
        public string InitialDirectory
        {
            get { return initialDirectory; }
            set { initialDirectory = value; }
        }

        /// <summary>
        /// Full path of the file chosen last, or null.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
        }

        public DialogResult ShowDialog()
        {
            Form form = new Form();
            form.Text = "Open";
            // Mono's labels draw no text that is taller than they are; at 8 points the text fits
            // the 13-pixel labels that designers lay out for the Windows default font.
            form.Font = new System.Drawing.Font(form.Font.FontFamily, 8f);
            form.ClientSize = new System.Drawing.Size(300 + this.Width, Math.Max(300, this.Height + 40));

            fileList = new ListBox();
            fileList.Dock = DockStyle.Fill;
            fileList.IntegralHeight = false;
            fileList.SelectedIndexChanged += delegate
            {
                if (fileList.SelectedIndex >= 0 && File.Exists(entries[fileList.SelectedIndex]))
                {
                    fileName = entries[fileList.SelectedIndex];
                    OnFileNameChanged(fileName);
                }
            };
            fileList.DoubleClick += delegate
            {
                if (fileList.SelectedIndex < 0)
                    return;
                string entry = entries[fileList.SelectedIndex];
                if (Directory.Exists(entry))
                    ChangeFolder(entry);
                else
                    form.DialogResult = DialogResult.OK;
            };

            folderLabel = new Label();
            folderLabel.Dock = DockStyle.Top;

            Button ok = new Button();
            ok.Text = "Open";
            ok.Dock = DockStyle.Right;
            ok.Click += delegate
            {
                if (fileName != null)
                    form.DialogResult = DialogResult.OK;
            };
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.Dock = DockStyle.Right;
            cancel.DialogResult = DialogResult.Cancel;
            Panel buttons = new Panel();
            buttons.Height = 30;
            buttons.Dock = DockStyle.Bottom;
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);

            this.Dock = DockStyle.Right;
            form.Controls.Add(fileList);
            form.Controls.Add(this);
            form.Controls.Add(folderLabel);
            form.Controls.Add(buttons);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            form.FormClosing += delegate { OnClosingDialog(); };

            fileName = null;
            ChangeFolder(initialDirectory);
            DialogResult result = form.ShowDialog();

            // The control outlives the form, so it can be shown again.
            form.Controls.Remove(this);
            form.Dispose();
            return result;
        }

        private void ChangeFolder(string folder)
        {
            folder = Path.GetFullPath(folder);
            folderLabel.Text = folder;
            entries.Clear();
            fileList.Items.Clear();
            if (Directory.GetParent(folder) != null)
            {
                entries.Add(Directory.GetParent(folder).FullName);
                fileList.Items.Add("[..]");
            }
            string[] dirs = Directory.GetDirectories(folder);
            string[] files = Directory.GetFiles(folder);
            Array.Sort(dirs);
            Array.Sort(files);
            foreach (string dir in dirs)
            {
                entries.Add(dir);
                fileList.Items.Add("[" + Path.GetFileName(dir) + "]");
            }
            foreach (string file in files)
            {
                entries.Add(file);
                fileList.Items.Add(Path.GetFileName(file));
            }
            OnFolderNameChanged(folder);
        }

        /// <summary>
        /// Called when the user selects a file.
        /// </summary>
        public virtual void OnFileNameChanged(string filePath)
        {
        }

        /// <summary>
        /// Called when the listed folder changes, the first one included.
        /// </summary>
        public virtual void OnFolderNameChanged(string folderName)
        {
        }

        /// <summary>
        /// Called when the dialog is about to close.
        /// </summary>
        public virtual void OnClosingDialog()
        {
        }
    }
}
