using System;
using System.Text;
using System.IO;
using System.Runtime;
using System.Net.Sockets;

namespace rensalix
{
    ///<summary>
    /// RensaLix Sub-class: Alarms - this class provides the PCU alarm text and PCU alarm group enumeration
    ///</summary>
    public class Alarms
    {
        ///////////////////////////////////////////////////////
        // START PCU ALARM (EXTERNAL ALARMS) GROUPING MACROS //
        ///////////////////////////////////////////////////////
        /// <summary>
        /// Alarm indexes up to this index are the standard PCU internal alarms; starting from the index after this index, up to and including the EXTERNAL_ALARMS_LAST_INDEX are the external alarms
        /// </summary>
        public const int EXTERNAL_ALARMS_START_INDEX = 24;

        /// <summary>
        /// Last alarm bit index part of the external alarms
        /// </summary>
        public const int EXTERNAL_ALARMS_LAST_INDEX = 39;
        //////////////////////////////////////////////////////
        // END PCU ALARM (EXTERNAL ALARMS) GROUPING MACROS  //
        //////////////////////////////////////////////////////
        public Alarms()
        {
        }

        ///<summary>
        /// This is an ALARM ENUMERATION OF THE ALARMS LISTED THEREIN
        ///</summary>
        public enum enAlarms : int
        {///ALARM LIST / CODE MAPPING
            /// <summary>
            /// Values are zero-based bit indexes and must stay in step with alarmTexts and
            /// normal_alarmTexts, each 40 entries from 0 to 39. EXT_ALARM_0 is 24, equal to
            /// EXTERNAL_ALARMS_START_INDEX, and EXT_ALARM_15 is 39, equal to
            /// EXTERNAL_ALARMS_LAST_INDEX, so the range holds 16 external alarms.
            /// </summary>
            LOW_SYSTEM_VOLTAGE = 0x0,
			HIGH_SYSTEM_VOLTAGE = 0x1,
			LOAD_BATTERY_DISCONNECTION = 0x2,
			/// <summary>
			/// Each priority default is an index into alarmPriorityTexts, where 0 is Clear and 5 is
			/// Critical. For example, LOW_SYSTEM_VOLTAGE defaults to 5, shown as "Critical", and
			/// HIGH_DISTRIBUTION_LOAD defaults to 1, shown as "Indeterminate".
			/// </summary>
			MAINS_ERROR = 0x3,
			DISTRIBUTION_FUSE_FAILURE = 0x4,
			AC_LOW_VOLTAGE = 0x5,
			BATTERY_FAILURE = 0x6,
			MODULE_FAILURE = 0x7,
			HIGH_BATTERY_TEMPERATURE = 0x8,
			SYMMETRY_FAULT = 0x9,
			BATTERY_FUSE_FAILURE = 0xa,
			HIGH_LOAD = 0xb,
			AC_HIGH_VOLTAGE = 0xc,
			URGENT_MODULE_FAILURE = 0xd,
			COMMUNICATION_FAILURE = 0xe,
			PLD_1_DISCONNECTION = 0xf,
			TEMP_PROBE_FAILURE = 0x10,
			HIGH_DISTRIBUTION_LOAD = 0x11,
			BATTERY_IS_DISCHARGING = 0x12,
			OVERVOLTAGE_SHUTDOWN = 0x13,
			LOW_BATTERY_TEMPERATURE = 0x14,
			PLD_2_DISCONNECTION = 0x15,
			PLD_3_DISCONNECTION = 0x16,
			ALARMS_ARE_BLOCKED = 0x17,
			/// <summary>
			/// The text tables number external alarms from 1, so EXT_ALARM_0 at index 24 is shown
			/// as "EXT. ALARM 1" and EXT_ALARM_15 as "EXT. ALARM 16".
			/// </summary>
			EXT_ALARM_0 = 0x18,
			EXT_ALARM_1 = 0x19,
			EXT_ALARM_2 = 0x1a,
			EXT_ALARM_3 = 0x1b,
			EXT_ALARM_4 = 0x1c,
			EXT_ALARM_5 = 0x1d,
			EXT_ALARM_6 = 0x1e,
			EXT_ALARM_7 = 0x1f,
			EXT_ALARM_8 = 0x20,
			EXT_ALARM_9 = 0x21,
			EXT_ALARM_10 = 0x22,
			EXT_ALARM_11 = 0x23,
			EXT_ALARM_12 = 0x24,
			EXT_ALARM_13 = 0x25,
			EXT_ALARM_14 = 0x26,
			EXT_ALARM_15 = 0x27
        }

        ///<summary>
        /// This is the GENERAL ALARM STATE enumeration (index into the general alarm text arrays)
        ///</summary>
        public enum enGeneralAlarms : int
        {
            /// <summary>
            /// Values 0 to 4 index the five entries of generalAlarmTexts and pcuGeneralAlarmTexts.
            /// A new state needs an entry at the same position in both arrays.
            /// </summary>
            NOT_ACTIVATED = 0,
            NORMAL = 1,
            NOT_RESPONDING = 2,
            /// <summary>
            /// ALARM shares the value 3 with MAINS_ERROR in the alarm enums, so a general state
            /// must never be used as an alarm bit index.
            /// </summary>
            ALARM = 3,
            DISCONNECTED = 4
        }

