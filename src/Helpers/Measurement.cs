/*
 * Stores one polyline measurement: its points, a computed total length and the complete and locked
 * flags. AddPoint drops a point equal to the last one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MelmeVex.Helpers
{
    public class Measurement
    {
        public Measurement()
        {
            Points = new List<PointF>();
        }

        public List<PointF> Points { get; set; }

        public decimal TotalLength { get; set; }

        public bool IsComplete { get; set; }

        public bool IsLocked { get; set; }

        /// <summary>
        /// Empty means there are fewer than two points or the first two coincide, so the first
        /// segment has no length.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Points == null || Points.Count < 2 || Points[0] == Points[1];
            }
        }

        public void AddPoint(PointF point)
        {
            if (Points.Count > 0 && Points[Points.Count - 1] == point)
            {
                return;
            }

            Points.Add(point);
        }
    }
}
