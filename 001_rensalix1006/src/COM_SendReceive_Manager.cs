/*
 * Sends request messages to a device over a port manager and hands each reply back to the caller
 * as a ResponseState. Each public request method fixes a function byte and a payload, then calls
 * SendSWmessage. SendSWmessage builds the bytes with MyFunctions and passes them to
 * COM_Port_Manager.SendReceive, together with a RequestState that holds the function, the payload
 * and the caller's DataCollection callback. The port manager later calls
 * Collecting_Response_Callback with an event, the raw bytes and that same state object. The
 * callback parses the bytes by function byte and calls the caller's delegate with a result or an
 * error text. The _Old path for function 60 uses its own message builder and its own collecting
 * callback.
 */
using System;

namespace rensalix
{
    /*=============================================================*/
    /**
     * @brief Main class to transmmit a send and receive data.
     */
    public class COM_SendReceive_Manager
    {
        /*============================================================*/
        private const string MODULE_NAME = "COM_SendReceive";

        /*============================================================*/
        public COM_Port_Manager comPortManager;

        /*============================================================*/
        public COM_SendReceive_Manager (COM_Port_Manager comPortManager)
        {
            // Holds the port manager that every built message is passed to; it is not checked for
            // null here, so a null argument only fails when the first message is sent.
            this.comPortManager = comPortManager;
        }

        /*============================================================*/
        /** 
         * @brief Check password to access to thermostat site settings.
         * 
         * @param address Address of device.
         * @param password ASCII code in 4 bytes of numeric or alphabetic.
         * @param DataCollection_Callback Function to deal with the response data.
         * 
         * @result No result.
         */
        public void CheckPassword (
            byte address,
            string password,
            DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // Uses function byte 9 and passes the password string unchanged as the payload;
            // GetSWmessageBytes decides how the string becomes bytes. The result comes back as
            // PASSWORD_CONFIRMATION if the reply carries function byte 9.
            SendSWmessage (
                address,
                9,
                password,
                DataCollection_Callback
            );
        }

        /*============================================================*/
        /** 
         * @brief Gets the system data for standard information (Function.Code=11) 
         * related to the entire system managed by this program.
         * 
         * @param address Address of device (DVC address on thermostat site settings).
         * @param DataCollection_Callback Function to deal with the response data.
         * 
         * @result No result.
         */
        public void GetSystemInformation (
            byte address,
            DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // A null payload means the message carries only the address and function byte 11. The
            // reply is routed by the function byte the device returns, not by 11, so only a reply
            // byte with a matching case in Collecting_Response_Callback reaches the caller.
            SendSWmessage (
                address,
                11,
                null,
                DataCollection_Callback
            );
        }

        /*============================================================*/
        /** 
         * @brief Gets the DataArray for specific information (Function.Code=18) 
         * related to changing the indivisual setting value.
         * 
         * @param address Address of device (DVC address on thermostat site settings).
         * @param DataCollection_Callback Function to deal with the response data.
         * 
         * @result No result.
         */
        public void GetDataArray (
            byte address,
            byte startIndex,
            DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // startIndex is a single byte boxed into the Object payload, so it can only be 0 to
            // 255. The reply is parsed by ResponseMsg_18 and comes back as DATA_ARRAY_RESPONSE.
            SendSWmessage (
                address,
                18,
                startIndex,
                DataCollection_Callback
            );
        }

        /*============================================================*/
        /** 
         * @brief Transmits the DataArray for specific information (Function.Code=19) 
         * related to changing the indivisual setting value.
         * 
         * @param address Address of device (DVC address on thermostat site settings).
         * @param dataArray_Request Data array requested for COM.
         * @param DataCollection_Callback Function to deal with the response data.
         * 
         * @result No result.
         */
        public void TransmitDataArray (
            byte address,
            DataArray_Request dataArray_Request,
            DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // The DataArray_Request object itself becomes the payload and is also stored in the
            // RequestState. The caller can therefore read it back from
            // responseState.requestState.loadData when the DATA_ARRAY_UPDATED reply arrives.
            SendSWmessage (
                address,
                19,
                dataArray_Request,
                DataCollection_Callback
            );
        }

