// Stand-in for the ObleTia CAD program, which can't be had here: its document, drawings, shapes and drawing view.
namespace ObleTia.ObleTiaCAD
{
    using System;
    using System.Collections.ObjectModel;
    using ObleTia.ObleTiaCAD.Geometry;

    /// <summary>
    /// An open document and the drawing that it shows.
    /// </summary>
    public class Document
    {
        public Drawing CurrentDrawing { get; set; } = new Drawing();

        public UndoManager UndoManager { get; } = new UndoManager();
    }

    /// <summary>
    /// Brackets the changes that one undo takes back; the stand-in keeps no undo history.
    /// </summary>
    public class UndoManager
    {
        public void BeginUndoUnit()
        {
        }

        public void EndUndoUnit()
        {
        }
    }

    /// <summary>
    /// A drawing and the shapes in it.
    /// </summary>
    public class Drawing
    {
        public ShapeCollection Shapes { get; } = new ShapeCollection();
    }

    /// <summary>
    /// A paper, on which layouts lie.
    /// </summary>
    public class Paper : Drawing
    {
    }

    /// <summary>
    /// A layout lying on a paper, with its own coordinates.
    /// </summary>
    public class Layout
    {
        public Layout(Point2d location)
        {
            this.Location = location;
        }

        /// <summary>
        /// Gets where the layout's origin lies on the paper.
        /// </summary>
        public Point2d Location { get; private set; }
    }

    /// <summary>
    /// The shapes of a drawing.
    /// </summary>
    public class ShapeCollection : Collection<Shape>
    {
        public LineShape AddLine(Point2d startPoint, Point2d endPoint)
        {
            LineShape line = new LineShape(startPoint, endPoint);
            this.Add(line);
            return line;
        }
    }

    public abstract class Shape
    {
        /// <summary>
        /// Returns a copy of the shape moved by the offset.
        /// </summary>
        internal abstract Shape Move(Point2d offset);

        internal static Point2d Move(Point2d point, Point2d offset)
        {
            return new Point2d(point.X + offset.X, point.Y + offset.Y);
        }
    }

    public class LineShape : Shape
    {
        public LineShape(Point2d startPoint, Point2d endPoint)
        {
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
        }

        public Point2d StartPoint { get; private set; }

        public Point2d EndPoint { get; private set; }

        /// <summary>
        /// Tells whether the line runs in the same direction as the other.
        /// </summary>
        public bool IsParallel(LineShape line)
        {
            return this.GetDirection(line) > 0;
        }

        /// <summary>
        /// Tells whether the line runs in the opposite direction to the other.
        /// </summary>
        public bool IsOpposite(LineShape line)
        {
            return this.GetDirection(line) < 0;
        }

        internal override Shape Move(Point2d offset)
        {
            return new LineShape(Move(this.StartPoint, offset), Move(this.EndPoint, offset));
        }

        /// <summary>
        /// Returns 1 when the lines run the same way, -1 when they run opposite ways, and 0 when they cross.
        /// </summary>
        private int GetDirection(LineShape line)
        {
            double x1 = this.EndPoint.X - this.StartPoint.X;
            double y1 = this.EndPoint.Y - this.StartPoint.Y;
            double x2 = line.EndPoint.X - line.StartPoint.X;
            double y2 = line.EndPoint.Y - line.StartPoint.Y;
            if (Math.Abs(x1 * y2 - y1 * x2) > 1e-9 * Math.Sqrt((x1 * x1 + y1 * y1) * (x2 * x2 + y2 * y2)))
            {
                return 0;
            }
            return Math.Sign(x1 * x2 + y1 * y2);
        }
    }

    public class CircleShape : Shape
    {
        public CircleShape(Point2d center, double radius)
        {
            this.Center = center;
            this.Radius = radius;
        }

        public Point2d Center { get; private set; }

        public double Radius { get; private set; }

        internal override Shape Move(Point2d offset)
        {
            return new CircleShape(Move(this.Center, offset), this.Radius);
        }
    }

    /// <summary>
    /// Makes shapes that are not yet in a drawing.
    /// </summary>
    public class ShapeFactory
    {
        public LineShape CreateLine(Point2d startPoint, Point2d endPoint)
        {
            return new LineShape(startPoint, endPoint);
        }
    }
}

namespace ObleTia.ObleTiaCAD.UI
{
    /// <summary>
    /// The view that shows the current drawing.
    /// </summary>
    public class DrawingView
    {
        /// <summary>
        /// Returns the shape moved from the layout's own coordinates to the paper's.
        /// </summary>
        public Shape TransformShapeLocalToWorld(Layout layout, Shape shape)
        {
            return shape.Move(layout.Location);
        }
    }
}
