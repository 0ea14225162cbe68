/*
 * Sends request frames to a HID device opened as a file and pairs each one with the reply frame
 * read back. SendReceive queues requests in a bounded buffer. One background thread takes them in
 * order, writes each frame and waits for a matching reply, resending on silence. A second
 * background thread reads frames from the device, checks their length, checksum and status, and
 * passes good ones to the first thread through a second collection. Callbacks for queued requests
 * run on the sending thread, with RESPONSE_DELAY reports before the final result. DisposeAll
 * closes the device and ends the queue.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace rensalix
{
    /// <summary>
    /// USB HID transport: the HID device node named to the constructor is opened as a file (a Linux hidraw node
    /// reads and writes like one); requests are sent one at a time and answered with the reply frame (FF LL ...)
    /// </summary>
    public class USB_HID_Manager
    {
        public delegate void ResponseCallbackDelegate(USB_Globals.enResponseEvent responseEvent, byte[] data, object state);

        /// <summary>
        /// At most 10 requests can wait. TryAdd does not block, so an 11th request while 10 wait
        /// gets REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER at once.
        /// </summary>
        private const int INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT = 10;
        private const int RESPONSE_DELAY_TIMEOUT = 1000;
        /// <summary>
        /// With a limit of 3, a request is written up to 4 times. Each of the first 3 silent waits
        /// is followed by a RESPONSE_DELAY callback and a resend, and the 4th silent wait gives
        /// NO_RESPONSE, about 4 s after the first write.
        /// </summary>
        private const int RESEND_ATTEMPTS_LIMIT = 3;

        private class USBsendRequest
        {
            public byte[] sendBytes;
            public byte responseFunction;
            public ResponseCallbackDelegate Response_Callback;
            public object state;
        }

        private FileStream hidStream;
        private BlockingCollection<USBsendRequest> inputSendRequestBuffer;
        private BlockingCollection<byte[]> receivedMessages;
        private Thread SendRequestThread;
        private Thread ReceiveMessageThread;

        public USB_HID_Manager(string devicePath)
        {
            // A buffer size of 0 turns off FileStream buffering, so each Write goes straight to
            // the device and reads take no bytes ahead.
            hidStream = new FileStream(devicePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
            inputSendRequestBuffer = new BlockingCollection<USBsendRequest>(INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT);
            receivedMessages = new BlockingCollection<byte[]>();

            SendRequestThread = new Thread(CheckInputSendRequestBuffer);
            SendRequestThread.IsBackground = true;
            SendRequestThread.Start();
            ReceiveMessageThread = new Thread(ReceiveMessages);
            ReceiveMessageThread.IsBackground = true;
            ReceiveMessageThread.Start();
        }

        private bool IsOpen()
        {
            // The stream is null only after DisposeAll, which counts as disconnected.
            return hidStream != null;
        }

        public void DisposeAll()
        {
            if (hidStream != null)
            {
                hidStream.Dispose();
                hidStream = null;
            }
            // CompleteAdding ends the sending loop once the queue is empty. Requests still queued
            // fail on the null stream and end as REQUEST_CANCELLED_FOR_DISCONNECT.
            inputSendRequestBuffer.CompleteAdding();
        }

        public void SendReceive(byte[] sendBytes, ResponseCallbackDelegate Response_Callback, object state)
        {
            if ((sendBytes == null) || (Response_Callback == null))
                throw new NullArgumentException("SendReceive");

            if (!IsOpen())
            {
                Response_Callback(USB_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT, null, state);
                return;
            }
            USBsendRequest sendRequest = new USBsendRequest();
            sendRequest.sendBytes = sendBytes;
            // Function 11 is answered by function 13, so its reply is matched on 13. Every other
            // function expects a reply with its own number.
            sendRequest.responseFunction = (sendBytes[Msg_Head.FUNCTION_PLACE] == 11) ? (byte)13 : sendBytes[Msg_Head.FUNCTION_PLACE];
            sendRequest.Response_Callback = Response_Callback;
            sendRequest.state = state;
            if (!inputSendRequestBuffer.TryAdd(sendRequest))
                Response_Callback(USB_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER, null, state);
        }

        private void CheckInputSendRequestBuffer()
        {
            foreach (USBsendRequest sendRequest in inputSendRequestBuffer.GetConsumingEnumerable())
            {
                byte[] message;
                // A frame left over from an earlier request that timed out would otherwise be
                // taken as this request's reply.
                while (receivedMessages.TryTake(out message)) { }  // discard what no request waits for
                try
                {
                    int cntRetry = 0;
                    while (true)
                    {
                        hidStream.Write(sendRequest.sendBytes, 0, sendRequest.sendBytes.Length);
                        if (WaitResponse(sendRequest.responseFunction, out message))
                        {
                            sendRequest.Response_Callback(USB_Globals.enResponseEvent.MESSAGE_RECEIVED, message, sendRequest.state);
                            break;
                        }
                        if (cntRetry++ >= RESEND_ATTEMPTS_LIMIT)
                        {
                            sendRequest.Response_Callback(USB_Globals.enResponseEvent.NO_RESPONSE, null, sendRequest.state);
                            break;
                        }
                        sendRequest.Response_Callback(USB_Globals.enResponseEvent.RESPONSE_DELAY, null, sendRequest.state);
                    }
                }
                catch (Exception)
                {
                    // An exception after DisposeAll has nulled the stream is reported as a
                    // disconnect cancel, and any other exception as EXCEPTION_DETECTED.
                    if (IsOpen())
                        sendRequest.Response_Callback(USB_Globals.enResponseEvent.EXCEPTION_DETECTED, null, sendRequest.state);
                    else
                        sendRequest.Response_Callback(USB_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT, null, sendRequest.state);
                }
            }
        }

        private bool WaitResponse(byte responseFunction, out byte[] message)
        {
            // The wait runs against one fixed deadline. A frame with another function number is
            // dropped and the wait goes on for only the time left, so unrelated frames cannot
            // stretch it past 1000 ms.
            DateTime deadline = DateTime.Now.AddMilliseconds(RESPONSE_DELAY_TIMEOUT);
            TimeSpan left;
            while ((left = deadline - DateTime.Now) > TimeSpan.Zero)
            {
                if (receivedMessages.TryTake(out message, left) && (message[Msg_Head.FUNCTION_PLACE] == responseFunction))
                    return true;
            }
            message = null;
            return false;
        }

        // A read on the device node has no time-out: frames are read here and handed to the waiting request
        private void ReceiveMessages()
        {
            byte[] head = new byte[2];
            try
            {
                while (IsOpen())
                {
                    // Bytes are read one at a time until a start byte appears, so reading picks up
                    // again after a lost or broken frame.
                    hidStream.ReadExactly(head, 0, 1);
                    if (head[0] != Msg_Head.START_BYTE)
                        continue;
                    hidStream.ReadExactly(head, 1, 1);
                    // The length byte counts the whole frame, including the start, length and
                    // checksum bytes. A length below BYTES_NUMBER + 1 is dropped, and the search
                    // for a start byte goes on.
                    if (head[1] < Msg_Head.BYTES_NUMBER + 1)
                        continue;
                    byte[] message = new byte[head[1]];
                    message[0] = head[0];
                    message[1] = head[1];
                    hidStream.ReadExactly(message, 2, message.Length - 2);

                    // The last byte must equal the sum of all earlier bytes modulo 256. For
                    // example, FF 04 10 sums to 0x113, so the checksum is 0x13. Frames that fail
                    // this check or carry the error status are dropped, and the waiting request
                    // runs into its time-out.
                    int sum = 0;
                    for (int i = 0; i < message.Length - 1; i++)
                        sum += message[i];
                    if ((sum % 256 == message[message.Length - 1]) && (message[Msg_Head.STATUS_PLACE] != Msg_Head.STATUS_ERROR))
                        receivedMessages.Add(message);
                }
            }
            catch (Exception)
            {// the device node was closed or removed
            }
        }
    }
}
