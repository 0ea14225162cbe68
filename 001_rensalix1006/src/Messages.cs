/*
 * Parses and builds three families of binary frames: replies with a trailing parity byte built on
 * Msg_Head, TCP frames with a 10-byte head of start byte, big-endian length, two-letter ASCII ID,
 * one status character and four ASCII header characters, and device module frames with a 7-byte
 * head. Each parsing constructor reads the head first and then reads the payload at fixed offsets
 * measured from the start of the whole array. Multi-byte integers travel in network (big-endian)
 * order and are stored in host order. The GetBytes overrides write the payload first, set the
 * length or byte count from where the payload ended, and only then write the base head over the
 * start of the buffer, so that the count inside the head is already correct. TCP list payloads
 * begin with a single ASCII digit holding the count and use '^' to separate their parts.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Text;

namespace rensalix
{
    /// <summary>
    /// 35 Download File
    /// </summary>
    public class ResponseMsg_18 : Msg_Head
    {
        // bytes[7] - bytes[522]
        public DataArray_Response data;                    //required
        /// <summary>
        /// Holds the value read from the received frame; this class neither recomputes it nor
        /// checks it against the bytes.
        /// </summary>
        public byte parity;                                 //required

        /// <summary>
        /// Parses in a fixed order: the head from a copy of its first BYTES_NUMBER bytes, then the
        /// data from the whole array, then the parity from the last byte.
        /// </summary>
        public ResponseMsg_18(byte[] msgBytes)
        {
            // Load receives only a head-sized copy, so it sees the head bytes and nothing more,
            // however long the frame is; msgBytes shorter than BYTES_NUMBER makes BlockCopy throw.
            byte[] tempBytes = new byte[BYTES_NUMBER];
            Buffer.BlockCopy(msgBytes, 0, tempBytes, 0, BYTES_NUMBER);
            Load(tempBytes);

            // The data object gets the full frame rather than a slice, so it reads at absolute
            // offsets.
            data = new DataArray_Response(msgBytes);

            // numberOfBytes is used only after Load has run, which is why this read comes last;
            // the parity is the final byte of the frame, at index count minus one.
            parity = msgBytes[numberOfBytes - 1];
        }
    }

    /// <summary>
    /// 36 File Exist
    /// </summary>
    public class ResponseMsg_19 : Msg_Head
    {
        // bytes[7]
        public byte parity;                                 //required

        /// <summary>
        /// Loads the head straight from the full array and reads the parity at the fixed index 7,
        /// so the frame needs at least 8 bytes and carries no payload between head and parity.
        /// </summary>
        public ResponseMsg_19(byte[] msgBytes)
        {
            Load(msgBytes);

            int place = 7;

            parity = msgBytes[place];
        }
    }





    /// <summary>
    /// Payload of a file-block reply: an error code at index 7, a big-endian Int32 offset at 8..11,
    /// a reserved byte at 12, then the block bytes up to the byte before the parity.
    /// </summary>
    public class FileBlockFromSDcard_Response
    {
        public byte fileIOErrorCode;                        //required
        /// <summary>
        /// Stored in host order; the constructor converts it from network order, and
        /// ResponseMsg_60.GetBytes converts it back.
        /// </summary>
        public Int32 fileDataOffset;                        //required    defined as Int 32bits within P1PT Doc (Int32)
        public byte reserved;                               //required    defined as 1byte within P1PT Doc

        /// <summary>
        /// Left null when the frame carries no block bytes; ResponseMsg_60.GetBytes checks for null
        /// before copying.
        /// </summary>
        public byte[] blockDataBytes;                 


        /// <summary>
        /// Takes the whole frame and reads the byte count at index 1 to learn where the block ends,
        /// because the block has no length field of its own.
        /// </summary>
        public FileBlockFromSDcard_Response(byte[] msgBytes)
        {
            // subtract three bytes (FileErrorCode,FileDataOffset,Reserved) from msg numberOfBytes
            byte tempNumbBytes = msgBytes[1];

            int place = 7;
            fileIOErrorCode = msgBytes[place];              place++; // 7

            // Reads four bytes at index 8 and reverses them from big-endian order into host order;
            // for example, bytes 00 00 02 00 give an offset of 512.
            fileDataOffset = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(msgBytes, place)); place += 4; // 8
            reserved = msgBytes[place]; place++; // 12
            // place is 13 here, so the length is the count minus 14: the 13 bytes before the block
            // plus the parity byte at the end. With a count of 20, the block is 6 bytes at indexes
            // 13..18 and the parity sits at 19.
            int blockDataLength = tempNumbBytes - (place + 1);

            // A count of 14 or less gives zero or a negative length, and blockDataBytes then stays
            // null instead of becoming an empty array.
            if (blockDataLength > 0)
            {
                byte[] tempBytes = new byte[blockDataLength];
                Buffer.BlockCopy(msgBytes, place, tempBytes, 0, blockDataLength);
                blockDataBytes = tempBytes;

            } 
        }


    }


    // 37 read file from SD Card
    public class ResponseMsg_60 : Msg_Head
    {
        // bytes[7] - bytes[518]
        public FileBlockFromSDcard_Response data;           //required
        /// <summary>
        /// Filled from the received frame by the constructor; GetBytes overwrites it with a newly
        /// computed sum.
        /// </summary>
        public byte parity;                                 //required

        /// <summary>
        /// Uses the same three-step parse as the other replies: the head from a head-sized copy,
        /// the file-block payload from the full array, and the parity from index numberOfBytes - 1.
        /// </summary>
        public ResponseMsg_60(byte[] msgBytes)
        {
            byte[] tempBytes = new byte[BYTES_NUMBER];
            Buffer.BlockCopy(msgBytes, 0, tempBytes, 0, BYTES_NUMBER);
            Load(tempBytes);

            data = new FileBlockFromSDcard_Response(msgBytes);

            parity = msgBytes[numberOfBytes - 1];   // Parity: location in msg formula - numberOfBytes - 1 
        }


        /// <summary>
        /// Builds a 512-byte buffer. It writes the payload, derives numberOfBytes from where the
        /// payload ends, writes the head, and writes the parity last. The returned array is always
        /// 512 long, and the bytes after the parity stay zero.
        /// </summary>
        public override byte[] GetBytes()
        {
            byte[] messageBytes = new byte[512];

            int place = 7;
            // The payload starts at index 7, directly after the head that base.GetBytes fills in
            // further down.
            messageBytes[place] = data.fileIOErrorCode;                     place++;

            // HostToNetworkOrder undoes the conversion done by the constructor, so the offset goes
            // back onto the wire in big-endian order.
            byte[] tempBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.fileDataOffset));
            Buffer.BlockCopy(tempBytes, 0, messageBytes, place, tempBytes.Length); place += tempBytes.Length;  // 8 - 11

            messageBytes[place] = data.reserved;                            place++;

            // With no block, the frame ends right after the reserved byte: place becomes 13 and
            // the count becomes 14.
            if (data.blockDataBytes != null)
            {
                Buffer.BlockCopy(data.blockDataBytes, 0, messageBytes, place, data.blockDataBytes.Length);       place += data.blockDataBytes.Length; //12 - 512
            }


            // place now points at the slot after the payload, where the parity will go, so the
            // count includes the parity. For example, 6 block bytes give place 19 and
            // numberOfBytes 20.
            numberOfBytes = (byte)(place + 1);

            // Header needs to be entered into byte[] because the numbersOfBytes may have changed with the Data getting into the byte[]
            tempBytes = base.GetBytes(); // numberOfBytes can be filled with base.GetBytes() because base variables (start,number,address to frameControl) haven't changed yet
            Buffer.BlockCopy(tempBytes, 0, messageBytes, 0, tempBytes.Length);



            // Add Parity
            int sum = 0;
            // Adds up every byte before the parity slot. With numberOfBytes 20 this sums indexes
            // 0..18, head included, which is why the head has to be copied in before this loop
            // runs.
            for (int i = 0; i < numberOfBytes - 1; i++)
                sum += messageBytes[i];
            // Keeps the low eight bits of the sum and stores them at place, which equals
            // numberOfBytes - 1, the index the constructor reads the parity from.
            parity = (byte)(sum % 256);
            messageBytes[place] = parity;

            return messageBytes;
        }

        /// <summary>
        /// Makes the copy by serialising and parsing again, so the copy gets its own payload
        /// object, its own block array and a freshly computed parity.
        /// </summary>
        public ResponseMsg_60 GetCopy()
        {
            return new ResponseMsg_60(GetBytes());
        }
    }



    /// <summary>
    /// Older file-block layout: a big-endian offset at 7..10, a big-endian total size at 11..14,
    /// the error code at 15, and the block from index 16.
    /// </summary>
    public class FileBlockFromSDcard_Old_Response
    {
        // Used by [1] The old PC program to the CFM-PC and [2] CFM-PC to Modules for Firmware Upgrades (cmd=31)


        public Int32 fileDataOffset;                        //required    defined as Int 32bits within P1PT Doc (Int32)             Packet Offset
        public Int32 totalFileSize;                         //required    defined as Int 32bits within P1PT Doc (Int32)
        /// <summary>
        /// In this layout the error code comes after the two Int32 values, whereas the newer layout
        /// puts it first.
        /// </summary>
        public byte fileIOErrorCode;                        //required

        public byte[] blockDataBytes;


        /// <summary>
        /// Like the newer payload parser, it takes the whole frame and bounds the block with the
        /// count byte at index 1.
        /// </summary>
        public FileBlockFromSDcard_Old_Response(byte[] msgBytes)
        {
            // subtract three bytes from msg numberOfBytes
            byte tempNumbBytes = msgBytes[1];

            int place = 7;
            fileDataOffset = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(msgBytes, place)); place += 4; // 7
            totalFileSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(msgBytes, place)); place += 4; // 11
            fileIOErrorCode = msgBytes[place]; place++; // 15


            // place is 16 here, so the block length is the count minus 17. For example, a count of
            // 30 gives 13 block bytes at indexes 16..28, with the parity at 29.
            int blockDataLength = tempNumbBytes - (place + 1);

            // A count of 17 or less leaves blockDataBytes null.
            if (blockDataLength > 0)
            {
                byte[] tempBytes = new byte[blockDataLength];
                Buffer.BlockCopy(msgBytes, place, tempBytes, 0, blockDataLength);
                blockDataBytes = tempBytes;

            }
        }


    }


    // 37 read file from SD Card

    // == OBSOLETE MSG TYPE ==

    public class ResponseMsg_60_Old : Msg_Head
    {
        // bytes[7] - bytes[518]
        public FileBlockFromSDcard_Old_Response data;       //required
        /// <summary>
        /// Read from index numberOfBytes - 1 of the received frame.
        /// </summary>
        public byte parity;                                 //required

        /// <summary>
        /// Parses in the same order as ResponseMsg_60, but hands the payload to the older layout.
        /// </summary>
        public ResponseMsg_60_Old(byte[] msgBytes)
        {
            byte[] tempBytes = new byte[BYTES_NUMBER];
            Buffer.BlockCopy(msgBytes, 0, tempBytes, 0, BYTES_NUMBER);
            Load(tempBytes);

            data = new FileBlockFromSDcard_Old_Response(msgBytes);

            parity = msgBytes[numberOfBytes - 1];   // Parity: location in msg formula - numberOfBytes - 1 
        }
    }





    //----   TCP Messages   ----



    public class TCP_Msg_Head
    {
        // bytes start from 0/1
        // bytes 1/2
        public const byte START_BYTE = 0xFE;
        /// <summary>
        /// Size of the head, the offset where every payload starts, and the length of a frame that
        /// has no payload.
        /// </summary>
        public const byte BYTES_NUMBER = 10;

        /// <summary>
        /// Status values are one-character strings because GetBytes turns the status into one byte
        /// with Convert.ToChar, which accepts only a single-character string.
        /// </summary>
        public const string STATUS_REPLY_NOT_WANTED = "0";
        public const string STATUS_REPLY_WANTED = "1";
        public const string STATUS_ERROR = "2";

        // byte 3
        public const byte LENGTH_PLACE = 1;

        // byte 5
        public const byte MESSAGE_ID_PLACE = 3;

        // byte 7
        public const byte STATUS_PLACE = 5;

        // byte 8-11
        public const byte HEADER_7_TO_10_PLACE = 6;



        // message types are in ASCII but are followed by parameters, message types without parameters should be finished with NullByte
        public const string MSG_ID_IDENTIFY = "ID";
        /// <summary>
        /// Each ID is two ASCII characters, matching the two bytes at index 3 that the parsers and
        /// GetMessageID read.
        /// </summary>
        public const string MSG_ID_SENDANDWAIT = "SW";
        public const string MSG_ID_CONNECTLIST = "CL";
        public const string MSG_ID_CONNECT = "CN";
        public const string MSG_ID_DISCONNECT = "DC";
        public const string MSG_ID_INTERNAL = "IN";
        public const string MSG_ID_ERROR = "ER";
        public const string MSG_ID_NAMECHANGE = "NC";
        public const string MSG_ID_REMOVEME = "RM";
        public const string MSG_ID_LOSINGPCU = "LP";
        public const string MSG_ID_SENDALARMS = "SA";
        public const string MSG_ID_NEWPCU = "NP";
        public const string MSG_ID_CONNECTPCUS = "CP";
        public const string MSG_ID_AREYOUALIVE = "AA";

        //only for CFM PCU: get status of Modules
        public const string MSG_ID_FULLSTATUS = "FS";
        //for TB60 units connected to CFM PCU
        public const string MSG_ID_FULLSTATUS2 = "FT";

        public const string MSG_ID_SHOWWINDOW = "VW";
        public const string MSG_ID_HIDEWINDOW = "HW";
        public const string MSG_ID_TERMINATE = "TN";

        public const string MSG_ID_PHANTOM = "XX";





        /// <summary>
        /// Copied as received; the parsers do not compare it with START_BYTE.
        /// </summary>
        public byte startByte;                      // bytes[0-1]
        /// <summary>
        /// Total frame length including the 10-byte head, sent in big-endian order; for example, a
        /// 3-byte payload gives 13.
        /// </summary>
        public Int16 length;                        // bytes[1-3]
        public string messageID;                    // bytes[3-5]
        /// <summary>
        /// One character, read from the single byte at index 5.
        /// </summary>
        public string status;                       // bytes[5-7]
        /// <summary>
        /// Always four characters: the parsers read exactly four bytes at index 6, and GetBytes
        /// assumes the string fills indexes 6..9.
        /// </summary>
        public string header_7to10;                 // bytes[7-10]



        #region initialize msg

        /// <summary>
        /// Leaves every field at its default; the response constructors use it and then fill the
        /// head through Load.
        /// </summary>
        public TCP_Msg_Head() { }


        /// <summary>
        /// Starts an outgoing head with the length set to the head size alone, status "1" and
        /// header "0000"; the derived GetBytes replaces the length once the payload is known.
        /// </summary>
        public TCP_Msg_Head(string messageID)
        {
            startByte = START_BYTE;
            length = BYTES_NUMBER;
            this.messageID = messageID;
            status = STATUS_REPLY_WANTED;
            header_7to10 = "0000";
        }


        /// <summary>
        /// Reads the same layout as Load and needs at least 10 bytes.
        /// </summary>
        public TCP_Msg_Head(byte[] msgBytes)
        {
            int nextPlace = 0;
            startByte = msgBytes[nextPlace];
            nextPlace++;
            // Two bytes at index 1, reversed from big-endian order; for example, 00 0D gives 13.
            length = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(msgBytes, nextPlace));
            nextPlace += 2;
            messageID = ASCIIEncoding.ASCII.GetString(msgBytes, nextPlace, 2);
            nextPlace += 2;
            status = Convert.ToChar(msgBytes[nextPlace]).ToString();
            nextPlace++;
            header_7to10 = ASCIIEncoding.ASCII.GetString(msgBytes, nextPlace, 4);
        }

        #endregion


        #region load /get methods

        /// <summary>
        /// Always returns exactly 10 bytes, laid out in the same order that Load reads.
        /// </summary>
        public virtual byte[] GetBytes()
        {
            byte[] messageBytes = new byte[10];

            int nextPlace = 0;
            messageBytes[nextPlace] = startByte;
            nextPlace++;
            byte[] tempBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(length));
            Buffer.BlockCopy(tempBytes, 0, messageBytes, nextPlace, tempBytes.Length);
            nextPlace += tempBytes.Length;
            tempBytes = ASCIIEncoding.ASCII.GetBytes(messageID);
            Buffer.BlockCopy(tempBytes, 0, messageBytes, nextPlace, tempBytes.Length);
            nextPlace += tempBytes.Length;
            // Convert.ToChar throws if status is null or is not exactly one character long.
            messageBytes[nextPlace] = (byte)Convert.ToChar(status);
            nextPlace++;
            tempBytes = ASCIIEncoding.ASCII.GetBytes(header_7to10);
            Buffer.BlockCopy(tempBytes, 0, messageBytes, nextPlace, tempBytes.Length);

            return messageBytes;
        }


        /// <summary>
        /// Does the same work as the byte-array constructor, so derived constructors that cannot
        /// chain to that constructor can fill the head after construction.
        /// </summary>
        public void Load(byte[] msgBytes)
        {
            int nextPlace = 0;
            startByte = msgBytes[nextPlace];
            nextPlace++;
            length = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(msgBytes, nextPlace));
            nextPlace += 2;
            messageID = ASCIIEncoding.ASCII.GetString(msgBytes, nextPlace, 2);
            nextPlace += 2;
            status = Convert.ToChar(msgBytes[nextPlace]).ToString();
            nextPlace++;
            header_7to10 = ASCIIEncoding.ASCII.GetString(msgBytes, nextPlace, 4);
        }

        #endregion


        /// <summary>
        /// Reads only the two ID bytes at index 3, so a caller can decide which response class to
        /// build before parsing the whole frame.
        /// </summary>
        public static string GetMessageID(byte[] msgBytes)
        {
            return ASCIIEncoding.ASCII.GetString(msgBytes, MESSAGE_ID_PLACE, 2);
        }


        /// <summary>
        /// Round-trips the head through its bytes; the copy holds only head fields, never payload.
        /// </summary>
        public TCP_Msg_Head GetHeadCopy()
        {
            return new TCP_Msg_Head(GetBytes());
        }
    }




    public class TCP_RequestMsg : TCP_Msg_Head
    {
        /// <summary>
        /// At most one payload source is used; when both are set, stringData wins in GetBytes.
        /// </summary>
        public string stringData;
        public byte[] bytesData;


        #region initialize msg
        
        /// <summary>
        /// Leaves both payload fields null, so GetBytes sends a 10-byte frame made of the head
        /// alone.
        /// </summary>
        public TCP_RequestMsg(string messageID) : base(messageID) { }


        public TCP_RequestMsg(string messageID, string stringData) : base(messageID)
        {
            this.stringData = stringData;
            bytesData = null;
        }


        public TCP_RequestMsg(string messageID, byte[] bytesData) : base(messageID)
        {
            this.stringData = null;
            this.bytesData = bytesData;
        }

        #endregion


        #region load /get methods

        /// <summary>
        /// Writes the payload after the head, sets length to the total size, writes the head over
        /// the first 10 bytes, and trims the 512-byte work buffer down to that length.
        /// </summary>
        public override byte[] GetBytes()
        {
            byte[] messageBytes = new byte[512];

            int nextPlace = TCP_Msg_Head.BYTES_NUMBER;

            // The string is encoded as ASCII, one byte per character. A payload longer than 502
            // bytes does not fit the 512-byte buffer, and BlockCopy throws.
            if (stringData != null)
            {
                byte[] tempBytes = ASCIIEncoding.ASCII.GetBytes(stringData);
                Buffer.BlockCopy(tempBytes, 0, messageBytes, nextPlace, tempBytes.Length);
                nextPlace += tempBytes.Length;
            }

            else if (bytesData != null)
            {
                Buffer.BlockCopy(bytesData, 0, messageBytes, nextPlace, bytesData.Length);
                nextPlace += bytesData.Length;
            }


            // nextPlace now equals the head plus the payload; for example, ID "ID" with stringData
            // "abc" gives 13.
            length = (Int16)nextPlace;
            // Header needs to be entered into byte[]
            byte[] tempBytes1 = base.GetBytes(); // length can be filled with base.GetBytes() because base variables (start,number,address to frameControl) haven't changed yet
            Buffer.BlockCopy(tempBytes1, 0, messageBytes, 0, tempBytes1.Length);

            // The output is exactly length bytes long, so none of the buffer's trailing zeros are
            // sent.
            byte[] outputBytes = new byte[length];
            Buffer.BlockCopy(messageBytes, 0, outputBytes, 0, outputBytes.Length);

            return outputBytes;
        }

        #endregion


    }




    /// <summary>
    /// Parses an incoming TCP frame: binary payloads for the SW and IN IDs, ASCII text for every
    /// other ID.
    /// </summary>
    public class TCP_ResponseMsg : TCP_Msg_Head
    {
        public string stringData;
        public byte[] bytesData;

        /// <summary>
        /// Loads the head from a 10-byte copy, then uses the parsed messageID and length to choose
        /// how to read the rest of the frame.
        /// </summary>
        public TCP_ResponseMsg(byte[] msgBytes)
        {
            byte[] tempBytes = new byte[TCP_Msg_Head.BYTES_NUMBER];
            Buffer.BlockCopy(msgBytes, 0, tempBytes, 0, TCP_Msg_Head.BYTES_NUMBER);
            Load(tempBytes);

            int place = TCP_Msg_Head.BYTES_NUMBER;
            int bytesLeft;

            switch (messageID)
            {
                case TCP_ResponseMsg.MSG_ID_SENDANDWAIT:
                case TCP_ResponseMsg.MSG_ID_INTERNAL:
                    // this msg should always be sent with data
                    if (this.length < 18)
                        break;

                    // Takes everything after the head as binary. A length of 18, the smallest
                    // accepted, gives 8 bytes; shorter frames leave bytesData null.
                    bytesData = new byte[this.length - 10];
                    Buffer.BlockCopy(msgBytes, place, this.bytesData, 0, bytesData.Length);

                    break;

                default:
                    // Uses the length from the head, not the array size; a length of 10 means no
                    // payload, and stringData stays null.
                    bytesLeft = (Int32)length - place;

                    if (bytesLeft > 0)
                    {
                        // Decodes as ASCII, so any byte above 0x7F becomes '?'.
                        stringData = ASCIIEncoding.ASCII.GetString(msgBytes, place, bytesLeft);
                    }

                    break;
            }
        }
    }




    /// <summary>
    /// Extends the plain response with list parsing for CL and SA frames, and can also serialise
    /// itself back to bytes in the same formats.
    /// </summary>
    public class TCP_ResponseMsg_Complex : TCP_Msg_Head
    {
        public string stringData;
        public byte[] bytesData;

        /// <summary>
        /// Null unless a CL frame parsed past its count and first separator.
        /// </summary>
        public List<TCP_Response_CL.s_TCP_ConnectInfo> connectList;                     // MSG_ID_CONNECTLIST: get TCP client info
        /// <summary>
        /// Null for a non-SA frame and for an SA frame whose record size is not recognised; empty
        /// when the count digit is 0.
        /// </summary>
        public List<TCP_Response_SA.s_TCP_SendAlarmsInfo> sendAlarmsInfoList;           // MSG_ID_SENDALARMS: get TCP client info


        /// <summary>
        /// Reads the head first; the switch on messageID then picks the payload format.
        /// </summary>
        public TCP_ResponseMsg_Complex(byte[] msgBytes)
        {
            byte[] tempBytes = new byte[TCP_Msg_Head.BYTES_NUMBER];
            Buffer.BlockCopy(msgBytes, 0, tempBytes, 0, TCP_Msg_Head.BYTES_NUMBER);
            Load(tempBytes);

            int place = TCP_Msg_Head.BYTES_NUMBER;
            int bytesLeft;

            switch (messageID)
            {
                case TCP_ResponseMsg.MSG_ID_SENDANDWAIT:
                case TCP_ResponseMsg.MSG_ID_INTERNAL:
                    // this msg should always be sent with data
                    if (this.length < 18)
                        break;

                    bytesData = new byte[this.length - 10];
                    Buffer.BlockCopy(msgBytes, place, this.bytesData, 0, bytesData.Length);

                    break;

                case TCP_ResponseMsg.MSG_ID_CONNECTLIST:
                    bytesLeft = (Int32)length - place;
                    if (bytesLeft <= 0)
                        break;

                    List<TCP_Response_CL.s_TCP_ConnectInfo> connectInfoList = new List<TCP_Response_CL.s_TCP_ConnectInfo>();

                    // The count is one ASCII digit, so lists hold 0..9 entries; a non-digit makes
                    // Convert.ToByte throw a FormatException.
                    byte numberOfConnections = Convert.ToByte(ASCIIEncoding.ASCII.GetString(msgBytes, place, 1));
                    place++;

                    // A '^' must follow the count; otherwise the frame is left with connectList
                    // null.
                    if (msgBytes[place] != Convert.ToChar(TCP_Response_CL.TCP_CONNECT_LIST_SEPARATOR))
                        break;

                    place++;

                    string systemName;
                    byte lengthOfSystemName, address, systemType;
                    // Each entry is an address byte, a system-type byte and a name ending in '^'.
                    // For example, 05 01 'A' '^' gives address 5, type 1 and name "A".
                    for (int i = 0; i < numberOfConnections; i++)
                    {
                        address = msgBytes[place];
                        place++;
                        systemType = msgBytes[place];
                        place++;
                        lengthOfSystemName = 0;
                        // Scans forward to the next '^'. A name with no separator after it makes
                        // the scan run past the end of the array and throw
                        // IndexOutOfRangeException.
                        while (msgBytes[place + lengthOfSystemName] != Convert.ToChar(TCP_Response_CL.TCP_CONNECT_LIST_SEPARATOR))
                            lengthOfSystemName++;
                        systemName = ASCIIEncoding.ASCII.GetString(msgBytes, place, lengthOfSystemName);
                        // place now rests on the separator that ended the name, and the check
                        // below steps over it.
                        place += lengthOfSystemName;

                        connectInfoList.Add(new TCP_Response_CL.s_TCP_ConnectInfo(address, systemType, systemName));

                        // no more connections in the list
                        if (msgBytes[place] != Convert.ToChar(TCP_Response_CL.TCP_CONNECT_LIST_SEPARATOR))
                            break;
                        place++;
                    }

                    // Stored only after the loop has finished, so a throw part way through leaves
                    // connectList null.
                    this.connectList = connectInfoList;
                    break;

                case TCP_ResponseMsg.MSG_ID_SENDALARMS:
                    bytesLeft = (Int32)length - place;
                    if (bytesLeft <= 0)
                        break;

                    // The record count is one ASCII digit, read in the same way as the connection
                    // count.
                    byte numberOfAlarmRecords = Convert.ToByte(ASCIIEncoding.ASCII.GetString(msgBytes, place, 1));
                    place++;
                    // A count of 0 yields an empty list, which is different from the null left for
                    // frames this parser cannot read.
                    if (numberOfAlarmRecords == 0)
                    {
                        this.sendAlarmsInfoList = new List<TCP_Response_SA.s_TCP_SendAlarmsInfo>();
                        break;
                    }

                    bytesLeft = (Int32)length - place;
                    // Works out the record size by removing one separator after the count and one
                    // after each record from the bytes that remain. For two normal records, 23
                    // bytes remain: (23 - 3) / 2 = 10. For two hybrid records, 29 remain: (29 - 3)
                    // / 2 = 13.
                    int typeOfFormat = (bytesLeft - (numberOfAlarmRecords + 1)) / numberOfAlarmRecords;

                    TCP_Response_SA.enTCP_SendAlarms_Type sendAlarmsType;

                    if (typeOfFormat == 10)
                        sendAlarmsType = TCP_Response_SA.enTCP_SendAlarms_Type.SA_NORMAL;

                    else if (typeOfFormat == 13)
                        sendAlarmsType = TCP_Response_SA.enTCP_SendAlarms_Type.SA_HYBRID;

                    else
                    {
                        // Any other size leaves sendAlarmsInfoList null.
                        sendAlarmsType = TCP_Response_SA.enTCP_SendAlarms_Type.UNKNOWN;
                        break;
                    }

                    List<TCP_Response_SA.s_TCP_SendAlarmsInfo> sendAlarmsInfoList = new List<TCP_Response_SA.s_TCP_SendAlarmsInfo>();
                    // One buffer is reused for every record. The struct constructor copies the
                    // bytes into its own fields, so later records do not change earlier ones.
                    // Normal records never write indexes 7..9, so their alarmData6..8 stay zero.
                    byte[] tempData = new byte[13];

                    // The separator is checked only after the record size has been worked out; if
                    // it is missing, the list stays null.
                    if (msgBytes[place] != Convert.ToChar(TCP_Response_SA.TCP_ALARM_LIST_SEPARATOR))
                        break;
                    place++;

                    for (int i = 0; i < numberOfAlarmRecords; i++)
                    {
                        switch (sendAlarmsType)
                        {
                            case TCP_Response_SA.enTCP_SendAlarms_Type.SA_NORMAL:
                                // A normal record is 10 bytes on the wire: 7 go to indexes 0..6
                                // and 3 go to the status slots at indexes 10..12.
                                Buffer.BlockCopy(msgBytes, place, tempData, 0, 7);
                                place += 7;
                                Buffer.BlockCopy(msgBytes, place, tempData, 10, 3);
                                place += 3;

                                sendAlarmsInfoList.Add(new TCP_Response_SA.s_TCP_SendAlarmsInfo(tempData, sendAlarmsType));
                                break;

                            case TCP_Response_SA.enTCP_SendAlarms_Type.SA_HYBRID:
                                // A hybrid record fills all 13 slots in wire order.
                                Buffer.BlockCopy(msgBytes, place, tempData, 0, tempData.Length);
                                place += tempData.Length;

                                sendAlarmsInfoList.Add(new TCP_Response_SA.s_TCP_SendAlarmsInfo(tempData, sendAlarmsType));
                                break;
                        }

                        // A record without a separator after it ends the loop early; the records
                        // read so far are still stored.
                        if (msgBytes[place] != Convert.ToChar(TCP_Response_SA.TCP_ALARM_LIST_SEPARATOR))
                            break;
                        place++;
                    }

                    this.sendAlarmsInfoList = sendAlarmsInfoList;
                    break;

                default:
                    bytesLeft = (Int32)length - place;

                    if (bytesLeft > 0)
                    {
                        stringData = ASCIIEncoding.ASCII.GetString(msgBytes, place, bytesLeft);
                    }

                    break;
            }
        }


        #region load /get methods

        /// <summary>
        /// Mirrors the parser: it writes the payload for the ID, sets length from where the payload
        /// ended, copies the head in, and trims the buffer.
        /// </summary>
        public override byte[] GetBytes()
        {
            byte[] messageBytes = new byte[512];

            int nextPlace = TCP_Msg_Head.BYTES_NUMBER;

            switch (messageID)
            {
                // ID and CN take the same path as every unlisted ID: ASCII text, or no payload
                // when stringData is null.
                case TCP_ResponseMsg.MSG_ID_IDENTIFY:
                case TCP_ResponseMsg.MSG_ID_CONNECT:
                default:
                    if (stringData != null)
                    {
                        byte[] tempBytes = ASCIIEncoding.ASCII.GetBytes(stringData);
                        Buffer.BlockCopy(tempBytes, 0, messageBytes, nextPlace, tempBytes.Length);
                        nextPlace += tempBytes.Length;
                    }
                    break;

                case TCP_ResponseMsg.MSG_ID_SENDANDWAIT:
                case TCP_ResponseMsg.MSG_ID_INTERNAL:
                    if (bytesData != null)
                    {
                        // Copies bytesData[1] bytes rather than bytesData.Length, so the amount
                        // written comes from the second byte of the data; for example, a value of
                        // 9 writes 9 bytes and gives a length of 19.
                        Buffer.BlockCopy(bytesData, 0, messageBytes, nextPlace, bytesData[1]);
                        nextPlace += bytesData[1];
                    }
                    break;

                case TCP_ResponseMsg.MSG_ID_CONNECTLIST:
                    if (connectList != null)
                    {// the count, then address, system type and name of each connection, each part after a separator
                        // The count is written as one ASCII digit, the form the parser reads back,
                        // so counts 0..9 round-trip.
                        messageBytes[nextPlace++] = (byte)('0' + connectList.Count);
                        messageBytes[nextPlace++] = (byte)TCP_Response_CL.TCP_CONNECT_LIST_SEPARATOR[0];
                        foreach (TCP_Response_CL.s_TCP_ConnectInfo connectInfo in connectList)
                        {
                            messageBytes[nextPlace++] = connectInfo.address;
                            messageBytes[nextPlace++] = connectInfo.systemType;
                            // Encodes the name as ASCII and moves on by the number of bytes
                            // GetBytes reports, then writes the '^' that the parser scans for.
                            nextPlace += ASCIIEncoding.ASCII.GetBytes(connectInfo.systemName, 0, connectInfo.systemName.Length, messageBytes, nextPlace);
                            messageBytes[nextPlace++] = (byte)TCP_Response_CL.TCP_CONNECT_LIST_SEPARATOR[0];
                        }
                    }
                    break;

                case TCP_ResponseMsg.MSG_ID_SENDALARMS:
                    if (sendAlarmsInfoList != null)
                    {// the count, then each alarm record (a normal one has no alarm data 6..8), each part after a separator
                        // Same digit-then-separator start as the connect list, so the parser's
                        // size formula finds 10 or 13 again.
                        messageBytes[nextPlace++] = (byte)('0' + sendAlarmsInfoList.Count);
                        messageBytes[nextPlace++] = (byte)TCP_Response_SA.TCP_ALARM_LIST_SEPARATOR[0];
                        foreach (TCP_Response_SA.s_TCP_SendAlarmsInfo alarm in sendAlarmsInfoList)
                        {
                            byte[] record = { alarm.address, alarm.reserved, alarm.alarmData1, alarm.alarmData2, alarm.alarmData3, alarm.alarmData4, alarm.alarmData5,
                                              alarm.alarmData6, alarm.alarmData7, alarm.alarmData8, alarm.status1, alarm.status2, alarm.status3 };
                            bool isNormal = (alarm.sendAlarmsType == TCP_Response_SA.enTCP_SendAlarms_Type.SA_NORMAL);
                            // A normal record sends indexes 0..6 here, followed below by the
                            // status bytes at 10..12, which makes the 10 bytes the parser expects;
                            // a hybrid record sends all 13 at once.
                            Buffer.BlockCopy(record, 0, messageBytes, nextPlace, isNormal ? 7 : 13);
                            nextPlace += isNormal ? 7 : 13;
                            if (isNormal)
                            {
                                Buffer.BlockCopy(record, 10, messageBytes, nextPlace, 3);
                                nextPlace += 3;
                            }
                            messageBytes[nextPlace++] = (byte)TCP_Response_SA.TCP_ALARM_LIST_SEPARATOR[0];
                        }
                    }
                    break;
            }

            // Total frame size, head included; for example, a CL frame with one entry named "A"
            // gives 10 + 2 + 2 + 1 + 1 = 16.
            length = (Int16)nextPlace;
            // Header needs to be entered into byte[]
            byte[] tempBytes1 = base.GetBytes(); // length can be filled with base.GetBytes() because base variables (start,number,address to frameControl) haven't changed yet
            Buffer.BlockCopy(tempBytes1, 0, messageBytes, 0, tempBytes1.Length);

            byte[] outputBytes = new byte[length];
            Buffer.BlockCopy(messageBytes, 0, outputBytes, 0, outputBytes.Length);

            return outputBytes;
        }

        #endregion


        /// <summary>
        /// Round-trips through GetBytes and the parsing constructor, so the lists in the copy are
        /// new List objects.
        /// </summary>
        public TCP_ResponseMsg_Complex GetCopy()
        {
            return new TCP_ResponseMsg_Complex(GetBytes());
        }

    }




    /// <summary>
    /// Parser for CL frames only; it reads the same entry format as TCP_ResponseMsg_Complex, with a
    /// looser check after the count.
    /// </summary>
    public class TCP_Response_CL : TCP_Msg_Head
    {
        // MSG_ID_CONNECTLIST: get TCP client info

        public const string TCP_CONNECT_LIST_SEPARATOR = "^";
        /// <summary>
        /// Set only when the head's length shows a payload; otherwise it stays null.
        /// </summary>
        public List<s_TCP_ConnectInfo> connectList;

        /// <summary>
        /// Loads the head from a 10-byte copy, then reads the count digit and the entries.
        /// </summary>
        public TCP_Response_CL(byte[] msgBytes)
        {
            byte[] tempBytes = new byte[TCP_Msg_Head.BYTES_NUMBER];
            Buffer.BlockCopy(msgBytes, 0, tempBytes, 0, TCP_Msg_Head.BYTES_NUMBER);
            Load(tempBytes);

            int place = TCP_Msg_Head.BYTES_NUMBER;
            int bytesLeft = (Int32)length - place;

            if (bytesLeft > 0)
            {

                List<s_TCP_ConnectInfo> connectInfoList = new List<s_TCP_ConnectInfo>();

                byte numberOfConnections = Convert.ToByte(ASCIIEncoding.ASCII.GetString(msgBytes, place, 1));
                place++;

                // Here the separator after the count is optional: if it is there it is skipped,
                // and if not, parsing goes on from the byte straight after the count.
                if (msgBytes[place] == Convert.ToChar(TCP_CONNECT_LIST_SEPARATOR))
                    place++;

                {
                    string systemName;
                    byte lengthOfSystemName, address, systemType;
                    for (int i = 0; i < numberOfConnections; i++)
                    {
                        address = msgBytes[place];
                        place++;
                        systemType = msgBytes[place];
                        place++;
                        lengthOfSystemName = 0;
                        while (msgBytes[place + lengthOfSystemName] != Convert.ToChar(TCP_CONNECT_LIST_SEPARATOR))
                            lengthOfSystemName++;
                        systemName = ASCIIEncoding.ASCII.GetString(msgBytes, place, lengthOfSystemName);
                        place += lengthOfSystemName;

                        connectInfoList.Add(new s_TCP_ConnectInfo(address, systemType, systemName));

                        // no more connections in the list
                        if (msgBytes[place] != Convert.ToChar(TCP_CONNECT_LIST_SEPARATOR))
                            break;
                        place++;
                    }
                }

                // An empty list results only when the count digit is 0.
                this.connectList = connectInfoList;
            }
        }

        public struct s_TCP_ConnectInfo
        {
            public byte address;
            public byte systemType;
            public string systemName;

            public s_TCP_ConnectInfo(byte address, byte systemType, string systemName)
            {
                this.address = address;
                this.systemType = systemType;
                this.systemName = systemName;
            }
        }
    }





    /// <summary>
    /// Parser for SA frames only; it infers the record size in the same way as the complex response
    /// and returns early when the frame does not fit.
    /// </summary>
    public class TCP_Response_SA : TCP_Msg_Head
    {
        // MSG_ID_SENDALARMS: get TCP client info

        public const string TCP_ALARM_LIST_SEPARATOR = "^";
        /// <summary>
        /// Null when there is no payload, when the record size is unrecognised, or when the
        /// separator after the count is missing.
        /// </summary>
        public List<s_TCP_SendAlarmsInfo> sendAlarmsInfoList;

        /// <summary>
        /// Loads the head from a 10-byte copy, then checks the count, the record size and the
        /// separator before reading any record.
        /// </summary>
        public TCP_Response_SA(byte[] msgBytes)
        {
            byte[] tempBytes = new byte[TCP_Msg_Head.BYTES_NUMBER];
            Buffer.BlockCopy(msgBytes, 0, tempBytes, 0, TCP_Msg_Head.BYTES_NUMBER);
            Load(tempBytes);

            int place = TCP_Msg_Head.BYTES_NUMBER;
            int bytesLeft = (Int32)length - place;

            if (bytesLeft > 0)
            {
                byte numberOfAlarmRecords = Convert.ToByte(ASCIIEncoding.ASCII.GetString(msgBytes, place, 1));
                place++;
                // A count of 0 returns an empty list at once.
                if (numberOfAlarmRecords == 0)
                {
                    this.sendAlarmsInfoList = new List<TCP_Response_SA.s_TCP_SendAlarmsInfo>();
                    return;
                }

                bytesLeft = (Int32)length - place;
                // Record size = (bytes left - (count + 1)) / count; for example, 3 hybrid records
                // leave 43 bytes, and (43 - 4) / 3 = 13.
                int typeOfFormat = (bytesLeft - (numberOfAlarmRecords + 1)) / numberOfAlarmRecords;

                enTCP_SendAlarms_Type sendAlarmsType;

                if (typeOfFormat == 10)
                    sendAlarmsType = TCP_Response_SA.enTCP_SendAlarms_Type.SA_NORMAL;

                else if (typeOfFormat == 13)
                    sendAlarmsType = TCP_Response_SA.enTCP_SendAlarms_Type.SA_HYBRID;

                else
                {
                    sendAlarmsType = TCP_Response_SA.enTCP_SendAlarms_Type.UNKNOWN;
                    return;
                }

                List<TCP_Response_SA.s_TCP_SendAlarmsInfo> sendAlarmsInfoList = new List<TCP_Response_SA.s_TCP_SendAlarmsInfo>();
                // Reused for every record; normal records leave indexes 7..9 at zero because only
                // 0..6 and 10..12 are written.
                byte[] tempData = new byte[13];

                // Returns with the list still null when no '^' follows the count.
                if (msgBytes[place] != Convert.ToChar(TCP_Response_SA.TCP_ALARM_LIST_SEPARATOR))
                    return;
                place++;


                {
                    for (int i = 0; i < numberOfAlarmRecords; i++)
                    {
                        switch (sendAlarmsType)
                        {
                            case TCP_Response_SA.enTCP_SendAlarms_Type.SA_NORMAL:
                                Buffer.BlockCopy(msgBytes, place, tempData, 0, 7);
                                place += 7;
                                Buffer.BlockCopy(msgBytes, place, tempData, 10, 3);
                                place += 3;

                                sendAlarmsInfoList.Add(new TCP_Response_SA.s_TCP_SendAlarmsInfo(tempData, sendAlarmsType));
                                break;

                            case TCP_Response_SA.enTCP_SendAlarms_Type.SA_HYBRID:
                                Buffer.BlockCopy(msgBytes, place, tempData, 0, tempData.Length);
                                place += tempData.Length;

                                sendAlarmsInfoList.Add(new TCP_Response_SA.s_TCP_SendAlarmsInfo(tempData, sendAlarmsType));
                                break;
                        }

                        if (msgBytes[place] != Convert.ToChar(TCP_Response_SA.TCP_ALARM_LIST_SEPARATOR))
                            break;
                        place++;
                    }
                }

                this.sendAlarmsInfoList = sendAlarmsInfoList;
            }
        }

        /// <summary>
        /// UNKNOWN is the size-inference result that stops parsing; the other two values select the
        /// 10-byte and the 13-byte record layouts.
        /// </summary>
        public enum enTCP_SendAlarms_Type
        {
            UNKNOWN = 0,
            SA_NORMAL = 1,
            SA_HYBRID = 2,
        }

        /// <summary>
        /// One alarm record in the 13-slot order used by the parsers and by
        /// TCP_ResponseMsg_Complex.GetBytes.
        /// </summary>
        public struct s_TCP_SendAlarmsInfo
        {
            public enTCP_SendAlarms_Type sendAlarmsType;
            public byte address;
            public byte reserved;
            public byte alarmData1;
            public byte alarmData2;
            public byte alarmData3;
            public byte alarmData4;
            public byte alarmData5;
            public byte alarmData6;
            public byte alarmData7;
            public byte alarmData8;
            public byte status1;
            public byte status2;
            public byte status3;

            /// <summary>
            /// Reads indexes 0..12 of data, so the array needs at least 13 bytes; each value is
            /// copied, so the caller may reuse data afterwards.
            /// </summary>
            public s_TCP_SendAlarmsInfo(byte[] data, enTCP_SendAlarms_Type alarmsType)
            {
                this.sendAlarmsType = alarmsType;
                this.address = data[0];
                this.reserved = data[1];
                this.alarmData1 = data[2];
                this.alarmData2 = data[3];
                this.alarmData3 = data[4];
                this.alarmData4 = data[5];
                this.alarmData5 = data[6];
                this.alarmData6 = data[7];
                this.alarmData7 = data[8];
                this.alarmData8 = data[9];
                this.status1 = data[10];
                this.status2 = data[11];
                this.status3 = data[12];
            }
        }
    }

    /// <summary>
    /// TCP_Response_SW_IN is used for both SendAndWait and Internal message types.
    /// </summary>
    public class TCP_Response_SW_IN : TCP_Msg_Head
    {
        // byte[7] - byte[15]
        public byte[] bytesData;

        /// <summary>
        /// Loads the head from a 10-byte copy and keeps the bytes after the head as raw data.
        /// </summary>
        public TCP_Response_SW_IN(byte[] msgBytes)
        {
            byte[] tempBytes = new byte[TCP_Msg_Head.BYTES_NUMBER];
            Buffer.BlockCopy(msgBytes, 0, tempBytes, 0, TCP_Msg_Head.BYTES_NUMBER);
            Load(tempBytes);

            int place = TCP_Msg_Head.BYTES_NUMBER;

            // As in the other parsers, only a length of 18 or more fills bytesData, with length -
            // 10 bytes; shorter frames leave it null.
            if (this.length >= 18)
            {
                bytesData = new byte[this.length - 10];
                Buffer.BlockCopy(msgBytes, place, this.bytesData, 0, bytesData.Length);
            }
        }
    }





    //----   Device Module Messages   ----

    public class ModuleMsg_Head
    {
        #region constants
        // NEVER CHANGE THESE ASSIGNMENTS
        public const byte START_BYTE = 0xFF;
        /// <summary>
        /// Used by both constructors that build outgoing heads.
        /// </summary>
        public const byte DEFAULT_ADDRESS = 0x00;
        public const byte DEFAULT_SENDER_ID = 0x01;

        public const byte STATUS_REPLY_NOT_WANTED = 0;
        public const byte STATUS_REPLY_WANTED = 1;
        public const byte STATUS_ERROR = 2;

        /// <summary>
        /// Default frame-control value set by the outgoing constructors.
        /// </summary>
        public const byte FRAME_CONTROL = 1;

        // byte 2, byte[1]
        public const byte NUMBER_OF_BYTES_PLACE = 1;
        // byte 3, byte[2]
        public const byte ADDRESS_PLACE = 2;
        // byte 4, byte[3]
        public const byte SENDER_ID_PLACE = 3;
        // byte 5, byte[4]
        public const byte STATUS_PLACE = 4;
        // byte 6, byte[5]
        public const byte FRAME_CONTROL_PLACE = 5;
        // byte 7, byte[6]
        public const byte FUNCTION_PLACE = 6;

        // Msgs without Data
        public const byte BYTES_NUMBER = 7;
        #endregion


        public byte startByte;                      // byte[0]
        /// <summary>
        /// For frames built with the two-argument constructor this starts at 7, a head with no
        /// data.
        /// </summary>
        public byte numberOfBytes;                  // byte[1]       formula: length of (msg.Length - startByte - numberOfBytes)
        public byte address;                        // byte[2]       Address
        public byte senderID;                       // byte[3]       Sender ID
        public byte status;                         // byte[4]       Status
        public byte frameControl;                   // byte[5]       Frame Control (rev0: zawsze true!!!!)
        public byte function;                       // byte[6]       Function (comm. type)


        #region initialize msg

        /// <summary>
        /// Sets the fixed head bytes but leaves numberOfBytes and function at 0; the derived
        /// request classes set function themselves.
        /// </summary>
        public ModuleMsg_Head()
        {
            startByte = START_BYTE;
            address = DEFAULT_ADDRESS;
            senderID = DEFAULT_SENDER_ID;
            status = STATUS_REPLY_NOT_WANTED;
            frameControl = FRAME_CONTROL;
        }


        /// <summary>
        /// Describes a data-less frame: numberOfBytes is 7, the address is the default, and the
        /// status asks for no reply.
        /// </summary>
        public ModuleMsg_Head(byte senderID, byte function)
        {
            startByte = START_BYTE;
            numberOfBytes = BYTES_NUMBER;
            address = DEFAULT_ADDRESS;
            this.senderID = senderID;
            status = STATUS_REPLY_NOT_WANTED;
            frameControl = FRAME_CONTROL;
            this.function = function;
        }


        /// <summary>
        /// Reads the same seven bytes as Load and needs at least 7 bytes.
        /// </summary>
        public ModuleMsg_Head(byte[] messageBytes)
        {
            int nextPlace = 0;
            startByte = messageBytes[nextPlace];
            nextPlace++;
            numberOfBytes = messageBytes[nextPlace];
            nextPlace++;
            address = messageBytes[nextPlace];
            nextPlace++;
            senderID = messageBytes[nextPlace];
            nextPlace++;
            status = messageBytes[nextPlace];
            nextPlace++;
            frameControl = messageBytes[nextPlace];
            nextPlace++;
            function = messageBytes[nextPlace];
        }
        #endregion


        #region load /get methods

        /// <summary>
        /// Writes only the seven head bytes; no payload or parity is added here.
        /// </summary>
        public virtual byte[] GetBytes()
        {
            byte[] messageBytes = new byte[ModuleMsg_Head.BYTES_NUMBER];

            messageBytes[0] = startByte;
            messageBytes[1] = numberOfBytes;
            messageBytes[2] = address;
            messageBytes[3] = senderID;
            messageBytes[4] = status;
            messageBytes[5] = frameControl;
            messageBytes[6] = function;

            return messageBytes;
        }

        /// <summary>
        /// Lets derived classes that were built with the default constructor take their head fields
        /// from received bytes.
        /// </summary>
        public void Load(byte[] messageBytes)
        {
            int nextPlace = 0;
            startByte = messageBytes[nextPlace];
            nextPlace++;
            numberOfBytes = messageBytes[nextPlace];
            nextPlace++;
            address = messageBytes[nextPlace];
            nextPlace++;
            senderID = messageBytes[nextPlace];
            nextPlace++;
            status = messageBytes[nextPlace];
            nextPlace++;
            frameControl = messageBytes[nextPlace];
            nextPlace++;
            function = messageBytes[nextPlace];
        }

        #endregion


        /// <summary>
        /// Round-trips through GetBytes, so only the seven head fields are copied.
        /// </summary>
        public ModuleMsg_Head GetHeadCopy()
        {
            return new ModuleMsg_Head(GetBytes());
        }
    }








    /// <summary>
    /// 1 Measurement and local status
    /// </summary>
    public class RequestModuleMsg_0 : ModuleMsg_Head
    {
        // Total Length: 8 bytes
        public byte parity;                                 // byte[7]

        /// <summary>
        /// Sets only the function; numberOfBytes stays 0 as left by the base constructor.
        /// </summary>
        public RequestModuleMsg_0()
        {
            function = 0x00;
        }




        #region load /get methods

        /// <summary>
        /// Parses only when the function byte at index 6 is 0. Any other frame leaves the defaults
        /// set by the base constructor and a parity of 0.
        /// </summary>
        public RequestModuleMsg_0(byte[] messageBytes)
        {
            if (messageBytes[ModuleMsg_Head.FUNCTION_PLACE] == 0)
            {
                this.Load(messageBytes);
                int place = ModuleMsg_Head.BYTES_NUMBER;
                // The parity follows the 7-byte head directly, at index 7.
                this.parity = messageBytes[place];
            }
        }


        #endregion
    }





    /// <summary>
    /// 5 Setpoints
    /// </summary>
    public class Setpoints_Request
    {
        /// <summary>
        /// Ten data bytes: three big-endian Int16 values and four single bytes.
        /// </summary>
        public const byte dataLength = 10;                  // bytes[7] - bytes[16]
        public Int16 voltageReference;                      // bytes[7] - bytes[8]
        public Int16 currentReference;                      // bytes[9] - bytes[10]
        public Int16 overvoltageShutdownLimit;              // bytes[11] - bytes[12]
        public byte powerOn;                                // byte[13]
        public byte controlSettings;                        // byte[14]
        public byte reserved_1;                             // byte[15]
        public byte reserved_2;                             // byte[16]


        public Setpoints_Request() { }




        #region load /get methods

        /// <summary>
        /// Reads only when the function byte is 12; the fields are read at absolute offsets 7..16
        /// of the full frame, so the array needs at least 17 bytes.
        /// </summary>
        public Setpoints_Request(byte[] messageBytes)
        {
            if (messageBytes[ModuleMsg_Head.FUNCTION_PLACE] == 12)
            {
                int place = ModuleMsg_Head.BYTES_NUMBER;

                // Each Int16 is read as two big-endian bytes; for example, 01 F4 gives 500.
                this.voltageReference = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, place));
                place += 2;
                this.currentReference = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, place));
                place += 2;
                this.overvoltageShutdownLimit = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, place));
                place += 2;
                this.powerOn = messageBytes[place];
                place++;
                this.controlSettings = messageBytes[place];
                place++;
                this.reserved_1 = messageBytes[place];
                place++;
                this.reserved_2 = messageBytes[place];
            }
        }

        #endregion

    }


    /// <summary>
    /// 5 Set setpoints
    /// </summary>
    public class RequestModuleMsg_12 : ModuleMsg_Head
    {
        // Total Length: 18 bytes
        public Setpoints_Request data;                      // bytes[7] - bytes[16]
        public byte parity;                                 // byte[17]

        /// <summary>
        /// 0x0C is 12, the function value that both parsing constructors for this payload check
        /// for.
        /// </summary>
        public RequestModuleMsg_12()
        {
            function = 0x0C;
        }



        #region load /get methods

        /// <summary>
        /// Parses only when the function byte is 12; otherwise data stays null and the head keeps
        /// its defaults.
        /// </summary>
        public RequestModuleMsg_12(byte[] messageBytes)
        {
            if (messageBytes[ModuleMsg_Head.FUNCTION_PLACE] == 12)
            {
                this.Load(messageBytes);
                int place = ModuleMsg_Head.BYTES_NUMBER;

                // The payload parser gets the whole frame and applies its own function check and
                // absolute offsets.
                this.data = new Setpoints_Request(messageBytes);
                place += Setpoints_Request.dataLength;

                // place is 7 + 10 = 17, the index just after the setpoint data.
                this.parity = messageBytes[place];
            }
        }


        #endregion
    }







    /// <summary>
    /// 9 Status 2 - number represent function number received
    /// </summary>
    public class RequestModuleMsg_18 : ModuleMsg_Head
    {
        // Total Length: 8 bytes
        public byte parity;                                 // byte[7]

        public RequestModuleMsg_18()
        {
            // 0x12 is 18, the value the parsing constructor checks for.
            function = 0x12;
        }




        #region load /get methods

        /// <summary>
        /// Parses only when the function byte is 18, reading the head and then the parity at index
        /// 7.
        /// </summary>
        public RequestModuleMsg_18(byte[] messageBytes)
        {
            if (messageBytes[ModuleMsg_Head.FUNCTION_PLACE] == 18)
            {
                this.Load(messageBytes);
                int place = ModuleMsg_Head.BYTES_NUMBER;
                this.parity = messageBytes[place];
            }
        }


        #endregion
    }








    /// <summary>
    /// 4 Setpoints Set
    /// </summary>
    public class Setpoints_Current
    {
        /// <summary>
        /// Nineteen data bytes at indexes 7..25, so a parsed frame needs at least 26 bytes.
        /// </summary>
        public const byte dataLength = 19;                  // bytes[7] - bytes[25]
        public byte statusByte;                             // byte[7]
        public byte configByte;                             // byte[8]
        public Int16 measOutVoltage;                        // bytes[9] - bytes[10]
        public Int16 measOutCurrent;                        // bytes[11] - bytes[12]
        public Int16 voltageReference;                      // bytes[13] - bytes[14]
        public Int16 currentReference;                      // bytes[15] - bytes[16]
        public Int16 overvoltageShutdownLimit;              // bytes[17] - bytes[18]
        public byte nominalCurrent;                         // byte[19]
        /// <summary>
        /// Signed so that readings below zero survive the conversion.
        /// </summary>
        public sbyte temperature;                           // byte[20]
        public Int16 measAverageCurrent;                    // bytes[21] - bytes[22]
        public byte statusByte2;                            // byte[23]
        public Int16 ACinputVoltage;                        // bytes[24] - bytes[25]


        public Setpoints_Current() { }



        /// <summary>
        /// Copies every field one by one; all of them are value types, so the two objects share
        /// nothing afterwards.
        /// </summary>
        public Setpoints_Current(Setpoints_Current setpoints_Current)
        {
            this.statusByte = setpoints_Current.statusByte;
            this.configByte = setpoints_Current.configByte;
            this.measOutVoltage = setpoints_Current.measOutVoltage;
            this.measOutCurrent = setpoints_Current.measOutCurrent;
            this.voltageReference = setpoints_Current.voltageReference;
            this.currentReference = setpoints_Current.currentReference;
            this.overvoltageShutdownLimit = setpoints_Current.overvoltageShutdownLimit;
            this.nominalCurrent = setpoints_Current.nominalCurrent;
            this.temperature = setpoints_Current.temperature;
            this.measAverageCurrent = setpoints_Current.measAverageCurrent;
            this.statusByte2 = setpoints_Current.statusByte2;
            this.ACinputVoltage = setpoints_Current.ACinputVoltage;
        }



        #region load /get methods

        /// <summary>
        /// Reads only when the function byte is 4; otherwise every field stays 0.
        /// </summary>
        public Setpoints_Current(byte[] messageBytes)
        {
            if (messageBytes[ModuleMsg_Head.FUNCTION_PLACE] == 4)
            {
                int place = ModuleMsg_Head.BYTES_NUMBER;

                this.statusByte = messageBytes[place];
                place++;
                this.configByte = messageBytes[place];
                place++;
                this.measOutVoltage = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, place));
                place += 2;
                this.measOutCurrent = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, place));
                place += 2;
                this.voltageReference = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, place));
                place += 2;
                this.currentReference = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, place));
                place += 2;
                this.overvoltageShutdownLimit = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, place));
                place += 2;
                this.nominalCurrent = messageBytes[place];
                place++;
                // The byte is reinterpreted as two's complement; for example, 0xF6 becomes -10.
                this.temperature = (sbyte)messageBytes[place];
                place++;
                this.measAverageCurrent = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, place));
                place += 2;
                this.statusByte2 = messageBytes[place];
                place++;
                // The last field, at indexes 24..25, is read as a big-endian Int16 like the
                // others.
                this.ACinputVoltage = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, place));
            }
        }


        #endregion
    }

}
