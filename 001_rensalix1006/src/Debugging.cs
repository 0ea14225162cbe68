/*
 * Builds a readable report of the last Win32 error: ResultOfAPICall reads the error code recorded
 * for the most recent P/Invoke call, gets that code's text from the system message table through
 * the FormatMessage import, and frames the text with the caller's function name.
 */
using System;
using System.Runtime.InteropServices;

namespace rensalix
{
    internal sealed class Debugging
    {
        internal const short FORMAT_MESSAGE_FROM_SYSTEM = 4096;

        [DllImport("kernel32.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int FormatMessage(int dwFlags, ref long lpSource, int dwMessageId, int dwLanguageZId, string lpBuffer, int nSize, int Arguments);

        public Debugging()
        {
        }

        // Describe the last Win32 error raised by an API call
        internal string ResultOfAPICall(string functionName)
        {
            string errorText = new string(Convert.ToChar(0), 129);
            int lastError = Marshal.GetLastWin32Error();
            long source = 0;

            int textLength = FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, ref source, lastError, 0, errorText, 128, 0);
            if (textLength > 2)
            {// Drop the trailing line break
                // System messages end with a carriage return and line feed, so the last two
                // written characters are cut off.
                errorText = errorText.Remove(textLength - 2, 2);
            }

            return "\r\n" + functionName + "\r\nResult = " + errorText + "\r\n";
        }
    }
}