        ///<summary>
        /// This is an ALARM ENUMERATION OF THE ALARMS LISTED THEREIN (FOR PCC)
        ///</summary>
        public enum enPCC_Alarms : int
        {///ALARM LIST / CODE MAPPING
			LOW_SYSTEM_VOLTAGE = 0,
			HIGH_SYSTEM_VOLTAGE = 1,
			LOAD_BATTERY_DISCONNECTION = 2,
			MAINS_ERROR = 3,
			DISTRIBUTION_FUSE_FAILURE = 4,
			/// <summary>
			/// Index 5 here is EARTH_FAILURE and index 12 is BATTERY_FUSE_DISCONNECTED, so PCC
			/// codes must be looked up in PCC_alarmTexts, not in the tables used by the other
			/// enums.
			/// </summary>
			EARTH_FAILURE = 5,
			BATTERY_FAILURE = 6,
			MODULE_FAILURE = 7,
			HIGH_BATTERY_TEMPERATURE = 8,
			SYMMETRY_FAULT = 9,
			BATTERY_FUSE_FAILURE = 10,
			HIGH_LOAD = 11,
			BATTERY_FUSE_DISCONNECTED = 12,
			URGENT_MODULE_FAILURE = 13,
			COMMUNICATION_FAILURE = 14,
			PARTIAL_LOAD_DISCONNECTION = 15,
			TEMP_PROBE_FAILURE = 16,
			HIGH_DISTRIBUTION_LOAD = 17,
			BATTERY_IS_DISCHARGING = 18,
			OVERVOLTAGE_SHUTDOWN = 19,
			LOW_BATTERY_TEMPERATURE = 20,
			/// <summary>
			/// The two reserved codes keep the later alarms at fixed indexes. Removing them would
			/// shift ALARMS_ARE_BLOCKED and every external alarm.
			/// </summary>
			RESERVED_21 = 21,
            RESERVED_22 = 22,
            ALARMS_ARE_BLOCKED = 23,
			EXT_ALARM_0 = 24,
			EXT_ALARM_1 = 25,
			EXT_ALARM_2 = 26,
			EXT_ALARM_3 = 27,
			EXT_ALARM_4 = 28,
			EXT_ALARM_5 = 29,
			EXT_ALARM_6 = 30,
			EXT_ALARM_7 = 31,
			EXT_ALARM_8 = 32,
			EXT_ALARM_9 = 33,
			EXT_ALARM_10 = 34,
			EXT_ALARM_11 = 35,
			EXT_ALARM_12 = 36,
			EXT_ALARM_13 = 37,
			EXT_ALARM_14 = 38,
			EXT_ALARM_15 = 39
		}

		/// <summary>
		/// Same names and values as enACx_Alarms and enAlarms from 0 to 39, so a code can be
		/// converted between these three enums by its integer value.
		/// </summary>
		public enum enADx_Alarms : int
		{//SYSTEM ALARM LIST / CODE MAPPING
			LOW_SYSTEM_VOLTAGE = 0,
			HIGH_SYSTEM_VOLTAGE = 1,
			LOAD_BATTERY_DISCONNECTION = 2,
			MAINS_ERROR = 3,
			DISTRIBUTION_FUSE_FAILURE = 4,
			AC_LOW_VOLTAGE = 5,
			BATTERY_FAILURE = 6,
			MODULE_FAILURE = 7,
			HIGH_BATTERY_TEMPERATURE = 8,
			SYMMETRY_FAULT = 9,
			BATTERY_FUSE_FAILURE = 10,
			HIGH_LOAD = 11,
			AC_HIGH_VOLTAGE = 12,
			URGENT_MODULE_FAILURE = 13,
			COMMUNICATION_FAILURE = 14,
			PLD_1_DISCONNECTION = 15,
			TEMP_PROBE_FAILURE = 16,
			HIGH_DISTRIBUTION_LOAD = 17,
			BATTERY_IS_DISCHARGING = 18,
			OVERVOLTAGE_SHUTDOWN = 19,
			LOW_BATTERY_TEMPERATURE = 20,
			PLD_2_DISCONNECTION = 21,
			PLD_3_DISCONNECTION = 22,
			ALARMS_ARE_BLOCKED = 23,
			EXT_ALARM_0 = 24,
			EXT_ALARM_1 = 25,
			EXT_ALARM_2 = 26,
			EXT_ALARM_3 = 27,
			EXT_ALARM_4 = 28,
			EXT_ALARM_5 = 29,
			EXT_ALARM_6 = 30,
			EXT_ALARM_7 = 31,
			EXT_ALARM_8 = 32,
			EXT_ALARM_9 = 33,
			EXT_ALARM_10 = 34,
			EXT_ALARM_11 = 35,
			EXT_ALARM_12 = 36,
			EXT_ALARM_13 = 37,
			EXT_ALARM_14 = 38,
			EXT_ALARM_15 = 39
		}

		public enum enACx_Alarms : int
		{//NORMAL SYSTEM ALARM LIST / CODE MAPPING
			LOW_SYSTEM_VOLTAGE = 0,
			HIGH_SYSTEM_VOLTAGE = 1,
			LOAD_BATTERY_DISCONNECTION = 2,
			MAINS_ERROR = 3,
			DISTRIBUTION_FUSE_FAILURE = 4,
			AC_LOW_VOLTAGE = 5,
			BATTERY_FAILURE = 6,
			MODULE_FAILURE = 7,
			HIGH_BATTERY_TEMPERATURE = 8,
			SYMMETRY_FAULT = 9,
			BATTERY_FUSE_FAILURE = 10,
			HIGH_LOAD = 11,
			AC_HIGH_VOLTAGE = 12,
			URGENT_MODULE_FAILURE = 13,
			COMMUNICATION_FAILURE = 14,
			PLD_1_DISCONNECTION = 15,
			TEMP_PROBE_FAILURE = 16,
			HIGH_DISTRIBUTION_LOAD = 17,
			BATTERY_IS_DISCHARGING = 18,
			OVERVOLTAGE_SHUTDOWN = 19,
			LOW_BATTERY_TEMPERATURE = 20,
			PLD_2_DISCONNECTION = 21,
			PLD_3_DISCONNECTION = 22,
			ALARMS_ARE_BLOCKED = 23,
			EXT_ALARM_0 = 24,
			EXT_ALARM_1 = 25,
			EXT_ALARM_2 = 26,
			EXT_ALARM_3 = 27,
			EXT_ALARM_4 = 28,
			EXT_ALARM_5 = 29,
			EXT_ALARM_6 = 30,
			EXT_ALARM_7 = 31,
			EXT_ALARM_8 = 32,
			EXT_ALARM_9 = 33,
			EXT_ALARM_10 = 34,
			EXT_ALARM_11 = 35,
			EXT_ALARM_12 = 36,
			EXT_ALARM_13 = 37,
			EXT_ALARM_14 = 38,
			EXT_ALARM_15 = 39
		}

