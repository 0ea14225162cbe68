/*
 * Turns requests to a remote site into framed TCP messages, sends them through a
 * TCP_IP_Port_Manager, and turns the asynchronous replies into ResponseState objects handed to a
 * DataCollectionDelegate the caller supplies. Public methods pick either a plain message ID ("CN",
 * "AA", "DC") or an SW function number, and funnel into SendTCPmessage or SendSWmessage. Those
 * build the bytes and pack the caller's delegate and request details into a RequestState, which
 * travels as the per-request state of SendReceive. When the port manager reports an outcome,
 * Collecting_AsyncResponseCallback (or its _Old twin for the older SD-card block format) casts
 * that state back, decodes the reply by message ID and function byte, and calls the stored
 * delegate with data or an error text. Apart from the port manager reference, no instance state is
 * kept between requests.
 */
using System;

namespace rensalix
{
    /// <summary>
    /// Stateless per request: each call carries its own callback inside a RequestState, so replies
    /// are matched to callers by the port manager's state object, not by fields here.
    /// </summary>
    public class TCP_SendReceive_Manager
    {
        // Constants
        const string MODULE_NAME = "TCP_SendReceive";

        // References
        TCP_IP_Port_Manager tcpIPportManager;

        // Constructors
        public TCP_SendReceive_Manager(TCP_IP_Port_Manager tcpIPportManager)
        {
            // Every send in this class goes through this one port manager. The manager is expected
            // to keep the remote-site table that the remoteKey arguments refer to.
            this.tcpIPportManager = tcpIPportManager;
        }

        // TCP messages
        public void EstablishExclusiveConnection(string remoteKey, byte address, DataCollectionDelegate DataCollection_Callback)
        {
            // The address travels as loadData and is unboxed as a byte in SendTCPmessage. It is
            // then sent as its decimal text, so address 5 becomes "5".
            SendTCPmessage(remoteKey, "CN", address, DataCollection_Callback);
        }

        /// <summary>
        /// Sends a bare "AA" message with no payload. The reply comes back through the
        /// "CN"/"DC"/"AA" branch of the collecting callback, with no data attached.
        /// </summary>
        public void GetAreYouAlive(string remoteKey, DataCollectionDelegate DataCollection_Callback)
        {
            SendTCPmessage(remoteKey, "AA", DataCollection_Callback);
        }

        /// <summary>
        /// Sends a bare "DC" message. Its acknowledgement is reported like "AA": a ResponseState
        /// with messageID "DC" and responseType UNKNOWN.
        /// </summary>
        public void DisconnectRemoteSite(string remoteKey, DataCollectionDelegate DataCollection_Callback)
        {
            SendTCPmessage(remoteKey, "DC", DataCollection_Callback);
        }

        // SW messages
        public void CheckPassword(string remoteKey, byte address, string password, DataCollectionDelegate DataCollection_Callback)
        {
            // Function 9 with the password string as payload. A reply whose function byte is 9 is
            // reported as PASSWORD_CONFIRMATION, carrying ResponseMsg_9.passwordOK as
            // responseData.
            SendSWmessage(remoteKey, address, 9, password, DataCollection_Callback);
        }

        public void GetSystemInformation(string remoteKey, byte address, DataCollectionDelegate DataCollection_Callback)
        {
            // Function 11 with no payload. The reply is decoded by the function byte the remote
            // site returns, not by the 11 sent here, so it must match one of the cases in
            // Collecting_AsyncResponseCallback to reach the caller.
            SendSWmessage(remoteKey, address, 11, null, DataCollection_Callback);
        }

        public void GetDataArray(string remoteKey, byte address, byte startIndex, DataCollectionDelegate DataCollection_Callback)
        {
            // The startIndex byte is boxed into loadData. It is also kept in the RequestState, so
            // the caller can see which slice a DATA_ARRAY_RESPONSE answers.
            SendSWmessage(remoteKey, address, 18, startIndex, DataCollection_Callback);
        }

