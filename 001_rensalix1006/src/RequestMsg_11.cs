/*
 * Builds and parses an 8-byte frame holding only the header plus a sum byte over the header.
 */
using static System.Buffer;

namespace rensalix {
  public class RequestMsg_11 : Msg_Head {
    public byte parity;

    public RequestMsg_11(byte address)
      : base(address, (byte)Msg_Function.PSS_SYSTEM_INFORMATION) {
    }

    /// <summary>
    /// Expects at least 8 bytes: the header, then the sum byte at offset 7.
    /// </summary>
    public RequestMsg_11(byte[] msgBytes) {
      Load(msgBytes);
      int i = BYTES_NUMBER;
      parity = msgBytes[i];
    }

    public override byte[] GetBytes() {
      byte[] tmpMsgBytes = new byte[512];
      int index = BYTES_NUMBER;
      // No payload, so numberOfBytes is 8 and the sum byte lands at offset 7.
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
      // Total of the seven header bytes modulo 256; a header totalling 513 gives 1.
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

    public RequestMsg_11 GetCopy() {
      return new RequestMsg_11(GetBytes());
    }
  }
}
