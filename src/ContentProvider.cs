using System;
using System.Windows;
using System.Windows.Controls;
using ApplicationLogger;


namespace BaseContent
{
    /// <summary>
    /// Static class defining global content settings like the logging directory
    /// </summary>
    public static class GlobalValues
    {
        public static string LoggingRegistryPath
        {
            get
            {
                // Fixed HKLM path handed to the logger to choose its logging mode; every page uses
                // the same value.
                return @"hkey_local_machine\software\evritra\EvritraWelcome\LoggingMode";
            }
        }

        public static string LogDir
        {
            get
            {
                // The log folder sits beside the executing assembly, not the process working
                // directory, so it does not move when the wizard is launched from elsewhere.
                return CurrentWorkingDirectory + @"\Logs";
            }
        }

        public static string CurrentWorkingDirectory
        {
            get
            {
                // Location of the executing assembly; the property name notwithstanding, this
                // never follows Environment.CurrentDirectory.
                return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
        }
        public static string Hebrew_String
        {
            get
            {
                return "עברית (ישראל)";
            }
        }
    }

    /// <summary>
    /// Base class defining properties and methods implemented by content
    /// providers
    /// </summary>
    public class ContentProvider
    {
        // this event should be raised when the state is changed, for example when all required fields 
        //were entered and the user is allowed to continue to next page.
        public event EventHandler ContentChanged;

        /// <summary>
        /// required default constructor
        /// </summary>
        public ContentProvider()
        {
        }

        // for each wizard page we need to have one instance of a class derived from ContentProvider. Each of the classes provides
        // the data for one of the wizard pages.

        protected UserControl m_mainContentPanel = null;

        /// <summary>
        /// Null means no navigation link is shown for this page.
        /// </summary>
        private string m_navigationPanelName = null;

        private Boolean m_isSetupTask = false;

        // for setup tasks, this array stores successful completion status (true = complete, false incomplete).
        private Boolean[] m_isTaskComplete = new Boolean[3];

        /// <summary>
        /// Defaults leave a page unnumbered, not a setup task and not the first page until a
        /// derived class sets them.
        /// </summary>
        private Boolean m_isNumbered = false;

        private bool m_isFirstPage = false;

        // for status screen type navigation links, store descriptive status text here
        private String m_StatusString = null;


        /// <summary>
        /// Execute some extra actions when wizard begins displaying content page
        /// </summary>
        /// <returns>True if next can be enabled, false otherwise</returns>
        public virtual bool OnSetActive()
        {
            // Default lets Next be enabled as soon as the page is shown.
            return true;
        }

        /// <summary>
        /// Used to wire up events in the user control
        /// </summary>
        public virtual bool OnShowContent(UserControl content)
        { return true; }


        /// <summary>
        /// Called when the wizard attempts to move away from current page
        /// </summary>
        /// <returns>True if wizard should continue, false otherwise</returns>
        public virtual bool OnKillActive()
        {
            // Default never blocks leaving the page; override and return false to hold the user
            // here.
            return true;
        }

        /// <summary>
        /// Called when Next button is pushed on last page of wizard and next
        /// will no longer apply. This is commonly used to close the wizard
        /// </summary>
        /// <returns>True if wizard should continue, false otherwise</returns>
        public virtual bool OnNext()
        {
            return true;
        }

        /// <summary>
        /// Called when Back button is clicked on first page of wizard and back
        /// will no longer apply.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnBack()
        {
            return true;
        }
        /// <summary>
        /// Called when Skip button is clicked on first page of wizard and skip
        /// will no longer apply.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnSkip()
        {
            return true;
        }


        /// <summary>
        /// Called when the wizard has been canceled by the user
        /// </summary>
        public virtual void OnCancel()
        {


        }

        /// <summary>
        /// Called when the wizard is closing
        /// </summary>
        /// <returns>true if wizard app should continue closing, false otherwise</returns>
        public virtual bool OnQueryClose()
        {
            // Default never vetoes closing the wizard.
            return true;
        }


        /// <summary>
        /// Called when content is about to added to the
        /// WelcomeContentText list
        /// </summary>
        /// <returns>True if this content should be added, false otherwise</returns>
        public virtual bool IsContentApplicable()
        {
            // Default includes every page; override to drop a page from the list under some
            // condition.
            return true;
        }

        /// <summary>
        /// Returns the height of the wizard header. Content providers can
        /// override it to supply their own height.
        /// </summary>
        /// <returns></returns>
        public virtual double GetBannerHeight()
        {
            // Default header height used when a page does not override it.
            return 150;
        }


        /// <summary>
        /// Descriptive status text for status screen type navigation links.
        /// </summary>
        public String StatusString
        {
            get { return m_StatusString; }
            set { m_StatusString = value; }
        }

        /// <summary>
        /// main content for the page
        /// </summary>
        public UserControl Content
        {
            get { return m_mainContentPanel; }
            set { m_mainContentPanel = value; }
        }


        /// <summary>
        ///  used for the navigation links on the left side of the wizard, set to 'null' if you do not want to have a link
        /// for this page.
        /// </summary>
        public String NavigationName
        {
            get { return m_navigationPanelName; }
            set { m_navigationPanelName = value; }
        }

        /// <summary>
        /// Set to true if page is a task that must be completed (red-X when incomplete)
        /// </summary>
        public Boolean SetupTask
        {
            get { return m_isSetupTask; }
            set { m_isSetupTask = value; }
        }

        /// <summary>
        /// Set to true if page will be numbered in the work flow list (1.) or (2.) etc
        /// </summary>
        public Boolean Numbered
        {
            get { return m_isNumbered; }
            set { m_isNumbered = value; }
        }

        /// <summary>
        /// For setup tasks, whether the user has performed that task or not.
        /// </summary>
        public Boolean[] TaskCompleted
        {
            // The same array instance is returned, so callers writing elements change this page's
            // completion state directly; the default holds three entries, all false.
            get { return m_isTaskComplete; }
            // A replacement array may have any length, and null is not rejected, so readers should
            // check before indexing.
            set { m_isTaskComplete = value; }
        }


        public bool FirstPage
        {
            get { return m_isFirstPage; }
            set { m_isFirstPage = value; }
        }

        /// <summary>
        /// Derived pages call this when their state changes, for example once all required fields
        /// are filled, so the wizard can re-evaluate navigation.
        /// </summary>
        protected virtual void OnContentChanged(EventArgs args)
        {
            // Skipping the raise when no handler is attached avoids a NullReferenceException on
            // pages nobody is listening to.
            if (ContentChanged != null)
                ContentChanged(this, args);
        }

        private static ApplicationLogger.ApplicationLogger m_logger = null;

        static ContentProvider()
        {
            // The logger is built once per process when ContentProvider is first touched, so every
            // page shares it; the registry path and log folder are read only then, and later
            // changes take effect only after restart.
            m_logger = new ApplicationLogger.ApplicationLogger(GlobalValues.LoggingRegistryPath, GlobalValues.LogDir);
        }

        public ApplicationLogger.ApplicationLogger Logger
        {
            get
            {
                return m_logger;
            }
        }
    }
}
