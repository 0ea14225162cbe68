using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;

namespace rensalix
{
    public class TCP_IP_Port_Manager
    {
        #region  Declarations

        #region  Event handling
        public delegate void SocketExceptionNotificationDelegate(string moduleName, SocketException se);
        private SocketExceptionNotificationDelegate OnSocketExceptionNotificationEvent;
        public event SocketExceptionNotificationDelegate OnSocketExceptionNotification
        {
            add { OnSocketExceptionNotificationEvent += value; }
            remove { OnSocketExceptionNotificationEvent -= value; }
        }

        public delegate void ExceptionNotificationDelegate(string moduleName, Exception e);
        private ExceptionNotificationDelegate OnExceptionNotificationEvent;
        public event ExceptionNotificationDelegate OnExceptionNotification
        {
            add { OnExceptionNotificationEvent += value; }
            remove { OnExceptionNotificationEvent -= value; }
        }
        public delegate void ClientInactivityNotificationDelegate(string remoteKey);
        private ClientInactivityNotificationDelegate OnClientInactivityNotificationEvent;
        public event ClientInactivityNotificationDelegate OnClientInactivityNotification
        {
            add { OnClientInactivityNotificationEvent += value; }
            remove { OnClientInactivityNotificationEvent -= value; }
        }
        public delegate void ClientShutdownDelegate(string remoteKey);
        private ClientShutdownDelegate OnClientShutdownEvent;
        public event ClientShutdownDelegate OnClientShutdown
        {
            add { OnClientShutdownEvent += value; }
            remove { OnClientShutdownEvent -= value; }
        }

        public delegate void DebugEventDelegate(TCP_Globals.enDebugEvents debugEvent, Byte[] data, string remoteKey);
        private DebugEventDelegate OnDebugEventEvent;
        public event DebugEventDelegate OnDebugEvent
        {
            add { OnDebugEventEvent += value; }
            remove { OnDebugEventEvent -= value; }
        }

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

        const   short RESPONSE_DELAY_TIMEOUT_DEFAULT = 3000;
        // Limit of requests to be sent
        private const int INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT = 50;
 
        private Thread CheckInputSendRequestBufferThread;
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

        byte cntDebugWr;

        private const byte minimalRecBytes = 10;
        private int responseDelayTimeout;
        private int cntResendAttempts_Limit;
        private int responseDalay_Limit;
        private int inactivityInterval_Limit;

        private LibTimer _myTimer;
        private bool myTimer_OnInterval250msExpired_InProgress;
        private bool myTimer_OnInterval1sExpired_InProgress;
        #endregion

        #region  Constructor method
        /******************************************************* Constructor method*************************/
        public TCP_IP_Port_Manager(int clientNumberLimit, LibTimer myTimer)
        {
            // Initialize input send request buffer and indexes list
            inputSendRequestBuffer = new TCPinputSendRequest[INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT];
            inputSendRequestIndexesList = new List<int>();

            // Initialize client management arrays
            clientManagement_All = new TCPclientManagement[clientNumberLimit];
            clientList = new SortedList<string, int>();

            responseDelayTimeout = TCP_IP_Port_Manager.RESPONSE_DELAY_TIMEOUT_DEFAULT;
            responseDalay_Limit = 12;   // 12 * 250 = 3000
            cntResendAttempts_Limit = 5;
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

            _myTimer.OnInterval1sExpired -= new LibTimer.Interval1sExpiredDelegate(LibTimer_OnInterval1sExpired);
            _myTimer.OnInterval250msExpired -= new LibTimer.Interval250msExpiredDelegate(LibTimer_OnInterval250msExpired);
            _myTimer = null;

            // Discard inputSendRequestBuffer
            lock (inputSendRequestLock)
            {
                if (inputSendRequestIndexesList.Count > 0)
                {
                    foreach (int i in inputSendRequestIndexesList)
                    {
                        inputSendRequestBuffer[i] = null;
                    }
                    inputSendRequestIndexesList.Clear();
                }
                inputSendRequestBuffer = null;
                inputSendRequestIndexesList = null;
            }

            // Discard clientManagement_All
            lock (clientListLock)
            {
                if (clientList.Count > 0)
                {
                    IList<int> indexes = clientList.Values;
                    foreach (int index in indexes)
                    {
                        clientManagement_All[index].DisposeComponents();
                        clientManagement_All[index] = null;
                    }
                    clientList.Clear();
                }
                clientManagement_All = null;
                clientList = null;
            }
        }
        #endregion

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
                    IList<int> klientList_indexes = clientList.Values;
                    List<int> tmp = new List<int>();
                    tmp.AddRange(klientList_indexes);