		/// <summary>
		/// Hybrid codes run from 0 to 63, matching the 64 entries of hybrid_alarmTexts and
		/// hybridSystemsAlarmPriorityDefaults. Index 2 is LOW_VOLTAGE_DISCONNECTION instead of
		/// LOAD_BATTERY_DISCONNECTION.
		/// </summary>
		public enum enHCx_Alarms : int
		{//HYBRID SYSTEM ALARM LIST / CODE MAPPING
			LOW_SYSTEM_VOLTAGE = 0,
			HIGH_SYSTEM_VOLTAGE = 1,
			LOW_VOLTAGE_DISCONNECTION = 2,
			MAINS_ERROR = 3,
			DISTRIBUTION_FUSE_FAILURE = 4,
			AC_LOW_VOLTAGE = 5,
			BATTERY_FAILURE = 6,
			MODULE_FAILURE = 7,
			HIGH_BATTERY_TEMPERATURE = 8,
			SYMMETRY_FAULT = 9,
			BATTERY_FUSE_FAILURE = 10,
			HIGH_LOAD = 11,
			AC_HIGH_VOLTAGE = 12,
			URGENT_MODULE_FAILURE = 13,
			COMMUNICATION_FAILURE = 14,
			PLD_1_DISCONNECTION = 15,
			TEMP_PROBE_FAILURE = 16,
			HIGH_DISTRIBUTION_LOAD = 17,
			BATTERY_IS_DISCHARGING = 18,
			OVERVOLTAGE_SHUTDOWN = 19,
			LOW_BATTERY_TEMPERATURE = 20,
			PLD_2_DISCONNECTION = 21,
			PLD_3_DISCONNECTION = 22,
			ALARMS_ARE_BLOCKED = 23,
			EXT_ALARM_0 = 24,
			EXT_ALARM_1 = 25,
			EXT_ALARM_2 = 26,
			EXT_ALARM_3 = 27,
			EXT_ALARM_4 = 28,
			EXT_ALARM_5 = 29,
			EXT_ALARM_6 = 30,
			EXT_ALARM_7 = 31,
			EXT_ALARM_8 = 32,
			EXT_ALARM_9 = 33,
			EXT_ALARM_10 = 34,
			EXT_ALARM_11 = 35,
			EXT_ALARM_12 = 36,
			EXT_ALARM_13 = 37,
			EXT_ALARM_14 = 38,
			EXT_ALARM_15 = 39,
			/// <summary>
			/// Codes from 40 up exist only for hybrid systems. The normal tables stop at 39, so
			/// indexing them with these codes throws IndexOutOfRangeException.
			/// </summary>
			FUEL_LEVEL_LOW = 40,
			GENSET_ALARM = 41,
			GENSET_BATTERY_FAILURE = 42,
			GENSET_BATTERY_DISCHARGED = 43,
			GENSET_CONNECTION_INTERRUPTED = 44,
			GROUND_FAULT = 45,
			PV_SURGE_FAIL = 46,
			PV_ARRAY_DISCONNECTED = 47,
			DISTRIBUTION_SURGE_ARRESTER_FAILURE = 48,
			RESERVED_49 = 49,
			RESERVED_50 = 50,
			RESERVED_51 = 51,
			RESERVED_52 = 52,
			RESERVED_53 = 53,
			RESERVED_54 = 54,
			RESERVED_55 = 55,
			GENSET_ON_STATE = 56,
			GENSET_MAINTENANCE = 57,
			RESERVED_58 = 58,
			RESERVED_59 = 59,
			RESERVED_60 = 60,
			RESERVED_61 = 61,
			RESERVED_62 = 62,
			RESERVED_63 = 63
		}

        ///<summary>
        /// Global general alarm text array (applicable in PowerCombiners)
        /// </summary>
        public static readonly String[] generalAlarmTexts = new String[]
		{
			"",
            "NORMAL",
			"NO RESPONSE",
			"ALARM",
			"DISCONNECTED"
		};
		
		///<summary>
        /// Global general alarm text array (applicable in PCU)
        /// </summary>
		public static readonly String[] pcuGeneralAlarmTexts = new String[]
		{
            "",
            "NORMAL",
            "NO RESPONSE FROM SERVER",
            "ALARM",
            "SERVER DISCONNECTED"
        };

        ///<summary>
        /// This is the PCC ALARM TEXT enumeration
        ///</summary>
        ///
        public static readonly String[] PCC_alarmTexts = new String[]
         {//ALARM LIST
			 "LOW SYSTEM VOLTAGE",
			 "HIGH SYSTEM VOLTAGE",
			 "LOAD/BATTERY DISCONNECTION",
			 "MAINS ERROR",
			 "DISTRIBUTION FUSE FAILURE",
			 "EARTH FAILURE",
			 "BATTERY FAILURE",
			 "MODULE FAILURE",
			 "HIGH BATTERY TEMPERATURE",
			 "SYMMETRY FAULT",
			 "BATTERY FUSE FAILURE",
			 "HIGH LOAD",
			 "BATTERY FUSE DISCONNECTED",
			 "URGENT MODULE FAILURE",
			 "COMMUNICATION FAILURE",
			 "PARTIAL LOAD DISCONNECTION",
			 "TEMP.PROBE FAILURE",
			 "HIGH DISTRIBUTION LOAD",
			 "BATTERY IS DISCHARGING",
			 "OVERVOLTAGE SHUTDOWN",
			 "LOW BATTERY TEMPERATURE",
			 "RESERVED",
             "RESERVED",
             "ALARMS ARE BLOCKED",
			 "EXT. ALARM 1",
			 "EXT. ALARM 2",
			 "EXT. ALARM 3",
			 "EXT. ALARM 4",
			 "EXT. ALARM 5",
			 "EXT. ALARM 6",
			 "EXT. ALARM 7",
			 "EXT. ALARM 8",
			 "EXT. ALARM 9",
			 "EXT. ALARM 10",
			 "EXT. ALARM 11",
			 "EXT. ALARM 12",
			 "EXT. ALARM 13",
			 "EXT. ALARM 14",
			 "EXT. ALARM 15",
			 "EXT. ALARM 16"
         };
        
