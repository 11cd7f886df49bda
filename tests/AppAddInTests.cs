/*
 * Tests the center-line add-in end to end. xUnit makes a new instance for each test, so every test
 * gets its own Application with the add-in loaded by the constructor. Draw runs the macro, gives
 * the active command its four picks in id order and returns the one shape added, or null.
 * AssertLine rounds the result to six decimals before comparing. The cases cover registration from
 * the resources, parallel and opposite lines, crossing lines whose bisector the picks choose,
 * lines with circles, a layout on paper, cancellation and unloading.
 */
namespace RCAddInCenterLineCS.Tests
{
    using System.Linq;
    using System.Resources;
    using ObleTia.ObleTiaCAD;
    using ObleTia.ObleTiaCAD.Command;
    using ObleTia.ObleTiaCAD.Geometry;
    using Xunit;

    /// <summary>
    /// Loads AppAddIn into the stand-in of the CAD program, runs its macro, picks and reads the drawing.
    /// </summary>
    public class AppAddInTests
    {
        private const string CommandID = "ObleTia.AddIn.CenterLineCommand";

        private readonly Application application = new Application();

        /// <summary>
        /// Kept so that ShutdownRemovesCommandAndMacro can unload the add-in this instance loaded.
        /// </summary>
        private readonly string cookie;

        public AppAddInTests()
        {
            this.cookie = this.application.LoadAddIn(typeof(AppAddIn).Assembly.Location);
        }

        [Fact]
        public void StartupRegistersMacroAndCommand()
        {
            // Expected names come from the add-in's own resources, so the test follows the
            // resource text rather than fixed strings.
            ResourceManager resources = new ResourceManager("RCAddInCenterLineCS.Properties.Resources", typeof(AppAddIn).Assembly);
            MacroCommandItem macro = this.application.CommandManager.MacroCommands.Single();
            Assert.Equal("RCAddInCenterLineCS", macro.Name);
            Assert.Equal(resources.GetString("CommandName"), macro.DisplayName);

            Command command = this.application.CommandManager.Commands[CommandID];
            Assert.Equal(resources.GetString("CommandName"), command.Name);
            string shapeName = resources.GetString("ShapeParameterName");
            // Both shape parameters share one resource name suffixed 1 and 2, and the groups must
            // come in id order: two shapes, start, end.
            Assert.Equal(
                new[] { shapeName + "1", shapeName + "2", resources.GetString("StartPointParameterName"), resources.GetString("EndPointParameterName") },
                command.ParameterGroups.Select(group => group.CurrentItem.Name));
            // Select(resources.GetString) maps each key to its text, with the shape description
            // appearing twice.
            Assert.Equal(
                new[] { "ShapeParameterDescription", "ShapeParameterDescription", "StartPointParameterDescription", "EndPointParameterDescription" }.Select(resources.GetString),
                command.ParameterGroups.Select(group => group.CurrentItem.Description));
        }

        [Fact]
        public void DrawsCenterLineBetweenParallelLines()
        {
            // Lines y = 0 and y = 4 have the midline y = 2; start (1, 2) and end (9, 2) already
            // lie on it and come back unchanged.
            LineShape line = this.Draw(Line(0, 0, 10, 0), P(5, 0), Line(0, 4, 10, 4), P(5, 4), P(1, 2), P(9, 2));
            AssertLine(line, 1, 2, 9, 2);
            // The picked shapes are never added, so the center line is the drawing's only shape.
            Assert.Same(line, this.application.ActiveDocument.CurrentDrawing.Shapes.Single());
        }

        [Fact]
        public void DrawsCenterLineOnPaper()
        {
            this.application.ActiveDocument.CurrentDrawing = new Paper();
            Layout layout = new Layout(P(100, 50));
            // The shapes stay in layout coordinates while picks and points are on the paper; the
            // layout at (100, 50) puts the lines at y = 50 and y = 54, whose midline is y = 52.
            LineShape line = this.Draw(Line(0, 0, 10, 0), P(105, 50), Line(0, 4, 10, 4), P(105, 54), P(101, 52), P(109, 52), layout);
            AssertLine(line, 101, 52, 109, 52);
        }

        [Fact]
        public void StartAndEndTogetherCancel()
        {
            // Start (5, 1) and end (5, 3) both fall on (5, 2) on the midline y = 2, and the test
            // expects the command to end with nothing drawn.
            Assert.Null(this.Draw(Line(0, 0, 10, 0), P(5, 0), Line(0, 4, 10, 4), P(5, 4), P(5, 1), P(5, 3)));
            Assert.Null(this.application.CommandManager.ActiveCommand);
            Assert.Empty(this.application.ActiveDocument.CurrentDrawing.Shapes);
        }

        [Fact]
        public void ShutdownRemovesCommandAndMacro()
        {
            this.application.UnloadAddIn(this.cookie);
            // Unloading must take away both the command and the macro that loading registered.
            Assert.Empty(this.application.CommandManager.Commands);
            Assert.Empty(this.application.CommandManager.MacroCommands);
        }

