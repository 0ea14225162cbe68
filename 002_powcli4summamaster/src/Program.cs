/*
 * Performs one transfer of a remote site's pcg configuration over TCP, either saving it to a file
 * or sending a file's contents back to the site. Main1 checks the arguments and prints a banner,
 * then clamps the response delay and creates a one-second timer and the TCP site objects. It then
 * validates the endpoint, password and file name, connects, collects the site's config array, and
 * runs the /getpcg or /savepcg branch. Results pass through the static errorlevel field. The code
 * reads it after each helper call, and only writes its own generic code while errorlevel is still
 * 0, so a more specific code already stored there is kept. The timer handler shares generalStatus
 * with the rest of the program and prints progress marks from it. The timer and TCP objects are
 * released at the end of Main1 or in its catch block.
 */
#region Using directives
    using System;
    using System.IO;              // include File class
    using System.Text;            // include StringBuilder class
    using System.Reflection;      // include Assembly class
    using rensalix;
#endregion

namespace powcli
{
    class Program
    {
        //
        // ================================= Enumerations ================================
        internal enum enGeneralStatus : int
        {
            /// <summary>
            /// The values count up from 0. In the timer handler only OPENING_TCP_CONNECTION,
            /// COLLECTING_DATA and PROCESSING_DATA print anything.
            /// </summary>
            UNDEFINED = 0,
            OPENING_TCP_CONNECTION,
            COLLECTING_DATA,
            PROCESSING_DATA,
            WAIT_FOR_KEY_ENTRY
        }

        // ============================= Module-Level Variables ==========================
        //
        internal static enGeneralStatus generalStatus;
        /// <summary>
        /// When true, Main1 prints "Processing " and one final result line, and skips its own
        /// per-error messages.
        /// </summary>
        internal static bool suppressProgressReport;
        /// <summary>
        /// Holds the run's result code, with 0 meaning success. Main1 returns it, and
        /// clsStartup.Main passes it on as the process exit code.
        /// </summary>
        internal static int errorlevel;
        /// <summary>
        /// Read here only to print the failure reported by ParseArgs when progress output is on.
        /// </summary>
        internal static string errorMessage;

        /// <summary>
        /// Counts every timer tick, including ticks the reentrancy guard skips. Main1 resets it to
        /// 0 at the start of each run.
        /// </summary>
        private static int cnt1sRunningTime;
        private static bool myLibTimer_OnInterval1sExpired_InProgress;  // iteration lock on timer expire
        private static int TCPresponseDelay;  // 3000 <= attr <= 5000
        /// <summary>
        /// Built on myLibTimer and released through DisposeAll before Main1 returns.
        /// </summary>
        private static TCP_Sites tcpSites;
        private static LibTimer myLibTimer;
        /// <summary>
        /// Created only after the endpoint, password and file name have all passed validation.
        /// </summary>
        private static MyOperations myOp;


/// <summary>
/// Runs the client tool with the given command-line options.
/// </summary>

