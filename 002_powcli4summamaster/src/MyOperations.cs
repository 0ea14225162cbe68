/*
 * Drives a command-line session with one remote controller over TCP. It opens an exclusive
 * connection and reads system information, downloads the configuration data arrays and writes them
 * to a read-only text file. It can also parse a reference file of the same text layout into a
 * second configuration set and upload that set. Each public step is a blocking loop that issues
 * one request through a connect or send/receive manager and polls a step field every 25 ms, while
 * a result callback moves that field forward or clears operationInProgress to stop the loop. The
 * field currentOperation tells the shared DataCollectionResult_Callback which operation a reply
 * belongs to, and every step after ConnectSite works on the site stored under currSiteKey.
 * Failures print console text, unless Program.suppressProgressReport is set, and set a numeric
 * Program.errorlevel.
 */
namespace powcli
{
    using rensalix;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Holds the state of one operation at a time. Every operation method sets currentOperation and
    /// its own step field, and all of them share operationInProgress and currSiteKey with the
    /// callbacks, so two operations must not run at once on one instance.
    /// </summary>
    internal class MyOperations
    {
        /// <summary>
        /// Endpoint text given to ConnectSite. It is kept for the connect message and for
        /// registering the site in tcpSites.
        /// </summary>
        private string connectRemoteEP;
        /// <summary>
        /// Password given to ConnectSite and stored with the site by AddSite. Upload requests later
        /// read a password back through tcpSites.GetPassword.
        /// </summary>
        private string connectPassword;
        /// <summary>
        /// Key of the connected site in tcpSites, taken from the remote key reported on a
        /// successful connection and reset to empty whenever the site record is removed. Every
        /// method after ConnectSite looks the site up by it.
        /// </summary>
        public string currSiteKey;
        /// <summary>
        /// Connect information from the successful connection callback. ConnectSite passes its
        /// first entry to AddSite, so the list must hold at least one entry.
        /// </summary>
        private List<TCP_Response_CL.s_TCP_ConnectInfo> currConnectList;
        /// <summary>
        /// One send/receive manager, built on the shared port manager, serves every request made
        /// after the connection is established.
        /// </summary>
        private TCP_SendReceive_Manager tcpSendReceiveManager;
        /// <summary>
        /// Tells DataCollectionResult_Callback which operation a reply belongs to. Each operation
        /// method sets it at the start and puts it back to NONE before each of its returns.
        /// </summary>
        private enCurrentOperation currentOperation;
        /// <summary>
        /// Loop flag shared between the polling loops and the callbacks. A method sets it true
        /// before waiting, and either the loop itself or a failure callback sets it false to end
        /// the wait.
        /// </summary>
        private bool operationInProgress;
        /// <summary>
        /// Current state of ConnectSite, advanced by both ConnectionResult_Callback and
        /// DataCollectionResult_Callback.
        /// </summary>
        private enConnectSteps connectStep;
        /// <summary>
        /// Progress of GetConfigDataArray; the callback moves it either to the next array or to
        /// completion.
        /// </summary>
        private enCollectDataArraySteps collectDataArrayStep;
        /// <summary>
        /// Data group that ParseRefPcgFile handles on its next loop pass. Only that method changes
        /// it.
        /// </summary>
        private enParseRefPcgFileSteps parseRefPcgFileStep;
        /// <summary>
        /// Progress of TransmitConfigDataArray; the callback moves it on after each acknowledged
        /// array.
        /// </summary>
        private enTransmitDataArraySteps transmitDataArrayStep;
        /// <summary>
        /// Progress of DisconnectSite; the callback sets the finished state on a completed reply.
        /// </summary>
        private enDisconnectSteps disconnectStep;
        /// <summary>
        /// Site registry shared with the caller. Its tcpIPportManager is the base for both the
        /// connect manager and the send/receive manager.
        /// </summary>
        private TCP_Sites tcpSites;
        /// <summary>
        /// Source of the date and time written into the footer of the saved file.
        /// </summary>
        private LibTimer libTimer;

        /// <summary>
        /// Starts idle with an empty site key. The send/receive manager is created here, so
        /// tcpSites.tcpIPportManager must already exist when the instance is built.
        /// </summary>
        public MyOperations(TCP_Sites tcpSites, LibTimer libTimer)
        {
            this.currentOperation = enCurrentOperation.NONE;
            this.operationInProgress = false;
            this.connectRemoteEP = string.Empty;
            this.connectPassword = string.Empty;
            this.currSiteKey = string.Empty;
            this.currConnectList = null;
            this.tcpSites = tcpSites;
            this.libTimer = libTimer;
            this.tcpSendReceiveManager = new TCP_SendReceive_Manager(tcpSites.tcpIPportManager);
        }

