using System;
using System.Net; //for IP address byteOrder conversion.
using System.Text;

namespace rensalix
{
    // These are general function and messages types for the new PSM - System - 04-06-2010
    
    #region ResponseModuleMsg_4
    //**********************************************************************************************************
    public class ResponseModuleMsg_4 : ModuleMsg_Head
    {

        public Setpoints_Current data;	// Current data in PCU.

        public byte parity;

        public ResponseModuleMsg_4()
        {
            this.function = 4;
        }

		// For reading data from the PCU.
        public ResponseModuleMsg_4(	byte	senderID,
									Setpoints_Current setpoints_Current)
			: base(senderID, 4)
        {
            this.data = new Setpoints_Current(setpoints_Current);
			// The total is a 7-byte header, then the Setpoints_Current block, then one checksum
			// byte.
			this.numberOfBytes = 7 + Setpoints_Current.dataLength + 1;	  // MessageHead(SOH &length checksum &source &destination &function) &
																					  // data(Setpoints_Current - 19 bytes) + 1checksum
        }

        public ResponseModuleMsg_4(byte[] messageBytes)
        {
            // If the function byte is not 4, nothing is loaded and data stays null. The array must
            // reach at least FUNCTION_PLACE, or indexing throws.
            if (messageBytes[ModuleMsg_Head.FUNCTION_PLACE] == 4)
           {
               Load(messageBytes);

               int indexOfData = 7;

               this.data = new Setpoints_Current(messageBytes);
               indexOfData += Setpoints_Current.dataLength;  // Setpoints_Current contains 19 bytes.

               this.parity = messageBytes[indexOfData];
            }
        }

        public override byte[] GetBytes()
        {
            // This is a scratch buffer, so the whole message must fit in 64 bytes. The result is
            // trimmed to numberOfBytes before returning.
            byte[] bytes = new byte[64];

            int indexOfData = 7;

			//convert the data back to bytes and copy them to the main buffer
            byte[] byteContent;	// Temporary variable for data conversion.

			// The data to be sent:
			// statusByte				- 1 byte		
			// configByte				- 1 byte
			// measOutVoltage			- 4 bytes
			// measOutCurrent			- 4 bytes
			// voltageReference			- 4 bytes
			// currentReference			- 4 bytes
			// overvoltageShutdownLimit	- 4 bytes
			// nominalCurrent			- 1 byte(signed)
			// temperature				- 1 byte(signed)
			// measAverageCurrent		- 4 bytes
			// statusByte2				- 1 byte
			// ACinputVoltege			- 4 bytes
			// Check sum				- 1 byte

			// Copy firstbyte to message.							// 1
			bytes[indexOfData] = data.statusByte;
			indexOfData += 1;
 
			// Copy second byte to message.							// 1
			bytes[indexOfData] = data.configByte;
			indexOfData += 1;

			// Copy float number to message .
			byteContent = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.measOutVoltage));		// 4
			// HostToNetworkOrder followed by BitConverter puts the value on the wire most
			// significant byte first, whatever the host's byte order.
			System.Buffer.BlockCopy(byteContent, 0, bytes, indexOfData, byteContent.Length);			// Copy bytes to 
			indexOfData += byteContent.Length;