                    int cntResponseDelayDetected = 0;
                    foreach (int kpl in tmp)
                    {
                        if (cntResponseDelayDetected < 10)
                        {
                            TCPclientManagement klient = clientManagement_All[kpl];
                            if ((klient != null) && klient.client.Connected && (klient.sendRequest != null))
                            {
                                if ((klient.sendReceiveStatus == TCPclientManagement.enSendRecStatus.WAIT_RECEIVE) ||
                                    (klient.sendReceiveStatus == TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE))
                                {
                                    klient.cntResponseDalay++;
                                    if (klient.cntResponseDalay >= responseDalay_Limit)
                                    {
                                        klient.cntResponseDalay = 0;
                                        klient.cntRetry++;
                                        if (klient.cntRetry <= this.cntResendAttempts_Limit)
                                        {
                                            // The event response delay detected
                                            if (klient.sendRequest.AsyncResponse_Callback != null)
                                                klient.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.RESPONSE_DELAY, null, 0, klient.remoteKey, klient.sendRequest.state));
                                            if (this.OnDebugEventEvent != null)
                                                this.OnDebugEventEvent(TCP_Globals.enDebugEvents.RESPONSE_DELAY_DETECTED, null, klient.remoteKey);
                                            // Discard incomplete message if any
                                            DiscardIncompleteMessage(kpl);
                                            // Start again to write
                                            klient.sendReceiveStatus = TCPclientManagement.enSendRecStatus.SENDING;
                                            SendRequest_Async(kpl);
                                            cntResponseDelayDetected++;
                                        }
                                        else  // No response received
                                        {
                                            // The event no response
                                            if (klient.sendRequest.AsyncResponse_Callback != null)
                                                klient.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.NO_RESPONSE, null, 0, klient.remoteKey, klient.sendRequest.state));
                                            if (this.OnDebugEventEvent != null)
                                                this.OnDebugEventEvent(TCP_Globals.enDebugEvents.REMOTE_NOT_RESPONDING, null, klient.remoteKey);

                                            if (klient != null)
                                            {
                                                // Relaese memory after a response
                                                klient.ResetSendRequest();
                                                klient.ResetRecMessage();
                                                klient.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
                                            }
                                        }// else

                                    }// if (klient.cntResponseDalay >= responseDalay_Limit)
                                }// if ((klient.sendReceiveStatus == TCPclientManagement.enSendRecStatus.WAIT_RECEIVE) ||
                            }// if ((klient != null) && klient.client.Connected && (klient.sendRequest != null))
                        }// if (cntResponseDelayDetected < 10)
                    }// foreach (int kpl in tmp)
                }// if ((clientList != null) && (clientList.Count > 0))
            }
            myTimer_OnInterval250msExpired_InProgress = false;
        }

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
                    IList<int> klientList_indexes = clientList.Values;
                    List<int> tmp = new List<int>();
                    tmp.AddRange(klientList_indexes);

                    int cntInactivityDetected = 0;
                    foreach (int kePe in tmp)
                    {
                        if (cntInactivityDetected < 20)
                        {
                            TCPclientManagement kliente = clientManagement_All[kePe];
                            if ((kliente != null) && kliente.client.Connected && (kliente.remoteStatus != TCPclientManagement.enRemoteStatus.DISCONNECTED))
                            {
                                if (kliente.sendReceiveStatus == TCPclientManagement.enSendRecStatus.INACTIVE)
                                {
                                    kliente.cntInactivity++;
                                    if (kliente.cntInactivity >= inactivityInterval_Limit)
                                    {
                                        kliente.cntInactivity = 0;
                                        if (this.OnClientInactivityNotificationEvent != null)
                                            this.OnClientInactivityNotificationEvent(kliente.remoteKey);
                                        cntInactivityDetected++;
                                    }
                                }
                                else
                                {
                                    kliente.cntInactivity = 0;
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
        public void SetResponseDelay(int responseDelayTimeout)
        {
            this.responseDelayTimeout = responseDelayTimeout;
            this.responseDalay_Limit = responseDelayTimeout / 250;
            this.cntResendAttempts_Limit = 15000 / responseDelayTimeout;
        }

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
        public bool IsConnected(string remoteKey)
        {
            lock (clientListLock)
            {
                if ((remoteKey != null) && (clientList != null) && clientList.ContainsKey(remoteKey))
                {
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

        public delegate void GetConnectListCallbackDelegate(string remoteKey, List<TCP_Response_CL.s_TCP_ConnectInfo> connectList, TCP_Globals.enConnectResponseEvents connectResponseEvent, int errorCode);

        public void SaveNewClient(string remoteKey, Socket client, GetConnectListCallbackDelegate GetConnectList_Callback)
        {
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
                // Verify if klient exists
                if (clientList.ContainsKey(remoteKey))
                {
                    // The event remote client already connected type response
                    GetConnectList_Callback(remoteKey, null, TCP_Globals.enConnectResponseEvents.ALREADY_CONTAINS_REMOTE_CLIENT, 0);
                    return;
                }

                // Verify if klienteList limit is reached
                int clientIndex = -1;
                for (int i = 0; i < clientManagement_All.Length; i++)
                {
                    if (clientManagement_All[i] == null)
                    {
                        clientIndex = i;
                        break;
                    }
                }

                if (clientIndex != -1)
                {
                    clientList[remoteKey] = clientIndex;
                    TCPsendRequest sendRequest = new TCPsendRequest(GetConnectList_Callback);
                    TCPclientManagement klient = new TCPclientManagement(remoteKey, client, sendRequest);
                    clientManagement_All[clientIndex] = klient;
                    // Send debug message
                    if (this.OnDebugEventEvent != null)
                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CLIENT_CONNECTED, null, remoteKey);

                    // Start async receive
                    klient.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_RECEIVE;
                    klient.beginReceiveActive = true;
                    try
                    {
                        klient.client.BeginReceive(klient.recPacket, 0, 1024, SocketFlags.None, new AsyncCallback(ReceiveData_End), klient.remoteKey);
                    }
                    catch (SocketException se)
                    {
                        if (klient.sendRequest.GetConnectList_Callback != null)
                            klient.sendRequest.GetConnectList_Callback(klient.remoteKey, null, TCP_Globals.enConnectResponseEvents.FAILED_FOR_SOCKET_ERROR, se.ErrorCode);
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

        private void ResetClientManagementToStartPoint(Socket siteClient, int clientManagementIndex)
        {
            TCPclientManagement klient = clientManagement_All[clientManagementIndex];
            Socket oldClient = klient.client;
            if (oldClient.Connected)
            {
                oldClient.Shutdown(SocketShutdown.Both);
                oldClient.Close();
            }
            klient.client = siteClient;

            klient.remoteStatus = TCPclientManagement.enRemoteStatus.DISCONNECTED;
            klient.beginReceiveActive = false;
            // Reset incomplet msg and damaged msg length
            klient.recMsgLength = 0;
            klient.recMsgID = null;
            klient.recStatus = null;
            klient.ResetRecPacket();
            klient.ResetRecMessage();
            klient.ms_incompleteMessage = new MemoryStream();
            klient.ms_damagedData = new MemoryStream();
            klient.ResetSendRequest();
            klient.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
        }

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
                // Verify if klient exists
                int klientIndex = GetClientManagementIndex(remoteKey);
                if (klientIndex != -1)
                {
                    TCPclientManagement kliente = GetClientManagement(remoteKey);
                    ResetClientManagementToStartPoint(client, klientIndex);
                    // Send debug message
                    if (this.OnDebugEventEvent != null)
                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CLIENT_CONNECTED, null, remoteKey);

                    kliente.sendRequest = new TCPsendRequest(GetConnectList_Callback);
                    kliente.remoteStatus = TCPclientManagement.enRemoteStatus.CONNECTING;
                    kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_RECEIVE;
                    // Start async receive
                    kliente.beginReceiveActive = true;

                    try
                    {
                        kliente.client.BeginReceive(kliente.recPacket, 0, 1024, SocketFlags.None, new AsyncCallback(ReceiveData_End), kliente.remoteKey);
                    }
                    catch (SocketException se)
                    {
                        if (kliente.sendRequest.GetConnectList_Callback != null)
                            kliente.sendRequest.GetConnectList_Callback(remoteKey, null, TCP_Globals.enConnectResponseEvents.FAILED_FOR_SOCKET_ERROR, se.ErrorCode);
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
        private void SendRequest_Async(int clientManagementIndex)
        {
            TCPclientManagement kliente = clientManagement_All[clientManagementIndex];
            try
            {
                kliente.client.BeginSend(kliente.sendRequest.sendBytes, 0, kliente.sendRequest.sendBytes.Length, SocketFlags.None, new AsyncCallback(SendData_End), kliente.remoteKey);
            }
            catch (SocketException se)
            {
                int errCode = se.ErrorCode;
                FinishForSocketException(clientManagementIndex, errCode);
                if (this.OnSocketExceptionNotificationEvent != null)
                    this.OnSocketExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, se);
            }
        }

        private void SendData_End(IAsyncResult iar)
        {
            string klientKey = (string)iar.AsyncState;
            lock (clientListLock)
            {
                TCPclientManagement kliente = GetClientManagement(klientKey);
                int klientIndex = GetClientManagementIndex(klientKey);

                if (kliente == null)
                    return;
                if (kliente.client == null)
                    return;
                if (!kliente.client.Connected)
                    return;

                try
                {
                    int sizeofs = kliente.client.EndSend(iar);

                    if (sizeofs > 0)
                    {
                        if (kliente.sendRequest != null)
                        {
                            byte[] bytes = kliente.sendRequest.sendBytes;
                            // The event message sent
                            if (this.OnDebugEventEvent != null)
                                this.OnDebugEventEvent(TCP_Globals.enDebugEvents.REQUEST_MESSAGE_SENT, bytes, kliente.remoteKey);
                        }
                        if (kliente.sendReceiveStatus == TCPclientManagement.enSendRecStatus.SENDING)
                        {
                            if (kliente.remoteStatus == TCPclientManagement.enRemoteStatus.CONNECTED)
                            {
                                if (kliente.sendRequest != null)
                                {
                                    if (kliente.sendRequest.status == "0")
                                    {
                                        kliente.ResetSendRequest();
                                        kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
                                        return;
                                    }
                                    else
                                    {
                                        if (kliente.useAsyncReceiveMethod)
                                            ReceiveData_Start(klientIndex);
                                        else
                                            kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE;
                                    }
                                }
                            }
                            else if (kliente.remoteStatus == TCPclientManagement.enRemoteStatus.CONNECTING)
                            {
                                if (kliente.sendRequest != null)
                                {
                                    if (kliente.sendRequest.status == "0")
                                    {
                                        return;
                                    }
                                }
                                ReceiveData_Start(klientIndex);
                            }
                        }
                    }
                }
                catch (SocketException se)
                {
                    // Capture code error
                    int errCode = se.ErrorCode;
                    FinishForSocketException(klientIndex, errCode);
                    if (this.OnSocketExceptionNotificationEvent != null)
                        this.OnSocketExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, se);
                }
                catch (Exception e)
                {
                    FinishForException(klientIndex);
                    if (this.OnExceptionNotificationEvent != null)
                        this.OnExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, e);
                }
            }
        }

        private void ReceiveData_Start(int clientManagementIndex)
        {
            TCPclientManagement kliente = clientManagement_All[clientManagementIndex];
            kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_RECEIVE;

            if (kliente.beginReceiveActive == false)
            {
                kliente.ResetRecPacket();
                kliente.beginReceiveActive = true;
                kliente.client.BeginReceive(kliente.recPacket, 0, 1024, SocketFlags.None, new AsyncCallback(ReceiveData_End), kliente.remoteKey);
            }
        }

        private void ReceiveData_End(IAsyncResult iar)
        {
            string klientKey = (string)iar.AsyncState;
            lock (clientListLock)
            {
                TCPclientManagement kliente = GetClientManagement(klientKey);
                int klientIndex = GetClientManagementIndex(klientKey);

                if (kliente == null)
                    return;

                kliente.beginReceiveActive = false;

                if (kliente.client == null)
                    return;
                if (!kliente.client.Connected)
                    return;

                try
                {
                    int recv = kliente.client.EndReceive(iar);

                    if (recv == 0)
                    {
                        ExecuteDisconnect(kliente.remoteKey);
                        return;
                    }
                    else
                    {
                        ProcessRecevedPacket(recv, klientIndex);
                    }
                }
                catch (SocketException se)
                {
                    // Capture code error
                    int errCode = se.ErrorCode;
                    FinishForSocketException(klientIndex, errCode);
                    if (this.OnSocketExceptionNotificationEvent != null)
                        this.OnSocketExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, se);
                }
                catch (Exception e)
                {
                    FinishForException(klientIndex);
                    if (this.OnExceptionNotificationEvent != null)
                        this.OnExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, e);
                }
            }
        }

        private void CheckReceivedPacket()
        {
            int cntPause = 0;
            while (clientList != null)
            {
                cntPause++;

                // Check client socket for packets waiting to be read
                lock (clientListLock)
                {
                    if ((clientList != null) && (clientList.Count > 0))
                    {
                        IList<int> klientList_indexes = clientList.Values;
                        List<int> tmp = new List<int>();

                        tmp.AddRange(klientList_indexes);

                        int cntReadAvailable = 0;
                        foreach (int kXp in tmp)
                        {
                            if (cntReadAvailable < 10)
                            {
                                TCPclientManagement kliente = clientManagement_All[kXp];
                                if ((kliente != null) && kliente.client.Connected &&
                                    (kliente.remoteStatus != TCPclientManagement.enRemoteStatus.DISCONNECTED))
                                {
                                    if ((kliente.sendReceiveStatus == TCPclientManagement.enSendRecStatus.INACTIVE) ||
                                        (kliente.sendReceiveStatus == TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE))
                                    {
                                        int availableBytes = kliente.client.Available;

                                        if (availableBytes > 0)
                                        {
                                            // Reset inactivity count
                                            kliente.cntInactivity = 0;
                                            // Receive data from the client socket
                                            try
                                            {
                                                kliente.ResetRecPacket();
                                                kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_RECEIVE;
                                                int recv = kliente.client.Receive(kliente.recPacket, 0, 1024, SocketFlags.None);

                                                ProcessRecevedPacket(recv, kXp);
                                                cntReadAvailable++;
                                            }
                                            catch (SocketException se)
                                            {
                                                // Capture code error
                                                int errCode = se.ErrorCode;
                                                FinishForSocketException(kXp, errCode);
                                                if (this.OnSocketExceptionNotificationEvent != null)
                                                    this.OnSocketExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, se);
                                            }

                                            catch (Exception e)
                                            {
                                                FinishForException(kXp);
                                                if (this.OnExceptionNotificationEvent != null)
                                                    this.OnExceptionNotificationEvent(TCP_IP_Port_Manager.MODULE_NAME, e);
                                            }

                                        }//if (availableBytes > 0)
                                    }//if ((kliente.sendReceiveStatus == TCPclientManagement.enSendRecStatus.INACTIVE) ||
                                }//if ((kliente != null) && kliente.client.Connected &&

                            }//if (cntReadAvailable < 10)

                        }//foreach (int kXp in tmp)

                    }// if ((clientList != null) && (clientList.Count > 0))
                }
                if (cntPause >= 500)
                {
                    cntPause = 0;
                }
                Thread.Sleep(10);
            }// while (clientList != null)
        }

        private void ProcessRecevedPacket(int recv, int clientManagementIndex)
        {
            TCPclientManagement kliente = clientManagement_All[clientManagementIndex];
            short dbgLen = 0;
            Boolean mheadok;
            int i = 0;

            while (recv > 0)
            {
                mheadok = false;

                if (kliente.ms_incompleteMessage.Length >= minimalRecBytes)
                {
                    short bytesNeededtoComplete = (short)(kliente.recMsgLength - (short)kliente.ms_incompleteMessage.Length);

                    if (recv >= bytesNeededtoComplete)
                    {
                        // Complete message
                        kliente.recMsgBytes = new Byte[kliente.recMsgLength];
                        Buffer.BlockCopy(kliente.ms_incompleteMessage.ToArray(), 0, kliente.recMsgBytes, 0, (int)kliente.ms_incompleteMessage.Length);
                        Buffer.BlockCopy(kliente.recPacket, 0, kliente.recMsgBytes, (int)kliente.ms_incompleteMessage.Length, bytesNeededtoComplete);

                        recv -= bytesNeededtoComplete;
                        i += bytesNeededtoComplete;

                        kliente.ms_incompleteMessage = new MemoryStream();
                        if (this.cntDebugWr > 0)
                            this.cntDebugWr = 0;
                        if (this.OnDebugMessageEvent != null)
                        {
                            string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                            debugReport += string.Format("'ProcessRecevedPacket': {0} incomplete message completed", kliente.recMsgID);
                            debugReport += "\r\n";
                            this.OnDebugMessageEvent(debugReport);
                        }
                    }
                    else
                    {
                        //Append packet to incomplete message
                        string tempo = System.Text.Encoding.ASCII.GetString(kliente.ms_incompleteMessage.ToArray(), 3, 2);

                        if (this.cntDebugWr > 0)
                            this.cntDebugWr = 0;
                        kliente.ms_incompleteMessage.Write(kliente.recPacket, 0, recv);

                        if (kliente.useAsyncReceiveMethod)
                            ReceiveData_Start(clientManagementIndex);
                        else
                            kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE;

                        if (this.OnDebugMessageEvent != null)
                        {
                            string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                            debugReport += string.Format("'ProcessRecevedPacket': {0} message still incomplete", tempo);
                            debugReport += "\r\n";
                            this.OnDebugMessageEvent(debugReport);
                        }
                        return;
                    }
                }
                else
                {
                    while (!mheadok)
                    {
                        // Run forward until head detection
                        while ((recv > 0) && (kliente.recPacket[i] != 254))
                        {
                            recv--;
                            dbgLen++;
                            kliente.ms_damagedData.WriteByte(kliente.recPacket[i]);
                            i++;
                        }

                        if (recv >= minimalRecBytes)
                        {
                            short prnta0 = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(kliente.recPacket, i + 1));   // Message length

                            string prntb0 = Encoding.ASCII.GetString(kliente.recPacket, i + 3, 2);            // Message ID
                            string prntb1 = Encoding.ASCII.GetString(kliente.recPacket, i + 5, 1);            // Message status
                            string prntb2 = Encoding.ASCII.GetString(kliente.recPacket, i + 6, 4);            // Response status

                            switch (prntb0)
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
                                    mheadok = true;
                                    break;

                                default:
                                    recv--;
                                    dbgLen++;
                                    kliente.ms_damagedData.WriteByte(kliente.recPacket[i]);
                                    i++;
                                    mheadok = false;
                                    break;
                            }

                            if (mheadok)
                            {
                                switch (prntb1)
                                {
                                    case "0":
                                    case "1":
                                    case "2":
                                        if (prntb2 != "0000")
                                        {
                                            recv--;
                                            dbgLen++;
                                            kliente.ms_damagedData.WriteByte(kliente.recPacket[i]);
                                            i++;
                                            mheadok = false;
                                        }
                                        break;
                                    default:
                                        recv--;
                                        dbgLen++;
                                        kliente.ms_damagedData.WriteByte(kliente.recPacket[i]);
                                        i++;
                                        mheadok = false;
                                        break;
                                }
                            }

                            if (mheadok)
                            {
                                kliente.recMsgLength = prnta0;
                                kliente.recMsgID = prntb0;
                                kliente.recStatus = prntb1;

                                if (prnta0 > recv)
                                {
                                    // Incomplete message
                                    if (this.cntDebugWr > 0)
                                        this.cntDebugWr = 0;
                                    kliente.ms_incompleteMessage.Write(kliente.recPacket, i, recv);
                                    if (kliente.useAsyncReceiveMethod)
                                        ReceiveData_Start(clientManagementIndex);
                                    else
                                        kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE;

                                    if (this.OnDebugMessageEvent != null)
                                    {
                                        string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                        debugReport += string.Format("'ProcessRecevedPacket': Incomplete message: {0}", prntb0);
                                        debugReport += "\r\n";
                                        this.OnDebugMessageEvent(debugReport);
                                    }
                                    return;
                                }
                            }
                        }
                        else
                        {
                            if (this.cntDebugWr > 0)
                                this.cntDebugWr = 0;
                            // Discard the remaining bytes, no head can fit in them
                            while (recv > 0)
                            {
                                recv--;
                                dbgLen++;
                                kliente.ms_damagedData.WriteByte(kliente.recPacket[i]);
                                i++;
                            }
                            if (dbgLen > 0)
                            {
                                dbgLen = 0;
                                byte[] bytes = kliente.ms_damagedData.ToArray();
                                kliente.ms_damagedData = new MemoryStream();
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.DAMAGED_DATA_RECEIVED, bytes, kliente.remoteKey);
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += "'ProcessRecevedPacket': Head was not detected" + "\r\n" + '\t';
                                    debugReport += "'ProcessRecevedPacket': Discarding damaged bytes";
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                            }
                            if (kliente.useAsyncReceiveMethod)
                                ReceiveData_Start(clientManagementIndex);
                            else
                                kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE;
                            return;
                        }
                    }// while (!mheadok)

                    if (dbgLen > 0)
                    {
                        dbgLen = 0;
                        if (this.cntDebugWr > 0)
                            this.cntDebugWr = 0;
                        byte[] bytes = kliente.ms_damagedData.ToArray();
                        kliente.ms_damagedData = new MemoryStream();
                        if (this.OnDebugEventEvent != null)
                            this.OnDebugEventEvent(TCP_Globals.enDebugEvents.DAMAGED_DATA_RECEIVED, bytes, kliente.remoteKey);
                        if (this.OnDebugMessageEvent != null)
                        {
                            string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                            debugReport += "'ProcessRecevedPacket': Discarding damaged bytes";
                            debugReport += "\r\n";
                            this.OnDebugMessageEvent(debugReport);
                        }
                    } // dbgLen > 0

                    // Extract the complete message from the packet
                    kliente.recMsgBytes = new Byte[kliente.recMsgLength];
                    Buffer.BlockCopy(kliente.recPacket, i, kliente.recMsgBytes, 0, kliente.recMsgBytes.Length);
                    recv -= kliente.recMsgLength;
                    i += kliente.recMsgLength;
                }

                if (kliente.recStatus == "2")
                {
                    // The event TCP status error
                    if (this.OnDebugEventEvent != null)
                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.TCP_STATUS_ERROR, kliente.recMsgBytes, kliente.remoteKey);
                    if (this.OnDebugMessageEvent != null)
                    {
                        string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                        debugReport += string.Format("'ProcessRecevedPacket': {0} response TCP status error", kliente.recMsgID);
                        debugReport += "\r\n";
                        this.OnDebugMessageEvent(debugReport);
                    }
                    kliente.ResetRecMessage();
                }
                else if ((kliente.recMsgID == "SW") || (kliente.recMsgID == "IN"))
                {
                    short msgLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(kliente.recMsgBytes, 1));        // Message length
                    if (msgLength >= 17)  // Checking length - minimum lenght 17
                    {
                        byte[] responseMsgHead = new byte[7];
                        Buffer.BlockCopy(kliente.recMsgBytes, 10, responseMsgHead, 0, responseMsgHead.Length);
                        Boolean isP1HeadOk = ValidateMsgHead(responseMsgHead);

                        if (!isP1HeadOk || (responseMsgHead[4] == 2))
                        {
                            if (this.cntDebugWr > 0)
                                this.cntDebugWr = 0;

                            if (!isP1HeadOk)
                            {
                                // The event P1 head error
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.HEAD_ERROR, kliente.recMsgBytes, kliente.remoteKey);
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': {0} response head error", kliente.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                            }
                            else
                            {
                                // The event P1 status error
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.STATUS_ERROR, kliente.recMsgBytes, kliente.remoteKey);
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': {0} response status error", kliente.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                            }
                            kliente.ResetRecMessage();
                        }
                        else
                        {
                            int checkParity = 0;

                            int recMsg_ix_byte = 10;

                            byte recMsg_LL_TLGRM_byte = responseMsgHead[1];

                            if (recMsg_LL_TLGRM_byte + 10 == msgLength)
                            {
                                for (; recMsg_ix_byte < (10 + kliente.recMsgBytes[11] - 1); recMsg_ix_byte++)
                                {
                                    checkParity += kliente.recMsgBytes[recMsg_ix_byte];
                                }
                                checkParity = (byte)(checkParity % 256);
                                if (checkParity != kliente.recMsgBytes[recMsg_ix_byte])
                                {
                                    // The event P1 parity error
                                    if (this.OnDebugEventEvent != null)
                                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CRC_ERROR, kliente.recMsgBytes, kliente.remoteKey);

                                    if (this.OnDebugMessageEvent != null)
                                    {
                                        string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                        debugReport += string.Format("'ProcessRecevedPacket': {0} response parity error", kliente.recMsgID);
                                        debugReport += "\r\n";
                                        this.OnDebugMessageEvent(debugReport);
                                    }

                                    kliente.ResetRecMessage();
                                } // checkParity != kliente.recMsgBytes[recMsg_ix_byte]
                            }
                            else
                            {
                                // The event damaged data
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.DAMAGED_DATA_RECEIVED, kliente.recMsgBytes, kliente.remoteKey);

                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': {0} response packet length error", kliente.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                kliente.ResetRecMessage();
                            } 
                        }
                    } // if (msgLength >= 17)
                    else
                    {
                        // The event damaged data
                        if (this.OnDebugEventEvent != null)
                            this.OnDebugEventEvent(TCP_Globals.enDebugEvents.DAMAGED_DATA_RECEIVED, kliente.recMsgBytes, kliente.remoteKey);
                        if (this.OnDebugMessageEvent != null)
                        {
                            string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                            debugReport += string.Format("'ProcessRecevedPacket': {0} response packet length error", kliente.recMsgID);
                            debugReport += "\r\n";
                            this.OnDebugMessageEvent(debugReport);
                        }
                        kliente.ResetRecMessage();
                    }
                }

                switch (kliente.remoteStatus)
                {
                    case TCPclientManagement.enRemoteStatus.CONNECTING:
                        switch (kliente.recMsgID)
                        {
                            case "ID":  // response comes from the remote client after receiving the request ID
                                string msgData = Encoding.ASCII.GetString(kliente.recMsgBytes, 10, kliente.recMsgLength - 10);
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Received message ID: {0} | Data: {1}", kliente.recMsgID, msgData);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                // With the ID from remote peer, build CL request
                                TCP_RequestMsg connectRequest = new TCP_RequestMsg("CL");
                                kliente.sendRequest.sendBytes = connectRequest.GetBytes();
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.TCP_MESSAGE_RECEIVED, kliente.recMsgBytes, kliente.remoteKey);
                                kliente.ResetRecMessage();

                                kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.SENDING;
                                SendRequest_Async(clientList[kliente.remoteKey]);
                                return;

                            case "CL":    // response comes remote client after receiving the CL request
                                TCP_Response_CL connResponse = new TCP_Response_CL(kliente.recMsgBytes);
                                kliente.remoteStatus = TCPclientManagement.enRemoteStatus.CONNECTED;
                                kliente.systemType = connResponse.connectList[0].systemType;
                                kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.AWAITING_RESPONSE_RECEIVED;
                                // Return connectList to the user
                                if (kliente.sendRequest.GetConnectList_Callback != null)
                                    kliente.sendRequest.GetConnectList_Callback(kliente.remoteKey, connResponse.connectList, TCP_Globals.enConnectResponseEvents.COMPLETED, 0);
                                if (this.OnDebugEventEvent != null)
                                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.RESPONSE_MESSAGE_RECEIVED, kliente.recMsgBytes, kliente.remoteKey);
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Received message ID: {0}", kliente.recMsgID);
                                    debugReport += "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Site name: {0}, System type: {1}, Address: {2}",
                                                                                                connResponse.connectList[0].systemName,
                                                                                                connResponse.connectList[0].systemType.ToString(),
                                                                                                connResponse.connectList[0].address.ToString());
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                kliente.ResetRecMessage();
                                break;

                            case "XX":
                                break;

                            default:
                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket' (Connecting): Received message ID: {0}", kliente.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                ProcessReceivedMessage(clientManagementIndex);
                                break;
                        }
                        break;

                    case TCPclientManagement.enRemoteStatus.CONNECTED:
                        switch (kliente.recMsgID)
                        {
                            case "XX":
                                break;

                            case "IN":
                                if (this.cntDebugWr > 0)
                                    this.cntDebugWr = 0;
                                ProcessReceivedMessage(clientManagementIndex);
                                break;

                            case "SW":
                                this.cntDebugWr++;
                                ProcessReceivedMessage(clientManagementIndex);
                                break;

                            case "CN":

                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Received message ID: {0}", kliente.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                ProcessReceivedMessage(clientManagementIndex);
                                break;

                            case "ER":
                                string msgData = Encoding.ASCII.GetString(kliente.recMsgBytes, 10, kliente.recMsgLength - 10);

                                if (this.OnDebugMessageEvent != null)
                                {
                                    string debugReport = "Debug from lib. module name: TCP_IP_Port" + "\r\n" + '\t';
                                    debugReport += string.Format("'ProcessRecevedPacket': Received message ID: {0}", kliente.recMsgID);
                                    debugReport += "\r\n";
                                    debugReport += '\t' + msgData;
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                if ((kliente.sendRequest != null) && (kliente.sendRequest.messageID == "CN"))
                                {
                                    if (kliente.sendRequest.AsyncResponse_Callback != null)
                                        kliente.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.RESPONSE_COMPLETED, kliente.recMsgBytes, 0, kliente.remoteKey, kliente.sendRequest.state));
                                    RemoveClient(kliente.remoteKey);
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
                                    debugReport += string.Format("'ProcessRecevedPacket': Received message ID: {0}", kliente.recMsgID);
                                    debugReport += "\r\n";
                                    this.OnDebugMessageEvent(debugReport);
                                }
                                ProcessReceivedMessage(clientManagementIndex);
                                break;
                        }
                        break;
                }// switch (kliente.remoteStatus)
            }
            if (this.cntDebugWr >= 10)
                this.cntDebugWr = 0;

            if (kliente.sendReceiveStatus == TCPclientManagement.enSendRecStatus.AWAITING_RESPONSE_RECEIVED)
            {
                kliente.ResetSendRequest();
                kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
            }
            else if (kliente.sendReceiveStatus == TCPclientManagement.enSendRecStatus.WAIT_RECEIVE)
            {
                if (kliente.sendRequest == null)
                {
                    kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
                }
                else if (kliente.useAsyncReceiveMethod)
                    ReceiveData_Start(clientManagementIndex);
                else
                    kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.WAIT_DATA_AVAILABLE;
            }

        }// private void ProcessRecevedPacket(int recv, int clientManagementIndex)

        private Boolean ValidateMsgHead(byte[] responseMsgHead)
        {
            if (responseMsgHead[0] == 255)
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

        private void ProcessReceivedMessage(int clientManagementIndex)
        {
            TCPclientManagement kliente = clientManagement_All[clientManagementIndex];
            if ((kliente.sendRequest != null) && (kliente.sendRequest.messageID == kliente.recMsgID))
            {
                if (kliente.recMsgID == "SW" && kliente.sendRequest.msgFunction != kliente.recMsgBytes[16])
                {
                    if (this.OnDebugEventEvent != null)
                        this.OnDebugEventEvent(TCP_Globals.enDebugEvents.TCP_MESSAGE_RECEIVED, kliente.recMsgBytes, kliente.remoteKey);
                    if ((kliente.remoteStatus == TCPclientManagement.enRemoteStatus.CONNECTED) && (this.OnAsyncTCPmessageReceivedEvent != null))
                    {
                        // This request was 'dispatched' from remote client (probably in a multi-user environment)
                        this.OnAsyncTCPmessageReceivedEvent(kliente.recMsgBytes, kliente.remoteKey);
                    }

                    kliente.ResetRecMessage();
                    kliente.cntInactivity = 0;
                    return;
                }

                kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.AWAITING_RESPONSE_RECEIVED;
                switch (kliente.recMsgID)
                {
                    case "IN":
                        if (this.OnDebugEventEvent != null)
                            this.OnDebugEventEvent(TCP_Globals.enDebugEvents.INTERNAL_MESSAGE_RECEIVED, kliente.recMsgBytes, kliente.remoteKey);
                        break;
                    default:
                        if (this.OnDebugEventEvent != null)
                            this.OnDebugEventEvent(TCP_Globals.enDebugEvents.RESPONSE_MESSAGE_RECEIVED, kliente.recMsgBytes, kliente.remoteKey);
                        break;
                }
                // Async method sends a specific request and waits for the response received
                if (kliente.sendRequest.AsyncResponse_Callback != null)
                    kliente.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.RESPONSE_COMPLETED, kliente.recMsgBytes, 0, kliente.remoteKey, kliente.sendRequest.state));
            }// if ((kliente.sendRequest != null) && (kliente.sendRequest.messageID == kliente.recMsgID))
            else
            {
                if (this.OnDebugEventEvent != null)
                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.TCP_MESSAGE_RECEIVED, kliente.recMsgBytes, kliente.remoteKey);
                if ((kliente.remoteStatus == TCPclientManagement.enRemoteStatus.CONNECTED) && (this.OnAsyncTCPmessageReceivedEvent != null))
                {
                    // This request was 'dispatched' from remote client (probably in a multi-user environment)
                    this.OnAsyncTCPmessageReceivedEvent(kliente.recMsgBytes, kliente.remoteKey);
                }
            }

            kliente.ResetRecMessage();
            kliente.cntInactivity = 0;
        }// private void ProcessReceivedMessage(int clientManagementIndex)

        #endregion
        public void ExecuteDisconnect(string remoteKey)
        {
            TCPclientManagement kliente = GetClientManagement(remoteKey);
            if (kliente.client.Connected)
            {
                kliente.remoteStatus = TCPclientManagement.enRemoteStatus.DISCONNECTED;
                kliente.client.Shutdown(SocketShutdown.Both);
                kliente.client.Close();
                if (kliente.sendRequest != null)
                {
                    if ((kliente.recMsgID == "DC") && (kliente.sendRequest.messageID == kliente.recMsgID))
                    {
                        // The event disconnect response completed
                        if (kliente.sendRequest.AsyncResponse_Callback != null)
                            kliente.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.RESPONSE_COMPLETED, kliente.recMsgBytes, 0, kliente.remoteKey, kliente.sendRequest.state));
                        if (this.OnDebugEventEvent != null)
                            this.OnDebugEventEvent(TCP_Globals.enDebugEvents.RESPONSE_MESSAGE_RECEIVED, kliente.recMsgBytes, kliente.remoteKey);
                    }
                    else
                    {
                        // The event close in progress
                        if (kliente.sendRequest.AsyncResponse_Callback != null)
                            kliente.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_NOT_CONNECTED, null, 0, kliente.remoteKey, kliente.sendRequest.state));
                    }
                    kliente.ResetSendRequest();
                }
                if (this.OnClientShutdownEvent != null)
                    this.OnClientShutdownEvent(kliente.remoteKey);
                kliente.ResetRecMessage();
                kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
                // The event client closed
                if (this.OnDebugEventEvent != null)
                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CLIENT_CLOSED, null, kliente.remoteKey);
            }
        }

        private void FinishForSocketException(int clientManagementIndex, int errCode)
        {
            TCPclientManagement kliente = clientManagement_All[clientManagementIndex];
            kliente.remoteStatus = TCPclientManagement.enRemoteStatus.DISCONNECTED;
            kliente.client.Shutdown(SocketShutdown.Both);
            kliente.client.Close();
            if (kliente.sendRequest != null)
            {
                if (kliente.sendRequest.AsyncResponse_Callback != null)
                    kliente.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.SOCKET_ERROR_DETECTED, null, errCode, kliente.remoteKey, kliente.sendRequest.state));
                kliente.ResetSendRequest();
            }
            if (this.OnClientShutdownEvent != null)
                this.OnClientShutdownEvent(kliente.remoteKey);
            kliente.ResetRecMessage();
            kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
            // The event client closed
            if (this.OnDebugEventEvent != null)
                this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CLIENT_CLOSED, null, kliente.remoteKey);
        }

        private void FinishForException(int clientManagementIndex)
        {
            TCPclientManagement kliente = clientManagement_All[clientManagementIndex];
            kliente.client.Shutdown(SocketShutdown.Both);
            kliente.client.Close();
            if (kliente.sendRequest != null)
            {
                if ((kliente.remoteStatus == TCPclientManagement.enRemoteStatus.CONNECTING) && (kliente.sendRequest.GetConnectList_Callback != null))
                {
                    kliente.sendRequest.GetConnectList_Callback(kliente.remoteKey, null, TCP_Globals.enConnectResponseEvents.FAILED_FOR_EXCEPTION, 0);
                }
                else if (kliente.sendRequest.AsyncResponse_Callback != null)
                    kliente.sendRequest.AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.EXCEPTION_DETECTED, null, 0, kliente.remoteKey, kliente.sendRequest.state));
                kliente.ResetSendRequest();
            }
            if (this.OnClientShutdownEvent != null)
                this.OnClientShutdownEvent(kliente.remoteKey);
            kliente.remoteStatus = TCPclientManagement.enRemoteStatus.DISCONNECTED;
            kliente.ResetRecMessage();
            kliente.sendReceiveStatus = TCPclientManagement.enSendRecStatus.INACTIVE;
            // The event client closed
            if (this.OnDebugEventEvent != null)
                this.OnDebugEventEvent(TCP_Globals.enDebugEvents.CLIENT_CLOSED, null, kliente.remoteKey);
        }

        private void DiscardIncompleteMessage(int clientManagementIndex)
        {
            TCPclientManagement kliente = clientManagement_All[clientManagementIndex];

            if (kliente.ms_incompleteMessage.Length > 0)
            {
                byte[] bytes = kliente.ms_incompleteMessage.ToArray();
                kliente.ms_incompleteMessage = new MemoryStream();
                // The event discarded damaged message
                if (this.OnDebugEventEvent != null)
                    this.OnDebugEventEvent(TCP_Globals.enDebugEvents.DAMAGED_DATA_RECEIVED, bytes, kliente.remoteKey);
                if (this.cntDebugWr > 0)
                    this.cntDebugWr = 0;
                kliente.ResetRecMessage();
            }
        }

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

        private void CheckInputSendRequestBuffer()
        {
            while (inputSendRequestIndexesList != null)
            {
                if (inputSendRequestIndexesList.Count > 0)
                {
                    int requestsSent = 0;
                    List<int> TOFU_swap_of_memory = new List<int>();
                    lock (inputSendRequestLock)
                        TOFU_swap_of_memory.AddRange(inputSendRequestIndexesList);
                    foreach (int i in TOFU_swap_of_memory)
                    {
                        TCPinputSendRequest inSendRequest = inputSendRequestBuffer[i];
                        if (inSendRequest != null)
                        {
                            string remoteKey = inSendRequest.remoteKey;
                            TCP_IP_Port_Manager.AsyncResponseCallbackDelegate AsyncResponse_Callback = inSendRequest.AsyncResponse_Callback;
                            Object state = inSendRequest.state;

                            lock (clientListLock)
                            {
                                if (IsConnected(remoteKey))
                                {
                                    // Extract data from the input send request
                                    int clientManagementIndex = clientList[remoteKey];
                                    TCPclientManagement klient = clientManagement_All[clientManagementIndex];
                                    // If there is no pending request to be send, then use the input send request to 'create' a new one and send it
                                    if ((klient.sendReceiveStatus == TCPclientManagement.enSendRecStatus.INACTIVE) && (klient.sendRequest == null))
                                    {
                                        if (requestsSent < 5)
                                        {
                                            byte[] sendBytes = inSendRequest.sendBytes;
                                            TCPsendRequest sendRequest = new TCPsendRequest(sendBytes, AsyncResponse_Callback, state);

                                            klient.sendReceiveStatus = TCPclientManagement.enSendRecStatus.SENDING;
                                            klient.sendRequest = sendRequest;
                                            // Send request to the client asynchronously
                                            SendRequest_Async(clientManagementIndex);
                                            requestsSent++;

                                            // Remove the index from indexes list and free request buffer position
                                            lock (inputSendRequestLock)
                                            {
                                                inputSendRequestIndexesList.Remove(i);
                                                inputSendRequestBuffer[i] = null;
                                            }
                                        }// if (requestsSent < 5)
                                    }
                                }
                                else
                                {
                                    AsyncResponse_Callback(new TCPasyncResult(TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_NOT_CONNECTED, null, 0, remoteKey, state));
                                    // Remove the index from indexes list and free request buffer position
                                    lock (inputSendRequestLock)
                                    {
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
                                inputSendRequestIndexesList.Remove(i);
                        }
                    }//foreach (int i in TOFU_swap_of_memory)
                    TOFU_swap_of_memory.Clear();
                    TOFU_swap_of_memory = null;
                } // Count > 0

                // Pause for a while
                Thread.Sleep(10);
            } // while
        }// private void CheckInputSendRequestBuffer()

        private bool SaveInputSendRequest(TCPinputSendRequest inputSendRequest)
        {
            lock (inputSendRequestLock)
            {
                int buffIndex = -1;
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

        public delegate void AsyncResponseCallbackDelegate(TCPasyncResult asyncResult);

        public delegate void AsyncTCPmessageReceivedDelegate(byte[] responseData, string remoteKey);
        private AsyncTCPmessageReceivedDelegate OnAsyncTCPmessageReceivedEvent;
        public event AsyncTCPmessageReceivedDelegate OnAsyncTCPmessageReceived
        {
            add { OnAsyncTCPmessageReceivedEvent += value; }
            remove { OnAsyncTCPmessageReceivedEvent -= value; }
        }

        public void SendReceive(string remoteKey, Byte[] sendBytes, AsyncResponseCallbackDelegate AsyncResponse_Callback, Object state)
        {
            if ((remoteKey == null) || (sendBytes == null) || (AsyncResponse_Callback == null))
                throw new NullArgumentException("SendReceive");

            if (IsConnected(remoteKey))
            {
                TCPinputSendRequest inputSendRequest = new TCPinputSendRequest(remoteKey, sendBytes, AsyncResponse_Callback, state);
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
