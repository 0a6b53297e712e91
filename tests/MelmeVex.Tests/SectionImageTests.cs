/*
 * Tests section images end to end: listing a session folder's image files with their calibration,
 * showing the chosen file, and measuring in millimetres on a PictureEdit, alone and shared with an
 * enlarged view. Input goes through a subclass that calls the protected mouse and key handlers
 * directly, so no window has to be shown. The measurements are read from MeasurementHelper's
 * private measurements field by reflection, and Assert.Same on that list shows two helpers holding
 * one list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using MelmeVex.Helpers;
using MelmeVex.Model;
using MelmeVex.UI.Forms;
using Xunit;

namespace MelmeVex.Tests
{
    public class SectionImageTests
    {
        /// <summary>
        /// Raises the input events that a user's clicks and keys raise.
        /// </summary>
        private class TestPictureEdit : PictureEdit
        {
            public void ClickAt(int x, int y)
            {
                // One left mouse-down at control coordinates; the tests below use each click as
                // one point of a line.
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            }

            public void Key(Keys key)
            {
                OnKeyDown(new KeyEventArgs(key));
            }
        }

        [Fact]
        public void SessionFolder_GivesItsImagesWithCalibration_AndTheFormShowsTheChosenOne()
        {
            using (var folder = new WorkingFolder())
            {
                // A real 30x20 PNG so the form can load it; the upper-case extension shows the
                // match ignores case.
                new Bitmap(30, 20).Save(Path.Combine(folder.Path, "b.PNG"), ImageFormat.Png);
                folder.Write("a.jpg");
                // notes.txt has another extension and Sub/c.png lies in a subfolder, so neither is
                // listed.
                folder.Write("notes.txt");
                folder.Write("Sub/c.png");
                folder.Write("ImageInfo.txt", "PatientName = \"Doe John\"\nPixelWidth = \"0.1\"\nPixelHeight = \"0.25\"\n");

                List<SectionImage> images = SectionImagesForm.GetSectionImages(folder.Path);
                // Sorted by name, and a.jpg is listed by its extension alone.
                Assert.Equal(new[] { "a.jpg", "b.PNG" }, images.Select(i => i.Name));
                Assert.Equal(Path.Combine(folder.Path, "b.PNG"), images[1].AbsolutePath);
                Assert.Equal(0.1, images[1].CalibrationInfo.GetPixelWidth());
                Assert.Equal(0.25, images[1].CalibrationInfo.GetPixelHeight());

                using (var form = new SectionImagesForm(new PatientImage() { AbsolutePath = folder.Path }))
                {
                    ListBox list = form.Controls.OfType<ListBox>().Single();
                    // Choosing index 1 loads b.PNG through the SelectedIndexChanged handler.
                    list.SelectedIndex = 1;
                    Assert.Equal(new Size(30, 20), form.Controls.OfType<PictureEdit>().Single().Image.Size);
                }

                // With only one of the two values given, no image gets a calibration.
                folder.Write("ImageInfo.txt", "PatientName = \"Doe John\"\nPixelWidth = \"0.1\"\n");
                Assert.Null(SectionImagesForm.GetSectionImages(folder.Path)[0].CalibrationInfo);
                // The relative path resolves inside folder.Path.
                File.Delete("ImageInfo.txt");
                Assert.Null(SectionImagesForm.GetSectionImages(folder.Path)[0].CalibrationInfo);
            }
        }

        [Fact]
        public void Measurement_OnALetterboxedImage_IsInMillimetres_AndEscapeDropsThenClears()
        {
            var (pictureEdit, helper) = Measuring(400, 400);

            // The 200x150 image shows as 400x300 from (0,50): 2 control pixels an image pixel.
            pictureEdit.ClickAt(100, 200);
            pictureEdit.ClickAt(300, 200);
            pictureEdit.ClickAt(300, 350);
            // Return ends the line; its length below is traced as follows.
            pictureEdit.Key(Keys.Return);
            Assert.True(helper.SupressDoubleClickOrEnterKey);
            Measurement line = Measurements(helper).Single();
            // The clicks map to image points (50,75), (150,75) and (150,150): 100 pixels across at
            // 0.1 mm plus 75 pixels down at 0.2 mm, 10 + 15 = 25 mm.
            Assert.Equal(100 * 0.1 + 75 * 0.2, (double)line.TotalLength, 6);

            // Starts a new line that is not yet ended.
            pictureEdit.ClickAt(10, 60);
            pictureEdit.Key(Keys.Escape);
            // The first Escape drops only the unfinished line.
            Assert.Same(line, Measurements(helper).Single());
            // With nothing pending, Escape clears every line and still counts as handled.
            pictureEdit.Key(Keys.Escape);
            Assert.True(helper.SupressDoubleClickOrEnterKey);
            Assert.Empty(Measurements(helper));
            pictureEdit.Key(Keys.Return);
            // A Return that ends no line clears the flag, so the form's enlarged view would open.
            Assert.False(helper.SupressDoubleClickOrEnterKey);
        }

        [Fact]
        public void EnlargedView_SharesTheMeasurements_AtItsOwnSize()
        {
            // A 400x300 control shows the 200x150 image at scale 2 with no margin; the clicks give
            // image points (50,75) and (150,75), 100 pixels at 0.1 mm, 10 mm.
            var (pictureEdit, helper) = Measuring(400, 300);
            pictureEdit.ClickAt(100, 150);
            pictureEdit.ClickAt(300, 150);
            pictureEdit.Key(Keys.Return);

            var (enlarged, enlargedHelper) = Measuring(800, 600);
            // The section image is set before CopyFrom, in the same order as the form's enlarged
            // view.
            enlargedHelper.SectionImage = helper.SectionImage;
            enlargedHelper.CopyFrom(helper);
            Assert.Same(Measurements(helper), Measurements(enlargedHelper));

            enlarged.ClickAt(0, 300);
            enlarged.ClickAt(800, 300);
            enlarged.Key(Keys.Return);
            // At scale 4 the clicks give image points (0,75) and (200,75), 200 pixels at 0.1 mm,
            // 20 mm, added after the 10 mm line in the one shared list.
            Assert.Equal(new[] { 10.0, 20.0 }, Measurements(helper).Select(m => (double)m.TotalLength));
        }

        /// <summary>
        /// A measuring helper on a picture of the given size showing a 200x150 image of 0.1 by
        /// 0.2 mm pixels.
        /// </summary>
        private static (TestPictureEdit, MeasurementHelper) Measuring(int width, int height)
        {
            var pictureEdit = new TestPictureEdit() { Size = new Size(width, height), Image = new Bitmap(200, 150) };
            var helper = new MeasurementHelper(pictureEdit);
            helper.SectionImage = new SectionImage() { CalibrationInfo = new CalibrationInfo() { PixelWidth = 0.1, PixelHeight = 0.2 } };
            return (pictureEdit, helper);
        }

        private static List<Measurement> Measurements(MeasurementHelper helper)
        {
            // Returns the list object itself, so Assert.Same can tell whether two helpers share
            // it.
            return (List<Measurement>)typeof(MeasurementHelper).GetField("measurements", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(helper);
        }
    }
}
