/*
 * Models the seven-byte header that starts each request frame below and converts it to and from
 * bytes. Every subclass here adds a payload and a trailing sum byte, sets numberOfBytes inside its
 * GetBytes override, and only then calls base GetBytes, so the serialized header carries the final
 * frame length.
 */
namespace rensalix {
  public class Msg_Head {
    public const byte START_BYTE = 0xFF;
    public const byte PHANTOM_FUNCTION = 0xFF;
    public const byte PHANTOM_ADDRESS = 0xFF;
    public const byte DEFAULT_ADDRESS = 0x01;
    public const byte DEFAULT_SENDER_ID = 0x00;
    public const byte STATUS_REPLY_NOT_WANTED = 0x00;
    public const byte STATUS_REPLY_WANTED = 0x01;
    public const byte STATUS_ERROR = 0x02;
    public const byte FRAME_CONTROL = 0x01;
    /// <summary>
    /// Byte offsets within the header; they match the order GetBytes writes, with the start byte at
    /// offset 0 and BYTES_NUMBER as the total header length.
    /// </summary>
    public const byte NUMBER_OF_BYTES_PLACE = 1;
    public const byte ADDRESS_PLACE = 2;
    public const byte SENDER_ID_PLACE = 3;
    public const byte STATUS_PLACE = 4;
    public const byte FRAME_CONTROL_PLACE = 5;
    public const byte FUNCTION_PLACE = 6;
    public const byte BYTES_NUMBER = 7;

    public byte startByte;
    public byte numberOfBytes;
    public byte address;
    public byte senderID;
    public byte status;
    public byte frameControl;
    public byte function;

    public Msg_Head() {
    }

    /// <summary>
    /// Leaves numberOfBytes at 0; the subclass GetBytes sets it before the header is serialized.
    /// </summary>
    public Msg_Head(byte address, byte function) {
      startByte = START_BYTE;
      this.address = address;
      this.senderID = DEFAULT_SENDER_ID;
      this.status = STATUS_REPLY_WANTED;
      this.frameControl = FRAME_CONTROL;
      this.function = function;
    }

    /// <summary>
    /// Reads the first seven bytes in offset order; an array shorter than seven throws
    /// IndexOutOfRangeException.
    /// </summary>
    public Msg_Head(byte[] msgBytes) {
      int i = 0;
      startByte = msgBytes[i++];
      numberOfBytes = msgBytes[i++];
      address = msgBytes[i++];
      senderID = msgBytes[i++];
      status = msgBytes[i++];
      frameControl = msgBytes[i++];
      function = msgBytes[i];
    }

    public virtual byte[] GetBytes() {
      byte[] msgBytes = new byte[BYTES_NUMBER];
      msgBytes[0] = startByte;
      msgBytes[1] = numberOfBytes;
      msgBytes[2] = address;
      msgBytes[3] = senderID;
      msgBytes[4] = status;
      msgBytes[5] = frameControl;
      msgBytes[6] = function;
      return msgBytes;
    }

    public void Load(byte[] msgBytes) {
      int i = 0;
      startByte = msgBytes[i++];
      numberOfBytes = msgBytes[i++];
      address = msgBytes[i++];
      senderID = msgBytes[i++];
      status = msgBytes[i++];
      frameControl = msgBytes[i++];
      function = msgBytes[i];
    }

    /// <summary>
    /// Round-trips through bytes to get an independent copy; since GetBytes is virtual, a subclass
    /// instance serializes its whole frame and only the first seven bytes are read back.
    /// </summary>
    public Msg_Head GetHeadCopy() {
      return new Msg_Head(GetBytes());
    }
  }
}
