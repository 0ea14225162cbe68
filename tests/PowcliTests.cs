using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace PowCom.Tests
{
    public class PowcliTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own temporary folder and
        /// can reuse the same file names.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public void HelpPrintsUsage()
        {
            foreach (string option in new[] { "/help", "/?" })
            {
                var (errorLevel, output) = StandIn.Powcli(option);
                Assert.Equal(0, errorLevel);
                Assert.Contains("PowCom Client Tool Options", output);
                Assert.Contains("/ipep=ipaddress:port /password=xxxx /savepcg=path_file_name.pcg", output);
            }
        }

        /// <summary>
        /// Nothing listens during these cases. Port 9000 with nothing listening gives 12 (see
        /// FailuresGiveTheirErrorLevel), so the 5 for port 9001 is not a failed connect. 13 covers
        /// a five-digit password and one with a letter.
        /// </summary>
        [Theory]
        [InlineData(2, "")]
        [InlineData(4, "/help /q")]
        [InlineData(4, "/ipep=127.0.0.1:9000 /ipep=127.0.0.1:9000 /getpcg=a.pcg")]
        [InlineData(4, "/ipep=127.0.0.1:9000 /password=1234 /help")]
        [InlineData(3, "/ipep=127.0.0.1:9000 /user=1234 /getpcg=a.pcg")]
        [InlineData(3, "/ipep=127.0.0.1:9000 /password=1234 /x")]
        [InlineData(5, "/ipep=127.0.0.1:9001 /password=1234 /getpcg=a.pcg")]
        [InlineData(5, "/ipep=127.0.0.256:9000 /password=1234 /getpcg=a.pcg")]
        [InlineData(5, "/ipep=localhost:9000 /password=1234 /getpcg=a.pcg")]
        [InlineData(13, "/ipep=127.0.0.1:9000 /password=12345 /getpcg=a.pcg")]
        [InlineData(13, "/ipep=127.0.0.1:9000 /password=12a4 /getpcg=a.pcg")]
        [InlineData(10, "/ipep=127.0.0.1:9000 /password=1234 /getpcg=a.txt")]
        [InlineData(9, "/ipep=127.0.0.1:9000 /password=1234 /getpcg=/no/such/folder/a.pcg")]
        public void OptionChecksGiveTheirErrorLevel(int expected, string options)
        {
            // RemoveEmptyEntries turns the empty case into no arguments at all.
            var (errorLevel, output) = StandIn.Powcli(options.Split(' ', System.StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(expected, errorLevel);
            Assert.Contains($"Error {expected}", output);
        }

        [Fact]
        public void UnexpectedExceptionBeforeConnectingIsReportedOnce()
        {
            var (errorLevel, output) = StandIn.Powcli("/password=1234");  // a lone option that no check takes
            Assert.Equal(101, errorLevel);
            // Exactly one line may start with 'Error 101'.
            Assert.Single(output.Split('\n'), line => line.StartsWith("Error 101"));
        }

        [Fact]
        public void GetpcgWritesTheControllersConfiguration()
        {
            using (new StandIn("--name", "North site"))
            {
                string pcg = Path.Combine(dir, "site.pcg");
                var (errorLevel, output) = StandIn.Powcli("/ipep=127.0.0.1:9000", "/password=1234", "/getpcg=" + pcg);
                Assert.Equal(0, errorLevel);
                Assert.Contains("Create and save pcg file complete", output);
                string[] lines = File.ReadAllLines(pcg);
                Assert.Equal("Powcom PCS Config file", lines[0]);
                Assert.Equal("296\t20", Group(lines, "Flags")[296]);                 // controller type
                Assert.Equal("4\t4711", Group(lines, "LongLimits")[4]);              // serial number
                Assert.Equal("2\tEXT ALARM 2     ", Group(lines, "ExtAlarmTexts")[2]);
                Assert.Contains("Remote site name: North site", lines);
                Assert.Contains("Serial number: 4711", lines);
            }
        }

        [Fact]
        public void SavepcgWritesTheFileBack()
        {
            using (new StandIn())
            {
                string pcg = Path.Combine(dir, "site.pcg"), changed = Path.Combine(dir, "changed.pcg"), again = Path.Combine(dir, "again.pcg");
                Assert.Equal(0, StandIn.Powcli("/ipep=127.0.0.1:9000", "/password=1234", "/getpcg=" + pcg).errorLevel);
                string[] lines = File.ReadAllLines(pcg);
                // Each index points just past its heading, so lines[limits + 10] is the line
                // numbered 10 in 'Limits'.
                int limits = System.Array.IndexOf(lines, "Limits") + 1, texts = System.Array.IndexOf(lines, "ProgTexts") + 1;
                lines[limits + 10] = "10\t777";
                // Texts are padded to 16 characters, and the read-back compares the whole line,
                // padding included.
                lines[texts + 15] = "15\tCHARGER ROOM    ";
                File.WriteAllLines(changed, lines);

                // With /q, the output holds only the progress line and the final message, as the
                // pattern checks.
                var (errorLevel, output) = StandIn.Powcli("/ipep=127.0.0.1:9000", "/password=1234", "/savepcg=" + changed, "/q");
                Assert.Equal(0, errorLevel);
                Assert.Matches(@"^Processing [.=>]*\r\nOperation complete$", output.Trim());  // progress marks only

                Assert.Equal(0, StandIn.Powcli("/ipep=127.0.0.1:9000", "/password=1234", "/getpcg=" + again).errorLevel);
                string[] read = File.ReadAllLines(again);
                Assert.Equal("10\t777", Group(read, "Limits")[10]);
                Assert.Equal("15\tCHARGER ROOM    ", Group(read, "ProgTexts")[15]);
                // The unedited Flags group must come back unchanged from the controller.
                Assert.Equal(Group(lines, "Flags"), Group(read, "Flags"));
            }
        }

        [Fact]
        public void FailuresGiveTheirErrorLevel()
        {
            string[] connect = { "/ipep=127.0.0.1:9000", "/password=1234" };
            string pcg = Path.Combine(dir, "site.pcg");
            Assert.Equal(12, StandIn.Powcli(connect.Append("/getpcg=" + pcg).ToArray()).errorLevel);  // nothing listening

            using (new StandIn("--type", "5"))
            {
                var (errorLevel, output) = StandIn.Powcli(connect.Append("/getpcg=" + pcg).ToArray());
                Assert.Equal(1, errorLevel);
                Assert.Contains("Error 1: Connected P05 controller type is incompatible!", output);
                Assert.False(File.Exists(pcg));
            }

            using (new StandIn())
            {
                Assert.Equal(13, StandIn.Powcli("/ipep=127.0.0.1:9000", "/password=4321", "/getpcg=" + pcg).errorLevel);
                Assert.Equal(10, StandIn.Powcli(connect.Append("/savepcg=" + Path.Combine(dir, "missing.pcg")).ToArray()).errorLevel);

                Assert.Equal(0, StandIn.Powcli(connect.Append("/getpcg=" + pcg).ToArray()).errorLevel);
                string[] lines = File.ReadAllLines(pcg);
                string broken = Path.Combine(dir, "broken.pcg"), otherType = Path.Combine(dir, "other.pcg");
                // Dropping the line '7\t7', numbered 7 in 'Limits', makes the group one line
                // short, and powcli4 names index 7.
                File.WriteAllLines(broken, lines.Where(line => line != "7\t7").ToArray());  // a line of 'Limits' missing
                File.WriteAllLines(otherType, lines.Select(line => line == "296\t20" ? "296\t21" : line).ToArray());
                var (brokenLevel, brokenOutput) = StandIn.Powcli(connect.Append("/savepcg=" + broken).ToArray());
                Assert.Equal(19, brokenLevel);
                Assert.Contains("Invalid data (index 7) in 'Limits' data group.", brokenOutput);
                var (otherLevel, otherOutput) = StandIn.Powcli(connect.Append("/savepcg=" + otherType).ToArray());
                Assert.Equal(19, otherLevel);
                Assert.Contains("does not match with controller type in config file", otherOutput);

                using (TcpClient holder = new TcpClient("127.0.0.1", 9000))  // another client holds the exclusive connection
                {
                    NetworkStream stream = holder.GetStream();
                    stream.ReadExactly(new byte[10 + "Stand-in site".Length]);
                    stream.Write(new byte[] { 0xFE, 0, 11 }.Concat(Encoding.ASCII.GetBytes("CN100001")).ToArray());
                    byte[] reply = new byte[11];
                    stream.ReadExactly(reply);
                    Assert.Equal("CN", Encoding.ASCII.GetString(reply, 3, 2));
                    var (exclusiveLevel, exclusiveOutput) = StandIn.Powcli(connect.Append("/getpcg=" + pcg).ToArray());
                    Assert.Equal(15, exclusiveLevel);
                    Assert.Contains("Exclusive connection is held by another client", exclusiveOutput);
                }
            }
        }

        // The lines of one data group of a pcg file
        static string[] Group(string[] lines, string name)
        {
            // Skips to the heading line, then takes the lines after it up to the first that does
            // not start with a digit. A name that is absent gives an empty array.
            return lines.SkipWhile(line => line != name).Skip(1).TakeWhile(line => char.IsDigit(line[0])).ToArray();
        }
    }
}
