// Stand-in for the ObleTia CAD program, which can't be had here: the program's own side
// that loads and unloads an add-in, and the base class that an add-in derives from.
namespace ObleTia.ObleTiaCAD
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using ObleTia.ObleTiaCAD.Command;
    using ObleTia.ObleTiaCAD.Geometry;
    using ObleTia.ObleTiaCAD.UI;

    /// <summary>
    /// The CAD program: one document shown in one drawing view, its commands and the add-ins it has loaded.
    /// </summary>
    public class Application
    {
        private readonly Dictionary<string, ApplicationEntryPoint> addIns = new Dictionary<string, ApplicationEntryPoint>();

        public CommandManager CommandManager { get; } = new CommandManager();

        public Document ActiveDocument { get; } = new Document();

        public DrawingView ActiveTabView { get; } = new DrawingView();

        /// <summary>
        /// Loads the add-in in the assembly file at the path and returns its cookie.
        /// </summary>
        public string LoadAddIn(string path)
        {
            string fullPath = System.IO.Path.GetFullPath(path);
            Type type = Assembly.LoadFrom(fullPath).GetExportedTypes().First(t => t.IsSubclassOf(typeof(ApplicationEntryPoint)) && !t.IsAbstract);
            ApplicationEntryPoint addIn = (ApplicationEntryPoint)Activator.CreateInstance(type);
            string cookie = addIn.Load(this, fullPath);
            this.addIns.Add(cookie, addIn);
            return cookie;
        }

        /// <summary>
        /// Unloads the add-in with the cookie.
        /// </summary>
        public void UnloadAddIn(string cookie)
        {
            this.addIns[cookie].Unload();
            this.addIns.Remove(cookie);
        }
    }

    /// <summary>
    /// The base of an add-in: the program creates it, hands it its services and calls it when it loads and unloads it.
    /// </summary>
    public abstract class ApplicationEntryPoint
    {
        private Application application;

        protected CommandManager CommandManager
        {
            get { return this.application.CommandManager; }
        }

        protected Document ActiveDocument
        {
            get { return this.application.ActiveDocument; }
        }

        protected DrawingView ActiveTabView
        {
            get { return this.application.ActiveTabView; }
        }

        protected GeometryTools Geometry { get; } = new GeometryTools();

        protected ShapeFactory ShapeFactory { get; } = new ShapeFactory();

        /// <summary>
        /// Gets the full path of the add-in's assembly file.
        /// </summary>
        protected string AddInFullPath { get; private set; }

        /// <summary>
        /// Gets the cookie that the program knows the add-in by.
        /// </summary>
        protected abstract string PrimaryCookie { get; }

        /// <summary>
        /// Called when the program has loaded the add-in.
        /// </summary>
        protected virtual void FinishInitialization()
        {
        }

        /// <summary>
        /// Called when the program unloads the add-in.
        /// </summary>
        protected virtual void OnShutdown()
        {
        }

        internal string Load(Application application, string fullPath)
        {
            this.application = application;
            this.AddInFullPath = fullPath;
            this.FinishInitialization();
            return this.PrimaryCookie;
        }

        internal void Unload()
        {
            this.OnShutdown();
        }
    }
}