        public void TransmitDataArray(string remoteKey, byte address, DataArray_Request dataArray_Request, DataCollectionDelegate DataCollection_Callback)
        {
            // Function 19. Its reply carries no parsed payload: the callback reports
            // DATA_ARRAY_UPDATED with null responseData.
            SendSWmessage(remoteKey, address, 19, dataArray_Request, DataCollection_Callback);
        }

        /// <summary>
        /// Same function number 60 as GetFileBlockFromSDcard, but the bytes come from
        /// GetSWmessageBytes_Old. The reply is routed to Collecting_AsyncResponseCallback_Old,
        /// which decodes it as ResponseMsg_60_Old and reports FILE_BLOCK_FROM_SD_CARD_OLD.
        /// </summary>
        public void GetFileBlockFromSDcard_Old(string remoteKey, byte address, FileBlockFromSDcard_Old_Request fileBlockFromSDcard_Old_Request, DataCollectionDelegate DataCollection_Callback)
        {
            SendSWmessage_Old(remoteKey, address, 60, fileBlockFromSDcard_Old_Request, Collecting_AsyncResponseCallback_Old, DataCollection_Callback);
        }

        /// <summary>
        /// Function 60 in the current format. It goes through the default collecting callback,
        /// which decodes it as ResponseMsg_60.
        /// </summary>
        public void GetFileBlockFromSDcard(string remoteKey, byte address, FileBlockFromSDcard_Request fileBlockFromSDcard_Request, DataCollectionDelegate DataCollection_Callback)
        {
            SendSWmessage(remoteKey, address, 60, fileBlockFromSDcard_Request, DataCollection_Callback);
        }

        /// <summary>
        /// Public entry for any SW function. It binds the default collecting callback and forwards,
        /// so callers of this overload always get replies decoded by
        /// Collecting_AsyncResponseCallback.
        /// </summary>
        public void SendSWmessage(string remoteKey, byte address, byte function, object loadData, DataCollectionDelegate DataCollection_Callback)
        {
            // A method-group conversion to the port manager's delegate type. The private overload
            // takes the callback as a parameter so the _Old path can substitute its own.
            TCP_IP_Port_Manager.AsyncResponseCallbackDelegate AsyncResponseCallback = Collecting_AsyncResponseCallback;
            SendSWmessage(remoteKey, address, function, loadData, AsyncResponseCallback, DataCollection_Callback);
        }

        /// <summary>
        /// Builds the SW payload, wraps it in an "SW" request frame and hands it to the port
        /// manager with a RequestState. That state carries the frame's messageID, the function, the
        /// payload and the caller's delegate.
        /// </summary>
        private void SendSWmessage(string remoteKey, byte address, byte function, object loadData, TCP_IP_Port_Manager.AsyncResponseCallbackDelegate AsyncResponseCallback, DataCollectionDelegate DataCollection_Callback)
        {
            // An empty remoteKey or a null callback is rejected by throwing before anything is
            // sent. The exception names the method.
            if ((remoteKey == string.Empty) || (DataCollection_Callback == null)) throw new NullArgumentException("SendSWmessage");

            // A null result means GetSWmessageBytes produced no message for this function/payload
            // pair. That case is handled by the else branch below.
            byte[] messageBytes = MyFunctions.GetSWmessageBytes(address, function, loadData);

            if (messageBytes != null)
            {
                TCP_RequestMsg requestMsg = new TCP_RequestMsg("SW", messageBytes);
                // The RequestState here is what comes back as asyncResult.state. Its
                // DataCollection_Callback is the only way the reply reaches the caller.
                tcpIPportManager.SendReceive(remoteKey, requestMsg.GetBytes(), AsyncResponseCallback, new RequestState(requestMsg.messageID, function, loadData, DataCollection_Callback));
            }
            else  // no message for this function: the caller is told at once
                AsyncResponseCallback(new TCPasyncResult(TCP_Globals.enResponseEvents.EXCEPTION_DETECTED, null, 0, remoteKey, new RequestState("SW", function, loadData, DataCollection_Callback)));
        }

