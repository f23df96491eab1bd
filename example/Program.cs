using BaseContent;

namespace BaseContentExample
{
    /// <summary>
    /// A wizard's part of BaseContent: the shared logger, then two analytics events.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Made as ContentProvider's static constructor makes it; ContentProvider itself
            // needs WPF, which Mono lacks.
            new ApplicationLogger.ApplicationLogger(GlobalValues.LoggingRegistryPath, GlobalValues.LogDir);

            DataCollection.LogGetStartedClick();
            DataCollection.LogNextButtonThankyou();
            // The send threads are foreground threads: the process ends when they end.
        }
    }
}
