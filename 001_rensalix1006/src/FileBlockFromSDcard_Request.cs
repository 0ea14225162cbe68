/*
 * Holds the operation byte, byte offset and file name that RequestMsg_60 packs into a file-read
 * frame.
 */
namespace rensalix {
  public class FileBlockFromSDcard_Request {
    public byte operation;
    public int fileDataOffset;
    public string fileName;

    /// <summary>
    /// Uses an empty name, which makes RequestMsg_60 omit the 12-byte name field and send a 14-byte
    /// frame.
    /// </summary>
    public FileBlockFromSDcard_Request(
      byte operation,
      int fileDataOffset) {
      this.operation = operation;
      this.fileDataOffset = fileDataOffset;
      this.fileName = string.Empty;
    }

    public FileBlockFromSDcard_Request(
      byte operation,
      int fileDataOffset,
      string fileName) {
      this.operation = operation;
      this.fileDataOffset = fileDataOffset;
      this.fileName = fileName;
    }
  }
}
