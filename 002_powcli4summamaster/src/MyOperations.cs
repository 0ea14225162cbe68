namespace powcli
{
    using rensalix;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    internal class MyOperations
    {
        private string connectRemoteEP;
        private string connectPassword;
        public string currSiteKey;
        private List<TCP_Response_CL.s_TCP_ConnectInfo> currConnectList;
        private TCP_SendReceive_Manager tcpSendReceiveManager;
        private enCurrentOperation currentOperation;
        private bool operationInProgress;
        private enConnectSteps connectStep;
        private enCollectDataArraySteps collectDataArrayStep;
        private enParseRefPcgFileSteps parseRefPcgFileStep;
        private enTransmitDataArraySteps transmitDataArrayStep;
        private enDisconnectSteps disconnectStep;
        private TCP_Sites tcpSites;
        private LibTimer libTimer;

        public MyOperations(TCP_Sites tcpSites, LibTimer libTimer)
        {
            this.currentOperation = enCurrentOperation.NONE;
            this.operationInProgress = false;
            this.connectRemoteEP = string.Empty;
            this.connectPassword = string.Empty;
            this.currSiteKey = string.Empty;
            this.currConnectList = null;
            this.tcpSites = tcpSites;
            this.libTimer = libTimer;
            this.tcpSendReceiveManager = new TCP_SendReceive_Manager(tcpSites.tcpIPportManager);
        }

        private void ConnectionResult_Callback(TCP_Connect_Manager.enConnectionResults connectionResult, string remoteKey, List<TCP_Response_CL.s_TCP_ConnectInfo> connectList, string errorReport)
        {
            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
            switch (connectionResult)
            {
                case TCP_Connect_Manager.enConnectionResults.ESTABLISH_EXCLUSIVE_CONNECTION_COMPLETE:
                    this.currSiteKey = remoteKey;
                    this.currConnectList = connectList;
                    if (!Program.suppressProgressReport)
                    {
                        Console.WriteLine(string.Format("\r\nConnected to remote endpoint: {0}", this.connectRemoteEP));
                    }
                    this.connectStep = enConnectSteps.CONNECTION_ESTABLISHED;
                    return;

                default:
                    if (!Program.suppressProgressReport)
                    {
                        if (errorReport != string.Empty)
                        {
                            Console.WriteLine(string.Format("\r\nError 12: Could not connect to remote endpoint: {0}", errorReport));
                        }
                        else
                        {
                            Console.WriteLine("\r\nError 12: Could not connect to remote endpoint");
                        }
                    }
                    Program.errorlevel = 12;
                    if (this.tcpSites.tcpIPportManager.ContainsClient(this.currSiteKey))
                    {
                        this.tcpSites.tcpIPportManager.RemoveClient(this.currSiteKey);
                    }
                    this.currSiteKey = string.Empty;
                    this.operationInProgress = false;
                    return;

                case TCP_Connect_Manager.enConnectionResults.INVALID_PASSWORD:
                    if (!Program.suppressProgressReport)
                    {
                        Console.WriteLine("\r\nError 13: Invalid password");
                    }
                    Program.errorlevel = 13;
                    if (this.tcpSites.tcpIPportManager.ContainsClient(this.currSiteKey))
                    {
                        this.tcpSites.tcpIPportManager.RemoveClient(this.currSiteKey);
                    }
                    this.operationInProgress = false;
                    return;

                case TCP_Connect_Manager.enConnectionResults.COULD_NOT_ESTABLISH_EXCLUSIVE_CONNECTION:
                    if (!Program.suppressProgressReport)
                    {
                        if (errorReport != string.Empty)
                        {
                            Console.WriteLine(string.Format("\r\nError 15: Could not establish exclusive connection: {0}", errorReport));
                        }
                        else
                        {
                            Console.WriteLine("\r\nError 15: Could not establish exclusive connection");
                        }
                    }
                    Program.errorlevel = 15;
                    if (this.tcpSites.tcpIPportManager.ContainsClient(this.currSiteKey))
                    {
                        this.tcpSites.tcpIPportManager.RemoveClient(this.currSiteKey);
                    }
                    this.currSiteKey = string.Empty;
                    this.operationInProgress = false;
                    return;

                case TCP_Connect_Manager.enConnectionResults.ASYNC_RESPONSE_ERROR:
                    if (!Program.suppressProgressReport)
                    {
                        if (errorReport != string.Empty)
                        {
                            Console.WriteLine(string.Format("\r\nError 14: Could not get response from remote site: {0}", errorReport));
                        }
                        else
                        {
                            Console.WriteLine("\r\nError 14: Could not get response from remote site");
                        }
                    }
                    Program.errorlevel = 14;
                    if (this.tcpSites.tcpIPportManager.ContainsClient(this.currSiteKey))
                    {
                        this.tcpSites.tcpIPportManager.RemoveClient(this.currSiteKey);
                    }
                    this.currSiteKey = string.Empty;
                    this.operationInProgress = false;
                    return;
            }
        }

        internal bool ConnectSite(string remoteEP, string password)
        {
            TCP_Connect_Manager manager = new TCP_Connect_Manager(this.tcpSites.tcpIPportManager);
            this.currentOperation = enCurrentOperation.CONNECT_SITE;
            this.operationInProgress = true;
            this.connectRemoteEP = remoteEP;
            this.connectPassword = password;
            this.connectStep = enConnectSteps.START_CONNECTING;
            while (this.operationInProgress)
            {
                switch (this.connectStep)
                {
                    case enConnectSteps.START_CONNECTING:
                        if (!Program.suppressProgressReport)
                        {
                            Console.Write("Opening TCP connection ");
                        }
                        try
                        {
                            Program.generalStatus = Program.enGeneralStatus.OPENING_TCP_CONNECTION;
                            this.connectStep = enConnectSteps.OPENING_TCP_CONNECTION;
                            Socket socket1 = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            manager.ConnectRemote(remoteEP, this.connectPassword, TCP_Connect_Manager.enConnectActions.ESTABLISH_EXCLUSIVE_CONNECTION, new TCP_Connect_Manager.RemoteConnectionDelegate(this.ConnectionResult_Callback), socket1);
                        }
                        catch (SocketException)
                        {
                            this.operationInProgress = false;
                            this.currentOperation = enCurrentOperation.NONE;
                            return false;
                        }
                        break;

                    case enConnectSteps.OPENING_TCP_CONNECTION:
                        break;

                    case enConnectSteps.CONNECTION_ESTABLISHED:
                        manager = null;
                        this.tcpSites.AddSite(this.currSiteKey, this.connectRemoteEP, this.connectPassword, enConnectStatus.CONNECTED, this.currConnectList[0]);
                        if (!Program.suppressProgressReport)
                        {
                            Console.Write("Collecting remote site info data ");
                        }
                        Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                        this.connectStep = enConnectSteps.COLLECTING_DATA;
                        this.tcpSendReceiveManager.GetSystemInformation(this.currSiteKey, this.tcpSites.GetAddress(this.currSiteKey), new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        break;

                    case enConnectSteps.COLLECTING_DATA:
                        break;

                    case enConnectSteps.DATA_COMPLETE:
                        if (!Program.suppressProgressReport)
                        {
                            Console.WriteLine(string.Format("Remote site '{0}' is connected ({1})", ((SiteData)this.tcpSites.site(this.currSiteKey)).systemInfo.systemName, this.tcpSites.site(this.currSiteKey).remoteEP));
                            Console.WriteLine(string.Format("Controller type: {0}", ((SiteData)this.tcpSites.site(this.currSiteKey)).systemInfo.PCSname));
                        }
                        this.operationInProgress = false;
                        this.currentOperation = enCurrentOperation.NONE;
                        return true;

                    case enConnectSteps.DISCONNECT_REMOTE_SITE:
                        Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                        this.connectStep = enConnectSteps.COLLECTING_DATA;
                        this.tcpSendReceiveManager.DisconnectRemoteSite(this.currSiteKey, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        break;

                    case enConnectSteps.DISCONNECT_CONFIRMED:
                        this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                        this.currSiteKey = string.Empty;
                        this.operationInProgress = false;
                        this.currentOperation = enCurrentOperation.NONE;
                        return false;

                    default:
                        break;
                }
                Thread.Sleep(25);
            }
            manager = null;
            this.currentOperation = enCurrentOperation.NONE;
            return false;
        }

        private void DataCollectionResult_Callback(TCP_SendReceive_Manager.ResponseState responseState, string errorReport)
        {
            switch (responseState.responseEvent)
            {
                case TCP_Globals.enResponseEvents.RESPONSE_COMPLETED:
                    switch (this.currentOperation)
                    {
                        case enCurrentOperation.CONNECT_SITE:
                            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                            switch (responseState.messageID)
                            {
                                case "SW":
                                    switch (responseState.responseType)
                                    {
                                        case enResponseTypes.SYSTEM_INFORMATION:
                                        {
                                            PSS_SystemInformation data = (PSS_SystemInformation) responseState.responseData;
                                            ((SiteData) this.tcpSites.site(this.currSiteKey)).systemInfo.RefreshSystemInfo(data);
                                            if (!Program.suppressProgressReport)
                                            {
                                                Console.WriteLine("\r\nCollecting remote site info data complete");
                                            }
                                            if (((Site) this.tcpSites.site(this.currSiteKey)).generalSystemType == enGeneralSystemTypes.NORMAL)
                                            {
                                                this.connectStep = enConnectSteps.DATA_COMPLETE;
                                            }
                                            else
                                            {
                                                if (!Program.suppressProgressReport)
                                                {
                                                    string str = "Error 1: Connected " + ((SiteData) this.tcpSites.site(this.currSiteKey)).systemInfo.PCSname + " controller type is incompatible!";
                                                    Console.WriteLine(str);
                                                    Console.Write("Finish exclusive connection ");
                                                }
                                                Program.errorlevel = 1;
                                                this.connectStep = enConnectSteps.DISCONNECT_REMOTE_SITE;
                                            }
                                            return;
                                        }
                                        default:
                                            return;
                                    }

                                case "DC":
                                    if (!Program.suppressProgressReport)
                                    {
                                        Console.WriteLine("\r\nRemote site finished exclusive connection");
                                    }
                                    this.connectStep = enConnectSteps.DISCONNECT_CONFIRMED;
                                    return;
                            }
                            break;

                        case enCurrentOperation.GET_DATA_ARRAY:
                            if ((responseState.messageID == "SW") && (responseState.responseType == enResponseTypes.DATA_ARRAY_RESPONSE))
                            {
                                Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                                try
                                {
                                    if (responseState.responseData != null)
                                    {
                                        DataArray_Response data = (DataArray_Response) responseState.responseData;
                                        ((SiteData) this.tcpSites.site(this.currSiteKey)).configData.LoadDataBytes(data);
                                        if (data.startIndex < 15)
                                        {
                                            this.collectDataArrayStep = enCollectDataArraySteps.START_COLLECTING_NEXT_DATA_ARRAY;
                                        }
                                        else
                                        {
                                            this.collectDataArrayStep = enCollectDataArraySteps.COLLECTING_DATA_ARRAY_COMPLETE;
                                        }
                                    }
                                    else
                                    {
                                        if (!Program.suppressProgressReport)
                                        {
                                            Console.WriteLine(string.Format("\r\nError 18: Collecting config data array {0} failed", (byte) responseState.requestState.loadData));
                                        }
                                        Program.errorlevel = 18;
                                        this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                                        this.currSiteKey = string.Empty;
                                        this.operationInProgress = false;
                                    }
                                }
                                catch (Exception exception)
                                {
                                    if (!Program.suppressProgressReport)
                                    {
                                        Console.WriteLine(string.Format("\r\nError 18: Collecting config data array {0} failed: {1}", (byte) responseState.requestState.loadData, exception.Message));
                                    }
                                    Program.errorlevel = 18;
                                    this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                                    this.currSiteKey = string.Empty;
                                    this.operationInProgress = false;
                                }
                            }
                            return;

                        case enCurrentOperation.TRANSMIT_DATA_ARRAY:
                            if ((responseState.messageID == "SW") && (responseState.responseType == enResponseTypes.DATA_ARRAY_UPDATED))
                            {
                                byte startIndex = ((DataArray_Request) responseState.requestState.loadData).startIndex;
                                Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                                if (startIndex < 15)
                                {
                                    this.transmitDataArrayStep = enTransmitDataArraySteps.START_TRANSMIT_NEXT_DATA_ARRAY;
                                }
                                else
                                {
                                    this.transmitDataArrayStep = enTransmitDataArraySteps.TRANSMIT_DATA_ARRAY_COMPLETE;
                                }
                            }
                            return;

                        case enCurrentOperation.DISCONNECT_SITE:
                            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                            if (!Program.suppressProgressReport)
                            {
                                Console.WriteLine("\r\nRemote site finished exclusive connection");
                            }
                            this.disconnectStep = enDisconnectSteps.EXCLUSIVE_CONNECTION_FINISHED;
                            break;
                    }
                    break;

                case TCP_Globals.enResponseEvents.RESPONSE_DELAY:
                    break;

                default:
                {
                    switch (this.currentOperation)
                    {
                        case enCurrentOperation.CONNECT_SITE:
                            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                            switch (responseState.requestState.messageID)
                            {
                                case "SW":
                                {
                                    byte function = responseState.requestState.function;
                                    if (function == 11)
                                    {
                                        if (!Program.suppressProgressReport)
                                        {
                                            if (errorReport != string.Empty)
                                            {
                                                Console.WriteLine(string.Format("\r\nError 16: Collecting remote site info data failed: {0}", errorReport));
                                            }
                                            else
                                            {
                                                Console.WriteLine("\r\nError 16: Collecting remote site info data failed");
                                            }
                                        }
                                        Program.errorlevel = 16;
                                        this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                                        this.currSiteKey = string.Empty;
                                        this.operationInProgress = false;
                                    }
                                    return;
                                }
                                case "DC":
                                    if (!Program.suppressProgressReport)
                                    {
                                        if (errorReport != string.Empty)
                                        {
                                            Console.WriteLine(string.Format("\r\nError 17: Could not finish exclusive connection: {0}", errorReport));
                                        }
                                        else
                                        {
                                            Console.WriteLine("\r\nError 17: Could not finish exclusive connection");
                                        }
                                    }
                                    Program.errorlevel = 17;
                                    this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                                    this.currSiteKey = string.Empty;
                                    this.operationInProgress = false;
                                    break;
                            }
                            break;

                        case enCurrentOperation.GET_DATA_ARRAY:
                            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                            if (!Program.suppressProgressReport)
                            {
                                if (errorReport != string.Empty)
                                {
                                    Console.WriteLine(string.Format("\r\nError 18: Collecting config data array {0} failed: {1}", (byte) responseState.requestState.loadData, errorReport));
                                }
                                else
                                {
                                    Console.WriteLine(string.Format("\r\nError 18: Collecting config data array {0} failed", (byte) responseState.requestState.loadData));
                                }
                            }
                            Program.errorlevel = 18;
                            this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                            this.currSiteKey = string.Empty;
                            this.operationInProgress = false;
                            break;

                        case enCurrentOperation.TRANSMIT_DATA_ARRAY:
                            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                            if (!Program.suppressProgressReport)
                            {
                                if (errorReport != string.Empty)
                                {
                                    Console.WriteLine(string.Format("\r\nError 20: Transmit config data array {0} failed: {1}", ((DataArray_Request) responseState.requestState.loadData).startIndex, errorReport));
                                }
                                else
                                {
                                    Console.WriteLine(string.Format("\r\nError 20: Transmit config data array {0} failed", ((DataArray_Request) responseState.requestState.loadData).startIndex));
                                }
                            }
                            Program.errorlevel = 20;
                            this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                            this.currSiteKey = string.Empty;
                            this.operationInProgress = false;
                            break;

                        case enCurrentOperation.DISCONNECT_SITE:
                            if (!Program.suppressProgressReport)
                            {
                                if (errorReport != string.Empty)
                                {
                                    Console.WriteLine(string.Format("\r\nError 17: Could not finish exclusive connection: {0}", errorReport));
                                }
                                else
                                {
                                    Console.WriteLine("\r\nError 17: Could not finish exclusive connection");
                                }
                            }
                            Program.errorlevel = 17;
                            this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                            this.currSiteKey = string.Empty;
                            this.operationInProgress = false;
                            break;
                    }
                    break;
                }
            }
        }

        internal bool GetConfigDataArray()
        {
            byte loadData = 0;
            this.currentOperation = enCurrentOperation.GET_DATA_ARRAY;
            this.operationInProgress = true;
            this.collectDataArrayStep = enCollectDataArraySteps.START_COLLECTING_DATA_ARRAY_0;
            while (this.operationInProgress)
            {
                switch (this.collectDataArrayStep)
                {
                    case enCollectDataArraySteps.START_COLLECTING_DATA_ARRAY_0:
                        loadData = 0;
                        if (!Program.suppressProgressReport)
                        {
                            Console.Write("Collecting remote site config data ");
                        }
                        Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                        this.collectDataArrayStep = enCollectDataArraySteps.COLLECTING_DATA_ARRAY;
                        this.tcpSendReceiveManager.GetDataArray(this.currSiteKey, this.tcpSites.GetAddress(this.currSiteKey), loadData, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        break;

                    case enCollectDataArraySteps.START_COLLECTING_NEXT_DATA_ARRAY:
                        loadData = (byte) (loadData + 1);
                        Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                        this.collectDataArrayStep = enCollectDataArraySteps.COLLECTING_DATA_ARRAY;
                        this.tcpSendReceiveManager.GetDataArray(this.currSiteKey, this.tcpSites.GetAddress(this.currSiteKey), loadData, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        break;

                    case enCollectDataArraySteps.COLLECTING_DATA_ARRAY_COMPLETE:
                        if (!Program.suppressProgressReport)
                        {
                            Console.WriteLine("\r\nCollecting remote site config data complete");
                        }
                        this.operationInProgress = false;
                        this.currentOperation = enCurrentOperation.NONE;
                        return true;
                }
                Thread.Sleep(25);
            }
            this.currentOperation = enCurrentOperation.NONE;
            return false;
        }

        internal bool MakeAndSavePcgFile(string fileName, string[] fn)
        {
            StringBuilder sb = new StringBuilder();
            this.currentOperation = enCurrentOperation.MAKE_AND_SAVE_PCG_FILE;
            if (!Program.suppressProgressReport)
            {
                Console.Write("Processing remote site config data ");
            }
            Program.generalStatus = Program.enGeneralStatus.PROCESSING_DATA;
            sb.AppendLine("Powcom PCS Config file");
            sb.AppendLine("Configinfo");
            sb.AppendLine("FromConfig" + '\t' + "0");
            sb.Append(MyFunctions.MakeConfigDataString(((SiteData) this.tcpSites.site(this.currSiteKey)).configData));
            sb.AppendLine();
            sb.AppendLine(string.Format("Config data obtained from remote site: {0}", this.tcpSites.site(this.currSiteKey).remoteEP));
            sb.AppendLine(string.Format("Remote site name: {0}", ((SiteData) this.tcpSites.site(this.currSiteKey)).systemInfo.systemName));
            sb.AppendLine(string.Format("Controller type: {0}", ((SiteData) this.tcpSites.site(this.currSiteKey)).systemInfo.PCSname));
            sb.AppendLine(string.Format("Serial number: {0}", ((SiteData) this.tcpSites.site(this.currSiteKey)).configData.longLimits[4].ToString()));
            sb.AppendLine(string.Format("Pcg file created by tool {0} [{1}]", fn[0], fn[1].Trim()));
            sb.AppendLine(string.Format("Date: {0}", this.libTimer.dateTime.myDate));
            sb.AppendLine(string.Format("Time: {0}", this.libTimer.dateTime.myTime));
            byte[] bytes = Encoding.ASCII.GetBytes(sb.ToString());
            sb.Clear();
            if (!Program.suppressProgressReport)
            {
                Console.WriteLine("\r\nProcessing remote site config data complete");
                Console.Write("Create and save pcg file ");
            }
            if (File.Exists(fileName))
            {
                File.SetAttributes(fileName, FileAttributes.Normal);
            }
            Thread.Sleep(50);
            try
            {
                using (Stream stream = new FileStream(fileName, FileMode.Create))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                File.SetAttributes(fileName, FileAttributes.ReadOnly);
            }
            catch (Exception exception)
            {
                if (!Program.suppressProgressReport)
                {
                    Console.WriteLine(string.Format("\r\nError 11: Could not create pcg file: {0}", fileName));
                    Console.WriteLine(exception.Message);
                }
                Program.errorlevel = 11;
                Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                this.currentOperation = enCurrentOperation.NONE;
                return false;
            }
            Thread.Sleep(50);
            Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
            this.currentOperation = enCurrentOperation.NONE;
            return true;
        }

        internal bool ParseRefPcgFile(string fileName)
        {
            List<string> list = new List<string>();
            ConfigData newConfigData = ((SiteData) this.tcpSites.site(this.currSiteKey)).newConfigData;
            this.currentOperation = enCurrentOperation.PARSE_REF_PCG_FILE;
            if (!Program.suppressProgressReport)
            {
                Console.Write("Parse ref pcg file config data ");
            }
            Program.generalStatus = Program.enGeneralStatus.PROCESSING_DATA;
            try
            {
                using (StreamReader reader = File.OpenText(fileName))
                {
                    while (!reader.EndOfStream)
                    {
                        list.Add(reader.ReadLine());
                    }
                }
                string str2 = string.Empty;
                int index = 0;
                if (!list[index].Contains("Powcom PCS Config file"))
                {
                    str2 = "Incorrect format.";
                }
                else
                {
                    if (list.Contains("Configinfo") && list.Contains("Limits") && list.Contains("Flags") && list.Contains("LongLimits") && list.Contains("ExtAlarmTexts") && list.Contains("NodeConfig") && list.Contains("ProgTexts") && list.Contains("ConfigDataEnd"))
                    {
                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_LIMITS;
                        this.operationInProgress = true;
                        while (this.operationInProgress)
                        {
                            Thread.Sleep(25);
                            switch (this.parseRefPcgFileStep)
                            {
                                case enParseRefPcgFileSteps.PARSE_LIMITS:
                                    index = list.IndexOf("Limits") + 1;
                                    if ((index + 0x100) >= list.Count)
                                    {
                                        str2 = "Invalid 'Limits' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool flag = true;
                                    for (int num3 = 0; num3 < 0x100; num3++)
                                    {
                                        try
                                        {
                                            string[] strArray = list[index + num3].Split(new char[] { Convert.ToChar('\t') });
                                            short key = short.Parse(strArray[0]);
                                            short num5 = short.Parse(strArray[1]);
                                            if (key != num3)
                                            {
                                                flag = false;
                                                str2 = string.Format("Invalid data (index {0}) in 'Limits' data group.", num3);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.limits[num3] = num5;
                                        }
                                        catch (Exception)
                                        {
                                            flag = false;
                                            str2 = string.Format("Invalid data (index {0}) in 'Limits' data group.", num3);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (flag)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_FLAGS;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_FLAGS:
                                    index = list.IndexOf("Flags") + 1;
                                    if ((index + 0x200) >= list.Count)
                                    {
                                        str2 = "Invalid 'Flags' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool flag2 = true;
                                    for (int num7 = 0; num7 < 0x200; num7++)
                                    {
                                        try
                                        {
                                            string[] strArray2 = list[index + num7].Split(new char[] { Convert.ToChar('\t') });
                                            short num9 = short.Parse(strArray2[0]);
                                            byte num8 = byte.Parse(strArray2[1]);
                                            if (num9 != num7)
                                            {
                                                flag2 = false;
                                                str2 = string.Format("Invalid data (index {0}) in 'Flags' data group.", num7);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.flags[num7] = num8;
                                        }
                                        catch (Exception)
                                        {
                                            flag2 = false;
                                            str2 = string.Format("Invalid data (index {0}) in 'Flags' data group.", num7);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (flag2)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_LONG_LIMITS;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_LONG_LIMITS:
                                    index = list.IndexOf("LongLimits") + 1;
                                    if ((index + 0x40) >= list.Count)
                                    {
                                        str2 = "Invalid 'LongLimits' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool flag3 = true;
                                    int[] numArray = new int[0x40];
                                    for (int num11 = 0; num11 < 0x40; num11++)
                                    {
                                        try
                                        {
                                            string[] strArray3 = list[index + num11].Split(new char[] { Convert.ToChar('\t') });
                                            short num13 = short.Parse(strArray3[0]);
                                            int num12 = int.Parse(strArray3[1]);
                                            if (num13 != num11)
                                            {
                                                flag3 = false;
                                                str2 = string.Format("Invalid data (index {0}) in 'LongLimits' data group.", num11);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.longLimits[num11] = num12;
                                            numArray[num11] = num12;
                                        }
                                        catch (Exception)
                                        {
                                            flag3 = false;
                                            str2 = string.Format("Invalid data (index {0}) in 'LongLimits' data group.", num11);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (flag3)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_EXT_ALRM_TEXTS;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_EXT_ALRM_TEXTS:
                                    index = list.IndexOf("ExtAlarmTexts") + 1;
                                    if ((index + 0x10) >= list.Count)
                                    {
                                        str2 = "Invalid 'ExtAlarmTexts' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool flag4 = true;
                                    for (int num15 = 0; num15 < 0x10; num15++)
                                    {
                                        try
                                        {
                                            string[] strArray4 = list[index + num15].Split(new char[] { Convert.ToChar('\t') });
                                            short num17 = short.Parse(strArray4[0]);
                                            string str4 = strArray4[1];
                                            if (num17 != num15)
                                            {
                                                flag4 = false;
                                                str2 = string.Format("Invalid data (index {0}) in 'ExtAlarmTexts' data group.", num15);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.externalAlarmTexts[num15] = str4;
                                        }
                                        catch (Exception)
                                        {
                                            flag4 = false;
                                            str2 = string.Format("Invalid data (index {0}) in 'ExtAlarmTexts' data group.", num15);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (flag4)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_NODE_CONFIG;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_NODE_CONFIG:
                                    index = list.IndexOf("NodeConfig") + 1;
                                    if ((index + 0x100) >= list.Count)
                                    {
                                        str2 = "Invalid 'NodeConfig' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool flag5 = true;
                                    for (int num19 = 0; num19 < 0x100; num19++)
                                    {
                                        try
                                        {
                                            string[] strArray5 = list[index + num19].Split(new char[] { Convert.ToChar('\t') });
                                            short num21 = short.Parse(strArray5[0]);
                                            byte num20 = byte.Parse(strArray5[1]);
                                            if (num21 != num19)
                                            {
                                                flag5 = false;
                                                str2 = string.Format("Invalid data (index {0}) in 'NodeConfig' data group.", num19);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.nodeConfig[num19] = num20;
                                        }
                                        catch (Exception)
                                        {
                                            flag5 = false;
                                            str2 = string.Format("Invalid data (index {0}) in 'NodeConfig' data group.", num19);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (flag5)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_PROG_TEXTS;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_PROG_TEXTS:
                                    index = list.IndexOf("ProgTexts") + 1;
                                    if ((index + 0x10) >= list.Count)
                                    {
                                        str2 = "Invalid 'ProgTexts' data group.";
                                        this.operationInProgress = false;
                                        break;
                                    }
                                    bool flag6 = true;
                                    for (int num23 = 0; num23 < 0x10; num23++)
                                    {
                                        try
                                        {
                                            string[] strArray6 = list[index + num23].Split(new char[] { Convert.ToChar('\t') });
                                            short num25 = short.Parse(strArray6[0]);
                                            string str5 = strArray6[1];
                                            if (num25 != num23)
                                            {
                                                flag6 = false;
                                                str2 = string.Format("Invalid data (index {0}) in 'ProgTexts' data group.", num23);
                                                this.operationInProgress = false;
                                                break;
                                            }
                                            newConfigData.programmableTexts[num23] = str5;
                                        }
                                        catch (Exception)
                                        {
                                            flag6 = false;
                                            str2 = string.Format("Invalid data (index {0}) in 'ProgTexts' data group.", num23);
                                            this.operationInProgress = false;
                                            break;
                                        }
                                    }
                                    if (flag6)
                                    {
                                        this.parseRefPcgFileStep = enParseRefPcgFileSteps.PARSE_CONFIG_DATA_END;
                                    }
                                    break;

                                case enParseRefPcgFileSteps.PARSE_CONFIG_DATA_END:
                                    newConfigData.longLimits[4] = ((SiteData) this.tcpSites.site(this.currSiteKey)).configData.longLimits[4];
                                    newConfigData.flags[6] = ((SiteData) this.tcpSites.site(this.currSiteKey)).configData.flags[6];
                                    if (((SiteData) this.tcpSites.site(this.currSiteKey)).systemInfo.systemType != newConfigData.flags[0x128])
                                    {
                                        str2 = "Connected controller type does not match with controller type in config file!";
                                        this.operationInProgress = false;
                                    }
                                    else
                                    {
                                        if (!Program.suppressProgressReport)
                                        {
                                            if (newConfigData.limits[0x21] != 0)
                                            {
                                                Console.WriteLine("\r\nThis is a user made config!");
                                                Console.WriteLine("Parse ref pcg file config data complete");
                                            }
                                            else
                                            {
                                                Console.WriteLine("\r\nParse ref pcg file config data complete");
                                            }
                                        }
                                        this.operationInProgress = false;
                                        Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                                        this.currentOperation = enCurrentOperation.NONE;
                                        list.Clear();
                                        return true;
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        str2 = "Missing data group.";
                    }
                }
                if (!Program.suppressProgressReport)
                {
                    Console.WriteLine(string.Format("\r\nError 19: Invalid pcg file '{0}'. {1}", fileName, str2));
                }
                Program.errorlevel = 0x13;
                Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                this.currentOperation = enCurrentOperation.NONE;
                list.Clear();
            }
            catch (Exception exception)
            {
                if (!Program.suppressProgressReport)
                {
                    Console.WriteLine(string.Format("\r\nError 19: Invalid pcg file '{0}'", fileName));
                    Console.WriteLine(exception.Message);
                }
                Program.errorlevel = 0x13;
                Program.generalStatus = Program.enGeneralStatus.UNDEFINED;
                this.currentOperation = enCurrentOperation.NONE;
                return false;
            }
            return false;
        }

        internal bool TransmitConfigDataArray()
        {
            ConfigData newConfigData = ((SiteData) this.tcpSites.site(this.currSiteKey)).newConfigData;
            byte loadData = 0;
            this.currentOperation = enCurrentOperation.TRANSMIT_DATA_ARRAY;
            this.operationInProgress = true;
            this.transmitDataArrayStep = enTransmitDataArraySteps.START_TRANSMIT_DATA_ARRAY_0;
            while (this.operationInProgress)
            {
                switch (this.transmitDataArrayStep)
                {
                    case enTransmitDataArraySteps.START_TRANSMIT_DATA_ARRAY_0:
                        loadData = 0;
                        if (!Program.suppressProgressReport)
                        {
                            Console.Write("Transmitting config data to remote site ");
                        }
                        {
                            DataArray_Request request = new DataArray_Request(this.tcpSites.GetPassword(this.currSiteKey), loadData, newConfigData.GetDataBytes(loadData));
                            Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                            this.transmitDataArrayStep = enTransmitDataArraySteps.TRANSMITTING_DATA_ARRAY;
                            this.tcpSendReceiveManager.TransmitDataArray(this.currSiteKey, this.tcpSites.GetAddress(this.currSiteKey), request, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        }
                        break;

                    case enTransmitDataArraySteps.START_TRANSMIT_NEXT_DATA_ARRAY:
                        loadData = (byte) (loadData + 1);
                        {
                            DataArray_Request request2 = new DataArray_Request(this.tcpSites.GetPassword(this.currSiteKey), loadData, newConfigData.GetDataBytes(loadData));
                            Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                            this.transmitDataArrayStep = enTransmitDataArraySteps.TRANSMITTING_DATA_ARRAY;
                            this.tcpSendReceiveManager.TransmitDataArray(this.currSiteKey, this.tcpSites.GetAddress(this.currSiteKey), request2, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        }
                        break;

                    case enTransmitDataArraySteps.TRANSMIT_DATA_ARRAY_COMPLETE:
                        this.operationInProgress = false;
                        this.currentOperation = enCurrentOperation.NONE;
                        return true;
                }
                Thread.Sleep(25);
            }
            this.currentOperation = enCurrentOperation.NONE;
            return false;
        }

        internal void DisconnectSite()
        {
            this.currentOperation = enCurrentOperation.DISCONNECT_SITE;
            this.operationInProgress = true;
            this.disconnectStep = enDisconnectSteps.START_DISCONNECTING;
            while (this.operationInProgress)
            {
                switch (this.disconnectStep)
                {
                    case enDisconnectSteps.START_DISCONNECTING:
                        if (!Program.suppressProgressReport)
                        {
                            Console.Write("Finish exclusive connection ");
                        }
                        Program.generalStatus = Program.enGeneralStatus.COLLECTING_DATA;
                        this.disconnectStep = enDisconnectSteps.FINISH_EXCLUSIVE_CONNECTION;
                        this.tcpSendReceiveManager.DisconnectRemoteSite(this.currSiteKey, new TCP_SendReceive_Manager.DataCollectionDelegate(this.DataCollectionResult_Callback));
                        break;

                    case enDisconnectSteps.EXCLUSIVE_CONNECTION_FINISHED:
                        this.tcpSites.RemoveSiteByKey(this.currSiteKey);
                        this.currSiteKey = string.Empty;
                        this.operationInProgress = false;
                        break;
                }
                Thread.Sleep(25);
            }
            this.currentOperation = enCurrentOperation.NONE;
        }

        private enum enCurrentOperation
        {
            NONE,
            CONNECT_SITE,
            GET_DATA_ARRAY,
            MAKE_AND_SAVE_PCG_FILE,
            PARSE_REF_PCG_FILE,
            TRANSMIT_DATA_ARRAY,
            DISCONNECT_SITE
        }

        private enum enConnectSteps
        {
            START_CONNECTING,
            OPENING_TCP_CONNECTION,
            CONNECTION_ESTABLISHED,
            COLLECTING_DATA,
            DATA_COMPLETE,
            DISCONNECT_REMOTE_SITE,
            DISCONNECT_CONFIRMED
        }

        private enum enCollectDataArraySteps
        {
            START_COLLECTING_DATA_ARRAY_0,
            START_COLLECTING_NEXT_DATA_ARRAY,
            COLLECTING_DATA_ARRAY,
            COLLECTING_DATA_ARRAY_COMPLETE
        }

        private enum enParseRefPcgFileSteps
        {
            PARSE_LIMITS,
            PARSE_FLAGS,
            PARSE_LONG_LIMITS,
            PARSE_EXT_ALRM_TEXTS,
            PARSE_NODE_CONFIG,
            PARSE_PROG_TEXTS,
            PARSE_CONFIG_DATA_END
        }

        private enum enTransmitDataArraySteps
        {
            START_TRANSMIT_DATA_ARRAY_0,
            START_TRANSMIT_NEXT_DATA_ARRAY,
            TRANSMITTING_DATA_ARRAY,
            TRANSMIT_DATA_ARRAY_COMPLETE
        }

        private enum enDisconnectSteps
        {
            START_DISCONNECTING,
            FINISH_EXCLUSIVE_CONNECTION,
            EXCLUSIVE_CONNECTION_FINISHED
        }
    }
}