			// Copy float number to message .
			byteContent = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.measOutCurrent));		// 4
			System.Buffer.BlockCopy(byteContent, 0, bytes, indexOfData, byteContent.Length);			// Copy bytes to 
			indexOfData += byteContent.Length;

			// Copy float number to message .
			byteContent = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.voltageReference));	// 4
			System.Buffer.BlockCopy(byteContent, 0, bytes, indexOfData, byteContent.Length);			// Copy bytes to 
			indexOfData += byteContent.Length;

			// Copy float number to message .
			byteContent = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.currentReference));	// 4
			System.Buffer.BlockCopy(byteContent, 0, bytes, indexOfData, byteContent.Length);			// Copy bytes to 
			indexOfData += byteContent.Length;

			// Copy float number to message .
			byteContent = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.overvoltageShutdownLimit));		// 4
			System.Buffer.BlockCopy(byteContent, 0, bytes, indexOfData, byteContent.Length);						// Copy bytes to 
			indexOfData += byteContent.Length;

			// Copy char number to message.     					// 1  "byte is unsigned"
			bytes[indexOfData] = data.nominalCurrent;
			indexOfData += 1;

			// Copy char number to message. "byte is unsigned"		// 1
			bytes[indexOfData] = (byte)data.temperature;
			indexOfData += 1;

			// Copy float number to message .												// 4
			byteContent = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.measAverageCurrent));		
			System.Buffer.BlockCopy(byteContent, 0, bytes, indexOfData, byteContent.Length);					// Copy bytes to 
			indexOfData += byteContent.Length;

			// Copy last char number to message.
			bytes[indexOfData] = data.statusByte2;	// 1
			indexOfData += 1;

			// Copy float number to message .
			byteContent = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.ACinputVoltage));		// 4
			System.Buffer.BlockCopy(byteContent, 0, bytes, indexOfData, byteContent.Length);			// Copy bytes to 
			indexOfData += byteContent.Length;

			// The message size is = Header(7) + Body(19) + checksum(1)

            this.numberOfBytes = (byte)(indexOfData + 1);

			// numberOfBytes is set before the header is serialized, so the header copied in here
			// carries the final length. The header must also be in the buffer before the checksum
			// loop, because the checksum covers it.
			byteContent = base.GetBytes();
            System.Buffer.BlockCopy(byteContent, 0, bytes, 0, byteContent.Length);
            
			// Calculate checksum
			int checkSum = 0;
            // The checksum is the sum of every byte before the checksum slot, header included,
            // modulo 256. With numberOfBytes = 27, bytes 0..25 are summed and the result goes into
            // byte 26.
            for (int i = 0; i < this.numberOfBytes - 1; i++)
            {
                checkSum += bytes[i];
            }

            // The sum is never negative, so % 256 keeps the low byte. For example, a sum of 0x1234
            // gives 0x34. An int cannot overflow within a 64-byte buffer.
            parity = (byte)(checkSum % 256);

            bytes[indexOfData] = parity;
           
            // The trailing bytes of the 64-byte scratch buffer are dropped. Only the header, data
            // and checksum are returned.
            byteContent = new byte[this.numberOfBytes];

            System.Buffer.BlockCopy(bytes, 0, byteContent, 0, byteContent.Length);
            return byteContent;
        }
    }
    #endregion


    #region ResponseModuleMsg_12
    //**********************************************************************************************************
    public class ResponseModuleMsg_12 : ModuleMsg_Head
    {

        public byte parity;

        public ResponseModuleMsg_12()
        {
            this.function = 12;
        }

        public ResponseModuleMsg_12(byte senderID)
            : base(senderID, 12)
        {
            // Only the 7-byte header and the checksum byte, since this function carries no data.
            this.numberOfBytes = 8;
        }

        public ResponseModuleMsg_12(byte[] messageBytes)
        {
            // If the function byte is not 12, the header is not loaded and parity stays 0.
            if (messageBytes[ModuleMsg_Head.FUNCTION_PLACE] == 12)
            {
                Load(messageBytes);

                int indexOfData = 7;
                // With no data part, the checksum follows directly after the 7-byte header.
                parity = messageBytes[indexOfData];               
            }
        }

        //Convert the message to a byte stream.
        public override byte[] GetBytes()
        {
            byte[] bytes = new byte[64];

            int indexOfData = 7;

            this.numberOfBytes = (byte)(indexOfData + 1);
            
			byte[] byteContent = base.GetBytes();
            System.Buffer.BlockCopy(byteContent, 0, bytes, 0, byteContent.Length);
            
            int checkSum = 0;
            // With numberOfBytes = 8, this sums header bytes 0..6, and the result becomes byte 7.
            for (int i = 0; i < this.numberOfBytes - 1; i++)
            {
                checkSum += bytes[i];
            }

            parity = (byte)(checkSum % 256);
            bytes[indexOfData] = parity;

            byteContent = new byte[this.numberOfBytes];

            System.Buffer.BlockCopy(bytes, 0, byteContent, 0, byteContent.Length);
            return byteContent;
        }
    }
    #endregion

	#region ExtraInformation
    //**********************************************************************************************************
    public class ExtraInformation
    {

		/// <summary>
		/// This must match what is read and written: 7 single bytes plus two Int16 values (7 + 2 +
		/// 2 = 11).
		/// </summary>
		public const byte dataLength = 11;	// Length of this data part of the message.
		
		public byte majorRevision;
		public byte minorRevision;
		public byte serialNoHighByte;
		public byte serialNoMidByte;
		public byte serialNoLowByte;
		public byte configByte;
		public byte extraInformation;
		public Int16 IDnumber;
		public Int16 reserved;

        public ExtraInformation()
        {
        }
		
		/// <summary>
		/// All fields are value types, so the copy is independent of the source.
		/// </summary>
		public ExtraInformation(ExtraInformation extraInformation)
        {
            this.majorRevision			= extraInformation.majorRevision;
			this.minorRevision			= extraInformation.minorRevision;
			this.serialNoHighByte		= extraInformation.serialNoHighByte;
			this.serialNoMidByte		= extraInformation.serialNoMidByte;
			this.serialNoLowByte		= extraInformation.serialNoLowByte;
			this.configByte				= extraInformation.configByte;
			this.extraInformation		= extraInformation.extraInformation;
			this.IDnumber				= extraInformation.IDnumber;
			this.reserved				= extraInformation.reserved;
        }

        /// <summary>
        /// Expects the whole message, not just the data part. If the function byte is not 18, every
        /// field stays zero.
        /// </summary>
        public ExtraInformation(byte[] messageBytes)
        {
            if (messageBytes[ModuleMsg_Head.FUNCTION_PLACE] == 18)
            {
				int indexOfData = 7;
				
				this.majorRevision			= messageBytes[indexOfData];
				indexOfData ++;	 // 1

				this.minorRevision			= messageBytes[indexOfData];
				indexOfData ++;	 // 2

				this.serialNoHighByte		= messageBytes[indexOfData];
				indexOfData ++;	 // 3

				this.serialNoMidByte		= messageBytes[indexOfData];
				indexOfData ++;	 // 4

				this.serialNoLowByte		= messageBytes[indexOfData];
				indexOfData ++;	 // 5

				this.configByte				= messageBytes[indexOfData];
				indexOfData ++;	 // 6

				this.extraInformation		= messageBytes[indexOfData];
				indexOfData ++;	 // 7

				// Swap Hi & Low bytes in received integer numbers.
				this.IDnumber				= IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, indexOfData));
				indexOfData += 2;	// 9

				// Offsets 16-17, the last data bytes. The checksum byte at 18 is read by
				// ResponseModuleMsg_18.
				this.reserved				= IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, indexOfData));
            }
        }
    }
    #endregion

    #region ResponseModuleMsg_18
    //**********************************************************************************************************
    public class ResponseModuleMsg_18 : ModuleMsg_Head
    {

        public ExtraInformation data;	// Current data in PCU.

        public byte parity;

        public ResponseModuleMsg_18()
        {
            this.function = 18;
        }

		// For reading data from the PCU.
        public ResponseModuleMsg_18(	byte					senderID,
										ExtraInformation		extraInformation)
			: base(senderID, 18)
        {
            this.data = new ExtraInformation(extraInformation);
			// 7 + 11 + 1 = 19 bytes. The checksum therefore sits at index 18.
			this.numberOfBytes = 7 + 11 + 1;	  // MessageHead(SOH &length checksum &source &destination &function) &
																					  // data(extraInformation - 11 bytes) + 1checksum
        }

        public ResponseModuleMsg_18(byte[] messageBytes)
        {
            // If the function byte is not 18, data stays null and the header is not loaded.
            if (messageBytes[ModuleMsg_Head.FUNCTION_PLACE] == 18)
            {
                Load(messageBytes);

                int indexOfData = 7;

                // ExtraInformation takes the whole message and reads from offset 7 itself, so the
                // full buffer is passed, not a slice.
                this.data = new ExtraInformation(messageBytes);
                indexOfData += ExtraInformation.dataLength;  // ExtraInformation contains 11 bytes.

                this.parity = messageBytes[indexOfData];
            }
        }

        public override byte[] GetBytes()
        {
            byte[] bytes = new byte[64];

            int indexOfData = 7;

			//convert the data back to bytes and copy them to the main buffer
            byte[] byteContent;	// Temporary variable for data conversion.

			// The data to be sent:
			// majorRevision                - 1 byte
			// minorRevision                - 1 byte
			// serialNoHighByte             - 1 byte
			// serialNoMidByte              - 1 byte
			// serialNoLowByte              - 1 byte
			// configByte                   - 1 byte
			// extraInformation             - 1 byte
			// IDnumber                     - 2 byte
			// reserved		                - 2 byte
			// Check sum					- 1 byte

			// Copy first byte to message.							// 1
			bytes[indexOfData] = data.majorRevision;
			indexOfData += 1;
 
			// Copy next byte to message.							// 2
			bytes[indexOfData] = data.minorRevision;
			indexOfData += 1;

			// Copy next byte to message.							// 3
			bytes[indexOfData] = data.serialNoHighByte;
			indexOfData += 1;

			// Copy next byte to message.							// 4
			bytes[indexOfData] = data.serialNoMidByte;
			indexOfData += 1;

			// Copy next byte to message.							// 5
			bytes[indexOfData] = data.serialNoLowByte;
			indexOfData += 1;

			// Copy next byte to message.							// 6
			bytes[indexOfData] = data.configByte;
			indexOfData += 1;

			// Copy next byte to message.							// 7
			bytes[indexOfData] = data.extraInformation;
			indexOfData += 1;

			// Written most significant byte first, mirroring NetworkToHostOrder in
			// ExtraInformation(byte[]). HostToNetworkOrder(Int16) yields 2 bytes.
			byteContent = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.IDnumber));		// 2
			System.Buffer.BlockCopy(byteContent, 0, bytes, indexOfData, byteContent.Length);		// Copy bytes to 
			indexOfData += byteContent.Length;

			byteContent = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.reserved));		// 2
			System.Buffer.BlockCopy(byteContent, 0, bytes, indexOfData, byteContent.Length);		// Copy bytes to 
			indexOfData += byteContent.Length;

			// The message size is = Header(7) + Body(11) + checksum(1)

            this.numberOfBytes = (byte)(indexOfData + 1);

			// numberOfBytes (19) must be set before the header bytes are produced, and the header
			// must be copied in before the checksum loop reads bytes 0..17.
			byteContent = base.GetBytes();
            System.Buffer.BlockCopy(byteContent, 0, bytes, 0, byteContent.Length);
            
			// Calculate checksum
			int checkSum = 0;
            // Sums bytes 0..17 (header plus the 11 data bytes). The checksum goes into byte 18.
            for (int i = 0; i < this.numberOfBytes - 1; i++)
            {
                checkSum += bytes[i];
            }

            parity = (byte)(checkSum % 256);

            bytes[indexOfData] = parity;
           
            byteContent = new byte[this.numberOfBytes];

            System.Buffer.BlockCopy(bytes, 0, byteContent, 0, byteContent.Length);
            return byteContent;
        }
    }
    #endregion

}