        ///<summary>
        /// This is the NORMAL SYSTEM ALARM TEXT enumeration
        ///</summary>
        public static readonly String[] normal_alarmTexts = new String[]
         {//ALARM LIST
			 "LOW SYSTEM VOLTAGE",
			 "HIGH SYSTEM VOLTAGE",
			 "LOAD/BATTERY DISCONNECTION",
			 "MAINS ERROR",
			 "DISTRIBUTION FUSE FAILURE",
			 "AC LOW VOLTAGE",//SYSTEM REQUIREMENTS CHANGE
			 "BATTERY FAILURE",
			 "MODULE FAILURE",
			 "HIGH BATTERY TEMPERATURE",
			 "SYMMETRY FAULT",
			 "BATTERY FUSE FAILURE",
			 "HIGH LOAD",
			 "AC HIGH VOLTAGE",//SYSTEM REQUIREMENTS CHANGE
			 "URGENT MODULE FAILURE",
			 "COMMUNICATION FAILURE",
			 "PLD 1 DISCONNECTION",//SYSTEM REQUIREMENTS CHANGE
			 "TEMP.PROBE FAILURE",
			 "HIGH DISTRIBUTION LOAD",
			 "BATTERY IS DISCHARGING",
			 "OVERVOLTAGE SHUTDOWN",
			 "LOW BATTERY TEMPERATURE",
			 "PLD 2 DISCONNECTION",//SYSTEM REQUIREMENTS CHANGE
			 "PLD 3 DISCONNECTION",//SYSTEM REQUIREMENTS CHANGE
			 "ALARMS ARE BLOCKED",
			 "EXT. ALARM 1",
			 "EXT. ALARM 2",
			 "EXT. ALARM 3",
			 "EXT. ALARM 4",
			 "EXT. ALARM 5",
			 "EXT. ALARM 6",
			 "EXT. ALARM 7",
			 "EXT. ALARM 8",
			 "EXT. ALARM 9",
			 "EXT. ALARM 10",
			 "EXT. ALARM 11",
			 "EXT. ALARM 12",
			 "EXT. ALARM 13",
			 "EXT. ALARM 14",
			 "EXT. ALARM 15",
			 "EXT. ALARM 16"
        };

        ///<summary>
        /// This is the HYBRID SYSTEM ALARM TEXT enumeration
        ///</summary>
        public static readonly String[] hybrid_alarmTexts = new String[]
         {//ALARM LIST
			 "LOW SYSTEM VOLTAGE",
			 "HIGH SYSTEM VOLTAGE",
			 "LOW VOLTAGE DISCONNECTION",//SYSTEM REQUIREMENTS CHANGE
			 "MAINS ERROR",
			 "DISTRIBUTION FUSE FAILURE",
			 "AC LOW VOLTAGE",//SYSTEM REQUIREMENTS CHANGE
			 "BATTERY FAILURE",
			 "MODULE FAILURE",
			 "HIGH BATTERY TEMPERATURE",
			 "SYMMETRY FAULT",
			 "BATTERY FUSE FAILURE",
			 "HIGH LOAD",
			 "AC HIGH VOLTAGE",//SYSTEM REQUIREMENTS CHANGE
			 "URGENT MODULE FAILURE",
			 "COMMUNICATION FAILURE",
			 "PLD 1 DISCONNECTION",//SYSTEM REQUIREMENTS CHANGE
			 "TEMP.PROBE FAILURE",
			 "HIGH DISTRIBUTION LOAD",
			 "BATTERY IS DISCHARGING",
			 "OVERVOLTAGE SHUTDOWN",
			 "LOW BATTERY TEMPERATURE",
			 "PLD 2 DISCONNECTION",//SYSTEM REQUIREMENTS CHANGE
			 "PLD 3 DISCONNECTION",//SYSTEM REQUIREMENTS CHANGE
			 "ALARMS ARE BLOCKED",
			 "EXT. ALARM 1",
			 "EXT. ALARM 2",
			 "EXT. ALARM 3",
			 "EXT. ALARM 4",
			 "EXT. ALARM 5",
			 "EXT. ALARM 6",
			 "EXT. ALARM 7",
			 "EXT. ALARM 8",
			 "EXT. ALARM 9",
			 "EXT. ALARM 10",
			 "EXT. ALARM 11",
			 "EXT. ALARM 12",
			 "EXT. ALARM 13",
			 "EXT. ALARM 14",
			 "EXT. ALARM 15",
			 "EXT. ALARM 16",
			 "FUEL LEVEL LOW",
			 "GENSET ALARM",
			 "GENSET BATTERY FAILURE",
			 "GENSET BATTERY DISCHARGED",
			 "GENSET CONNECTION INTERRUPTED",
			 "GROUND FAULT",
			 "PV SURGE FAIL",
			 "PV ARRAY DISCONNECTED",
			 "DISTRIBUTION SURGE ARRESTER FAILURE",
			 "GENSET FAILED TO START",
			 "GENSET ON MANUAL MODE",
             "RESERVED",
             "RESERVED",
             "RESERVED",
             "RESERVED",
             "RESERVED",
             "GENSET ON STATE",
             "GENSET MAINTENANCE",
             "SD CARD ERROR",
             "RESERVED",
             "RESERVED",
             "RESERVED",
             "RESERVED",
             "RESERVED"
         };

