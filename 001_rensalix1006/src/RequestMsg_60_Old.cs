/*
 * Builds a file-read frame with the name first: header, an optional 12-byte ASCII file name, a
 * big-endian four-byte offset, then a sum byte. It uses the same function code as RequestMsg_60,
 * so only the payload layout and length tell the two apart.
 */
using System;
using static System.Buffer;
using System.Net;
using System.Text;

namespace rensalix {
  public class RequestMsg_60_Old : Msg_Head {
    public string fileName;
    public int fileDataOffset;
    public byte parity;

    public RequestMsg_60_Old(
      byte address,
      FileBlockFromSDcard_Old_Request fileBlockFromSDcard_Old_Request)
      : base(address, (byte)Msg_Function.READ_FILE_FROM_SD) {
      fileName = fileBlockFromSDcard_Old_Request.fileName;
      fileDataOffset = fileBlockFromSDcard_Old_Request.fileDataOffset;
    }

    public override byte[] GetBytes() {
      byte[] tmpMsgBytes = new byte[512];
      int index = BYTES_NUMBER;
      byte[] msgBytes;
      // An empty name puts the offset at byte 7 and gives a 12-byte frame; with a name the offset
      // starts at byte 19 and the frame is 24 bytes.
      if (fileName != string.Empty) {
        msgBytes = Encoding.ASCII.GetBytes(fileName);
        BlockCopy(
          msgBytes,
          0,
          tmpMsgBytes,
          index,
          msgBytes.Length
        );
        // The name field is a fixed 12 bytes; a longer name's extra bytes are overwritten by the
        // offset or dropped.
        index += 12;
      }
      msgBytes = BitConverter.GetBytes(
        IPAddress.HostToNetworkOrder(fileDataOffset)
      );
      BlockCopy(
        msgBytes,
        0,
        tmpMsgBytes,
        index,
        msgBytes.Length
      );
      index += msgBytes.Length;
      numberOfBytes = (byte)(index + 1);
      msgBytes = base.GetBytes();
      BlockCopy(
        msgBytes,
        0,
        tmpMsgBytes,
        0,
        msgBytes.Length
      );
      int sum = 0;
      for (int i = 0; i < numberOfBytes - 1; i++) {
        sum += tmpMsgBytes[i];
      }
      parity = (byte)(sum % 256);
      tmpMsgBytes[index] = parity;
      msgBytes = new byte[numberOfBytes];
      BlockCopy(
        tmpMsgBytes,
        0,
        msgBytes,
        0,
        msgBytes.Length
        );
      return msgBytes;
    }
  }
}
