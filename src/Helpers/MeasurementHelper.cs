/*
 * Lets a user draw distance measurements over the image shown in an attached control. Attach
 * subscribes mouse, key, size and paint handlers. Left clicks add points stored as fractions of
 * the displayed image area, and Recalibrate turns each polyline into a length using the section
 * image's calibration. OnPaint draws each line with a length label. Double-click or Enter finishes
 * the current measurement; Escape cancels it or, when none is in progress, clears them all. The
 * centred image rectangle is cached from the image and control sizes and recomputed on resize or
 * when the section image changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using MelmeVex.Exceptions;
using MelmeVex.Model;

namespace MelmeVex.Helpers
{
    public class MeasurementHelper
    {
        private SectionImage sectionImage;
        /// <summary>
        /// The measurement being drawn, or null between measurements; once clicked it is also an
        /// entry of measurements.
        /// </summary>
        private Measurement measurement;
        private List<Measurement> measurements = new List<Measurement>();
        /// <summary>
        /// Cached rectangle of the aspect-fitted image inside the client area, used to map clicks
        /// to relative coordinates and back in ToPoint.
        /// </summary>
        private Point actualImageStartPoint;
        private Size actualImageSize;

        public MeasurementHelper()
        {
        }

        public MeasurementHelper(Control control)
        {
            Attach(control);
        }

        public Control Control { get; private set; }

        public SectionImage SectionImage
        {
            get
            {
                return sectionImage;
            }
            set
            {
                // Setting this runs OnSectionImageChanged, which reads and invalidates Control, so
                // a control must be attached first.
                sectionImage = value;

                OnSectionImageChanged();
            }
        }

        /// <summary>
        /// True when the last double-click, Enter or Escape finished, cancelled or cleared
        /// measurements, letting other handlers of the same input tell it was consumed; each key
        /// press or double-click first resets it.
        /// </summary>
        public bool SupressDoubleClickOrEnterKey { get; private set; }

        protected Image ControlImage
        {
            get
            {
                if (Control == null)
                {
                    return null;
                }

                // A DevExpress PictureEdit shows its picture through Image; for any other control
                // the BackgroundImage is used.
                if (Control is PictureEdit)
                {
                    return (Control as PictureEdit).Image;
                }

                return Control.BackgroundImage;
            }
        }

        public void Attach(Control control)
        {
            // A null control is stored and nothing is subscribed.
            Control = control;

            if (Control == null)
            {
                return;
            }

            Control.MouseDown += OnMouseDown;
            Control.DoubleClick += OnDoubleClick;
            Control.SizeChanged += OnSizeChanged;
            Control.KeyDown += OnKeyDown;
            Control.Paint += OnPaint;
        }

        public void Detach()
        {
            if (Control == null)
            {
                return;
            }

            // Control stays set after unsubscribing.
            Control.MouseDown -= OnMouseDown;
            Control.DoubleClick -= OnDoubleClick;
            Control.SizeChanged -= OnSizeChanged;
            Control.KeyDown -= OnKeyDown;
            Control.Paint -= OnPaint;
        }

        public void CopyFrom(MeasurementHelper other)
        {
            actualImageSize = other.actualImageSize;
            actualImageStartPoint = other.actualImageStartPoint;
            // The list reference is shared, not copied, so later changes through either helper
            // show in both; the in-progress measurement is not taken over.
            measurements = other.measurements;

            // Recomputes the rectangle from this helper's own control, replacing the two values
            // copied just above.
            OnSizeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Multiplying the image's pixel width and height by the calibration values gives the
        /// image's full extent. Each relative step is scaled by it and the segment lengths are
        /// summed. Example: 1000 pixels at 0.01 gives 10, so a horizontal step from X 0.2 to 0.5
        /// adds 3.
        /// </summary>
        public void Recalibrate(bool force)
        {
            if (sectionImage == null || ControlImage == null || sectionImage.CalibrationInfo == null)
            {
                // Without a section image, a displayed image or calibration no length can be
                // computed, so all measurements are dropped.
                measurements.Clear();
                return;
            }

            double actualWidth = ControlImage.Width * sectionImage.CalibrationInfo.GetPixelWidth();
            double actualHeight = ControlImage.Height * sectionImage.CalibrationInfo.GetPixelHeight();

            foreach (var measurement in measurements)
            {
                if (measurement.IsEmpty)
                {
                    continue;
                }

                // A locked measurement keeps its stored length unless force is set, but a zero
                // length is recomputed even when locked.
                if (measurement.TotalLength != 0 && measurement.IsLocked && !force)
                {
                    continue;
                }

                double total = 0;
                PointF previous = measurement.Points[0];

                for (int pointIndex = 1; pointIndex < measurement.Points.Count; pointIndex++)
                {
                    PointF current = measurement.Points[pointIndex];

                    total += Math.Sqrt(Math.Pow(actualWidth * (current.X - previous.X), 2) + Math.Pow(actualHeight * (current.Y - previous.Y), 2));
                    previous = current;
                }

                measurement.TotalLength = (decimal)total;
            }

            // Control is non-null here because ControlImage returned an image.
            Control.Invalidate();
        }

        private void OnSectionImageChanged()
        {
            actualImageSize = GetActualImageSize();
            actualImageStartPoint = GetActualImageStartPoint(actualImageSize);

            // Relative points from the old image mean nothing on the new one, so every measurement,
            // including the one in progress, is discarded.
            measurements.Clear();
            measurement = null;
            Control.Invalidate();
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Clicks are ignored until a calibrated section image is set, since no length could be
            // computed.
            if (sectionImage == null || sectionImage.CalibrationInfo == null)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                if (measurement == null)
                {
                    measurement = new Measurement();
                }

                // Adds the measurement to the list only on its first click; later clicks reuse the
                // same entry.
                if (!measurements.Contains(measurement))
                {
                    measurements.Add(measurement);
                }

                Control.Cursor = Cursors.Cross;

                // Example: a click at x 150 with the image starting at 50 and 400 wide gives 0.25.
                // A click outside the image gives a value below 0 or above 1.
                float relativeX = (float)(e.Location.X - actualImageStartPoint.X) / actualImageSize.Width;
                float relativeY = (float)(e.Location.Y - actualImageStartPoint.Y) / actualImageSize.Height;

                measurement.AddPoint(new PointF(relativeX, relativeY));
                // Force is false, but the current measurement is not locked yet, so its length is
                // refreshed.
                Recalibrate(false);
            }
        }

        /// <summary>
        /// In WinForms the second MouseDown arrives before DoubleClick, so the final point is
        /// already added; at the same spot AddPoint ignores it. No recalibration is needed, because
        /// each MouseDown already refreshed the length.
        /// </summary>
        private void OnDoubleClick(object sender, EventArgs e)
        {
            SupressDoubleClickOrEnterKey = false;

            Control.Cursor = Cursors.Default;

            if (measurement != null)
            {
                if (!measurement.IsEmpty)
                {
                    SupressDoubleClickOrEnterKey = true;
                    measurement.IsComplete = true;
                    measurement.IsLocked = true;
                }

                measurement = null;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            SupressDoubleClickOrEnterKey = false;

            // Enter finishes a measurement the same way as a double-click and also refreshes the
            // lengths.
            if (e.KeyCode == Keys.Return)
            {
                Control.Cursor = Cursors.Default;

                if (measurement != null && !measurement.IsEmpty)
                {
                    SupressDoubleClickOrEnterKey = true;
                    measurement.IsComplete = true;
                    measurement.IsLocked = true;

                    Recalibrate(false);
                }

                // Releasing the in-progress slot means the next left click starts a new
                // measurement.
                measurement = null;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                Control.Cursor = Cursors.Default;

                // The first Escape cancels the measurement in progress; a further Escape, with
                // nothing in progress, clears every measurement.
                if (measurement != null)
                {
                    SupressDoubleClickOrEnterKey = true;
                    measurements.Remove(measurement);
                    measurement = null;
                }
                else if (measurements.Count > 0)
                {
                    SupressDoubleClickOrEnterKey = true;
                    measurements.Clear();
                }

                Control.Invalidate();
            }
        }

        /// <summary>
        /// Only the cached rectangle changes; relative points keep the lines aligned with the
        /// rescaled image, and lengths are unaffected.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            actualImageSize = GetActualImageSize();
            actualImageStartPoint = GetActualImageStartPoint(actualImageSize);
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            var color = Color.FromArgb(200, Color.FromArgb(146, 222, 113));
            // The pens and brush are created on each paint and disposed once all measurements are
            // drawn.
            var pen = new Pen(color, 2);
            var helperPen = new Pen(color);
            helperPen.DashStyle = DashStyle.Dash;
            var brush = new SolidBrush(color);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            foreach (var measurement in measurements)
            {
                if (measurement.Points.Count < 2)
                {
                    continue;
                }

                Point previousPoint = ToPoint(measurement.Points[0]);

                for (int pointIndex = 1; pointIndex < measurement.Points.Count; pointIndex++)
                {
                    var point = ToPoint(measurement.Points[pointIndex]);

                    e.Graphics.DrawLine(pen, previousPoint, point);

                    previousPoint = point;
                }

                // The last segment's direction picks the label side, so the label sits beyond its
                // end. Example: heading right and down puts the box 5 pixels below, starting 5
                // left of the end.
                Point previousToLastPoint = ToPoint(measurement.Points[measurement.Points.Count-2]);

                // The length is formatted with two decimals and a "mm." suffix.
                string totalLength = string.Format("{0:f2} mm.", measurement.TotalLength);
                Rectangle textRectangle = new Rectangle(new Point(0, 0), e.Graphics.MeasureString(totalLength, Control.Font).ToSize());

                if (previousPoint.X >= previousToLastPoint.X && previousPoint.Y >= previousToLastPoint.Y)
                {
                    textRectangle.Location = new Point(previousPoint.X - 5, previousPoint.Y + 5);
                }
                else if (previousPoint.X >= previousToLastPoint.X && previousPoint.Y < previousToLastPoint.Y)
                {
                    textRectangle.Location = new Point(previousPoint.X - 5, previousPoint.Y - textRectangle.Height - 5);
                }
                else if (previousPoint.X < previousToLastPoint.X && previousPoint.Y >= previousToLastPoint.Y)
                {
                    textRectangle.Location = new Point(previousPoint.X - textRectangle.Width - 5, previousPoint.Y + 5);
                }
                else
                {
                    textRectangle.Location = new Point(previousPoint.X - textRectangle.Width - 5, previousPoint.Y - textRectangle.Height - 5);
                }

                // The label is nudged by one label size back inside the control edges. It can still
                // overflow when the label is bigger than the control.
                if (textRectangle.Left <= 0)
                {
                    textRectangle.X += textRectangle.Width;
                }

                if (textRectangle.Right > Control.ClientRectangle.Right)
                {
                    textRectangle.X -= textRectangle.Width;
                }

                if (textRectangle.Top <= 0)
                {
                    textRectangle.Y += textRectangle.Height;
                }

                if (textRectangle.Bottom > Control.ClientRectangle.Bottom)
                {
                    textRectangle.Y -= textRectangle.Height;
                }

                e.Graphics.DrawRectangle(helperPen, textRectangle);
                e.Graphics.DrawString(totalLength, Control.Font, brush, textRectangle);
            }

            pen.Dispose();
            helperPen.Dispose();
            brush.Dispose();
        }

        /// <summary>
        /// Keeps the image's aspect ratio: an image relatively wider than the control fills the
        /// client width, otherwise the client height. Example: 2000x1000 in 400x400 gives ratio 2
        /// against 1, so 400x200.
        /// </summary>
        private Size GetActualImageSize()
        {
            Image image = ControlImage;

            if (image == null)
            {
                return new Size(0, 0);
            }

            double imageRatio = (double)image.Width / image.Height;
            double pictureBoxRatio = (double)Control.Width / Control.Height;

            int actualWidth;
            int actualHeight;
            if (imageRatio >= pictureBoxRatio)
            {
                actualWidth = Control.ClientRectangle.Width;
                actualHeight = (int)(actualWidth / imageRatio);
            }
            else
            {
                actualHeight = Control.ClientRectangle.Height;
                actualWidth = (int)(actualHeight * imageRatio);
            }

            return new Size(actualWidth, actualHeight);
        }

        /// <summary>
        /// Centres the fitted image; with the 400x200 image in a 400x400 client area the start is
        /// (0, 100).
        /// </summary>
        private Point GetActualImageStartPoint(Size actualImageSize)
        {
            int y = (Control.ClientRectangle.Height - actualImageSize.Height) / 2;
            int x = (Control.ClientRectangle.Width - actualImageSize.Width) / 2;
            return new Point(x, y);
        }

        /// <summary>
        /// Inverse of the click mapping in OnMouseDown, so stored points follow the image across
        /// resizes.
        /// </summary>
        private Point ToPoint(PointF relativePoint)
        {
            int x = actualImageStartPoint.X + (int)(relativePoint.X * actualImageSize.Width);
            int y = actualImageStartPoint.Y + (int)(relativePoint.Y * actualImageSize.Height);
            return new Point(x, y);
        }
    }
}