        /// <summary>
        /// Same flow as SendSWmessage, but the bytes come from GetSWmessageBytes_Old. The callback
        /// passed in is the old-format decoder.
        /// </summary>
        private void SendSWmessage_Old(string remoteKey, byte address, byte function, object loadData, TCP_IP_Port_Manager.AsyncResponseCallbackDelegate AsyncResponseCallback, DataCollectionDelegate DataCollection_Callback)
        {
            // Same argument check as SendSWmessage: an empty key or a null callback throws.
            if ((remoteKey == string.Empty) || (DataCollection_Callback == null)) throw new NullArgumentException("SendSWmessage_Old");

            byte[] messageBytes = MyFunctions.GetSWmessageBytes_Old(address, function, loadData);

            if (messageBytes != null)
            {
                TCP_RequestMsg requestMsg = new TCP_RequestMsg("SW", messageBytes);
                // The RequestState is built the same way as on the current path, so both
                // collecting callbacks can read it identically.
                tcpIPportManager.SendReceive(remoteKey, requestMsg.GetBytes(), AsyncResponseCallback, new RequestState(requestMsg.messageID, function, loadData, DataCollection_Callback));
            }
        }

        /// <summary>
        /// No payload. The default collecting callback is supplied.
        /// </summary>
        private void SendTCPmessage(string remoteKey, string messageID, DataCollectionDelegate DataCollection_Callback)
        {
            SendTCPmessage(remoteKey, messageID, null, Collecting_AsyncResponseCallback, DataCollection_Callback);
        }

        /// <summary>
        /// Used when the message needs a payload, as "CN" does with its address.
        /// </summary>
        private void SendTCPmessage(string remoteKey, string messageID, object loadData, DataCollectionDelegate DataCollection_Callback)
        {
            SendTCPmessage(remoteKey, messageID, loadData, Collecting_AsyncResponseCallback, DataCollection_Callback);
        }

        /// <summary>
        /// Builds a plain TCP frame by message ID, without the SW wrapping. The RequestState it
        /// sends carries only the ID and the callback.
        /// </summary>
        private void SendTCPmessage(string remoteKey, string messageID, object loadData, TCP_IP_Port_Manager.AsyncResponseCallbackDelegate AsyncResponseCallback, DataCollectionDelegate DataCollection_Callback)
        {
            // An empty remoteKey or a null callback throws before any frame is built, as on the SW
            // path.
            if ((remoteKey == string.Empty) || (DataCollection_Callback == null)) throw new NullArgumentException("SendTCPmessage");

            TCP_RequestMsg requestMsg = null;

            switch (messageID)
            {
                case "CN":
                    // An unboxing cast: loadData must be a boxed byte, or the cast throws
                    // InvalidCastException. A null loadData on "CN" also throws here.
                    byte address = (byte)loadData;
                    // The address is sent as text in the frame, not as a raw byte.
                    requestMsg = new TCP_RequestMsg(messageID, address.ToString());
                    break;

                default:
                    // Every other message ID is sent as a bare frame with no data part.
                    requestMsg = new TCP_RequestMsg(messageID);
                    break;
            }

            // This RequestState gets function byte.MaxValue (255) from its two-argument
            // constructor, which marks it as coming from a non-SW request.
            tcpIPportManager.SendReceive(remoteKey, requestMsg.GetBytes(), AsyncResponseCallback, new RequestState(messageID, DataCollection_Callback));
        }

