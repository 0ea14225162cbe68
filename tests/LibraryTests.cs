using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using rensalix;
using Xunit;

namespace PowCom.Tests
{
    public class LibraryTests
    {
        const string remoteKey = "127.0.0.1:9000";

        // The SW message set as every transport carries it: password, system information, data array write and read
        static void CheckSWmessages(Func<byte, object, object> ask)
        {
            Assert.Equal((byte)1, ask(9, "1234"));
            Assert.Equal((byte)0, ask(9, "1235"));
            PSS_SystemInformation info = (PSS_SystemInformation)ask(11, null);
            Assert.Equal("Stand-in site", info.systemName);
            Assert.Equal(20, info.systemType);
            Assert.Equal(4711, info.serialNumber);
            Assert.Equal("P20", info.PCSName);

            // The 128 bytes run down from 255 (i = 0) to 128 (i = 127), so a block that was
            // reversed, shifted or cut short would not compare equal.
            byte[] data = Enumerable.Range(0, 128).Select(i => (byte)(255 - i)).ToArray();
            // Function 19 writes the block at start index 13 and is answered with no data.
            // Function 18 then reads index 13 back, so this read depends on the write just before
            // it.
            Assert.Null(ask(19, new DataArray_Request("1234", 13, data)));
            DataArray_Response response = (DataArray_Response)ask(18, (byte)13);
            Assert.Equal(13, response.startIndex);
            Assert.Equal(data, response.data);

            Assert.Null(ask(4, null));  // a function with no request message is answered at once, with no data
        }

        // Connects with TCP_Connect_Manager; answers the result of the connect action
        static object[] Connect(TCP_IP_Port_Manager tcpIPportManager, string password, TCP_Connect_Manager.enConnectActions action)
        {
            // Index 0 of each entry holds the result, 1 the connect list and 2 the error report.
            BlockingCollection<object[]> results = new BlockingCollection<object[]>();
            // Each call makes a new connect manager and a new socket, so repeated connects share
            // only the port manager passed in.
            new TCP_Connect_Manager(tcpIPportManager).ConnectRemote(remoteKey, password, action,
                (result, key, connectList, errorReport) => results.Add(new object[] { result, connectList, errorReport }),
                new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp));
            return StandIn.Take(results);
        }

