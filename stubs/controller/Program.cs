// Controller stand-in: a plain stand-in for the power-system controller, which is a device and can't be had here.
// It keeps 16 config arrays of 128 bytes, checks the password, grants the exclusive connection to one client at a
// time and serves SD-card files from a folder. It speaks the module messages (FF LL ADDR SENDER STATUS 01 FUNC data
// PARITY) with the TCP head on 127.0.0.1, and without it on a serial or USB device path named on its command line.
//   controller [--port 9000] [--password 1234] [--type 20] [--name "Stand-in site"] [--files DIR] [--com PATH] [--usb PATH]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace controller
{
    class Controller
    {
        static string password = "1234";
        static string siteName = "Stand-in site";
        static string filesDir = ".";
        static byte systemType = 20;
        static readonly byte address = 1;
        static readonly int serialNumber = 4711;
        static readonly byte[][] arrays = new byte[16][];
        static readonly object stateLock = new object();
        static object exclusiveOwner;
        static string currentFile = string.Empty;

        static void Main(string[] args)
        {
            int port = 9000;
            string[] devicePaths = new string[2];
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--password": password = args[i + 1]; break;
                    case "--type": systemType = byte.Parse(args[i + 1]); break;
                    case "--name": siteName = args[i + 1]; break;
                    case "--files": filesDir = args[i + 1]; break;
                    case "--com": devicePaths[0] = args[i + 1]; break;
                    case "--usb": devicePaths[1] = args[i + 1]; break;
                }
            }
            MakeArrays();
            foreach (string path in devicePaths)
                if (path != null) StartDevice(path);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Controller stand-in '{0}' (type {1}) listening on 127.0.0.1:{2}", siteName, systemType, port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => ServeTcp(client)) { IsBackground = true }.Start();
            }
        }

        // Limits, flags, long limits, external alarm texts, node config and programmable texts, 128 bytes an array
        static void MakeArrays()
        {
            for (int n = 0; n < 16; n++)
            {
                byte[] a = arrays[n] = new byte[128];
                for (int k = 0; k < 128; k++)
                {
                    if (n < 4) a[k] = (k % 2 == 0) ? (byte)0 : (byte)(n * 64 + k / 2);          // limit = its index
                    else if (n < 8) a[k] = (byte)(((n - 4) * 128 + k) % 200);                   // flags
                    else if (n < 10) a[k] = (k % 4 == 2) ? (byte)((n - 8) * 32 + k / 4) : (byte)0; // long limit = index * 256
                    else if (n < 12 || n >= 14) a[k] = (byte)((n < 12 ? "EXT ALARM " : "PROG TEXT ") + ((n % 2) * 8 + k / 16)).PadRight(16)[k % 16];
                    else a[k] = (byte)(k + n);                                                  // node config
                }
            }
            arrays[6][296 - 256] = systemType;
            Buffer.BlockCopy(BigEndian(serialNumber), 0, arrays[8], 4 * 4, 4);
        }

        static void ServeTcp(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            try
            {
                SendTcp(stream, "ID", Encoding.ASCII.GetBytes(siteName));
                byte[] head = new byte[10];
                while (true)
                {
                    stream.ReadExactly(head, 0, head.Length);
                    byte[] body = new byte[((head[1] << 8) | head[2]) - 10];
                    stream.ReadExactly(body, 0, body.Length);
                    switch (Encoding.ASCII.GetString(head, 3, 2))
                    {
                        case "CL":
                            SendTcp(stream, "CL", Encoding.ASCII.GetBytes("1^").Concat(new byte[] { address, systemType })
                                .Concat(Encoding.ASCII.GetBytes(siteName + "^")).ToArray());
                            break;
                        case "SW":
                            byte[] reply = Answer(body);
                            if (reply != null) SendTcp(stream, "SW", reply);
                            break;
                        case "CN":
                            bool granted;
                            lock (stateLock)
                            {
                                granted = (exclusiveOwner == null) || (exclusiveOwner == client);
                                if (granted) exclusiveOwner = client;
                            }
                            if (granted) SendTcp(stream, "CN", body);
                            else SendTcp(stream, "ER", Encoding.ASCII.GetBytes("Exclusive connection is held by another client"));
                            break;
                        case "DC":
                            Release(client);
                            SendTcp(stream, "DC", new byte[0]);
                            break;
                        case "AA":
                            SendTcp(stream, "AA", new byte[0]);
                            break;
                    }
                }
            }
            catch (Exception)
            {// the client closed the connection
            }
            finally
            {
                Release(client);
                client.Close();
            }
        }

        static void Release(TcpClient client)
        {
            lock (stateLock)
            {
                if (exclusiveOwner == client) exclusiveOwner = null;
            }
        }

        static void SendTcp(Stream stream, string messageID, byte[] body)
        {
            byte[] frame = new byte[10 + body.Length];
            frame[0] = 0xFE;
            frame[1] = (byte)(frame.Length >> 8);
            frame[2] = (byte)frame.Length;
            Encoding.ASCII.GetBytes(messageID + "00000").CopyTo(frame, 3);
            body.CopyTo(frame, 10);
            stream.Write(frame, 0, frame.Length);
        }

        // Serial port or USB device path: the same module messages, without the TCP head
        static void StartDevice(string path)
        {
            FileStream device = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
            new Thread(() =>
            {
                byte[] head = new byte[2];
                while (true)
                {
                    device.ReadExactly(head, 0, 1);
                    if (head[0] != 0xFF) continue;
                    device.ReadExactly(head, 1, 1);
                    if (head[1] < 8) continue;
                    byte[] request = new byte[head[1]];
                    head.CopyTo(request, 0);
                    device.ReadExactly(request, 2, request.Length - 2);
                    byte[] reply = Answer(request);
                    if (reply != null) device.Write(reply, 0, reply.Length);
                }
            }) { IsBackground = true }.Start();
        }

        // Answer one module message from the state, or null for a message that gets no answer
        static byte[] Answer(byte[] request)
        {
            if (request[request.Length - 1] != Parity(request)) return null;
            switch (request[6])
            {
                case 0:  // system data of module n
                    byte[] systemData = new byte[137];
                    lock (stateLock) Buffer.BlockCopy(arrays[0], 0, systemData, 0, 2);  // system voltage = limit 0
                    systemData[32] = 25;          // temperature
                    systemData[43] = request[7];  // module number
                    return Module(0, 0, systemData);
                case 9:  // password check
                    return Module(9, 0, new byte[] { (byte)(PasswordOK(request) ? 1 : 0) });
                case 11: // system information, answered by function 13
                    byte[] info = new byte[100];
                    Encoding.ASCII.GetBytes(siteName.Length > 29 ? siteName.Substring(0, 29) : siteName).CopyTo(info, 0);
                    info[70] = systemType;
                    BigEndian(serialNumber).CopyTo(info, 74);
                    Encoding.ASCII.GetBytes("P" + systemType.ToString("00")).CopyTo(info, 90);
                    return Module(13, 0, info);
                case 18: // read config array n
                    if (request[7] > 15) return Module(18, 2, new byte[0]);
                    lock (stateLock) return Module(18, 0, new byte[] { request[7] }.Concat(arrays[request[7]]).ToArray());
                case 19: // write config array n
                    if (!PasswordOK(request) || (request[11] > 15) || (request.Length != 141)) return Module(19, 2, new byte[0]);
                    lock (stateLock) Buffer.BlockCopy(request, 12, arrays[request[11]], 0, 128);
                    return Module(19, 0, new byte[0]);
                case 60:
                    return FileBlock(request);
            }
            return null;
        }

        static bool PasswordOK(byte[] request)
        {
            return Encoding.ASCII.GetString(request, 7, 4) == password;
        }

        // SD-card file block, 128 bytes from the offset; new layout: operation, offset, reserved [, name];
        // old layout: [name,] offset
        static byte[] FileBlock(byte[] request)
        {
            bool old = (request[1] == 12) || (request[1] == 24);
            bool named = (request[1] == 24) || (request[1] == 26);
            if (named) currentFile = Path.GetFileName(Encoding.ASCII.GetString(request, old ? 7 : 13, 12).TrimEnd('\0', ' '));
            int offset = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(request, old ? (named ? 19 : 7) : 8));
            string path = Path.Combine(filesDir, currentFile);
            byte errorCode = 1;
            byte[] all = new byte[0];
            if ((currentFile != string.Empty) && File.Exists(path))
            {
                errorCode = 0;
                all = File.ReadAllBytes(path);
            }
            byte[] block = all.Skip(offset).Take(128).ToArray();
            byte[] data = old ? BigEndian(offset).Concat(BigEndian(all.Length)).Concat(new byte[] { errorCode }).Concat(block).ToArray()
                              : new byte[] { errorCode }.Concat(BigEndian(offset)).Concat(new byte[] { 0 }).Concat(block).ToArray();
            return Module(60, 0, data);
        }

        static byte[] Module(byte function, byte status, byte[] data)
        {
            byte[] message = new byte[8 + data.Length];
            message[0] = 0xFF;
            message[1] = (byte)message.Length;
            message[2] = 0;        // replies carry address 0
            message[3] = address;  // sender
            message[4] = status;
            message[5] = 1;
            message[6] = function;
            data.CopyTo(message, 7);
            message[message.Length - 1] = Parity(message);
            return message;
        }

        static byte Parity(byte[] message)
        {
            int sum = 0;
            for (int i = 0; i < message[1] - 1; i++) sum += message[i];
            return (byte)(sum % 256);
        }

        static byte[] BigEndian(int value)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
        }
    }
}