        ///<summary>
        /// This is the pcu ALARM TEXT enumeration
        ///</summary>
        public static readonly String[] alarmTexts = new String[]
         {//ALARM LIST
			 "LOW SYSTEM VOLTAGE",
			 "HIGH SYSTEM VOLTAGE",
			 "LOAD/BATTERY DISCONNECTION",
			 "MAINS ERROR",
			 "DISTRIBUTION FUSE FAILURE",
			 "AC LOW VOLTAGE",//SYSTEM REQUIREMENTS CHANGE
			 "BATTERY FAILURE",
			 "MODULE FAILURE",
			 "HIGH BATTERY TEMPERATURE",
			 "SYMMETRY FAULT",
			 "BATTERY FUSE FAILURE",
			 "HIGH LOAD",
			 "AC HIGH VOLTAGE",//SYSTEM REQUIREMENTS CHANGE
			 "URGENT MODULE FAILURE",
			 "COMMUNICATION FAILURE",
			 "PLD 1 DISCONNECTION",//SYSTEM REQUIREMENTS CHANGE
			 "TEMP.PROBE FAILURE",
			 "HIGH DISTRIBUTION LOAD",
			 "BATTERY IS DISCHARGING",
			 "OVERVOLTAGE SHUTDOWN",
			 "LOW BATTERY TEMPERATURE",
			 "PLD 2 DISCONNECTION",//SYSTEM REQUIREMENTS CHANGE
			 "PLD 3 DISCONNECTION",//SYSTEM REQUIREMENTS CHANGE
			 "ALARMS ARE BLOCKED",
			 "EXT. ALARM 1",
			 "EXT. ALARM 2",
			 "EXT. ALARM 3",
			 "EXT. ALARM 4",
			 "EXT. ALARM 5",
			 "EXT. ALARM 6",
			 "EXT. ALARM 7",
			 "EXT. ALARM 8",
			 "EXT. ALARM 9",
			 "EXT. ALARM 10",
			 "EXT. ALARM 11",
			 "EXT. ALARM 12",
			 "EXT. ALARM 13",
			 "EXT. ALARM 14",
			 "EXT. ALARM 15",
			 "EXT. ALARM 16"
         };

        ///<summary>
        /// This is the PCU alarm priority TEXT enumeration
        ///</summary>
        public static readonly String[] alarmPriorityTexts = new string[]
         {//ALARM LIST
             "Clear",
             "Indeterminate",
             "Warning",
             "Minor",
             "Major",
             "Critical"
        };

        /// <summary>
        /// These are the priority defaults for the NORMAL SYSTEMS
        /// </summary>
        public static readonly byte[] normalSystemsAlarmPriorityDefaults = new byte[]
        {
            5, 4, 5, 2, 3, 2, 2, 3, 2, 2, 4, 2, 2, 4, 4, 4, 2, 1, 2, 5, 2, 4, 4, 2, 2, 
            2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2
        };
        
        /// <summary>
        /// These are the priority defaults for the HYBRID SYSTEMS
        /// </summary>
        public static readonly byte[] hybridSystemsAlarmPriorityDefaults = new byte[]
        {
            5, 4, 5, 2, 3, 2, 2, 3, 2, 2, 4, 2, 2, 4, 4, 4, 2, 1, 2, 5, 2, 4, 4, 2, 2, 
            2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 4, 4, 3, 4, 5, 3, 3, 3, 4, 
            2, 1, 1, 1, 1, 1, 1, 2, 2, 1, 1, 1, 1, 1
        };
        
        /// <summary>
        /// These are the priority defaults for the external alarms of HYBRID and NORMAL SYSTEMS
        /// </summary>
        public static readonly byte[] externalAlarmPriorityDefaults = new byte[]
        {
            2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2
        };

        
    }

    internal class clsMyCommon
    {
        public clsMyCommon()
        {
        }
    }

    public class TCPpcu : SiteData
    {//THIS COMMUNICATES WITH A PCU VIA TCP/IP

        //////////////////////
        // INDIVIDUAL PCU'S //
        //////////////////////

        /// <summary>
        /// LEVEL 1: Individual PCU Manager
        /// Name of the TCP Commlink Server that this PCU is connected to (primary key for server manager)
        /// </summary>
        string _serverKey;
        public string serverKey
        {
            get{ return _serverKey; }
            set{ _serverKey = value; }
        }

        /// <summary>
        /// LEVEL 1: Individual PCU Manager
        /// Name of the node used when showing this PCU in the treeview
        /// </summary>
        string _pcuNodeName;
        public string pcuNodeName
        {
            get{ return _pcuNodeName; }
            set{ _pcuNodeName = value; }
        }

        /// <summary>
        /// LEVEL 1: Individual PCU Manager
        /// Name of the parent node of this PCU in the treeview
        /// </summary>
        string _pcuParentNodeName;
        public string pcuParentNodeName
        {
            get { return _pcuParentNodeName; }
            set { _pcuParentNodeName = value; }
        }

        bool _alarmsAcknowledged;
        public bool alarmsAcknowledged
        {
            get { return _alarmsAcknowledged; }
            set { _alarmsAcknowledged = value; }
        }

        /// <summary>
        /// Leaves every key and name null and alarmsAcknowledged false, so callers must set
        /// serverKey before it can be used as the server manager key.
        /// </summary>
        public TCPpcu()
        {
            _serverKey = null;
            _pcuNodeName = null;
            _pcuParentNodeName = null;
        }

        public TCPpcu(string serverKey, string pcuParentNodeName, string password, TCP_Response_CL.s_TCP_ConnectInfo connectingInfo)
            : base(password, enConnectStatus.UNDEFINED, connectingInfo)
        {
            _serverKey = serverKey;

            string pcuNodeName = connectingInfo.systemName;
            // Only an empty systemName is replaced. A null name is kept as null. The fallback
            // reads connectInfo from the base class, which the base constructor has already
            // filled, and gives "#" followed by the address text.
            if (pcuNodeName == "")
            {
                pcuNodeName = String.Format("#{0}", connectInfo.address.ToString());
            }
            _pcuNodeName = pcuNodeName;

            _pcuParentNodeName = pcuParentNodeName;

            // Every newly built PCU starts with its alarms unacknowledged.
            _alarmsAcknowledged = false;
        }
    }
}

namespace rensalix
{
    /// <summary>
    /// NewLine is the constant CrLf on every platform and does not follow Environment.NewLine.
    /// </summary>
    public sealed class ControlChars
    {

