/*
 * Runs the center-line add-in from the console. Main builds an Application, can switch the current
 * drawing to a Paper with one Layout, loads the add-in from its assembly path, and prints the
 * registered macros and the command's parameters. Each line of standard input is split into words
 * and handed to Draw. Draw reads two shapes and two points through ReadShape, ReadPoint, ReadWord
 * and ReadNumber, runs the macro and gives the active command its picks in id order 0 to 3. Bad
 * input surfaces as FormatException, which Main turns into the usage text before reading the next
 * line.
 */
namespace CenterLineHost
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ObleTia.ObleTiaCAD;
    using ObleTia.ObleTiaCAD.Command;
    using ObleTia.ObleTiaCAD.Geometry;

    /// <summary>
    /// Does the CAD program's part through its stand-in: loads the add-in, then draws a center line for each line of standard input.
    /// </summary>
    public static class Program
    {
        private const string Usage = "expected: SHAPE SHAPE SX SY EX EY, a SHAPE being line X1 Y1 X2 Y2 PX PY or circle CX CY R PX PY";

        public static void Main(string[] args)
        {
            Application application = new Application();
            Layout layout = null;
            // Paper mode needs exactly these three arguments, the two numbers being the layout
            // origin on the paper; otherwise layout stays null and shapes lie in the plain
            // drawing.
            if (args.Length == 3 && args[0] == "--paper")
            {
                application.ActiveDocument.CurrentDrawing = new Paper();
                layout = new Layout(new Point2d(ReadNumber(args[1]), ReadNumber(args[2])));
            }

            // The cookie is the key that UnloadAddIn needs once input ends.
            string cookie = application.LoadAddIn(typeof(RCAddInCenterLineCS.AppAddIn).Assembly.Location);
            foreach (MacroCommandItem macro in application.CommandManager.MacroCommands)
            {
                Console.WriteLine("macro {0}: {1}", macro.Name, macro.DisplayName);
            }
            foreach (ParameterGroup group in application.CommandManager.Commands["ObleTia.AddIn.CenterLineCommand"].ParameterGroups)
            {
                Console.WriteLine("parameter {0}: {1}", group.CurrentItem.Name, group.CurrentItem.Description);
            }

            string text;
            while ((text = Console.ReadLine()) != null)
            {
                try
                {
                    // Spaces and tabs both separate words and empty entries are dropped, so a
                    // blank line gives an empty queue and ReadWord throws FormatException.
                    Draw(application, layout, new Queue<string>(text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)));
                }
                catch (FormatException)
                {
                    // The loop goes on with the next line after printing the usage.
                    Console.WriteLine(Usage);
                }
            }
            application.UnloadAddIn(cookie);
        }

        /// <summary>
        /// Reads the two shapes and the start and end points, runs the macro, picks them and prints what the command drew.
        /// </summary>
        private static void Draw(Application application, Layout layout, Queue<string> words)
        {
            Point2d pick1, pick2;
            Shape shape1 = ReadShape(words, layout, out pick1);
            Shape shape2 = ReadShape(words, layout, out pick2);
            Point2d start = ReadPoint(words);
            Point2d end = ReadPoint(words);
            // Every word must be used before anything is picked, so a line with extra words draws
            // nothing.
            if (words.Count != 0)
            {
                throw new FormatException();
            }

            ShapeCollection shapes = application.ActiveDocument.CurrentDrawing.Shapes;
            // Shapes the command adds land after this count, so Skip(count) below yields only this
            // run's lines.
            int count = shapes.Count;
            application.CommandManager.RunMacroCommand("RCAddInCenterLineCS");
            Command command = application.CommandManager.ActiveCommand;
            command.PickShape(0, shape1, layout, pick1);
            command.PickShape(1, shape2, layout, pick2);
            command.PickPoint(2, start);
            command.PickPoint(3, end);
            foreach (LineShape line in shapes.Skip(count))
            {
                Console.WriteLine("line ({0}, {1}) - ({2}, {3})", Format(line.StartPoint.X), Format(line.StartPoint.Y), Format(line.EndPoint.X), Format(line.EndPoint.Y));
            }
            // Finish clears ActiveCommand, and OnParameterChanged calls it when a handler sets
            // CommandState.Cancel.
            if (application.CommandManager.ActiveCommand == null)
            {
                Console.WriteLine("canceled");
            }
        }

        /// <summary>
        /// Reads a shape and where it was picked; a shape in a layout is picked where it lies on the paper.
        /// </summary>
        private static Shape ReadShape(Queue<string> words, Layout layout, out Point2d pickPoint)
        {
            string kind = ReadWord(words);
            Shape shape;
            if (kind == "line")
            {
                shape = new LineShape(ReadPoint(words), ReadPoint(words));
            }
            else if (kind == "circle")
            {
                shape = new CircleShape(ReadPoint(words), ReadNumber(ReadWord(words)));
            }
            else
            {
                throw new FormatException();
            }
            pickPoint = ReadPoint(words);
            // The pick is read in layout coordinates and shifted onto the paper, as PickShape
            // expects; with origin (100, 50) a pick of (5, 0) becomes (105, 50).
            if (layout != null)
            {
                pickPoint = new Point2d(pickPoint.X + layout.Location.X, pickPoint.Y + layout.Location.Y);
            }
            return shape;
        }

        private static Point2d ReadPoint(Queue<string> words)
        {
            // C# evaluates arguments left to right, so the X word is dequeued before the Y word.
            return new Point2d(ReadNumber(ReadWord(words)), ReadNumber(ReadWord(words)));
        }

        private static string ReadWord(Queue<string> words)
        {
            // Running out of words counts as bad input, so a short line prints the usage rather
            // than Dequeue throwing InvalidOperationException.
            if (words.Count == 0)
            {
                throw new FormatException();
            }
            return words.Dequeue();
        }

        private static double ReadNumber(string word)
        {
            // Invariant culture keeps the decimal point a dot on any locale; Float allows a sign,
            // a decimal point and an exponent.
            return double.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string Format(double value)
        {
            // Up to three decimals with trailing zeros dropped: 2.0 prints as 2 and 1.23456 as
            // 1.235.
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
