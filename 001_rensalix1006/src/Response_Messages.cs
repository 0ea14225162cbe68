/*
 * Handles two response formats. ResponseMsg_13 turns a PSS_SystemInformation object into bytes
 * from offset 7 on: three fixed-width, zero-terminated text fields in a shared static encoding;
 * date and setting bytes; multi-byte values in network order; a three-character name; and six
 * groups of ID, start and stop bytes. It then sets numberOfBytes, copies the base header in front
 * and appends a mod-256 checksum, and its constructor parses the same bytes back.
 * DataArray_Response reads a start index and a variable-length data block, taking the message
 * length from byte 1.
 */
using System;
using System.Text;
using System.Net;

namespace rensalix
{
    public class ResponseMsg_13 : Msg_Head
    {
        /// <summary>
        /// Widths of the three text fields in bytes; each field is written at exactly this width,
        /// with its last byte zero.
        /// </summary>
        public const byte SYS_NAME_MAX_BYTES_NR = 30;
        public const byte OUTPUT_DATA_MAX_BYTES_NR = 12;
        public const byte BATTERY_TYPE_MAX_BYTES_NR = 20;

        public const string ENC_DEFAULT_CHAR = "ascii";
        public const string ENC_ASCII_CHAR = "ascii";
        public const string ENC_UNICODE_CHAR = "unicode";

        /// <summary>
        /// Static and public, so every ResponseMsg_13 instance uses it, and a change made anywhere
        /// affects all later serialization; ASCII turns each character outside 0-127 into '?'.
        /// </summary>
        public static System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(ENC_ASCII_CHAR);

        public PSS_SystemInformation data;
        public Byte parity;

        /// <summary>
        /// Parses like ResponseMsg_0: header copy through Load, payload from the full array, parity
        /// from index numberOfBytes - 1.
        /// </summary>
        public ResponseMsg_13(Byte[] msgBytes)
        {
            Byte[] headBytes = new Byte[BYTES_NUMBER];

            System.Buffer.BlockCopy(msgBytes, 0, headBytes, 0, BYTES_NUMBER);
            this.Load(headBytes);

            this.data = new PSS_SystemInformation(msgBytes);

            this.parity = msgBytes[this.numberOfBytes - 1];

        }

        public override Byte[] GetBytes()
        {
            Byte[] newBytes = new Byte[512];

            int pos = 7; // de aici tine datele

            // Encoding.GetBytes throws ArgumentNullException if systemName is null.
            Byte[] auxBytes = encoding.GetBytes(this.data.systemName);
            Byte[] auxBytes1;

            // Short names are padded: "ABC" becomes 3 bytes followed by 27 zeros in a new 30-byte
            // array.
            if (auxBytes.Length < SYS_NAME_MAX_BYTES_NR)
            {
                auxBytes1 = new Byte[SYS_NAME_MAX_BYTES_NR];

                System.Buffer.BlockCopy(auxBytes, 0, auxBytes1, 0, auxBytes.Length);


                for (int i = auxBytes.Length; i < auxBytes1.Length; i++)
                {
                    auxBytes1[i] = 0;
                }


                auxBytes = auxBytes1;
            }
            else
            {
                // Names of 30 bytes or more are cut to the first 30 by the copy below, and byte 29
                // is forced to 0, so at most 29 characters survive; this edits the array returned
                // by GetBytes, not systemName.
                if (auxBytes[SYS_NAME_MAX_BYTES_NR-1] != 0)
                {
                    auxBytes[SYS_NAME_MAX_BYTES_NR-1]  = 0;
                }
            }

            // The name field covers offsets 7 to 36, and the six date bytes after it take 37 to
            // 42.
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, SYS_NAME_MAX_BYTES_NR);
            pos += SYS_NAME_MAX_BYTES_NR;


            // NULL terminated  

            if (newBytes[pos-1] != 0)
            {
                newBytes[pos-1] = 0;
            }