        /// <summary>
        /// Back (BKSP) ASCII symbol
        /// </summary>
        public const char Back = '\b';

        /// <summary>
        /// Carriage Return (CR) ASCII symbol
        /// </summary>
        public const char Cr = '\x000D';

        /// <summary>
        /// Combination Cr & Lf Control characters (ASCII 0x0D & ASCII 0x0A)
        /// </summary>
        public const string CrLf = "\r\n";

        /// <summary>
        /// Form Feed (FF) ASCII symbol
        /// </summary>
        public const char FormFeed = '\f';

        /// <summary>
        /// Line Feed (LF) ASCII symbol
        /// </summary>
        public const char Lf = '\x000A';

        /// <summary>
        /// A string that holds the platform-specific newline character.
        /// </summary>
        public const string NewLine = CrLf;

        /// <summary>
        /// Null ASCII symbol
        /// </summary>
        public const char NullChar = '\x0000';

        /// <summary>
        /// Quotation Mark (doubled) ASCII symbol
        /// </summary>
        public const char Quote = '"';

        /// <summary>
        /// Horizontal Tab ASCII Symbol
        /// </summary>
        public const char Tab = '\x0009';

        /// <summary>
        /// Vertical Tab ASCII SYmbol
        /// </summary>
        public const char VerticalTab = '\x000B';
    }
}

namespace rensalix
{
    ///<summary>
    /// RensaLix Sub-class: TCP_Globals - this class provides the constants and enumeration used in the TCP communication
    ///</summary>
    public sealed class TCP_Globals
    {
        /// <summary>
        /// This is the TCP Connect event response enumeration
        /// </summary>
        public enum enConnectResponseEvents : int
        {
            /// <summary>
            /// Connect process completed or connection is already open
            /// </summary>
            COMPLETED = 0x0,
            /// <summary>
            /// Client list is full and maximum client connection limit has been reached
            /// </summary>
            CLIENT_LIST_FULL = 0x1,
            /// <summary>
            /// Client list already contains the specified remote client
            /// </summary>
            ALREADY_CONTAINS_REMOTE_CLIENT = 0x2,
            /// <summary>
            /// Socket error has been detected that resulted in the automated closing of connection
            /// </summary>
            FAILED_FOR_SOCKET_ERROR = 0x3,
            /// <summary>
            /// Exception has been detected that resulted in the automated closing of connection
            /// </summary>
            FAILED_FOR_EXCEPTION = 0x4,
            /// <summary>
            /// After failure retries the connection was failed
            /// </summary>
            CONNECTING_FAILED = 0x5
        }

        /// <summary>
        /// This is the TCP Response event response enumeration
        /// </summary>
        public enum enResponseEvents : int
        {
            /// <summary>
            /// Successful response reception
            /// </summary>
            RESPONSE_COMPLETED = 0,
            /// <summary>
            /// Delay detected in the retreval of the complete response
            /// </summary>
            RESPONSE_DELAY = 1,
            /// <summary>
            /// Remote client is not responding to send request
            /// </summary>
            NO_RESPONSE = 2,
            /// <summary>
            /// Send request was cancelled because there is no connection to remote client
            /// </summary>
            REQUEST_CANCELLED_FOR_NOT_CONNECTED = 3,
            /// <summary>
            /// Send request was cancelled because the request buffer is full
            /// </summary>
            REQUEST_CANCELLED_FOR_FULL_REQUEST_BUFFER = 4,
            /// <summary>
            /// Socket error has been detected that resulted in the automated closing of connection
            /// </summary>
            SOCKET_ERROR_DETECTED = 5,
            /// <summary>
            /// Exception has been detected that resulted in the automated closing of connection
            /// </summary>
            EXCEPTION_DETECTED = 6
        }

        /// <summary>
        /// This is the TCP Disconnect event response enumeration
        /// </summary>
        public enum enDisconnectResponseEvents : int
        {
            /// <summary>
            /// Successful disconnection
            /// </summary>
            DISCONNECT_SUCCESSFUL = 0,
            /// <summary>
            /// Socket error has been detected that resulted in the disconnection
            /// </summary>
            DISCONNECT_FOR_SOCKET_ERR = 1,
            /// <summary>
            /// Remote client is already disconnected
            /// </summary>
            ALREADY_DISCONNECTED = 2,
            /// <summary>
            /// Disconnection failed because remote client present in the client list
            /// </summary>
            DISCONNECT_FAILED = 3
        }

        /// <summary>
        /// This is the TCP debug event enumeration
        /// </summary>
        public enum enDebugEvents : int
        {
            /// <summary>
            /// Debug process started
            /// </summary>
            DEBUGGING_STARTED = 0,
            /// <summary>
            /// Client has been connected
            /// </summary>
            CLIENT_CONNECTED = 1,
            /// <summary>
            /// Request sent to PCU
            /// </summary>
            REQUEST_MESSAGE_SENT = 2,
            /// <summary>
            /// Response received from PCU
            /// </summary>
            RESPONSE_MESSAGE_RECEIVED = 3,
            /// <summary>
            /// Internal message received from PowerCombiner
            /// </summary>
            INTERNAL_MESSAGE_RECEIVED = 4,
            /// <summary>
            /// External TCP message received
            /// </summary>
            TCP_MESSAGE_RECEIVED = 5,
            /// <summary>
            /// Delay detected in the response of the remote client
            /// </summary>
            RESPONSE_DELAY_DETECTED = 6,
            /// <summary>
            /// Communication with remote client has exceeded the time-out value
            /// </summary>
            REMOTE_NOT_RESPONDING = 7,
            /// <summary>
            /// Header signature error detected in the received data
            /// </summary>
            HEAD_ERROR = 8,
            /// <summary>
            /// Status bit error detected in the received data
            /// </summary>
            TCP_STATUS_ERROR = 9,
            /// <summary>
            /// PowerCombiner internal status error detected
            /// </summary>
            STATUS_ERROR = 10,
            /// <summary>
            /// CRC security error detected in received data
            /// </summary>
            CRC_ERROR = 11,
            /// <summary>
            /// Buffer full corruption occured on received data
            /// </summary>
            DAMAGED_DATA_RECEIVED = 12,
            /// <summary>
            /// Client has been closed
            /// </summary>
            CLIENT_CLOSED = 13,
            /// <summary>
            /// Client is removed from the client list
            /// </summary>
            REMOTE_CLIENT_REMOVED = 14,
            /// <summary>
            /// Remote PCU is removed from monitored PCU list
            /// </summary>
            REMOTE_PCU_REMOVED = 15,
            /// <summary>
            /// Debugging has been stopped
            /// </summary>
            DEBUGGING_STOPPED = 16
        }


        
    }
}

