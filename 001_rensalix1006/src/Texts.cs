/*
 * Holds display strings and an array of external alarm texts behind plain get/set properties, with
 * no formatting or checks.
 */
namespace rensalix {
  public class Texts {
    private string[] _extAlarmTexts;
    private string _remoteUnit;
    private string _valuesInfo;
    private string _afterLastAlarmValuesInfo;
    private string _alarmStatus;
    private string _tollTipText;

    /// <summary>
    /// Every field starts null until assigned, so readers must handle null for any text not yet
    /// set.
    /// </summary>
    public Texts() {
      _extAlarmTexts = null;
      _remoteUnit = null;
      _valuesInfo = null;
      _afterLastAlarmValuesInfo = null;
      _alarmStatus = null;
      _tollTipText = null;
    }

    /// <summary>
    /// The getter hands back the stored array itself, not a copy, so changing its elements changes
    /// what this object holds.
    /// </summary>
    public string[] externalAlarmTexts {
      get {
        return _extAlarmTexts;
      }

      set {
        _extAlarmTexts = value;
      }
    }

    public string remoteUnit {
      get {
        return _remoteUnit;
      }

      set {
        _remoteUnit = value;
      }
    }

    public string valuesInfo {
      get {
        return _valuesInfo;
      }

      set {
        _valuesInfo = value;
      }
    }

    public string afterLastAlarmValuesInfo {
      get {
        return _afterLastAlarmValuesInfo;
      }

      set {
        _afterLastAlarmValuesInfo = value;
      }
    }

    public string alarmStatus {
      get {
        return _alarmStatus;
      }

      set {
        _alarmStatus = value;
      }
    }

    public string tollTipText {
      get {
        return _tollTipText;
      }

      set {
        _tollTipText = value;
      }
    }
  }
}
