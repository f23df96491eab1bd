/*
 * Calls DataCollection's public Log methods inside Sandbox's fresh AppDomains and checks the
 * requests that land one per line in the request file, which Request parses back into
 * name-to-value maps. Each test first marks the machine consented, then changes one registry
 * value, the UI culture or the enabled flag. Tests that expect a request wait for its line; tests
 * that expect none sleep a second, then check that the file is empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Evritra.TVT.CustomerFeedback.Manager;
using Xunit;

namespace BaseContent.Tests
{
    public class DataCollectionTests
    {
        /// <summary>
        /// The public Log methods; the method at index i sends event(i + 1).
        /// </summary>
        private static readonly String[] MethodsInEventOrder =
        {
            "LogAntiVirusDoNotProtectMe", "LogAntiVirusAgreeAndProtect", "LogMsOfficeStart", "LogSugarSyncClick",
            "LogGetStartedClick", "LogLearnMoreClick", "LogAntiVirusAgreeAndProtectPolicy", "LogAntiVirusPopupContinue",
            "LogMsLearnMore", "LogMsAlreadyInstalled", "LogSugarSyncNoThanks", "LogNextButtonSecurity",
            "LogNextButtonMS", "LogNextButtonSugarsync", "LogNextButtonWWAN", "LogNextButtonThankyou",
        };

        /// <summary>
        /// UI culture and MachineInfo Type of each request, with the eVar1 and eVar2 they give.
        /// </summary>
        private static readonly String[][] MachineCases =
        {
            new[] { "de-DE", "0ABC", "DE", "Laptop" },
            new[] { "de", "7ABC", "de", "Desktop" },
            new[] { "sr-Latn-RS", "0ABC", "RS", "Laptop" },
            new[] { "en-US", "X1", "US", "Laptop" },
            new[] { "en-US", null, "US", "Laptop" },
        };

        private static Dictionary<String, String> Request(String line)
        {
            // Each child element of the request becomes one entry keyed by its local name; a
            // repeated element name would make ToDictionary throw.
            return XElement.Parse(line).Elements().ToDictionary(element => element.Name.LocalName, element => element.Value);
        }

        [Fact]
        public void EveryLogMethodSendsOneEventOfItsOwn()
        {
            Sandbox.Run(() =>
            {
                Sandbox.SetConsentedMachine();
                for (int i = 0; i < MethodsInEventOrder.Length; i++)
                {
                    typeof(DataCollection).GetMethod(MethodsInEventOrder[i]).Invoke(null, null);
                    // Waiting for this line before the next call keeps the file in call order,
                    // which the event check at the end depends on.
                    Sandbox.WaitForLines(Sandbox.RequestFile, i + 1);
                }
            });

            String[] publicLogMethods = typeof(DataCollection).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(method => method.Name.StartsWith("Log")).Select(method => method.Name).ToArray();
            // Compared as sorted lists, so a public Log method added to DataCollection but not to
            // the array, or one removed from it, fails the test.
            Assert.Equal(publicLogMethods.OrderBy(name => name), MethodsInEventOrder.OrderBy(name => name));
            // Line i must carry event(i + 1): LogAntiVirusDoNotProtectMe gives event1 and
            // LogNextButtonThankyou gives event16.
            Assert.Equal(Enumerable.Range(1, 16).Select(n => "event" + n),
                Sandbox.ReadLines(Sandbox.RequestFile).Select(line => Request(line)["events"]));
        }

        [Fact]
        public void RequestCarriesCultureMachineAndServerData()
        {
            Sandbox.Run(() =>
            {
                Sandbox.SetConsentedMachine();
                Sandbox.SetValue(Sandbox.MachineInfoKey, "MTM", "20XW0001");
                for (int i = 0; i < MachineCases.Length; i++)
                {
                    // Set as the default for new threads in the fresh domain, not only for this
                    // thread, so that a send thread started by the call sees it.
                    CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(MachineCases[i][0]);
                    // The last case passes null, which makes SetValue delete Type, so that request
                    // is built with no Type value.
                    Sandbox.SetValue(Sandbox.MachineInfoKey, "Type", MachineCases[i][1]);
                    DataCollection.LogGetStartedClick();
                    Sandbox.WaitForLines(Sandbox.RequestFile, i + 1);
                }
            });

            Dictionary<String, String>[] requests = Sandbox.ReadLines(Sandbox.RequestFile).Select(Request).ToArray();
            // Each case expects its own pair, in order: de-DE with Type 0ABC gives "DE Laptop",
            // and de with 7ABC gives "de Desktop".
            Assert.Equal(MachineCases.Select(c => c[2] + " " + c[3]), requests.Select(r => r["eVar1"] + " " + r["eVar2"]));
            Dictionary<String, String> request = requests[0];
            Assert.Equal("event5", request["events"]);
            Assert.Equal("20XW0001", request["eVar3"]);
            Assert.Equal(CustomerFeedbackManager.MachineId, request["eVar4"]);
            Assert.Equal(CustomerFeedbackManager.UserId, request["visitorID"]);
            Assert.Equal("<prod-report-suite-id>", request["reportSuiteID"]);
            Assert.Equal("http://analytics.example/b/ss//6", request["serverUrl"]);
            Assert.Equal("1.0", request["sc_xml_ver"]);
            Assert.NotEmpty(request["pageName"]);
            // The timestamp must parse in round-trip format and lie between one minute ago and
            // now, so a time in the future fails too.
            DateTimeOffset sent = DateTimeOffset.ParseExact(request["timestamp"], "o", CultureInfo.InvariantCulture);
            Assert.InRange(DateTimeOffset.Now - sent, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Only 1 selects the development suite; 2 is expected to give production, as an absent
        /// value does.
        /// </summary>
        [Theory]
        [InlineData(1, "<dev-report-suite-id>")]
        [InlineData(2, "<prod-report-suite-id>")]
        public void LogToDevelopmentServerOneSelectsTheDevelopmentReportSuite(int logToDevelopmentServer, String reportSuite)
        {
            // The steps run in another AppDomain, so the theory value reaches them through Run's
            // argument and Sandbox.Argument rather than a captured variable.
            Sandbox.Run(() =>
            {
                Sandbox.SetConsentedMachine();
                Sandbox.SetValue(Sandbox.WelcomeKey, "LogToDevelopmentServer", Sandbox.Argument);
                DataCollection.LogLearnMoreClick();
                Sandbox.WaitForLines(Sandbox.RequestFile, 1);
            }, logToDevelopmentServer);

            Assert.Equal(reportSuite, Request(Sandbox.ReadLines(Sandbox.RequestFile).Single())["reportSuiteID"]);
        }

        [Theory]
        [InlineData(null)]
        [InlineData(0)]
        public void NothingIsSentUnlessTheEulaIsMarkedValid(Object eulaValid)
        {
            Sandbox.Run(() =>
            {
                Sandbox.SetConsentedMachine();
                // null deletes EULAValid and 0 stores a zero; in neither case may a request
                // appear.
                Sandbox.SetValue(Sandbox.WelcomeKey, "EULAValid", Sandbox.Argument);
                DataCollection.LogMsOfficeStart();
                // With no line to wait for, a fixed pause gives any send thread time to write
                // before the empty check.
                Thread.Sleep(1000);
            }, eulaValid);

            Assert.Empty(Sandbox.ReadLines(Sandbox.RequestFile));
        }

        [Fact]
        public void NothingIsSentWhileDataCollectionIsDisabled()
        {
            Sandbox.Run(() =>
            {
                Sandbox.SetConsentedMachine();
                // Set in the fresh domain after the consent values, so the flag is off only for
                // this test's call.
                DataCollection.DataCollectionEnabled = false;
                DataCollection.LogMsOfficeStart();
                Thread.Sleep(1000);
            });

            Assert.Empty(Sandbox.ReadLines(Sandbox.RequestFile));
        }
    }
}