        internal static int Main1(string[] args)
        {
        //
            int retcode;
            Assembly thisAssembly;
            string[] appName;
            System.Object[] AssemblyCopyright;
            System.Object[] AssemblyDescription;
            string appCopyright;
            string appDescription;
        //
            string[] ipep;
            string[] password;
            string[] file;
            string filename = "";
        //

            try {
                // An empty argument list returns code 2 before any timer or TCP object exists, so
                // nothing needs releasing.
                var n = args.Length;
                if (n == 0) {
                    Console.WriteLine("Error 2: No options specified");
                    Console.WriteLine("Use option /help or /? to display usage message");
                    errorlevel = 2;  // no options specified
                    return errorlevel;
                }
                //
                thisAssembly = Assembly.GetExecutingAssembly();
                // Assembly.FullName has the form "Name, Version=…, Culture=…, PublicKeyToken=…".
                // Splitting on commas gives the simple name in appName[0] and " Version=…" in
                // appName[1]. The whole array is later passed to MakeAndSavePcgFile.
                var fullName = thisAssembly.FullName;
                appName = fullName.Split(char.Parse(","));
                // 
                AssemblyCopyright = thisAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
                AssemblyDescription = thisAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true);
                // Both attributes are read at index 0. If either is missing, an
                // IndexOutOfRangeException lands in the catch block and gives code 101.
                appCopyright = ((AssemblyCopyrightAttribute)AssemblyCopyright[0]).Copyright.ToString();
                appDescription = ((AssemblyDescriptionAttribute)AssemblyDescription[0]).Description.ToString();
                //
                errorlevel = 0;
                cnt1sRunningTime = 0;
                myLibTimer_OnInterval1sExpired_InProgress = false;
                generalStatus = enGeneralStatus.UNDEFINED;
                //
                suppressProgressReport = MyFunctions.CheckForSuppressProgressReport(args);
                if (suppressProgressReport) {
                    Console.Write("Processing ");
                }
                else {
                    Console.WriteLine($"{appDescription} {appName[0]} [{appName[1].Trim()}]");
                    Console.WriteLine(appCopyright);
                }
                //
                var argv = MyFunctions.ParseArgs(args);
                if (errorlevel > 0) {
                    if (suppressProgressReport) {
                        Console.WriteLine($"\r\nFailed! Error {errorlevel}");
                    }
                    else {
                        Console.WriteLine($"Failed! Error {errorlevel}: {errorMessage}");
                    }
                    retcode = errorlevel;
                    return retcode;
                }
                // A parsed array with a single entry ends the run with the current errorlevel,
                // before any timer or TCP object is created.
                if (argv.Length == 1) {
                    retcode = errorlevel;
                    return retcode;
                }
                //
                TCPresponseDelay = Properties.Settings.Default.TCPresponseDelay;
                // The configured delay is clamped to the range 3000 to 5000 before it reaches
                // SetResponseDelay. For example, 2500 becomes 3000, 8000 becomes 5000, and 4000 is
                // unchanged.
                if (TCPresponseDelay < 3000) {
                    TCPresponseDelay = 3000;
                }
                else if (TCPresponseDelay > 5000) {
                    TCPresponseDelay = 5000;
                }
                //
                myLibTimer = new LibTimer();
                tcpSites = new TCP_Sites(1, myLibTimer);
                tcpSites.tcpIPportManager.SetResponseDelay(TCPresponseDelay);
                myLibTimer.OnInterval1sExpired += myLibTimer_OnInterval1sExpired;
                //
                ipep = argv[0].Split(Convert.ToChar("="));
                if (MyFunctions.ValidateIpEp(ipep[1])) {
                    password = argv[1].Split(Convert.ToChar("="));
                    if (MyFunctions.ValidatePassword(password[1])) {
                        file = argv[2].Split(Convert.ToChar("="));
                        // ParseFileName reports a bad name through errorlevel, which is checked on
                        // the next line. Because that check has no else branch, ParseFileName's
                        // own code becomes the result.
                        filename = MyFunctions.ParseFileName(file[1]);
                        if (errorlevel == 0) {
                            myOp = new MyOperations(tcpSites, myLibTimer);
                            // ConnectSite and GetConfigDataArray are tried in order; the config
                            // array is collected for both /getpcg and /savepcg. If either step
                            // fails, errorlevel becomes nonzero, and the check below skips the
                            // file operation.
                            if (!myOp.ConnectSite(ipep[1], password[1])) {
                                if (errorlevel == 0) {
                                    if (!suppressProgressReport) {
                                        Console.WriteLine($"\r\nError 8: Connecting to remote site '{ipep[1]}' failed!");
                                    }
                                    errorlevel = 8;  // connecting to remote site failed
                                }
                            }
                            else if (!myOp.GetConfigDataArray()) {
                                if (errorlevel == 0) {
                                    if (!suppressProgressReport) {
                                        Console.WriteLine("Error 7: Remote site config data collect failed!");
                                    }
                                    errorlevel = 7;  // collect config data array failed
                                }
                                // The site is disconnected only when currSiteKey holds a key.
                                if (myOp.currSiteKey != string.Empty) {  // break if only site connected is myself
                                    myOp.DisconnectSite();
                                }
                            }
                            // errorlevel is still 0 here only if the connection and the config
                            // collection both succeeded.
                            if (errorlevel == 0) {
                                // file[0] is the option name, the text before '=' in the third
                                // argument.
                                switch (file[0]) {
                                    case "/getpcg": {	// create and save pcg file
                                    //
                                        if (!myOp.MakeAndSavePcgFile(filename, appName)) {
                                            if (errorlevel == 0) {
                                                if (!suppressProgressReport) {
                                                    Console.WriteLine("Error 6: Create and save pcg file failed!");
                                                }
                                                errorlevel = 6;  // create and save pcg file failed
                                            }
                                        }
                                        else if (!suppressProgressReport) {
                                            Console.WriteLine("\r\nCreate and save pcg file complete");
                                        }
                                        if (myOp.currSiteKey != string.Empty) {  // break if only site connected is myself
                                            myOp.DisconnectSite();
                                        }
                                        break;
                                    //
                                    }  // end case
                                    case "/savepcg": {  // restore configuration from pcg file
                                        // A file that does not exist gives code 10 without any
                                        // parsing. Otherwise, the data is transmitted only after
                                        // ParseRefPcgFile has accepted the file.
                                        if (File.Exists(filename)) {
                                            if (myOp.ParseRefPcgFile(filename)) {
                                                if (myOp.TransmitConfigDataArray()) {
                                                    if (!suppressProgressReport) {
                                                        Console.WriteLine("\r\nTransmit configuration to remote site complete");
                                                    }
                                                }
                                                else if (errorlevel == 0) {
                                                    if (!suppressProgressReport) {
                                                        Console.WriteLine("Error 20: Transmit configuration to remote site failed!");
                                                    }
                                                    errorlevel = 20;  // transmit configuration to remote site failed
                                                }
                                            }
                                            else {
                                                if (errorlevel == 0) {
                                                    if (!suppressProgressReport) {
                                                        Console.WriteLine("Error 19: Invalid pcg file!");
                                                    }
                                                    errorlevel = 19;  // invalid pcg file
                                                }
                                            }
                                            if (myOp.currSiteKey != string.Empty) {  // break if only site connected is myself
                                                myOp.DisconnectSite();
                                            }
                                        }
                                        else {
                                            if (!suppressProgressReport) {
                                                Console.WriteLine($"Error 10: Invalid pcg file name: {filename}");
                                            }
                                            errorlevel = 10;  // invalid pcg file name
                                        }
                                        break;
                                    }  // end case
                                    // Any third option other than /getpcg or /savepcg reaches this
                                    // branch, which prints the full argument text.
                                    default: {
                                        if (!suppressProgressReport) {
                                            Console.WriteLine($"Error 3: Unrecognized option: {argv[2]}");
                                        }
                                        errorlevel = 3;  // unrecognized option
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else {
                        if (!suppressProgressReport) {
                            Console.WriteLine($"Error 13: Invalid password: {password[1]}");
                        }
                        errorlevel = 13;  // invalid password
                    }
                }
                else {
                    if (!suppressProgressReport) {
                        Console.WriteLine($"Error 5: Invalid remote endpoint: {ipep[1]}");
                    }
                    errorlevel = 5;  // invalid remote endpoint
                }
                //
                tcpSites.DisposeAll();
                tcpSites = null;
                //
                if (suppressProgressReport) {
                    if (errorlevel > 0) {
                        Console.WriteLine($"\r\nFailed! Error {errorlevel}");
                    }
                    else {
                        Console.WriteLine("\r\nOperation complete");
                    }
                }
                // The handler is unsubscribed before the timer is released.
                myLibTimer.OnInterval1sExpired -= myLibTimer_OnInterval1sExpired;
                myLibTimer.DisposeAll();
                myLibTimer = null;
                retcode = errorlevel;
            }
            catch (Exception ex) {
                Console.WriteLine("Error 101: Unexpected exception detected!");
                Console.WriteLine($"Exception: {ex.Message}");
                //
                tcpSites?.DisposeAll();
                tcpSites = null;
                //
                myLibTimer?.OnInterval1sExpired -= myLibTimer_OnInterval1sExpired;
                myLibTimer?.DisposeAll();
                myLibTimer = null;
                errorlevel = 101;
                retcode = errorlevel;
            }
            //
            return retcode;
        }

        //
        // ============================= Method Event Handlers ===========================
        private static void myLibTimer_OnInterval1sExpired()
        {
            //
            cnt1sRunningTime += 1;
            //
            if (myLibTimer_OnInterval1sExpired_InProgress == true) {
                // A tick that arrives while an earlier one is still running is skipped, although
                // it has already been counted.
                return;
            }
            myLibTimer_OnInterval1sExpired_InProgress = true;
            //
            switch (generalStatus) {
                // Prints "=>" each second while a connection is being opened, and a dot each
                // second while data is collected or processed.
                case enGeneralStatus.OPENING_TCP_CONNECTION: {
                    Console.Write("=>");
                    break;
                }
                case enGeneralStatus.COLLECTING_DATA: {
                    Console.Write(".");
                    break;
                }
                case enGeneralStatus.PROCESSING_DATA: {
                    Console.Write(".");
                    break;
                }
            }
            //
            myLibTimer_OnInterval1sExpired_InProgress = false;
            //
        }
    }
}
