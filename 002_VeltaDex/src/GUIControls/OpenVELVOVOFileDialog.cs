/*
 * Shows a preview panel beside a file-open dialog: when the selected path has a .velvovo, .ism or
 * .ajp extension, the file is opened and its preview bitmap and header values are shown in the
 * labels laid out by InitializeComponent. Other paths, folder changes and closing the dialog clear
 * the preview. The picture box's current image belongs to this control, and each path disposes it
 * before replacing or dropping it. A failed read clears every field instead of leaving stale
 * values.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using VeltaDex.Image;

namespace VeltaDex.GUIControls
{
    public partial class OpenVELVOVOFileDialog : OpenFileDialogEx
    {
        #region Constructor
        public OpenVELVOVOFileDialog()
            : base()
        {
            // The overrides below use the labels and picture box created here, so this call must
            // come before any of them runs.
            InitializeComponent();
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// Happens whenever the filename is changed
        /// </summary>
        /// <param name="filePath"></param>
        public override void OnFileNameChanged(string filePath)
        {
            // The path is lowercased only for the extension checks; the files are opened by the path as chosen.
            string lowerPath = filePath.ToLower();
            // .velvovo is read as one single file, while .ism and .ajp go through the multi-file
            // reader. For example, "Scan.AJP" lowercases to "scan.ajp" and takes the multi-file
            // branch.
            if (lowerPath.EndsWith(".velvovo") || lowerPath.EndsWith(".ism")||lowerPath.EndsWith(".ajp"))
            {
                // Releases the bitmap of the previous selection before a new one is assigned.
                if (pbxPreview.Image != null)
                    pbxPreview.Image.Dispose();
                // Both readers are declared outside the try so that the catch can dispose
                // whichever one was opened.
                VELVOVOFile3 f = null;
                VELVOVOMultifile mf = null;
                try
                {
                    if (lowerPath.EndsWith(".velvovo"))
                    {
                        f = new VELVOVOFile3(filePath, FileMode.Open, FileAccess.Read);
                        f.Open();
                        pbxPreview.Image = f.Preview;
                        bppValue.Text = f.BitsPerPixel.ToString();
                        verValue.Text = f.Version.ToString("0.0");
                        resolutionValue.Text = f.HorizontalDotsPerInch.ToString("0.000") + "h x " + f.VerticalDotsPerInch.ToString("0.000") + "v";
                        // Size in inches is dots divided by dots per inch on each axis. For
                        // example, 7200 horizontal dots at 720 dpi shows as "10.0".
                        sizeValue.Text = (f.HorizontalDots / f.HorizontalDotsPerInch).ToString("0.0") + " x " + (f.VerticalDots / f.VerticalDotsPerInch).ToString("0.0");
                        passValue.Text = f.PrintModePasses.ToString();
                        dirValue.Text = f.PrintModeDirection.ToString();
                        vdpiValue.Text = f.PrintModeHorizontalDpi.ToString("0.000") + " x " + f.PrintModeVerticalDpi.ToString("0.000");
                        // A single file always counts as one layer.
                        layerValue.Text = "1";
                        f.Dispose();
                    }
                    else
                    {
                        mf = new VELVOVOMultifile(filePath);
                        mf.Open();
                        // The global preview is cloned, so the displayed bitmap is a separate copy
                        // from the multi-file, which is disposed below. A null global preview
                        // leaves the box empty.
                        pbxPreview.Image = mf.GlobalPreview == null ? null : (System.Drawing.Bitmap)mf.GlobalPreview.Clone();
                        List<VELVOVOFile3> layers = mf.GetLayers<VELVOVOFile3>();
                        // Every value except the size and the layer count comes from the first
                        // layer only. An empty layer list makes this index throw, and the catch
                        // then clears the panel.
                        VELVOVOFile3 firstLayer = layers[0];
                        bppValue.Text = firstLayer.BitsPerPixel.ToString();
                        verValue.Text = firstLayer.Version.ToString("0.0");
                        resolutionValue.Text = firstLayer.HorizontalDotsPerInch.ToString("0.000") + "h x " + firstLayer.VerticalDotsPerInch.ToString("0.000")+"v";
                        // Here the size comes straight from the multi-file's Width and Height
                        // rather than from dots and dots per inch.
                        sizeValue.Text = mf.Width.ToString("0.0") + " x " + mf.Height.ToString("0.0");
                        passValue.Text = firstLayer.PrintModePasses.ToString();
                        dirValue.Text = firstLayer.PrintModeDirection.ToString();
                        vdpiValue.Text = firstLayer.PrintModeHorizontalDpi.ToString("0.000") + " x " + firstLayer.PrintModeVerticalDpi.ToString("0.000");
                        layerValue.Text = layers.Count.ToString();
                        // The multi-file and each layer returned by GetLayers are disposed
                        // separately once their values have been copied into the labels.
                        mf.Dispose();
                        foreach (VELVOVOFile3 layer in layers)
                            layer.Dispose();
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading releases the file and clears every field, so the
                    // panel never mixes values from the old file and the new one.
                    if (f != null)
                        f.Dispose();
                    if (mf != null)
                        mf.Dispose();
                    if (pbxPreview.Image != null)
                        pbxPreview.Image.Dispose();
                    pbxPreview.Image = null;
                    bppValue.Text = string.Empty;
                    verValue.Text = string.Empty;
                    resolutionValue.Text = string.Empty;
                    sizeValue.Text = string.Empty;
                    passValue.Text = string.Empty;
                    dirValue.Text = string.Empty;
                    vdpiValue.Text = string.Empty;
                    layerValue.Text = string.Empty;                    
                }                
            }
            else
            {
                // Any other extension clears the preview and all values.
                if (pbxPreview.Image != null)
                    pbxPreview.Image.Dispose();
                pbxPreview.Image = null;
                bppValue.Text = string.Empty;
                verValue.Text = string.Empty;
                resolutionValue.Text = string.Empty;
                sizeValue.Text = string.Empty;
                passValue.Text = string.Empty;
                dirValue.Text = string.Empty;
                vdpiValue.Text = string.Empty;
                layerValue.Text = string.Empty;
            }
        }

        /// <summary>
        /// Happens whenever the folder name is changed
        /// </summary>
        /// <param name="folderName"></param>
        public override void OnFolderNameChanged(string folderName)
        {
            // A folder change only drops the image; the label texts keep their last values.
            if (pbxPreview.Image != null)
                pbxPreview.Image.Dispose();
            pbxPreview.Image = null;
        }

        /// <summary>
        /// Happens when the dialog is about to close
        /// </summary>
        public override void OnClosingDialog()
        {
            // Frees the preview bitmap when the dialog closes, so no image stays held by the
            // picture box.
            if (pbxPreview.Image != null)
                pbxPreview.Image.Dispose();
            pbxPreview.Image = null;
        }
        #endregion
    }
}
