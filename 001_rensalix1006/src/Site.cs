/*
 * Adds change notifications and two status values to the site data held in the base class. Each
 * notification is a public event with a matching Invoke_ method that raises it only when a handler
 * is attached. Code that detects a connection, an alarm, a completed message or debug data calls
 * the Invoke_ method rather than raising the event itself. ReleaseAllSubscribers detaches every
 * handler at once. The constructors that take connection information also derive the general
 * system type from the reported system type and start the general alarm as NOT_ACTIVATED.
 */
namespace rensalix
{
    public class Site : SiteData
    {
        #region Events

        #region ...event OnConnected
        /// <summary>
        /// OnConnected is typed with ReconnectedDelegate; the connected, disconnected and alarm
        /// notifications carry no arguments, so handlers read whatever state they need from the
        /// site.
        /// </summary>
        public delegate void ReconnectedDelegate();
        public event ReconnectedDelegate OnConnected;
        #endregion

        #region ...event OnDisconnected
        public delegate void DisconnectedDelegate();
        public event DisconnectedDelegate OnDisconnected;
        #endregion

        #region ...event OnGeneralAlarmChanged
        public delegate void GeneralAlarmChangedDelegate();
        public event GeneralAlarmChangedDelegate OnGeneralAlarmChanged;
        #endregion

        #region ...event OnAlarmChanged
        public delegate void AlarmChangedDelegate();
        public event AlarmChangedDelegate OnAlarmChanged;
        #endregion

        #region ...event OnNewAlarmDetected
        public delegate void NewAlarmDetectedDelegate();
        public event NewAlarmDetectedDelegate OnNewAlarmDetected;
        #endregion

        #region ...event Message0_Complete
        /// <summary>
        /// The two message-completion events pass a TCP_Globals response event so handlers can tell
        /// the outcome; the message 18 event also passes a start index byte.
        /// </summary>
        public delegate void Message0_CompleteDelegate(TCP_Globals.enResponseEvents responseEvent);
        public event Message0_CompleteDelegate OnMessage0_Complete;
        #endregion

        #region ...event AfterAlarm_Msg0_Complete
        public delegate void Msg0AfterAlarm_CompleteDelegate(TCP_Globals.enResponseEvents responseEvent);
        public event Msg0AfterAlarm_CompleteDelegate OnAfterAlarm_Msg0Complete;
        #endregion

        #region ...event OnMessage18_Comlete
        public delegate void Message18_CompleteDelegate(byte startIndex, TCP_Globals.enResponseEvents responseEvent);
        public event Message18_CompleteDelegate OnMessage18_Comlete;
        #endregion

        #region ...event DebugEvent
        /// <summary>
        /// Debug handlers receive the event kind and a raw byte array; this class passes the array
        /// through unchanged and does not check it for null.
        /// </summary>
        public delegate void DebugEventDelegate(TCP_Globals.enDebugEvents debugEvent, byte[] data);
        public event DebugEventDelegate OnDebugEvent;
        #endregion

        /// <summary>
        /// Sets all nine events to null, dropping every handler in one step; field-like events can
        /// be assigned this way only inside their declaring class. After this call the Invoke_
        /// methods do nothing until new handlers are added.
        /// </summary>
        public void ReleaseAllSubscribers()
        {
            OnConnected = null;
            OnDisconnected = null;
            OnGeneralAlarmChanged = null;
            OnAlarmChanged = null;
            OnNewAlarmDetected = null;
            OnMessage0_Complete = null;
            OnAfterAlarm_Msg0Complete = null;
            OnMessage18_Comlete = null;
            OnDebugEvent = null;
        }

        /// <summary>
        /// Each Invoke_ method tests for null first because invoking an event with no handlers
        /// throws NullReferenceException; several handlers run in the order they were added, on the
        /// caller's thread.
        /// </summary>
        public void Invoke_OnConnected()
        {
            if (OnConnected != null) OnConnected();
        }
        public void Invoke_OnDisconnected()
        {
            if (OnDisconnected != null) OnDisconnected();
        }
        public void Invoke_OnGeneralAlarmChanged()
        {
            if (OnGeneralAlarmChanged != null) OnGeneralAlarmChanged();
        }
        public void Invoke_OnAlarmChanged()
        {
            if (OnAlarmChanged != null) OnAlarmChanged();
        }
        public void Invoke_OnNewAlarmDetected()
        {
            if (OnNewAlarmDetected != null) OnNewAlarmDetected();
        }
        public void Invoke_OnMessage0_Complete(TCP_Globals.enResponseEvents responseEvent)
        {
            if (OnMessage0_Complete != null) OnMessage0_Complete(responseEvent);
        }
        public void Invoke_OnAfterAlarm_Msg0Complete(TCP_Globals.enResponseEvents responseEvent)
        {
            if (OnAfterAlarm_Msg0Complete != null) OnAfterAlarm_Msg0Complete(responseEvent);
        }
        public void Invoke_OnMessage18_Comlete(byte startIndex, TCP_Globals.enResponseEvents responseEvent)
        {
            if (OnMessage18_Comlete != null) OnMessage18_Comlete(startIndex, responseEvent);
        }
        public void Invoke_OnDebugEvent(TCP_Globals.enDebugEvents debugEvent, byte[] data)
        {
            if (OnDebugEvent != null) OnDebugEvent(debugEvent, data);
        }

        #endregion

        /// <summary>
        /// Both fields keep their enums' default values when the parameterless constructor is used,
        /// since only the other two constructors set them.
        /// </summary>
        enGeneralSystemTypes _generalSystemType;
        Alarms.enGeneralAlarms _generalAlarm;

        public Site() : base() { }
        public Site(string password,
                    enConnectStatus connectStatus,
                    TCP_Response_CL.s_TCP_ConnectInfo connectingInfo)
            : base(password, connectStatus, connectingInfo)
        {
            // The general type is derived from the system type in the connect info through
            // SystemTypes rather than passed in, so it follows what the site reported.
            _generalSystemType = SystemTypes.GetGeneralSystemType(connectingInfo.systemType);
            _generalAlarm = Alarms.enGeneralAlarms.NOT_ACTIVATED;
        }
        public Site(string password,
                    enConnectStatus connectStatus,
                    PSS_SystemInformation systemInformation)
            : base(password, connectStatus, systemInformation)
        {
            // Reads systemInfo from the base class rather than the systemInformation parameter, so
            // it depends on the base constructor having stored that value; C# runs the base
            // constructor before this body.
            _generalSystemType = SystemTypes.GetGeneralSystemType(systemInfo.systemType);
            _generalAlarm = Alarms.enGeneralAlarms.NOT_ACTIVATED;
        }

        #region Properties

        /// <summary>
        /// Setting either property raises no event; to notify listeners, call the matching Invoke_
        /// method after setting it.
        /// </summary>
        public enGeneralSystemTypes generalSystemType
        {
            get { return _generalSystemType; }
            set { _generalSystemType = value; }
        }

        public Alarms.enGeneralAlarms generalAlarm
        {
            get { return _generalAlarm; }
            set { _generalAlarm = value; }
        }

        #endregion
    }
}
