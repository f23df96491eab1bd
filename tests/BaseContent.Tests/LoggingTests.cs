/*
 * Checks what reaches the application log when a send fails, using a string LogToDevelopmentServer
 * to make DataCollection throw.
 */
using System;
using System.Threading;
using Xunit;

namespace BaseContent.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void FailureWhileSendingReachesOnlyTheLogAsOneLine()
        {
            Sandbox.Run(() =>
            {
                Sandbox.SetConsentedMachine();
                // A string where DataCollection expects a DWORD makes its cast throw.
                Sandbox.SetValue(Sandbox.WelcomeKey, "LogToDevelopmentServer", "1");
                // Made after the registry values are set, since the logger reads its mode only in
                // its constructor.
                new ApplicationLogger.ApplicationLogger(GlobalValues.LoggingRegistryPath, GlobalValues.LogDir);
                DataCollection.LogSugarSyncClick();
                Sandbox.WaitForLines(Sandbox.LogFile, 1);
            });

            // Exactly one line, ending with a tab and the InvalidCastException message, since
            // Logging joins its fields with tabs.
            Assert.EndsWith("\t" + new InvalidCastException().Message, Assert.Single(Sandbox.ReadLines(Sandbox.LogFile)));
            Assert.Empty(Sandbox.ReadLines(Sandbox.RequestFile));
        }

        [Fact]
        public void LoggingModeZeroWritesNothing()
        {
            Sandbox.Run(() =>
            {
                Sandbox.SetConsentedMachine();
                Sandbox.SetValue(Sandbox.WelcomeKey, "LogToDevelopmentServer", "1");
                // Mode 0 replaces the 1 that SetConsentedMachine stored, so the logger made next
                // is off and the failure leaves no log file.
                Sandbox.SetValue(Sandbox.LoggingKey, "LoggingMode", 0);
                new ApplicationLogger.ApplicationLogger(GlobalValues.LoggingRegistryPath, GlobalValues.LogDir);
                DataCollection.LogSugarSyncClick();
                Thread.Sleep(1000);
            });

            Assert.Empty(Sandbox.ReadLines(Sandbox.LogFile));
        }
    }
}
