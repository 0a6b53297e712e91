/*
 * Serializable image name and path with calibration used for measurement lengths.
 */
using System;

namespace MelmeVex.Model
{
    [Serializable]
    public class SectionImage
    {
        public string Name { get; set; }
        public string AbsolutePath { get; set; }
        public CalibrationInfo CalibrationInfo { get; set; }
    }
}