        /*============================================================*/
        /** 
         * @brief Gets the file block data from SD card on address (Function.Code=60) 
         * related to changing the indivisual setting value.
         * 
         * @param address Address of device(DVC address on thermostat site settings)
         * 
         * @result No result.
         */
        public void GetFileBlockFromSDcard_Old (
            byte address,
            FileBlockFromSDcard_Old_Request fileBlockFromSDcard_Old_Request,
            DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // Goes through SendSWmessage_Old and Collecting_Response_Callback_Old rather than the
            // standard pair. The same function byte 60 is then built by GetSWmessageBytes_Old and
            // parsed by ResponseMsg_60_Old, and the result is tagged FILE_BLOCK_FROM_SD_CARD_OLD.
            SendSWmessage_Old (
                address,
                60,
                fileBlockFromSDcard_Old_Request,
                Collecting_Response_Callback_Old,
                DataCollection_Callback
            );
        }

        /*============================================================*/
        /** 
         * @brief Gets the file block data from SD card on address (Function.Code=60) 
         * related to changing the indivisual setting value.
         * 
         * @param address Address of device(DVC address on thermostat site settings)
         * 
         * @result No result.
         */
        public void GetFileBlockFromSDcard (
            byte address,
            FileBlockFromSDcard_Request fileBlockFromSDcard_Request,
            DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // Sends function byte 60 through the standard path, so the reply is handled by the
            // case 60 branch of Collecting_Response_Callback. It is parsed by ResponseMsg_60 and
            // tagged FILE_BLOCK_FROM_SD_CARD, which lets the caller tell it apart from the _Old
            // variant.
            SendSWmessage (
                address,
                60,
                fileBlockFromSDcard_Request,
                DataCollection_Callback
            );
        }

        /*============================================================*/
        /** 
         * @brief High leveled SendSWmessage interface. 
         * 
         * @param address Send address.
         * @param function Function byte.
         * @param loadData Load data to be sent.
         * @param DataCollection_Callback Function after completion of reception.
         * 
         * @result No result.
         */
        public void SendSWmessage (
            byte address,
            byte function,
            Object loadData,
            DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // Wraps the instance's standard collecting method in a new delegate on each call.
            // Every request sent through this overload is therefore parsed by
            // Collecting_Response_Callback.
            COM_Port_Manager.ResponseCallbackDelegate Response_Callback
                = new COM_Port_Manager.ResponseCallbackDelegate (Collecting_Response_Callback);

            // Overload resolution picks the private five-argument version because a
            // ResponseCallbackDelegate is passed; this is the only step that differs from calling
            // the private method directly.
            SendSWmessage (
                address,
                function,
                loadData,
                Response_Callback,
                DataCollection_Callback
            );
        }

        /*============================================================*/
        /** 
         * @brief Send message with packet structure (SW message).
         *        Stores launch request to the send buffer and process 
         *        the received buffer by calling a callback function for GUI side.
         * 
         * @param address Send address.
         * @param function Function byte.
         * @param loadData Load data to be sent.
         * @param Response_Callback Function for receiving the response.
         * @param DataCollection_Callback Function to inform of completion.
         * 
         * @result No result.
         */
        private void SendSWmessage (
            byte address,
            byte function,
            Object loadData,
            COM_Port_Manager.ResponseCallbackDelegate Response_Callback,
            DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // Only the caller's callback is checked, and the check runs before any message is
            // built, so nothing is queued when it throws. Response_Callback is not checked here.
            if (DataCollection_Callback == null) {
                throw new NullArgumentException ("SendSWmessage");
            }

            // A null result from the builder is handled by the else branch below rather than being
            // sent.
            byte[] sendMsg = MyFunctions.GetSWmessageBytes (
                address, 
                function, 
                loadData
            );

            // The RequestState passed to SendReceive is opaque to the port manager. It comes back
            // as the last argument of Response_Callback, and that is how the reply finds the
            // caller's delegate.
            if (sendMsg != null) {
                comPortManager.SendReceive (
                    sendMsg,
                    Response_Callback, 
                    new RequestState (
                        function, 
                        loadData, 
                        DataCollection_Callback
                    )
                );
            } else {  // no message for this function: the caller is told at once
                // This call runs on the calling thread before SendSWmessage returns. With the
                // standard collector, EXCEPTION_DETECTED becomes a ResponseState of type UNKNOWN
                // with the report "Unexpected exception detected". The state here is a new
                // RequestState with the same three values.
                Response_Callback (COM_Globals.enResponseEvent.EXCEPTION_DETECTED, null, string.Empty, new RequestState (function, loadData, DataCollection_Callback));
            }
        }

