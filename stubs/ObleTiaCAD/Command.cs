// Stand-in for the ObleTia CAD program, which can't be had here: its commands, their parameters,
// and the program's own side that runs a command and takes the user's picks for it.
namespace ObleTia.ObleTiaCAD.Command
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using ObleTia.ObleTiaCAD.Geometry;

    public delegate void CommandBeginEventHandler(object sender, CommandBeginEventArgs e);

    public delegate void CommandParameterChangedEventHandler(object sender, CommandParameterChangedEventArgs e);

    public enum ParameterItemType
    {
        Shape,
        Point,
    }

    /// <summary>
    /// The kinds of shape that a shape parameter takes; the stand-in's shapes are all curves.
    /// </summary>
    public enum ShapeTypeFilters
    {
        CurveListShape,
    }

    public enum CommandState
    {
        ContinueCommand,
        Cancel,
    }

    /// <summary>
    /// The commands and macro commands of the program, and the command that runs.
    /// </summary>
    public class CommandManager
    {
        public IDictionary<string, Command> Commands { get; } = new Dictionary<string, Command>();

        public Collection<MacroCommandItem> MacroCommands { get; } = new Collection<MacroCommandItem>();

        public Command ActiveCommand { get; internal set; }

        public void AddMacroCommand(string name, string displayName, Action macro)
        {
            this.MacroCommands.Add(new MacroCommandItem(name, displayName, macro));
        }

        public void RemoveMacroCommand(Action macro)
        {
            this.MacroCommands.Remove(this.MacroCommands.First(item => item.Macro == macro));
        }

        public Command AddCommand(string id)
        {
            Command command = new Command(this);
            this.Commands.Add(id, command);
            return command;
        }

        public void RemoveCommand(string id)
        {
            this.Commands.Remove(id);
        }

        /// <summary>
        /// Ends the command that runs, and begins the command with the id with empty parameters.
        /// </summary>
        public void ExecuteCommand(string id)
        {
            if (this.ActiveCommand != null)
            {
                this.ActiveCommand.Finish();
            }
            this.Commands[id].Start();
        }

        /// <summary>
        /// Runs the macro command with the name, as the user does from the program's menu.
        /// </summary>
        public void RunMacroCommand(string name)
        {
            this.MacroCommands.First(item => item.Name == name).Macro();
        }
    }

    public class MacroCommandItem
    {
        internal MacroCommandItem(string name, string displayName, Action macro)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Macro = macro;
        }

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public Action Macro { get; private set; }
    }

    /// <summary>
    /// A command that takes parameters that the user picks.
    /// </summary>
    public class Command
    {
        private readonly CommandManager commandManager;

        internal Command(CommandManager commandManager)
        {
            this.commandManager = commandManager;
        }

        public event CommandBeginEventHandler Begin;

        public event EventHandler End;

        public event CommandParameterChangedEventHandler ParameterChanged;

        public string Name { get; set; }

        public ParameterGroupCollection ParameterGroups { get; } = new ParameterGroupCollection();

        public ParameterItem GetParameterItemByID(int id)
        {
            return this.ParameterGroups.Select(group => group.CurrentItem).First(item => item.ID == id);
        }

        /// <summary>
        /// Takes the user's pick of a shape, lying in the layout (or null), at the point in the current drawing's coordinates.
        /// </summary>
        public void PickShape(int id, Shape shape, Layout layout, Point2d pickPoint)
        {
            ShapeParameterItem item = (ShapeParameterItem)this.GetParameterItemByID(id);
            item.Shape = new PickedShape(shape, layout);
            item.PickPoint = pickPoint;
            this.OnParameterChanged(id);
        }

        /// <summary>
        /// Takes the user's pick of a point.
        /// </summary>
        public void PickPoint(int id, Point2d point)
        {
            ((PointParameterItem)this.GetParameterItemByID(id)).Point = point;
            this.OnParameterChanged(id);
        }

        /// <summary>
        /// Ends the command, as the user does.
        /// </summary>
        public void Finish()
        {
            this.commandManager.ActiveCommand = null;
            if (this.End != null)
            {
                this.End(this, EventArgs.Empty);
            }
        }

        internal void Start()
        {
            foreach (ParameterGroup group in this.ParameterGroups)
            {
                group.CurrentItem.Clear();
            }
            this.commandManager.ActiveCommand = this;
            if (this.Begin != null)
            {
                this.Begin(this, new CommandBeginEventArgs());
            }
        }

        private void OnParameterChanged(int id)
        {
            CommandParameterChangedEventArgs e = new CommandParameterChangedEventArgs(id);
            if (this.ParameterChanged != null)
            {
                this.ParameterChanged(this, e);
            }
            if (e.CommandState == CommandState.Cancel)
            {
                this.Finish();
            }
        }
    }

    public class CommandBeginEventArgs : EventArgs
    {
    }

    public class CommandParameterChangedEventArgs : EventArgs
    {
        public CommandParameterChangedEventArgs(int parameterID)
        {
            this.ParameterID = parameterID;
        }

        public int ParameterID { get; private set; }

        public CommandState CommandState { get; set; }
    }

    public class ParameterGroupCollection : Collection<ParameterGroup>
    {
        public ParameterGroup Add(ParameterItemType type, int id, string name)
        {
            ParameterItem item = type == ParameterItemType.Shape ? (ParameterItem)new ShapeParameterItem(id, name) : new PointParameterItem(id, name);
            ParameterGroup group = new ParameterGroup(item);
            this.Add(group);
            return group;
        }
    }

    public class ParameterGroup
    {
        internal ParameterGroup(ParameterItem item)
        {
            this.CurrentItem = item;
        }

        public ParameterItem CurrentItem { get; private set; }
    }

    public abstract class ParameterItem
    {
        protected ParameterItem(int id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public int ID { get; private set; }

        public string Name { get; private set; }

        public string Description { get; set; }

        /// <summary>
        /// Gets whether the user has picked nothing for the parameter yet.
        /// </summary>
        public abstract bool IsEmpty { get; }

        internal abstract void Clear();
    }

    public class ShapeParameterItem : ParameterItem
    {
        internal ShapeParameterItem(int id, string name) : base(id, name)
        {
        }

        public ShapeTypeFilters ShapeTypeFilter { get; set; }

        public PickedShape Shape { get; internal set; }

        /// <summary>
        /// Gets where the user picked the shape, in the current drawing's coordinates.
        /// </summary>
        public Point2d PickPoint { get; internal set; }

        public override bool IsEmpty
        {
            get { return this.Shape == null; }
        }

        internal override void Clear()
        {
            this.Shape = null;
            this.PickPoint = null;
        }
    }

    public class PointParameterItem : ParameterItem
    {
        internal PointParameterItem(int id, string name) : base(id, name)
        {
        }

        public Point2d Point { get; internal set; }

        public override bool IsEmpty
        {
            get { return this.Point == null; }
        }

        internal override void Clear()
        {
            this.Point = null;
        }
    }

    /// <summary>
    /// A picked shape and the layout that it lies in (null when it lies in the drawing itself).
    /// </summary>
    public class PickedShape
    {
        internal PickedShape(Shape shape, Layout layout)
        {
            this.Shape = shape;
            this.Layout = layout;
        }

        public Shape Shape { get; private set; }

        public Layout Layout { get; private set; }
    }
}
