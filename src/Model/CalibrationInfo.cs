using System;

namespace MelmeVex.Model
{
    /// <summary>
    /// The size of one pixel of a section image, in millimetres.
    /// </summary>
    [Serializable]
    public class CalibrationInfo
    {
        public double PixelWidth { get; set; }
        public double PixelHeight { get; set; }

        public double GetPixelWidth()
        {
            return PixelWidth;
        }

        public double GetPixelHeight()
        {
            return PixelHeight;
        }
    }
}