        [Fact]
        public void TcpManagersConnectAndCarryTheMessageSet()
        {
            // One timer serves every port manager this test makes, including the peer's and the
            // 300 short-lived ones below, so it is disposed last.
            LibTimer libTimer = new LibTimer();
            TCP_IP_Port_Manager tcpIPportManager = new TCP_IP_Port_Manager(1, libTimer);
            try
            {
                using (new StandIn())
                {
                    object[] list = Connect(tcpIPportManager, string.Empty, TCP_Connect_Manager.enConnectActions.GET_CONNECT_LIST);
                    Assert.Equal(TCP_Connect_Manager.enConnectionResults.GET_CONNECT_LIST_COMPLETE, list[0]);
                    TCP_Response_CL.s_TCP_ConnectInfo site = ((List<TCP_Response_CL.s_TCP_ConnectInfo>)list[1]).Single();
                    Assert.Equal(("Stand-in site", (byte)20, (byte)1), (site.systemName, site.systemType, site.address));

                    // The wrong password is refused first, and the right one then succeeds on the
                    // same port manager, so a refusal must leave the manager able to connect.
                    Assert.Equal(TCP_Connect_Manager.enConnectionResults.INVALID_PASSWORD, Connect(tcpIPportManager, "4321", TCP_Connect_Manager.enConnectActions.ESTABLISH_NORMAL_CONNECTION)[0]);
                    Assert.Equal(TCP_Connect_Manager.enConnectionResults.ESTABLISH_NORMAL_CONNECTION_COMPLETE, Connect(tcpIPportManager, "1234", TCP_Connect_Manager.enConnectActions.ESTABLISH_NORMAL_CONNECTION)[0]);

                    // The lambda waits for each reply before sending the next message, so every
                    // reply belongs to the request just sent.
                    TCP_SendReceive_Manager manager = new TCP_SendReceive_Manager(tcpIPportManager);
                    BlockingCollection<TCP_SendReceive_Manager.ResponseState> replies = new BlockingCollection<TCP_SendReceive_Manager.ResponseState>();
                    TCP_SendReceive_Manager.DataCollectionDelegate collect = (responseState, errorReport) => replies.Add(responseState);
                    CheckSWmessages((function, loadData) =>
                    {
                        manager.SendSWmessage(remoteKey, 1, function, loadData, collect);
                        return StandIn.Take(replies).responseData;
                    });

                    // requests from several threads at once are each answered
                    for (int round = 0; round < 10; round++)
                    {
                        // Each of 8 threads asks for data arrays 0 to 4, giving 40 requests in a
                        // round. Replies may come back in any order, so only their type is
                        // checked, and Take fails if any of the 40 is lost.
                        Parallel.For(0, 8, t => { for (byte k = 0; k < 5; k++) manager.GetDataArray(remoteKey, 1, k, collect); });
                        Assert.All(Enumerable.Range(0, 40).Select(k => StandIn.Take(replies)), reply => Assert.Equal(enResponseTypes.DATA_ARRAY_RESPONSE, reply.responseType));
                    }

                    BlockingCollection<object[]> finished = new BlockingCollection<object[]>();
                    // The true return only says the request was started; the result comes later
                    // through the callback.
                    Assert.True(new TCP_Connect_Manager(tcpIPportManager).FinalizeConnection(remoteKey, 1, "1234", TCP_Connect_Manager.enConnectActions.FINALIZE_EXCLUSIVE_CONNECTION,
                        (result, key, errorReport) => finished.Add(new object[] { result, errorReport })));
                    Assert.Equal(TCP_Connect_Manager.enConnectionResults.FINALIZE_EXCLUSIVE_CONNECTION_COMPLETE, StandIn.Take(finished)[0]);

                    manager.EstablishExclusiveConnection(remoteKey, 1, collect);
                    Assert.Equal("CN", StandIn.Take(replies).messageID);
                    manager.GetAreYouAlive(remoteKey, collect);
                    Assert.Equal("AA", StandIn.Take(replies).messageID);
                    manager.DisconnectRemoteSite(remoteKey, collect);
                    Assert.Equal("DC", StandIn.Take(replies).messageID);

                    // a send-alarms message with no alarm records
                    byte[] noAlarms = new TCP_RequestMsg("SA", "0^").GetBytes();
                    // Bytes built with the request class are fed to two response parsers. Both
                    // must give an empty list for a message with no records.
                    Assert.Empty(new TCP_ResponseMsg_Complex(noAlarms).sendAlarmsInfoList);
                    Assert.Empty(new TCP_Response_SA(noAlarms).sendAlarmsInfoList);

                    // a copy of a connect list, alarm list or error message keeps what it carries
                    TCP_ResponseMsg_Complex connectListCopy = new TCP_ResponseMsg_Complex(new TCP_RequestMsg("CL", "1^\u0001\u0014Stand-in site^").GetBytes()).GetCopy();
                    Assert.Equal(("Stand-in site", (byte)20, (byte)1), (connectListCopy.connectList.Single().systemName, connectListCopy.connectList.Single().systemType, connectListCopy.connectList.Single().address));
                    TCP_ResponseMsg_Complex alarmsCopy = new TCP_ResponseMsg_Complex(new TCP_RequestMsg("SA", "2^\u0001\u0000ABCDE\u0007\u0008\u0009^\u0002\u0000abcdexyz^").GetBytes()).GetCopy();
                    // The two records differ in length. The asserts check which field each
                    // record's last character lands in, so a parser that read both records with
                    // one layout would fail.
                    Assert.Equal(((byte)1, (byte)'E', (byte)9), (alarmsCopy.sendAlarmsInfoList[0].address, alarmsCopy.sendAlarmsInfoList[0].alarmData5, alarmsCopy.sendAlarmsInfoList[0].status3));
                    Assert.Equal(((byte)2, (byte)'z'), (alarmsCopy.sendAlarmsInfoList[1].address, alarmsCopy.sendAlarmsInfoList[1].status3));
                    TCP_Response_SA.s_TCP_SendAlarmsInfo hybridAlarm = new TCP_ResponseMsg_Complex(new TCP_RequestMsg("SA", "1^\u0003\u0000abcdefghijk^").GetBytes()).GetCopy().sendAlarmsInfoList.Single();
                    Assert.Equal(((byte)3, (byte)'h', (byte)'k'), (hybridAlarm.address, hybridAlarm.alarmData8, hybridAlarm.status3));
                    Assert.Equal("Exclusive connection is held", new TCP_ResponseMsg_Complex(new TCP_RequestMsg("ER", "Exclusive connection is held").GetBytes()).GetCopy().stringData);

                    // a peer's head whose length is shorter than a head is passed over as damaged data
                    TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
                    peer.Start();
                    TCP_IP_Port_Manager peerManager = new TCP_IP_Port_Manager(1, libTimer);
                    BlockingCollection<TCP_Connect_Manager.enConnectionResults> peerResults = new BlockingCollection<TCP_Connect_Manager.enConnectionResults>();
                    new TCP_Connect_Manager(peerManager).ConnectRemote(peer.LocalEndpoint.ToString(), string.Empty, TCP_Connect_Manager.enConnectActions.GET_CONNECT_LIST,
                        (result, key, connectList, errorReport) => peerResults.Add(result), new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp));
                    using (Socket accepted = peer.AcceptSocket())
                    {
                        // If the CL request never comes, the test fails after the timeout instead
                        // of hanging.
                        accepted.ReceiveTimeout = 20000;
                        // The first 10 bytes form a head whose two length bytes are 0. A
                        // well-formed ID message follows in the same send, and the connect must
                        // still go on to the CL request.
                        accepted.Send(new byte[] { 0xFE, 0, 0 }.Concat(Encoding.ASCII.GetBytes("ID00000")).Concat(new TCP_RequestMsg("ID", "Peer").GetBytes()).ToArray());
                        accepted.Receive(new byte[10]);  // the CL request
                        accepted.Send(new TCP_RequestMsg("CL", "1^\u0001\u0014Peer^").GetBytes());
                        Assert.Equal(TCP_Connect_Manager.enConnectionResults.GET_CONNECT_LIST_COMPLETE, StandIn.Take(peerResults));
                    }
                    peerManager.DisposeAll();
                    peer.Stop();

                    // a manager disposed right after its last reply lets its send worker end without a fault
                    for (int round = 0; round < 300; round++)
                    {
                        // Each of the 300 rounds builds a new port manager on the shared timer,
                        // connects and disposes it at once, which makes a fault at the end of the
                        // send worker likely to show.
                        TCP_IP_Port_Manager disposedManager = new TCP_IP_Port_Manager(1, libTimer);
                        Assert.Equal(TCP_Connect_Manager.enConnectionResults.ESTABLISH_NORMAL_CONNECTION_COMPLETE, Connect(disposedManager, "1234", TCP_Connect_Manager.enConnectActions.ESTABLISH_NORMAL_CONNECTION)[0]);
                        disposedManager.DisposeAll();
                    }
                }
            }
            finally
            {
                tcpIPportManager.DisposeAll();
                libTimer.DisposeAll();
            }
        }

        [Fact]
        public void TcpServesSDcardBlocksAndSystemData()
        {
            // The file's bytes are i*7 cut to a byte; for example, byte 40 is 280 mod 256 = 24. At
            // 300 bytes the file is not a multiple of the 128-byte block.
            string files = Directory.CreateTempSubdirectory().FullName;
            byte[] log = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(files, "LOG.BIN"), log);
            LibTimer libTimer = new LibTimer();
            TCP_IP_Port_Manager tcpIPportManager = new TCP_IP_Port_Manager(1, libTimer);
            try
            {
                using (new StandIn("--files", files))
                {
                    Assert.Equal(TCP_Connect_Manager.enConnectionResults.ESTABLISH_NORMAL_CONNECTION_COMPLETE, Connect(tcpIPportManager, "1234", TCP_Connect_Manager.enConnectActions.ESTABLISH_NORMAL_CONNECTION)[0]);
                    TCP_SendReceive_Manager manager = new TCP_SendReceive_Manager(tcpIPportManager);
                    BlockingCollection<TCP_SendReceive_Manager.ResponseState> replies = new BlockingCollection<TCP_SendReceive_Manager.ResponseState>();
                    TCP_SendReceive_Manager.DataCollectionDelegate collect = (responseState, errorReport) => replies.Add(responseState);

                    manager.GetFileBlockFromSDcard(remoteKey, 1, new FileBlockFromSDcard_Request(0, 0, "LOG.BIN"), collect);
                    TCP_SendReceive_Manager.ResponseState first = StandIn.Take(replies);
                    Assert.Equal(enResponseTypes.FILE_BLOCK_FROM_SD_CARD, first.responseType);
                    Assert.Equal(log.Take(128), ((FileBlockFromSDcard_Response)first.responseData).blockDataBytes);
                    // Offset 256 leaves 300 - 256 = 44 bytes, so this last block is short and must
                    // hold just those bytes.
                    manager.GetFileBlockFromSDcard(remoteKey, 1, new FileBlockFromSDcard_Request(0, 256), collect);  // the file named before
                    FileBlockFromSDcard_Response last = (FileBlockFromSDcard_Response)StandIn.Take(replies).responseData;
                    Assert.Equal((0, 256), (last.fileIOErrorCode, last.fileDataOffset));
                    Assert.Equal(log.Skip(256), last.blockDataBytes);

                    // The old-style request takes the name and offset together. Its reply also
                    // carries the total size, 300, and at offset 128 it carries the full middle
                    // block, bytes 128 to 255.
                    manager.GetFileBlockFromSDcard_Old(remoteKey, 1, new FileBlockFromSDcard_Old_Request("LOG.BIN", 128), collect);
                    TCP_SendReceive_Manager.ResponseState old = StandIn.Take(replies);
                    Assert.Equal(enResponseTypes.FILE_BLOCK_FROM_SD_CARD_OLD, old.responseType);
                    FileBlockFromSDcard_Old_Response oldBlock = (FileBlockFromSDcard_Old_Response)old.responseData;
                    Assert.Equal((128, 300, (byte)0), (oldBlock.fileDataOffset, oldBlock.totalFileSize, oldBlock.fileIOErrorCode));
                    Assert.Equal(log.Skip(128).Take(128), oldBlock.blockDataBytes);

                    // A missing file still gets a reply, so Take does not time out; the failure
                    // shows in the nonzero error code.
                    manager.GetFileBlockFromSDcard(remoteKey, 1, new FileBlockFromSDcard_Request(0, 0, "NONE.BIN"), collect);
                    Assert.NotEqual(0, ((FileBlockFromSDcard_Response)StandIn.Take(replies).responseData).fileIOErrorCode);

                    manager.SendSWmessage(remoteKey, 1, 0, (byte)3, collect);
                    TCP_SendReceive_Manager.ResponseState system = StandIn.Take(replies);
                    Assert.Equal(enResponseTypes.SYSTEM_DATA, system.responseType);
                    SystemData systemData = (SystemData)system.responseData;
                    Assert.Equal((3, 25), (systemData.moduleNr, systemData.temperature));
                }
            }
            finally
            {
                tcpIPportManager.DisposeAll();
                libTimer.DisposeAll();
            }
        }

        [Fact]
        public void SerialManagersCarryTheMessageSet()
        {
            using (PtyPair pty = new PtyPair())
            using (new StandIn("--com", pty.StandInEnd))
            {
                COM_Port_Manager comPortManager = new COM_Port_Manager();
                comPortManager.SetCOMport(pty.LibraryEnd, "38400", "8", "None", "One", 1000);
                try
                {
                    // The COM manager's port is opened here before any send manager is built on
                    // it.
                    Assert.True(comPortManager.OpenCOMport());
                    COM_SendReceive_Manager manager = new COM_SendReceive_Manager(comPortManager);
                    BlockingCollection<COM_SendReceive_Manager.ResponseState> replies = new BlockingCollection<COM_SendReceive_Manager.ResponseState>();
                    CheckSWmessages((function, loadData) =>
                    {
                        manager.SendSWmessage(1, function, loadData, (responseState, errorReport) => replies.Add(responseState));
                        return StandIn.Take(replies).responseData;
                    });
                }
                finally
                {
                    // The collection lets this thread wait for the disconnect callback before
                    // DisposeAll runs.
                    BlockingCollection<COM_Globals.enDisconnectResponseEvent> closed = new BlockingCollection<COM_Globals.enDisconnectResponseEvent>();
                    comPortManager.ExecuteDisconnect(closed.Add);
                    StandIn.Take(closed);  // the port is closed before its worker thread is let go
                    comPortManager.DisposeAll();
                }

                // a manager disposed with its port open lets the port go
                COM_Port_Manager openManager = new COM_Port_Manager();
                openManager.SetCOMport(pty.LibraryEnd, "38400", "8", "None", "One", 1000);
                Assert.True(openManager.OpenCOMport());
                openManager.DisposeAll();
                // On Linux each entry of /proc/self/fd is a link to a file the process holds open.
                // LibraryEnd is socat's link to a pty device, so no entry may point at that device
                // once DisposeAll has returned.
                Assert.DoesNotContain(new FileInfo(pty.LibraryEnd).LinkTarget, Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget));
            }
        }

        [Fact]
        public void UsbHidManagersCarryTheMessageSet()
        {
            using (PtyPair pty = new PtyPair())
            using (new StandIn("--usb", pty.StandInEnd))
            {
                // The HID manager takes the device node path in its constructor; no separate open
                // call is made before sending.
                USB_HID_Manager usbHidManager = new USB_HID_Manager(pty.LibraryEnd);
                try
                {
                    USB_HID_SendReceive_Manager manager = new USB_HID_SendReceive_Manager(usbHidManager);
                    BlockingCollection<USB_HID_SendReceive_Manager.ResponseState> replies = new BlockingCollection<USB_HID_SendReceive_Manager.ResponseState>();
                    CheckSWmessages((function, loadData) =>
                    {
                        manager.SendSWmessage(1, function, loadData, (responseState, errorReport) => replies.Add(responseState));
                        return StandIn.Take(replies).responseData;
                    });
                }
                finally
                {
                    usbHidManager.DisposeAll();
                }
            }
        }
    }
}
