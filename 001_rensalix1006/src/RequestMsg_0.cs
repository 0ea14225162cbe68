/*
 * Builds and parses a 9-byte frame: the header, a module number byte at offset 7, then a sum byte
 * at offset 8.
 */
using static System.Buffer;

namespace rensalix {
  public class RequestMsg_0 : Msg_Head {
    public byte moduleNr;
    public byte parity;

    public RequestMsg_0(byte address, byte moduleNr)
      : base(address, (byte)Msg_Function.TEXT_PSU_MODULE_DATA) {
      this.moduleNr = moduleNr;
    }

    public RequestMsg_0(byte[] msgBytes) {
      Load(msgBytes);
      int i = BYTES_NUMBER;
      moduleNr = msgBytes[i++];
      parity = msgBytes[i];
    }

    public override byte[] GetBytes() {
      byte[] tmpMsgBytes = new byte[512];
      int index = BYTES_NUMBER;
      tmpMsgBytes[index++] = moduleNr;
      // Index is 8 after the module byte, so numberOfBytes becomes 9; it must be set before base
      // GetBytes so the header copy and the sum both include it.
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
      // The sum byte is the low byte of the total of all preceding bytes; for example, bytes
      // totalling 300 give 44.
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

    public RequestMsg_0 GetCopy() {
      return new RequestMsg_0(GetBytes());
    }
  }
}
