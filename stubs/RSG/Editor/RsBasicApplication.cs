// Stand-in for the maker's RSG framework (RSG.Editor.Controls): the application base class that
// runs the program, creates its log and shows the main window.
using System;
using System.Windows;
using RSG.Base.Logging;

namespace RSG.Editor.Controls
{
    /// <summary>
    /// Base class of an application: creates the log, then at startup makes and shows the main
    /// window that the derived class builds.
    /// </summary>
    public abstract class RsBasicApplication : Application
    {
        #region Properties
        /// <summary>
        /// The application's log, created before CreateMainWindow runs.
        /// </summary>
        public ILog Log { get; private set; }

        public virtual String AuthorEmailAddress
        {
            get { return null; }
        }
        #endregion // Properties

        protected RsBasicApplication()
        {
            Log = new FileLog(GetType().Name);
        }

        /// <summary>
        /// Runs the application until it shuts down.
        /// </summary>
        protected static void OnEntry(RsBasicApplication app)
        {
            app.Run();
        }

        protected abstract Window CreateMainWindow();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow = CreateMainWindow();
            MainWindow.Show();
        }

        /// <summary>
        /// Returns the service of the given type, or null when the application offers none.
        /// </summary>
        public virtual object GetService(Type serviceType)
        {
            return null;
        }

        public T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }
    }
}