        /*============================================================*/
        /** 
         * @brief Send message with packet structure (SW message).
         *        Stores launch request to the send buffer and process 
         *        the received buffer by calling a callback function for GUI side.
         * 
         * @param address Send address.
         * @param function Function byte.
         * @param loadData Load data to be sent.
         * @param Response_Callback Function for receiving the response.
         * @param DataCollection_Callback Function to inform of completion.
         * 
         * @result No result.
         */
        private void SendSWmessage_Old (
            byte address,
            byte function,
            Object loadData,
            COM_Port_Manager.ResponseCallbackDelegate Response_Callback,
            DataCollectionCallbackDelegate DataCollection_Callback)
        {
            // The same precondition as the standard path: the data callback must not be null, and
            // the throw happens before anything is built or queued.
            if (DataCollection_Callback == null) {
                throw new NullArgumentException ("SendSWmessage_Old");
            }

            // Builds the message with the _Old builder, so the byte layout for this request may
            // differ from the one GetSWmessageBytes produces for the same function byte.
            byte[] sendMsg = MyFunctions.GetSWmessageBytes_Old (
                address, 
                function, 
                loadData
            );

            // When the _Old builder returns null, nothing is sent and there is no else branch, so
            // neither callback is invoked for that request.
            if (sendMsg != null) {
                comPortManager.SendReceive (
                    sendMsg,
                    Response_Callback, 
                    new RequestState (
                        function, 
                        loadData, 
                        DataCollection_Callback
                    )
                );
            }
        }

        /*============================================================*/
        private void Collecting_Response_Callback (
            COM_Globals.enResponseEvent responseEvent,
            byte[] responseData,
            string exceptionMessage,
            object state)
        {
            // A hard cast: a null state stays null, which is why every branch below checks
            // requestState before using it. A state object of any other type throws
            // InvalidCastException.
            RequestState requestState = (RequestState)state;

            /*============================================================*/
            if (responseEvent == COM_Globals.enResponseEvent.RESPONSE_DELAY) {
                // A delay event is reported with type UNKNOWN and null data, and the early return
                // keeps responseData from being read in this case.
                if (requestState != null &&
                    requestState.DataCollection_Callback != null) {
                    requestState.DataCollection_Callback (
                        new ResponseState (
                            responseEvent,
                            requestState
                        ),
                        string.Empty
                    );
                }
                return;
            }

