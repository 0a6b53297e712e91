using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using MelmeVex.Helpers;
using MelmeVex.Model;

namespace MelmeVex.UI.Forms
{
    /// <summary>
    /// Shows the section images of one session and measures on the chosen one; a double-click or
    /// Enter that ends no line opens the image enlarged with the same measurements.
    /// </summary>
    public class SectionImagesForm : Form
    {
        private static readonly string[] ImageExtensions = { ".bmp", ".gif", ".jpg", ".jpeg", ".png" };

        private readonly ListBox sectionImagesListBox = new ListBox() { Dock = DockStyle.Left, Width = 200, DisplayMember = "Name" };
        private readonly PictureEdit pictureEdit = new PictureEdit() { Dock = DockStyle.Fill };
        private readonly MeasurementHelper measurementHelper;

        public SectionImagesForm(PatientImage patientImage)
        {
            Text = string.Format("{0} - {1:g} {2}", Runtime.ApplicationTitle, patientImage.PhotoDate, patientImage.Type);
            Icon = Runtime.ApplicationIcon;
            Size = new Size(900, 600);
            Controls.Add(pictureEdit);
            Controls.Add(sectionImagesListBox);

            // The helper's handlers are subscribed first, so the enlarged view sees whether the
            // gesture was the helper's.
            measurementHelper = new MeasurementHelper(pictureEdit);
            pictureEdit.DoubleClick += (sender, e) => ShowEnlarged();
            pictureEdit.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Return)
                {
                    ShowEnlarged();
                }
            };

            sectionImagesListBox.SelectedIndexChanged += (sender, e) => ShowSectionImage(sectionImagesListBox.SelectedItem as SectionImage);
            sectionImagesListBox.Items.AddRange(GetSectionImages(patientImage.AbsolutePath).ToArray());
        }

        /// <summary>
        /// One section image for each image file directly in the session folder, calibrated from
        /// the folder's info file.
        /// </summary>
        public static List<SectionImage> GetSectionImages(string folder)
        {
            CalibrationInfo calibrationInfo = ReadCalibrationInfo(Path.Combine(folder, AppSettings.ImageInfoFileName));
            return new DirectoryInfo(folder).GetFiles()
                .Where(file => ImageExtensions.Contains(file.Extension.ToLowerInvariant()))
                .OrderBy(file => file.Name)
                .Select(file => new SectionImage() { Name = file.Name, AbsolutePath = file.FullName, CalibrationInfo = calibrationInfo })
                .ToList();
        }

        /// <summary>
        /// Reads PixelWidth = "0.1" and PixelHeight = "0.1" (millimetres, invariant culture); null
        /// where the file or either value is missing.
        /// </summary>
        private static CalibrationInfo ReadCalibrationInfo(string imageInfoFile)
        {
            if (!File.Exists(imageInfoFile))
            {
                return null;
            }

            string text = File.ReadAllText(imageInfoFile);
            Match width = Regex.Match(text, "PixelWidth = \"(?<Value>.*?)\"");
            Match height = Regex.Match(text, "PixelHeight = \"(?<Value>.*?)\"");
            double pixelWidth;
            double pixelHeight;
            if (width.Success && height.Success
                && double.TryParse(width.Groups["Value"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out pixelWidth)
                && double.TryParse(height.Groups["Value"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out pixelHeight))
            {
                return new CalibrationInfo() { PixelWidth = pixelWidth, PixelHeight = pixelHeight };
            }
            return null;
        }

        private void ShowSectionImage(SectionImage sectionImage)
        {
            if (sectionImage == null)
            {
                return;
            }

            try
            {
                pictureEdit.Image = ImageHelper.LoadImage(sectionImage.AbsolutePath);
                // The helper measures the image that is shown when it gets the section image.
                measurementHelper.SectionImage = sectionImage;
            }
            catch (Exception ex)
            {
                Runtime.ExceptionHandler.HandleException(ex);
            }
        }

        private void ShowEnlarged()
        {
            if (measurementHelper.SupressDoubleClickOrEnterKey || pictureEdit.Image == null)
            {
                return;
            }

            using (Form enlargedForm = new Form() { Text = Text, Icon = Icon, Size = Screen.FromControl(this).WorkingArea.Size, StartPosition = FormStartPosition.CenterScreen })
            {
                PictureEdit enlargedPictureEdit = new PictureEdit() { Dock = DockStyle.Fill, Image = pictureEdit.Image };
                enlargedForm.Controls.Add(enlargedPictureEdit);
                MeasurementHelper enlargedMeasurementHelper = new MeasurementHelper(enlargedPictureEdit);
                enlargedMeasurementHelper.SectionImage = measurementHelper.SectionImage;
                enlargedMeasurementHelper.CopyFrom(measurementHelper);
                enlargedForm.ShowDialog(this);
            }
            // The lines are shared, so those drawn in the enlarged view show here too.
            pictureEdit.Invalidate();
        }
    }
}
