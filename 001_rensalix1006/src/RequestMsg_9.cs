/*
 * Builds and parses a 12-byte frame: header, a four-character ASCII password at offsets 7 to 10,
 * and a sum byte at offset 11.
 */
using System;
using static System.Buffer;
using System.Text;

namespace rensalix {
  public class RequestMsg_9 : Msg_Head {
    public string password;
    public byte parity;

    public RequestMsg_9(byte address, string password)
      : base(address, (byte)Msg_Function.RELOAD_PSU_PARAMS) {
      this.password = password;
    }

    /// <summary>
    /// Reads back exactly four characters, so any '0' padding added by GetBytes stays in the parsed
    /// password.
    /// </summary>
    public RequestMsg_9(byte[] msgBytes) {
      Load(msgBytes);
      int i = BYTES_NUMBER;
      password = Encoding.ASCII.GetString(
        msgBytes,
        i,
        4
      );
      i += 4;
      parity = msgBytes[i];
    }

    public override byte[] GetBytes() {
      byte[] tmpMsgBytes = new byte[512];
      int index = BYTES_NUMBER;
      byte[] msgBytes = Encoding.ASCII.GetBytes(password);
      // Pads short passwords with '0' characters, so "ab" becomes "ab00"; a longer password is cut
      // to its first four bytes by the copy below. Non-ASCII characters are encoded as '?'.
      if (msgBytes.Length < 4) {
        byte[] tmp = new byte[4];
        BlockCopy(
          msgBytes,
          0,
          tmp,
          0,
          msgBytes.Length
        );
        for (int j = msgBytes.Length; j < tmp.Length; j++) {
          tmp[j] = (byte)Convert.ToChar("0");
        }
        msgBytes = tmp;
      }
      BlockCopy(msgBytes, 0, tmpMsgBytes, index, 4);
      index += 4;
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

    /// <summary>
    /// Round-trips through bytes, so the copy holds the padded or cut password and a freshly
    /// computed parity.
    /// </summary>
    public RequestMsg_9 GetCopy() {
      return new RequestMsg_9(GetBytes());
    }
  }
}
