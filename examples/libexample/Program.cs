// Example of the rensalix library: connects to a controller over TCP, a serial port or USB HID, checks the
// password and prints the system information, config array 0 and the first block of an SD-card file.
//   libexample tcp 127.0.0.1:9000 PASSWORD [FILE] | com PATH PASSWORD [FILE] | usb PATH PASSWORD [FILE]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using rensalix;

namespace libexample
{
    class Program
    {
        /// <summary>
        /// Carries each final reply from a library callback thread to Main. Each ask adds one item
        /// and takes one, so requests run one at a time and replies pair with them in order.
        /// </summary>
        static readonly BlockingCollection<object> replies = new BlockingCollection<object>();

        static int Main(string[] args)
        {
            // With fewer than 3 arguments there is no password, and the switch below falls to the
            // usage text.
            string password = (args.Length > 2) ? args[2] : null;
            string fileName = (args.Length > 3) ? args[3] : "LOG.TXT";
            byte address = 1;
            // ask blocks on replies.Take until the callback delivers the response data, or the
            // error report when there is no data. Its result must be cast to the type that
            // function answers with.
            Func<byte, object, object> ask;  // sends function with its load data, returns the response data
            Action close;

            switch ((args.Length > 2) ? args[0] : null)
            {
                case "tcp":
                    LibTimer libTimer = new LibTimer();
                    TCP_IP_Port_Manager tcpIPportManager = new TCP_IP_Port_Manager(1, libTimer);
                    close = () => { tcpIPportManager.DisposeAll(); libTimer.DisposeAll(); };
                    // The connect callback skips RESPONSE_DELAY reports and hands the result,
                    // connection list and error report to Main as one array, which Take waits for.
                    new TCP_Connect_Manager(tcpIPportManager).ConnectRemote(args[1], password, TCP_Connect_Manager.enConnectActions.ESTABLISH_NORMAL_CONNECTION,
                        (result, remoteKey, connectList, errorReport) => { if (result != TCP_Connect_Manager.enConnectionResults.RESPONSE_DELAY) replies.Add(new object[] { result, connectList, errorReport }); },
                        new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp));
                    object[] connected = (object[])replies.Take();
                    if ((TCP_Connect_Manager.enConnectionResults)connected[0] != TCP_Connect_Manager.enConnectionResults.ESTABLISH_NORMAL_CONNECTION_COMPLETE)
                    {
                        Console.WriteLine("Connection failed: {0} {1}", connected[0], connected[2]);
                        close();
                        return 1;
                    }
                    // The address for all later messages comes from the first entry of the
                    // connection list, while the serial and USB paths keep address 1.
                    address = ((List<TCP_Response_CL.s_TCP_ConnectInfo>)connected[1])[0].address;
                    TCP_SendReceive_Manager tcpSendReceiveManager = new TCP_SendReceive_Manager(tcpIPportManager);
                    ask = (function, loadData) =>
                    {
                        tcpSendReceiveManager.SendSWmessage(args[1], address, function, loadData, (responseState, errorReport) =>
                        {
                            if (responseState.responseEvent != TCP_Globals.enResponseEvents.RESPONSE_DELAY) replies.Add(responseState.responseData ?? errorReport);
                        });
                        return replies.Take();
                    };
                    break;

                case "com":
                    COM_Port_Manager comPortManager = new COM_Port_Manager();
                    // The port settings are 38400 baud, 8 data bits, no parity and one stop bit.
                    comPortManager.SetCOMport(args[1], "38400", "8", "None", "One", 1000);
                    // Closing waits on replies for the disconnect result before disposing, so the
                    // port is shut before the process ends.
                    close = () => { comPortManager.ExecuteDisconnect(responseEvent => replies.Add(responseEvent)); replies.Take(); comPortManager.DisposeAll(); };
                    if (!comPortManager.OpenCOMport())
                    {
                        Console.WriteLine("Could not open {0}", args[1]);
                        close();
                        return 1;
                    }
                    COM_SendReceive_Manager comSendReceiveManager = new COM_SendReceive_Manager(comPortManager);
                    ask = (function, loadData) =>
                    {
                        comSendReceiveManager.SendSWmessage(address, function, loadData, (responseState, errorReport) =>
                        {
                            if (responseState.responseEvent != COM_Globals.enResponseEvent.RESPONSE_DELAY) replies.Add(responseState.responseData ?? errorReport);
                        });
                        return replies.Take();
                    };
                    break;

                case "usb":
                    USB_HID_Manager usbHidManager = new USB_HID_Manager(args[1]);
                    // No open check is needed here, because the USB_HID_Manager constructor opens
                    // the device as a FileStream and throws if it cannot.
                    close = () => usbHidManager.DisposeAll();
                    USB_HID_SendReceive_Manager usbSendReceiveManager = new USB_HID_SendReceive_Manager(usbHidManager);
                    ask = (function, loadData) =>
                    {
                        usbSendReceiveManager.SendSWmessage(address, function, loadData, (responseState, errorReport) =>
                        {
                            if (responseState.responseEvent != USB_Globals.enResponseEvent.RESPONSE_DELAY) replies.Add(responseState.responseData ?? errorReport);
                        });
                        return replies.Take();
                    };
                    break;

                default:
                    Console.WriteLine("Usage: libexample tcp IP:PORT|com PATH|usb PATH PASSWORD [FILE]");
                    return 2;
            }

            int exitCode = 0;
            // Function 9 sends the password. Any reply that is not a byte, such as an error
            // report, or a byte of 0 counts as refused.
            if (!(ask(9, password) is byte passwordOK) || (passwordOK == 0))
            {
                Console.WriteLine("Password refused");
                exitCode = 1;
            }
            else
            {
                // Each ask below expects its own function's answer: 11 gives system information,
                // 18 with array 0 gives that config array, and 60 gives a file block.
                PSS_SystemInformation info = (PSS_SystemInformation)ask(11, null);
                Console.WriteLine("System information: site '{0}', controller type {1}, PCS {2}, serial number {3}", info.systemName, info.systemType, info.PCSName, info.serialNumber);
                DataArray_Response dataArray = (DataArray_Response)ask(18, (byte)0);
                Console.WriteLine("Config array {0}: {1}", dataArray.startIndex, BitConverter.ToString(dataArray.data));
                FileBlockFromSDcard_Response fileBlock = (FileBlockFromSDcard_Response)ask(60, new FileBlockFromSDcard_Request(0, 0, fileName));
                // A null block prints as an empty string, so a missing file still shows its offset
                // and error code.
                Console.WriteLine("File {0} at {1}, error code {2}: {3}", fileName, fileBlock.fileDataOffset, fileBlock.fileIOErrorCode,
                    (fileBlock.blockDataBytes == null) ? string.Empty : BitConverter.ToString(fileBlock.blockDataBytes));
            }
            // close runs on every path past the switch, including a refused password, and releases
            // whichever transport was chosen.
            close();
            return exitCode;
        }
    }
}
