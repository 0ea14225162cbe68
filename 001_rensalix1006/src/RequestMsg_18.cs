/*
 * Builds and parses a 9-byte frame: the header, a start index byte at offset 7, and a sum byte at
 * offset 8.
 */
using static System.Buffer;

namespace rensalix {
  public class RequestMsg_18 : Msg_Head {
    public byte startIndex;
    public byte parity;

    public RequestMsg_18(byte address, byte startIndex)
      : base(address, (byte)Msg_Function.PSS_SYSTEM_DATA) {
      this.startIndex = startIndex;
    }

    public RequestMsg_18(byte[] msgBytes) {
      Load(msgBytes);
      int i = BYTES_NUMBER;
      startIndex = msgBytes[i++];
      parity = msgBytes[i];
    }

    public override byte[] GetBytes() {
      byte[] tmpMsgBytes = new byte[512];
      int index = BYTES_NUMBER;
      tmpMsgBytes[index++] = startIndex;
      // Index is 8 here, giving numberOfBytes 9; setting it before base GetBytes puts the final
      // length into the header and into the sum.
      numberOfBytes = (byte)(index + 1);
      byte[] msgBytes = base.GetBytes();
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
      // Low byte of the total over offsets 0 to 7; a total of 600 gives 88.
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

    public RequestMsg_18 GetCopy() {
      return new RequestMsg_18(GetBytes());
    }
  }
}