        /// <summary>
        /// Decodes one port-manager outcome and reports it to the delegate held in the
        /// RequestState. Each branch checks that the state and delegate are non-null before
        /// calling, so a missing state drops the result without throwing.
        /// </summary>
        private void Collecting_AsyncResponseCallback(TCPasyncResult asyncResult)
        {
            // asyncResult.state must be a RequestState or null. Any other type makes this cast
            // throw.
            RequestState requestState = (RequestState)asyncResult.state;

            switch (asyncResult.responseEvent)
            {
                case TCP_Globals.enResponseEvents.RESPONSE_COMPLETED:
                    if (asyncResult.responseData != null)
                    {
                        // The ID is taken from the reply's header, not from the request. For
                        // example, an "ER" reply to an "SW" request takes the "ER" branch.
                        string messageID = TCP_Msg_Head.GetMessageID(asyncResult.responseData);

                        switch (messageID)
                        {
                            case "SW":
                                TCP_Response_SW_IN tcpResponse_SW = new TCP_Response_SW_IN(asyncResult.responseData);

                                // SW replies are dispatched on the function byte found in the
                                // reply. An SW reply whose function is not 0, 9, 13, 18, 19 or 60
                                // reaches no callback.
                                switch (tcpResponse_SW.bytesData[Msg_Head.FUNCTION_PLACE])
                                {
                                    case 0:
                                        ResponseMsg_0 responseMsg_0 = new ResponseMsg_0(tcpResponse_SW.bytesData);

                                        if ((requestState != null) && (requestState.DataCollection_Callback != null))
                                        {
                                            // Function 0 is reported as SYSTEM_DATA, with
                                            // ResponseMsg_0.data as the payload.
                                            requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, messageID, enResponseTypes.SYSTEM_DATA, responseMsg_0.data, requestState), string.Empty);
                                        }
                                        break;

                                    case 9:
                                        ResponseMsg_9 responseMsg_9 = new ResponseMsg_9(tcpResponse_SW.bytesData);

                                        if ((requestState != null) && (requestState.DataCollection_Callback != null))
                                        {
                                            // The decoded password flag is the responseData. The
                                            // errorReport is empty because the exchange itself
                                            // succeeded, whatever the flag says.
                                            requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, messageID, enResponseTypes.PASSWORD_CONFIRMATION, responseMsg_9.passwordOK, requestState), string.Empty);
                                        }
                                        break;

                                    case 13:
                                        ResponseMsg_13 responseMsg_13 = new ResponseMsg_13(tcpResponse_SW.bytesData);

                                        if ((requestState != null) && (requestState.DataCollection_Callback != null))
                                        {
                                            // Function 13 is reported as SYSTEM_INFORMATION.
                                            requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, messageID, enResponseTypes.SYSTEM_INFORMATION, responseMsg_13.data, requestState), string.Empty);
                                        }
                                        break;

                                    case 18:
                                        ResponseMsg_18 responseMsg_18 = new ResponseMsg_18(tcpResponse_SW.bytesData);

