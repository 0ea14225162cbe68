/*
 * Converts one kind of response message between its byte form and a SystemData object. The
 * constructor passes the header bytes to the inherited Load, lets SystemData read the payload from
 * the whole message, and keeps the trailing byte as parity. GetBytes goes the other way. It writes
 * each SystemData field in a fixed order from offset 7, with multi-byte values in network
 * (big-endian) order and flags as single bytes. It then sets numberOfBytes, lays the base header
 * over the start of the buffer and appends a checksum byte. GetCopy chains the two: it serializes
 * this object and parses the result into a new one.
 */
using System;
using System.Text;
using System.Net;

namespace rensalix
{
    /// <summary>
    /// BYTES_NUMBER, Load, numberOfBytes and the base GetBytes come from Msg_Head; this class adds
    /// the payload and the closing checksum byte.
    /// </summary>
    public class ResponseMsg_0 : Msg_Head
    {
                
        /// <summary>
        /// Payload values; the constructor fills it from the received bytes, and GetBytes reads
        /// every field back out to serialize.
        /// </summary>
        public SystemData data;            
        /// <summary>
        /// Checksum byte at index numberOfBytes - 1; it is read from the message in the
        /// constructor, then recomputed and overwritten on each GetBytes call.
        /// </summary>
        public Byte parity;

        /// <summary>
        /// Expects a complete message whose first BYTES_NUMBER bytes are the header;
        /// Buffer.BlockCopy throws ArgumentException if msgBytes is shorter than that.
        /// </summary>
        public ResponseMsg_0(Byte[] msgBytes)
        {

            Byte[] headBytes = new Byte[BYTES_NUMBER];

            System.Buffer.BlockCopy(msgBytes, 0, headBytes, 0, BYTES_NUMBER);

            // Load sees only the header copy, so payload bytes cannot reach the header fields; it
            // runs before the parity read below, which uses numberOfBytes.
            this.Load(headBytes);

            // SystemData gets the full array, header included, not just the payload slice.
            this.data = new SystemData(msgBytes);

            // Stores the received checksum as it is. A numberOfBytes of 0 gives index -1, and that
            // read throws IndexOutOfRangeException, as does a count past the array end.
            this.parity = msgBytes[this.numberOfBytes - 1];

        }

        /// <summary>
        /// Rebuilds the message from the current field values and also updates numberOfBytes and
        /// parity on this object, so calling it changes state even when the result is discarded.
        /// </summary>
        public override Byte[] GetBytes()
        {
            // Fixed 512-byte buffer: only the first numberOfBytes bytes form the message, and
            // everything after the parity byte stays zero, so a sender must use numberOfBytes
            // rather than the array length.
            Byte[] newBytes = new Byte[512];

            // Offsets 0 to 6 are left free for the header copied in at the end; payload writing
            // starts right after them.
            int pos = 7; // de aici tine datele

            
            // HostToNetworkOrder puts the most significant byte first on any host; for a 16-bit
            // value 0x1234 (4660) the buffer gets 0x12 at offset 7 and 0x34 at offset 8.
            Byte[] auxBytes = BitConverter.GetBytes(  IPAddress.HostToNetworkOrder(data.systemVoltage)     );
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            // pos moves by auxBytes.Length, which BitConverter takes from the field's declared
            // type, so every later offset depends on the widths of all earlier fields; widening
            // one field shifts everything behind it.
            pos += auxBytes.Length; // 2 - pozitie 7:8

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.systemVoltage2));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length; // 2 - pozitie 9:10


