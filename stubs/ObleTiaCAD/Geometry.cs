// Stand-in for the ObleTia CAD program, which can't be had here: its points and point arithmetic.
namespace ObleTia.ObleTiaCAD.Geometry
{
    using System;

    /// <summary>
    /// A point in a drawing.
    /// </summary>
    public class Point2d
    {
        public Point2d(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>
    /// Makes and compares points.
    /// </summary>
    public class GeometryTools
    {
        /// <summary>
        /// The distance under which two points are the same.
        /// </summary>
        public const double Tolerance = 1e-6;

        public Point2d CreatePoint(double x, double y)
        {
            return new Point2d(x, y);
        }

        public bool IsPointEquals(Point2d point1, Point2d point2)
        {
            return Math.Sqrt(Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2)) < Tolerance;
        }
    }
}
