/*
 * Turns requests for a device on the USB HID link into message bytes, sends them through the
 * shared USB_HID_Manager and turns each reply into a ResponseState for the caller's
 * DataCollectionCallbackDelegate. Each request method picks a function code and a payload.
 * SendSWmessage builds the bytes with MyFunctions and passes SendReceive a RequestState holding
 * the function, the payload and the caller's callback. When the manager answers,
 * Collecting_Response_Callback casts that state back, parses the reply by the function byte found
 * in the response, and calls the caller's callback with the result or an error text. The _Old path
 * works the same way, with the older message builder and a reply parser that only knows function
 * 60.
 */
namespace rensalix
{
    public class USB_HID_SendReceive_Manager
    {
        const string MODULE_NAME = "USB_HID_SendReceive_Manager";

        /// <summary>
        /// Supplied by whoever creates this object; all traffic from this class goes through its
        /// SendReceive.
        /// </summary>
        public USB_HID_Manager usbHidManager;

        public USB_HID_SendReceive_Manager(USB_HID_Manager usbHidManager)
        {
            this.usbHidManager = usbHidManager;
        }

        #region Propeties for requesting messages

        /// <summary>
        /// The password string is the payload; a function-9 reply reaches the callback as
        /// PASSWORD_CONFIRMATION carrying the parsed passwordOK value.
        /// </summary>
        public void CheckPassword(byte address, string password, DataCollectionCallbackDelegate DataCollection_Callback)
        {
            SendSWmessage(address, 9, password, DataCollection_Callback);
        }
        /// <summary>
        /// Sends function 11 with no payload; the null loadData is handed to the message builder
        /// unchanged.
        /// </summary>
        public void GetSystemInformation(byte address, DataCollectionCallbackDelegate DataCollection_Callback)
        {
            SendSWmessage(address, 11, null, DataCollection_Callback);
        }
        /// <summary>
        /// The start index is boxed as the object payload, so the message builder receives a byte;
        /// a function-18 reply arrives as DATA_ARRAY_RESPONSE.
        /// </summary>
        public void GetDataArray(byte address, byte startIndex, DataCollectionCallbackDelegate DataCollection_Callback)
        {
            SendSWmessage(address, 18, startIndex, DataCollection_Callback);
        }
        /// <summary>
        /// A function-19 reply is not parsed: the callback gets DATA_ARRAY_UPDATED with null
        /// responseData.
        /// </summary>
        public void TransmitDataArray(byte address, DataArray_Request dataArray_Request, DataCollectionCallbackDelegate DataCollection_Callback)
        {
            SendSWmessage(address, 19, dataArray_Request, DataCollection_Callback);
        }

        /// <summary>
        /// Uses the older message builder and the older reply callback, so the reply is parsed as
        /// ResponseMsg_60_Old and reported as FILE_BLOCK_FROM_SD_CARD_OLD; both variants use
        /// function 60.
        /// </summary>
        public void GetFileBlockFromSDcard_Old(byte address, FileBlockFromSDcard_Old_Request fileBlockFromSDcard_Old_Request, DataCollectionCallbackDelegate DataCollection_Callback)
        {
            SendSWmessage_Old(address,
                          60,
                          fileBlockFromSDcard_Old_Request,
                          Collecting_Response_Callback_Old,
                          DataCollection_Callback);
        }
        /// <summary>
        /// The reply to this variant is parsed as ResponseMsg_60 and reported as
        /// FILE_BLOCK_FROM_SD_CARD.
        /// </summary>
        public void GetFileBlockFromSDcard(byte address, FileBlockFromSDcard_Request fileBlockFromSDcard_Request, DataCollectionCallbackDelegate DataCollection_Callback)
        {
            SendSWmessage(address, 60, fileBlockFromSDcard_Request, DataCollection_Callback);
        }


        #endregion

        #region Send messages

