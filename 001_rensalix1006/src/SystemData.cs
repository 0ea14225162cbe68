/*
 * Decodes a received frame into public fields, reading from just past the seven-byte header with a
 * running index and absolute offsets. Two-byte values are big-endian signed integers; single bytes
 * stay raw or are cast to sbyte for the four temperature fields. The header's length byte decides
 * whether the two optional tails at the end are read, and fields not reached keep their default of
 * zero.
 */
using System;
using System.Net;

namespace rensalix {
  public class SystemData {
    /// <summary>
    /// Fields are declared in the order the constructor reads them; Int16 fields hold raw signed
    /// values, with no scaling or unit conversion done in this class.
    /// </summary>
    public Int16 systemVoltage;
    public Int16 systemVoltage2;
    public byte systemCurrStat;
    public Int16 systemCurrent;
    public byte batteryCurrStat;
    public Int16 batteryCurrent;
    public byte rectifCurrStat;
    public Int16 rectifierCurrent;
    public Int16 FMDTotalCurrent;
    public Int16 FMDOutputVoltage;
    public Int16 SLITotalCurrent;
    public Int16 SLIOutputVoltage;
    public Int16 SLITotalPower;
    public Int16 FMPTotalCurrent;
    public Int16 FPVTotalCurrent;
    public Int16 FPWTotalCurrent;
    public byte fuseAlarmFlag;
    public byte battFuseAlarmFlag;
    public byte mainFailureFlag;
    /// <summary>
    /// Signed single byte, so a raw 0xF6 reads as -10.
    /// </summary>
    public sbyte temperature;
    public byte alarmRelay_1_8;
    public byte alarmRelay_9_16;
    public byte modulesActive_1_8;
    public byte modulesActive_9_16;
    public byte modulesActive_17_24;
    public byte modulesActive_25_32;
    public byte modulesAlarm_1_8;
    public byte modulesAlarm_9_16;
    public byte modulesAlarm_17_24;
    public byte modulesAlarm_25_32;
    public byte moduleNr;
    public byte moduleStatus;
    public byte moduleConfig;
    public Int16 moduleVoltage;
    public Int16 moduleCurrent;
    public Int16 moduleMeanCurrent;
    public byte batteriesNo;
    public Int16 symmetryVoltage1;
    public Int16 symmetryVoltage2;
    public Int16 symmetryVoltage3;
    public Int16 symmetryVoltage4;
    public Int16 symmetryVoltage5;
    public Int16 symmetryVoltage6;
    public Int16 symmetryVoltage7;
    public Int16 symmetryVoltage8;
    public Int16 symmetryVoltage9;
    public Int16 symmetryVoltage10;
    public Int16 symmetryVoltage11;
    public Int16 symmetryVoltage12;
    public Int16 symmetryVoltage13;
    public Int16 symmetryVoltage14;
    public Int16 symmetryVoltage15;
    public Int16 symmetryVoltage16;
    public byte alarmData1;
    public byte alarmData2;
    public byte alarmData3;
    public byte status1;
    public byte status2;
    public byte status3;
    public byte extraAlarms1;
    public byte extraAlarms2;
    public Int16 remainBattCapacity;

    /// <summary>
    /// Together with the four earlier sets, these make sixteen active and sixteen alarm bytes in
    /// all.
    /// </summary>
    public byte modulesActive_33_40;
    public byte modulesActive_41_48;
    public byte modulesActive_49_56;
    public byte modulesActive_57_64;

    public byte modulesActive_65_72;
    public byte modulesActive_73_80;
    public byte modulesActive_81_88;
    public byte modulesActive_89_96;

    public byte modulesActive_97_104;
    public byte modulesActive_105_112;
    public byte modulesActive_113_120;
    public byte modulesActive_121_128;

    public byte modulesAlarm_33_40;
    public byte modulesAlarm_41_48;
    public byte modulesAlarm_49_56;
    public byte modulesAlarm_57_64;

    public byte modulesAlarm_65_72;
    public byte modulesAlarm_73_80;
    public byte modulesAlarm_81_88;
    public byte modulesAlarm_89_96;

    public byte modulesAlarm_97_104;
    public byte modulesAlarm_105_112;
    public byte modulesAlarm_113_120;
    public byte modulesAlarm_121_128;

    /// <summary>
    /// Fields from here to byReserved1 complete the 145-byte base frame; the ones after it are read
    /// only from longer frames.
    /// </summary>
    public sbyte moduleTemperature;
    public byte moduleFlags;
    public byte moduleCommStatus;

