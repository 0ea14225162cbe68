/*
 * Groups a SystemData, a PSS_SystemInformation and an AlarmData reference in one object; each
 * property stores and returns exactly what callers assign.
 */
namespace rensalix {
  public class CollectedData {
    private SystemData _systemData;
    private PSS_SystemInformation _systemInformation;
    private AlarmData _alarmData;

    /// <summary>
    /// All three start null and nothing here fills them, so readers must null-check any part not
    /// yet set.
    /// </summary>
    public CollectedData() {
      _systemData = null;
      _systemInformation = null;
      _alarmData = null;
    }

    public SystemData systemData {
      get {
        return _systemData;
      }

      set {
        _systemData = value;
      }
    }

    public PSS_SystemInformation systemInformation {
      get {
        return _systemInformation;
      }

      set {
        _systemInformation = value;
      }
    }

    public AlarmData alarmData {
      get {
        return _alarmData;
      }

      set {
        _alarmData = value;
      }
    }
  }
}