        #region ...General send message, without response callback
        public void SendSWmessage(byte address, byte function, object loadData, DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // Binds the standard reply parser, so every request sent through this overload shares
            // the dispatch in Collecting_Response_Callback.
            USB_HID_Manager.ResponseCallbackDelegate Response_Callback = Collecting_Response_Callback;
            SendSWmessage(address, function, loadData, Response_Callback, DataCollection_Callback);
        }
        #endregion

        #region ...Private send message, with response callback
        private void SendSWmessage(byte address,
                                    byte function,
                                    object loadData,
                                    USB_HID_Manager.ResponseCallbackDelegate Response_Callback,
                                    DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // A null caller callback is refused before anything is built or sent, because results
            // are delivered only through that callback.
            if (DataCollection_Callback == null) throw new NullArgumentException("SendSWmessage");

            // MyFunctions builds the request bytes from the address, the function and the payload;
            // a null result means no message could be made.
            byte[] requestBytes = MyFunctions.GetSWmessageBytes(address, function, loadData);
            if (requestBytes != null)
            {
                // The RequestState is the state object that SendReceive hands back to
                // Response_Callback; that is how the reply finds the caller's callback and the
                // original function and payload.
                usbHidManager.SendReceive(requestBytes, Response_Callback, new RequestState(function, loadData, DataCollection_Callback));
            }
            else  // no message for this function: the caller is told at once
                Response_Callback(USB_Globals.enResponseEvent.EXCEPTION_DETECTED, null, new RequestState(function, loadData, DataCollection_Callback));
        }
        #endregion


        private void SendSWmessage_Old(byte address,
                                    byte function,
                                    object loadData,
                                    USB_HID_Manager.ResponseCallbackDelegate Response_Callback,
                                    DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // Same precondition as SendSWmessage; only the byte builder and the reply callback
            // differ.
            if (DataCollection_Callback == null) throw new NullArgumentException("SendSWmessage_Old");

            byte[] requestBytes = MyFunctions.GetSWmessageBytes_Old(address, function, loadData);
            if (requestBytes != null)
            {
                usbHidManager.SendReceive(requestBytes, Response_Callback, new RequestState(function, loadData, DataCollection_Callback));
            }
        }
        #endregion

