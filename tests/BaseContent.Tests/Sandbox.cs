using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The send threads, the request file, the log and the registry are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BaseContent.Tests
{
    /// <summary>
    /// Runs a test's steps in a fresh AppDomain, as a new process of the wizard would, so that
    /// DataCollection reads its once-per-process registry flags anew. The registry is Mono's
    /// store in a folder of this run's own.
    /// </summary>
    internal static class Sandbox
    {
        public const String WelcomeKey = @"Wow6432Node\SOFTWARE\Evritra\EvritraWelcome";
        public const String MachineInfoKey = @"SOFTWARE\Evritra\MachineInfo";
        public const String LoggingKey = @"software\evritra\EvritraWelcome";

        static Sandbox()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
                Path.Combine(Path.GetTempPath(), "BaseContent.Tests.registry." + Process.GetCurrentProcess().Id));
        }

        public static String RequestFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomerFeedback", "Evritra.TVT.CustomerFeedback.OmnitureSiteCatalyst.xml"); }
        }

        public static String LogFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(GlobalValues).Assembly.Location), "Logs", "Application.log"); }
        }

        /// <summary>
        /// Clears the request file and the log, then runs steps in a fresh AppDomain, where
        /// Argument returns argument.
        /// </summary>
        public static void Run(CrossAppDomainDelegate steps, Object argument = null)
        {
            File.Delete(RequestFile);
            File.Delete(LogFile);
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("argument", argument);
                domain.DoCallBack(steps);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public static Object Argument
        {
            get { return AppDomain.CurrentDomain.GetData("argument"); }
        }

        /// <summary>
        /// Sets a value under HKEY_LOCAL_MACHINE, or deletes it where value is null.
        /// </summary>
        public static void SetValue(String key, String name, Object value)
        {
            using (RegistryKey opened = Registry.LocalMachine.CreateSubKey(key))
            {
                if (value == null)
                    opened.DeleteValue(name, false);
                else
                    opened.SetValue(name, value);
            }
        }

        /// <summary>
        /// Marks the EULA valid, selects production and turns the application log on.
        /// </summary>
        public static void SetConsentedMachine()
        {
            SetValue(WelcomeKey, "EULAValid", 1);
            SetValue(WelcomeKey, "LogToDevelopmentServer", null);
            SetValue(LoggingKey, "LoggingMode", 1);
        }

        /// <summary>
        /// Waits until file holds count lines, then returns them; fails after ten seconds.
        /// </summary>
        public static String[] WaitForLines(String file, int count)
        {
            Stopwatch watch = Stopwatch.StartNew();
            String[] lines = ReadLines(file);
            while (lines.Length < count && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(20);
                lines = ReadLines(file);
            }
            return lines;
        }

        /// <summary>
        /// Reads file while send threads may append to it: both sides share reading and writing.
        /// </summary>
        public static String[] ReadLines(String file)
        {
            if (!File.Exists(file))
                return new String[0];
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
