/*
 * Builds module frames in memory and checks that they serialize and parse back with the right
 * fields, length and checksum. CheckFrame holds the framing rule: 0xFF first, the total length in
 * byte 1, the function in byte 6, and the low byte of the sum of all earlier bytes last.
 * RequestsDecode builds its frames by hand, so the parsers are checked against bytes the library
 * did not write.
 */
using System.Linq;
using rensalix;
using Xunit;

namespace PowCom.Tests
{
    public class ModuleMessageTests
    {
        static void CheckFrame(byte[] bytes, byte function)
        {
            Assert.Equal((byte)0xFF, bytes[0]);
            Assert.Equal(bytes.Length, bytes[1]);
            Assert.Equal(function, bytes[6]);
            // For example, in an 8-byte frame the last byte is the sum of bytes 0 to 6, mod 256.
            Assert.Equal((byte)(bytes.Take(bytes.Length - 1).Sum(b => b) % 256), bytes[bytes.Length - 1]);
        }

        [Fact]
        public void ResponsesEncodeThenDecode()
        {
            Setpoints_Current current = new Setpoints_Current
            {
                statusByte = 1, configByte = 2, measOutVoltage = 5410, measOutCurrent = -120, voltageReference = 5450,
                currentReference = 300, overvoltageShutdownLimit = 5900, nominalCurrent = 50, temperature = -5,
                measAverageCurrent = 110, statusByte2 = 7, ACinputVoltage = 2300
            };
            ResponseModuleMsg_4 response4 = new ResponseModuleMsg_4(3, current);
            // numberOfBytes is read before GetBytes, so the length must already be set by the
            // constructor and not only while serializing.
            byte lengthBeforeSerializing = response4.numberOfBytes;
            byte[] bytes4 = response4.GetBytes();
            Assert.Equal(bytes4.Length, lengthBeforeSerializing);
            CheckFrame(bytes4, 4);
            ResponseModuleMsg_4 msg4 = new ResponseModuleMsg_4(bytes4);
            Assert.Equal(3, msg4.senderID);
            Assert.Equal(bytes4[bytes4.Length - 1], msg4.parity);
            Assert.Equal((5410, -120, 5900, (sbyte)-5, 110, (byte)7, 2300),
                (msg4.data.measOutVoltage, msg4.data.measOutCurrent, msg4.data.overvoltageShutdownLimit, msg4.data.temperature,
                 msg4.data.measAverageCurrent, msg4.data.statusByte2, msg4.data.ACinputVoltage));

            // A function-12 response carries no data: 7 head bytes plus the parity byte make 8.
            byte[] bytes12 = new ResponseModuleMsg_12(4).GetBytes();
            CheckFrame(bytes12, 12);
            Assert.Equal(8, bytes12.Length);
            Assert.Equal(bytes12[7], new ResponseModuleMsg_12(bytes12).parity);

            ExtraInformation extra = new ExtraInformation
            {
                majorRevision = 2, minorRevision = 9, serialNoHighByte = 1, serialNoMidByte = 2, serialNoLowByte = 3,
                configByte = 4, extraInformation = 5, IDnumber = 1234, reserved = -1
            };
            byte[] bytes18 = new ResponseModuleMsg_18(5, extra).GetBytes();
            CheckFrame(bytes18, 18);
            ResponseModuleMsg_18 msg18 = new ResponseModuleMsg_18(bytes18);
            Assert.Equal((5, 2, 9, 3, 1234, -1), (msg18.senderID, msg18.data.majorRevision, msg18.data.minorRevision,
                msg18.data.serialNoLowByte, msg18.data.IDnumber, msg18.data.reserved));
        }

        [Fact]
        public void RequestsDecode()
        {
            // Appends the data and a placeholder parity byte to the head, then writes the real
            // length into byte 1 and the checksum into the last byte.
            byte[] Frame(ModuleMsg_Head head, params byte[] data)
            {
                byte[] bytes = head.GetBytes().Concat(data).Concat(new byte[1]).ToArray();
                bytes[1] = (byte)bytes.Length;
                bytes[bytes.Length - 1] = (byte)(bytes.Take(bytes.Length - 1).Sum(b => b) % 256);
                return bytes;
            }

            byte[] bytes0 = Frame(new RequestModuleMsg_0());
            RequestModuleMsg_0 msg0 = new RequestModuleMsg_0(bytes0);
            Assert.Equal((0, 8, bytes0[7]), (msg0.function, msg0.numberOfBytes, msg0.parity));

            // Each pair is read high byte first. For example, 0x15,0x18 is 21*256+24 = 5400,
            // 0x01,0x2C is 300 and 0x17,0x0C is 5900. The next two bytes are powerOn and
            // controlSettings. Ten data bytes make an 18-byte frame, with the parity at index 17.
            byte[] bytes12 = Frame(new RequestModuleMsg_12(), 0x15, 0x18, 0x01, 0x2C, 0x17, 0x0C, 1, 2, 0, 0);
            RequestModuleMsg_12 msg12 = new RequestModuleMsg_12(bytes12);
            Assert.Equal((5400, 300, 5900, (byte)1, (byte)2), (msg12.data.voltageReference, msg12.data.currentReference,
                msg12.data.overvoltageShutdownLimit, msg12.data.powerOn, msg12.data.controlSettings));
            Assert.Equal(bytes12[17], msg12.parity);

            byte[] bytes18 = Frame(new RequestModuleMsg_18());
            Assert.Equal((18, bytes18[7]), (new RequestModuleMsg_18(bytes18).function, new RequestModuleMsg_18(bytes18).parity));
            Assert.Equal(0, new RequestModuleMsg_18(bytes0).function);  // another function is not taken
        }
    }
}