        #region Response callback
        private void Collecting_Response_Callback(USB_Globals.enResponseEvent responseEvent, byte[] responseData, object state)
        {
            // The state is the RequestState created when sending; the cast throws
            // InvalidCastException for any other type, while null passes and is guarded below.
            RequestState rs = (RequestState)state;

            // A delay notice is forwarded as a ResponseState with type UNKNOWN, no data and an
            // empty error text.
            if (responseEvent == USB_Globals.enResponseEvent.RESPONSE_DELAY)
            {
                if (rs != null)
                {
                    if (rs.DataCollection_Callback != null)
                    {
                        ResponseState respState = new ResponseState(responseEvent, rs);
                        rs.DataCollection_Callback(respState, string.Empty);
                    }
                }
            }
            else
            {
                if (responseEvent == USB_Globals.enResponseEvent.MESSAGE_RECEIVED)
                {
                    if (responseData != null)
                    {
                        // Dispatch uses the function byte in the reply, not rs.function, so the
                        // parser matches what the device answered; for example, a reply whose
                        // function byte is 18 is parsed as ResponseMsg_18 whatever was requested.
                        byte function = responseData[Msg_Head.FUNCTION_PLACE];

                        // A function code not listed here produces no callback for that reply.
                        switch (function)
                        {
                            // Each case parses the whole reply with its message class and passes
                            // the parsed data, tagged with a response type, to the caller with an
                            // empty error report.
                            case 0:
                                ResponseMsg_0 resMsg_0 = new ResponseMsg_0(responseData);
                                if (rs != null)
                                    if (rs.DataCollection_Callback != null)
                                    {
                                        ResponseState respState = new ResponseState(responseEvent, enResponseTypes.SYSTEM_DATA, resMsg_0.data, rs);
                                        rs.DataCollection_Callback(respState, string.Empty);
                                    }
                                break;
                            case 9:
                                ResponseMsg_9 resMsg_9 = new ResponseMsg_9(responseData);
                                if (rs != null)
                                    if (rs.DataCollection_Callback != null)
                                    {
                                        ResponseState respState = new ResponseState(responseEvent, enResponseTypes.PASSWORD_CONFIRMATION, resMsg_9.passwordOK, rs);
                                        rs.DataCollection_Callback(respState, string.Empty);
                                    }

                                break;
                            case 13:
                                ResponseMsg_13 resMsg_13 = new ResponseMsg_13(responseData);
                                if (rs != null)
                                    if (rs.DataCollection_Callback != null)
                                    {
                                        ResponseState respState = new ResponseState(responseEvent, enResponseTypes.SYSTEM_INFORMATION, resMsg_13.data, rs);
                                        rs.DataCollection_Callback(respState, string.Empty);
                                    }
                                break;
                            case 18:
                                ResponseMsg_18 resMsg_18 = new ResponseMsg_18(responseData);
                                if (rs != null)
                                    if (rs.DataCollection_Callback != null)
                                    {
                                        ResponseState respState = new ResponseState(responseEvent, enResponseTypes.DATA_ARRAY_RESPONSE, resMsg_18.data, rs);
                                        rs.DataCollection_Callback(respState, string.Empty);
                                    }
                                break;
                            case 19:
                                if (rs != null)
                                    if (rs.DataCollection_Callback != null)
                                    {
                                        ResponseState respState = new ResponseState(responseEvent, enResponseTypes.DATA_ARRAY_UPDATED, null, rs);
                                        rs.DataCollection_Callback(respState, string.Empty);
                                    }
                                break;
                            case 60:
                                ResponseMsg_60 resMsg_60 = new ResponseMsg_60(responseData);
                                if (rs != null)
                                    if (rs.DataCollection_Callback != null)
                                    {
                                        ResponseState respState = new ResponseState(responseEvent, enResponseTypes.FILE_BLOCK_FROM_SD_CARD, resMsg_60.data, rs);
                                        rs.DataCollection_Callback(respState, string.Empty);
                                    }
                                break;
                        }
                    }
                    else
                    {
                        // A received event without bytes is still reported, with type UNKNOWN and
                        // the text 'Null response data'.
                        if (rs != null)
                            if (rs.DataCollection_Callback != null)
                            {
                                rs.DataCollection_Callback(new ResponseState(responseEvent, rs), "Null response data");
                            }
                    }
                }
                else
                {
                    // Each listed failure event gets a fixed description; any unlisted event
                    // leaves the text empty, so an empty errorReport alone does not mean success.
                    string responseEventDescription = string.Empty;
                    switch (responseEvent)
                    {
                        case USB_Globals.enResponseEvent.NO_RESPONSE:
                            responseEventDescription = "No response from the site";
                            break;
                        case USB_Globals.enResponseEvent.EXCEPTION_DETECTED:
                            responseEventDescription = "Unexpected exception detected";
                            break;
                        case USB_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER:
                            responseEventDescription = "Request cancelled for full buffer";
                            break;
                        case USB_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT:
                            responseEventDescription = "Request cancelled for disconnect";
                            break;
                    }

                    // The caller learns of the failure only from responseEvent and this text;
                    // responseData is null.
                    if (rs != null)
                        if (rs.DataCollection_Callback != null)
                        {
                            rs.DataCollection_Callback(new ResponseState(responseEvent, rs), responseEventDescription);
                        }
                }
            }
        }
        
