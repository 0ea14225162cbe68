/*
 * Holds the file name and byte offset that RequestMsg_60_Old packs into a file-read frame.
 */
namespace rensalix {
  public class FileBlockFromSDcard_Old_Request {
    public string fileName;
    public int fileDataOffset;

    /// <summary>
    /// An empty name makes RequestMsg_60_Old leave out its 12-byte name field.
    /// </summary>
    public FileBlockFromSDcard_Old_Request(int fileDataOffset) {
      fileName = string.Empty;
      this.fileDataOffset = fileDataOffset;
    }

    public FileBlockFromSDcard_Old_Request(
      string fileName,
      int fileDataOffset) {

      this.fileName = fileName;
      this.fileDataOffset = fileDataOffset;
    }
  }
}
