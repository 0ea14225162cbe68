/*
 * Builds a file-read frame: header, operation byte, a big-endian four-byte offset, a reserved byte
 * (0 unless a caller sets the field), an optional 12-byte ASCII file name, then a sum byte over
 * all earlier bytes.
 */
using System;
using static System.Buffer;
using System.Net;
using System.Text;

namespace rensalix {
  public class RequestMsg_60 : Msg_Head {
    public byte operation;
    public int fileDataOffset;
    public byte reserved;
    public string fileName;
    public byte parity;

    public RequestMsg_60(
      byte address,
      FileBlockFromSDcard_Request fileBlockFromSDcard_Request)
      : base(address, (byte)Msg_Function.READ_FILE_FROM_SD) {
      operation = fileBlockFromSDcard_Request.operation;
      fileDataOffset = fileBlockFromSDcard_Request.fileDataOffset;
      fileName = fileBlockFromSDcard_Request.fileName;
    }

    public override byte[] GetBytes() {
      byte[] tmpMsgBytes = new byte[512];
      byte[] msgBytes;
      int index = BYTES_NUMBER;
      tmpMsgBytes[index++] = operation;
      // HostToNetworkOrder before BitConverter yields big-endian bytes on any host: offset 256 is
      // sent as 00 00 01 00.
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
      tmpMsgBytes[index++] = reserved;
      // Without a name the frame is 14 bytes; with one it is 26.
      if (fileName != string.Empty) {
        msgBytes = Encoding.ASCII.GetBytes(fileName);
        BlockCopy(
          msgBytes,
          0,
          tmpMsgBytes,
          index,
          msgBytes.Length
        );
        // Advances a fixed 12 bytes whatever the name length, so shorter names leave zero padding,
        // and bytes past the twelfth fall outside the sent frame or are overwritten by the sum
        // byte.
        index += 12;
      }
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
