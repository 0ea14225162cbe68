namespace rensalix
{
    ///<summary>
    /// RensaLix Sub-class: COM_Globals - this class provides the enumerations used in the COM port communication
    ///</summary>
    public sealed class COM_Globals
    {
        /// <summary>
        /// This is the COM port response event enumeration
        /// </summary>
        public enum enResponseEvent : int
        {
            RESPONSE_COMPLETED = 0,
            /// <summary>
            /// Raised before each resend after a response timeout; the request is still pending and
            /// may yet complete or fail.
            /// </summary>
            RESPONSE_DELAY = 1,
            NO_RESPONSE = 2,
            /// <summary>
            /// Raised only when retries run out after ten or more checksum failures in a row; the
            /// port is then closed.
            /// </summary>
            BROKEN_COMMUNICATION = 3,
            REQUEST_CANCELLED_FOR_DISCONNECT = 4,
            REQUEST_CANCELLED_FOR_DISCONNECT_REQUEST = 5,
            REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER = 6,
            IO_EXCEPTION_DETECTED = 7,
            EXCEPTION_DETECTED = 8
        }

        /// <summary>
        /// This is the COM port disconnect event enumeration
        /// </summary>
        public enum enDisconnectResponseEvent : int
        {
            DISCONNECT_SUCCESSFUL = 0,
            ALREADY_DISCONNECTED = 1,
            DISCONNECT_FAILED = 2
        }

        /// <summary>
        /// This is the COM port debug event enumeration
        /// </summary>
        public enum enDebugEvents : int
        {
            COM_PORT_OPENED = 0,
            COM_PORT_CLOSED = 1,
            REQUEST_MESSAGE_SENT = 2,
            RESPONSE_MESSAGE_RECEIVED = 3,
            UNEXPECTED_MESSAGE_RECEIVED = 4,
            REDUNDANT_DATA_RECEIVED = 5,
            STATUS_ERROR = 6,
            CRC_ERROR = 7
        }
    }

    /// <summary>
    /// A request as queued by SendReceive, held until the worker thread starts it.
    /// </summary>
    internal class COMinputSendRequest
    {
        public byte[] sendBytes;
        public COM_Port_Manager.ResponseCallbackDelegate Response_Callback;
        public object state;

        public COMinputSendRequest(byte[] sendBytes, COM_Port_Manager.ResponseCallbackDelegate Response_Callback, object state)
        {
            this.sendBytes = sendBytes;
            this.Response_Callback = Response_Callback;
            this.state = state;
        }
    }

    /// <summary>
    /// The request currently in flight; its header bytes are copied out when it is created.
    /// </summary>
    internal class COMsendRequest
    {
        public byte[] sendBytes;
        /// <summary>
        /// A status of 1 means the request waits for a reply; see _SendData.
        /// </summary>
        public byte status;
        public byte responseFunction;
        public COM_Port_Manager.ResponseCallbackDelegate Response_Callback;
        public object state;

        public COMsendRequest(byte[] sendBytes, COM_Port_Manager.ResponseCallbackDelegate Response_Callback, object state)
        {
            this.sendBytes = sendBytes;
            // sendBytes must be long enough to index STATUS_PLACE and FUNCTION_PLACE, or the
            // constructor throws IndexOutOfRangeException.
            status = sendBytes[Msg_Head.STATUS_PLACE];
            responseFunction = sendBytes[Msg_Head.FUNCTION_PLACE];
            if (responseFunction == 11)
            {//function 11 is answered by function 13
                responseFunction = 13;
            }
            this.Response_Callback = Response_Callback;
            this.state = state;
        }
    }
}