            /*============================================================*/
            if (responseEvent == COM_Globals.enResponseEvent.RESPONSE_COMPLETED) {
                // Read only for RESPONSE_COMPLETED; all other events fall through to the
                // error-text branch at the bottom.
                if (responseData != null) {

                    // The function byte is read from the reply, so the array must be longer than
                    // Msg_Head.FUNCTION_PLACE, or indexing throws IndexOutOfRangeException.
                    byte responseFunction = responseData [Msg_Head.FUNCTION_PLACE];

                    // Routing uses the function byte in the reply, not requestState.function. A
                    // reply whose byte matches none of the six cases (0, 9, 13, 18, 19, 60)
                    // produces no callback at all.
                    switch (responseFunction) {

                    /*============================================================*/
                    case 0: {
                            // Function 0 is parsed by ResponseMsg_0, and its data is passed on as
                            // SYSTEM_DATA.
                            ResponseMsg_0 responseMsg_0 = new ResponseMsg_0 (responseData);
                            if (requestState != null &&
                                requestState.DataCollection_Callback != null) {
                                requestState.DataCollection_Callback (
                                    new ResponseState (
                                        responseEvent,
                                        enResponseTypes.SYSTEM_DATA,
                                        responseMsg_0.data,
                                        requestState
                                    ),
                                    string.Empty
                                );
                            }
                        }
                        break;

                    /*============================================================*/
                    case 9: {
                            // Function 9 passes responseMsg_9.passwordOK as the response data, not
                            // a data field, so the caller reads the password result directly from
                            // responseData.
                            ResponseMsg_9 responseMsg_9 = new ResponseMsg_9 (responseData);

                            if (requestState != null &&
                                requestState.DataCollection_Callback != null) {
                                requestState.DataCollection_Callback (
                                    new ResponseState (
                                        responseEvent,
                                        enResponseTypes.PASSWORD_CONFIRMATION,
                                        responseMsg_9.passwordOK,
                                        requestState
                                    ),
                                    string.Empty
                                );
                            }
                        }
                        break;

                    /*============================================================*/
                    case 13: {
                            // Function 13 is parsed by ResponseMsg_13, and its data is passed on
                            // as SYSTEM_INFORMATION.
                            ResponseMsg_13 responseMsg_13 = new ResponseMsg_13 (responseData);
                            if (requestState != null &&
                                requestState.DataCollection_Callback != null) {
                                requestState.DataCollection_Callback (
                                    new ResponseState (
                                        responseEvent,
                                        enResponseTypes.SYSTEM_INFORMATION,
                                        responseMsg_13.data,
                                        requestState
                                    ),
                                    string.Empty
                                );
                            }
                        }
                        break;

                    /*============================================================*/
                    case 18: {
                            // Function 18 is parsed by ResponseMsg_18, and its data is passed on
                            // as DATA_ARRAY_RESPONSE.
                            ResponseMsg_18 responseMsg_18 = new ResponseMsg_18 (responseData);
                            if (requestState != null &&
                                requestState.DataCollection_Callback != null) {
                                requestState.DataCollection_Callback (
                                    new ResponseState (
                                        responseEvent,
                                        enResponseTypes.DATA_ARRAY_RESPONSE,
                                        responseMsg_18.data,
                                        requestState
                                    ),
                                    string.Empty
                                );
                            }
                        }
                        break;

                    /*============================================================*/
                    case 19: {
                            // Function 19 is not parsed. The reply only confirms the update, so
                            // the callback gets DATA_ARRAY_UPDATED with null data.
                            if (requestState != null &&
                                requestState.DataCollection_Callback != null) {
                                requestState.DataCollection_Callback (
                                    new ResponseState (
                                        responseEvent,
                                        enResponseTypes.DATA_ARRAY_UPDATED,
                                        null,
                                        requestState
                                    ),
                                    string.Empty
                                );
                            }
                        }
                        break;

                    /*============================================================*/
                    case 60: {
                            // Function 60 is parsed by ResponseMsg_60, and its data is passed on
                            // as FILE_BLOCK_FROM_SD_CARD.
                            ResponseMsg_60 responseMsg_60 = new ResponseMsg_60 (responseData);
                            if (requestState != null &&
                                requestState.DataCollection_Callback != null) {
                                requestState.DataCollection_Callback (
                                    new ResponseState (
                                        responseEvent,
                                        enResponseTypes.FILE_BLOCK_FROM_SD_CARD,
                                        responseMsg_60.data,
                                        requestState
                                    ),
                                    string.Empty
                                );
                            }
                        }
                        break;
                    }
                } else {
                    // A completed event without bytes still reaches the caller, with type UNKNOWN
                    // and the report "Null response data", so it is not mistaken for a success.
                    if (requestState != null &&
                        requestState.DataCollection_Callback != null) {
                        requestState.DataCollection_Callback (
                            new ResponseState (
                                responseEvent,
                                requestState
                            ),
                                "Null response data"
                            );
                    }
                }
            } else {
                /*============================================================*/
                /* The communication could not be received normally.          */
                string reportString = string.Empty;

                // Maps each failure event to a fixed report text. An event value not listed here
                // keeps the empty report but still reaches the final callback below.
                switch (responseEvent) {
                case COM_Globals.enResponseEvent.NO_RESPONSE:
                    reportString = "No response from the site";
                    break;
                case COM_Globals.enResponseEvent.BROKEN_COMMUNICATION:
                    reportString = "Communication is broken";
                    break;
                case COM_Globals.enResponseEvent.IO_EXCEPTION_DETECTED:
                    // IO exceptions are the only failures whose exceptionMessage from the port
                    // manager is stored in the ResponseState. The return after the callback stops
                    // a second callback from the shared one at the end.
                    reportString = "IO exception detected";
                    if (requestState != null &&
                        requestState.DataCollection_Callback != null) {
                        requestState.DataCollection_Callback (
                            new ResponseState (
                                responseEvent,
                                exceptionMessage,
                                requestState
                            ),
                            reportString
                        );
                    }
                    return;
                // Also the event that SendSWmessage raises itself when the builder returns no
                // message.
                case COM_Globals.enResponseEvent.EXCEPTION_DETECTED:
                    reportString = "Unexpected exception detected";
                    break;
                // The request was dropped before sending because the port manager's request buffer
                // was full.
                case COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER:
                    reportString = "Request cancelled for full buffer";
                    break;
                case COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT_REQUEST:
                // Both disconnect-related cancellations share one report text, so the caller can
                // only tell them apart by responseState.responseEvent.
                case COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT:
                    reportString = "Request cancelled for disconnect";
                    break;
                }

                // One callback for every failure except IO exceptions: type UNKNOWN, null data and
                // an empty exceptionMessage, with the reason given only in the report string.
                if (requestState != null &&
                    requestState.DataCollection_Callback != null) {
                    requestState.DataCollection_Callback (
                        new ResponseState (
                            responseEvent,
                            requestState
                        ),
                        reportString
                    );
                }
            }
        }

