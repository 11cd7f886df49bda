namespace RCAddInCenterLineCS
{
    using System;
    using System.AddIn;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using ObleTia.ObleTiaCAD;
    using ObleTia.ObleTiaCAD.Command;
    [AddIn("AppAddIn", Version="1.0", Publisher="", Description="")]
    public sealed class AppAddIn : ApplicationEntryPoint
    {
		/// <summary>
		/// Occurs when [startup].
		/// </summary>
		public event EventHandler Startup;
		/// <summary>
		/// Occurs when [shutdown].
		/// </summary>
		public event EventHandler Shutdown;
        private string CenterLineCommandName = "ObleTia.AddIn.CenterLineCommand";

#region Initialization region

		/// <summary>
		/// Called when [startup].
		/// </summary>
		[DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
		private void OnStartup()
		{
		}

		/// <summary>
		/// Finishes the initialization.
		/// </summary>
		[DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
		protected override void FinishInitialization()
		{
			base.FinishInitialization();
			this.OnStartup();
            this.InternalStartup();

			if (this.Startup != null)
			{
				this.Startup(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Called when [shutdown].
		/// </summary>
		[DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
		protected override void OnShutdown()
		{
			if (this.Shutdown != null)
			{
				this.Shutdown(this, EventArgs.Empty);
			}

			base.OnShutdown();
		}
		/// <summary>
		/// Gets the primary cookie.
		/// </summary>
		/// <value>The primary cookie.</value>
		[DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
		protected override string PrimaryCookie
		{
			get
			{
				return "AppAddIn";
			}
		}

#endregion

		/// <summary>
		/// Handles the Startup event of the AppAddIn control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void AppAddIn_Startup(object sender, EventArgs e)
		{
            System.AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

            CommandManager.AddMacroCommand ("RCAddInCenterLineCS", Properties.Resources.CommandName, MacroCommand);

            Command shapeCommand = CommandManager.AddCommand(this.CenterLineCommandName);
            shapeCommand.Name = Properties.Resources.CommandName;

            for (int i = 0; i < 2; i++)
            {
                ShapeParameterItem shapeParameter = (ShapeParameterItem)shapeCommand.ParameterGroups.Add(ParameterItemType.Shape, i, Properties.Resources.ShapeParameterName + (i + 1)).CurrentItem;
                shapeParameter.ShapeTypeFilter = ShapeTypeFilters.CurveListShape;
                shapeParameter.Description = Properties.Resources.ShapeParameterDescription;
            }
            shapeCommand.ParameterGroups.Add(ParameterItemType.Point, 2, Properties.Resources.StartPointParameterName);
            shapeCommand.GetParameterItemByID(2).Description = Properties.Resources.StartPointParameterDescription;
            shapeCommand.ParameterGroups.Add(ParameterItemType.Point, 3, Properties.Resources.EndPointParameterName);
            shapeCommand.GetParameterItemByID(3).Description = Properties.Resources.EndPointParameterDescription;

            shapeCommand.Begin += new CommandBeginEventHandler(command_Begin);
            shapeCommand.End += new System.EventHandler(command_End);
        }

        /// <summary>
        /// Handles the Shutdown event of the AppAddIn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void AppAddIn_Shutdown(object sender, EventArgs e)
        {
            CommandManager.RemoveCommand(this.CenterLineCommandName);
            CommandManager.RemoveMacroCommand (MacroCommand);

            System.AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;
        }

        /// <summary>
        /// Internals the startup.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new EventHandler(this.AppAddIn_Startup);
            this.Shutdown += new EventHandler(this.AppAddIn_Shutdown);
        }

        /// <summary>
        /// Executes the center line command.
        /// </summary>
        private void MacroCommand ()
        {
            CommandManager.ExecuteCommand(this.CenterLineCommandName);
        }

        private void command_Begin(object sender, CommandBeginEventArgs e)
        {
            Command command = (Command)sender;
            command.ParameterChanged += new CommandParameterChangedEventHandler(command_ParameterChanged);
        }

        private void command_End(object sender, System.EventArgs e)
        {
            Command command = (Command)sender;
            command.ParameterChanged -= new CommandParameterChangedEventHandler(command_ParameterChanged);
        }

        private void command_ParameterChanged(object sender, CommandParameterChangedEventArgs e)
        {
            Document document = ActiveDocument;
            Command command = (Command)sender;
            int id = e.ParameterID;
            ParameterItem parameterItem = command.GetParameterItemByID(id);

            ShapeParameterItem shapeParameter1 = (ShapeParameterItem)command.GetParameterItemByID(0);
            if (shapeParameter1.IsEmpty) return;
            Shape shape1 = shapeParameter1.Shape.Shape;
            ObleTia.ObleTiaCAD.Geometry.Point2d point1 = shapeParameter1.PickPoint;

            ShapeParameterItem shapeParameter2 = (ShapeParameterItem)command.GetParameterItemByID(1);
            if (shapeParameter2.IsEmpty) return;
            Shape shape2 = shapeParameter2.Shape.Shape;
            ObleTia.ObleTiaCAD.Geometry.Point2d point2 = shapeParameter2.PickPoint;

            PointParameterItem startPointParameter = (PointParameterItem)command.GetParameterItemByID(2);
            if (startPointParameter.IsEmpty) return;
            ObleTia.ObleTiaCAD.Geometry.Point2d pointStart = Geometry.CreatePoint(startPointParameter.Point.X, startPointParameter.Point.Y);
            PointParameterItem endPointParameter = (PointParameterItem)command.GetParameterItemByID(3);
            if (endPointParameter.IsEmpty) return;
            ObleTia.ObleTiaCAD.Geometry.Point2d pointEnd = Geometry.CreatePoint(endPointParameter.Point.X, endPointParameter.Point.Y);

            if (document.CurrentDrawing is ObleTia.ObleTiaCAD.Paper)
            {
                ObleTia.ObleTiaCAD.UI.DrawingView dv = (ObleTia.ObleTiaCAD.UI.DrawingView)this.ActiveTabView;
                shape1 = dv.TransformShapeLocalToWorld(shapeParameter1.Shape.Layout, shape1);
                shape2 = dv.TransformShapeLocalToWorld(shapeParameter2.Shape.Layout, shape2);
            }

            Shape shapeCopy1 = shape1;
            Shape shapeCopy2 = shape2;
            ObleTia.ObleTiaCAD.Geometry.Point2d point1Copy = Geometry.CreatePoint(point1.X, point1.Y);
            ObleTia.ObleTiaCAD.Geometry.Point2d point2Copy = Geometry.CreatePoint(point2.X, point2.Y);
            if (shape2 is LineShape)
            {
                shapeCopy1 = shape2;
                shapeCopy2 = shape1;
                point1Copy.X = point2.X;
                point1Copy.Y = point2.Y;
                point2Copy.X = point1.X;
                point2Copy.Y = point1.Y;
            }
            LineShape centerLine = CreateCenterLine(shapeCopy1, shapeCopy2, pointStart, pointEnd, point1Copy, point2Copy);
            if (centerLine == null)
            {
                e.CommandState = CommandState.Cancel;
                return;
            }

            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            document.UndoManager.BeginUndoUnit();

            document.CurrentDrawing.Shapes.AddLine(centerLine.StartPoint, centerLine.EndPoint);
                
            e.CommandState = CommandState.ContinueCommand;

            command.ParameterChanged -= new CommandParameterChangedEventHandler(command_ParameterChanged);
            command.ParameterChanged += new CommandParameterChangedEventHandler(command_ParameterChanged);
 
            document.UndoManager.EndUndoUnit();

            stopwatch.Stop();
        }

        private LineShape CreateCenterLine(Shape shape1, Shape shape2, ObleTia.ObleTiaCAD.Geometry.Point2d pointStart, ObleTia.ObleTiaCAD.Geometry.Point2d pointEnd, ObleTia.ObleTiaCAD.Geometry.Point2d pickPoint1, ObleTia.ObleTiaCAD.Geometry.Point2d pickPoint2)
        {
            Drawing drawing = ActiveDocument.CurrentDrawing;
            ObleTia.ObleTiaCAD.Geometry.Point2d A = Geometry.CreatePoint(0, 0);
            ObleTia.ObleTiaCAD.Geometry.Point2d B = Geometry.CreatePoint(0, 0);

            if (shape1 is LineShape)
            {
                if (shape2 is LineShape)
                {
                    LineShape center = CreateAllocationLineShape(drawing, (LineShape)shape1, (LineShape)shape2, pickPoint1, pickPoint2);
                    if (center == null)
                        return null;
                    
                    ObleTia.ObleTiaCAD.Geometry.Point2d centerP1, centerP2;
                    centerP1 = Geometry.CreatePoint(center.StartPoint.X, center.StartPoint.Y);
                    centerP2 = Geometry.CreatePoint(center.EndPoint.X, center.EndPoint.Y);

                    A = GetNearestPoint(centerP1, centerP2, pointStart);
                    B = GetNearestPoint(centerP1, centerP2, pointEnd);

                    if (!Geometry.IsPointEquals (A, B))
                    {
                        return ShapeFactory.CreateLine(A, B);
                    }
                    return null;
                }
                else
                {
                    LineShape line1 = (LineShape)shape1;
                    CircleShape circle1 = (CircleShape)shape2;
                    A = Geometry.CreatePoint(circle1.Center.X, circle1.Center.Y);

                    ObleTia.ObleTiaCAD.Geometry.Point2d lineP1, lineP2;
                    
                    lineP1 = Geometry.CreatePoint(line1.StartPoint.X, line1.StartPoint.Y);
                    lineP2 = Geometry.CreatePoint(line1.EndPoint.X, line1.EndPoint.Y);
                    B = GetNearestPoint(lineP1, lineP2, A);
                    double dirAngle = GetDirAngle(A, B);

                    A.X = circle1.Radius * Math.Cos(dirAngle) + circle1.Center.X;
                    A.Y = circle1.Radius * Math.Sin(dirAngle) + circle1.Center.Y;
                }
            }
            else
            {
                CircleShape circle1 = (CircleShape)shape1;
                CircleShape circle2 = (CircleShape)shape2;

                A = Geometry.CreatePoint(circle1.Center.X, circle1.Center.Y);
                B = Geometry.CreatePoint(circle2.Center.X, circle2.Center.Y);

                double dirAngle = GetDirAngle(A, B);

                A.X = circle1.Radius * Math.Cos(dirAngle) + circle1.Center.X;
                A.Y = circle1.Radius * Math.Sin(dirAngle) + circle1.Center.Y;

                B.X = circle2.Radius * Math.Cos(dirAngle + Math.PI) + circle2.Center.X;
                B.Y = circle2.Radius * Math.Sin(dirAngle + Math.PI) + circle2.Center.Y;
            }

            ObleTia.ObleTiaCAD.Geometry.Point2d center1 = Geometry.CreatePoint((A.X + B.X) / 2.0, (A.Y + B.Y) / 2.0);

            ObleTia.ObleTiaCAD.Geometry.Point2d p1 = Geometry.CreatePoint(center1.X - (B.Y - A.Y), center1.Y + (B.X - A.X));
            ObleTia.ObleTiaCAD.Geometry.Point2d p2 = center1;

            ObleTia.ObleTiaCAD.Geometry.Point2d P = GetNearestPoint(p1, p2, pointStart);
            ObleTia.ObleTiaCAD.Geometry.Point2d Q = GetNearestPoint(p1, p2, pointEnd);

            if (!Geometry.IsPointEquals(P, Q))
            {
                return ShapeFactory.CreateLine(P, Q);
            }
            return null;
        }

        /// <summary>
        /// Gets the nearest point.
        /// </summary>
        /// <param name="A">The dot line A.</param>
        /// <param name="B">The dot line B.</param>
        /// <param name="P">The point.</param>
        /// <returns></returns>
        private ObleTia.ObleTiaCAD.Geometry.Point2d GetNearestPoint(ObleTia.ObleTiaCAD.Geometry.Point2d A, ObleTia.ObleTiaCAD.Geometry.Point2d B, ObleTia.ObleTiaCAD.Geometry.Point2d P)
        {
            ObleTia.ObleTiaCAD.Geometry.Point2d AB = Geometry.CreatePoint(0.0, 0.0);
            ObleTia.ObleTiaCAD.Geometry.Point2d AP = Geometry.CreatePoint(0.0, 0.0);
            AB.X = B.X - A.X;
            AB.Y = B.Y - A.Y;
            AP.X = P.X - A.X;
            AP.Y = P.Y - A.Y;

            double ratio = (AB.X * AP.X + AB.Y * AP.Y) / (AB.X * AB.X + AB.Y * AB.Y);
            ObleTia.ObleTiaCAD.Geometry.Point2d pointc = Geometry.CreatePoint(0.0, 0.0);
            pointc.X = A.X + ratio * AB.X;
            pointc.Y = A.Y + ratio * AB.Y;
            return pointc;
        }

        public LineShape CreateAllocationLineShape (Drawing drawing, LineShape line1, LineShape line2, ObleTia.ObleTiaCAD.Geometry.Point2d pickPoint1, ObleTia.ObleTiaCAD.Geometry.Point2d pickPoint2)
        {
            double x1 = line1.StartPoint.X;
            double y1 = line1.StartPoint.Y;
            double x2 = line1.EndPoint.X;
            double y2 = line1.EndPoint.Y;

            double x3 = line2.StartPoint.X;
            double y3 = line2.StartPoint.Y;
            double x4 = line2.EndPoint.X;
            double y4 = line2.EndPoint.Y;

            ObleTia.ObleTiaCAD.Geometry.Point2d pStart;
            ObleTia.ObleTiaCAD.Geometry.Point2d pEnd;

            if (IsParallelLine (line1, line2))
            {
                if (line1.IsOpposite(line2))
                {
                    x4 = line2.StartPoint.X;
                    y4 = line2.StartPoint.Y;
                    x3 = line2.EndPoint.X;
                    y3 = line2.EndPoint.Y;
                }

                double x5 = x1 + (x3 - x1) / 2.0;
                double y5 = y1 + (y3 - y1) / 2.0;
                
                double x6 = x2 + (x4 - x2) / 2.0;
                double y6 = y2 + (y4 - y2) / 2.0;

                pStart = Geometry.CreatePoint(x5, y5);
                pEnd = Geometry.CreatePoint(x6, y6);
            }
            else
            {
                ObleTia.ObleTiaCAD.Geometry.Point2d pointIntersect = GetIntersectPoint(line1, line2);
                ObleTia.ObleTiaCAD.Geometry.Point2d start1 = Geometry.CreatePoint(line1.StartPoint.X, line1.StartPoint.Y);
                ObleTia.ObleTiaCAD.Geometry.Point2d end1 = Geometry.CreatePoint(line1.EndPoint.X, line1.EndPoint.Y);
                ObleTia.ObleTiaCAD.Geometry.Point2d start2 = Geometry.CreatePoint(line2.StartPoint.X, line2.StartPoint.Y);
                ObleTia.ObleTiaCAD.Geometry.Point2d end2 = Geometry.CreatePoint(line2.EndPoint.X, line2.EndPoint.Y);

                double angle1 = GetAngle(start1, end1);
                double angle2 = GetAngle(start2, end2);
                double bisectorAngle = (angle2 - angle1) / 2.0 + angle1;

                if (Math.Abs(Math.Abs(angle2 - angle1) - (Math.PI / 2.0)) < 0.0000001)
                {
                    ObleTia.ObleTiaCAD.Geometry.Point2d pickLinePoint1 = Geometry.CreatePoint(pickPoint1.X, pickPoint1.Y);
                    ObleTia.ObleTiaCAD.Geometry.Point2d pickLinePoint2 = Geometry.CreatePoint(pickPoint2.X, pickPoint2.Y);

                    pickLinePoint1 = GetNearestPoint(start1, end1, pickLinePoint1);
                    pickLinePoint2 = GetNearestPoint(start2, end2, pickLinePoint2);
                    double dirAngle = GetDirAngle(pointIntersect, pickLinePoint1);

                    double dirAngle2 = GetDirAngle(pointIntersect, pickLinePoint2);
                    bisectorAngle = (dirAngle2 - dirAngle) / 2.0 + dirAngle;
                }
                else if (Math.Abs(angle2 - angle1) > (Math.PI / 2.0))
                {
                    angle1 = GetReverseAngle (angle1);
                    bisectorAngle = (angle2 - angle1) / 2.0 + angle1;
                }
                pStart = pointIntersect;
                pEnd = Geometry.CreatePoint(pointIntersect.X + Math.Cos(bisectorAngle), pointIntersect.Y + Math.Sin(bisectorAngle));
            }

            if (!Geometry.IsPointEquals(pStart, pEnd))
            {
                return ShapeFactory.CreateLine(pStart, pEnd);
            }
            return null;
        }

        private double GetAngle (ObleTia.ObleTiaCAD.Geometry.Point2d point1, ObleTia.ObleTiaCAD.Geometry.Point2d point2)
        {
            double angle = Math.Atan2(point2.Y - point1.Y, point2.X - point1.X);
            if (angle < 0)
            { 
                angle += Math.PI;
            }
            return angle;
        }

        private double GetDirAngle(ObleTia.ObleTiaCAD.Geometry.Point2d point1, ObleTia.ObleTiaCAD.Geometry.Point2d point2)
        {
            double dx = point2.X - point1.X;
            double dy = point2.Y - point1.Y;
            double angle = Math.Atan2(dy, dx);
            if (dx >= 0)
            {
                if (dy >= 0)
                {
                    if (angle > Math.PI / 2)
                        angle -= Math.PI;
                    else if (angle < 0)
                        angle += Math.PI;
                }
                else
                {
                    if (angle > (Math.PI / 2))
                        angle -= Math.PI;
                }
            }
            else
            {
                if (dy >= 0)
                {
                    if (angle <= (Math.PI / 2))
                        angle += Math.PI;

                }
                else
                {
                    if (angle > 0)
                        angle -= Math.PI;
                }
            }
            return angle;
        }

        private bool IsParallelLine(LineShape line1, LineShape line2)
        {
            if (!line1.IsParallel(line2) && !line1.IsOpposite(line2))
            {
                return false;
            }
            return true;
        }

        private ObleTia.ObleTiaCAD.Geometry.Point2d GetIntersectPoint(LineShape line1, LineShape line2)
        {
            double x1 = line1.StartPoint.X;
            double y1 = line1.StartPoint.Y;
            double x2 = line1.EndPoint.X;
            double y2 = line1.EndPoint.Y;
            double x3 = line2.StartPoint.X;
            double y3 = line2.StartPoint.Y;
            double x4 = line2.EndPoint.X;
            double y4 = line2.EndPoint.Y;
            double k1;
            double b1;
            double k2;
            double b2;

            ObleTia.ObleTiaCAD.Geometry.Point2d pointIntersect = Geometry.CreatePoint(0.0, 0.0);
            if (x2 == x1)
            {
                pointIntersect.X = x2;
                k2 = (y4 - y3) / (x4 - x3);
                b2 = y4 - k2 * x4;
                pointIntersect.Y = x2 * k2 + b2;
                return pointIntersect;
            }

            k1 = (y2 - y1) / (x2 - x1);
            b1 = y2 - k1 * x2;
            if (x4 == x3)
            {
                pointIntersect.X = x4;
                pointIntersect.Y = x4 * k1 + b1;
                return pointIntersect;
            }

            k2 = (y4 - y3) / (x4 - x3);
            b2 = y4 - k2 * x4;
            pointIntersect.X = (b2 - b1) / (k1 - k2);
            pointIntersect.Y = k1 * pointIntersect.X + b1;
            return pointIntersect;
        }

        private double GetReverseAngle(double angle)
        {
            if (angle >= 0)
                angle -= Math.PI;
            else
                angle += Math.PI;
            return angle;
        }

        private System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName(args.Name);
            foreach (System.Reflection.Assembly assemblyCandidate in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (System.Reflection.AssemblyName.ReferenceMatchesDefinition(assemblyName, assemblyCandidate.GetName()))
                {
                    return assemblyCandidate;
                }
            }

			if (assemblyName.Name.EndsWith(".resources") && assemblyName.CultureName.Equals(System.Threading.Thread.CurrentThread.CurrentUICulture.Name, StringComparison.OrdinalIgnoreCase))
			{
				string resDir = System.IO.Path.GetDirectoryName(AddInFullPath); 
				resDir = System.IO.Path.Combine (resDir, assemblyName.CultureName);
				resDir = System.IO.Path.Combine (resDir, assemblyName.Name + ".dll");
				if (System.IO.File.Exists (resDir))
				{
					try
					{
						return System.Reflection.Assembly.LoadFrom (resDir);
					}
					catch {}
				}
			}

            return null;
        }
    }
}

namespace RCAddInCenterLineCS.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0"), DebuggerNonUserCode]
	internal class Resources
	{
		static System.Resources.ResourceManager resourceMan;
		static System.Globalization.CultureInfo resourceCulture;

		internal Resources ()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals (resourceMan, null))
				{
					System.Resources.ResourceManager temp = new System.Resources.ResourceManager ("RCAddInCenterLineCS.Properties.Resources", typeof (Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static string CommandName
		{
			get
			{
				return ResourceManager.GetString("CommandName", resourceCulture);
			}
		}
       
		internal static string EndPointParameterDescription
		{
			get
			{
				return ResourceManager.GetString("EndPointParameterDescription", resourceCulture);
			}
		}

		internal static string EndPointParameterName
		{
			get
			{
				return ResourceManager.GetString("EndPointParameterName", resourceCulture);
			}
		}

		internal static string ShapeParameterDescription
		{
			get
			{
				return ResourceManager.GetString("ShapeParameterDescription", resourceCulture);
			}
		}

		internal static string ShapeParameterName
		{
			get
			{
				return ResourceManager.GetString("ShapeParameterName", resourceCulture);
			}
		}

		internal static string StartPointParameterDescription
		{
			get
			{
				return ResourceManager.GetString("StartPointParameterDescription", resourceCulture);
			}
		}

		internal static string StartPointParameterName
		{
			get
			{
				return ResourceManager.GetString("StartPointParameterName", resourceCulture);
			}
		}
	}
}