            // Single-byte fields are copied unchanged with no byte-order step, since a lone byte
            // has nothing to swap.
            newBytes[pos] = data.systemCurrStat; pos++; // 1 - pozitie 11:11

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.systemCurrent));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;  // 2 - pozitie 12:13


            // As with the system current, the status byte comes first and its current value right
            // after it; the rectifier pair below keeps the same order.
            newBytes[pos] = data.batteryCurrStat; pos++; // 1 - pozitie 14:14
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.batteryCurrent));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length; // 2 - pozitie 15:16

             
            newBytes[pos] = data.rectifCurrStat; pos++; // // 1 - pozitie 17:17
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.rectifierCurrent));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length; // 2 - pozitie 18:19

            
            // From here to the fuse flags, eight values in a row go through the same big-endian
            // copy with no single-byte fields between them.
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.FMDTotalCurrent));// 2 - pozitie 20:21
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length; 

            
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.FMDOutputVoltage));// 2 - pozitie 22:23
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.SLITotalCurrent));// 2 - pozitie 24:25
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length; 

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.SLIOutputVoltage));// 2 - pozitie 26:27
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.SLITotalPower));// 2 - pozitie 28:29
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.FMPTotalCurrent));// 2 - pozitie 30:31
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.FPVTotalCurrent));// 2 - pozitie 32:33
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.FPWTotalCurrent));// 2 - pozitie 34:35
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            // A run of seventeen one-byte fields follows, from the fuse alarm flag through
            // moduleConfig.
            newBytes[pos] = data.fuseAlarmFlag; pos++; // // 1 - pozitie 36:36
            newBytes[pos] = data.battFuseAlarmFlag; pos++; // 1 - pozitie 37:37
            newBytes[pos] = data.mainFailureFlag; pos++; // 1 - pozitie 38:38
            // The cast keeps only the low eight bits of an integer value in C#'s default unchecked
            // context, so a temperature of -5 is sent as 251 (0xFB); reading it back as a signed
            // byte restores -5.
            newBytes[pos] = (byte)data.temperature; pos++; // 1 - pozitie 39:39
            newBytes[pos] = data.alarmRelay_1_8; pos++; // 1 - pozitie 40:40
            newBytes[pos] = data.alarmRelay_9_16; pos++; // 1 - pozitie 41:41
            // Module bytes 1 to 32 are laid out as four active bytes, then four alarm bytes. The
            // bytes for 33 to 128 come much later, after remainBattCapacity, in the same
            // active-then-alarm order.
            newBytes[pos] = data.modulesActive_1_8; pos++; // 1 - pozitie 42:42
            newBytes[pos] = data.modulesActive_9_16; pos++; // 1 - pozitie 43:43
            newBytes[pos] = data.modulesActive_17_24; pos++; // 1 - pozitie 44:44
            newBytes[pos] = data.modulesActive_25_32; pos++; // 1 - pozitie 45:45
            newBytes[pos] = data.modulesAlarm_1_8; pos++; // 1 - pozitie 46:46
            newBytes[pos] = data.modulesAlarm_9_16; pos++; // 1 - pozitie 47:47
            newBytes[pos] = data.modulesAlarm_17_24; pos++; // 1 - pozitie 48:48
            newBytes[pos] = data.modulesAlarm_25_32; pos++; // 1 - pozitie 49:49
            newBytes[pos] = data.moduleNr; pos++; // 1 - pozitie 50:50
            newBytes[pos] = data.moduleStatus; pos++; // 1 - pozitie 51:51
            newBytes[pos] = data.moduleConfig; pos++; // 1 - pozitie 52:52

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.moduleVoltage));// 2 - pozitie 53:54
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.moduleCurrent));// 2 - pozitie 55:56
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.moduleMeanCurrent));// 2 - pozitie 57:58
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            newBytes[pos] = data.batteriesNo; pos++; // 1 - pozitie 59:59

            // Sixteen symmetry voltages are written in numbered order, 1 through 16; their order
            // on the wire is set only by the order of these lines.
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage1));// 2 - pozitie 60:61
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage2));// 2 - pozitie 62:63
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage3));// 2 - pozitie 64:65
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage4));// 2 - pozitie 66:67
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage5));// 2 - pozitie 68:69
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage6));// 2 - pozitie 70:71
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage7));// 2 - pozitie 72:73
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage8));// 2 - pozitie 74:75
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage9));// 2 - pozitie 76:77
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage10));// 2 - pozitie 78:79
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage11));// 2 - pozitie 80:81
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage12));// 2 - pozitie 82:83
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage13));// 2 - pozitie 84:85
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage14));// 2 - pozitie 86:87
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage15));// 2 - pozitie 88:89
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.symmetryVoltage16));// 2 - pozitie 90:91
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            // Eight one-byte alarm, status and extra-alarm fields follow, copied as they stand.
            newBytes[pos] = data.alarmData1; pos++; // 1 - pozitie 92:92
            newBytes[pos] = data.alarmData2; pos++; // 1 - pozitie 93:93
            newBytes[pos] = data.alarmData3; pos++; // 1 - pozitie 94:94
            newBytes[pos] = data.status1; pos++; // 1 - pozitie 95:95
            newBytes[pos] = data.status2; pos++; // 1 - pozitie 96:96
            newBytes[pos] = data.status3; pos++; // 1 - pozitie 97:97
            newBytes[pos] = data.extraAlarms1; pos++; // 1 - pozitie 98:98
            newBytes[pos] = data.extraAlarms2; pos++; // 1 - pozitie 99:99

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.remainBattCapacity));// 2 - pozitie 100:101
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            // Twelve active bytes and then twelve alarm bytes continue the module groups begun
            // earlier; a receiver can tell the groups apart only by their place in this sequence.
            newBytes[pos] = data.modulesActive_33_40; pos++; // 1 - pozitie 102:102
            newBytes[pos] = data.modulesActive_41_48; pos++; // 1 - pozitie 103:103
            newBytes[pos] = data.modulesActive_49_56; pos++; // 1 - pozitie 104:104
            newBytes[pos] = data.modulesActive_57_64; pos++; // 1 - pozitie 105:105
            newBytes[pos] = data.modulesActive_65_72; pos++; // 1 - pozitie 106:106
            newBytes[pos] = data.modulesActive_73_80; pos++; // 1 - pozitie 107:107
            newBytes[pos] = data.modulesActive_81_88; pos++; // 1 - pozitie 108:108
            newBytes[pos] = data.modulesActive_89_96; pos++; // 1 - pozitie 109:109
            newBytes[pos] = data.modulesActive_97_104; pos++; // 1 - pozitie 110:110
            newBytes[pos] = data.modulesActive_105_112; pos++; // 1 - pozitie 111:111
            newBytes[pos] = data.modulesActive_113_120; pos++; // 1 - pozitie 112:112
            newBytes[pos] = data.modulesActive_121_128; pos++; // 1 - pozitie 113:113
            newBytes[pos] = data.modulesAlarm_33_40; pos++; // 1 - pozitie 114:114
            newBytes[pos] = data.modulesAlarm_41_48; pos++; // 1 - pozitie 115:115
            newBytes[pos] = data.modulesAlarm_49_56; pos++; // 1 - pozitie 116:116
            newBytes[pos] = data.modulesAlarm_57_64; pos++; // 1 - pozitie 117:117
            newBytes[pos] = data.modulesAlarm_65_72; pos++; // 1 - pozitie 118:118
            newBytes[pos] = data.modulesAlarm_73_80; pos++; // 1 - pozitie 119:119
            newBytes[pos] = data.modulesAlarm_81_88; pos++; // 1 - pozitie 120:120
            newBytes[pos] = data.modulesAlarm_89_96; pos++; // 1 - pozitie 121:121
            newBytes[pos] = data.modulesAlarm_97_104; pos++; // 1 - pozitie 122:122
            newBytes[pos] = data.modulesAlarm_105_112; pos++; // 1 - pozitie 123:123
            newBytes[pos] = data.modulesAlarm_113_120; pos++; // 1 - pozitie 124:124
            newBytes[pos] = data.modulesAlarm_121_128; pos++; // 1 - pozitie 125:125
            // Same low-eight-bit cast as temperature, so a negative module temperature goes out in
            // two's-complement form.
            newBytes[pos] = (byte)data.moduleTemperature; pos++; // 1 - pozitie 126:126
            newBytes[pos] = data.moduleFlags; pos++; // 1 - pozitie 127:127
            newBytes[pos] = data.moduleCommStatus; pos++; // 1 - pozitie 128:128
            
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.dischargedAh));// 2 - pozitie 129:130
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.moduleInputVoltage));// 2 - pozitie 131:132
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.ACVoltagePhase1));// 2 - pozitie 133:134
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.ACVoltagePhase2));// 2 - pozitie 135:136
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.ACVoltagePhase3));// 2 - pozitie 137:138
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.remainBattTime));// 2 - pozitie 139:140
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            newBytes[pos] = data.status4; pos++; // 1 - pozitie 141:141
            // Cast to byte like the other temperatures, so only the low eight bits of an integer
            // value reach the buffer.
            newBytes[pos] = (byte)data.internalTemperature; pos++; // 1 - pozitie 142:142
            // The reserved byte is still copied from data, so whatever that field holds is sent.
            newBytes[pos] = data.byReserved1; pos++; // 1 - pozitie 143:143
            newBytes[pos] = data.SLIFrequency; pos++; // 1 - pozitie 144:144


            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.SLIVgrid));// 2 - pozitie 145:146
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.SLIIgrid));// 2 - pozitie 147:148
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            // Like every multi-byte field, its width on the wire is the width of its declared
            // type.
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.i64Reserved1));// 2 - pozitie 149:150
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;            


            newBytes[pos] = data.alarmData6; pos++; // 1 - pozitie 151:151
            newBytes[pos] = data.alarmData7; pos++; // 1 - pozitie 152:152
            newBytes[pos] = data.alarmData8; pos++; // 1 - pozitie 153:153
            newBytes[pos] = data.alarmData9; pos++; // 1 - pozitie 154:154
            newBytes[pos] = data.gensetFuel; pos++; // 1 - pozitie 155:155
            newBytes[pos] = data.infoReady; pos++; // 1 - pozitie 156:156
            newBytes[pos] = data.batt_machineState; pos++; // 1 - pozitie 157:157

            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.fuelLiters));// 2 - pozitie 158:159
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            // Another signed-to-byte cast: values 0 to 127 pass unchanged, and integers from -128
            // to -1 arrive as 128 to 255.
            newBytes[pos] = (byte)data.ambientTemperature; pos++; // 1 - pozitie 160:160

            // irradiation is the last payload field; afterwards pos points at the slot that will
            // hold the parity byte.
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.irradiation));// 2 - pozitie 161:162
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            // Counts header, payload and the parity slot. With the listed positions the last field
            // ends at 162, so pos is 163 and numberOfBytes becomes 164. Being a Byte, the count
            // wraps if pos + 1 passes 255. It is assigned before the header is built and before
            // the checksum loop, which stops at numberOfBytes - 1.
            this.numberOfBytes = (Byte) (pos+1);

            // formez headerul

            auxBytes = base.GetBytes();

            // The header is copied over the start of the buffer; since the payload begins at
            // offset 7, a header longer than 7 bytes would overwrite the first payload bytes.
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, 0, auxBytes.Length);


            // calculez paritatea
            int s=0;

            // Sums every byte from index 0 to numberOfBytes - 2, header included and parity slot
            // excluded; the int total cannot overflow for a 512-byte buffer.
            for (int i=0;i<this.numberOfBytes -1;i++)
            {
                s += newBytes[i];
            }

            // Keeps the sum modulo 256; a byte total of 1000, for example, gives 1000 - 3 * 256 =
            // 232.
            this.parity = (byte)(s % 256);

            // pos equals numberOfBytes - 1 here, so the checksum lands in the last counted byte,
            // where the constructor reads it back.
            newBytes[pos] = this.parity;

            return newBytes;
        }

        /// <summary>
        /// Returns a separate object by serializing this one and parsing the bytes back, so the
        /// copy gets its own newly built SystemData; the GetBytes call also refreshes numberOfBytes
        /// and parity on this object.
        /// </summary>
        public ResponseMsg_0 GetCopy()
        {

            return new ResponseMsg_0(this.GetBytes());
        }
       
    }    

}
