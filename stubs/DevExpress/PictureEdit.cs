// Stand-in for the DevExpress PictureEdit (no registry serves DevExpress): shows Image scaled to
// fit with its aspect ratio kept and centred, and takes the focus on a click so that it gets keys.
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class PictureEdit : Control
    {
        private Image image;

        public PictureEdit()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public Image Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                Invalidate();
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Return || keyData == Keys.Escape || base.IsInputKey(keyData);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Draws the picture first, so that Paint handlers draw over it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (image != null && image.Width > 0 && image.Height > 0)
            {
                Rectangle client = ClientRectangle;
                double imageRatio = (double)image.Width / image.Height;
                Size size = imageRatio >= (double)client.Width / client.Height
                    ? new Size(client.Width, (int)(client.Width / imageRatio))
                    : new Size((int)(client.Height * imageRatio), client.Height);
                e.Graphics.DrawImage(image, (client.Width - size.Width) / 2, (client.Height - size.Height) / 2, size.Width, size.Height);
            }
            base.OnPaint(e);
        }
    }
}