        [Fact]
        public void ParallelLinesOfOppositeDirection()
        {
            // A second line running the other way still gives y = 2, and the result keeps the
            // direction from start to end.
            AssertLine(this.Draw(Line(0, 0, 10, 0), P(5, 0), Line(10, 4, 0, 4), P(5, 4), P(1, 2), P(9, 2)), 1, 2, 9, 2);

            // Of equal length, half overlapping.
            AssertLine(this.Draw(Line(0, 0, 10, 0), P(5, 0), Line(5, 4, -5, 4), P(0, 4), P(1, 2), P(9, 2)), 1, 2, 9, 2);
        }

        [Fact]
        public void CrossingLinesTakeTheBisector()
        {
            // Acute: the lines at atan(1/2) and atan(2) have the bisector y = x.
            AssertLine(this.Draw(Line(0, 0, 2, 1), P(2, 1), Line(0, 0, 1, 2), P(1, 2), P(2, 0), P(0, 4)), 1, 1, 2, 2);

            // Acute, crossing off the origin with a vertical bisector x = 5.
            AssertLine(this.Draw(Line(5, 0, 6, 2), P(6, 2), Line(5, 0, 4, 2), P(4, 2), P(5, 1), P(5, 3)), 5, 1, 5, 3);

            // Obtuse: the lines at atan(1/2) and 180 - atan(1/2) have the acute bisector y = 0.
            AssertLine(this.Draw(Line(0, 0, 2, 1), P(2, 1), Line(0, 0, -2, 1), P(-2, 1), P(1, 1), P(3, -1)), 1, 0, 3, 0);

            // Perpendicular: the picks choose the bisector.
            AssertLine(this.Draw(Line(-10, 0, 10, 0), P(5, 0), Line(0, -10, 0, 10), P(0, 5), P(1, 1), P(3, 3)), 1, 1, 3, 3);
            // The same axes, but picking the second line below the origin chooses the other
            // bisector, y = -x.
            AssertLine(this.Draw(Line(-10, 0, 10, 0), P(5, 0), Line(0, -10, 0, 10), P(0, -5), P(1, -1), P(3, -3)), 1, -1, 3, -3);
        }

        [Fact]
        public void LineAndCircleInBothOrders()
        {
            Shape line = Line(0, 0, 10, 0);
            Shape circle = new CircleShape(P(5, 6), 2);
            // The circle's nearest edge is y = 6 - 2 = 4, so the midline with y = 0 is y = 2;
            // start (1, 3) and end (8, 0) land at (1, 2) and (8, 2).
            AssertLine(this.Draw(line, P(5, 0), circle, P(5, 4), P(1, 3), P(8, 0)), 1, 2, 8, 2);
            // Swapping which shape is picked first must give the same line.
            AssertLine(this.Draw(circle, P(5, 4), line, P(5, 0), P(1, 3), P(8, 0)), 1, 2, 8, 2);
        }

        [Fact]
        public void TwoCircles()
        {
            // The circles' facing edges lie at x = 1 and x = 10 - 3 = 7, so the center line is x =
            // 4; start (0, 1) and end (9, -2) keep their y values.
            AssertLine(this.Draw(new CircleShape(P(0, 0), 1), P(1, 0), new CircleShape(P(10, 0), 3), P(7, 0), P(0, 1), P(9, -2)), 4, 1, 4, -2);
        }

        private static Point2d P(double x, double y)
        {
            return new Point2d(x, y);
        }

        private static LineShape Line(double x1, double y1, double x2, double y2)
        {
            return new LineShape(P(x1, y1), P(x2, y2));
        }

        private static void AssertLine(LineShape line, double x1, double y1, double x2, double y2)
        {
            // Rounding to six decimals before the exact compare absorbs tiny floating-point error,
            // such as 1.9999999999 read as 2.
            Assert.Equal(new[] { x1, y1, x2, y2 }, new[] { line.StartPoint.X, line.StartPoint.Y, line.EndPoint.X, line.EndPoint.Y }.Select(v => System.Math.Round(v, 6)));
        }

        /// <summary>
        /// Runs the macro, picks the two shapes and the start and end points, and returns the line that the command added, or null.
        /// </summary>
        private LineShape Draw(Shape shape1, Point2d pick1, Shape shape2, Point2d pick2, Point2d start, Point2d end, Layout layout = null)
        {
            // Counting first lets Skip(count) isolate this run's shapes; SingleOrDefault gives
            // null when none was added and throws when more than one was.
            ShapeCollection shapes = this.application.ActiveDocument.CurrentDrawing.Shapes;
            int count = shapes.Count;
            this.application.CommandManager.RunMacroCommand("RCAddInCenterLineCS");
            Command command = this.application.CommandManager.ActiveCommand;
            command.PickShape(0, shape1, layout, pick1);
            command.PickShape(1, shape2, layout, pick2);
            command.PickPoint(2, start);
            command.PickPoint(3, end);
            return (LineShape)shapes.Skip(count).SingleOrDefault();
        }
    }
}
