/*
 * Reads the whole file into memory before decoding, so the file is closed once loading ends; the
 * memory stream is left open because the returned image keeps reading from it.
 */
using System;
using System.Drawing;

namespace MelmeVex.Helpers
{
    public class ImageHelper
    {
        public static Image LoadImage(string fileName)
        {
            try
            {
                byte[] data = System.IO.File.ReadAllBytes(fileName);
                System.IO.MemoryStream ms = new System.IO.MemoryStream(data);
                return Image.FromStream(ms);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to load image from '{0}'. {1}", fileName, ex.Message), ex);
            }
        }
    }
}
