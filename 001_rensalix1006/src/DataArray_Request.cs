/*
 * Carries the password, start index and data block that RequestMsg_19 copies into its write frame.
 */
namespace rensalix {
  public class DataArray_Request {
    public string password;
    public byte startIndex;
    public byte[] data;

    public DataArray_Request(
      string password,
      byte startIndex,
      byte[] data) {
      this.password = password;
      this.startIndex = startIndex;
      this.data = data;
    }
  }
}
