/*
 * Keeps a fixed number of TCP client sockets keyed by a remote-key string, queues outgoing
 * requests for them, sends each one asynchronously and turns the incoming byte stream into
 * validated messages reported through callbacks and events. A client enters through SaveNewClient
 * or RestoreClientConnection, which start a receive; in the CONNECTING stage an "ID" message
 * triggers a "CL" request whose reply completes the connect callback. SendReceive puts requests in
 * a 50-slot buffer that a worker thread moves into per-client sends, and replies reach
 * ProcessRecevedPacket from socket callbacks or a polling thread. Timer handlers resend or abandon
 * unanswered requests and report idle clients.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;

namespace rensalix
{
    /// <summary>
    /// Each constructor subscribes two timer handlers and starts two background loops before
    /// returning, and the loops run until DisposeAll sets the collections they poll to null. Most
    /// per-client work happens under clientListLock, which the C# lock statement makes reentrant,
    /// so helpers that lock again can be called from code that already holds it.
    /// </summary>
    public class TCP_IP_Port_Manager
    {
        #region  Declarations

        #region  Event handling
        /// <summary>
        /// Raised after a socket error has already closed the affected client, with MODULE_NAME as
        /// the first argument. Each event in this region keeps its handlers in a private delegate
        /// field through explicit add and remove accessors, so DisposeAll can drop every subscriber
        /// at once by setting those fields to null.
        /// </summary>
        public delegate void SocketExceptionNotificationDelegate(string moduleName, SocketException se);
        private SocketExceptionNotificationDelegate OnSocketExceptionNotificationEvent;
        public event SocketExceptionNotificationDelegate OnSocketExceptionNotification
        {
            add { OnSocketExceptionNotificationEvent += value; }
            remove { OnSocketExceptionNotificationEvent -= value; }
        }

        /// <summary>
        /// Raised for non-socket exceptions: a null socket or callback passed to SaveNewClient or
        /// RestoreClientConnection, and unexpected errors while sending or receiving, after
        /// FinishForException has closed the client.
        /// </summary>
        public delegate void ExceptionNotificationDelegate(string moduleName, Exception e);
        private ExceptionNotificationDelegate OnExceptionNotificationEvent;
        public event ExceptionNotificationDelegate OnExceptionNotification
        {
            add { OnExceptionNotificationEvent += value; }
            remove { OnExceptionNotificationEvent -= value; }
        }
        /// <summary>
        /// Raised by the one-second timer when a connected client has stayed INACTIVE for
        /// inactivityInterval_Limit consecutive ticks; the count then restarts, so with the default
        /// limit an idle client is reported again every 60 seconds.
        /// </summary>
        public delegate void ClientInactivityNotificationDelegate(string remoteKey);
        private ClientInactivityNotificationDelegate OnClientInactivityNotificationEvent;
        public event ClientInactivityNotificationDelegate OnClientInactivityNotification
        {
            add { OnClientInactivityNotificationEvent += value; }
            remove { OnClientInactivityNotificationEvent -= value; }
        }
        /// <summary>
        /// Raised with the remote key whenever ExecuteDisconnect, FinishForSocketException or
        /// FinishForException closes a client's socket; the client's slot and key stay registered.
        /// </summary>
        public delegate void ClientShutdownDelegate(string remoteKey);
        private ClientShutdownDelegate OnClientShutdownEvent;
        public event ClientShutdownDelegate OnClientShutdown
        {
            add { OnClientShutdownEvent += value; }
            remove { OnClientShutdownEvent -= value; }
        }

        /// <summary>
        /// Carries a debug event kind, the bytes involved (null for pure state changes such as
        /// CLIENT_CONNECTED or RESPONSE_DELAY_DETECTED) and the remote key of the client concerned.
        /// </summary>
        public delegate void DebugEventDelegate(TCP_Globals.enDebugEvents debugEvent, Byte[] data, string remoteKey);
        private DebugEventDelegate OnDebugEventEvent;
        public event DebugEventDelegate OnDebugEvent
        {
            add { OnDebugEventEvent += value; }
            remove { OnDebugEventEvent -= value; }
        }

        /// <summary>
        /// Receives multi-line text made of the module prefix, a tab and the method name,
        /// describing framing and validation results inside ProcessRecevedPacket.
        /// </summary>
        public delegate void DebugMessageDelegate(string debugMessage);
        private DebugMessageDelegate OnDebugMessageEvent;
        public event DebugMessageDelegate OnDebugMessage
        {
            add { OnDebugMessageEvent += value; }
            remove { OnDebugMessageEvent -= value; }
        }
        #endregion

        // MODULE_NAME for debug and exception messages
        private const string MODULE_NAME = "TCP_IP_Port";

        /// <summary>
        /// Default wait for a response, in milliseconds; the first constructor pairs it with 12
        /// timer ticks of 250 ms, which give the same 3000 ms.
        /// </summary>
        const   short RESPONSE_DELAY_TIMEOUT_DEFAULT = 3000;
        // Limit of requests to be sent
        private const int INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT = 50;
 
        /// <summary>
        /// Worker that moves queued requests from inputSendRequestBuffer into per-client sends
        /// about every 10 ms; it stops once DisposeAll sets inputSendRequestIndexesList to null.
        /// </summary>
        private Thread CheckInputSendRequestBufferThread;
        /// <summary>
        /// Polling loop that reads bytes already waiting on INACTIVE or WAIT_DATA_AVAILABLE
        /// sockets; it stops once clientList becomes null.
        /// </summary>
        private Thread CheckReceivedPacketThread;

        // Array of input send request buffer
        private TCPinputSendRequest[] inputSendRequestBuffer;
        // List of indexes of input send request in the input send request buffer
        private List<int> inputSendRequestIndexesList;
        // Lock of inputSendRequestIndexesList and inputSendRequestBuffer
        private readonly object inputSendRequestLock = new object();
        // clientManagement_All is the array of client management structures.
        private TCPclientManagement[] clientManagement_All;
        // clientList contains keys (the unique combinations remote IP addresses and remote ports)
        // and indexes of the clients connected to the server.
        private SortedList<string, int> clientList;
        // Lock of clientList and clientManagement_All
        private readonly object clientListLock = new object();

        /// <summary>
        /// Counter raised by one for each "SW" message handled while CONNECTED and set back to zero
        /// by most other message paths and once it reaches 10, so it stays between 0 and 10.
        /// </summary>
        byte cntDebugWr;

        /// <summary>
        /// Size of the fixed message head: the start byte, a two-byte big-endian length, a
        /// two-character message ID, a one-character status and a four-character response status,
        /// read at offsets 0, 1, 3, 5 and 6.
        /// </summary>
        private const byte minimalRecBytes = 10;
        /// <summary>
        /// Response wait in milliseconds as set by a constructor or SetResponseDelay; the two
        /// limits below are derived from it.
        /// </summary>
        private int responseDelayTimeout;
        /// <summary>
        /// Number of resends the 250 ms handler makes for one request before it reports
        /// NO_RESPONSE.
        /// </summary>
        private int cntResendAttempts_Limit;
        /// <summary>
        /// Number of 250 ms ticks a client may wait in WAIT_RECEIVE or WAIT_DATA_AVAILABLE before
        /// its request is resent or abandoned, for example 3000 / 250 = 12.
        /// </summary>
        private int responseDalay_Limit;
        /// <summary>
        /// Number of one-second ticks of INACTIVE state before OnClientInactivityNotification
        /// fires.
        /// </summary>
        private int inactivityInterval_Limit;

        /// <summary>
        /// Timer whose 250 ms and one-second events drive the response-delay and inactivity checks;
        /// DisposeAll detaches both handlers and releases the reference.
        /// </summary>
        private LibTimer _myTimer;
        /// <summary>
        /// Set while the matching timer handler runs, so a tick that arrives before the previous
        /// one has finished returns at once instead of running the same checks twice.
        /// </summary>
        private bool myTimer_OnInterval250msExpired_InProgress;
        private bool myTimer_OnInterval1sExpired_InProgress;
        #endregion

        #region  Constructor method
        /******************************************************* Constructor method*************************/
        public TCP_IP_Port_Manager(int clientNumberLimit, LibTimer myTimer)
        {
            // Initialize input send request buffer and indexes list
            inputSendRequestBuffer = new TCPinputSendRequest[INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT];
            // Holds the buffer slot numbers of queued requests in the order they were queued; the
            // worker thread walks this list rather than the whole array, so requests for one
            // client are tried oldest first.
            inputSendRequestIndexesList = new List<int>();

            // Initialize client management arrays
            clientManagement_All = new TCPclientManagement[clientNumberLimit];
            // Maps each remote key to its slot in clientManagement_All. The array length,
            // clientNumberLimit, is the hard limit on registered clients, and a slot is null while
            // free.
            clientList = new SortedList<string, int>();

            responseDelayTimeout = TCP_IP_Port_Manager.RESPONSE_DELAY_TIMEOUT_DEFAULT;
            // 12 ticks of 250 ms equal the 3000 ms default.
            responseDalay_Limit = 12;   // 12 * 250 = 3000
            // Five resends of 3000 ms each match the 15000 / responseDelayTimeout rule used by the
            // other constructor and SetResponseDelay (15000 / 3000 = 5).
            cntResendAttempts_Limit = 5;
            // inactivityInterval_Limit is arbitrary
            inactivityInterval_Limit = 60;

            // The timer belongs to the caller; DisposeAll detaches from it but never disposes it.
            _myTimer = myTimer;
            // Both handlers take clientListLock, so response-delay and inactivity checks never run
            // at the same time as packet processing for any client.
            _myTimer.OnInterval250msExpired += new LibTimer.Interval250msExpiredDelegate(LibTimer_OnInterval250msExpired);
            _myTimer.OnInterval1sExpired += new LibTimer.Interval1sExpiredDelegate(LibTimer_OnInterval1sExpired);

            // Initialize thread that verifies the input send request buffer
            CheckInputSendRequestBufferThread = new Thread(CheckInputSendRequestBuffer);
            // Both threads start here, before any client is registered, and find empty collections
            // until SaveNewClient or SendReceive fills them.
            CheckInputSendRequestBufferThread.Start();
            CheckReceivedPacketThread = new Thread(CheckReceivedPacket);
            CheckReceivedPacketThread.Start();
        }
        /// <summary>
        /// Same setup as the first constructor, but the limits come from the caller's timeout by
        /// integer division: 2000 ms gives 2000 / 250 = 8 ticks and 15000 / 2000 = 7 resends. A
        /// timeout of 0 throws DivideByZeroException; values under 250 give a tick limit of 0, so
        /// the first tick already counts as an expired wait.
        /// </summary>
        public TCP_IP_Port_Manager(int clientNumberLimit, int responseDelayTimeout, LibTimer myTimer)
        {
            // Initialize input send request buffer and indexes list
            inputSendRequestBuffer = new TCPinputSendRequest[INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT];
            inputSendRequestIndexesList = new List<int>();

            // Initialize client management arrays
            clientManagement_All = new TCPclientManagement[clientNumberLimit];
            clientList = new SortedList<string, int>();

            this.responseDelayTimeout = responseDelayTimeout;
            this.responseDalay_Limit = responseDelayTimeout / 250;
            this.cntResendAttempts_Limit = 15000 / responseDelayTimeout;
            // inactivityInterval_Limit is arbitrary
            inactivityInterval_Limit = 60;

            _myTimer = myTimer;
            _myTimer.OnInterval250msExpired += new LibTimer.Interval250msExpiredDelegate(LibTimer_OnInterval250msExpired);
            _myTimer.OnInterval1sExpired += new LibTimer.Interval1sExpiredDelegate(LibTimer_OnInterval1sExpired);

            // Initialize thread that verifies the input send request buffer
            CheckInputSendRequestBufferThread = new Thread(CheckInputSendRequestBuffer);
            CheckInputSendRequestBufferThread.Start();
            CheckReceivedPacketThread = new Thread(CheckReceivedPacket);
            CheckReceivedPacketThread.Start();
        }
        #endregion

        #region  Dispose method
        /// <summary>
        /// Tears the instance down in a fixed order: subscribers are dropped first so no event
        /// fires during cleanup, then the timer handlers are detached, then each collection is
        /// emptied and set to null under its own lock. Those nulls are what end the two worker
        /// loops, which test the fields at the top of each pass.
        /// </summary>
        public void DisposeAll()
        {
            // Discard event handling
            OnSocketExceptionNotificationEvent = null;
            OnExceptionNotificationEvent = null;
            OnClientInactivityNotificationEvent = null;
            OnClientShutdownEvent = null;
            OnDebugEventEvent = null;
            OnDebugMessageEvent = null;
            OnAsyncTCPmessageReceivedEvent = null;

            // Removing a newly built delegate works because delegates made from the same target
            // and method compare equal.
            _myTimer.OnInterval1sExpired -= new LibTimer.Interval1sExpiredDelegate(LibTimer_OnInterval1sExpired);
            _myTimer.OnInterval250msExpired -= new LibTimer.Interval250msExpiredDelegate(LibTimer_OnInterval250msExpired);
            _myTimer = null;

            // Discard inputSendRequestBuffer
            lock (inputSendRequestLock)
            {
                if (inputSendRequestIndexesList.Count > 0)
                {
                    // Only slots listed as queued can hold a request, since slots are filled and
                    // freed together with their list entries, so clearing these empties the
                    // buffer.
                    foreach (int i in inputSendRequestIndexesList)
                    {
                        inputSendRequestBuffer[i] = null;
                    }
                    inputSendRequestIndexesList.Clear();
                }
                // Setting the list to null is the stop signal for CheckInputSendRequestBuffer.
                inputSendRequestBuffer = null;
                inputSendRequestIndexesList = null;
            }

            // Discard clientManagement_All
            lock (clientListLock)
            {
                if (clientList.Count > 0)
                {
                    // Each registered key owns exactly one occupied slot, so disposing the slots
                    // reached through clientList.Values releases every client.
                    IList<int> indexes = clientList.Values;
                    foreach (int index in indexes)
                    {
                        clientManagement_All[index].DisposeComponents();
                        clientManagement_All[index] = null;
                    }
                    clientList.Clear();
                }
                clientManagement_All = null;
                // A null clientList ends the CheckReceivedPacket loop and makes the timer handlers
                // and the key lookups do nothing.
                clientList = null;
            }
        }
        #endregion

        /// <summary>
        /// Runs every 250 ms under clientListLock. For each client with an outstanding request that
        /// is waiting for data, it counts ticks; when the count reaches responseDalay_Limit it
        /// resends the same request and reports RESPONSE_DELAY, until cntRetry passes
        /// cntResendAttempts_Limit, then it reports NO_RESPONSE and clears the request. With
        /// default limits and cntRetry counting up from 0, resends happen after 3, 6, 9, 12 and 15
        /// seconds and NO_RESPONSE follows at 18 seconds.
        /// </summary>
        private void LibTimer_OnInterval250msExpired()
        {
            if (myTimer_OnInterval250msExpired_InProgress)
                return;
            myTimer_OnInterval250msExpired_InProgress = true;

            // Verify response delay
            lock (clientListLock)
            {
                if ((clientList != null) && (clientList.Count > 0))
                {
                    // The values are copied because callbacks run inside the loop on this thread,
                    // which already holds the reentrant lock, and a callback that calls
                    // RemoveClient or SaveNewClient would otherwise change the collection being
                    // enumerated.
                    List<int> indexes = new List<int>();
                    indexes.AddRange(clientList.Values);

                    int cntResponseDelayDetected = 0;
                    foreach (int clientManagementIndex in indexes)
                    {
                        // At most 10 resends per tick; once that count is reached the remaining
                        // clients are skipped entirely for this tick, their tick counters
                        // included.
                        if (cntResponseDelayDetected < 10)
                        {
                            TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
                            // A non-null sendRequest means a request is outstanding; idle clients
                            // and closed sockets are not timed.
                            if ((clientManagement != null) && clientManagement.client.Connected && (clientManagement.sendRequest != null))
                            {
                                if ((clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.WAIT_RECEIVE) ||
                                    (clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE))
                                {
                                    // One count per 250 ms tick while waiting; at the default
                                    // limit of 12 the wait expires after 3 seconds.
                                    clientManagement.cntResponseDalay++;
                                    if (clientManagement.cntResponseDalay >= responseDalay_Limit)
                                    {
                                        clientManagement.cntResponseDalay = 0;
                                        // The comparison is inclusive, so with a limit of 5 the
                                        // fifth expiry still resends and the sixth gives up.
                                        clientManagement.cntRetry++;
                                        if (clientManagement.cntRetry <= this.cntResendAttempts_Limit)
                                        {
                                            // The event response delay detected
                                            if (clientManagement.sendRequest.AsyncResponse_Callback != null)
                                                clientManagement.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.RESPONSE_DELAY, null, 0, clientManagement.remoteKey, clientManagement.sendRequest.state));
                                            if (this.OnDebugEventEvent != null)
                                                this.OnDebugEventEvent(TCP_Globals.enDebugEvents.RESPONSE_DELAY_DETECTED, null, clientManagement.remoteKey);
                                            // Discard incomplete message if any
                                            DiscardIncompleteMessage(clientManagementIndex);
                                            // Start again to write
                                            clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.SENDING;
                                            // The partial reply was dropped just above so bytes of
                                            // the late reply are not joined to the new one, and
                                            // the status was set to SENDING so SendData_End treats
                                            // the completion as a fresh send and starts waiting
                                            // again; the same sendBytes go out unchanged.
                                            SendRequest_Async(clientManagementIndex);
                                            cntResponseDelayDetected++;
                                        }
                                        else  // No response received
                                        {
                                            // The event no response
                                            if (clientManagement.sendRequest.AsyncResponse_Callback != null)
                                                clientManagement.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.NO_RESPONSE, null, 0, clientManagement.remoteKey, clientManagement.sendRequest.state));
                                            if (this.OnDebugEventEvent != null)
                                                this.OnDebugEventEvent(TCP_Globals.enDebugEvents.REMOTE_NOT_RESPONDING, null, clientManagement.remoteKey);

                                            if (clientManagement != null)
                                            {
                                                // Relaese memory after a response
                                                clientManagement.ResetSendRequest();
                                                // Going INACTIVE makes the client eligible again for
                                                // CheckReceivedPacket polling and, once sendRequest
                                                // is null, for the worker thread's next queued
                                                // request.
                                                clientManagement.ResetRecMessage();
                                                clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
                                            }
                                        }// else

                                    }// if (clientManagement.cntResponseDalay >= responseDalay_Limit)
                                }// if ((clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.WAIT_RECEIVE) ||
                            }// if ((clientManagement != null) && clientManagement.client.Connected && (clientManagement.sendRequest != null))
                        }// if (cntResponseDelayDetected < 10)
                    }// foreach (int clientManagementIndex in indexes)
                }// if ((clientList != null) && (clientList.Count > 0))
            }
            myTimer_OnInterval250msExpired_InProgress = false;
        }

        /// <summary>
        /// Runs every second under clientListLock. A connected client that is not DISCONNECTED
        /// gains one count per tick while INACTIVE and is reset to zero in any other state; at
        /// inactivityInterval_Limit it raises OnClientInactivityNotification and starts counting
        /// again. Received bytes and handled messages also clear the count elsewhere, so with the
        /// default of 60 only a full minute without traffic or requests triggers it.
        /// </summary>
        private void LibTimer_OnInterval1sExpired()
        {
            if (myTimer_OnInterval1sExpired_InProgress)
                return;

            myTimer_OnInterval1sExpired_InProgress = true;

            // Verify inactivity
            lock (clientListLock)
            {
                if ((clientList != null) && (clientList.Count > 0))
                {
                    List<int> indexes = new List<int>();
                    indexes.AddRange(clientList.Values);

                    int cntInactivityDetected = 0;
                    foreach (int clientManagementIndex in indexes)
                    {
                        // Up to 20 notifications per tick; clients after that are skipped for this
                        // tick, their counts unchanged.
                        if (cntInactivityDetected < 20)
                        {
                            TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
                            // Clients marked DISCONNECTED by a close or an error keep their slot
                            // but are not counted.
                            if ((clientManagement != null) && clientManagement.client.Connected && (clientManagement.remoteStatus != TCPclientManagement.enRemoteStatus.DISCONNECTED))
                            {
                                if (clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.INACTIVE)
                                {
                                    clientManagement.cntInactivity++;
                                    if (clientManagement.cntInactivity >= inactivityInterval_Limit)
                                    {
                                        clientManagement.cntInactivity = 0;
                                        if (this.OnClientInactivityNotificationEvent != null)
                                            this.OnClientInactivityNotificationEvent(clientManagement.remoteKey);
                                        cntInactivityDetected++;
                                    }
                                }
                                else
                                {
                                    // Any send or receive activity restarts the idle count.
                                    clientManagement.cntInactivity = 0;
                                }
                            }
                        }
                    }
                }
            }

            myTimer_OnInterval1sExpired_InProgress = false;
        }

        #region  LIBRARY SERVICE METHODS
        #region  External Service Methods
        /// <summary>
        /// Takes effect on the next timer tick because the handlers read these fields on each tick;
        /// counts already accumulated are kept. Example: 5000 ms gives 5000 / 250 = 20 ticks and
        /// 15000 / 5000 = 3 resends. A value of 0 stores the timeout and then throws
        /// DivideByZeroException before the limits change.
        /// </summary>
        public void SetResponseDelay(int responseDelayTimeout)
        {
            this.responseDelayTimeout = responseDelayTimeout;
            this.responseDalay_Limit = responseDelayTimeout / 250;
            this.cntResendAttempts_Limit = 15000 / responseDelayTimeout;
        }

        /// <summary>
        /// Returns false for a null key, for an unknown key and after DisposeAll has nulled
        /// clientList.
        /// </summary>
        public bool ContainsClient(string remoteKey)
        {
            lock (clientListLock)
            {
                if ((remoteKey != null) && (clientList != null) && (clientList.ContainsKey(remoteKey)))
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// True only when the key is registered, its slot is filled, the slot has a socket and that
        /// socket reports Connected.
        /// </summary>
        public bool IsConnected(string remoteKey)
        {
            lock (clientListLock)
            {
                if ((remoteKey != null) && (clientList != null) && clientList.ContainsKey(remoteKey))
                {
                    // The checks run in this order so a freed slot or a missing socket yields
                    // false instead of an exception.
                    if ((clientManagement_All[clientList[remoteKey]] != null) &&
                        (clientManagement_All[clientList[remoteKey]].client != null) &&
                        (clientManagement_All[clientList[remoteKey]].client.Connected))
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns -1 when the key is null or unknown or the list is gone. The lock is reentrant,
        /// so callers that already hold clientListLock may call this.
        /// </summary>
        private int GetClientManagementIndex(string remoteKey)
        {
            lock (clientListLock)
            {
                if ((remoteKey != null) && (clientList != null) && clientList.ContainsKey(remoteKey))
                    return clientList[remoteKey];
                else
                    return -1;
            }
        }
        /// <summary>
        /// Same lookup as GetClientManagementIndex, but returns the slot's object, or null.
        /// </summary>
        private TCPclientManagement GetClientManagement(string remoteKey)
        {
            lock (clientListLock)
            {
                if ((remoteKey != null) && (clientList != null) && clientList.ContainsKey(remoteKey))
                    return clientManagement_All[clientList[remoteKey]];
                else
                    return null;
            }
        }

        /// <summary>
        /// Connect-result callback: connectList is non-null only with COMPLETED, and errorCode
        /// carries the socket error code only with FAILED_FOR_SOCKET_ERROR; every other event
        /// passes 0.
        /// </summary>
        public delegate void GetConnectListCallbackDelegate(string remoteKey, List<TCP_Response_CL.s_TCP_ConnectInfo> connectList, TCP_Globals.enConnectResponseEvents connectResponseEvent, int errorCode);

        /// <summary>
        /// Registers an already connected socket under remoteKey in the first free slot and posts
        /// an asynchronous receive; the connect callback is kept in a new TCPsendRequest and
        /// reports COMPLETED once the handshake in ProcessRecevedPacket finishes. A duplicate key
        /// reports ALREADY_CONTAINS_REMOTE_CLIENT and a full table reports CLIENT_LIST_FULL, both
        /// through the callback on the caller's thread.
        /// </summary>
        public void SaveNewClient(string remoteKey, Socket client, GetConnectListCallbackDelegate GetConnectList_Callback)
        {
            // The null check throws and catches locally, so null arguments are reported through
            // OnExceptionNotification and the method returns without calling any callback.
            try
            {
                if ((client == null) || (GetConnectList_Callback == null))
                    throw new NullArgumentException("SaveNewClient");
            }
            catch (Exception e)
            {
                if (this.OnExceptionNotificationEvent != null)
                    this.OnExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, e);
                return;
            }

            lock (clientListLock)
            {
                // Verify if client exists
                if (clientList.ContainsKey(remoteKey))
                {
                    // The event remote client already connected type response
                    GetConnectList_Callback(remoteKey, null, TCP_Globals.enConnectResponseEvents.ALREADY_CONTAINS_REMOTE_CLIENT, 0);
                    // The existing client is left untouched and the new socket is not stored.
                    return;
                }

                // Verify if clientList limit is reached
                int clientIndex = -1;
                // First-fit search, so slots freed by RemoveClient are reused. With a limit of 3
                // and slots 0 and 2 taken, the new client gets slot 1.
                for (int i = 0; i < clientManagement_All.Length; i++)
                {
                    if (clientManagement_All[i] == null)
                    {
                        clientIndex = i;
                        break;
                    }
                }

                // clientIndex stays -1 only when every slot is occupied.
                if (clientIndex != -1)
                {
                    // Key and slot are filled inside the same lock, so no other thread can see the
                    // key without its management object.
                    clientList[remoteKey] = clientIndex;
                    TCPsendRequest sendRequest = new TCPsendRequest(GetConnectList_Callback);
                    TCPclientManagement clientManagement = new TCPclientManagement(remoteKey, client, sendRequest);
                    clientManagement_All[clientIndex] = clientManagement;
                    // Send debug message
                    if (this.OnDebugEventEvent != null)
                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CLIENT_CONNECTED, null, remoteKey);

                    // Start async receive
                    clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_RECEIVE;
                    // Marking the receive as pending before BeginReceive keeps ReceiveData_Start
                    // from posting a second overlapping receive; ReceiveData_End clears the flag.
                    clientManagement.beginReceiveActive = true;
                    try
                    {
                        // The remote key, not the object, is passed as state, so ReceiveData_End
                        // looks the client up again and quietly ignores one that was removed in
                        // the meantime.
                        clientManagement.client.BeginReceive(clientManagement.recPacket, 0, TCPclientManagement.DATA_SIZE, SocketFlags.None, new AsyncCallback(ReceiveData_End), clientManagement.remoteKey);
                    }
                    catch (SocketException se)
                    {
                        // The callback gets the failure before RemoveClient frees the slot and
                        // disposes its components; the socket exception event comes last.
                        if (clientManagement.sendRequest.GetConnectList_Callback != null)
                            clientManagement.sendRequest.GetConnectList_Callback(clientManagement.remoteKey, null, TCP_Globals.enConnectResponseEvents.FAILED_FOR_SOCKET_ERROR, se.ErrorCode);
                        RemoveClient(remoteKey);
                        if (this.OnSocketExceptionNotificationEvent != null)
                            this.OnSocketExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, se);
                        return;
                    }
                }
                else
                {
                    // The event connections list full type response
                    GetConnectList_Callback(remoteKey, null, TCP_Globals.enConnectResponseEvents.CLIENT_LIST_FULL, 0);
                }
            }
        }

        /// <summary>
        /// Reuses a slot for a new socket: the old socket is shut down and closed if it still
        /// reports Connected, then the receive buffer, partial message, damaged-data stream and
        /// pending request are cleared and both statuses reset. The caller must hold
        /// clientListLock.
        /// </summary>
        private void ResetClientManagementToStartPoint(Socket siteClient, int clientManagementIndex)
        {
            TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
            Socket oldClient = clientManagement.client;
            // Shutdown before Close stops both directions of the old connection first.
            if (oldClient.Connected)
            {
                oldClient.Shutdown(SocketShutdown.Both);
                oldClient.Close();
            }
            clientManagement.client = siteClient;

            clientManagement.remoteStatus = TCPclientManagement.enRemoteStatus.DISCONNECTED;
            clientManagement.beginReceiveActive = false;
            // Reset incomplet msg and damaged msg length
            clientManagement.recMsgLength = 0;
            // The head fields are cleared so a stale recMsgLength cannot be used to complete a
            // message on the new socket.
            clientManagement.recMsgID = null;
            clientManagement.recStatus = null;
            clientManagement.ResetRecPacket();
            clientManagement.ResetRecMessage();
            // Fresh streams mean bytes from the old connection can never be joined to messages on
            // the new one.
            clientManagement.ms_incompleteMessage = new MemoryStream();
            clientManagement.ms_damagedData = new MemoryStream();
            clientManagement.ResetSendRequest();
            clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
        }

        /// <summary>
        /// Puts a new socket into the existing slot of a registered key and restarts the connect
        /// handshake as SaveNewClient does; an unknown key reports CONNECTING_FAILED through the
        /// callback, and a null socket or callback is reported through OnExceptionNotification
        /// instead.
        /// </summary>
        public void RestoreClientConnection(string remoteKey, Socket client, GetConnectListCallbackDelegate GetConnectList_Callback)
        {
            try
            {
                if ((client == null) || (GetConnectList_Callback == null))
                    throw new NullArgumentException("RestoreClientConnection");
            }
            catch (Exception e)
            {
                if (this.OnExceptionNotificationEvent != null)
                    this.OnExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, e);
                return;
            }

            lock (clientListLock)
            {
                // Verify if client exists
                int clientManagementIndex = GetClientManagementIndex(remoteKey);
                // GetClientManagementIndex and GetClientManagement lock again; the lock is
                // reentrant, so this does not block.
                if (clientManagementIndex != -1)
                {
                    // Fetched before the reset, which changes this same object in place, so the
                    // reference stays valid afterwards.
                    TCPclientManagement clientManagement = GetClientManagement(remoteKey);
                    ResetClientManagementToStartPoint(client, clientManagementIndex);
                    // Send debug message
                    if (this.OnDebugEventEvent != null)
                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CLIENT_CONNECTED, null, remoteKey);

                    // A new request replaces the one cleared by the reset so the handshake can
                    // report its result to this caller's callback.
                    clientManagement.sendRequest = new TCPsendRequest(GetConnectList_Callback);
                    // The reset left the client DISCONNECTED; CONNECTING makes the receive path
                    // treat the next "ID" or "CL" message as part of the handshake and lets the
                    // polling and inactivity loops see the client again.
                    clientManagement.remoteStatus = TCPclientManagement.enRemoteStatus.CONNECTING;
                    clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_RECEIVE;
                    // Start async receive
                    clientManagement.beginReceiveActive = true;

                    try
                    {
                        clientManagement.client.BeginReceive(clientManagement.recPacket, 0, TCPclientManagement.DATA_SIZE, SocketFlags.None, new AsyncCallback(ReceiveData_End), clientManagement.remoteKey);
                    }
                    catch (SocketException se)
                    {
                        if (clientManagement.sendRequest.GetConnectList_Callback != null)
                            clientManagement.sendRequest.GetConnectList_Callback(remoteKey, null, TCP_Globals.enConnectResponseEvents.FAILED_FOR_SOCKET_ERROR, se.ErrorCode);
                        RemoveClient(remoteKey);
                        if (this.OnSocketExceptionNotificationEvent != null)
                            this.OnSocketExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, se);
                        return;
                    }
                }
                else
                {
                    // The event remote client don't exists type response
                    GetConnectList_Callback(remoteKey, null, TCP_Globals.enConnectResponseEvents.CONNECTING_FAILED, 0);
                }
            }
        }

        /// <summary>
        /// Does nothing for an unknown key. Otherwise the key is removed first, then the debug
        /// event fires, then the slot's components are disposed and the slot is freed for reuse.
        /// Callers that already hold clientListLock may call it because the lock is reentrant.
        /// </summary>
        public void RemoveClient(string remoteKey)
        {
            lock (clientListLock)
            {
                int clientManagementIndex = GetClientManagementIndex(remoteKey);
                if (clientManagementIndex != -1)
                {
                    clientList.Remove(remoteKey);
                    if (this.OnDebugEventEvent != null)
                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.REMOTE_CLIENT_REMOVED, null, remoteKey);

                    clientManagement_All[clientManagementIndex].DisposeComponents();
                    clientManagement_All[clientManagementIndex] = null;
                }
            }
        }
        #endregion

        #region  AsyncSend and Receive
        /// <summary>
        /// Posts the whole of sendBytes for the client in the given slot; completion lands in
        /// SendData_End with the remote key as state. Every caller here already holds
        /// clientListLock. A SocketException thrown at once closes the client through
        /// FinishForSocketException before the exception event is raised.
        /// </summary>
        private void SendRequest_Async(int clientManagementIndex)
        {
            TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
            try
            {
                clientManagement.client.BeginSend(clientManagement.sendRequest.sendBytes, 0, clientManagement.sendRequest.sendBytes.Length, SocketFlags.None, new AsyncCallback(SendData_End), clientManagement.remoteKey);
            }
            catch (SocketException se)
            {
                int errCode = se.ErrorCode;
                FinishForSocketException(clientManagementIndex, errCode);
                if (this.OnSocketExceptionNotificationEvent != null)
                    this.OnSocketExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, se);
            }
        }

        /// <summary>
        /// Completes a send and decides what comes next. The client is looked up again by key and
        /// ignored if removed, without a socket or no longer connected. After a send made in
        /// SENDING state, a CONNECTED client whose request status is "0" is finished at once and
        /// goes INACTIVE, while other requests wait for the reply by async receive or by polling; a
        /// CONNECTING client waits for a reply unless its request status is "0".
        /// </summary>
        private void SendData_End(IAsyncResult iar)
        {
            // AsyncState is the remote key passed to BeginSend.
            string remoteKey = (string)iar.AsyncState;
            lock (clientListLock)
            {
                TCPclientManagement clientManagement = GetClientManagement(remoteKey);
                int clientManagementIndex = GetClientManagementIndex(remoteKey);

                if (clientManagement == null)
                    return;
                if (clientManagement.client == null)
                    return;
                if (!clientManagement.client.Connected)
                    return;

                try
                {
                    // EndSend reports errors of the send as exceptions, which the catches below
                    // turn into closing the client.
                    int sizeofs = clientManagement.client.EndSend(iar);

                    if (sizeofs > 0)
                    {
                        if (clientManagement.sendRequest != null)
                        {
                            byte[] bytes = clientManagement.sendRequest.sendBytes;
                            // The event message sent
                            if (this.OnDebugEventEvent != null)
                                this.OnDebugEventEvent(TCP_Globals.enDebugEvents.REQUEST_MESSAGE_SENT, bytes, clientManagement.remoteKey);
                        }
                        // Only a send made in SENDING state moves the state machine; otherwise
                        // only the debug event above is raised.
                        if (clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.SENDING)
                        {
                            if (clientManagement.remoteStatus == TCPclientManagement.enRemoteStatus.CONNECTED)
                            {
                                if (clientManagement.sendRequest != null)
                                {
                                    // A request whose status is "0" is treated as needing no
                                    // reply, so the request is cleared and the client goes
                                    // straight back to INACTIVE.
                                    if (clientManagement.sendRequest.status == "0")
                                    {
                                        clientManagement.ResetSendRequest();
                                        clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
                                        return;
                                    }
                                    else
                                    {
                                        // useAsyncReceiveMethod picks the reply path: a posted
                                        // BeginReceive, or WAIT_DATA_AVAILABLE so that
                                        // CheckReceivedPacket reads the bytes once they arrive.
                                        if (clientManagement.useAsyncReceiveMethod)
                                            ReceiveData_Start(clientManagementIndex);
                                        else
                                            clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE;
                                    }
                                }
                            }
                            else if (clientManagement.remoteStatus == TCPclientManagement.enRemoteStatus.CONNECTING)
                            {
                                if (clientManagement.sendRequest != null)
                                {
                                    if (clientManagement.sendRequest.status == "0")
                                    {
                                        return;
                                    }
                                }
                                // During the handshake the reply is awaited with an asynchronous
                                // receive whatever useAsyncReceiveMethod says.
                                ReceiveData_Start(clientManagementIndex);
                            }
                        }
                    }
                }
                catch (SocketException se)
                {
                    // Capture code error
                    int errCode = se.ErrorCode;
                    FinishForSocketException(clientManagementIndex, errCode);
                    if (this.OnSocketExceptionNotificationEvent != null)
                        this.OnSocketExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, se);
                }
                catch (Exception e)
                {
                    FinishForException(clientManagementIndex);
                    if (this.OnExceptionNotificationEvent != null)
                        this.OnExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, e);
                }
            }
        }

        /// <summary>
        /// Puts the client in WAIT_RECEIVE and posts a receive into the cleared packet buffer only
        /// when none is pending, so at most one BeginReceive is outstanding per client. Exceptions
        /// from BeginReceive go to the caller.
        /// </summary>
        private void ReceiveData_Start(int clientManagementIndex)
        {
            TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
            clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_RECEIVE;

            if (clientManagement.beginReceiveActive == false)
            {
                clientManagement.ResetRecPacket();
                clientManagement.beginReceiveActive = true;
                clientManagement.client.BeginReceive(clientManagement.recPacket, 0, TCPclientManagement.DATA_SIZE, SocketFlags.None, new AsyncCallback(ReceiveData_End), clientManagement.remoteKey);
            }
        }

        /// <summary>
        /// Completes an asynchronous receive under clientListLock. The client is found again by key
        /// and a removed client is ignored. A positive byte count goes to ProcessRecevedPacket,
        /// which reads from offset 0 of recPacket.
        /// </summary>
        private void ReceiveData_End(IAsyncResult iar)
        {
            string remoteKey = (string)iar.AsyncState;
            lock (clientListLock)
            {
                TCPclientManagement clientManagement = GetClientManagement(remoteKey);
                int clientManagementIndex = GetClientManagementIndex(remoteKey);

                if (clientManagement == null)
                    return;

                // Cleared before anything else so processing below may post the next receive
                // through ReceiveData_Start.
                clientManagement.beginReceiveActive = false;

                if (clientManagement.client == null)
                    return;
                if (!clientManagement.client.Connected)
                    return;

                try
                {
                    int recv = clientManagement.client.EndReceive(iar);

                    // Zero bytes from EndReceive means the peer closed its side of the connection,
                    // which leads to ExecuteDisconnect.
                    if (recv == 0)
                    {
                        ExecuteDisconnect(clientManagement.remoteKey);
                        return;
                    }
                    else
                    {
                        ProcessRecevedPacket(recv, clientManagementIndex);
                    }
                }
                catch (SocketException se)
                {
                    // Capture code error
                    int errCode = se.ErrorCode;
                    FinishForSocketException(clientManagementIndex, errCode);
                    if (this.OnSocketExceptionNotificationEvent != null)
                        this.OnSocketExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, se);
                }
                catch (Exception e)
                {
                    FinishForException(clientManagementIndex);
                    if (this.OnExceptionNotificationEvent != null)
                        this.OnExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, e);
                }
            }
        }

        /// <summary>
        /// Polling loop for data that no posted receive is waiting for. About every 10 ms it
        /// checks, under clientListLock, each connected client that is INACTIVE or
        /// WAIT_DATA_AVAILABLE, and reads with a blocking Receive only when Available reports
        /// waiting bytes. Unsolicited messages from idle clients and replies in polling mode arrive
        /// here.
        /// </summary>
        private void CheckReceivedPacket()
        {
            int cntPause = 0;
            // Tested without the lock only to end the loop after DisposeAll; the test inside the
            // lock guards the actual work.
            while (clientList != null)
            {
                cntPause++;

                // Check client socket for packets waiting to be read
                lock (clientListLock)
                {
                    if ((clientList != null) && (clientList.Count > 0))
                    {
                        // Snapshot of slot numbers, so processing callbacks that add or remove
                        // clients do not disturb the enumeration.
                        List<int> indexes = new List<int>();

                        indexes.AddRange(clientList.Values);

                        // At most 10 reads per pass, which bounds how long one pass holds
                        // clientListLock when many clients have data.
                        int cntReadAvailable = 0;
                        foreach (int clientManagementIndex in indexes)
                        {
                            if (cntReadAvailable < 10)
                            {
                                TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
                                if ((clientManagement != null) && clientManagement.client.Connected &&
                                    (clientManagement.remoteStatus != TCPclientManagement.enRemoteStatus.DISCONNECTED))
                                {
                                    if ((clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.INACTIVE) ||
                                        (clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE))
                                    {
                                        // Available is the count of bytes already received and
                                        // waiting; zero means Receive would block, so the client
                                        // is skipped.
                                        int availableBytes = clientManagement.client.Available;

                                        if (availableBytes > 0)
                                        {
                                            // Reset inactivity count
                                            clientManagement.cntInactivity = 0;
                                            // Receive data from the client socket
                                            try
                                            {
                                                // Status goes to WAIT_RECEIVE before processing so
                                                // the tail of ProcessRecevedPacket decides whether
                                                // the client returns to INACTIVE or keeps waiting.
                                                clientManagement.ResetRecPacket();
                                                clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_RECEIVE;
                                                int recv = clientManagement.client.Receive(clientManagement.recPacket, 0, TCPclientManagement.DATA_SIZE, SocketFlags.None);

                                                // Processing starts at offset 0 of the freshly
                                                // cleared recPacket.
                                                ProcessRecevedPacket(recv, clientManagementIndex);
                                                cntReadAvailable++;
                                            }
                                            catch (SocketException se)
                                            {
                                                // Capture code error
                                                int errCode = se.ErrorCode;
                                                FinishForSocketException(clientManagementIndex, errCode);
                                                if (this.OnSocketExceptionNotificationEvent != null)
                                                    this.OnSocketExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, se);
                                            }

                                            catch (Exception e)
                                            {
                                                FinishForException(clientManagementIndex);
                                                if (this.OnExceptionNotificationEvent != null)
                                                    this.OnExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, e);
                                            }

                                        }//if (availableBytes > 0)
                                    }//if ((clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.INACTIVE) ||
                                }//if ((clientManagement != null) && clientManagement.client.Connected &&

                            }//if (cntReadAvailable < 10)

                        }//foreach (int clientManagementIndex in indexes)

                    }// if ((clientList != null) && (clientList.Count > 0))
                }
                // cntPause counts passes and wraps to 0 after 500.
                if (cntPause >= 500)
                {
                    cntPause = 0;
                }
                // The sleep is outside the lock so socket callbacks, timers and the send worker
                // can take it between passes.
                Thread.Sleep(10);
            }// while (clientList != null)
        }

        /// <summary>
        /// Splits recv bytes of recPacket into messages, handling several messages per packet and
        /// messages split across packets; i is the read offset and recv the bytes still unread. A
        /// stored partial message is completed first; otherwise bytes are skipped until a valid
        /// head is found, each skipped byte logged as damaged. A complete message is checked
        /// further for "SW" and "IN", then dispatched by remoteStatus, and the final status decides
        /// whether the client waits again or becomes INACTIVE.
        /// </summary>
        private void ProcessRecevedPacket(int recv, int clientManagementIndex)
        {
            TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
            short dbgLen = 0;
            Boolean isHeadOk;
            int i = 0;

            // Each pass of this loop handles one message or one stored partial; it ends when every
            // byte is used or a partial has been stored.
            while (recv > 0)
            {
                isHeadOk = false;

                // ms_incompleteMessage holds either nothing or a partial message that already
                // includes its 10-byte head, so recMsgLength is known here. Example: length 40
                // with 25 stored needs 15 more; a 20-byte packet completes it and leaves 5 bytes
                // for the next pass of the loop.
                if (clientManagement.ms_incompleteMessage.Length >= minimalRecBytes)
                {
                    // Bytes still missing: the head's length minus what is stored.
                    short bytesNeededtoComplete = (short)(clientManagement.recMsgLength - (short)clientManagement.ms_incompleteMessage.Length);

                    if (recv >= bytesNeededtoComplete)
                    {
                        // Complete message
                        clientManagement.recMsgBytes = new Byte[clientManagement.recMsgLength];
                        Buffer.BlockCopy(clientManagement.ms_incompleteMessage.ToArray(), 0, clientManagement.recMsgBytes, 0, (int)clientManagement.ms_incompleteMessage.Length);
                        // New bytes are taken from offset 0 because a stored partial can only
                        // exist when a packet starts: it is reset when completed, and the method
                        // returns right after storing one.
                        Buffer.BlockCopy(clientManagement.recPacket, 0, clientManagement.recMsgBytes, (int)clientManagement.ms_incompleteMessage.Length, bytesNeededtoComplete);

                        recv -= bytesNeededtoComplete;
                        i += bytesNeededtoComplete;

                        // The completed message now lives in recMsgBytes, so the partial store
                        // starts empty.
                        clientManagement.ms_incompleteMessage = new MemoryStream();
                        if (this.cntDebugWr > 0)
                            this.cntDebugWr = 0;
                        if (this.OnDebugMessageEvent != null)
                        {
                            string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                            debugReport += string.Format("'ProcessRecevedPacket': {0} incomplete message completed", clientManagement.recMsgID);
                            debugReport += "\r\n";
                            this.OnDebugMessageEvent(debugReport);
                        }
                    }
                    else
                    {
                        //Append packet to incomplete message
                        string recMsgID = System.Text.Encoding.ASCII.GetString(clientManagement.ms_incompleteMessage.ToArray(), 3, 2);

                        if (this.cntDebugWr > 0)
                            this.cntDebugWr = 0;
                        // The whole packet belongs to the message because it is shorter than what
                        // is still needed; nothing is dispatched until the rest arrives.
                        clientManagement.ms_incompleteMessage.Write(clientManagement.recPacket, 0, recv);

                        if (clientManagement.useAsyncReceiveMethod)
                            ReceiveData_Start(clientManagementIndex);
                        else
                            clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE;

                        if (this.OnDebugMessageEvent != null)
                        {
                            string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                            debugReport += string.Format("'ProcessRecevedPacket': {0} message still incomplete", recMsgID);
                            debugReport += "\r\n";
                            this.OnDebugMessageEvent(debugReport);
                        }
                        return;
                    }
                }
                else
                {
                    // Searches for a valid head: run to the next start byte, then check the ID,
                    // the status, the response status and the length. A failed check drops just
                    // that one start byte and the search resumes at the following byte, so a real
                    // head right after a false one is still found.
                    while (!isHeadOk)
                    {
                        // Run forward until head detection
                        while ((recv > 0) && (clientManagement.recPacket[i] != TCP_Msg_Head.START_BYTE))
                        {
                            recv--;
                            dbgLen++;
                            // Skipped bytes are kept so they can be reported together as one
                            // DAMAGED_DATA_RECEIVED event; dbgLen counts them.
                            clientManagement.ms_damagedData.WriteByte(clientManagement.recPacket[i]);
                            i++;
                        }

                        // A full head must remain to be read; fewer bytes go to the else branch
                        // below.
                        if (recv >= minimalRecBytes)
                        {
                            // Length bytes are big-endian and converted with NetworkToHostOrder:
                            // bytes 0x00 0x28 give 40. The length counts the whole message
                            // including its 10-byte head.
                            short recMsgLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(clientManagement.recPacket, i + 1));   // Message length

                            string recMsgID = Encoding.ASCII.GetString(clientManagement.recPacket, i + 3, 2);            // Message ID
                            string recStatus = Encoding.ASCII.GetString(clientManagement.recPacket, i + 5, 1);            // Message status
                            string responseStatus = Encoding.ASCII.GetString(clientManagement.recPacket, i + 6, 4);            // Response status

                            // Only these message IDs are accepted as heads; anything else is
                            // treated as noise.
                            switch (recMsgID)
                            {
                                case "ID":
                                case "SW":
                                case "CL":
                                case "CN":
                                case "DC":
                                case "IN":
                                case "ER":
                                case "NC":
                                case "RM":
                                case "LP":
                                case "SA":
                                case "NP":
                                case "CP":
                                case "AA":
                                case "FS":
                                case "FT":
                                case "VW":
                                case "HW":
                                case "TN":
                                    isHeadOk = true;
                                    break;

                                default:
                                    // An unknown ID drops only the start byte, and the inner loop
                                    // looks for the next start byte from there.
                                    recv--;
                                    dbgLen++;
                                    clientManagement.ms_damagedData.WriteByte(clientManagement.recPacket[i]);
                                    i++;
                                    isHeadOk = false;
                                    break;
                            }

                            if (isHeadOk)
                            {
                                // The status character must be "0", "1" or "2", the response
                                // status "0000" and the length at least the head size.
                                switch (recStatus)
                                {
                                    case "0":
                                    case "1":
                                    case "2":
                                        if ((responseStatus != "0000") || (recMsgLength < minimalRecBytes))
                                        {
                                            recv--;
                                            dbgLen++;
                                            clientManagement.ms_damagedData.WriteByte(clientManagement.recPacket[i]);
                                            i++;
                                            isHeadOk = false;
                                        }
                                        break;
                                    default:
                                        recv--;
                                        dbgLen++;
                                        clientManagement.ms_damagedData.WriteByte(clientManagement.recPacket[i]);
                                        i++;
                                        isHeadOk = false;
                                        break;
                                }
                            }

                            // The accepted head is stored on the client because the completion
                            // branch and the dispatch below read recMsgLength, recMsgID and
                            // recStatus from there.
                            if (isHeadOk)
                            {
                                clientManagement.recMsgLength = recMsgLength;
                                clientManagement.recMsgID = recMsgID;
                                clientManagement.recStatus = recStatus;

                                // The message runs past this packet: its first recv bytes, head
                                // included, are kept and the method returns to wait for the rest.
                                // Example: 30 bytes left at i with a length of 40 stores 30 and
                                // needs 10 more.
                                if (recMsgLength > recv)
                                {
                                    // Incomplete message
                                    if (this.cntDebugWr > 0)
                                        this.cntDebugWr = 0;
                                    // Stored from offset i, so bytes skipped before the head are
                                    // not part of the message.
                                    clientManagement.ms_incompleteMessage.Write(clientManagement.recPacket, i, recv);
                                    if (clientManagement.useAsyncReceiveMethod)
                                        ReceiveData_Start(clientManagementIndex);
                                    else
                                        clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE;

                                    if (this.OnDebugMessageEvent != null)
                                    {
                                        string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                        debugReport += string.Format("'ProcessRecevedPacket': Incomplete message: {0}", recMsgID);
                                        debugReport += "\r\n";
                                        this.OnDebugMessageEvent(debugReport);
                                    }
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Fewer than 10 bytes remain, so no head can be read; all of them move
                            // to the damaged-data stream and are reported in one event together
                            // with bytes skipped earlier in this packet.
                            if (this.cntDebugWr > 0)
                                this.cntDebugWr = 0;
                            // Discard the remaining bytes, no head can fit in them
                            while (recv > 0)
                            {
                                recv--;
                                dbgLen++;
                                clientManagement.ms_damagedData.WriteByte(clientManagement.recPacket[i]);
                                i++;
                            }
                            if (dbgLen > 0)
                            {
                                dbgLen = 0;
                                byte[] bytes = clientManagement.ms_damagedData.ToArray();
                                clientManagement.ms_damagedData = new MemoryStream();
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.DAMAGED_DATA_RECEIVED, bytes, clientManagement.remoteKey);
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += "'ProcessRecevedPacket': Head was not detected" + "\r\n" + '\t';
                                    debugReport += "'ProcessRecevedPacket': Discarding damaged bytes";
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                            }
                            // With the packet used up, the client waits for more data through the
                            // chosen receive path.
                            if (clientManagement.useAsyncReceiveMethod)
                                ReceiveData_Start(clientManagementIndex);
                            else
                                clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE;
                            return;
                        }
                    }// while (!isHeadOk)

                    // Bytes skipped before this head are reported in one event, and the
                    // damaged-data stream starts empty for the next message.
                    if (dbgLen > 0)
                    {
                        dbgLen = 0;
                        if (this.cntDebugWr > 0)
                            this.cntDebugWr = 0;
                        byte[] bytes = clientManagement.ms_damagedData.ToArray();
                        clientManagement.ms_damagedData = new MemoryStream();
                        if (this.OnDebugEventEvent != null)
                            this.OnDebugEventEvent(TCP_Globals.enDebugEvents.DAMAGED_DATA_RECEIVED, bytes, clientManagement.remoteKey);
                        if (this.OnDebugMessageEvent != null)
                        {
                            string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                            debugReport += "'ProcessRecevedPacket': Discarding damaged bytes";
                            debugReport += "\r\n";
                            this.OnDebugMessageEvent(debugReport);
                        }
                    } // dbgLen > 0

                    // Extract the complete message from the packet
                    clientManagement.recMsgBytes = new Byte[clientManagement.recMsgLength];
                    // The complete message, head included, is copied out and the offset and
                    // remaining count move past it, so the outer loop goes on to any next message
                    // in the same packet.
                    Buffer.BlockCopy(clientManagement.recPacket, i, clientManagement.recMsgBytes, 0, clientManagement.recMsgBytes.Length);
                    recv -= clientManagement.recMsgLength;
                    i += clientManagement.recMsgLength;
                }

                // Status "2" in the outer head is reported as TCP_STATUS_ERROR and the received
                // message is reset.
                if (clientManagement.recStatus == "2")
                {
                    // The event TCP status error
                    if (this.OnDebugEventEvent != null)
                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.TCP_STATUS_ERROR, clientManagement.recMsgBytes, clientManagement.remoteKey);
                    if (this.OnDebugMessageEvent != null)
                    {
                        string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                        debugReport += string.Format("'ProcessRecevedPacket': {0} response TCP status error", clientManagement.recMsgID);
                        debugReport += "\r\n";
                        this.OnDebugMessageEvent(debugReport);
                    }
                    clientManagement.ResetRecMessage();
                }
                else if ((clientManagement.recMsgID == "SW") || (clientManagement.recMsgID == "IN"))
                {
                    // "SW" and "IN" carry an inner head starting at offset 10. Their outer length
                    // must be at least 17 before the inner head is read, validated by
                    // ValidateMsgHead and checked for inner status 2 at inner byte 4.
                    short msgLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(clientManagement.recMsgBytes, 1));        // Message length
                    if (msgLength >= 17)  // Checking length - minimum lenght 17
                    {
                        byte[] responseMsgHead = new byte[Msg_Head.BYTES_NUMBER];
                        Buffer.BlockCopy(clientManagement.recMsgBytes, 10, responseMsgHead, 0, responseMsgHead.Length);
                        Boolean isP1HeadOk = ValidateMsgHead(responseMsgHead);

                        // An invalid inner head or inner status 2 ends this message with an error
                        // event and a reset.
                        if (!isP1HeadOk || (responseMsgHead[4] == 2))
                        {
                            if (this.cntDebugWr > 0)
                                this.cntDebugWr = 0;

                            if (!isP1HeadOk)
                            {
                                // The event P1 head error
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.HEAD_ERROR, clientManagement.recMsgBytes, clientManagement.remoteKey);
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': {0} response head error", clientManagement.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                            }
                            else
                            {
                                // The event P1 status error
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.STATUS_ERROR, clientManagement.recMsgBytes, clientManagement.remoteKey);
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': {0} response status error", clientManagement.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                            }
                            clientManagement.ResetRecMessage();
                        }
                        else
                        {
                            int checkParity = 0;

                            int recMsg_ix_byte = 10;

                            // Inner byte 1 is the inner length and must equal the outer length
                            // minus the 10-byte outer head; for an outer length of 20 it must be
                            // 10.
                            byte recMsg_LL_TLGRM_byte = responseMsgHead[1];

                            if (recMsg_LL_TLGRM_byte + 10 == msgLength)
                            {
                                // recMsgBytes[11] is the same byte as responseMsgHead[1]. The loop
                                // sums inner bytes from offset 10 up to the second-to-last one and
                                // compares the low eight bits with the last. Example: inner length
                                // 8 sums bytes 10 to 16 and compares with byte 17; a sum of 0x1F4
                                // leaves 0xF4.
                                for (; recMsg_ix_byte < (10 + clientManagement.recMsgBytes[11] - 1); recMsg_ix_byte++)
                                {
                                    checkParity += clientManagement.recMsgBytes[recMsg_ix_byte];
                                }
                                checkParity = (byte)(checkParity % 256);
                                // Only a mismatch resets the message; a match leaves it intact for
                                // the dispatch below.
                                if (checkParity != clientManagement.recMsgBytes[recMsg_ix_byte])
                                {
                                    // The event P1 parity error
                                    if (this.OnDebugEventEvent != null)
                                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CRC_ERROR, clientManagement.recMsgBytes, clientManagement.remoteKey);

                                    if (this.OnDebugMessageEvent != null)
                                    {
                                        string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                        debugReport += string.Format("'ProcessRecevedPacket': {0} response parity error", clientManagement.recMsgID);
                                        debugReport += "\r\n";
                                        this.OnDebugMessageEvent(debugReport);
                                    }

                                    clientManagement.ResetRecMessage();
                                } // checkParity != clientManagement.recMsgBytes[recMsg_ix_byte]
                            }
                            else
                            {
                                // The event damaged data
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.DAMAGED_DATA_RECEIVED, clientManagement.recMsgBytes, clientManagement.remoteKey);

                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': {0} response packet length error", clientManagement.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                clientManagement.ResetRecMessage();
                            } 
                        }
                    } // if (msgLength >= 17)
                    else
                    {
                        // The event damaged data
                        if (this.OnDebugEventEvent != null)
                            this.OnDebugEventEvent(TCP_Globals.enDebugEvents.DAMAGED_DATA_RECEIVED, clientManagement.recMsgBytes, clientManagement.remoteKey);
                        if (this.OnDebugMessageEvent != null)
                        {
                            string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                            debugReport += string.Format("'ProcessRecevedPacket': {0} response packet length error", clientManagement.recMsgID);
                            debugReport += "\r\n";
                            this.OnDebugMessageEvent(debugReport);
                        }
                        clientManagement.ResetRecMessage();
                    }
                }

                // Dispatch depends on the connection stage; a client in any other remoteStatus,
                // such as DISCONNECTED, gets no dispatch for this message.
                switch (clientManagement.remoteStatus)
                {
                    case TCPclientManagement.enRemoteStatus.CONNECTING:
                        switch (clientManagement.recMsgID)
                        {
                            // First step of the handshake: the peer's "ID" message is answered
                            // with a "CL" request built by TCP_RequestMsg and sent through the
                            // existing sendRequest. The method returns at once, skipping the
                            // status tail, and SendData_End then starts the receive for the reply.
                            case "ID":  // response comes from the remote client after receiving the request ID
                                // Bytes after the 10-byte head are read as ASCII only for the
                                // debug message.
                                string msgData = Encoding.ASCII.GetString(clientManagement.recMsgBytes, 10, clientManagement.recMsgLength - 10);
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Received message ID: {0} | Data: {1}", clientManagement.recMsgID, msgData);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                // With the ID from remote peer, build CL request
                                TCP_RequestMsg connectRequest = new TCP_RequestMsg("CL");
                                // The connect callback in sendRequest is kept; only the bytes to
                                // send change.
                                clientManagement.sendRequest.sendBytes = connectRequest.GetBytes();
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.TCP_MESSAGE_RECEIVED, clientManagement.recMsgBytes, clientManagement.remoteKey);
                                clientManagement.ResetRecMessage();

                                clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.SENDING;
                                // clientList[remoteKey] is the same slot as clientManagementIndex.
                                SendRequest_Async(clientList[clientManagement.remoteKey]);
                                return;

                            // The "CL" reply ends the handshake: the client becomes CONNECTED, its
                            // systemType comes from the first connect-list entry, and
                            // AWAITING_RESPONSE_RECEIVED makes the tail below call
                            // ResetSendRequest and set INACTIVE after the callback reports
                            // COMPLETED with the full list. The list must hold at least one entry.
                            case "CL":    // response comes remote client after receiving the CL request
                                TCP_Response_CL connResponse = new TCP_Response_CL(clientManagement.recMsgBytes);
                                clientManagement.remoteStatus = TCPclientManagement.enRemoteStatus.CONNECTED;
                                clientManagement.systemType = connResponse.connectList[0].systemType;
                                clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.AWAITING_RESPONSE_RECEIVED;
                                // Return connectList to the user
                                if (clientManagement.sendRequest.GetConnectList_Callback != null)
                                    clientManagement.sendRequest.GetConnectList_Callback(clientManagement.remoteKey, connResponse.connectList, TCP_Globals.enConnectResponseEvents.COMPLETED, 0);
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.RESPONSE_MESSAGE_RECEIVED, clientManagement.recMsgBytes, clientManagement.remoteKey);
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Received message ID: {0}", clientManagement.recMsgID);
                                    debugReport += "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Site name: {0}, System type: {1}, Address: {2}",
                                                                                                connResponse.connectList[0].systemName,
                                                                                                connResponse.connectList[0].systemType.ToString(),
                                                                                                connResponse.connectList[0].address.ToString());
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                clientManagement.ResetRecMessage();
                                break;

                            case "XX":
                                break;

                            // Other messages during the handshake go through the usual request
                            // matching.
                            default:
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket' (Connecting): Received message ID: {0}", clientManagement.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                ProcessReceivedMessage(clientManagementIndex);
                                break;
                        }
                        break;

                    case TCPclientManagement.enRemoteStatus.CONNECTED:
                        switch (clientManagement.recMsgID)
                        {
                            case "XX":
                                break;

                            case "IN":
                                if (this.cntDebugWr > 0)
                                    this.cntDebugWr = 0;
                                ProcessReceivedMessage(clientManagementIndex);
                                break;

                            // Each "SW" message raises cntDebugWr by one; after the loop the
                            // counter wraps once it reaches 10.
                            case "SW":
                                this.cntDebugWr++;
                                ProcessReceivedMessage(clientManagementIndex);
                                break;

                            case "CN":

                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Received message ID: {0}", clientManagement.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                ProcessReceivedMessage(clientManagementIndex);
                                break;

                            // An "ER" message that answers an outstanding "CN" request completes
                            // that request with the error bytes and then removes the client,
                            // returning before the tail because the slot is gone. An "ER" for any
                            // other request goes through normal matching.
                            case "ER":
                                string msgData = Encoding.ASCII.GetString(clientManagement.recMsgBytes, 10, clientManagement.recMsgLength - 10);

                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Received message ID: {0}", clientManagement.recMsgID);
                                    debugReport += "\r\n";
                                    debugReport += '\t' + msgData;
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                if ((clientManagement.sendRequest != null) && (clientManagement.sendRequest.messageID == "CN"))
                                {
                                    if (clientManagement.sendRequest.AsyncResponse_Callback != null)
                                        clientManagement.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.RESPONSE_COMPLETED, clientManagement.recMsgBytes, 0, clientManagement.remoteKey, clientManagement.sendRequest.state));
                                    RemoveClient(clientManagement.remoteKey);
                                    return;
                                }
                                else
                                {
                                    ProcessReceivedMessage(clientManagementIndex);
                                }
                                break;

                            default:
                                if (this.cntDebugWr > 0)
                                    this.cntDebugWr = 0;
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Received message ID: {0}", clientManagement.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                ProcessReceivedMessage(clientManagementIndex);
                                break;
                        }
                        break;
                }// switch (clientManagement.remoteStatus)
            }
            if (this.cntDebugWr >= 10)
                this.cntDebugWr = 0;

            // The final status decides what happens next: a completed response calls
            // ResetSendRequest and frees the client; a client still in WAIT_RECEIVE goes INACTIVE
            // when no request is outstanding, or keeps waiting for the reply through async receive
            // or polling.
            if (clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.AWAITING_RESPONSE_RECEIVED)
            {
                clientManagement.ResetSendRequest();
                clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
            }
            else if (clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.WAIT_RECEIVE)
            {
                if (clientManagement.sendRequest == null)
                {
                    clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
                }
                else if (clientManagement.useAsyncReceiveMethod)
                    ReceiveData_Start(clientManagementIndex);
                else
                    clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE;
            }

        }// private void ProcessRecevedPacket(int recv, int clientManagementIndex)

        /// <summary>
        /// Accepts an inner head only when byte 0 is Msg_Head.START_BYTE, no later byte is 255,
        /// byte 1 is above 7, byte 2 is 0, byte 4 is 0, 1 or 2, and byte 5 is 1. Example: a head
        /// starting START_BYTE, 8, 0, x, 1, 1 passes when x and the remaining bytes are not 255.
        /// </summary>
        private Boolean ValidateMsgHead(byte[] responseMsgHead)
        {
            if (responseMsgHead[0] == Msg_Head.START_BYTE)
            {
                for (int i = 1; i < responseMsgHead.Length; i++)
                {
                    if (responseMsgHead[i] == 255)
                    {
                        return false;    // Wrong response message head
                    }
                }

                // Valid position values
                if ((responseMsgHead[1] > 7)
                    && (responseMsgHead[2] == 0)
                    && (responseMsgHead[4] >= 0 && responseMsgHead[4] <= 2)
                    && (responseMsgHead[5] == 1))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches a complete message to the client's outstanding request by message ID. A match
        /// marks AWAITING_RESPONSE_RECEIVED and completes the request's callback; a non-match is
        /// passed to OnAsyncTCPmessageReceived as unsolicited when the client is CONNECTED, and the
        /// request stays pending. The received message is reset and the idle count cleared in every
        /// path.
        /// </summary>
        private void ProcessReceivedMessage(int clientManagementIndex)
        {
            TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
            if ((clientManagement.sendRequest != null) && (clientManagement.sendRequest.messageID == clientManagement.recMsgID))
            {
                // The same ID with a different function byte at offset 16 means an "SW" not
                // answering this request; it is delivered as unsolicited, and the request keeps
                // waiting while the response-delay timer keeps counting.
                if (clientManagement.recMsgID == "SW" && clientManagement.sendRequest.msgFunction != clientManagement.recMsgBytes[16])
                {
                    if (this.OnDebugEventEvent != null)
                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.TCP_MESSAGE_RECEIVED, clientManagement.recMsgBytes, clientManagement.remoteKey);
                    if ((clientManagement.remoteStatus == TCPclientManagement.enRemoteStatus.CONNECTED) && (this.OnAsyncTCPmessageReceivedEvent != null))
                    {
                        // This request was 'dispatched' from remote client (probably in a multi-user environment)
                        this.OnAsyncTCPmessageReceivedEvent(clientManagement.recMsgBytes, clientManagement.remoteKey);
                    }

                    clientManagement.ResetRecMessage();
                    clientManagement.cntInactivity = 0;
                    return;
                }

                // Set before the callback so the tail of ProcessRecevedPacket clears the request
                // after it has been reported.
                clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.AWAITING_RESPONSE_RECEIVED;
                switch (clientManagement.recMsgID)
                {
                    case "IN":
                        if (this.OnDebugEventEvent != null)
                            this.OnDebugEventEvent(TCP_Globals.enDebugEvents.INTERNAL_MESSAGE_RECEIVED, clientManagement.recMsgBytes, clientManagement.remoteKey);
                        break;
                    default:
                        if (this.OnDebugEventEvent != null)
                            this.OnDebugEventEvent(TCP_Globals.enDebugEvents.RESPONSE_MESSAGE_RECEIVED, clientManagement.recMsgBytes, clientManagement.remoteKey);
                        break;
                }
                // Async method sends a specific request and waits for the response received
                if (clientManagement.sendRequest.AsyncResponse_Callback != null)
                    clientManagement.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.RESPONSE_COMPLETED, clientManagement.recMsgBytes, 0, clientManagement.remoteKey, clientManagement.sendRequest.state));
            }// if ((clientManagement.sendRequest != null) && (clientManagement.sendRequest.messageID == clientManagement.recMsgID))
            else
            {
                if (this.OnDebugEventEvent != null)
                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.TCP_MESSAGE_RECEIVED, clientManagement.recMsgBytes, clientManagement.remoteKey);
                if ((clientManagement.remoteStatus == TCPclientManagement.enRemoteStatus.CONNECTED) && (this.OnAsyncTCPmessageReceivedEvent != null))
                {
                    // This request was 'dispatched' from remote client (probably in a multi-user environment)
                    this.OnAsyncTCPmessageReceivedEvent(clientManagement.recMsgBytes, clientManagement.remoteKey);
                }
            }

            // Runs on both paths, so a delivered message also counts as activity for the
            // inactivity timer.
            clientManagement.ResetRecMessage();
            clientManagement.cntInactivity = 0;
        }// private void ProcessReceivedMessage(int clientManagementIndex)

        #endregion
        /// <summary>
        /// Closes a registered client's socket and finishes its pending request: a "DC" request
        /// answered by a "DC" message completes normally, and any other pending request is
        /// cancelled as not connected. The slot and key stay registered so RestoreClientConnection
        /// can reuse them. Nothing happens when the socket already reports disconnected; the key
        /// must be registered.
        /// </summary>
        public void ExecuteDisconnect(string remoteKey)
        {
            TCPclientManagement clientManagement = GetClientManagement(remoteKey);
            if (clientManagement.client.Connected)
            {
                // Status is set before closing so the polling and inactivity loops skip the client
                // from now on.
                clientManagement.remoteStatus = TCPclientManagement.enRemoteStatus.DISCONNECTED;
                clientManagement.client.Shutdown(SocketShutdown.Both);
                clientManagement.client.Close();
                if (clientManagement.sendRequest != null)
                {
                    if ((clientManagement.recMsgID == "DC") && (clientManagement.sendRequest.messageID == clientManagement.recMsgID))
                    {
                        // The event disconnect response completed
                        if (clientManagement.sendRequest.AsyncResponse_Callback != null)
                            clientManagement.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.RESPONSE_COMPLETED, clientManagement.recMsgBytes, 0, clientManagement.remoteKey, clientManagement.sendRequest.state));
                        if (this.OnDebugEventEvent != null)
                            this.OnDebugEventEvent(TCP_Globals.enDebugEvents.RESPONSE_MESSAGE_RECEIVED, clientManagement.recMsgBytes, clientManagement.remoteKey);
                    }
                    else
                    {
                        // The event close in progress
                        if (clientManagement.sendRequest.AsyncResponse_Callback != null)
                            clientManagement.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_NOT_CONNECTED, null, 0, clientManagement.remoteKey, clientManagement.sendRequest.state));
                    }
                    // The request is cleared whichever event was reported.
                    clientManagement.ResetSendRequest();
                }
                if (this.OnClientShutdownEvent != null)
                    this.OnClientShutdownEvent(clientManagement.remoteKey);
                clientManagement.ResetRecMessage();
                clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
                // The event client closed
                if (this.OnDebugEventEvent != null)
                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CLIENT_CLOSED, null, clientManagement.remoteKey);
            }
        }

        /// <summary>
        /// Closes the client after a socket error and reports SOCKET_ERROR_DETECTED with the error
        /// code to any pending request. Shutdown can throw on a socket that is already broken, so
        /// that exception is swallowed to let Close and the cleanup run. The slot stays registered,
        /// marked DISCONNECTED.
        /// </summary>
        private void FinishForSocketException(int clientManagementIndex, int errCode)
        {
            TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
            clientManagement.remoteStatus = TCPclientManagement.enRemoteStatus.DISCONNECTED;
            try { clientManagement.client.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
            clientManagement.client.Close();
            if (clientManagement.sendRequest != null)
            {
                if (clientManagement.sendRequest.AsyncResponse_Callback != null)
                    clientManagement.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.SOCKET_ERROR_DETECTED, null, errCode, clientManagement.remoteKey, clientManagement.sendRequest.state));
                clientManagement.ResetSendRequest();
            }
            if (this.OnClientShutdownEvent != null)
                this.OnClientShutdownEvent(clientManagement.remoteKey);
            clientManagement.ResetRecMessage();
            clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
            // The event client closed
            if (this.OnDebugEventEvent != null)
                this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CLIENT_CLOSED, null, clientManagement.remoteKey);
        }

        /// <summary>
        /// Same cleanup for other exceptions, except that a failure during the handshake is
        /// reported through the connect callback as FAILED_FOR_EXCEPTION. remoteStatus changes only
        /// after that check, because the check needs the old CONNECTING value.
        /// </summary>
        private void FinishForException(int clientManagementIndex)
        {
            TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
            try { clientManagement.client.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
            clientManagement.client.Close();
            if (clientManagement.sendRequest != null)
            {
                if ((clientManagement.remoteStatus == TCPclientManagement.enRemoteStatus.CONNECTING) && (clientManagement.sendRequest.GetConnectList_Callback != null))
                {
                    clientManagement.sendRequest.GetConnectList_Callback(clientManagement.remoteKey, null, TCP_Globals.enConnectResponseEvents.FAILED_FOR_EXCEPTION, 0);
                }
                else if (clientManagement.sendRequest.AsyncResponse_Callback != null)
                    clientManagement.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.EXCEPTION_DETECTED, null, 0, clientManagement.remoteKey, clientManagement.sendRequest.state));
                clientManagement.ResetSendRequest();
            }
            if (this.OnClientShutdownEvent != null)
                this.OnClientShutdownEvent(clientManagement.remoteKey);
            clientManagement.remoteStatus = TCPclientManagement.enRemoteStatus.DISCONNECTED;
            clientManagement.ResetRecMessage();
            clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
            // The event client closed
            if (this.OnDebugEventEvent != null)
                this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CLIENT_CLOSED, null, clientManagement.remoteKey);
        }

        /// <summary>
        /// Called before a resend so bytes of a late, partial reply are not joined with the new
        /// reply; the dropped bytes are reported as damaged data. An empty stream leaves everything
        /// untouched.
        /// </summary>
        private void DiscardIncompleteMessage(int clientManagementIndex)
        {
            TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];

            if (clientManagement.ms_incompleteMessage.Length > 0)
            {
                byte[] bytes = clientManagement.ms_incompleteMessage.ToArray();
                clientManagement.ms_incompleteMessage = new MemoryStream();
                // The event discarded damaged message
                if (this.OnDebugEventEvent != null)
                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.DAMAGED_DATA_RECEIVED, bytes, clientManagement.remoteKey);
                if (this.cntDebugWr > 0)
                    this.cntDebugWr = 0;
                clientManagement.ResetRecMessage();
            }
        }

        /// <summary>
        /// Formats each byte as two uppercase hex digits and a space, starting a new line after
        /// every 32 bytes; for example 0x0A becomes "0A ".
        /// </summary>
        private void ShowDamagedBytesInDebug(byte[] damagedBytes)
        {
            StringBuilder s = new StringBuilder();
            byte cnt = 0;
            if (this.cntDebugWr > 0)
                this.cntDebugWr = 0;

            for (int i = 0; i < damagedBytes.Length; i++)
            {
                s.Append(String.Format("{0:X2} ", damagedBytes[i]));
                cnt++;
                if (cnt >= 32)
                {
                    cnt = 0;
                    s.Append("\r\n");
                }
            }
            s.Append("\r\n\r\n");
        }
        #endregion

        /// <summary>
        /// Worker loop that turns queued requests into sends. Each pass copies the queued slot
        /// numbers under inputSendRequestLock, then handles each request under clientListLock: a
        /// target that is not connected gets REQUEST_CANCELLED_FOR_NOT_CONNECTED and its slot is
        /// freed; an idle target without a pending request gets the request and its slot is freed;
        /// a busy target leaves the request queued for a later pass. At most 5 requests are sent
        /// per pass, then the thread sleeps 10 ms.
        /// </summary>
        private void CheckInputSendRequestBuffer()
        {
            while (inputSendRequestIndexesList != null)
            {
                int requestsSent = 0;
                List<int> indexes = new List<int>();
                lock (inputSendRequestLock)
                    if (inputSendRequestIndexesList != null)
                        indexes.AddRange(inputSendRequestIndexesList);
                if (indexes.Count > 0)
                {
                    foreach (int i in indexes)
                    {
                        TCPinputSendRequest inSendRequest = null;
                        // A null request only drops its stale index in the else branch below.
                        lock (inputSendRequestLock)
                            if (inputSendRequestBuffer != null)
                                inSendRequest = inputSendRequestBuffer[i];
                        if (inSendRequest != null)
                        {
                            string remoteKey = inSendRequest.remoteKey;
                            TCP_IP_Port_Manager.AsyncResponseCallbackDelegate AsyncResponse_Callback = inSendRequest.AsyncResponse_Callback;
                            Object state = inSendRequest.state;

                            // clientListLock is taken first and inputSendRequestLock inside it;
                            // DisposeAll takes the two separately, never nested.
                            lock (clientListLock)
                            {
                                // IsConnected takes clientListLock again; the lock is reentrant.
                                if (IsConnected(remoteKey))
                                {
                                    // Extract data from the input send request
                                    int clientManagementIndex = clientList[remoteKey];
                                    TCPclientManagement clientManagement = clientManagement_All[clientManagementIndex];
                                    // If there is no pending request to be send, then use the input send request to 'create' a new one and send it
                                    if ((clientManagement.sendReceiveStatus == TCPclientManagement.enSendRecStatus.INACTIVE) && (clientManagement.sendRequest == null))
                                    {
                                        // Requests beyond the fifth in this pass stay queued for
                                        // the next pass.
                                        if (requestsSent < 5)
                                        {
                                            byte[] sendBytes = inSendRequest.sendBytes;
                                            TCPsendRequest sendRequest = new TCPsendRequest(sendBytes, AsyncResponse_Callback, state);

                                            clientManagement.sendReceiveStatus = TCPclientManagement.enSendRecStatus.SENDING;
                                            clientManagement.sendRequest = sendRequest;
                                            // Send request to the client asynchronously
                                            SendRequest_Async(clientManagementIndex);
                                            requestsSent++;

                                            // Remove the index from indexes list and free request buffer position
                                            lock (inputSendRequestLock)
                                            {
                                                // continue leaves the lock and moves to the next
                                                // index; it applies only once DisposeAll has cleared
                                                // the list.
                                                if (inputSendRequestIndexesList == null)
                                                    continue;
                                                inputSendRequestIndexesList.Remove(i);
                                                inputSendRequestBuffer[i] = null;
                                            }
                                        }// if (requestsSent < 5)
                                    }
                                }
                                else
                                {
                                    // The cancel callback runs on this worker thread while
                                    // clientListLock is held.
                                    AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_NOT_CONNECTED, null, 0, remoteKey, state));
                                    // Remove the index from indexes list and free request buffer position
                                    lock (inputSendRequestLock)
                                    {
                                        if (inputSendRequestIndexesList == null)
                                            continue;
                                        inputSendRequestIndexesList.Remove(i);
                                        inputSendRequestBuffer[i] = null;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Remove the index from indexes list
                            lock (inputSendRequestLock)
                                if (inputSendRequestIndexesList != null)
                                    inputSendRequestIndexesList.Remove(i);
                        }
                    }//foreach (int i in indexes)
                    indexes.Clear();
                    indexes = null;
                } // Count > 0

                // Pause for a while
                Thread.Sleep(10);
            } // while
        }// private void CheckInputSendRequestBuffer()

        /// <summary>
        /// Stores the request in the first free of the 50 slots and appends the slot number to the
        /// queue list; returns false when all 50 are taken. Example: slots 0 to 3 taken and 4 free
        /// gives slot 4.
        /// </summary>
        private bool SaveInputSendRequest(TCPinputSendRequest inputSendRequest)
        {
            lock (inputSendRequestLock)
            {
                int buffIndex = -1;
                // Linear scan of all 50 slots under the buffer lock.
                for (int i = 0; i < TCP_IP_Port_Manager.INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT; i++)
                {
                    if (inputSendRequestBuffer[i] == null)
                    {
                        buffIndex = i;
                        break;
                    }
                }
                if (buffIndex >= 0)
                {
                    inputSendRequestBuffer[buffIndex] = inputSendRequest;
                    inputSendRequestIndexesList.Add(buffIndex);
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Completion callback for SendReceive; depending on the path it runs on the caller's
        /// thread, the worker thread, a socket callback thread or the timer handler.
        /// </summary>
        public delegate void AsyncResponseCallbackDelegate(TCPasyncResult asyncResult);

        /// <summary>
        /// Delivers complete messages that did not answer a pending request; raised only for
        /// CONNECTED clients.
        /// </summary>
        public delegate void AsyncTCPmessageReceivedDelegate(byte[] responseData, string remoteKey);
        private AsyncTCPmessageReceivedDelegate OnAsyncTCPmessageReceivedEvent;
        public event AsyncTCPmessageReceivedDelegate OnAsyncTCPmessageReceived
        {
            add { OnAsyncTCPmessageReceivedEvent += value; }
            remove { OnAsyncTCPmessageReceivedEvent -= value; }
        }

        /// <summary>
        /// Queues a request for a connected client, and the send happens later on the worker
        /// thread. Null arguments throw NullArgumentException to the caller. A client that is not
        /// connected, or a full buffer, is reported at once through the callback as a cancellation
        /// on the caller's thread. The worker checks the connection again before sending.
        /// </summary>
        public void SendReceive(string remoteKey, Byte[] sendBytes, AsyncResponseCallbackDelegate AsyncResponse_Callback, Object state)
        {
            if ((remoteKey == null) || (sendBytes == null) || (AsyncResponse_Callback == null))
                throw new NullArgumentException("SendReceive");

            if (IsConnected(remoteKey))
            {
                TCPinputSendRequest inputSendRequest = new TCPinputSendRequest(remoteKey, sendBytes, AsyncResponse_Callback, state);
                // False means all 50 slots hold queued requests.
                if (SaveInputSendRequest(inputSendRequest) == false)
                    // The event send cancelled for full input send request buffer
                    AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER, null, 0, remoteKey, state));
            }
            else
            {
                // The event send cancelled for not connected
                AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_NOT_CONNECTED, null, 0, remoteKey, state));
            }
        }

    }
}
