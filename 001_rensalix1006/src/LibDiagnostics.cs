/*
 * Turns exceptions into text for the user and defines the application's exception types. The two
 * display methods build a multi-line report from the exception message, the given module name and
 * the name of the method that threw. They then hand the report and a caption to a thread-pool work
 * item that shows a Win32 message box, so the caller returns without waiting for the box to be
 * closed. GetSocketErrorDescription is a separate lookup from a socket error code to a short text.
 * The other classes are ApplicationException subclasses whose only behaviour is building their
 * message from their one argument.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace rensalix
{
    public sealed class LibDiagnostics
    {
        /// <summary>
        /// Carries the text and caption over to the thread-pool callback, since QueueUserWorkItem
        /// passes only one state object.
        /// </summary>
        class MessageCaption
        {
            public string message;
            public string caption;

            public MessageCaption(string message, string caption)
            {
                this.message = message;
                this.caption = caption;
            }
        }

        /// <summary>
        /// Declares MessageBox from user32 through P/Invoke, so this code needs Windows with
        /// user32.dll present; the call blocks its thread until the box is dismissed.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MessageBox")]
        static extern int MessageBox(IntPtr hWnd, String text, String caption, int type);

        public static void DisplayException(string moduleName, Exception e)
        {
            string exceptionText = null;
            string exceptionCaption = null;

            // Report lines are separated by CR LF; for example, message 'Bad value' from module
            // 'Site' thrown in Parse gives the three lines Exception: Bad value, Module: Site,
            // Method: Parse.
            exceptionText = "Exception: " + e.Message + "\r\nModule: " + moduleName + "\r\nMethod: " + e.TargetSite.Name;
            exceptionCaption = "Unexpected Exception";

            // Showing the box on a pool thread means the calling thread is not held up until the
            // user closes it.
            ThreadPool.QueueUserWorkItem(ShowMsgBox_WaitCallback, new MessageCaption(exceptionText, exceptionCaption));
        }

        public static void DisplaySocketException(string moduleName, SocketException se)
        {
            string exceptionText = null;
            string exceptionCaption = null;

            // Same layout as DisplayException, with the socket error code added as the second
            // line.
            exceptionText = "SocketException: " + se.Message + 
                            "\r\nSocket exception error code: " + se.ErrorCode +  
                            "\r\nModule: " + moduleName + 
                            "\r\nMethod: " + se.TargetSite.Name;
            exceptionCaption = "Unexpected Socket Exception";

            ThreadPool.QueueUserWorkItem(ShowMsgBox_WaitCallback, new MessageCaption(exceptionText, exceptionCaption));
        }

        /// <summary>
        /// Runs on a thread-pool thread; its state is the MessageCaption queued by one of the two
        /// display methods, and IntPtr.Zero gives the box no owner window.
        /// </summary>
        static void ShowMsgBox_WaitCallback(Object state)
        {
            MessageCaption mc = (MessageCaption)state;
            MessageBox(IntPtr.Zero, mc.message, mc.caption, 0);
        }

        /// <summary>
        /// Maps only the seven listed codes to text; any other code, including 0 or a negative
        /// value, yields 'No description', so the result is never empty or null.
        /// </summary>
        public static string GetSocketErrorDescription(int errorCode)
        {
            string description = "";

            switch(errorCode)
            {
                case 10053:
                    description = "Software caused connection abort";
                    break;
                case 10054:
                    description = "Connection reset by peer";
                    break;
                case 10056:
                    description = "Socket is already connected";
                    break;
                case 10057:
                    description = "Socket is not connected";
                    break;
                case 10060:
                    description = "Connection timed out";
                    break;
                case 10061:
                    description = "Connection refused";
                    break;
                case 10065:
                    description = "No route to host";
                    break;
                default:
                    description = "No description";
                    break;
            }

            return description;
        }
    }

    /// <summary>
    /// SendSWmessage in the USB manager throws this with its own name when the data collection
    /// callback is null, giving the message: Function 'SendSWmessage' has some null argument.
    /// </summary>
    public class NullArgumentException : System.ApplicationException
    {
        public NullArgumentException(string source) : base("Function '" + source + "' has some null argument.")
        {
        }
    }

    public class TestException : System.ApplicationException
    {
        public TestException(string source) : base("This is testing exception thrown from " + source + " to test exception functionality.")
        {
        }
    }

    /// <summary>
    /// The Unknown and Duplicate classes differ only in the noun and the ending of their message:
    /// key K gives 'The site K is unknown.' or 'The site K is already used.', and likewise for
    /// server and PCU.
    /// </summary>
    public class UnknownSiteException : System.ApplicationException
    {
        public UnknownSiteException(string siteKey) : base("The site " + siteKey + " is unknown.")
        {
        }
    }
    public class UnknownServerException : System.ApplicationException
    {
        public UnknownServerException(string serverKey) : base("The server " + serverKey + " is unknown.")
        {
        }
    }
    public class UnknownPcuException : System.ApplicationException
    {
        public UnknownPcuException(string pcuKey) : base("The PCU " + pcuKey + " is unknown.")
        {
        }
    }

    public class DuplicateSiteException : System.ApplicationException
    {
        public DuplicateSiteException(string siteKey) : base("The site " + siteKey + " is already used.")
        {
        }
    }
    public class DuplicateServerException : System.ApplicationException
    {
        public DuplicateServerException(string serverKey) : base("The server " + serverKey + " is already used.")
        {
        }
    }
    public class DuplicatePcuException : System.ApplicationException
    {
        public DuplicatePcuException(string pcuKey) : base("The PCU " + pcuKey + " is already used.")
        {
        }
    }

    /// <summary>
    /// The index is joined into the text by string concatenation, so index 7 gives 'The index 7 is
    /// out of range.'
    /// </summary>
    public class SiteIndexOutOfRangeException : System.ApplicationException
    {
        public SiteIndexOutOfRangeException(int siteIndex) : base("The index " + siteIndex + " is out of range.")
        {
        }
    }

    public class NullDataException : System.ApplicationException
    {
        public NullDataException(string source) : base("The data source '" + source + "' contains null data.")
        {
        }
    }

    public class DataOutOfRangeException : System.ApplicationException
    {
        public DataOutOfRangeException(string source) : base("The data source '" + source + "' is out of range.")
        {
        }
    }
}