            newBytes[pos] = this.data.installationYear; pos++;
            newBytes[pos] = this.data.installationMonth; pos++;
            newBytes[pos] = this.data.installationDay; pos++;
            newBytes[pos] = this.data.updatedYear; pos++;
            newBytes[pos] = this.data.updatedMonth; pos++;
            newBytes[pos] = this.data.updatedDay; pos++;
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.data.batteryCapacity));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            // outputData follows the same pad-or-cut rule with a 12-byte field, keeping at most 11
            // characters.
            auxBytes = encoding.GetBytes(this.data.outputData);

              

            if (auxBytes.Length < OUTPUT_DATA_MAX_BYTES_NR)
            {
                auxBytes1 = new Byte[OUTPUT_DATA_MAX_BYTES_NR];

                System.Buffer.BlockCopy(auxBytes, 0, auxBytes1, 0, auxBytes.Length);


                for (int i = auxBytes.Length; i < auxBytes1.Length; i++)
                {
                    auxBytes1[i] = 0;
                }


                auxBytes = auxBytes1;
            }
            else
            {
                if (auxBytes[OUTPUT_DATA_MAX_BYTES_NR-1] != 0)
                {
                    auxBytes[OUTPUT_DATA_MAX_BYTES_NR-1] = 0;
                }
            }

            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, OUTPUT_DATA_MAX_BYTES_NR);
            pos += OUTPUT_DATA_MAX_BYTES_NR;

            // NULL terminated  

            if (newBytes[pos-1] != 0)
            {
                newBytes[pos - 1] = 0;
            }

            // batteryType likewise gets 20 bytes, keeping at most 19 characters before the zero.
            auxBytes = encoding.GetBytes(this.data.batteryType);



            if (auxBytes.Length < BATTERY_TYPE_MAX_BYTES_NR)
            {
                auxBytes1 = new Byte[BATTERY_TYPE_MAX_BYTES_NR];

                System.Buffer.BlockCopy(auxBytes, 0, auxBytes1, 0, auxBytes.Length);


                for (int i = auxBytes.Length; i < auxBytes1.Length; i++)
                {
                    auxBytes1[i] = 0;
                }


                auxBytes = auxBytes1;
            }
            else
            {
                if (auxBytes[BATTERY_TYPE_MAX_BYTES_NR-1] != 0)
                {
                    auxBytes[BATTERY_TYPE_MAX_BYTES_NR-1] = 0;
                }
            }

            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, BATTERY_TYPE_MAX_BYTES_NR);
            pos += BATTERY_TYPE_MAX_BYTES_NR;

            // NULL terminated  

            if (newBytes[pos-1] != 0)
            {
                newBytes[pos - 1] = 0;
            }
        
            newBytes[pos] = this.data.systemType; pos++; // 1 - pozitie 75:75
            newBytes[pos] = this.data.availableInfo; pos++; // 1 - pozitie 76:76
            // The multi-byte version and serial values go out most significant byte first, each
            // moving pos by the width of its type.
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.data.minimumPowComVer));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.data.serialNumber));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;
            newBytes[pos] = this.data.PCSUnitConfig; pos++; // 1 - pozitie 81:81
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.data.minPCSVerForConfig));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.data.minPowComVerForConfig));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.data.minConfigToolVer));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.data.remoteVersionNo));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;
            newBytes[pos] = this.data.progDataInfo; pos++; // 1 - pozitie 113:113
            auxBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.data.temperDaysAccumulated));
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, pos, auxBytes.Length);
            pos += auxBytes.Length;

            // may be not NTU
            char[] charsIN = this.data.PCSName.ToCharArray();
           
            // Exactly three characters of PCSName are written, each cast to byte, which keeps the
            // low 8 bits of its UTF-16 code unit. Characters after the third are dropped, and a
            // name shorter than three characters makes the indexing throw
            // IndexOutOfRangeException. The shared encoding is not used here.
            newBytes[pos] = (Byte)charsIN[0]; pos++; // 1 - pozitie 116:116
            newBytes[pos] = (Byte)charsIN[1]; pos++; // 1 - pozitie 117:117
            newBytes[pos] = (Byte)charsIN[2]; pos++; // 1 - pozitie 118:118
            
            // The remaining fields through reserved are single bytes copied as they stand, so
            // their order here is the order on the wire.
            newBytes[pos] = this.data.featureList; pos++; // 1 - pozitie 119:119
            

            newBytes[pos] = this.data.PCCFlashSize; pos++; // 1 - pozitie 120:120
            newBytes[pos] = this.data.DC_DCStartAddr; pos++; // 1 - pozitie 121:121
            newBytes[pos] = this.data.ACCSubversion; pos++; // 1 - pozitie 122:122
            // Six groups follow, each written as ID, start address and stop address.
            newBytes[pos] = this.data.group1_ID; pos++; // 1 - pozitie 123:123
            newBytes[pos] = this.data.group1_StartAddr; pos++; // 1 - pozitie 124:124
            newBytes[pos] = this.data.group1_StopAddr; pos++; // 1 - pozitie 125:125
            newBytes[pos] = this.data.group2_ID; pos++; // 1 - pozitie 126:126
            newBytes[pos] = this.data.group2_StartAddr; pos++; // 1 - pozitie 127:127
            newBytes[pos] = this.data.group2_StopAddr; pos++; // 1 - pozitie 128:128
            newBytes[pos] = this.data.group3_ID; pos++; // 1 - pozitie 129:129
            newBytes[pos] = this.data.group3_StartAddr; pos++; // 1 - pozitie 130:130
            newBytes[pos] = this.data.group3_StopAddr; pos++; // 1 - pozitie 131:131
            newBytes[pos] = this.data.group4_ID; pos++; // 1 - pozitie 132:132
            newBytes[pos] = this.data.group4_StartAddr; pos++; // 1 - pozitie 133:133
            newBytes[pos] = this.data.group4_StopAddr; pos++; // 1 - pozitie 134:134
            newBytes[pos] = this.data.group5_ID; pos++; // 1 - pozitie 135:135
            newBytes[pos] = this.data.group5_StartAddr; pos++; // 1 - pozitie 136:136
            newBytes[pos] = this.data.group5_StopAddr; pos++; // 1 - pozitie 137:137
            newBytes[pos] = this.data.group6_ID; pos++; // 1 - pozitie 138:138
            newBytes[pos] = this.data.group6_StartAddr; pos++; // 1 - pozitie 139:139
            newBytes[pos] = this.data.group6_StopAddr; pos++; // 1 - pozitie 140:140
            newBytes[pos] = this.data.batteryID; pos++; // 1 - pozitie 141:141
            newBytes[pos] = this.data.fuelTankShape; pos++; // 1 - pozitie 142:142
            newBytes[pos] = this.data.reserved; pos++; // 1 - pozitie 143:143

            // The length counts the parity slot too; being a Byte, it wraps if pos + 1 exceeds
            // 255.
            this.numberOfBytes = (Byte)(pos + 1);

            // formez headerul

            auxBytes = base.GetBytes();

            // Header bytes overwrite offsets from 0 up; a header longer than 7 bytes would run
            // into the system name.
            System.Buffer.BlockCopy(auxBytes, 0, newBytes, 0, auxBytes.Length);


            // calculez paritatea
            int s = 0;

            // Same checksum as ResponseMsg_0: bytes 0 through numberOfBytes - 2 are summed, then
            // taken modulo 256.
            for (int i = 0; i < this.numberOfBytes - 1; i++)            
                s += newBytes[i];            

            this.parity = (byte)(s % 256);

            newBytes[pos] = this.parity;

            return newBytes;
        }

        /// <summary>
        /// Copies by serializing and reparsing, so it also refreshes numberOfBytes and parity on
        /// this object.
        /// </summary>
        public ResponseMsg_13 GetCopy()
        {

            return new ResponseMsg_13(this.GetBytes());
        }
    }


    /// <summary>
    /// Not derived from Msg_Head: it reads the length straight from byte 1 and does no other header
    /// parsing.
    /// </summary>
    public class DataArray_Response
    {
        public Byte startIndex;
        public Byte[] data;

        public DataArray_Response(Byte[] msgBytes)
        {
            // Byte 1 is taken as the total message length, parity byte included.
            int numberOfBytes = msgBytes[1];

            int pos = 7;// start de aici date

            this.startIndex = msgBytes[pos];

            pos++;


            // Subtracts the 8 bytes before the data and the final parity byte; a length byte of 20
            // gives 20 - 9 = 11 data bytes at offsets 8 to 18, with parity at 19.
            int length = numberOfBytes - (pos + 1);// cati octeti date au mai ramas

            // With a length of 9 or less there is no data block and data stays null, so callers
            // must check it before reading; a length byte larger than the array makes BlockCopy
            // throw ArgumentException.
            if (length > 0)
            {
                Byte[] b1 = new Byte[length];
                System.Buffer.BlockCopy(msgBytes, pos, b1, 0, length);
                this.data = b1;
            }
         
        }


    }
}
