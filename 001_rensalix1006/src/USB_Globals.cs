namespace rensalix
{
    ///<summary>
    /// RensaLix Sub-class: USB_Globals - this class provides the enumerations used in the USB HID communication
    ///</summary>
    public sealed class USB_Globals
    {
        /// <summary>
        /// This is the USB HID response event enumeration
        /// </summary>
        public enum enResponseEvent : int
        {
            MESSAGE_RECEIVED = 0,
            /// <summary>
            /// Not a final event: a request reports it before each resend, up to three times, and
            /// then gets a final event.
            /// </summary>
            RESPONSE_DELAY = 1,
            NO_RESPONSE = 2,
            REQUEST_CANCELLED_FOR_DISCONNECT = 3,
            REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER = 4,
            EXCEPTION_DETECTED = 5
        }
    }
}
