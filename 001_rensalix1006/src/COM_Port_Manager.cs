/*
 * Runs request/response traffic over one serial port. Callers queue frames with SendReceive into a
 * ten-slot buffer. A polling thread started in the constructor sends the oldest queued frame
 * whenever no request is active, and starts a response timer. The DataReceived handler assembles
 * incoming bytes through a state machine that follows the header fields, then length-counted data.
 * Rejected bytes go to a redundant-data stream, an echo of the sent frame is ignored, and a valid
 * checksummed reply with the expected function byte completes the active request through its
 * callback. The timeout handler resends up to five times, then reports no response, or closes the
 * port after ten or more checksum errors without a good frame. A disconnect is applied at once
 * only while traffic is inactive. Otherwise it is deferred and finished by whichever of the
 * timeout handler, the receive handler or the polling thread sees the flag first; these threads
 * share sendRequest and the flags without a lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.IO.Ports;
using System.Timers;

namespace rensalix
{
    public class COM_Port_Manager
    {
        #region public members

        /// <summary>
        /// Raised by OpenPort after Open succeeds. It runs on the thread that called OpenCOMport.
        /// </summary>
        public event COMportOpenedDelegate OnCOMportOpened;
        /// <summary>
        /// Raised from several places: the timeout handler, the receive handler, the polling
        /// thread, ExecuteDisconnect, and SendReceive when the port is found closed. SendReceive
        /// raises it even if the port was already closed before, so handlers can see it more than
        /// once.
        /// </summary>
        public event COMportClosedDelegate OnCOMportClosed;
        /// <summary>
        /// Gets MODULE_NAME and the exception for non-IO failures in OpenPort, _SendData and the
        /// receive handler. IOExceptions in sending and receiving reach only the active request's
        /// callback.
        /// </summary>
        public event DisplayExceptionDelegate OnDisplayException;
        /// <summary>
        /// Traces traffic. The byte array is the sent or received frame, the discarded bytes, or
        /// null for port-state events.
        /// </summary>
        public event DebugEventDelegate OnDebugEvent;

        public delegate void COMportOpenedDelegate();
        public delegate void COMportClosedDelegate();
        /// <summary>
        /// data is the received frame only for RESPONSE_COMPLETED and null for every other event.
        /// exceptionMessage carries text only for the exception events. state is passed back
        /// exactly as the caller gave it to SendReceive.
        /// </summary>
        public delegate void ResponseCallbackDelegate(COM_Globals.enResponseEvent responseEvent, byte[] data, String exceptionMessage, object state);
        public delegate void DisplayExceptionDelegate(String moduleName, Exception e);
        public delegate void DebugEventDelegate(COM_Globals.enDebugEvents debugEvent, byte[] data);
        #endregion

        #region private members
        #region common members

        private const string MODULE_NAME = "COMportSendReceive";
        #endregion

        #region receive members

        /// <summary>
        /// The frame being assembled. status is the parser state and memStream holds the accepted
        /// bytes, starting with the start byte. It is a mutable struct stored in a field, so
        /// assignments like recBuff.status change this field in place. Resetting is done by
        /// assigning a new instance, which also drops the old stream.
        /// </summary>
        private s_ReceivingBuffer recBuff = new s_ReceivingBuffer(enRecBuffStatus.STARTBYTE_WAITING);
        /// <summary>
        /// Bytes the parser rejected or abandoned. They are reported in one REDUNDANT_DATA_RECEIVED
        /// event just before the next complete frame is handled, and then the stream is replaced.
        /// </summary>
        private MemoryStream ms_redundantData = new MemoryStream();
        #endregion

        #region send members
        /// <summary>
        /// Queue capacity. The same value also bounds the cntDebugWr wrap and is the checksum-error
        /// count that leads to closing the port.
        /// </summary>
        private const int INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT = 10;
        /// <summary>
        /// The one request in flight. Null means idle, which lets the polling thread dequeue the
        /// next request. It is cleared on completion, on final timeout, on cancellation, and right
        /// after the write when no response is expected.
        /// </summary>
        private COMsendRequest sendRequest;
        /// <summary>
        /// Loops until DisposeAll sets inputSendRequestIndexesList to null. It is created as a
        /// foreground thread, so it keeps the process alive until then.
        /// </summary>
        private Thread CheckInputSendRequestBufferThread;
        /// <summary>
        /// The callback stored by a deferred ExecuteDisconnect. The path that performs the close
        /// invokes it once with DISCONNECT_SUCCESSFUL and then clears it.
        /// </summary>
        private DisconnectEventDelegate OnDisconnectEvent;
        /// <summary>
        /// Fixed slots for queued requests. A null slot is free for SaveInputSendRequest.
        /// </summary>
        private COMinputSendRequest[] inputSendRequestBuffer;
        /// <summary>
        /// Occupied slot indexes in arrival order. Element 0 is the next request to send, so FIFO
        /// order does not depend on slot order.
        /// </summary>
        private List<int> inputSendRequestIndexesList;
        private readonly object inputSendRequestLock = new object();
        private readonly object recBuffLock = new object();  // the receive buffer is shared by the data handler and the receive timer
        /// <summary>
        /// Set only by ExecuteDisconnect while traffic is active. While it is set, SendReceive
        /// rejects new requests and a second ExecuteDisconnect fails. It is cleared by whichever
        /// path performs the close.
        /// </summary>
        private bool disconnectRequest;
        public delegate void DisconnectEventDelegate(COM_Globals.enDisconnectResponseEvent responseEvent);

        /// <summary>
        /// SENDING is set when a request is dequeued or retried, and WAIT_RECEIVE after the write
        /// or after an unmatched frame. Only the disconnect and closed-port paths set it back to
        /// INACTIVE. A completed response leaves it at WAIT_RECEIVE, so after any traffic
        /// ExecuteDisconnect takes the deferred path, which the polling thread finishes when idle.
        /// </summary>
        private enum enSendRecStatus { INACTIVE, SENDING, WAIT_RECEIVE }
        private enSendRecStatus sendReceiveStatus;
        #endregion

        #region debug members
        /// <summary>
        /// Counts 1 to 11 and wraps. When it is above 10 it is reset to 0 before the increment, so
        /// 11 becomes 1. It advances on each new request and each frame with a good checksum.
        /// </summary>
        private byte cntDebugWr;
        /// <summary>
        /// Resends of the current request. It is reset for each newly dequeued request and in
        /// OpenPort.
        /// </summary>
        private int cntRetry;
        /// <summary>
        /// Checksum failures since the last good frame. The timeout handler compares it with the
        /// queue capacity to decide whether to close the port.
        /// </summary>
        private int cntBrokenResponse;
        #endregion
        #endregion
        /// <summary>
        /// Port settings are kept as strings and parsed only in OpenPort. A bad value shows up
        /// there as an exception, reported through OnDisplayException and a false return. Stop bits
        /// and parity must be StopBits and Parity member names such as "One" and "None".
        /// </summary>
        private String _baudRate = String.Empty;
        private String _parity = String.Empty;
        private String _stopBits = String.Empty;
        private String _dataBits = String.Empty;
        private String _portName = String.Empty;
        /// <summary>
        /// Started after a write only when the request expects a response, with interval
        /// _iResponseDelay milliseconds. Elapsed runs on a thread-pool thread.
        /// </summary>
        private System.Timers.Timer _tmrResponseTimeout;
        /// <summary>
        /// Limits how long a started frame may take to complete: half the response delay. When it
        /// elapses, the partial frame is moved to redundant data.
        /// </summary>
        private System.Timers.Timer _tmrReceveTimeout;
        /// <summary>
        /// In milliseconds. With the default 1000, responses time out after 1000 ms and partial
        /// frames after 500 ms.
        /// </summary>
        private int _iResponseDelay;

        /// <summary>
        /// Created once and reused across close and reopen. OpenPort applies the current settings
        /// to it before each Open.
        /// </summary>
        private SerialPort _COMport = new SerialPort();
        /// <summary>
        /// Captured after each Open. It is used only to call GC.SuppressFinalize when the port is
        /// found closed.
        /// </summary>
        private Stream _baseStream;
        /// <summary>
        /// A mutable struct; see the comment on recBuff for why it is always replaced rather than
        /// cleared.
        /// </summary>
        private struct s_ReceivingBuffer
        {
            /// <summary>
            /// Always starts with an empty stream. expectingBytes is 255 until the length byte is
            /// accepted and overwrites it.
            /// </summary>
            public s_ReceivingBuffer(enRecBuffStatus status)
            {
                _status = status;
                _expectingBytes = 255;
                _memStream = new System.IO.MemoryStream();
            }

            private enRecBuffStatus _status;
            public enRecBuffStatus status
            {
                get { return _status; }
                set { _status = value; }
            }
            /// <summary>
            /// Bytes still needed to finish the frame. It is set from the length byte minus 2,
            /// reduced by one for each checked header field, and reduced by partial reads in
            /// READING_DATA. As a byte it cannot exceed 255.
            /// </summary>
            private byte _expectingBytes;
            public byte expectingBytes
            {
                get { return _expectingBytes; }
                set { _expectingBytes = value; }
            }
            private System.IO.MemoryStream _memStream;
            public System.IO.MemoryStream memStream
            {
                get { return _memStream; }
                set { _memStream = value; }
            }
        }

        /// <summary>
        /// Parser states in the order the frame fields arrive. Each header state consumes exactly
        /// one byte.
        /// </summary>
        private enum enRecBuffStatus
        {
            STARTBYTE_WAITING,
            NUMB_OF_BYTES_WAITING,
            ADDRESS_VAITING,
            SENDER_ID_WAITING,
            STATUS_WAITING,
            FRAME_CONTROL_WAITING,
            FUNCTION_WAITING,
            READING_DATA,
        }

        /// <summary>
        /// Applies defaults and starts the polling thread at once, before any port is open. That
        /// thread spins through its closed-port branch every 10 ms until OpenCOMport succeeds.
        /// Timer intervals are set here from the default delay; later changes to _iResponseDelay
        /// are re-applied when a frame is sent or a start byte is received.
        /// </summary>
        public COM_Port_Manager()
        {
            inputSendRequestBuffer = new COMinputSendRequest[INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT];
            inputSendRequestIndexesList = new List<int>();


            _portName = "COM1";
            _baudRate = "38400";
            _dataBits = "8";
            _parity = "None";
            _stopBits = "One";
            _iResponseDelay = 1000;
            // Both timers are created stopped and keep the default AutoReset. Each Elapsed handler
            // stops its own timer first, so each start gives one firing.
            _tmrResponseTimeout = new System.Timers.Timer(_iResponseDelay);
            _tmrResponseTimeout.Elapsed += new System.Timers.ElapsedEventHandler(OnResponseTimeout);
            _tmrResponseTimeout.Stop();

            _tmrReceveTimeout = new System.Timers.Timer(_iResponseDelay >> 1);
            _tmrReceveTimeout.Elapsed += new System.Timers.ElapsedEventHandler(ReceveTimeout_Elapsed);
            _tmrReceveTimeout.Stop();
            _COMport.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(COMPort_DataReceived);
            // The thread's loop exits only after DisposeAll.
            CheckInputSendRequestBufferThread = new Thread(new ThreadStart(CheckInputSendRequestBuffer));
            CheckInputSendRequestBufferThread.Start();
        }
        /// <summary>
        /// A new value takes effect only on the next OpenCOMport; an open port keeps its rate.
        /// </summary>
        public String BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }
        /// <summary>
        /// Read-only here; SetCOMport is the only way to change the port name.
        /// </summary>
        public String PortName
        {
            get { return _portName; }
        }
        /// <summary>
        /// Applied to the response timer at the next send, and to the receive timer at the next
        /// start byte handled in STARTBYTE_WAITING.
        /// </summary>
        public int iResponseDelay
        {
            get { return _iResponseDelay; }
            set { _iResponseDelay = value; }
        }
        /// <summary>
        /// Clears all handlers, stops and disposes both timers, closes the port, and empties the
        /// queue without calling the queued callbacks. The instance is not meant for reuse after
        /// this.
        /// </summary>
        public void DisposeAll()
        {
            this.OnCOMportOpened = null;
            this.OnCOMportClosed = null;
            this.OnDisplayException = null;
            this.OnDebugEvent = null;
            this.OnDisconnectEvent = null;

            this._tmrResponseTimeout.Stop();
            this._tmrResponseTimeout.Dispose();
            this._tmrReceveTimeout.Stop();
            this._tmrReceveTimeout.Dispose();
            this.CloseCOMport();
            // The queue is emptied under the lock so the polling thread cannot be taking a request
            // out at the same moment.
            lock (inputSendRequestLock)
            {
                if (inputSendRequestIndexesList.Count > 0)
                {
                    foreach (int index in inputSendRequestIndexesList)
                    {
                        this.inputSendRequestBuffer[index] = null;
                    }
                    inputSendRequestIndexesList.Clear();
                }
                // Nulling the list ends the polling thread's loop. Because it happens under the
                // lock, a thread waiting to dequeue sees null and leaves through its continue.
                this.inputSendRequestBuffer = null;
                this.inputSendRequestIndexesList = null;
            }
            this.sendRequest = null;
        }
        /// <summary>
        /// Closes an already open port so the new settings can be applied. It resets the parser,
        /// the redundant-data stream and both counters, then opens. A parse error throws before
        /// Open and lands in the catch. Returns false on any exception.
        /// </summary>
        private bool OpenPort()
        {
            try
            {
                if (_COMport.IsOpen)
                    _COMport.Close();
                else if (_baseStream != null)
                    GC.SuppressFinalize(_baseStream);

                _COMport.BaudRate = int.Parse(_baudRate);
                _COMport.DataBits = int.Parse(_dataBits);
                _COMport.StopBits = (StopBits)Enum.Parse(typeof(StopBits), _stopBits);
                _COMport.Parity = (Parity)Enum.Parse(typeof(Parity), _parity);
                _COMport.PortName = _portName;

                // Reset before Open so a partial frame from the previous session cannot be
                // completed with bytes from the new one.
                this.ms_redundantData = new MemoryStream();
                this.recBuff = new s_ReceivingBuffer(enRecBuffStatus.STARTBYTE_WAITING);
                this.cntRetry = 0;
                this.cntBrokenResponse = 0;

                _COMport.Open();
                _baseStream = _COMport.BaseStream;

                if (this.OnCOMportOpened != null)
                    this.OnCOMportOpened();

                if (this.OnDebugEvent != null)
                    this.OnDebugEvent(COM_Globals.enDebugEvents.COM_PORT_OPENED, null);

                return true;
            }
            catch (Exception e)
            {
                // This cancels the active request only if the port is still open. When Open itself
                // failed, the port is closed and the polling thread cancels the request instead.
                CancelRequestDueException(e.Message);
                if (this.OnDisplayException != null)
                    this.OnDisplayException(MODULE_NAME, e);
                return false;
            }
        }

        /// <summary>
        /// Reports IO_EXCEPTION_DETECTED to the active request's callback and drops the request,
        /// only while the port is open. If the port is closed, the polling thread's closed-port
        /// branch cancels the request with REQUEST_CANCELLED_FOR_DISCONNECT.
        /// </summary>
        private void CancelRequestDueIOexception(String ioeMessage)
        {
            if (IsCOMportOpen())
            {
                if (this.sendRequest != null)
                {
                    if (this.sendRequest.Response_Callback != null)
                        this.sendRequest.Response_Callback(COM_Globals.enResponseEvent.IO_EXCEPTION_DETECTED, null, ioeMessage, this.sendRequest.state);

                    this.sendRequest = null;
                }
            }
        }
        /// <summary>
        /// Same as the IO variant, but reports EXCEPTION_DETECTED. The callers also raise
        /// OnDisplayException for these.
        /// </summary>
        private void CancelRequestDueException(String exMessage)
        {
            if (IsCOMportOpen())
            {
                if (this.sendRequest != null)
                {
                    if (this.sendRequest.Response_Callback != null)
                        this.sendRequest.Response_Callback(COM_Globals.enResponseEvent.EXCEPTION_DETECTED, null, exMessage, this.sendRequest.state);

                    this.sendRequest = null;
                }
            }
        }
        /// <summary>
        /// First transmission of a newly dequeued request. It resets the retry count so this
        /// request gets its own five retries.
        /// </summary>
        private void _SendData_Start()
        {
            cntRetry = 0;
            if (cntDebugWr > INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT)
            {
                cntDebugWr = 0;
            }
            cntDebugWr++;

            _SendData();
        }
        /// <summary>
        /// Shared by the first send and every retry. The number of bytes written is read from the
        /// frame itself, so each request must carry its total length at NUMBER_OF_BYTES_PLACE, and
        /// the array must be at least that long.
        /// </summary>
        private void _SendData()
        {
            try
            {
                if (IsCOMportOpen())
                {
                    if (this.sendRequest != null)
                    {
                        // For example, a frame whose length byte is 12 writes its first 12 bytes.
                        // This length is also the value echo detection compares against.
                        _COMport.Write(sendRequest.sendBytes, 0, sendRequest.sendBytes[Msg_Head.NUMBER_OF_BYTES_PLACE]);
                        this.sendReceiveStatus = enSendRecStatus.WAIT_RECEIVE;

                        if (this.OnDebugEvent != null)
                            this.OnDebugEvent(COM_Globals.enDebugEvents.REQUEST_MESSAGE_SENT, this.sendRequest.sendBytes);
                    }
                    else
                    {
                        // Nothing to send, so the timer is stopped to keep a stale timeout from
                        // firing for a request that no longer exists.
                        this._tmrResponseTimeout.Stop();
                        return;
                    }
                }
                else
                    return;
            }
            catch (IOException ioe)
            {
                CancelRequestDueIOexception(ioe.Message);
                return;
            }
            catch (Exception e)
            {
                CancelRequestDueException(e.Message);
                if (this.OnDisplayException != null)
                    this.OnDisplayException(MODULE_NAME, e);
                return;
            }
            // Only a request whose status is 1 waits for a reply and starts the timer. Any other
            // value clears the request right after the write without calling its callback here, so
            // the polling thread moves on. The null-conditional covers the request being cleared
            // by another thread after the write.
            if (sendRequest?.status == 1)
            {
                this._tmrResponseTimeout.Interval = _iResponseDelay;
                this._tmrResponseTimeout.Start();
            }
            else
            {
                this.sendRequest = null;
            }
        }

        /// <summary>
        /// Runs on a timer thread. It stops the timer first, then does nothing if the port is
        /// closed, because the polling thread handles that case. Otherwise it finishes a pending
        /// disconnect or, while a reply is awaited, retries or gives up.
        /// </summary>
        private void OnResponseTimeout(Object sender, System.Timers.ElapsedEventArgs e)
        {
            this._tmrResponseTimeout.Stop();
            if (IsCOMportOpen())
            {
                // A disconnect deferred by ExecuteDisconnect is completed here. The active request
                // is cancelled and the stored disconnect callback gets DISCONNECT_SUCCESSFUL once.
                // Requests still queued are cancelled later by the polling thread's closed-port
                // branch.
                if (this.disconnectRequest)
                {
                    this.CloseCOMport();
                    if (this.sendRequest != null && this.sendRequest.Response_Callback != null)
                        this.sendRequest.Response_Callback(COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT, null, String.Empty, this.sendRequest.state);

                    this.disconnectRequest = false;
                    if (this.OnDisconnectEvent != null)
                    {
                        this.OnDisconnectEvent(COM_Globals.enDisconnectResponseEvent.DISCONNECT_SUCCESSFUL);
                        this.OnDisconnectEvent = null;
                    }
                    this.sendRequest = null;

                    if (this.OnDebugEvent != null)
                        this.OnDebugEvent(COM_Globals.enDebugEvents.COM_PORT_CLOSED, null);

                    if (this.OnCOMportClosed != null)
                        this.OnCOMportClosed();
                }
                else if (this.sendReceiveStatus == enSendRecStatus.WAIT_RECEIVE)
                {
                    // Up to five resends, each preceded by RESPONSE_DELAY to the callback. With a
                    // 1000 ms delay, a silent device gets six transmissions over about six seconds
                    // before the final outcome.
                    if (this.cntRetry < 5)
                    {
                        if (this.sendRequest != null)
                        {
                            if (this.sendRequest.Response_Callback != null)
                                this.sendRequest.Response_Callback(COM_Globals.enResponseEvent.RESPONSE_DELAY, null, String.Empty, this.sendRequest.state);

                            this.cntRetry++;
                            this.sendReceiveStatus = enSendRecStatus.SENDING;
                            this._SendData();
                        }
                        else
                            this.cntRetry = 0;
                    }
                    else
                    {
                        // Ten or more checksum errors since the last good frame are treated as a
                        // broken link. The request gets BROKEN_COMMUNICATION and the port is
                        // closed, which makes the polling thread cancel the queued requests.
                        if (this.cntBrokenResponse >= INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT)
                        {
                            this.cntBrokenResponse = 0;
                            if (this.sendRequest != null)
                            {
                                if (this.sendRequest.Response_Callback != null)
                                    this.sendRequest.Response_Callback(COM_Globals.enResponseEvent.BROKEN_COMMUNICATION, null, String.Empty, this.sendRequest.state);
                            }
                            this.CloseCOMport();
                            this.sendRequest = null;

                            if (this.OnDebugEvent != null)
                                this.OnDebugEvent(COM_Globals.enDebugEvents.COM_PORT_CLOSED, null);

                            if (this.OnCOMportClosed != null)
                                this.OnCOMportClosed();
                        }
                        else
                        {
                            // Plain silence: the request gets NO_RESPONSE and is dropped. The
                            // polling thread then sends the next queued request.
                            this.cntRetry = 0;
                            if (this.sendRequest != null)
                            {
                                if (this.sendRequest.Response_Callback != null)
                                    this.sendRequest.Response_Callback(COM_Globals.enResponseEvent.NO_RESPONSE, null, String.Empty, this.sendRequest.state);
                            }
                            this.sendRequest = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The frame started by the last start byte did not complete within half the response
        /// delay. Its bytes are moved to redundant data and parsing restarts. It holds recBuffLock
        /// so this cannot interleave with the DataReceived handler.
        /// </summary>
        private void ReceveTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (recBuffLock)
            {
                this._tmrReceveTimeout.Stop();
                byte[] debData = this.recBuff.memStream.ToArray();

                this.ms_redundantData.Write(debData, 0, debData.Length);
                this.recBuff = new s_ReceivingBuffer(enRecBuffStatus.STARTBYTE_WAITING);
            }
        }
        /// <summary>
        /// Used in every header state. A start byte there abandons the partial frame, moving it to
        /// redundant data, and begins a new frame with the receive timer restarted. Callers must
        /// hold recBuffLock. READING_DATA does not call it, so the start-byte value is accepted
        /// inside the payload.
        /// </summary>
        private bool CheckForStartByte(byte recByte)
        {
            if (recByte == Msg_Head.START_BYTE)
            {
                this._tmrReceveTimeout.Stop();

                byte[] debData = this.recBuff.memStream.ToArray();
                this.ms_redundantData.Write(debData, 0, debData.Length);
                this.recBuff = new s_ReceivingBuffer(enRecBuffStatus.NUMB_OF_BYTES_WAITING);

                recBuff.memStream.WriteByte(recByte);
                recBuff.expectingBytes = 255;
                this._tmrReceveTimeout.Start();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Runs on the serial port's event thread. It consumes the bytes reported available when it
        /// begins, one per header state and in bulk for the data. It then decides the request
        /// state: finish a pending disconnect, keep waiting, or stop the timers when idle.
        /// </summary>
        private void COMPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            int receivedBytesCount = 0;

            // The lock covers the whole try/catch, so the receive timer cannot reset the buffer
            // partway through a frame.
            lock (recBuffLock)
            try
            {
                if (IsCOMportOpen())
                {
                    // A snapshot of the available bytes. Bytes that arrive later raise another
                    // DataReceived event.
                    receivedBytesCount = _COMport.BytesToRead;
                    if (receivedBytesCount > 0)
                    {
                        while (receivedBytesCount > 0)
                        {
                            byte recByte;

                            switch (this.recBuff.status)
                            {
                                #region STARTBYTE_WAITING

                                case enRecBuffStatus.STARTBYTE_WAITING:
                                    recByte = (byte)this._COMport.ReadByte();
                                    receivedBytesCount--;

                                    if (recByte == Msg_Head.START_BYTE)
                                    {
                                        recBuff.memStream.WriteByte(recByte);
                                        recBuff.status = enRecBuffStatus.NUMB_OF_BYTES_WAITING;
                                        // Recomputed from the current delay, so a delay set
                                        // through SetCOMport applies here. For example, 1000 gives
                                        // 500 ms.
                                        _tmrReceveTimeout.Interval = _iResponseDelay >> 1;
                                        _tmrReceveTimeout.Start();
                                    }
                                    else
                                    {
                                        this.ms_redundantData.WriteByte(recByte);
                                    }
                                    break;
                                #endregion
                                #region NUMB_OF_BYTES_WAITING

                                case enRecBuffStatus.NUMB_OF_BYTES_WAITING:
                                    recByte = (byte)this._COMport.ReadByte();
                                    receivedBytesCount--;
                                    if (!CheckForStartByte(recByte))
                                    {
                                        // The length counts the whole frame. Start and length are
                                        // already in, hence minus 2. For length 12, expectingBytes
                                        // is 10; the five checked header fields take it to 5, read
                                        // in READING_DATA, and the last of those is the checksum.
                                        // The minimum accepted length, 8, leaves exactly the
                                        // checksum byte.
                                        if (recByte > 7)
                                        {
                                            recBuff.memStream.WriteByte(recByte);
                                            recBuff.expectingBytes = (byte)(recByte - 2);
                                            recBuff.status = enRecBuffStatus.ADDRESS_VAITING;
                                        }
                                        else
                                        {
                                            // A length too small for a frame. Both the start byte
                                            // and this byte become redundant data and the parser
                                            // waits for a new start byte.
                                            recBuff = new s_ReceivingBuffer(enRecBuffStatus.STARTBYTE_WAITING);
                                            ms_redundantData.WriteByte(Msg_Head.START_BYTE);
                                            ms_redundantData.WriteByte(recByte);
                                            _tmrReceveTimeout.Stop();
                                        }
                                    }
                                    break;

                                #endregion
                                #region ADDRESS_VAITING

                                case enRecBuffStatus.ADDRESS_VAITING:
                                    recByte = (byte)this._COMport.ReadByte();
                                    receivedBytesCount--;

                                    if (!CheckForStartByte(recByte))
                                    {
                                        // Only address 0 is accepted. Any other value discards the
                                        // partial frame together with this byte.
                                        if (recByte == 0)
                                        {
                                            recBuff.memStream.WriteByte(recByte);
                                            recBuff.status = enRecBuffStatus.SENDER_ID_WAITING;

                                            recBuff.expectingBytes -= 1;
                                        }
                                        else  //if(broadcast address is invalid)
                                        {
                                            _tmrReceveTimeout.Stop();

                                            byte[] debData = this.recBuff.memStream.ToArray();
                                            this.ms_redundantData.Write(debData, 0, debData.Length);
                                            this.recBuff = new s_ReceivingBuffer(enRecBuffStatus.STARTBYTE_WAITING);
                                            ms_redundantData.WriteByte(recByte);
                                        }
                                    }
                                    break;
                                #endregion
                                #region SENDER_ID_WAITING

                                case enRecBuffStatus.SENDER_ID_WAITING:
                                    recByte = (byte)this._COMport.ReadByte();
                                    receivedBytesCount--;
                                    if (!CheckForStartByte(recByte))
                                    {
                                        // The sender id is taken without a check.
                                        recBuff.memStream.WriteByte(recByte);
                                        recBuff.expectingBytes -= 1;
                                        recBuff.status = enRecBuffStatus.STATUS_WAITING;
                                    }
                                    break;
                                #endregion
                                #region STATUS_WAITING

                                case enRecBuffStatus.STATUS_WAITING:
                                    recByte = (byte)this._COMport.ReadByte();
                                    receivedBytesCount--;
                                    if (!CheckForStartByte(recByte))
                                    {
                                        // Status values above STATUS_ERROR discard the frame.
                                        // STATUS_ERROR itself passes here and is handled after the
                                        // frame is complete.
                                        if (recByte <= Msg_Head.STATUS_ERROR)
                                        {
                                            recBuff.memStream.WriteByte(recByte);
                                            recBuff.expectingBytes -= 1;
                                            recBuff.status = enRecBuffStatus.FRAME_CONTROL_WAITING;
                                        }
                                        else
                                        {
                                            _tmrReceveTimeout.Stop();

                                            byte[] debData = this.recBuff.memStream.ToArray();
                                            this.ms_redundantData.Write(debData, 0, debData.Length);
                                            this.recBuff = new s_ReceivingBuffer(enRecBuffStatus.STARTBYTE_WAITING);
                                            ms_redundantData.WriteByte(recByte);
                                        }
                                    }
                                    break;
                                #endregion
                                #region FRAME_CONTROL_WAITING

                                case enRecBuffStatus.FRAME_CONTROL_WAITING:
                                    recByte = (byte)this._COMport.ReadByte();
                                    receivedBytesCount--;
                                    if (!CheckForStartByte(recByte))
                                    {
                                        // Only the single FRAME_CONTROL value is accepted.
                                        if (recByte == Msg_Head.FRAME_CONTROL)
                                        {
                                            recBuff.memStream.WriteByte(recByte);
                                            recBuff.status = enRecBuffStatus.FUNCTION_WAITING;

                                            recBuff.expectingBytes -= 1;
                                        }
                                        else
                                        {
                                            _tmrReceveTimeout.Stop();

                                            byte[] debData = this.recBuff.memStream.ToArray();
                                            this.ms_redundantData.Write(debData, 0, debData.Length);
                                            this.recBuff = new s_ReceivingBuffer(enRecBuffStatus.STARTBYTE_WAITING);
                                            ms_redundantData.WriteByte(recByte);
                                        }
                                    }
                                    break;
                                #endregion
                                #region FUNCTION_WAITING

                                case enRecBuffStatus.FUNCTION_WAITING:
                                    recByte = (byte)this._COMport.ReadByte();
                                    receivedBytesCount--;
                                    if (!CheckForStartByte(recByte))
                                    {
                                        // Any function byte is accepted here. It is matched
                                        // against the request's responseFunction once the frame is
                                        // complete.
                                        recBuff.memStream.WriteByte(recByte);
                                        recBuff.expectingBytes -= 1;
                                        recBuff.status = enRecBuffStatus.READING_DATA;
                                    }
                                    break;
                                #endregion
                                #region READING_DATA

                                case enRecBuffStatus.READING_DATA:
                                    byte[] buff;
                                    // If the rest of the frame is already available it is read in
                                    // one call and the frame is processed. Otherwise the available
                                    // bytes are stored and the frame continues on the next
                                    // DataReceived event, still guarded by the receive timer.
                                    if (receivedBytesCount >= recBuff.expectingBytes)
                                    {
                                        _tmrReceveTimeout.Stop();
                                        buff = new byte[recBuff.expectingBytes];
                                        _COMport.Read(buff, 0, buff.Length);
                                        this.recBuff.memStream.Write(buff, 0, buff.Length);
                                        receivedBytesCount -= recBuff.expectingBytes;
                                        // Discarded bytes are reported before the frame, and the
                                        // stream is replaced so each report covers only the bytes
                                        // since the last complete frame.
                                        if (ms_redundantData.Length > 0)
                                        {
                                            if (this.OnDebugEvent != null)
                                                this.OnDebugEvent(COM_Globals.enDebugEvents.REDUNDANT_DATA_RECEIVED, ms_redundantData.ToArray());

                                            this.ms_redundantData = new MemoryStream();
                                        }

                                        // A frame equal in length and every byte to the request
                                        // just sent is treated as our own transmission coming
                                        // back. It is skipped without a checksum or callback, and
                                        // the request keeps waiting for the real reply.
                                        bool isEcho = false;

                                        byte[] received = recBuff.memStream.ToArray();

                                        if (sendRequest != null && received.Length == sendRequest.sendBytes[Msg_Head.NUMBER_OF_BYTES_PLACE])
                                        {
                                            isEcho = true;
                                            for (int i = 0; i < received.Length; i++)
                                            {
                                                if (received[i] != sendRequest.sendBytes[i])
                                                {
                                                    isEcho = false;
                                                    break;
                                                }
                                            }
                                        }

                                        if (!isEcho)
                                        {
                                            // A STATUS_ERROR reply is only traced. The request
                                            // stays active and its timer keeps running, so the
                                            // timeout handler retries it.
                                            if (received[Msg_Head.STATUS_PLACE] == Msg_Head.STATUS_ERROR)
                                            {
                                                if (this.OnDebugEvent != null)
                                                    this.OnDebugEvent(COM_Globals.enDebugEvents.STATUS_ERROR, received);
                                            }
                                            else
                                            {
                                                // The checksum is the sum of every byte except the
                                                // last, modulo 256. For example, bytes 10, 20 and
                                                // 250 sum to 280, and 280 % 256 = 24 must equal the
                                                // final byte.
                                                int checkSum = 0;
                                                for (int i = 0; i < received.Length - 1; i++)
                                                {
                                                    checkSum += received[i];
                                                }

                                                checkSum = checkSum % 256;

                                                if (checkSum == received[received.Length - 1])
                                                {
                                                    // A good checksum also clears the checksum-error
                                                    // count, so only consecutive bad frames can close
                                                    // the port.
                                                    if (cntDebugWr > INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT)
                                                    {
                                                        cntDebugWr = 0;
                                                    }
                                                    cntDebugWr++;
                                                    this.cntBrokenResponse = 0;

                                                    if (sendRequest != null)
                                                    {
                                                        // A valid frame completes the request only if its
                                                        // function byte equals the expected
                                                        // responseFunction. Otherwise it is traced as
                                                        // unexpected and the request keeps waiting.
                                                        if (sendRequest.responseFunction == received[Msg_Head.FUNCTION_PLACE])
                                                        {
                                                            _tmrResponseTimeout.Stop();
                                                            if (this.sendRequest.Response_Callback != null)
                                                                this.sendRequest.Response_Callback(COM_Globals.enResponseEvent.RESPONSE_COMPLETED, received, String.Empty, this.sendRequest.state);

                                                            this.sendRequest = null; //response completed

                                                            if (this.OnDebugEvent != null)
                                                                this.OnDebugEvent(COM_Globals.enDebugEvents.RESPONSE_MESSAGE_RECEIVED, received);
                                                        }
                                                        else
                                                        {
                                                            if (this.OnDebugEvent != null)
                                                                this.OnDebugEvent(COM_Globals.enDebugEvents.UNEXPECTED_MESSAGE_RECEIVED, received);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.OnDebugEvent != null)
                                                            this.OnDebugEvent(COM_Globals.enDebugEvents.UNEXPECTED_MESSAGE_RECEIVED, received);
                                                    }

                                                    // The reset has to happen here because this break
                                                    // leaves the switch and skips the reset after the
                                                    // checksum block. The while loop continues with any
                                                    // remaining bytes.
                                                    this.recBuff = new s_ReceivingBuffer(enRecBuffStatus.STARTBYTE_WAITING);

                                                    break;
                                                }
                                                else  //-----CRC error------//
                                                {
                                                    // The request stays active, so it is retried on
                                                    // timeout. The count feeds the broken-communication
                                                    // check in the timeout handler.
                                                    this.cntBrokenResponse++;
                                                    if (this.OnDebugEvent != null)
                                                        this.OnDebugEvent(COM_Globals.enDebugEvents.CRC_ERROR, received);

                                                }
                                            }
                                        }


                                        // Reached for echoes, STATUS_ERROR frames and checksum
                                        // errors; each of them resets the parser for the next
                                        // frame.
                                        this.recBuff = new s_ReceivingBuffer(enRecBuffStatus.STARTBYTE_WAITING);
                                    }
                                    else
                                    {
                                        // Partial data: for example, with 5 bytes needed and 3
                                        // available, all 3 are stored, expectingBytes becomes 2
                                        // and the count becomes 0, which ends the loop.
                                        buff = new byte[receivedBytesCount];
                                        _COMport.Read(buff, 0, buff.Length);
                                        this.recBuff.memStream.Write(buff, 0, buff.Length);
                                        recBuff.expectingBytes -= (byte)receivedBytesCount;
                                        receivedBytesCount = 0;
                                    }
                                    break;
                                #endregion
                            }
                        }

                        // After the available bytes are consumed, a pending disconnect is finished
                        // here. It mirrors the timeout handler's branch.
                        if (this.disconnectRequest)
                        {
                            this.CloseCOMport();
                            if (this.sendRequest != null && this.sendRequest.Response_Callback != null)
                                this.sendRequest.Response_Callback(COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT, null, String.Empty, this.sendRequest.state);

                            this.disconnectRequest = false;
                            if (this.OnDisconnectEvent != null)
                            {
                                this.OnDisconnectEvent(COM_Globals.enDisconnectResponseEvent.DISCONNECT_SUCCESSFUL);
                                this.OnDisconnectEvent = null;
                            }
                            this.sendRequest = null;

                            if (this.OnDebugEvent != null)
                                this.OnDebugEvent(COM_Globals.enDebugEvents.COM_PORT_CLOSED, null);

                            if (this.OnCOMportClosed != null)
                                this.OnCOMportClosed();
                        }
                        else if (this.sendRequest != null)
                        {
                            this.sendReceiveStatus = enSendRecStatus.WAIT_RECEIVE;  //set to wait response if invalid response is received
                        }
                        else
                        {
                            // No active request remains, so neither timer should fire.
                            this._tmrReceveTimeout.Stop();
                            this._tmrResponseTimeout.Stop();
                        }
                    }
                }
            }
            catch (IOException ioe)
            {
                // IO errors are reported only to the active request's callback, not to
                // OnDisplayException.
                CancelRequestDueIOexception(ioe.Message);
                return;
            }
            catch (Exception ex)
            {
                CancelRequestDueException(ex.Message);
                if (this.OnDisplayException != null)
                    this.OnDisplayException(MODULE_NAME, ex);
            }
        }

        /// <summary>
        /// Closes the port if it is open. Only an IOException from Close is swallowed; any other
        /// exception reaches the caller.
        /// </summary>
        private void CloseCOMport()
        {
            try
            {
                if (_COMport.IsOpen)
                    _COMport.Close();
                else if (_baseStream != null)
                    GC.SuppressFinalize(_baseStream);
            }
            catch (IOException)
            { }
        }

        /// <summary>
        /// Only stores the values, without validating them. They take effect on the next
        /// OpenCOMport, where bad strings make the open fail. responseDelay is in milliseconds.
        /// </summary>
        public void SetCOMport(String portName, String baudRate, String dataBits, String parity, String stopBits, int responseDelay)
        {
            _portName = portName;
            _baudRate = baudRate;
            _dataBits = dataBits;
            _parity = parity;
            _stopBits = stopBits;
            _iResponseDelay = responseDelay;
        }
        /// <summary>
        /// Returns OpenPort's result: true when the port opened with the current settings.
        /// </summary>
        public bool OpenCOMport()
        {
            if (OpenPort()) return true; 
            else return false;
        }
        /// <summary>
        /// Polled by every path, including the polling thread every 10 ms. An IOException while
        /// checking counts as closed.
        /// </summary>
        public bool IsCOMportOpen()
        {
            try
            {
                if (_COMport.IsOpen)
                    return true;
                else
                {
                    if (_baseStream != null)
                        GC.SuppressFinalize(_baseStream);
                    return false;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// A port that is already closed reports ALREADY_DISCONNECTED, and a second call while one
        /// is pending reports DISCONNECT_FAILED. With INACTIVE traffic the port closes at once and
        /// the callback runs on the caller's thread. Otherwise the callback is stored and runs
        /// later on the thread that performs the close.
        /// </summary>
        public void ExecuteDisconnect(DisconnectEventDelegate DisconnectEvent_Dlg)
        {

            if (!this.disconnectRequest)
            {
                if (this.IsCOMportOpen())
                {
                    if (this.sendReceiveStatus == enSendRecStatus.INACTIVE)
                    {
                        this.sendReceiveStatus = enSendRecStatus.INACTIVE;
                        this.CloseCOMport();
                        if (this.sendRequest != null)
                        {
                            if (this.sendRequest.Response_Callback != null)
                                this.sendRequest.Response_Callback(COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT, null, String.Empty, this.sendRequest.state);
                            this.sendRequest = null;
                        }
                        if (DisconnectEvent_Dlg != null)
                            DisconnectEvent_Dlg(COM_Globals.enDisconnectResponseEvent.DISCONNECT_SUCCESSFUL);

                        if (this.OnDebugEvent != null)
                            this.OnDebugEvent(COM_Globals.enDebugEvents.COM_PORT_CLOSED, null);

                        if (this.OnCOMportClosed != null)
                            this.OnCOMportClosed();
                    }
                    else
                    {
                        // Deferred: the polling thread, the timeout handler or the receive handler
                        // completes the close once it sees the flag.
                        this.OnDisconnectEvent = DisconnectEvent_Dlg;
                        this.disconnectRequest = true;

                    }
                }
                else
                {
                    if (DisconnectEvent_Dlg != null)
                        DisconnectEvent_Dlg(COM_Globals.enDisconnectResponseEvent.ALREADY_DISCONNECTED);
                }
            }
            else
            {
                if (DisconnectEvent_Dlg != null)
                    DisconnectEvent_Dlg(COM_Globals.enDisconnectResponseEvent.DISCONNECT_FAILED);
            }
        }

        /// <summary>
        /// Runs every 10 ms on its own thread. While the port is open and idle, it either finishes
        /// a pending disconnect or sends the next queued request. While the port is closed, it
        /// finishes any pending disconnect and cancels the active and queued requests.
        /// </summary>
        private void CheckInputSendRequestBuffer()
        {
            while (this.inputSendRequestIndexesList != null)
            {
                if (IsCOMportOpen())
                {
                    if (sendRequest == null)
                    {
                        // A pending disconnect is applied only between requests. Every queued
                        // request gets REQUEST_CANCELLED_FOR_DISCONNECT in arrival order, and then
                        // the stored disconnect callback runs once.
                        if (this.disconnectRequest)
                        {
                            this.CloseCOMport();
                            lock (inputSendRequestLock)
                            {
                                while ((this.inputSendRequestIndexesList != null) && (this.inputSendRequestIndexesList.Count > 0))
                                {
                                    int index = this.inputSendRequestIndexesList[0];
                                    COMinputSendRequest inputSendRequest = this.inputSendRequestBuffer[index];
                                    this.inputSendRequestBuffer[index] = null;
                                    this.inputSendRequestIndexesList.RemoveAt(0);
                                    if (inputSendRequest != null)
                                        if (inputSendRequest.Response_Callback != null)
                                            inputSendRequest.Response_Callback(COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT, null, String.Empty, inputSendRequest.state);
                                }
                            }
                            this.disconnectRequest = false;
                            if (this.OnDisconnectEvent != null)
                            {
                                this.OnDisconnectEvent(COM_Globals.enDisconnectResponseEvent.DISCONNECT_SUCCESSFUL);
                                this.OnDisconnectEvent = null;
                            }

                            this.sendReceiveStatus = enSendRecStatus.INACTIVE;
                            if (this.OnDebugEvent != null)
                                this.OnDebugEvent(COM_Globals.enDebugEvents.COM_PORT_CLOSED, null);

                            if (this.OnCOMportClosed != null)
                                this.OnCOMportClosed();
                        }
                        else if (this.inputSendRequestIndexesList?.Count > 0)
                        {
                            COMinputSendRequest command;
                            lock (inputSendRequestLock)
                            {
                                if (this.inputSendRequestIndexesList == null) continue;  // let go by DisposeAll
                                command = this.inputSendRequestBuffer[this.inputSendRequestIndexesList[0]];
                                this.inputSendRequestBuffer[this.inputSendRequestIndexesList[0]] = null;
                                this.inputSendRequestIndexesList.RemoveAt(0);
                            }
                            if (command != null)
                            {
                                // Becoming the active request blocks further dequeues until
                                // sendRequest is cleared by a reply, a final timeout, a
                                // cancellation or a fire-and-forget send.
                                this.sendRequest = new COMsendRequest(command.sendBytes, command.Response_Callback, command.state);
                                this.sendReceiveStatus = enSendRecStatus.SENDING;
                                this._SendData_Start();
                            }
                        }
                    }
                }
                else
                {
                    // Port closed, for example by the timeout handler or an external failure. A
                    // pending disconnect counts as done; the active request and then every queued
                    // one get REQUEST_CANCELLED_FOR_DISCONNECT.
                    if (this.disconnectRequest)
                    {
                        this.disconnectRequest = false;
                        if (this.OnDisconnectEvent != null)
                        {
                            this.OnDisconnectEvent(COM_Globals.enDisconnectResponseEvent.DISCONNECT_SUCCESSFUL);
                            this.OnDisconnectEvent = null;
                        }
                    }

                    // Closed events are raised here only when there was an active request, so a
                    // port that stays closed does not raise them every 10 ms.
                    if (this.sendRequest != null)
                    {
                        this._tmrResponseTimeout.Stop();
                        this.cntRetry = 0;
                        if (this.sendRequest.Response_Callback != null)
                            this.sendRequest.Response_Callback(COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT, null, String.Empty, this.sendRequest.state);
                        this.sendRequest = null;
                        this.sendReceiveStatus = enSendRecStatus.INACTIVE;

                        if (this.OnDebugEvent != null)
                            this.OnDebugEvent(COM_Globals.enDebugEvents.COM_PORT_CLOSED, null);

                        if (this.OnCOMportClosed != null)
                            this.OnCOMportClosed();

                    }
                    else
                        this.sendReceiveStatus = enSendRecStatus.INACTIVE;

                    lock (inputSendRequestLock)
                    {
                        while (this.inputSendRequestIndexesList != null && this.inputSendRequestIndexesList.Count > 0)
                        {
                            int index = this.inputSendRequestIndexesList[0];
                            COMinputSendRequest inputSendRequest = this.inputSendRequestBuffer[index];
                            this.inputSendRequestBuffer[index] = null;
                            this.inputSendRequestIndexesList.RemoveAt(0);
                            if (inputSendRequest != null)
                                if (inputSendRequest.Response_Callback != null)
                                    inputSendRequest.Response_Callback(COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT, null, String.Empty, inputSendRequest.state);
                        }
                    }
                }
                // This pause sets the pacing. A queued request can wait up to about 10 ms after
                // the previous one is cleared.
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Puts the request in the lowest free slot and appends that index to the order list, so
        /// arrival order survives reused slots. For example, with slots 0, 1 and 2 filled and 0
        /// sent, a new request takes slot 0 but the list is [1, 2, 0]. Returns false when all ten
        /// slots are taken.
        /// </summary>
        private bool SaveInputSendRequest(COMinputSendRequest inputSendRequest)
        {
            lock (inputSendRequestLock)
            {
                int saveIndex = -1;

                for (int i = 0; i < INPUT_SEND_REQUEST_BUFFER_MAX_LENGHT; i++)
                {
                    if (this.inputSendRequestBuffer[i] == null)
                    {
                        saveIndex = i;
                        break;
                    }
                }
                if (saveIndex >= 0)
                {
                    this.inputSendRequestBuffer[saveIndex] = inputSendRequest;
                    this.inputSendRequestIndexesList.Add(saveIndex);
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Never blocks on the port. Null sendBytes or callback throws; rejections call the
        /// callback at once on the caller's thread; accepted requests are answered later from the
        /// timer, receive or polling threads.
        /// </summary>
        public void SendReceive(byte[] sendBytes, ResponseCallbackDelegate Response_Callback, Object state)
        {
            if ((sendBytes == null) || (Response_Callback == null))
                throw new NullArgumentException("SendReceive");

            if (this.IsCOMportOpen())
            {
                // A pending disconnect rejects new work with its own event,
                // REQUEST_CANCELLED_FOR_DISCONNECT_REQUEST, distinct from the closed-port
                // cancellation.
                if (this.disconnectRequest)
                {
                    if (Response_Callback != null)
                        Response_Callback(COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT_REQUEST, null, String.Empty, state);

                    return;
                }

                COMinputSendRequest inputCommand = new COMinputSendRequest(sendBytes, Response_Callback, state);

                if (!this.SaveInputSendRequest(inputCommand))
                {
                    // All ten slots are in use; the request is refused rather than waiting for a
                    // slot.
                    Response_Callback(COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER, null, String.Empty, state);
                    return;
                }
            }
            else
            {
                // The port is closed: the request is refused and the closed events are raised
                // again.
                if (Response_Callback != null)
                {
                    Response_Callback(COM_Globals.enResponseEvent.REQUEST_CANCELLED_FOR_DISCONNECT, null, String.Empty, state);

                    if (this.OnDebugEvent != null)
                        this.OnDebugEvent(COM_Globals.enDebugEvents.COM_PORT_CLOSED, null);

                    if (this.OnCOMportClosed != null)
                        this.OnCOMportClosed();
                }
            }
        }
    }
}