        /*============================================================*/
        private void Collecting_Response_Callback_Old (
            COM_Globals.enResponseEvent responseEvent,
            byte[] responseData,
            string exceptionMessage,
            object state)
        {
            // The same cast and null rules as the standard collector; this method is only reached
            // from SendSWmessage_Old.
            RequestState requestState = (RequestState)state;

            /*============================================================*/
            if (responseEvent == COM_Globals.enResponseEvent.RESPONSE_DELAY) {
                // Delay handling matches the standard collector: type UNKNOWN, null data, and no
                // parsing.
                if (requestState != null &&
                    requestState.DataCollection_Callback != null) {
                    requestState.DataCollection_Callback (
                        new ResponseState (
                            responseEvent,
                            requestState
                        ),
                        string.Empty
                    );
                }
                return;
            }

            /*============================================================*/
            if (responseEvent == COM_Globals.enResponseEvent.RESPONSE_COMPLETED) {
                if (responseData != null) {

                    // The reply array must again be longer than Msg_Head.FUNCTION_PLACE for this
                    // read to succeed.
                    byte responseFunction = responseData [Msg_Head.FUNCTION_PLACE];

                    // Only function byte 60 is recognised here. A completed reply carrying any
                    // other byte ends with no callback to the caller.
                    switch (responseFunction) {

                    /*============================================================*/
                    case 60: {
                            // Parsed by ResponseMsg_60_Old, so the result type
                            // FILE_BLOCK_FROM_SD_CARD_OLD tells the caller which data layout it
                            // received.
                            ResponseMsg_60_Old responseMsg_60 = new ResponseMsg_60_Old (responseData);
                            if (requestState != null &&
                                requestState.DataCollection_Callback != null) {
                                requestState.DataCollection_Callback (
                                    new ResponseState (
                                        responseEvent,
                                        enResponseTypes.FILE_BLOCK_FROM_SD_CARD_OLD,
                                        responseMsg_60.data,
                                        requestState
                                    ),
                                    string.Empty
                                );
                            }
                        }
                        break;
                    }
                } else {
                    // The same null-data report as the standard collector: type UNKNOWN with the
                    // text "Null response data".
                    if (requestState != null &&
                        requestState.DataCollection_Callback != null) {
                        requestState.DataCollection_Callback (
                            new ResponseState (
                                responseEvent,
                                requestState
                            ),
                                "Null response data"
                            );
                        return;
                    }
                }
            } else {
                /*============================================================*/
                /* The communication could not be received normally.          */
                string reportString = string.Empty;

                // Failure-to-text mapping identical to the standard collector, including the IO
                // exception case that passes exceptionMessage and returns early.
                switch (responseEvent) {
                case COM_Globals.enResponseEvent.NO_RESPONSE:
                    reportString = "No response from the site";
                    break;
                case COM_Globals.enResponseEvent.BROKEN_COMMUNICATION:
                    reportString = "Communication is broken";
                    break;
                case COM_Globals.enResponseEvent.IO_EXCEPTION_DETECTED:
                    reportString = "IO exception detected";
                    if (requestState != null &&
                        requestState.DataCollection_Callback != null) {
                        requestState.DataCollection_Callback (
                            new ResponseState (
                                responseEvent,
                                exceptionMessage,
                                requestState
                            ),
                            reportString
                        );
                    }
                    return;
                case COM_Globals.enResponseEvent.EXCEPTION_DETECTED:
                    reportString = "Unexpected exception detected";
                    break;
                case COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER:
                    reportString = "Request cancelled for full buffer";
                    break;
                case COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT_REQUEST:
                case COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT:
                    reportString = "Request cancelled for disconnect";
                    break;
                }

                // A single fallback callback for the remaining failure events, with type UNKNOWN
                // and the mapped report text.
                if (requestState != null &&
                    requestState.DataCollection_Callback != null) {
                    requestState.DataCollection_Callback (
                        new ResponseState (
                            responseEvent,
                            requestState
                        ),
                        reportString
                    );
                }
            }
        }