        /// <summary>
        /// Receives the outcome of the connection attempt started by ConnectSite. Success stores
        /// the remote key and connect list and moves connectStep to CONNECTION_ESTABLISHED. Every
        /// other result prints an error and sets an errorlevel: 13, 14, 15, or 12 for results not
        /// listed. It then drops any client registered under currSiteKey and clears
        /// operationInProgress, which ends ConnectSite's loop with false.
        /// </summary>
        private void ConnectionResult_Callback(TCP_Connect_Manager.enConnectionResults connectionResult, string remoteKey, List<TCP_Response_CL.s_TCP_ConnectInfo> connectList, string errorReport)
        {
            // Resets the status shown while the connection was opening, whatever the result.
            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
            switch (connectionResult)
            {
                case TCP_Connect_Manager.enConnectionResults.ESTABLISH_EXCLUSIVE_CONNECTION_COMPLETE:
                    // This is the only place the class gives currSiteKey a non-empty value; every
                    // later lookup uses this remote key.
                    this.currSiteKey = remoteKey;
                    this.currConnectList = connectList;
                    if (!Program.suppressProgressReport)
                    {
                        Console.WriteLine(string.Format("\r\nConnected to remote endpoint: {0}", this.connectRemoteEP));
                    }
                    // This is the step ConnectSite's loop waits for; the loop then registers the
                    // site and requests system information.
                    this.connectStep = enConnectSteps.CONNECTION_ESTABLISHED;
                    return;

                // Catches any result not listed in the other cases. A C# switch matches cases by
                // value, so its position before the other cases does not change which branch runs.
                default:
                    if (!Program.suppressProgressReport)
                    {
                        // The error report from the connect manager is appended only when it is
                        // not empty.
                        if (errorReport != string.Empty)
                        {
                            Console.WriteLine(string.Format("\r\nError 12: Could not connect to remote endpoint: {0}", errorReport));
                        }
                        else
                        {
                            Console.WriteLine("\r\nError 12: Could not connect to remote endpoint");
                        }
                    }
                    Program.errorlevel = 12;
                    // RemoveClient is called only when the port manager actually holds a client
                    // under this key.
                    if (this.tcpSites.tcpIPportManager.ContainsClient(this.currSiteKey))
                    {
                        this.tcpSites.tcpIPportManager.RemoveClient(this.currSiteKey);
                    }
                    this.currSiteKey = string.Empty;
                    // Clearing the flag ends the wait in ConnectSite, which then leaves its loop
                    // and returns false.
                    this.operationInProgress = false;
                    return;

                // A rejected password ends the connection attempt with errorlevel 13.
                case TCP_Connect_Manager.enConnectionResults.INVALID_PASSWORD:
                    if (!Program.suppressProgressReport)
                    {
                        Console.WriteLine("\r\nError 13: Invalid password");
                    }
                    Program.errorlevel = 13;
                    if (this.tcpSites.tcpIPportManager.ContainsClient(this.currSiteKey))
                    {
                        this.tcpSites.tcpIPportManager.RemoveClient(this.currSiteKey);
                    }
                    this.operationInProgress = false;
                    return;

                // This result sets errorlevel 15, with the manager's report appended when it
                // supplied one.
                case TCP_Connect_Manager.enConnectionResults.COULD_NOT_ESTABLISH_EXCLUSIVE_CONNECTION:
                    if (!Program.suppressProgressReport)
                    {
                        if (errorReport != string.Empty)
                        {
                            Console.WriteLine(string.Format("\r\nError 15: Could not establish exclusive connection: {0}", errorReport));
                        }
                        else
                        {
                            Console.WriteLine("\r\nError 15: Could not establish exclusive connection");
                        }
                    }
                    Program.errorlevel = 15;
                    if (this.tcpSites.tcpIPportManager.ContainsClient(this.currSiteKey))
                    {
                        this.tcpSites.tcpIPportManager.RemoveClient(this.currSiteKey);
                    }
                    this.currSiteKey = string.Empty;
                    this.operationInProgress = false;
                    return;

                // This result sets errorlevel 14 and gets the same client cleanup as the other
                // failures.
                case TCP_Connect_Manager.enConnectionResults.ASYNC_RESPONSE_ERROR:
                    if (!Program.suppressProgressReport)
                    {
                        if (errorReport != string.Empty)
                        {
                            Console.WriteLine(string.Format("\r\nError 14: Could not get response from remote site: {0}", errorReport));
                        }
                        else
                        {
                            Console.WriteLine("\r\nError 14: Could not get response from remote site");
                        }
                    }
                    Program.errorlevel = 14;
                    if (this.tcpSites.tcpIPportManager.ContainsClient(this.currSiteKey))
                    {
                        this.tcpSites.tcpIPportManager.RemoveClient(this.currSiteKey);
                    }
                    this.currSiteKey = string.Empty;
                    this.operationInProgress = false;
                    return;
            }
        }

