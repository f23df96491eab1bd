namespace BaseContent
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using ApplicationLogger;
    using Evritra.TVT.CustomerFeedback.Manager;

    //***************************************************************  
    //* DataCollection  
    //* This Class is used to record Consumer Analytics Data
    //***************************************************************  
    public sealed class DataCollection
    {
        ////////////////////////////////////////////////////////////////
        // CONSTANTS
        ////////////////////////////////////////////////////////////////
        /// <summary>
        /// Url of the development server
        /// </summary>
        private const String TEST_SERVER_URL = "http://analytics.example/b/ss//6";

        /// <summary>
        /// Report Suite Name for the Development Server
        /// </summary>
        private const String TEST_REPORT_SUITE = "<dev-report-suite-id>";

        /// <summary>
        /// Url of the production server
        /// </summary>
        private const String PRODUCTION_SERVER_URL = "http://analytics.example/b/ss//6";

        /// <summary>
        /// Report Suite Name for the Production Sevrer
        /// </summary>
        private const String PRODUCTION_REPORT_SUITE = "<prod-report-suite-id>";

        /// <summary>
        /// Application name
        /// </summary>
        private const String APP_NAME = "lenovowelcome";

        /// <summary>
        /// Assembly of the Consumer Dlls
        /// </summary>
        private const String CONSUMER_ASSEMBLY = "Evritra.TVT.CustomerFeedback.OmnitureSiteCatalyst";

        /// <summary>
        /// SC Xml version
        /// </summary>
        private const String SC_XML_VER = "1.0";

        /// <summary>
        /// String used to retrieve the MT data
        /// </summary>
        private const String MachineInfoRegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Evritra\\MachineInfo";

        /// <summary>
        /// The System Type Registry Vlaue used to determine laptop or desktop
        /// </summary>
        private const String SystemTypeValue = "Type";

        /// <summary>
        /// The System Model Registry Value used to determine X1, Thinkpad, etc.
        /// </summary>
        private const String SystemModelValue = "MTM";

        /// <summary>
        /// The name of the Laptop Machine Type
        /// </summary>
        private const String LaptopName = "Laptop";

        /// <summary>
        /// The name of the Desktop Machine Type
        /// </summary>
        private const String DesktopName = "Desktop";

        /// <summary>
        /// The value of Laptop in the registry
        /// </summary>
        private const int LaptopValue = 0;

        /// <summary>
        /// The value of Desktop in the registry
        /// </summary>
        private const int DesktopValue = 1;

        /// <summary>
        /// Registry value used to determine if we should use developer or production server
        /// </summary>
        private const String LogToDevelopmentServer = "LogToDevelopmentServer";

        /// <summary>
        ///  Registry value used to determine if the user has poorly or validly accepted the Eula
        /// </summary>
        private const String EulaValidValue = "EULAValid";

        /// <summary>
        /// Workaround value for the OC powershell scripts
        /// </summary>
        private const String EvritraWelcomeKey = "HKEY_LOCAL_MACHINE\\Wow6432Node\\SOFTWARE\\Evritra\\EvritraWelcome";

        /// <summary>
        /// Key of the events entry
        /// </summary>
        private const String events = "events";

        /// <summary>
        /// Keys of the eVar entries
        /// </summary>
        private const String eVar1 = "eVar1";
        private const String eVar2 = "eVar2";
        private const String eVar3 = "eVar3";
        private const String eVar4 = "eVar4";

        /// <summary>
        /// Event names
        /// </summary>
        private const String event1 = "event1";
        private const String event2 = "event2";
        private const String event3 = "event3";
        private const String event4 = "event4";
        private const String event5 = "event5";
        private const String event6 = "event6";
        private const String event7 = "event7";
        private const String event8 = "event8";
        private const String event9 = "event9";
        private const String event10 = "event10";
        private const String event11 = "event11";
        private const String event12 = "event12";
        private const String event13 = "event13";
        private const String event14 = "event14";
        private const String event15 = "event15";
        private const String event16 = "event16";

        ////////////////////////////////////////////////////////////////
        // GLOBALS
        ////////////////////////////////////////////////////////////////
        /// <summary>
        /// Cached value of EulaValid
        /// </summary>
        private static bool? _EulaValid;

        /// <summary>
        /// Cached value of LogToDevelopmentServer
        /// </summary>
        private static bool? _LogToDevelopmentServer;

        /// <summary>
        /// This value is used to opt in or out of data collection.
        /// </summary>
        private static bool _DataCollectionEnabled = false;

        ////////////////////////////////////////////////////////////////
        // PROPERTIES
        ////////////////////////////////////////////////////////////////
        /// <summary>
        /// Flag used to determine if we will log to development or production
        /// By retrieving the registry value once (and only once) using LogToDevelopmentServer
        /// We increase efficiency by not retrieving the value everytime
        /// </summary>
        private static bool LogDataToDevelopmentServer
        {
            get
            {
                bool value = false;

                //Use cached _LogToDevelopmentServer value if up to date
                //Else retrieve the registry value
                if (_LogToDevelopmentServer != null && _LogToDevelopmentServer.HasValue)
                {
                    value = _LogToDevelopmentServer.Value;
                }
                else
                {
                    // The default 0 is returned when the value is absent, which leaves production
                    // selected. A null result means the key itself is missing.
                    object logToServer = Registry.GetValue(EvritraWelcomeKey, LogToDevelopmentServer, 0);

                    if (null != logToServer)
                    {
                        // The unboxing cast requires a DWORD. Any other registry type throws
                        // InvalidCastException, which reaches the catch in SafeLogEvent, and that
                        // event is dropped without caching.
                        int loggingValue = (int)logToServer;
                        // Only a stored 1 selects the development server; 0 or any other number
                        // selects production.
                        value = (loggingValue == DesktopValue);
                    }
                    // A missing key is cached as false too, so the registry is not read again for
                    // this process.
                    _LogToDevelopmentServer = value;
                }
                return value;
            }
        }

        /// <summary>
        /// Flag used to determine if we are logging data
        /// If a value has not yet been set
        /// We set the value to true by default
        /// Should be set to either true or false explicitly
        /// </summary>
        public static bool DataCollectionEnabled
        {
            // Plain static field with no locking. A bool write is atomic, but a worker thread may
            // read the value from just before a concurrent change.
            get { return _DataCollectionEnabled; }
            set { _DataCollectionEnabled = value; }
        }

        /// <summary>
        /// Flag used to determine if we will log at all
        /// By retrieving the registry value once (and only once) using EulaValid
        /// We increase efficiency by not retrieving the value everytime
        /// </summary>
        private static bool EulaValid
        {
            get
            {
                bool value = false;

                //Determine if the EULA has been marked valid
                //Use cached value if up to date
                //Else retrieve the registry value
                if (_EulaValid != null && _EulaValid.HasValue)
                {
                    value = _EulaValid.Value;
                }
                else
                {
                    // A non-DWORD value throws here as well, and the exception is handled by the
                    // caller's catch.
                    object eulaValid = Registry.GetValue(EvritraWelcomeKey, EulaValidValue, 0);

                    if (null != eulaValid)
                    {
                        int eulaValidValue = (int)eulaValid;
                        value = (eulaValidValue == DesktopValue);
                    }
                    _EulaValid = value;
                }
                return value;
            }
        }

        ////////////////////////////////////////////////////////////////
        // METHODS
        ////////////////////////////////////////////////////////////////  
        #region Public Methods
        static DataCollection()
        {
            // Collection starts enabled as soon as the type is first touched. Callers opt out by
            // setting DataCollectionEnabled to false, which affects every event whose thread has
            // not yet passed the check in SafeLogEvent.
            DataCollectionEnabled = true;
        }
        /// <summary>
        /// Method used to log anti-virus do not protect me
        /// </summary>
        public static void LogAntiVirusDoNotProtectMe()
        {
            // Each public method catches its own exceptions, so a logging failure never reaches
            // the UI caller.
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                // Each public method sends exactly one event key and nothing else. The
                // page-specific meaning lives only in which eventN each method uses, so changing a
                // mapping changes the reported data.
                eventData[events] = event1;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method used to log anti-virus agree and protect
        /// </summary>
        public static void LogAntiVirusAgreeAndProtect()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event2;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method use to log agree and protect via Evritra Security
        /// Related to Green Policy
        /// </summary>
        public static void LogAntiVirusAgreeAndProtectPolicy()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                // event7 marks the policy variant of agree and protect, kept apart from event2.
                eventData[events] = event7;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log pop-up continue to Evritra Security
        /// </summary>
        public static void LogAntiVirusPopupContinue()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event8;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log starting microsoft office installation
        /// </summary>
        public static void LogMsOfficeStart()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event3;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log microsoft learn more click
        /// </summary>
        public static void LogMsLearnMore()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event9;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log microsoft already installed
        /// Same as microsoft learn more but different page
        /// </summary>
        public static void LogMsAlreadyInstalled()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                // event10 is the already-installed page, counted separately from learn more
                // (event9).
                eventData[events] = event10;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log sugarsync install click
        /// </summary>
        public static void LogSugarSyncClick()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event4;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log sugarsync skip click
        /// </summary>
        public static void LogSugarSyncNoThanks()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event11;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log get started click
        /// </summary>
        public static void LogGetStartedClick()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event5;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log learn more click
        /// </summary>
        public static void LogLearnMoreClick()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event6;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log next button on security page
        /// </summary>
        public static void LogNextButtonSecurity()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event12;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log next button on microsoft page
        /// </summary>
        public static void LogNextButtonMS()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event13;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log next button on sugarsync page
        /// </summary>
        public static void LogNextButtonSugarsync()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event14;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log next button on wwan page
        /// </summary>
        public static void LogNextButtonWWAN()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event15;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method to log next button on thank you page
        /// </summary>
        public static void LogNextButtonThankyou()
        {
            try
            {
                Dictionary<String, String> eventData = new Dictionary<String, String>();
                eventData[events] = event16;
                SafeLogThread(eventData);
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }
        #endregion

        #region Non-Public Methods
        /// <summary>
        /// Spawn a thread to handle the safe logging
        /// </summary>
        /// <param name="eventData">Hashtable of event data to log</param>
        private static void SafeLogThread(Dictionary<String, String> eventData)
        {
            // The catch covers only thread creation and start. Failures while logging are caught
            // inside SafeLogEvent on the worker thread.
            try
            {
                // The delegate captures the caller's dictionary, and LogEvent adds the eVar,
                // visitor and server entries to that same instance on the worker thread. Each
                // public method builds a new dictionary per call, so no instance is shared between
                // threads; a caller that reused one would race with this thread.
                ThreadStart safeLogEvents_ThreadStart = new ThreadStart(delegate { SafeLogEvent(eventData); });

                Thread safeLogEvents_Thread = new Thread(safeLogEvents_ThreadStart);
                // A new Thread is a foreground thread by default, so the process stays alive until
                // the send completes or fails. Each event gets its own thread, and there is no
                // ordering between events sent in quick succession.
                safeLogEvents_Thread.Start();
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Log an event 
        /// Safely
        /// First check to see if the registry has marked the eula valid
        /// and if data collection is enabled
        /// </summary>
        /// <param name="eventData">Event data to log</param>
        private static void SafeLogEvent(Dictionary<String, String> eventData)
        {
            try
            {
                // The EULA flag is read first and cached for the process, so a registry change
                // made after the first event is not seen until restart. The enabled flag is read
                // here on the worker thread, so a change made after the call but before this
                // thread runs still decides whether the event is sent.
                if (EulaValid && DataCollectionEnabled)
                {
                    LogEvent(eventData);
                }
            }
            catch (Exception exc)
            {
                Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
            }
        }

        /// <summary>
        /// Method used to retrieve the machine type.
        /// Retrieve the 1st value from the registry and 
        /// use this to determine if we are running on a
        /// laptop or desktpo
        /// </summary>
        /// <returns>Laptop or Desktop</returns>
        private static String RetrieveMachineType()
        {
            // Laptop is the fallback when the key or value is missing, empty, not a string, or
            // cannot be parsed.
            String returnValue = LaptopName;

            // GetValue returns null when the key does not exist and the supplied "" when only the
            // value is absent, so both the null check and the empty check are needed.
            object rawMachineType = Registry.GetValue(MachineInfoRegKey, SystemTypeValue, "");

            if (null != rawMachineType)
            {
                String machineTypeAsString = rawMachineType as String;

                if (!String.IsNullOrEmpty(machineTypeAsString))
                {
                    // Only the first character decides the type. For example, "0..." gives Laptop
                    // and "1..." or "7..." gives Desktop, because every digit other than 0 maps to
                    // Desktop. A non-digit first character makes Convert throw, and the default
                    // Laptop is kept.
                    machineTypeAsString = machineTypeAsString.Substring(0, 1);
                    try
                    {
                        int machineTypevalue = Convert.ToInt32(machineTypeAsString);
                        if (machineTypevalue == LaptopValue)
                        {
                            returnValue = LaptopName;
                        }
                        else
                        {
                            returnValue = DesktopName;
                        }
                    }
                    catch (Exception exc)
                    {
                        Logging.LogExceptionBadMsg(exc.Source, exc.TargetSite.ToString(), exc.Message);
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Method used to retrieve the machine series
        /// Retrieve the model value from the registry and 
        /// use this to determine which Series of Machine
        /// we are running on.
        /// For Ex. T, X, W
        /// </summary>
        /// <returns>The machine model</returns>
        private static String RetrieveMachineSeries()
        {
            String returnValue = "";

            // A missing value gives "", and a missing key gives null, which then leaves "" in
            // place.
            object rawMachineSeries = Registry.GetValue(MachineInfoRegKey, SystemModelValue, "");

            if (null != rawMachineSeries)
            {
                // A value stored as a non-string type (for example a DWORD) makes "as" yield null,
                // so the caller may get null rather than "".
                returnValue = rawMachineSeries as String;
            }
            return returnValue;
        }

        /// <summary>
        /// Method used to retrieve the country
        /// from the current UI culture
        /// </summary>
        /// <returns>The country code</returns>
        private static String RetrieveCountry()
        {
            String returnValue = "";
            // The UI culture is used, not the regional format culture, so the country follows the
            // display language.
            CultureInfo clinfo = CultureInfo.CurrentUICulture;

            if (clinfo != null && !String.IsNullOrEmpty(clinfo.Name))
            {
                // A specific name such as "en-US", "fil-PH" or "sr-Latn-RS" yields its region
                // ("US", "PH", "RS"). A neutral name such as "de" is returned whole, so eVar1 can
                // hold a language code instead of a country.
                if (!clinfo.IsNeutralCulture)
                {
                    returnValue = new RegionInfo(clinfo.Name).TwoLetterISORegionName;
                }
                else
                {
                    returnValue = clinfo.Name;
                }
            }

            return returnValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LogEvent(Dictionary<String, String> eventData)
        {
            // Fill up the static eVAR data
            String country = RetrieveCountry();
            // Machine type and series are read from the registry on every event, unlike the two
            // cached flags.
            String machineType = RetrieveMachineType();
            String machineSeries = RetrieveMachineSeries();
            // The eVar entries overwrite any same-named keys the caller put in the dictionary.
            eventData[eVar1] = country;
            eventData[eVar2] = machineType;
            eventData[eVar3] = machineSeries;
            // MachineId and UserId are read when the event is sent, not when it was raised.
            eventData[eVar4] = CustomerFeedbackManager.MachineId;
            //add user id

            eventData["visitorID"] = CustomerFeedbackManager.UserId;

            // Fill up the rest of the static data
            if (LogDataToDevelopmentServer)
            {
                eventData["reportSuiteID"] = TEST_REPORT_SUITE;
                eventData["serverUrl"] = TEST_SERVER_URL;
            }
            else
            {
                eventData["reportSuiteID"] = PRODUCTION_REPORT_SUITE;
                eventData["serverUrl"] = PRODUCTION_SERVER_URL;
            }
            eventData["sc_xml_ver"] = SC_XML_VER;
            eventData["pageName"] = APP_NAME;
            // The "o" format gives a round-trip ISO 8601 local time with its UTC offset, for
            // example 2000-01-02T03:04:05.0000000+01:00. The invariant culture keeps the digits
            // and separators independent of the user's locale.
            eventData["timestamp"] = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);

            // The assembly name tells the feedback manager which consumer handles the dictionary,
            // so the key names above must match what that consumer expects.
            CustomerFeedbackManager.LogEvent(CONSUMER_ASSEMBLY, eventData);
        }
        #endregion
    }
}