namespace rensalix
{
    /// <summary>
    /// Holds the per-connection state for one remote PCU: its socket, receive buffers, current send
    /// request and counters. Received data arrives in packets of at most DATA_SIZE bytes, and
    /// partial messages are joined in ms_incompleteMessage.
    /// </summary>
    internal class TCPclientManagement
    {
        /// <summary>
        /// Size of one TCP packet buffer
        /// </summary>
        public const int DATA_SIZE = 1024;


        /// <summary>
        /// Key of the remote PCU client
        /// </summary>
        public string remoteKey;


        byte _systemType;
        public byte systemType
        {
            get { return _systemType; }
            // Setting systemType overwrites useAsyncReceiveMethod, so assign systemType first and
            // any manual choice of receive method after it. Codes 17 to 19 select the old stack
            // with synchronous receive, and 20 to 22 select the new stack with async receive.
            set
            {
                _systemType = value;
                switch (_systemType)
                {
                    case 17: //AD-1
                    case 18: //AD-10
                    case 19: //AD-50
                        _oldTCPstack = true;
                        useAsyncReceiveMethod = false;
                        break;
                    case 20: //AC-1
                    case 21: //AC-10
                    case 22: //AC-50
                        _oldTCPstack = false;
                        useAsyncReceiveMethod = true;
                        break;
                    // Unknown system types switch to async receive but leave _oldTCPstack as it
                    // was. A value set by an earlier 17 to 19 assignment survives a later unknown
                    // code.
                    default:
                        useAsyncReceiveMethod = true;
                        break;
                }
            }
        }
        bool _oldTCPstack;
        public bool oldTCPstack
        {
            get { return _oldTCPstack; }
        }
        /// <summary>
        /// This determines if to use or not the new (.NET LISTENING METHOD) or if to use the old method (SYNCHRONOUS SENDING AND RECEIVING METHOD)
        /// </summary>
        public bool useAsyncReceiveMethod;


        /// <summary>
        /// Client to remote PCU
        /// </summary>
        public Socket client;

        public enum enRemoteStatus : int
        {
            DISCONNECTED = 0,
            CONNECTING = 1,
            CONNECTED = 2
        }
        /// <summary>
        /// Starts as CONNECTING in the constructor and has no separate initialiser.
        /// </summary>
        public enRemoteStatus remoteStatus;


        public enum enSendRecStatus : int
        {
            INACTIVE = 0,
            SENDING = 1,
            WAIT_RECEIVE = 2,
            WAIT_DATA_AVAILABLE = 3,
            AWAITING_RESPONSE_RECEIVED = 4
        }
        /// <summary>
        /// Starts as INACTIVE and is the only state in which no send or receive is pending.
        /// </summary>
        public enSendRecStatus sendReceiveStatus;

        
        public bool beginReceiveActive;
        public byte[] recPacket;


        public short recMsgLength;
        public string recMsgID;
        public string recStatus;
        public byte[] recMsgBytes;

        
        /// <summary>
        /// Contains the bytes of incomplete packets for concatenation
        /// </summary>
        public MemoryStream ms_incompleteMessage;

        
        /// <summary>
        /// Stores information about the send request
        /// </summary>
        public TCPsendRequest sendRequest;


        /// <summary>
        /// As a byte, cntRetry holds only 0 to 255.
        /// </summary>
        public byte cntRetry;
        public int cntResponseDalay;


        public int cntInactivity;


        /// <summary>
        /// A new client always starts as CONNECTING with no send or receive in progress. The
        /// receive buffer and both memory streams are allocated here and released by
        /// DisposeComponents. The recMsg fields and cntInactivity are not set here.
        /// </summary>
        public TCPclientManagement(string remoteKey, Socket client, TCPsendRequest sendRequest)
        {
            this.remoteKey = remoteKey;

            this.client = client;
            remoteStatus = enRemoteStatus.CONNECTING;
            sendReceiveStatus = enSendRecStatus.INACTIVE;

            recPacket = new byte[DATA_SIZE];

            ms_incompleteMessage = new MemoryStream();

            ms_damagedData = new MemoryStream();

            this.sendRequest = sendRequest;

            cntRetry = 0;
            cntResponseDalay = 0;
        }

        public void ResetRecPacket()
        {
            // This swaps in a fresh DATA_SIZE array instead of clearing the old one. Any reference
            // taken to the previous buffer keeps its bytes unchanged.
            recPacket = new Byte[DATA_SIZE];
        }
        /// <summary>
        /// The retry and delay counters are reset only when a request exists. With sendRequest
        /// already null, the counters keep their values.
        /// </summary>
        public void ResetSendRequest()
        {
            if (sendRequest != null)
            {
                sendRequest.Reset();
                sendRequest = null;


                cntRetry = 0;
                cntResponseDalay = 0;
            }
        }
        /// <summary>
        /// recMsgID becomes "XX" and recStatus an empty string rather than null. These fields are
        /// only filled here, not in the constructor, so before the first call they are null.
        /// </summary>
        public void ResetRecMessage()
        {
            recMsgLength = 0;
            recMsgID = "XX";
            recStatus = "";
            recMsgBytes = null;
        }


        public MemoryStream ms_damagedData;