        /// <summary>
        /// Blocks until both the connection and the system-information request have finished.
        /// Returns true only when the site is connected and its general system type is NORMAL. A
        /// failed connection, a failed information request, or a non-NORMAL type returns false,
        /// with Program.errorlevel set by the callbacks; for a non-NORMAL type the exclusive
        /// connection is finished first.
        /// </summary>
        internal bool ConnectSite(string remoteEP, string password)
        {
            // A new connect manager is created for each call and released once the connection is
            // established.
            TCP_Connect_Manager manager = new TCP_Connect_Manager(this.tcpSites.tcpIPportManager);
            this.currentOperation = enCurrentOperation.CONNECT_SITE;
            this.operationInProgress = true;
            this.connectRemoteEP = remoteEP;
            this.connectPassword = password;
            // The loop below is a small state machine. OPENING_TCP_CONNECTION and COLLECTING_DATA
            // are waiting states that only sleep until a callback moves the step on.
            this.connectStep = enConnectSteps.START_CONNECTING;
            while (this.operationInProgress)
            {
                switch (this.connectStep)
                {
                    case enConnectSteps.START_CONNECTING:
                        if (!Program.suppressProgressReport)
                        {
                            Console.Write("Opening TCP connection ");
                        }
                        try
                        {
                            Program.generalStatus = Program.enGeneralStatus.OPENING_TCP_CONNECTION;
                            // The step is advanced before the request starts so that a callback
                            // arriving before ConnectRemote returns is not overwritten. Assigning
                            // it afterwards could replace CONNECTION_ESTABLISHED with a waiting
                            // state and leave the loop waiting forever.
                            this.connectStep = enConnectSteps.OPENING_TCP_CONNECTION;
                            // An IPv4 TCP socket is created for the connect manager. A
                            // SocketException thrown while creating it or while starting the
                            // connection ends the method with false.
                            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            manager.ConnectRemote(remoteEP, this.connectPassword, TCP_Connect_Manager.enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION, new TCP_Connect_Manager.RemoteConnectionDelegate(this.ConnectionResult_Callback), socket);
                        }
                        catch (SocketException)
                        {
                            // No errorlevel is set on this path, so the caller sees only the false
                            // result.
                            this.operationInProgress = false;
                            this.currentOperation = enCurrentOperation.NONE;
                            return false;
                        }
                        break;

                    // Waits for ConnectionResult_Callback.
                    case enConnectSteps.OPENING_TCP_CONNECTION:
                        break;

                    case enConnectSteps.CONNECTION_ESTABLISHED:
                        manager = null;
                        // Registers the site as connected under the remote key, using the first
                        // connect-info entry. GetAddress and site() below look the site up by this
                        // key.
                        this.tcpSites.AddSite(this.currSiteKey, this.connectRemoteEP, this.connectPassword, enConnectStatus.CONNECTED, this.currConnectList[0]);
                        if (!Program.suppressProgressReport)
                        {
                            Console.Write("Collecting remote site info data ");
                        }
                        // The status switches to data collection while the information request is
                        // outstanding.
                        Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                        // As above, the step moves to waiting before the request is sent, so that
                        // a fast reply's DATA_COMPLETE or DISCONNECT_REMOTE_SITE is not lost.
                        this.connectStep = enConnectSteps.COLLECTING_DATA;
                        this.tcpSendReceiveManager.GetSystemInformation(this.currSiteKey, this.tcpSites.GetAddress(this.currSiteKey), new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        break;

                    // Waits for DataCollectionResult_Callback to report the system information, a
                    // disconnect confirmation or a failure.
                    case enConnectSteps.COLLECTING_DATA:
                        break;

                    // Reached when the information arrived and the site's general system type is
                    // NORMAL.
                    case enConnectSteps.DATA_COMPLETE:
                        if (!Program.suppressProgressReport)
                        {
                            // The name and controller type printed here come from the system
                            // information the callback just stored.
                            Console.WriteLine(string.Format("Remote site '{0}' is connected ({1})", this.tcpSites.site(this.currSiteKey).systemInfo.systemName, this.tcpSites.site(this.currSiteKey).remoteEP));
                            Console.WriteLine(string.Format("Controller type: {0}", this.tcpSites.site(this.currSiteKey).systemInfo.PCSname));
                        }
                        this.operationInProgress = false;
                        this.currentOperation = enCurrentOperation.NONE;
                        return true;

                    // Reached when the type is not NORMAL. The exclusive connection is finished
                    // again, and the loop goes back to waiting, now for the reply with message ID
                    // "DC".
                    case enConnectSteps.DISCONNECT_REMOTE_SITE:
                        Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                        this.connectStep = enConnectSteps.COLLECTING_DATA;
                        this.tcpSendReceiveManager.DisconnectRemoteSite(this.currSiteKey, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        break;

                    // The finish was confirmed, so the site record is dropped. The errorlevel 1
                    // set by the callback stays, and the result is false.
                    case enConnectSteps.DISCONNECT_CONFIRMED:
                        this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                        this.currSiteKey = string.Empty;
                        this.operationInProgress = false;
                        this.currentOperation = enCurrentOperation.NONE;
                        return false;

                    default:
                        break;
                }
                // Waits 25 ms between polls. Each pass either starts a request or just checks the
                // step again.
                Thread.Sleep(25);
            }
            // Reached only after a callback cleared operationInProgress on failure, since every
            // success and confirmed-disconnect path returns inside the loop.
            manager = null;
            this.currentOperation = enCurrentOperation.NONE;
            return false;
        }

        /// <summary>
        /// Single handler for every send/receive request. It branches first on the event
        /// (completed, delayed, or anything else treated as failure), then on currentOperation,
        /// then on the message ID. It changes only the step field of the operation now running; a
        /// reply for an operation with no case here is ignored.
        /// </summary>
        private void DataCollectionResult_Callback(TCP_SendReceive_Manager.ResponseState responseState, string errorReport)
        {
            switch (responseState.responseEvent)
            {
                // A completed reply advances the current operation's step.
                case TCP_Globals.enResponseEvents.RESPONSE_COMPLETED:
                    switch (this.currentOperation)
                    {
                        case enCurrentOperation.CONNECT_SITE:
                            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                            switch (responseState.messageID)
                            {
                                // Reply to the system-information request sent by ConnectSite.
                                case "SW":
                                    switch (responseState.responseType)
                                    {
                                        case enResponseTypes.SYSTEM_INFORMATION:
                                        {
                                            // The information is stored in the site record first;
                                            // the branch below then tests the site's general
                                            // system type.
                                            PSS_SystemInformation data = (PSS_SystemInformation) responseState.responseData;
                                            this.tcpSites.site(this.currSiteKey).systemInfo.RefreshSystemInfo(data);
                                            // The completion line starts with a line break because
                                            // the matching progress text was written without one.
                                            if (!Program.suppressProgressReport)
                                            {
                                                Console.WriteLine("\r\nCollecting remote site info data complete");
                                            }
                                            // Only NORMAL lets ConnectSite succeed. Any other type
                                            // sets errorlevel 1 and makes ConnectSite finish the
                                            // exclusive connection before returning false.
                                            if (((Site) this.tcpSites.site(this.currSiteKey)).generalSystemType == enGeneralSystemTypes.NORMAL)
                                            {
                                                this.connectStep = enConnectSteps.DATA_COMPLETE;
                                            }
                                            else
                                            {
                                                if (!Program.suppressProgressReport)
                                                {
                                                    string str = "Error 1: Connected " + this.tcpSites.site(this.currSiteKey).systemInfo.PCSname + " controller type is incompatible!";
                                                    Console.WriteLine(str);
                                                    Console.Write("Finish exclusive connection ");
                                                }
                                                Program.errorlevel = 1;
                                                this.connectStep = enConnectSteps.DISCONNECT_REMOTE_SITE;
                                            }
                                            return;
                                        }
                                        // Other response types under this message ID leave
                                        // connectStep unchanged, so ConnectSite keeps waiting.
                                        default:
                                            return;
                                    }

                                // Confirms that the exclusive connection was finished after an
                                // incompatible controller type.
                                case "DC":
                                    if (!Program.suppressProgressReport)
                                    {
                                        Console.WriteLine("\r\nRemote site finished exclusive connection");
                                    }
                                    this.connectStep = enConnectSteps.DISCONNECT_CONFIRMED;
                                    return;
                            }
                            break;

                        // Each data-array reply is stored, and its startIndex decides whether
                        // another array is requested.
                        case enCurrentOperation.GET_DATA_ARRAY:
                            if ((responseState.messageID == "SW") && (responseState.responseType == enResponseTypes.DATA_ARRAY_RESPONSE))
                            {
                                Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                                try
                                {
                                    if (responseState.responseData != null)
                                    {
                                        // The cast expects a DataArray_Response. Any other type
                                        // throws InvalidCastException, which the catch below
                                        // reports as error 18.
                                        DataArray_Response data = (DataArray_Response) responseState.responseData;
                                        this.tcpSites.site(this.currSiteKey).configData.LoadDataBytes(data);
                                        // Indexes below 15 request the next array. For example, a
                                        // reply with startIndex 14 leads to request 15, and the
                                        // reply with startIndex 15 completes the download. A full
                                        // run therefore covers arrays 0 to 15 when each reply
                                        // carries the requested index.
                                        if (data.startIndex < 15)
                                        {
                                            this.collectDataArrayStep = enCollectDataArraySteps.START_COLLECTING_NEXT_DATA_ARRAY;
                                        }
                                        else
                                        {
                                            this.collectDataArrayStep = enCollectDataArraySteps.COLLECTING_DATA_ARRAY_COMPLETE;
                                        }
                                    }
                                    else
                                    {
                                        // A completed reply without data counts as a failure: the
                                        // site is dropped, and the loop in GetConfigDataArray ends
                                        // with false.
                                        if (!Program.suppressProgressReport)
                                        {
                                            // The index of the failed array is read back from the
                                            // request state for the message.
                                            Console.WriteLine(string.Format("\r\nError 18: Collecting config data array {0} failed", (byte) responseState.requestState.loadData));
                                        }
                                        Program.errorlevel = 18;
                                        this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                                        this.currSiteKey = string.Empty;
                                        this.operationInProgress = false;
                                    }
                                }
                                catch (Exception exception)
                                {
                                    if (!Program.suppressProgressReport)
                                    {
                                        Console.WriteLine(string.Format("\r\nError 18: Collecting config data array {0} failed: {1}", (byte) responseState.requestState.loadData, exception.Message));
                                    }
                                    Program.errorlevel = 18;
                                    this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                                    this.currSiteKey = string.Empty;
                                    this.operationInProgress = false;
                                }
                            }
                            return;

                        // Upload acknowledgements use the index of the request, not a value from
                        // the reply, to pick the next array; the acknowledgement of request 15
                        // finishes the upload.
                        case enCurrentOperation.TRANSMIT_DATA_ARRAY:
                            if ((responseState.messageID == "SW") && (responseState.responseType == enResponseTypes.DATA_ARRAY_UPDATED))
                            {
                                // The request state holds the DataArray_Request that
                                // TransmitConfigDataArray built for this array.
                                byte startIndex = ((DataArray_Request) responseState.requestState.loadData).startIndex;
                                Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                                if (startIndex < 15)
                                {
                                    this.transmitDataArrayStep = enTransmitDataArraySteps.START_TRANSMIT_NEXT_DATA_ARRAY;
                                }
                                else
                                {
                                    this.transmitDataArrayStep = enTransmitDataArraySteps.TRANSMIT_DATA_ARRAY_COMPLETE;
                                }
                            }
                            return;

                        // While disconnecting, any completed reply is taken as the end of the
                        // exclusive connection.
                        case enCurrentOperation.DISCONNECT_SITE:
                            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                            if (!Program.suppressProgressReport)
                            {
                                Console.WriteLine("\r\nRemote site finished exclusive connection");
                            }
                            this.disconnectStep = enDisconnectSteps.EXCLUSIVE_CONNECTION_FINISHED;
                            break;
                    }
                    break;

                // A delay notice changes nothing, so the waiting loop keeps polling.
                case TCP_Globals.enResponseEvents.RESPONSE_DELAY:
                    break;

                // Every other event counts as a failure of the running operation.
                default:
                {
                    switch (this.currentOperation)
                    {
                        case enCurrentOperation.CONNECT_SITE:
                            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                            // Failures are matched by the message ID of the request rather than of
                            // the reply.
                            switch (responseState.requestState.messageID)
                            {
                                case "SW":
                                {
                                    // Only a failure of function 11 ends the connect operation.
                                    // Failures of other "SW" functions return without changing any
                                    // state.
                                    byte function = responseState.requestState.function;
                                    if (function == 11)
                                    {
                                        if (!Program.suppressProgressReport)
                                        {
                                            if (errorReport != string.Empty)
                                            {
                                                Console.WriteLine(string.Format("\r\nError 16: Collecting remote site info data failed: {0}", errorReport));
                                            }
                                            else
                                            {
                                                Console.WriteLine("\r\nError 16: Collecting remote site info data failed");
                                            }
                                        }
                                        // The site is removed and the loop flag cleared, so
                                        // ConnectSite ends with false and errorlevel 16.
                                        Program.errorlevel = 16;
                                        this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                                        this.currSiteKey = string.Empty;
                                        this.operationInProgress = false;
                                    }
                                    return;
                                }
                                // The finishing request sent after an incompatible type failed.
                                // Errorlevel 17 replaces the earlier 1.
                                case "DC":
                                    if (!Program.suppressProgressReport)
                                    {
                                        if (errorReport != string.Empty)
                                        {
                                            Console.WriteLine(string.Format("\r\nError 17: Could not finish exclusive connection: {0}", errorReport));
                                        }
                                        else
                                        {
                                            Console.WriteLine("\r\nError 17: Could not finish exclusive connection");
                                        }
                                    }
                                    Program.errorlevel = 17;
                                    this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                                    this.currSiteKey = string.Empty;
                                    this.operationInProgress = false;
                                    break;
                            }
                            break;

                        // Any failed array download drops the site and ends GetConfigDataArray
                        // with false and errorlevel 18.
                        case enCurrentOperation.GET_DATA_ARRAY:
                            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                            if (!Program.suppressProgressReport)
                            {
                                if (errorReport != string.Empty)
                                {
                                    Console.WriteLine(string.Format("\r\nError 18: Collecting config data array {0} failed: {1}", (byte) responseState.requestState.loadData, errorReport));
                                }
                                else
                                {
                                    Console.WriteLine(string.Format("\r\nError 18: Collecting config data array {0} failed", (byte) responseState.requestState.loadData));
                                }
                            }
                            Program.errorlevel = 18;
                            this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                            this.currSiteKey = string.Empty;
                            this.operationInProgress = false;
                            break;

                        // A failed upload sets errorlevel 20 and gets the same site cleanup.
                        case enCurrentOperation.TRANSMIT_DATA_ARRAY:
                            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                            if (!Program.suppressProgressReport)
                            {
                                if (errorReport != string.Empty)
                                {
                                    Console.WriteLine(string.Format("\r\nError 20: Transmit config data array {0} failed: {1}", ((DataArray_Request) responseState.requestState.loadData).startIndex, errorReport));
                                }
                                else
                                {
                                    Console.WriteLine(string.Format("\r\nError 20: Transmit config data array {0} failed", ((DataArray_Request) responseState.requestState.loadData).startIndex));
                                }
                            }
                            Program.errorlevel = 20;
                            this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                            this.currSiteKey = string.Empty;
                            this.operationInProgress = false;
                            break;

                        // Even a failed disconnect removes the site record locally and ends
                        // DisconnectSite.
                        case enCurrentOperation.DISCONNECT_SITE:
                            if (!Program.suppressProgressReport)
                            {
                                if (errorReport != string.Empty)
                                {
                                    Console.WriteLine(string.Format("\r\nError 17: Could not finish exclusive connection: {0}", errorReport));
                                }
                                else
                                {
                                    Console.WriteLine("\r\nError 17: Could not finish exclusive connection");
                                }
                            }
                            Program.errorlevel = 17;
                            this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                            this.currSiteKey = string.Empty;
                            this.operationInProgress = false;
                            break;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Downloads the configuration arrays of the connected site one request at a time, starting
        /// at index 0; the callback loads each reply into the site's configData. Returns true when
        /// the reply for index 15 arrives, and false when a callback reports a failure with
        /// errorlevel 18.
        /// </summary>
        internal bool GetConfigDataArray()
        {
            // Index of the array being requested. It is kept across loop passes and increased by
            // one per reply.
            byte loadData = 0;
            this.currentOperation = enCurrentOperation.GET_DATA_ARRAY;
            this.operationInProgress = true;
            this.collectDataArrayStep = enCollectDataArraySteps.START_COLLECTING_DATA_ARRAY_0;
            while (this.operationInProgress)
            {
                // COLLECTING_DATA_ARRAY has no case, so while a request is outstanding each pass
                // only sleeps.
                switch (this.collectDataArrayStep)
                {
                    case enCollectDataArraySteps.START_COLLECTING_DATA_ARRAY_0:
                        loadData = 0;
                        if (!Program.suppressProgressReport)
                        {
                            Console.Write("Collecting remote site config data ");
                        }
                        Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                        // Set before the request so that the next step chosen by a quick reply is
                        // not overwritten.
                        this.collectDataArrayStep = enCollectDataArraySteps.COLLECTING_DATA_ARRAY;
                        this.tcpSendReceiveManager.GetDataArray(this.currSiteKey, this.tcpSites.GetAddress(this.currSiteKey), loadData, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        break;

                    case enCollectDataArraySteps.START_COLLECTING_NEXT_DATA_ARRAY:
                        // loadData runs 0, 1, …, 15. The callback stops the sequence before the
                        // byte could overflow.
                        loadData++;
                        Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                        this.collectDataArrayStep = enCollectDataArraySteps.COLLECTING_DATA_ARRAY;
                        this.tcpSendReceiveManager.GetDataArray(this.currSiteKey, this.tcpSites.GetAddress(this.currSiteKey), loadData, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        break;

                    case enCollectDataArraySteps.COLLECTING_DATA_ARRAY_COMPLETE:
                        if (!Program.suppressProgressReport)
                        {
                            Console.WriteLine("\r\nCollecting remote site config data complete");
                        }
                        this.operationInProgress = false;
                        this.currentOperation = enCurrentOperation.NONE;
                        return true;
                }
                Thread.Sleep(25);
            }
            this.currentOperation = enCurrentOperation.NONE;
            return false;
        }

        /// <summary>
        /// Writes the site's downloaded configData as a text file in the layout ParseRefPcgFile
        /// reads. The file has a fixed header, the data groups produced by
        /// MyFunctions.MakeConfigDataString, and footer lines naming the source, controller, serial
        /// number, tool, date and time. appName must hold at least two elements. Returns false with
        /// errorlevel 11 when writing fails; an existing file is replaced.
        /// </summary>
        internal bool MakeAndSavePcgFile(string fileName, string[] appName)
        {
            StringBuilder sb = new StringBuilder();
            this.currentOperation = enCurrentOperation.MAKE_AND_SAVE_PCG_FILE;
            if (!Program.suppressProgressReport)
            {
                Console.Write("Processing remote site config data ");
            }
            Program.generalStatus = Program.enGeneralStatus.PROCESSING_DATA;
            // ParseRefPcgFile checks these header lines: the first line must contain this text,
            // and "Configinfo" must appear as a line of its own.
            sb.AppendLine("Powcom PCS Config file");
            sb.AppendLine("Configinfo");
            // Written as "FromConfig", a tab, then 0, the same tab-separated form the parser
            // expects for data lines.
            sb.AppendLine("FromConfig" + '\t' + "0");
            sb.Append(MyFunctions.MakeConfigDataString(this.tcpSites.site(this.currSiteKey).configData));
            sb.AppendLine();
            sb.AppendLine(string.Format("Config data obtained from remote site: {0}", this.tcpSites.site(this.currSiteKey).remoteEP));
            sb.AppendLine(string.Format("Remote site name: {0}", this.tcpSites.site(this.currSiteKey).systemInfo.systemName));
            sb.AppendLine(string.Format("Controller type: {0}", this.tcpSites.site(this.currSiteKey).systemInfo.PCSname));
            // The serial number comes from the longLimits entry that ParseRefPcgFile later copies
            // from the connected site instead of from the file.
            sb.AppendLine(string.Format("Serial number: {0}", this.tcpSites.site(this.currSiteKey).configData.longLimits[ConfigData.LL_SERIAL_NUMBER].ToString()));
            sb.AppendLine(string.Format("Pcg file created by tool {0} [{1}]", appName[0], appName[1].Trim()));
            sb.AppendLine(string.Format("Date: {0}", this.libTimer.dateTime.myDate));
            sb.AppendLine(string.Format("Time: {0}", this.libTimer.dateTime.myTime));
            // Encoding.ASCII writes every character outside 7-bit ASCII, for example in site names
            // or texts, as '?'.
            byte[] bytes = Encoding.ASCII.GetBytes(sb.ToString());
            sb.Clear();
            if (!Program.suppressProgressReport)
            {
                Console.WriteLine("\r\nProcessing remote site config data complete");
                Console.Write("Create and save pcg file ");
            }
            // Opening a read-only file for writing fails, so the attribute of an existing file is
            // reset first. This call sits outside the try, so an error here is not turned into
            // error 11.
            if (File.Exists(fileName))
            {
                File.SetAttributes(fileName, FileAttributes.Normal);
            }
            Thread.Sleep(50);
            try
            {
                // FileMode.Create truncates an existing file, so nothing of a longer older file
                // remains.
                using (Stream stream = new FileStream(fileName, FileMode.Create))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                // The finished file is marked read-only; the next save clears this flag before
                // overwriting.
                File.SetAttributes(fileName, FileAttributes.ReadOnly);
            }
            catch (Exception exception)
            {
                // Errors from opening, writing or setting the read-only attribute inside the try
                // are reported as error 11.
                if (!Program.suppressProgressReport)
                {
                    Console.WriteLine(string.Format("\r\nError 11: Could not create pcg file: {0}", fileName));
                    Console.WriteLine(exception.Message);
                }
                Program.errorlevel = 11;
                Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                this.currentOperation = enCurrentOperation.NONE;
                return false;
            }
            Thread.Sleep(50);
            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
            this.currentOperation = enCurrentOperation.NONE;
            return true;
        }

        /// <summary>
        /// Reads a reference file written in the MakeAndSavePcgFile layout into the site's
        /// newConfigData. It checks the header and that each group name appears as a whole line,
        /// then parses the groups one per loop pass. Finally it keeps the serial number and network
        /// address of the connected site and compares controller types. Returns true only when
        /// everything parsed; any problem sets errorlevel 19 and returns false, and groups parsed
        /// before the failure stay written in newConfigData.
        /// </summary>
        internal bool ParseRefPcgFile(string fileName)
        {
            // The whole file is held in memory as a list of lines.
            List<string> list = new List<string>();
            // newConfigData is filled in place and belongs to the site under currSiteKey, so a
            // connected site is needed. This lookup runs before the try block.
            ConfigData newConfigData = this.tcpSites.site(this.currSiteKey).newConfigData;
            this.currentOperation = enCurrentOperation.PARSE_REF_PCG_FILE;
            if (!Program.suppressProgressReport)
            {
                Console.Write("Parse ref pcg file config data ");
            }
            Program.generalStatus = Program.enGeneralStatus.PROCESSING_DATA;
            try
            {
                using (StreamReader reader = File.OpenText(fileName))
                {
                    // ReadLine strips line breaks, so the list holds the bare line texts compared
                    // below.
                    while (!reader.EndOfStream)
                    {
                        list.Add(reader.ReadLine());
                    }
                }
                string errorText = string.Empty;
                int index = 0;
                // An empty file makes list[0] throw, which the outer catch reports as error 19.
                if (!list[index].Contains("Powcom PCS Config file"))
                {
                    errorText = "Incorrect format.";
                }
                else
                {
                    // List.Contains compares whole lines exactly, so a group name with extra
                    // spaces or different case counts as missing.
                    if (list.Contains("Configinfo") && list.Contains("Limits") && list.Contains("Flags") && list.Contains("LongLimits") && list.Contains("ExtAlarmTexts") && list.Contains("NodeConfig") && list.Contains("ProgTexts") && list.Contains("ConfigDataEnd"))
                    {
                        // Groups are parsed in the order of enParseRefPcgFileSteps. Each one is
                        // located by IndexOf, so its position in the file does not matter.
                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_LIMITS;
                        this.operationInProgress = true;
                        while (this.operationInProgress)
                        {
                            // Each pass handles one group. A failure sets errorText and clears
                            // operationInProgress, which ends the loop and falls through to the
                            // error report below.
                            Thread.Sleep(25);
                            switch (this.parseRefPcgFileStep)
                            {
                                case enParseRefPcgFileSteps.PARSE_LIMITS:
                                    // The data starts on the line after the first line equal to
                                    // "Limits".
                                    index = list.IndexOf("Limits") + 1;
                                    // The group needs 256 data lines after its name plus at least
                                    // one more line. For example, with "Limits" at list index 10,
                                    // index is 11 and Count must be at least 268.
                                    if ((index + 256) >= list.Count)
                                    {
                                        errorText = "Invalid 'Limits' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool limitsValid = true;
                                    for (int i = 0; i < 256; i++)
                                    {
                                        try
                                        {
                                            // Each line is a key, a tab and a value. A missing
                                            // tab, non-numeric text or a number out of range for
                                            // short throws and is reported with the failing
                                            // position.
                                            string[] fields = list[index + i].Split('\t');
                                            short key = short.Parse(fields[0]);
                                            short value = short.Parse(fields[1]);
                                            // Keys must run 0, 1, 2 and so on, so entry i must be
                                            // on the i-th line after the group name.
                                            if (key != i)
                                            {
                                                limitsValid = false;
                                                errorText = string.Format("Invalid data (index {0}) in 'Limits' data group.", i);
                                                this.operationInProgress = false;
                                                // This break leaves only the for loop. The validity
                                                // flag stays false so the step is not advanced, and
                                                // the cleared operationInProgress ends the while
                                                // loop.
                                                break;
                                            }
                                            newConfigData.limits[i] = value;
                                        }
                                        catch (Exception)
                                        {
                                            limitsValid = false;
                                            errorText = string.Format("Invalid data (index {0}) in 'Limits' data group.", i);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (limitsValid)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_FLAGS;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_FLAGS:
                                    index = list.IndexOf("Flags") + 1;
                                    // The Flags group has 512 lines, each value a byte from 0 to
                                    // 255; a larger or negative value fails byte.Parse.
                                    if ((index + 512) >= list.Count)
                                    {
                                        errorText = "Invalid 'Flags' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool flagsValid = true;
                                    for (int i = 0; i < 512; i++)
                                    {
                                        try
                                        {
                                            string[] fields = list[index + i].Split('\t');
                                            short key = short.Parse(fields[0]);
                                            byte value = byte.Parse(fields[1]);
                                            if (key != i)
                                            {
                                                flagsValid = false;
                                                errorText = string.Format("Invalid data (index {0}) in 'Flags' data group.", i);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.flags[i] = value;
                                        }
                                        catch (Exception)
                                        {
                                            flagsValid = false;
                                            errorText = string.Format("Invalid data (index {0}) in 'Flags' data group.", i);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (flagsValid)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_LONG_LIMITS;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_LONG_LIMITS:
                                    index = list.IndexOf("LongLimits") + 1;
                                    // The LongLimits group has 64 lines, with values parsed as
                                    // int.
                                    if ((index + 64) >= list.Count)
                                    {
                                        errorText = "Invalid 'LongLimits' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool longLimitsValid = true;
                                    for (int i = 0; i < 64; i++)
                                    {
                                        try
                                        {
                                            string[] fields = list[index + i].Split('\t');
                                            short key = short.Parse(fields[0]);
                                            int value = int.Parse(fields[1]);
                                            if (key != i)
                                            {
                                                longLimitsValid = false;
                                                errorText = string.Format("Invalid data (index {0}) in 'LongLimits' data group.", i);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.longLimits[i] = value;
                                        }
                                        catch (Exception)
                                        {
                                            longLimitsValid = false;
                                            errorText = string.Format("Invalid data (index {0}) in 'LongLimits' data group.", i);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (longLimitsValid)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_EXT_ALRM_TEXTS;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_EXT_ALRM_TEXTS:
                                    index = list.IndexOf("ExtAlarmTexts") + 1;
                                    // The group has 16 text lines. Only the second tab-separated
                                    // field is kept, so anything after a further tab is dropped,
                                    // and an empty text is accepted.
                                    if ((index + 16) >= list.Count)
                                    {
                                        errorText = "Invalid 'ExtAlarmTexts' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool extAlarmTextsValid = true;
                                    for (int i = 0; i < 16; i++)
                                    {
                                        try
                                        {
                                            string[] fields = list[index + i].Split('\t');
                                            short key = short.Parse(fields[0]);
                                            string value = fields[1];
                                            if (key != i)
                                            {
                                                extAlarmTextsValid = false;
                                                errorText = string.Format("Invalid data (index {0}) in 'ExtAlarmTexts' data group.", i);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.externalAlarmTexts[i] = value;
                                        }
                                        catch (Exception)
                                        {
                                            extAlarmTextsValid = false;
                                            errorText = string.Format("Invalid data (index {0}) in 'ExtAlarmTexts' data group.", i);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (extAlarmTextsValid)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_NODE_CONFIG;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_NODE_CONFIG:
                                    index = list.IndexOf("NodeConfig") + 1;
                                    // The NodeConfig group has 256 lines, each value a byte.
                                    if ((index + 256) >= list.Count)
                                    {
                                        errorText = "Invalid 'NodeConfig' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool nodeConfigValid = true;
                                    for (int i = 0; i < 256; i++)
                                    {
                                        try
                                        {
                                            string[] fields = list[index + i].Split('\t');
                                            short key = short.Parse(fields[0]);
                                            byte value = byte.Parse(fields[1]);
                                            if (key != i)
                                            {
                                                nodeConfigValid = false;
                                                errorText = string.Format("Invalid data (index {0}) in 'NodeConfig' data group.", i);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.nodeConfig[i] = value;
                                        }
                                        catch (Exception)
                                        {
                                            nodeConfigValid = false;
                                            errorText = string.Format("Invalid data (index {0}) in 'NodeConfig' data group.", i);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (nodeConfigValid)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_PROG_TEXTS;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_PROG_TEXTS:
                                    index = list.IndexOf("ProgTexts") + 1;
                                    // The group has 16 programmable texts, handled like the alarm
                                    // texts.
                                    if ((index + 16) >= list.Count)
                                    {
                                        errorText = "Invalid 'ProgTexts' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool progTextsValid = true;
                                    for (int i = 0; i < 16; i++)
                                    {
                                        try
                                        {
                                            string[] fields = list[index + i].Split('\t');
                                            short key = short.Parse(fields[0]);
                                            string value = fields[1];
                                            if (key != i)
                                            {
                                                progTextsValid = false;
                                                errorText = string.Format("Invalid data (index {0}) in 'ProgTexts' data group.", i);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.programmableTexts[i] = value;
                                        }
                                        catch (Exception)
                                        {
                                            progTextsValid = false;
                                            errorText = string.Format("Invalid data (index {0}) in 'ProgTexts' data group.", i);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (progTextsValid)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_CONFIG_DATA_END;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_CONFIG_DATA_END:
                                    // Serial number and network address always come from the
                                    // connected site's configData, the values loaded by
                                    // GetConfigDataArray, never from the file.
                                    newConfigData.longLimits[ConfigData.LL_SERIAL_NUMBER] = this.tcpSites.site(this.currSiteKey).configData.longLimits[ConfigData.LL_SERIAL_NUMBER];
                                    newConfigData.flags[ConfigData.F_NETWORK_ADR] = this.tcpSites.site(this.currSiteKey).configData.flags[ConfigData.F_NETWORK_ADR];
                                    // The file's controller-type flag must equal the connected
                                    // site's systemType; otherwise parsing fails with error 19.
                                    if (this.tcpSites.site(this.currSiteKey).systemInfo.systemType != newConfigData.flags[ConfigData.F_CONTR_TYPE])
                                    {
                                        errorText = "Connected controller type does not match with controller type in config file!";
                                        this.operationInProgress = false;
                                    }
                                    else
                                    {
                                        if (!Program.suppressProgressReport)
                                        {
                                            // A non-zero user ID limit only adds a message; the
                                            // result is the same.
                                            if (newConfigData.limits[ConfigData.L_USER_ID] != 0)
                                            {
                                                Console.WriteLine("\r\nThis is a user made config!");
                                                Console.WriteLine("Parse ref pcg file config data complete");
                                            }
                                            else
                                            {
                                                Console.WriteLine("\r\nParse ref pcg file config data complete");
                                            }
                                        }
                                        this.operationInProgress = false;
                                        Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                                        this.currentOperation = enCurrentOperation.NONE;
                                        list.Clear();
                                        return true;
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        errorText = "Missing data group.";
                    }
                }
                // Reached for a bad header, a missing group or a failed group; errorText says
                // which.
                if (!Program.suppressProgressReport)
                {
                    Console.WriteLine(string.Format("\r\nError 19: Invalid pcg file '{0}'. {1}", fileName, errorText));
                }
                Program.errorlevel = 19;
                Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                this.currentOperation = enCurrentOperation.NONE;
                list.Clear();
            }
            catch (Exception exception)
            {
                if (!Program.suppressProgressReport)
                {
                    Console.WriteLine(string.Format("\r\nError 19: Invalid pcg file '{0}'", fileName));
                    Console.WriteLine(exception.Message);
                }
                Program.errorlevel = 19;
                Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                this.currentOperation = enCurrentOperation.NONE;
                return false;
            }
            // Reached after a format error has been reported.
            return false;
        }

        /// <summary>
        /// Uploads newConfigData to the connected site as arrays 0 to 15. Each request carries the
        /// site's password, the index and the bytes newConfigData.GetDataBytes returns for that
        /// index. The next array is sent only after the callback acknowledges the previous one. A
        /// failed upload sets errorlevel 20, drops the site and returns false.
        /// </summary>
        internal bool TransmitConfigDataArray()
        {
            ConfigData newConfigData = this.tcpSites.site(this.currSiteKey).newConfigData;
            // Index of the array being sent, increased once per acknowledgement.
            byte loadData = 0;
            this.currentOperation = enCurrentOperation.TRANSMIT_DATA_ARRAY;
            this.operationInProgress = true;
            this.transmitDataArrayStep = enTransmitDataArraySteps.START_TRANSMIT_DATA_ARRAY_0;
            while (this.operationInProgress)
            {
                switch (this.transmitDataArrayStep)
                {
                    case enTransmitDataArraySteps.START_TRANSMIT_DATA_ARRAY_0:
                        loadData = 0;
                        if (!Program.suppressProgressReport)
                        {
                            Console.Write("Transmitting config data to remote site ");
                        }
                        {
                            DataArray_Request request = new DataArray_Request(this.tcpSites.GetPassword(this.currSiteKey), loadData, newConfigData.GetDataBytes(loadData));
                            Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                            // As in the other loops, the step moves to waiting before the request
                            // is sent, so a quick acknowledgement is not overwritten.
                            this.transmitDataArrayStep = enTransmitDataArraySteps.TRANSMITTING_DATA_ARRAY;
                            this.tcpSendReceiveManager.TransmitDataArray(this.currSiteKey, this.tcpSites.GetAddress(this.currSiteKey), request, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        }
                        break;

                    case enTransmitDataArraySteps.START_TRANSMIT_NEXT_DATA_ARRAY:
                        // The callback moves to completion after request 15 is acknowledged, so
                        // loadData never passes 15.
                        loadData++;
                        {
                            DataArray_Request request = new DataArray_Request(this.tcpSites.GetPassword(this.currSiteKey), loadData, newConfigData.GetDataBytes(loadData));
                            Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                            this.transmitDataArrayStep = enTransmitDataArraySteps.TRANSMITTING_DATA_ARRAY;
                            this.tcpSendReceiveManager.TransmitDataArray(this.currSiteKey, this.tcpSites.GetAddress(this.currSiteKey), request, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        }
                        break;

                    // No completion message is printed here, unlike at the end of the download.
                    case enTransmitDataArraySteps.TRANSMIT_DATA_ARRAY_COMPLETE:
                        this.operationInProgress = false;
                        this.currentOperation = enCurrentOperation.NONE;
                        return true;
                }
                Thread.Sleep(25);
            }
            this.currentOperation = enCurrentOperation.NONE;
            return false;
        }

        /// <summary>
        /// Asks the remote site to finish the exclusive connection and waits for the reply. Both
        /// success and failure remove the site record and clear currSiteKey. Because the method
        /// returns nothing, a failure shows only as errorlevel 17 and its message.
        /// </summary>
        internal void DisconnectSite()
        {
            this.currentOperation = enCurrentOperation.DISCONNECT_SITE;
            this.operationInProgress = true;
            this.disconnectStep = enDisconnectSteps.START_DISCONNECTING;
            while (this.operationInProgress)
            {
                switch (this.disconnectStep)
                {
                    case enDisconnectSteps.START_DISCONNECTING:
                        if (!Program.suppressProgressReport)
                        {
                            Console.Write("Finish exclusive connection ");
                        }
                        Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                        this.disconnectStep = enDisconnectSteps.FINISH_EXCLUSIVE_CONNECTION;
                        // The step is set to its waiting value before the request, as in the other
                        // loops.
                        this.tcpSendReceiveManager.DisconnectRemoteSite(this.currSiteKey, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        break;

                    // Set by the callback's completed-reply branch for DISCONNECT_SITE.
                    case enDisconnectSteps.EXCLUSIVE_CONNECTION_FINISHED:
                        this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                        this.currSiteKey = string.Empty;
                        this.operationInProgress = false;
                        break;
                }
                Thread.Sleep(25);
            }
            this.currentOperation = enCurrentOperation.NONE;
        }

        /// <summary>
        /// Tells the callbacks which operation a reply belongs to. MAKE_AND_SAVE_PCG_FILE and
        /// PARSE_REF_PCG_FILE send no requests, so the callback has no cases for them.
        /// </summary>
        private enum enCurrentOperation
        {
            NONE,
            CONNECT_SITE,
            GET_DATA_ARRAY,
            MAKE_AND_SAVE_PCG_FILE,
            PARSE_REF_PCG_FILE,
            TRANSMIT_DATA_ARRAY,
            DISCONNECT_SITE
        }

        /// <summary>
        /// ConnectSite states. OPENING_TCP_CONNECTION and COLLECTING_DATA are waiting states, and
        /// DISCONNECT_REMOTE_SITE and DISCONNECT_CONFIRMED are used only for a non-NORMAL
        /// controller type.
        /// </summary>
        private enum enConnectSteps
        {
            START_CONNECTING,
            OPENING_TCP_CONNECTION,
            CONNECTION_ESTABLISHED,
            COLLECTING_DATA,
            DATA_COMPLETE,
            DISCONNECT_REMOTE_SITE,
            DISCONNECT_CONFIRMED
        }

        /// <summary>
        /// GetConfigDataArray states; COLLECTING_DATA_ARRAY means a request is outstanding.
        /// </summary>
        private enum enCollectDataArraySteps
        {
            START_COLLECTING_DATA_ARRAY_0,
            START_COLLECTING_NEXT_DATA_ARRAY,
            COLLECTING_DATA_ARRAY,
            COLLECTING_DATA_ARRAY_COMPLETE
        }

        /// <summary>
        /// Groups in the order ParseRefPcgFile parses them. PARSE_CONFIG_DATA_END is the final
        /// check step, not a group parse.
        /// </summary>
        private enum enParseRefPcgFileSteps
        {
            PARSE_LIMITS,
            PARSE_FLAGS,
            PARSE_LONG_LIMITS,
            PARSE_EXT_ALRM_TEXTS,
            PARSE_NODE_CONFIG,
            PARSE_PROG_TEXTS,
            PARSE_CONFIG_DATA_END
        }

        /// <summary>
        /// TransmitConfigDataArray states; TRANSMITTING_DATA_ARRAY means a request is waiting for
        /// acknowledgement.
        /// </summary>
        private enum enTransmitDataArraySteps
        {
            START_TRANSMIT_DATA_ARRAY_0,
            START_TRANSMIT_NEXT_DATA_ARRAY,
            TRANSMITTING_DATA_ARRAY,
            TRANSMIT_DATA_ARRAY_COMPLETE
        }

        /// <summary>
        /// DisconnectSite states; FINISH_EXCLUSIVE_CONNECTION means the finishing request is
        /// outstanding.
        /// </summary>
        private enum enDisconnectSteps
        {
            START_DISCONNECTING,
            FINISH_EXCLUSIVE_CONNECTION,
            EXCLUSIVE_CONNECTION_FINISHED
        }
    }
}