                                        if ((requestState != null) && (requestState.DataCollection_Callback != null))
                                        {
                                            // The decoded array slice is the responseData,
                                            // alongside the original request in requestState.
                                            requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, messageID, enResponseTypes.DATA_ARRAY_RESPONSE, responseMsg_18.data, requestState), string.Empty);
                                        }
                                        break;

                                    case 19:
                                        if ((requestState != null) && (requestState.DataCollection_Callback != null))
                                        {
                                            // Only the event matters here. No ResponseMsg is built
                                            // for function 19 and responseData is null.
                                            requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, messageID, enResponseTypes.DATA_ARRAY_UPDATED, null, requestState), string.Empty);
                                        }
                                        break;

                                    case 60:
                                        ResponseMsg_60 responseMsg_60 = new ResponseMsg_60(tcpResponse_SW.bytesData);

                                        if ((requestState != null) && (requestState.DataCollection_Callback != null))
                                        {
                                            // Current-format SD-card block. The old format is
                                            // decoded only in
                                            // Collecting_AsyncResponseCallback_Old.
                                            requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, messageID, enResponseTypes.FILE_BLOCK_FROM_SD_CARD, responseMsg_60.data, requestState), string.Empty);
                                        }
                                        break;
                                }
                                break;

                            case "CN":
                            case "DC":
                            case "AA":
                                if ((requestState != null) && (requestState.DataCollection_Callback != null))
                                {
                                    // These three acknowledgements share one report with
                                    // responseType UNKNOWN and no data. The caller tells them
                                    // apart by the messageID.
                                    requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, messageID, requestState), string.Empty);
                                }
                                break;

                            case "ER":
                                TCP_ResponseMsg tcpResponse_ER = new TCP_ResponseMsg(asyncResult.responseData);
                                string rawErrorMessage = tcpResponse_ER.stringData;
                                // Line breaks are flattened for the errorReport text only;
                                // stringData keeps the raw form. For example, "Bad\nframe" gives
                                // the errorReport "Bad frame".
                                string errorMessage = rawErrorMessage.Replace("\n", " ");

                                if ((requestState != null) && (requestState.DataCollection_Callback != null))
                                {
                                    // The responseEvent is still RESPONSE_COMPLETED. Callers must
                                    // check messageID "ER" or the errorReport to see that the
                                    // remote site refused the request.
                                    requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, messageID, tcpResponse_ER.stringData, requestState), errorMessage);
                                }
                                break;
                        }
                    }
                    else
                    {
                        if ((requestState != null) && (requestState.DataCollection_Callback != null))
                        {
                            // A completed exchange without bytes is reported with messageID "XX"
                            // and the errorReport "Null response data".
                            requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, requestState), "Null response data");
                        }
                    }
                    break;

                case TCP_Globals.enResponseEvents.RESPONSE_DELAY:
                    if ((requestState != null) && (requestState.DataCollection_Callback != null))
                    {
                        // A delay is passed through with an empty errorReport. The caller
                        // recognises it only by responseEvent RESPONSE_DELAY.
                        requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, requestState), string.Empty);
                    }
                    break;

                default:
                    // Each failure event below sets a human-readable errorReport. An event not
                    // listed keeps this empty string and is still reported by the shared call at
                    // the end.
                    string errorProcedure = string.Empty;

                    switch (asyncResult.responseEvent)
                    {
                        case TCP_Globals.enResponseEvents.NO_RESPONSE:
                            string.Format("'{0}.{1}': Site '{2}' closed", MODULE_NAME, "Collecting_AsyncResponseCallback", asyncResult.remoteKey);
                            errorProcedure = "No response from the remote site";
                            break;

                        case TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_NOT_CONNECTED:
                            errorProcedure = "Request cancelled for disconnect";
                            break;

                        case TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER:
                            errorProcedure = "Request cancelled for full buffer";
                            break;

                        case TCP_Globals.enResponseEvents.SOCKET_ERROR_DETECTED:
                            string reason = LibDiagnostics.GetSocketErrorDescription(asyncResult.errorCode);
                            // Combines the library's description with the numeric code. For
                            // example, code N gives "<description> (N)".
                            errorProcedure = string.Format("{0} ({1})", reason, asyncResult.errorCode.ToString());

                            if ((requestState != null) && (requestState.DataCollection_Callback != null))
                            {
                                // Uses the constructor that stores errorCode, so the caller also
                                // gets the code as a number.
                                requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, asyncResult.errorCode, requestState), errorProcedure);
                            }
                            // Returns early so the shared report below does not send a second
                            // callback for the same socket error.
                            return;

                        case TCP_Globals.enResponseEvents.EXCEPTION_DETECTED:
                            errorProcedure = "Unexpected exception detected";
                            break;
                    }

                    if ((requestState != null) && (requestState.DataCollection_Callback != null))
                    {
                        // A single callback for every non-socket failure, with messageID "XX" and
                        // errorCode 0.
                        requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, requestState), errorProcedure);
                    }
                    break;
            }
        }

        /// <summary>
        /// Decoder for replies to the _Old SD-card request. It mirrors
        /// Collecting_AsyncResponseCallback but decodes only SW function 60; every other completed
        /// reply reaches no callback.
        /// </summary>
        private void Collecting_AsyncResponseCallback_Old(TCPasyncResult asyncResult)
        {
            RequestState requestState = (RequestState)asyncResult.state;

            switch (asyncResult.responseEvent)
            {
                case TCP_Globals.enResponseEvents.RESPONSE_COMPLETED:
                    if (asyncResult.responseData != null)
                    {
                        string messageID = TCP_Msg_Head.GetMessageID(asyncResult.responseData);

                        switch (messageID)
                        {
                            case "SW":
                                TCP_Response_SW_IN tcpResponse_SW = new TCP_Response_SW_IN(asyncResult.responseData);

                                // Only function 60 is decoded here. Other function bytes fall
                                // through with no report.
                                switch (tcpResponse_SW.bytesData[Msg_Head.FUNCTION_PLACE])
                                {
                                    case 60:
                                        ResponseMsg_60_Old responseMsg_60 = new ResponseMsg_60_Old(tcpResponse_SW.bytesData);

                                        if ((requestState != null) && (requestState.DataCollection_Callback != null))
                                        {
                                            // The old block layout is parsed by ResponseMsg_60_Old
                                            // and tagged FILE_BLOCK_FROM_SD_CARD_OLD, so callers
                                            // can tell which decoder produced the data.
                                            requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, messageID, enResponseTypes.FILE_BLOCK_FROM_SD_CARD_OLD, responseMsg_60.data, requestState), string.Empty);
                                        }
                                        break;
                                }
                                break;
                        }
                    }
                    else
                    {
                        if ((requestState != null) && (requestState.DataCollection_Callback != null))
                        {
                            // Same "XX"/"Null response data" report as the current callback.
                            requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, requestState), "Null response data");
                        }
                    }
                    break;

                case TCP_Globals.enResponseEvents.RESPONSE_DELAY:
                    if ((requestState != null) && (requestState.DataCollection_Callback != null))
                    {
                        // A delay is reported exactly as in Collecting_AsyncResponseCallback.
                        requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, requestState), string.Empty);
                    }
                    break;

                default:
                    string errorProcedure = string.Empty;

                    switch (asyncResult.responseEvent)
                    {
                        case TCP_Globals.enResponseEvents.NO_RESPONSE:
                            string.Format("'{0}.{1}': Site '{2}' closed", MODULE_NAME, "Collecting_AsyncResponseCallback_Old", asyncResult.remoteKey);
                            errorProcedure = "No response from the remote site";
                            break;

                        case TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_NOT_CONNECTED:
                            errorProcedure = "Request cancelled for disconnect";
                            break;

                        case TCP_Globals.enResponseEvents.REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER:
                            errorProcedure = "Request cancelled for full buffer";
                            break;

                        case TCP_Globals.enResponseEvents.SOCKET_ERROR_DETECTED:
                            string reason = LibDiagnostics.GetSocketErrorDescription(asyncResult.errorCode);
                            // The same "<description> (code)" text as the current callback.
                            errorProcedure = string.Format("{0} ({1})", reason, asyncResult.errorCode.ToString());

                            if ((requestState != null) && (requestState.DataCollection_Callback != null))
                            {
                                // The socket error reaches the caller with its numeric code.
                                requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, asyncResult.errorCode, requestState), errorProcedure);
                            }
                            // The early return keeps this to one callback per socket error.
                            return;

                        case TCP_Globals.enResponseEvents.EXCEPTION_DETECTED:
                            errorProcedure = "Unexpected exception detected";
                            break;
                    }

                    if ((requestState != null) && (requestState.DataCollection_Callback != null))
                    {
                        // The shared failure report: messageID "XX", with the errorReport chosen
                        // above.
                        requestState.DataCollection_Callback(new ResponseState(asyncResult.remoteKey, asyncResult.responseEvent, requestState), errorProcedure);
                    }
                    break;
            }
        }

        // Data collection types
        public delegate void DataCollectionDelegate(ResponseState responseState, string errorReport);

        // Classes
        public class RequestState
        {
            /// <summary>
            /// The message ID of the outgoing request: "SW" for SW functions, or the plain ID such
            /// as "CN".
            /// </summary>
            public string messageID;
            /// <summary>
            /// The SW function number. It is 255 when the two-argument constructor is used, and 0
            /// after the parameterless one.
            /// </summary>
            public byte function;
            /// <summary>
            /// The payload the request was built from, kept so the callback can hand the original
            /// request details back to the caller.
            /// </summary>
            public object loadData;
            /// <summary>
            /// The delegate the collecting callbacks invoke. Every report is skipped when this is
            /// null.
            /// </summary>
            public DataCollectionDelegate DataCollection_Callback;

            /// <summary>
            /// Leaves every field at its default: null references and function 0.
            /// </summary>
            public RequestState()
            {
            }

            public RequestState(string messageID, DataCollectionDelegate DataCollection_Callback)
            {
                // Used for plain TCP messages, which have no function or payload.
                this.messageID = messageID;
                this.function = byte.MaxValue;
                this.loadData = null;
                this.DataCollection_Callback = DataCollection_Callback;
            }

            public RequestState(string messageID, byte function, object loadData, DataCollectionDelegate DataCollection_Callback)
            {
                this.messageID = messageID;
                this.function = function;
                this.loadData = loadData;
                this.DataCollection_Callback = DataCollection_Callback;
            }
        }

        /// <summary>
        /// The single object every DataCollectionDelegate call receives. Its constructors cover
        /// data, plain acknowledgement, error text, socket error and event-only reports.
        /// </summary>
        public class ResponseState
        {
            public string remoteKey;
            public TCP_Globals.enResponseEvents responseEvent;
            public string messageID;
            /// <summary>
            /// Set only by the six-argument constructor. Every other constructor leaves it as
            /// UNKNOWN.
            /// </summary>
            public enResponseTypes responseType;
            /// <summary>
            /// The runtime type depends on responseType, for example the decoded data of
            /// ResponseMsg_18 for DATA_ARRAY_RESPONSE.
            /// </summary>
            public object responseData;
            /// <summary>
            /// Non-empty only when the string constructor is used, which happens for "ER" replies.
            /// </summary>
            public string stringData;
            /// <summary>
            /// Non-zero only through the errorCode constructor, which is used for socket errors.
            /// </summary>
            public int errorCode;
            /// <summary>
            /// The original request, so the caller can see which function and payload produced this
            /// reply.
            /// </summary>
            public RequestState requestState;

            /// <summary>
            /// Leaves all fields at their defaults: null strings and data, and zero event, type and
            /// code.
            /// </summary>
            public ResponseState()
            {
            }

            public ResponseState(string remoteKey, TCP_Globals.enResponseEvents responseEvent, string messageID, RequestState requestState)
            {
                this.remoteKey = remoteKey;
                this.responseEvent = responseEvent;
                this.messageID = messageID;
                this.responseType = enResponseTypes.UNKNOWN;
                this.responseData = null;
                this.stringData = string.Empty;
                this.errorCode = 0;
                this.requestState = requestState;
            }

            public ResponseState(string remoteKey, TCP_Globals.enResponseEvents responseEvent, string messageID, string stringData, RequestState requestState)
            {
                this.remoteKey = remoteKey;
                this.responseEvent = responseEvent;
                this.messageID = messageID;
                this.responseType = enResponseTypes.UNKNOWN;
                this.responseData = null;
                this.stringData = stringData;
                this.errorCode = 0;
                this.requestState = requestState;
            }

            public ResponseState(string remoteKey, TCP_Globals.enResponseEvents responseEvent, int errorCode, RequestState requestState)
            {
                this.remoteKey = remoteKey;
                this.responseEvent = responseEvent;
                // "XX" marks a report with no reply message ID of its own.
                this.messageID = "XX";
                this.responseType = enResponseTypes.UNKNOWN;
                this.responseData = null;
                this.stringData = string.Empty;
                this.errorCode = errorCode;
                this.requestState = requestState;
            }

            public ResponseState(string remoteKey, TCP_Globals.enResponseEvents responseEvent, RequestState requestState)
            {
                this.remoteKey = remoteKey;
                this.responseEvent = responseEvent;
                // Also "XX": used for delays, empty replies and non-socket failures, where no
                // reply header was read.
                this.messageID = "XX";
                this.responseType = enResponseTypes.UNKNOWN;
                this.responseData = null;
                this.stringData = string.Empty;
                this.errorCode = 0;
                this.requestState = requestState;
            }

            /// <summary>
            /// The only constructor that sets responseType and responseData. It is used for decoded
            /// SW replies.
            /// </summary>
            public ResponseState(string remoteKey, TCP_Globals.enResponseEvents responseEvent, string messageID, enResponseTypes responseType, object responseData, RequestState requestState)
            {
                this.remoteKey = remoteKey;
                this.responseEvent = responseEvent;
                this.messageID = messageID;
                this.responseType = responseType;
                this.responseData = responseData;
                this.stringData = string.Empty;
                this.errorCode = 0;
                this.requestState = requestState;
            }
        }
    }
}