        /// <summary>
        /// Mirrors Collecting_Response_Callback for the older file block message, with the same
        /// delay, null-data and failure handling, but it parses only function 60, using
        /// ResponseMsg_60_Old.
        /// </summary>
        private void Collecting_Response_Callback_Old(USB_Globals.enResponseEvent responseEvent, byte[] responseData, object state)
        {
            RequestState rs = (RequestState)state;

            if (responseEvent == USB_Globals.enResponseEvent.RESPONSE_DELAY)
            {
                if (rs != null)
                {
                    if (rs.DataCollection_Callback != null)
                    {
                        ResponseState respState = new ResponseState(responseEvent, rs);
                        rs.DataCollection_Callback(respState, string.Empty);
                    }
                }
            }
            else
            {
                if (responseEvent == USB_Globals.enResponseEvent.MESSAGE_RECEIVED)
                {
                    if (responseData != null)
                    {
                        byte function = responseData[Msg_Head.FUNCTION_PLACE];

                        switch (function)
                        {
                            case 60:
                                ResponseMsg_60_Old resMsg_60 = new ResponseMsg_60_Old(responseData);
                                if (rs != null)
                                    if (rs.DataCollection_Callback != null)
                                    {
                                        ResponseState respState = new ResponseState(responseEvent, enResponseTypes.FILE_BLOCK_FROM_SD_CARD_OLD, resMsg_60.data, rs);
                                        rs.DataCollection_Callback(respState, string.Empty);
                                    }
                                break;
                        }
                    }
                    else
                    {
                        if (rs != null)
                            if (rs.DataCollection_Callback != null)
                            {
                                rs.DataCollection_Callback(new ResponseState(responseEvent, rs), "Null response data");
                            }
                    }
                }
                else
                {
                    string responseEventDescription = string.Empty;
                    switch (responseEvent)
                    {
                        case USB_Globals.enResponseEvent.NO_RESPONSE:
                            responseEventDescription = "No response from the site";
                            break;
                        case USB_Globals.enResponseEvent.EXCEPTION_DETECTED:
                            responseEventDescription = "Unexpected exception detected";
                            break;
                        case USB_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER:
                            responseEventDescription = "Request cancelled for full buffer";
                            break;
                        case USB_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT:
                            responseEventDescription = "Request cancelled for disconnect";
                            break;
                    }

                    if (rs != null)
                        if (rs.DataCollection_Callback != null)
                        {
                            rs.DataCollection_Callback(new ResponseState(responseEvent, rs), responseEventDescription);
                        }
                }
            }
        }
        #endregion

        #region Objects, delegates

        /// <summary>
        /// Travels as the opaque state through USB_HID_Manager and comes back in the response
        /// callback; each ResponseState also keeps a reference to it, so the caller can see which
        /// function and payload a reply belongs to.
        /// </summary>
        public class RequestState
        {
            public byte function;
            public object loadData;
            public DataCollectionCallbackDelegate DataCollection_Callback;

            public RequestState() { }
            public RequestState(byte function, object loadData, DataCollectionCallbackDelegate DataCollection_Callback)
            {
                this.function = function;
                this.loadData = loadData;
                this.DataCollection_Callback = DataCollection_Callback;
            }
        }

        /// <summary>
        /// What the caller receives: the link event, the response type that says how to read
        /// responseData, the parsed data and the originating request.
        /// </summary>
        public class ResponseState
        {
            public USB_Globals.enResponseEvent responseEvent;
            public enResponseTypes responseType;
            public object responseData = null;
            public RequestState requestState;

            public ResponseState() { }
            /// <summary>
            /// Used for delays and failures: the type is UNKNOWN and the data is null.
            /// </summary>
            public ResponseState(USB_Globals.enResponseEvent responseEvent, RequestState requestState)
            {
                this.responseEvent = responseEvent;
                this.responseType = enResponseTypes.UNKNOWN;
                this.responseData = null;
                this.requestState = requestState;
            }
            public ResponseState(USB_Globals.enResponseEvent responseEvent, enResponseTypes responseType, object responseData, RequestState requestState)
            {
                this.responseEvent = responseEvent;
                this.responseType = responseType;
                this.responseData = responseData;
                this.requestState = requestState;
            }
        }

        /// <summary>
        /// errorReport is empty for parsed replies and delay notices; it carries a description for
        /// missing reply data and for the listed failure events.
        /// </summary>
        public delegate void DataCollectionCallbackDelegate(ResponseState responseState, string errorReport);

        #endregion 
    }
}