    public Int16 dischargedAh;
    public Int16 moduleInputVoltage;
    public Int16 ACVoltagePhase1;
    public Int16 ACVoltagePhase2;
    public Int16 ACVoltagePhase3;
    public Int16 remainBattTime;
    public byte status4;
    public sbyte internalTemperature;
    public byte byReserved1;
    /// <summary>
    /// SLIFrequency, SLIVgrid and SLIIgrid form the first optional tail at offsets 144 to 148, read
    /// when the frame is not 145 bytes long.
    /// </summary>
    public byte SLIFrequency;
    public Int16 SLIVgrid;
    public Int16 SLIIgrid;
    /// <summary>
    /// Read as one big-endian eight-byte value at offset 149, starting the second tail that runs
    /// through irradiation.
    /// </summary>
    public Int64 i64Reserved1;
    public byte alarmData6;
    public byte alarmData7;
    public byte alarmData8;
    public byte alarmData9;
    public byte gensetFuel;
    public byte infoReady;
    public byte batt_machineState;
    public Int16 fuelLiters;
    public sbyte ambientTemperature;
    public Int16 irradiation;

    /// <summary>
    /// Needs the whole received frame including the header, because the length byte at offset 1 and
    /// absolute offsets are used; a frame shorter than its fields require makes an index or
    /// BitConverter call throw.
    /// </summary>
    public SystemData(byte[] msgBytes) {
      // Used only to spot the two shorter frame sizes; the last byte of the frame is never read as
      // a field.
      byte numberOfBytes = msgBytes[Msg_Head.NUMBER_OF_BYTES_PLACE];
      int i = Msg_Head.BYTES_NUMBER;
      // Big-endian pair: bytes 0x01 0x2C become 300 and 0xFF 0x38 become -200 on any host, since
      // BitConverter reads host order and NetworkToHostOrder swaps when needed.
      systemVoltage = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      // Every two-byte read is followed by i += 2 and every byte read by i++; a mismatch shifts
      // all later fields.
      i += 2;
      systemVoltage2 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      // Status bytes are kept unchanged and each advances the index by one, unlike the two-byte
      // values around them.
      systemCurrStat = msgBytes[i];
      i++;
      systemCurrent = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      batteryCurrStat = msgBytes[i];
      i++;
      batteryCurrent = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      rectifCurrStat = msgBytes[i];
      i++;
      rectifierCurrent = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      // Eight consecutive two-byte totals and outputs occupy offsets 20 to 35.
      FMDTotalCurrent = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      FMDOutputVoltage = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      SLITotalCurrent = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      SLIOutputVoltage = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      SLITotalPower = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      FMPTotalCurrent = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      FPVTotalCurrent = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      FPWTotalCurrent = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      // Single bytes at offsets 36 to 52; temperature at 39 is the only signed one.
      fuseAlarmFlag = msgBytes[i];
      i++;
      battFuseAlarmFlag = msgBytes[i];
      i++;
      mainFailureFlag = msgBytes[i];
      i++;
      temperature = (sbyte)msgBytes[i];
      i++;
      alarmRelay_1_8 = msgBytes[i];
      i++;
      alarmRelay_9_16 = msgBytes[i];
      i++;
      modulesActive_1_8 = msgBytes[i];
      i++;
      modulesActive_9_16 = msgBytes[i];
      i++;
      modulesActive_17_24 = msgBytes[i];
      i++;
      modulesActive_25_32 = msgBytes[i];
      i++;
      modulesAlarm_1_8 = msgBytes[i];
      i++;
      modulesAlarm_9_16 = msgBytes[i];
      i++;
      modulesAlarm_17_24 = msgBytes[i];
      i++;
      modulesAlarm_25_32 = msgBytes[i];
      i++;
      moduleNr = msgBytes[i];
      i++;
      moduleStatus = msgBytes[i];
      i++;
      moduleConfig = msgBytes[i];
      i++;
      // Module voltage, current and mean current take offsets 53 to 58, followed by batteriesNo at
      // 59.
      moduleVoltage = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      moduleCurrent = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      moduleMeanCurrent = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      batteriesNo = msgBytes[i];
      i++;
      // Sixteen two-byte values fill offsets 60 to 91; the count is fixed here and does not depend
      // on batteriesNo.
      symmetryVoltage1 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage2 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage3 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage4 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage5 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage6 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage7 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage8 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage9 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage10 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage11 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage12 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage13 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage14 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage15 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      symmetryVoltage16 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      // Eight single bytes at offsets 92 to 99, then remainBattCapacity at 100 to 101.
      alarmData1 = msgBytes[i];
      i++;
      alarmData2 = msgBytes[i];
      i++;
      alarmData3 = msgBytes[i];
      i++;
      status1 = msgBytes[i];
      i++;
      status2 = msgBytes[i];
      i++;
      status3 = msgBytes[i];
      i++;
      extraAlarms1 = msgBytes[i];
      i++;
      extraAlarms2 = msgBytes[i];
      i++;
      remainBattCapacity = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      // Twelve active bytes at 102 to 113, then twelve alarm bytes at 114 to 125, continuing the
      // runs that start at offsets 42 and 46.
      modulesActive_33_40 = msgBytes[i];
      i++;
      modulesActive_41_48 = msgBytes[i];
      i++;
      modulesActive_49_56 = msgBytes[i];
      i++;
      modulesActive_57_64 = msgBytes[i];
      i++;
      modulesActive_65_72 = msgBytes[i];
      i++;
      modulesActive_73_80 = msgBytes[i];
      i++;
      modulesActive_81_88 = msgBytes[i];
      i++;
      modulesActive_89_96 = msgBytes[i];
      i++;
      modulesActive_97_104 = msgBytes[i];
      i++;
      modulesActive_105_112 = msgBytes[i];
      i++;
      modulesActive_113_120 = msgBytes[i];
      i++;
      modulesActive_121_128 = msgBytes[i];
      i++;
      modulesAlarm_33_40 = msgBytes[i];
      i++;
      modulesAlarm_41_48 = msgBytes[i];
      i++;
      modulesAlarm_49_56 = msgBytes[i];
      i++;
      modulesAlarm_57_64 = msgBytes[i];
      i++;
      modulesAlarm_65_72 = msgBytes[i];
      i++;
      modulesAlarm_73_80 = msgBytes[i];
      i++;
      modulesAlarm_81_88 = msgBytes[i];
      i++;
      modulesAlarm_89_96 = msgBytes[i];
      i++;
      modulesAlarm_97_104 = msgBytes[i];
      i++;
      modulesAlarm_105_112 = msgBytes[i];
      i++;
      modulesAlarm_113_120 = msgBytes[i];
      i++;
      modulesAlarm_121_128 = msgBytes[i];
      i++;
      // Signed module temperature at 126, then two raw bytes at 127 to 128.
      moduleTemperature = (sbyte)msgBytes[i];
      i++;
      moduleFlags = msgBytes[i];
      i++;
      moduleCommStatus = msgBytes[i];
      i++;
      // Six two-byte values at offsets 129 to 140, ending with remainBattTime.
      dischargedAh = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      moduleInputVoltage = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      ACVoltagePhase1 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      ACVoltagePhase2 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      ACVoltagePhase3 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      remainBattTime = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      // status4, the signed internalTemperature and byReserved1 at 141 to 143 end the base layout.
      status4 = msgBytes[i];
      i++;
      internalTemperature = (sbyte)msgBytes[i];
      i++;
      byReserved1 = msgBytes[i];
      i++;
      // Index is 144 here; a length byte of 145 means only the final byte remains, so the optional
      // fields stay zero.
      if (i == numberOfBytes - 1) {
        return;
      }
      SLIFrequency = msgBytes[i];
      i++;
      SLIVgrid = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      SLIIgrid = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      // Index is 149; a length byte of 150 stops after the first tail. Any length other than 145
      // or 150 continues through every remaining field, so such an array must hold at least 169
      // bytes or reading throws.
      if (i == numberOfBytes - 1) {
        return;
      }
      // Eight bytes at offsets 149 to 156, swapped as a whole from big-endian.
      i64Reserved1 = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt64(
        msgBytes,
        i
      )
      );
      i += 8;
      // Seven raw bytes at offsets 157 to 163.
      alarmData6 = msgBytes[i];
      i++;
      alarmData7 = msgBytes[i];
      i++;
      alarmData8 = msgBytes[i];
      i++;
      alarmData9 = msgBytes[i];
      i++;
      gensetFuel = msgBytes[i];
      i++;
      infoReady = msgBytes[i];
      i++;
      batt_machineState = msgBytes[i];
      i++;
      // fuelLiters at 164 to 165, then the signed ambientTemperature at 166.
      fuelLiters = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
      i += 2;
      ambientTemperature = (sbyte)msgBytes[i];
      i++;
      // The last field sits at 167 to 168, so a full frame with its final byte is 170 bytes long.
      irradiation = IPAddress.NetworkToHostOrder(
        BitConverter.ToInt16(
          msgBytes,
          i
        )
      );
    }
  }
}