        /// <summary>
        /// Requires client to be non-null, so a second call throws NullReferenceException once
        /// client has been cleared below. Shutdown is called only while the socket reports
        /// Connected, because shutting down an unconnected socket throws SocketException. Close
        /// runs either way.
        /// </summary>
        public void DisposeComponents()
        {
            //Socket:
            if (client.Connected)
            {
                client.Shutdown(SocketShutdown.Both);
            }
            client.Close();
            client = null;

            //Packet (incoming data)
            recPacket = null;
            //Data bytes message:
            recMsgBytes = null;

            //Memory Stream for combining the message:
            ms_incompleteMessage.Dispose();

            //Memory stream for containing all the damaged data:
            ms_damagedData.Dispose();

            //Request data:
            ResetSendRequest();
        }
    }
}

namespace rensalix
{
    /// <summary>
    /// Stores the caller's arguments by reference. The sendBytes array is not copied, so changing
    /// it after queuing changes what is sent.
    /// </summary>
    internal class TCPinputSendRequest
    {
        public string remoteKey;
        public byte[] sendBytes;
        public TCP_IP_Port_Manager.AsyncResponseCallbackDelegate AsyncResponse_Callback;
        public object state;


        public TCPinputSendRequest(string remoteKey, byte[] sendBytes,
            TCP_IP_Port_Manager.AsyncResponseCallbackDelegate AsyncResponse_Callback, object state)
        {
            this.remoteKey = remoteKey;
            this.sendBytes = sendBytes;
            this.AsyncResponse_Callback = AsyncResponse_Callback;
            this.state = state;
        }
    }
}

namespace rensalix
{
    internal class TCPsendRequest
    {
        /// <summary>
        /// The message identifier depends on the first 2 chars of the sendBytes (SR = system responses; SW = system write operations)
        /// </summary>
        public string messageID;
        public byte msgFunction;
        public string status;


        /// <summary>
        /// Contains the raw send data bytes
        /// </summary>
        public byte[] sendBytes;
        /// <summary>
        /// Get Connect List Callback
        /// </summary>
        public TCP_IP_Port_Manager.GetConnectListCallbackDelegate GetConnectList_Callback;


        /// <summary>
        /// This determines the callback method when the request is done
        /// </summary>
        public TCP_IP_Port_Manager.AsyncResponseCallbackDelegate AsyncResponse_Callback;
        /// <summary>
        /// This determines the state reference returned during callback when request is completed
        /// </summary>
        public object state;

        public TCPsendRequest(byte[] sendBytes, TCP_IP_Port_Manager.AsyncResponseCallbackDelegate AsyncResponse_Callback, object state)
        {
            if (sendBytes != null)
            {
                // The two characters at byte offsets 3 and 4 become the message ID, so sendBytes
                // needs at least 5 bytes here and at least 6 for the status read below, or
                // Encoding.ASCII.GetString throws ArgumentOutOfRangeException. For example, bytes
                // 'S','W' at offsets 3 and 4 give "SW".
                messageID = Encoding.ASCII.GetString(sendBytes, 3, 2);
                if (messageID == "SW")
                {
                    // Only SW messages read the function byte, and they need at least 17 bytes or
                    // the index throws. Any other message ID leaves msgFunction at its default of
                    // 0. This local shadows the field, which is only set on the line after the
                    // remap.
                    byte msgFunction = sendBytes[16];
                    if (msgFunction == 11)
                    {//function 11 is handled the same way as function 13
                        msgFunction = 13;
                    }
                    this.msgFunction = msgFunction;
                }
                // The status is the single ASCII character at offset 5. When sendBytes is null,
                // messageID and status stay null rather than empty.
                status = Encoding.ASCII.GetString(sendBytes, 5, 1);
            }

            this.sendBytes = sendBytes;

            GetConnectList_Callback = null;


            this.AsyncResponse_Callback = AsyncResponse_Callback;
            this.state = state;
        }

        /// <summary>
        /// This constructor is only for connect-list requests. messageID, status, sendBytes,
        /// AsyncResponse_Callback and state all stay null, and msgFunction stays 0.
        /// </summary>
        public TCPsendRequest(TCP_IP_Port_Manager.GetConnectListCallbackDelegate GetConnectList_Callback)
        {
            this.GetConnectList_Callback = GetConnectList_Callback;
        }

        /// <summary>
        /// Used to clear all data for use in next request
        /// </summary>
        public void Reset()
        {
            // Reset sets messageID and status to empty strings, not null, and leaves msgFunction
            // unchanged. A reused request can still carry the last SW function code until the
            // byte[] constructor runs again.
            messageID = "";
            status = "";

            sendBytes = null;
            GetConnectList_Callback = null;

            AsyncResponse_Callback = null;
            state = null;
        }
    }


    /// <summary>
    /// This class is the declaration of the properies that is used to call the callback method for result output from
    /// Get Connect List method and response (send and receive) method
    /// </summary>
    public class TCPasyncResult
    {
        /// <summary>
        /// This determine the result of request
        /// </summary>
        public TCP_Globals.enResponseEvents responseEvent;
        /// <summary>
        /// This contains the response data
        /// </summary>
        public byte[] responseData;
        /// <summary>
        /// This is applicable when socket is used
        /// </summary>
        public int errorCode;
        /// <summary>
        /// Key of the remote PCU
        /// </summary>
        public string remoteKey;

        /// <summary>
        /// This returns the same object that the caller provided
        /// </summary>
        public object state;

        /// <summary>
        /// The parameterless constructor leaves responseEvent at RESPONSE_COMPLETED because that
        /// member is 0, so a result built this way reads as successful until responseEvent is set.
        /// </summary>
        public TCPasyncResult()
        { }
        /// <summary>
        /// The state is passed back to the callback unchanged, so callers can match a result to
        /// their own request by reference.
        /// </summary>
        public TCPasyncResult(TCP_Globals.enResponseEvents responseEvent, Byte[] responseData, int errorCode, string remoteKey, object state)
        {
            this.responseEvent = responseEvent;
            this.responseData = responseData;

            this.errorCode = errorCode;
            this.remoteKey = remoteKey;

            this.state = state;
        }
    }
}