        /*============================================================*/
        public class RequestState
        {
            /*============================================================*/
            public byte function;
            /// <summary>
            /// The payload object as given to SendSWmessage, kept as the same reference so the
            /// caller can match a reply to what it sent.
            /// </summary>
            public object loadData;
            /// <summary>
            /// The caller's delegate. The collectors call it only when it is non-null, although the
            /// send methods already reject null.
            /// </summary>
            public DataCollectionCallbackDelegate DataCollection_Callback;

            /*============================================================*/
            public RequestState ()
            {
            }

            /*============================================================*/
            public RequestState (
                byte function,
                object loadData,
                DataCollectionCallbackDelegate DataCollection_Callback)
            {
                // Kept so the caller can compare the requested function with the function the
                // reply carried.
                this.function = function;
                // Null for requests with no payload, such as the one built by
                // GetSystemInformation.
                this.loadData = loadData;
                // The delegate the collecting callbacks invoke to deliver the result.
                this.DataCollection_Callback = DataCollection_Callback;
            }
        }

        /*============================================================*/
        public class ResponseState
        {
            /*============================================================*/
            public COM_Globals.enResponseEvent responseEvent;
            /// <summary>
            /// UNKNOWN for every event other than a parsed RESPONSE_COMPLETED, so the caller can
            /// branch on this before reading responseData.
            /// </summary>
            public enResponseTypes responseType;
            /// <summary>
            /// Typed as object because its content depends on responseType, for example the
            /// passwordOK value for PASSWORD_CONFIRMATION or null for DATA_ARRAY_UPDATED.
            /// </summary>
            public System.Object responseData;
            /// <summary>
            /// Filled with the port manager's text only by the IO-exception path; other
            /// constructors set it to empty.
            /// </summary>
            public string exceptionMessage;
            /// <summary>
            /// The RequestState that came back with the reply, giving access to the original
            /// function, payload and callback.
            /// </summary>
            public RequestState requestState;

            /*============================================================*/
            public ResponseState ()
            {
            }

            /*============================================================*/
            public ResponseState (
                COM_Globals.enResponseEvent responseEvent,
                string exceptionMessage,
                RequestState requestState)
            {
                // This constructor is used only for IO exceptions, where the port manager supplies
                // a message.
                this.responseEvent = responseEvent;
                // No parsed type is known on failure, so the caller must not cast responseData.
                this.responseType = enResponseTypes.UNKNOWN;
                // Null because nothing was parsed from the reply.
                this.responseData = null;
                // Holds the port manager's message for the IO exception.
                this.exceptionMessage = exceptionMessage;
                // Links the failure back to its request.
                this.requestState = requestState;
            }

            /*============================================================*/
            public ResponseState (
                COM_Globals.enResponseEvent responseEvent,
                RequestState requestState)
            {
                // Used for delays, null-data replies and the other failures, where only the event
                // and the report string carry meaning.
                this.responseEvent = responseEvent;
                // The type stays UNKNOWN because no payload was parsed.
                this.responseType = enResponseTypes.UNKNOWN;
                // No data is attached for these events.
                this.responseData = null;
                // Empty rather than null, so callers can test it with string.IsNullOrEmpty or
                // compare lengths safely.
                this.exceptionMessage = string.Empty;
                // Links the event back to its request.
                this.requestState = requestState;
            }

            /*============================================================*/
            public ResponseState (
                COM_Globals.enResponseEvent responseEvent,
                enResponseTypes responseType,
                System.Object responseData,
                RequestState requestState)
            {
                // Used only for a parsed RESPONSE_COMPLETED, and the only constructor that sets a
                // known response type.
                this.responseEvent = responseEvent;
                // Chosen by the collector's switch on the reply's function byte.
                this.responseType = responseType;
                // The parsed value from the ResponseMsg class, or null for function 19.
                this.responseData = responseData;
                // Success carries no exception text.
                this.exceptionMessage = string.Empty;
                // Links the parsed result back to its request.
                this.requestState = requestState;
            }
        }

        /*============================================================*/
        public delegate void DataCollectionCallbackDelegate (
            ResponseState responseState, 
            string errorReport);
    }
}
