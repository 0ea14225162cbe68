/*
 * Runs a multi-step handshake with remote TCP sites and reports outcomes through caller-supplied
 * callbacks. ConnectRemote opens a socket asynchronously; Connected passes it to the port manager,
 * whose connect-list reply reaches GetList_OnResponseEvent, which either reports the list or sends
 * a join request. Replies to that request arrive in Collecting_AsyncResponseCallback, which may
 * send a confirm request before reporting completion; FinalizeConnection starts directly at the
 * join request. Each pending request lives in a ten-slot table keyed by 'IP:port' text, shared
 * under one lock by these methods, and is removed once a final result is reported.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace rensalix
{
    public class TCP_Connect_Manager
    {
        private const string MODULE_NAME = "TCP_Connect";
        /// <summary>
        /// Size of the pending-request table; since each remote key holds at most one slot, no more
        /// than this many distinct remote keys can have a handshake in flight at once.
        /// </summary>
        private const int CONNECT_STATE_NUMBER_LIMIT = 10;

        /// <summary>
        /// Selects which handshake sequence a request follows. The first three values are accepted
        /// only by ConnectRemote, which opens a new socket. The two finalize values are accepted
        /// only by FinalizeConnection, which sends through the port manager under an existing key.
        /// NONE is accepted by neither.
        /// </summary>
        public enum enConnectActions
        {
            NONE = 0,
            ESTABLISH_NORMAL_CONNECTION = 1,
            ESTABLISH_EXCLUSIVE_CONNECTION = 2,
            GET_CONNECT_LIST = 3,
            FINALIZE_NORMAL_CONNECTION = 4,
            FINALIZE_EXCLUSIVE_CONNECTION = 5
        }

        /// <summary>
        /// Outcomes passed to the callbacks. The first five mark successful completion of the
        /// matching action, and the rest report failures. RESPONSE_DELAY is not final: the request
        /// stays pending and a later callback follows.
        /// </summary>
        public enum enConnectionResults
        {
            ESTABLISH_NORMAL_CONNECTION_COMPLETE = 0,
            ESTABLISH_EXCLUSIVE_CONNECTION_COMPLETE,
            GET_CONNECT_LIST_COMPLETE,
            FINALIZE_NORMAL_CONNECTION_COMPLETE,
            FINALIZE_EXCLUSIVE_CONNECTION_COMPLETE,
            OPENING_CONNECTION_CANCELLED,
            COULD_NOT_ESTABLISH_CLIENT_CONNECTION,
            FULL_CONNECTING_STATES_LIST,
            SOCKET_EXCEPTION_DETECTED,
            GET_CONNECT_LIST_FAILED,
            INVALID_PASSWORD,
            COULD_NOT_ESTABLISH_EXCLUSIVE_CONNECTION,
            NULL_RESPONSE_DATA_DETECTED,
            ASYNC_RESPONSE_ERROR,
            RESPONSE_DELAY
        }

        /// <summary>
        /// Passed as the BeginConnect state object, so Connected can recover both the socket and
        /// the endpoint text the pending state was saved under.
        /// </summary>
        private class OpeningConnectionState
        {
            public Socket client;
            public string remoteEP;

            public OpeningConnectionState(Socket client, string remoteEP)
            {
                this.client = client;
                this.remoteEP = remoteEP;
            }
        }

        /// <summary>
        /// One pending request: the action in progress, the data gathered between steps and the
        /// callback to report to. Each constructor sets one callback and leaves the other null.
        /// </summary>
        private class ConnectingState
        {
            /// <summary>
            /// Read only by the exclusive finalize flow, for its confirm request; establish flows
            /// take their address from connectList instead.
            /// </summary>
            public byte address;
            public string password;
            public enConnectActions connectAction;
            /// <summary>
            /// Filled by GetList_OnResponseEvent for establish actions and handed back in the
            /// completion callback. Its first entry supplies the address for the join request and,
            /// for exclusive establishing, for the confirm request.
            /// </summary>
            public List<TCP_Response_CL.s_TCP_ConnectInfo> connectList;
            public RemoteConnectionDelegate RemoteConnection_Callback;
            public FinishConnectionDelegate FinishConnection_Callback;

            /// <summary>
            /// Used by ConnectRemote. The address field is given Msg_Head.PHANTOM_ADDRESS;
            /// establish and list actions never read it.
            /// </summary>
            public ConnectingState(string password, enConnectActions connectAction, RemoteConnectionDelegate RemoteConnection_Callback)
            {
                this.address = Msg_Head.PHANTOM_ADDRESS;
                this.password = password;
                this.connectAction = connectAction;
                this.connectList = null;
                this.RemoteConnection_Callback = RemoteConnection_Callback;
                FinishConnection_Callback = null;
            }

            /// <summary>
            /// Used by FinalizeConnection. No password is kept because FinalizeConnection builds
            /// the join request from the caller's password at once, and finalize flows never read
            /// the stored one.
            /// </summary>
            public ConnectingState(byte address, enConnectActions connectAction, FinishConnectionDelegate FinishConnection_Callback)
            {
                this.address = address;
                this.password = string.Empty;
                this.connectAction = connectAction;
                this.connectList = null;
                this.RemoteConnection_Callback = null;
                this.FinishConnection_Callback = FinishConnection_Callback;
            }
        }

        private TCP_IP_Port_Manager tcpIPportManager;
        /// <summary>
        /// Slot array of pending requests; a null entry marks a free slot.
        /// </summary>
        private ConnectingState[] allConnectingStates;
        /// <summary>
        /// Maps each remote key to its slot index in allConnectingStates. The two collections must
        /// change together and only under connectingStatesLock.
        /// </summary>
        private SortedList<string, int> allConnectingStatesList;
        private readonly object connectingStatesLock = new object();

        public TCP_Connect_Manager(TCP_IP_Port_Manager tcpIPportManager)
        {
            this.tcpIPportManager = tcpIPportManager;
            this.allConnectingStates = new ConnectingState[CONNECT_STATE_NUMBER_LIMIT];
            this.allConnectingStatesList = new SortedList<string, int>();
        }

        /// <summary>
        /// Stores a state under remoteKey in the lowest free slot and returns false only when every
        /// slot is taken. Any earlier state for the same key is cleared first, so replacing an
        /// existing key always finds at least that slot free. Example: all ten slots are full and
        /// 'x' sits at slot 6. Saving 'x' again clears slot 6, the scan finds it, and 'x' is mapped
        /// to 6 again.
        /// </summary>
        private bool SaveNewConnectState(string remoteKey, ConnectingState connectState)
        {// Save connect state
            lock (connectingStatesLock)
            {
                int freeStateIdx = -1;
                if (this.allConnectingStatesList.TryGetValue(remoteKey, out int oldStateIdx))
                    this.allConnectingStates[oldStateIdx] = null;  // the new state of this key replaces the old one
                for (int idx = 0; idx < CONNECT_STATE_NUMBER_LIMIT; idx++)
                {
                    if (allConnectingStates[idx] == null)
                    {
                        freeStateIdx = idx;
                        break;
                    }
                }
                if (freeStateIdx >= 0)
                {// save the new connect state
                    this.allConnectingStates[freeStateIdx] = connectState;
                    // The indexer adds the key or overwrites its old index.
                    this.allConnectingStatesList[remoteKey] = freeStateIdx;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Forgets the request for remoteKey and frees its slot. Does nothing when the key has no
        /// entry, so a second call for the same key has no further effect.
        /// </summary>
        private void RemoveConnectStateByKey(string remoteKey)
        {
            lock (connectingStatesLock)
            {
                if (this.allConnectingStatesList.ContainsKey(remoteKey))
                {// remove the state
                    int stateIdx = this.allConnectingStatesList[remoteKey];
                    this.allConnectingStatesList.Remove(remoteKey);
                    this.allConnectingStates[stateIdx] = null;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as the scan meets an empty slot, and false only when all ten slots
        /// hold a state.
        /// </summary>
        public bool IsFreeConnectSlot()
        {
            int freeStateIdx = -1;
            for (int idx = 0; idx < CONNECT_STATE_NUMBER_LIMIT; idx++)
            {
                if (allConnectingStates[idx] == null)
                {
                    freeStateIdx = idx;
                    break;
                }
            }
            if (freeStateIdx >= 0)
            {// found a free slot
                return true;
            }
            return false;
        }

        // NOTE: It is not blocking
        public delegate void RemoteConnectionDelegate(enConnectionResults connectionResult, string remoteKey, List<TCP_Response_CL.s_TCP_ConnectInfo> connectList, string errorReport);
        /// <summary>
        /// Starts an establish or connect-list request on the caller-supplied socket and returns
        /// without waiting; later results arrive through RemoteConnection_Callback. remoteEP must
        /// be 'IP:port' text and also becomes the key of the pending state. Any other action is
        /// ignored with no callback. An empty remoteEP throws NullArgumentException, and so does an
        /// empty password except for GET_CONNECT_LIST.
        /// </summary>
        public void ConnectRemote(string remoteEP, string password, enConnectActions connectAction, RemoteConnectionDelegate RemoteConnection_Callback, System.Net.Sockets.Socket newsock)
        {
            if (connectAction == enConnectActions.ESTABLISH_NORMAL_CONNECTION || connectAction == enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION || connectAction == enConnectActions.GET_CONNECT_LIST)
            {// The asynchronous event is necessary
                if(connectAction == enConnectActions.GET_CONNECT_LIST)
                {// Password isn't necessary
                    if (remoteEP == string.Empty || RemoteConnection_Callback == null)
                    {// throw a no null exception
                        throw (new NullArgumentException("ConnectRemote"));
                    }
                }
                else if (remoteEP == string.Empty || password == string.Empty || RemoteConnection_Callback == null)
                {// throw a no null exception
                    throw (new NullArgumentException("ConnectRemote"));
                }

                // NOTE: Now, 'remoteEP == remoteKey' WARNING: remoteEP == serverIP:serverPort
                ConnectingState connectState = new ConnectingState(password, connectAction, RemoteConnection_Callback);
                // The state is saved before BeginConnect because Connected looks it up by key, and
                // the lookup there throws if the state is missing.
                if (this.SaveNewConnectState(remoteEP, connectState))
                {
                    // The text before the colon is parsed as the IP address and the text after it
                    // as the port. Text with no colon throws IndexOutOfRangeException at
                    // tempServIP[1], and a non-numeric port throws FormatException.
                    string[] tempServIP = remoteEP.Split(Convert.ToChar(":"));
                    IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Parse(tempServIP[0]), int.Parse(tempServIP[1]));

                    // Connected needs remoteEP as well as the socket, because a socket that failed
                    // to connect has no RemoteEndPoint to rebuild the key from.
                    newsock.BeginConnect(remoteEndPoint, new AsyncCallback(Connected), new OpeningConnectionState(newsock, remoteEP));
                }
                else
                {
                    // With no free slot the failure is reported synchronously on the caller's
                    // thread with an empty key, and no connection is attempted.
                    connectState.RemoteConnection_Callback.Invoke(enConnectionResults.FULL_CONNECTING_STATES_LIST, "", null, "Full connecting states list");
                }
            }
        }

        /// <summary>
        /// Callback type for FinalizeConnection, the method that follows. Unlike ConnectRemote, it
        /// skips socket setup and connect-list retrieval. It sends the join request (RequestMsg_9
        /// with the given address and password) directly through the port manager under remoteKey.
        /// </summary>
        public delegate void FinishConnectionDelegate(enConnectionResults connectionResult, string remoteKey, string errorReport);
        // NOTE: It is not blocking
        public bool FinalizeConnection(string remoteKey, byte address, string password, enConnectActions connectAction, FinishConnectionDelegate FinishConnection_Callback)
        {
            // Returns true only when the join request was handed to SendReceive. False means one
            // of three things: the action is not a finalize action, no state slot was free, or
            // building or sending the request threw. In none of these cases is the callback
            // invoked.
            if (connectAction == enConnectActions.FINALIZE_NORMAL_CONNECTION || connectAction == enConnectActions.FINALIZE_EXCLUSIVE_CONNECTION)
            {// The asynchronous event is necessary
                if (remoteKey == string.Empty || password == string.Empty || FinishConnection_Callback == null)
                {// throw a no null exception
                    throw (new NullArgumentException("FinishConnection"));
                }
                
                // NOTE: Now, 'remoteEP == remoteKey' WARNING: remoteEP == serverIP:serverPort
                ConnectingState connectState = new ConnectingState(address, connectAction, FinishConnection_Callback);
                if (this.SaveNewConnectState(remoteKey, connectState))
                {
                    try
                    {
                        RequestMsg_9 joinMsg = new RequestMsg_9(address, password);
                        TCP_RequestMsg tcpReqFinalize = new TCP_RequestMsg(TCP_Msg_Head.MSG_ID_SENDANDWAIT, joinMsg.GetBytes());

                        // The reply is routed to Collecting_AsyncResponseCallback, which finds
                        // this state again by remoteKey.
                        this.tcpIPportManager.SendReceive(remoteKey, tcpReqFinalize.GetBytes(), Collecting_AsyncResponseCallback, null);
                        return true;
                    }
                    catch (System.Exception)
                    {
                        // Drops the state just saved, so a failed send does not keep a slot
                        // occupied.
                        this.RemoveConnectStateByKey(remoteKey);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Completes BeginConnect. It works out the key and looks up the pending state. It then
        /// either reports a failed connect or registers the socket with the port manager, whose
        /// connect-list reply later reaches GetList_OnResponseEvent.
        /// </summary>
        private void Connected(IAsyncResult iar)
        {
            OpeningConnectionState lastState = (OpeningConnectionState)iar.AsyncState;
            Socket client = lastState.client;

            // NOTE: Now, 'remoteEP == remoteKey' WARNING: remoteEP == serverIP:serverPort
            string remoteKey;
            // For a connected socket the key is rebuilt from RemoteEndPoint, which for an IPv4
            // endpoint prints as 'address:port'. It must equal the remoteEP text the state was
            // saved under, or the lookup below throws.
            if (client.Connected)
            {
                remoteKey = client.RemoteEndPoint.ToString();
            }
            else
            {
                remoteKey = lastState.remoteEP;
            }

            // NOTE: There is one connect state minimum and 'remoteKey' must exist
            ConnectingState lastConnectState;
            // The SortedList indexer throws KeyNotFoundException if no state is stored for the
            // key.
            lock (connectingStatesLock)
                lastConnectState = this.allConnectingStates[this.allConnectingStatesList[remoteKey]];

            try
            {
                // A failed attempt is reported and dropped without touching the port manager.
                if (client.Connected == false)
                {// Connection cancelled
                    if (lastConnectState.RemoteConnection_Callback != null)
                    {
                        lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.OPENING_CONNECTION_CANCELLED, string.Empty, null, string.Format("Opening TCP connection to '{0}' was cancelled", remoteKey));
                    }

                    this.RemoveConnectStateByKey(remoteKey);
                    return;
                }

                // A SocketException from EndConnect or from registering the socket is reported as
                // SOCKET_EXCEPTION_DETECTED and the request is dropped; any other exception type
                // leaves this method uncaught.
                client.EndConnect(iar);
                // Both branches register GetList_OnResponseEvent as the receiver of the connect
                // list. A key the port manager already holds is reconnected rather than added a
                // second time.
                if (this.tcpIPportManager.ContainsClient(remoteKey))
                {// Restore the communication with the remote site
                    this.tcpIPportManager.RestoreClientConnection(remoteKey, client, GetList_OnResponseEvent);
                }
                else
                {// Establish a first connection with the remote site
                    this.tcpIPportManager.SaveNewClient(remoteKey, client, GetList_OnResponseEvent);
                }
            }
            catch (SocketException)
            {
                if (lastConnectState.RemoteConnection_Callback != null)
                {
                    lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.SOCKET_EXCEPTION_DETECTED, string.Empty, null, "Socket exception detected");
                }

                this.RemoveConnectStateByKey(remoteKey);
            }
        }

        /// <summary>
        /// Receives the port manager's connect-list outcome for a key. On success, establish
        /// actions keep the list and send the join request built from the first entry's address and
        /// the saved password, and the state stays pending. A list request is reported and
        /// finished. Each listed failure is reported as GET_CONNECT_LIST_FAILED whatever the
        /// action. Events not listed, and finalize actions on success, leave the state untouched
        /// with no callback.
        /// </summary>
        private void GetList_OnResponseEvent(string remoteKey, List<TCP_Response_CL.s_TCP_ConnectInfo> connectList, TCP_Globals.enConnectResponseEvents connectResponseEvent, int errorCode)
        {
            string errorReport = string.Empty;
            // NOTE: There is one connect state minimum and 'remoteKey' must exist
            ConnectingState lastConnectState;
            lock (connectingStatesLock)
                lastConnectState = this.allConnectingStates[this.allConnectingStatesList[remoteKey]];

            switch (connectResponseEvent)
            {
                case TCP_Globals.enConnectResponseEvents.COMPLETED:
                    switch (lastConnectState.connectAction)
                    {
                        case enConnectActions.ESTABLISH_NORMAL_CONNECTION:
                        case enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION:
                            lastConnectState.connectList = connectList;
                            // connectList must hold at least one entry, since its first element
                            // supplies the join address.
                            RequestMsg_9 joinMsg = new RequestMsg_9(connectList[0].address, lastConnectState.password);
                            TCP_RequestMsg tcpReqFinalize = new TCP_RequestMsg(TCP_Msg_Head.MSG_ID_SENDANDWAIT, joinMsg.GetBytes());
                            // The join reply is handled by Collecting_AsyncResponseCallback.
                            this.tcpIPportManager.SendReceive(remoteKey, tcpReqFinalize.GetBytes(), Collecting_AsyncResponseCallback, null);
                            break;

                        case enConnectActions.GET_CONNECT_LIST:
                            if (lastConnectState.RemoteConnection_Callback != null)
                            {
                                lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.GET_CONNECT_LIST_COMPLETE, remoteKey, connectList, null);
                            }
                            this.RemoveConnectStateByKey(remoteKey);
                            break;
                    }
                    break;
                // Every failure event takes the same path: its own report text, then
                // GET_CONNECT_LIST_FAILED and removal.
                case TCP_Globals.enConnectResponseEvents.CLIENT_LIST_FULL:
                case TCP_Globals.enConnectResponseEvents.ALREADY_CONTAINS_REMOTE_CLIENT:
                case TCP_Globals.enConnectResponseEvents.FAILED_FOR_SOCKET_ERROR:
                case TCP_Globals.enConnectResponseEvents.FAILED_FOR_EXCEPTION:
                case TCP_Globals.enConnectResponseEvents.CONNECTING_FAILED:
                    switch(connectResponseEvent)
                    {
                        case TCP_Globals.enConnectResponseEvents.CLIENT_LIST_FULL:
                            errorReport = "Full client list"; break;

                        case TCP_Globals.enConnectResponseEvents.ALREADY_CONTAINS_REMOTE_CLIENT:
                            errorReport = "Already constains site client"; break;

                        case TCP_Globals.enConnectResponseEvents.FAILED_FOR_SOCKET_ERROR:
                            string SocketError = LibDiagnostics.GetSocketErrorDescription(errorCode);
                            // The report is the description, a space and the code in brackets. For
                            // example, errorCode 5 ends the text with '(5)'.
                            errorReport = string.Format("{0} ({1})", SocketError, errorCode.ToString());
                            break;

                        case TCP_Globals.enConnectResponseEvents.FAILED_FOR_EXCEPTION:
                            errorReport = "Unexpected exception detected"; break;

                        case TCP_Globals.enConnectResponseEvents.CONNECTING_FAILED:
                            errorReport = "Connecting operation failed"; break;
                    }

                    if (lastConnectState.RemoteConnection_Callback != null)
                    {
                        lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.GET_CONNECT_LIST_FAILED, remoteKey, null, errorReport);
                    }
                    this.RemoveConnectStateByKey(remoteKey);
                    break;
            }

        }

        /// <summary>
        /// Handles every reply to join and confirm requests, for establish and finalize flows
        /// alike, and picks the callback from the saved action. Exclusive flows take two round
        /// trips: an accepted join sends a confirm request whose reply comes back here. Normal
        /// flows finish on the join reply. A few cases leave the state pending: RESPONSE_DELAY, an
        /// accepted join for an exclusive action or GET_CONNECT_LIST, a SENDANDWAIT reply whose
        /// function byte is not 9, and an unlisted message ID. Every other path removes it.
        /// </summary>
        private void Collecting_AsyncResponseCallback(TCPasyncResult asyncResult)
        {
            // NOTE: There is one connect state minimum and 'remoteKey' must exist
            ConnectingState lastConnectState;
            lock (connectingStatesLock)
                lastConnectState = this.allConnectingStates[this.allConnectingStatesList[asyncResult.remoteKey]];

            string respMsgID;
            TCP_Response_SW_IN tcpRespSW;
            ResponseMsg_9 recvWelcomeMsg;
            TCP_RequestMsg tcpConfirmIdReq;
            TCP_ResponseMsg tcpRespServer;
            string tcpAnswer;
            string strErrorReport;
            switch (asyncResult.responseEvent)
            {
                // List requests get no delay notice. For the other actions the state is kept so
                // the final reply can still be matched.
                case TCP_Globals.enResponseEvents.RESPONSE_DELAY:
                    switch (lastConnectState.connectAction)
                    {
                        case enConnectActions.ESTABLISH_NORMAL_CONNECTION:
                        case enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION:
                            if (lastConnectState.RemoteConnection_Callback != null)
                            {
                                lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.RESPONSE_DELAY, asyncResult.remoteKey, null, string.Empty);
                            }
                            break;

                        case enConnectActions.FINALIZE_NORMAL_CONNECTION:
                        case enConnectActions.FINALIZE_EXCLUSIVE_CONNECTION:
                            if (lastConnectState.FinishConnection_Callback != null)
                            {
                                lastConnectState.FinishConnection_Callback.Invoke(enConnectionResults.RESPONSE_DELAY, asyncResult.remoteKey, string.Empty);
                            }
                            break;
                    }
                    break;// Wait another response event

                case TCP_Globals.enResponseEvents.RESPONSE_COMPLETED:
                    // NOTE: The response from the remote site is messaged
                    if (asyncResult.responseData != null)
                    {
                        // Get the message type
                        respMsgID = TCP_Msg_Head.GetMessageID(asyncResult.responseData);
                        // The message ID picks the join reply, the confirm reply or a server
                        // error. Any other ID is ignored and the request stays pending.
                        switch (respMsgID)
                        {
                            case TCP_Msg_Head.MSG_ID_SENDANDWAIT:
                                tcpRespSW = new TCP_Response_SW_IN(asyncResult.responseData);
                                // Only function 9, the reply to the join request, is handled; any
                                // other function code leaves the state waiting.
                                if (tcpRespSW.bytesData[Msg_Head.FUNCTION_PLACE] == 9)
                                {
                                    recvWelcomeMsg = new ResponseMsg_9(tcpRespSW.bytesData);
                                    // A passwordOK value above zero is taken as acceptance; zero
                                    // or below goes to the invalid-password branch.
                                    if (recvWelcomeMsg.passwordOK > 0)
                                    {
                                        switch (lastConnectState.connectAction)
                                        {
                                            // An accepted join for a list request reports nothing,
                                            // and its state stays saved.
                                            case enConnectActions.GET_CONNECT_LIST:
                                                break;

                                            case enConnectActions.ESTABLISH_NORMAL_CONNECTION:
                                                if (lastConnectState.RemoteConnection_Callback != null)
                                                {
                                                    lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.ESTABLISH_NORMAL_CONNECTION_COMPLETE, asyncResult.remoteKey, lastConnectState.connectList, string.Empty);
                                                }
                                                this.RemoveConnectStateByKey(asyncResult.remoteKey);
                                                break;

                                            case enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION:
                                                // Second round trip for exclusive establishing: the
                                                // confirm request carries the first listed address
                                                // as text, and its reply returns here as
                                                // MSG_ID_CONNECT.
                                                tcpConfirmIdReq = new TCP_RequestMsg(TCP_Msg_Head.MSG_ID_CONNECT, lastConnectState.connectList[0].address.ToString());
                                                this.tcpIPportManager.SendReceive(asyncResult.remoteKey, tcpConfirmIdReq.GetBytes(), Collecting_AsyncResponseCallback, null);
                                                break;

                                            case enConnectActions.FINALIZE_NORMAL_CONNECTION:
                                                if (lastConnectState.FinishConnection_Callback != null)
                                                {
                                                    lastConnectState.FinishConnection_Callback.Invoke(enConnectionResults.FINALIZE_NORMAL_CONNECTION_COMPLETE, asyncResult.remoteKey, string.Empty);
                                                }
                                                this.RemoveConnectStateByKey(asyncResult.remoteKey);
                                                break;

                                            case enConnectActions.FINALIZE_EXCLUSIVE_CONNECTION:
                                                // The stored byte address is sent as decimal text.
                                                // For example, address 12 sends "12".
                                                tcpConfirmIdReq = new TCP_RequestMsg(TCP_Msg_Head.MSG_ID_CONNECT, lastConnectState.address.ToString());
                                                this.tcpIPportManager.SendReceive(asyncResult.remoteKey, tcpConfirmIdReq.GetBytes(), Collecting_AsyncResponseCallback, null);
                                                break;
                                        }
                                    }
                                    else
                                    {// Invalid password
                                        switch (lastConnectState.connectAction)
                                        {
                                            case enConnectActions.ESTABLISH_NORMAL_CONNECTION:
                                            case enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION:
                                                if (lastConnectState.RemoteConnection_Callback != null)
                                                {
                                                    lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.INVALID_PASSWORD, asyncResult.remoteKey, null, "Invalid password");
                                                }
                                                break;

                                            case enConnectActions.FINALIZE_NORMAL_CONNECTION:
                                            case enConnectActions.FINALIZE_EXCLUSIVE_CONNECTION:
                                                if (lastConnectState.FinishConnection_Callback != null)
                                                {
                                                    lastConnectState.FinishConnection_Callback.Invoke(enConnectionResults.INVALID_PASSWORD, asyncResult.remoteKey, "Invalid password");
                                                }
                                                break;
                                        }

                                        this.RemoveConnectStateByKey(asyncResult.remoteKey);
                                    }
                                }
                                break;
                            // A confirm reply completes an exclusive flow. For any other action
                            // the state is removed without a callback.
                            case TCP_Msg_Head.MSG_ID_CONNECT:
                                switch (lastConnectState.connectAction)
                                {
                                    case enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION:
                                        if (lastConnectState.RemoteConnection_Callback != null)
                                        {
                                            lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.ESTABLISH_EXCLUSIVE_CONNECTION_COMPLETE, asyncResult.remoteKey, lastConnectState.connectList, string.Empty);
                                        }
                                        break;

                                    case enConnectActions.FINALIZE_EXCLUSIVE_CONNECTION:
                                        if (lastConnectState.FinishConnection_Callback != null)
                                        {
                                            lastConnectState.FinishConnection_Callback.Invoke(enConnectionResults.FINALIZE_EXCLUSIVE_CONNECTION_COMPLETE, asyncResult.remoteKey, string.Empty);
                                        }
                                        break;
                                }
                                this.RemoveConnectStateByKey(asyncResult.remoteKey);
                                break;
                            case TCP_Msg_Head.MSG_ID_ERROR:
                                // Server error reply. Its text, with line feeds turned into spaces
                                // so the report stays on one line, is passed only to exclusive
                                // flows; other actions are dropped silently.
                                tcpRespServer = new TCP_ResponseMsg(asyncResult.responseData);
                                tcpAnswer = tcpRespServer.stringData;
                                tcpAnswer = tcpAnswer.Replace("\n", " ");
                                switch (lastConnectState.connectAction)
                                {
                                    case enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION:
                                        if (lastConnectState.RemoteConnection_Callback != null)
                                        {
                                            lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.COULD_NOT_ESTABLISH_EXCLUSIVE_CONNECTION, asyncResult.remoteKey, null, tcpAnswer);
                                        }
                                        break;

                                    case enConnectActions.FINALIZE_EXCLUSIVE_CONNECTION:
                                        if (lastConnectState.FinishConnection_Callback != null)
                                        {
                                            lastConnectState.FinishConnection_Callback.Invoke(enConnectionResults.COULD_NOT_ESTABLISH_EXCLUSIVE_CONNECTION, asyncResult.remoteKey, tcpAnswer);
                                        }
                                        break;
                                }
                                this.RemoveConnectStateByKey(asyncResult.remoteKey);
                                break;
                        }
                    }
                    else
                    {// It is not expected
                        // GET_CONNECT_LIST gets no callback here, but its state is still removed
                        // below.
                        switch (lastConnectState.connectAction)
                        {
                            case enConnectActions.ESTABLISH_NORMAL_CONNECTION:
                            case enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION:
                                if (lastConnectState.RemoteConnection_Callback != null)
                                {
                                    lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.NULL_RESPONSE_DATA_DETECTED, asyncResult.remoteKey, null, "Null response data");
                                }
                                break;

                            case enConnectActions.FINALIZE_NORMAL_CONNECTION:
                            case enConnectActions.FINALIZE_EXCLUSIVE_CONNECTION:
                                if (lastConnectState.FinishConnection_Callback != null)
                                {
                                    lastConnectState.FinishConnection_Callback.Invoke(enConnectionResults.NULL_RESPONSE_DATA_DETECTED, asyncResult.remoteKey, "Null response data");
                                }
                                break;
                        }
                        this.RemoveConnectStateByKey(asyncResult.remoteKey);
                    }
                    break;

                //
                // USER ERROR STATES:
                //
                // The asynchronous response has failed
                default:
                    // Reset so that an event not listed below is reported with an empty text
                    // through ASYNC_RESPONSE_ERROR.
                    strErrorReport = string.Empty;
                    switch (asyncResult.responseEvent)
                    {
                        case TCP_Globals.enResponseEvents.NO_RESPONSE:
                            strErrorReport = "No response from the remote site";
                            break;

                        case TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_NOT_CONNECTED:
                            strErrorReport = "Request cancelled for disconnect";
                            break;

                        case TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER:
                            strErrorReport = "Request cancelled for full buffer";
                            break;

                        // Socket errors are reported as SOCKET_EXCEPTION_DETECTED rather than
                        // ASYNC_RESPONSE_ERROR. That is why this case returns early and skips the
                        // shared report below.
                        case TCP_Globals.enResponseEvents.SOCKET_ERROR_DETECTED:
                            string strError;
                            strError = LibDiagnostics.GetSocketErrorDescription(asyncResult.errorCode);
                            strErrorReport = string.Format("{0} ({1})", strError, asyncResult.errorCode.ToString());
                            switch (lastConnectState.connectAction)
                            {
                                case enConnectActions.ESTABLISH_NORMAL_CONNECTION:
                                case enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION:
                                    if (lastConnectState.RemoteConnection_Callback != null)
                                    {
                                        lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.SOCKET_EXCEPTION_DETECTED, asyncResult.remoteKey, null, strErrorReport);
                                    }
                                    break;

                                case enConnectActions.FINALIZE_NORMAL_CONNECTION:
                                case enConnectActions.FINALIZE_EXCLUSIVE_CONNECTION:
                                    if (lastConnectState.FinishConnection_Callback != null)
                                    {
                                        lastConnectState.FinishConnection_Callback.Invoke(enConnectionResults.SOCKET_EXCEPTION_DETECTED, asyncResult.remoteKey, strErrorReport);
                                    }
                                    break;
                            }
                            this.RemoveConnectStateByKey(asyncResult.remoteKey);// The socket connection was lost.
                            return;

                        case TCP_Globals.enResponseEvents.EXCEPTION_DETECTED:
                            strErrorReport = "Unexpected exception detected";
                            break;
                    }

                    // Shared report for the remaining failure events. List requests get no
                    // callback but are still dropped.
                    switch (lastConnectState.connectAction)
                    {
                        case enConnectActions.ESTABLISH_NORMAL_CONNECTION:
                        case enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION:
                            if (lastConnectState.RemoteConnection_Callback != null)
                            {
                                lastConnectState.RemoteConnection_Callback.Invoke(enConnectionResults.ASYNC_RESPONSE_ERROR, asyncResult.remoteKey, null, strErrorReport);
                            }
                            break;

                        case enConnectActions.FINALIZE_NORMAL_CONNECTION:
                        case enConnectActions.FINALIZE_EXCLUSIVE_CONNECTION:
                            if (lastConnectState.FinishConnection_Callback != null)
                            {
                                lastConnectState.FinishConnection_Callback.Invoke(enConnectionResults.ASYNC_RESPONSE_ERROR, asyncResult.remoteKey, strErrorReport);
                            }
                            break;
                    }
                    this.RemoveConnectStateByKey(asyncResult.remoteKey);
                    break;
            }
        }
    }
}
