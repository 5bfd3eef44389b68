/*
 * Tests the PT3100P frame format and the CmdProcess queries. A frame starts with 0x53 and ends
 * with 0x50. Inside it, 0x50, 0x53 and 0x5e go out as 0x5e followed by the byte's low four bits,
 * and the byte before the end is the checksum. The last two tests talk to FakePrinter over a
 * pseudo-terminal serial line.
 */
using System;
using printers;
using Xunit;

namespace RenlaNor.Tests
{
    public class PT3100PTests
    {
        [Fact]
        public void FramesEscapeSpecialBytesAndParseBack()
        {
            var cmd = new PT3100P.CmdStruct { SequenceNo = 0x53, CommandID = 0x22, Status = 0, Data = new byte[] { 0x50, 0x01, 0x5e } };
            // 0x53 + 0x22 + 0x50 + 0x01 + 0x5e is 0x124; the unchecked cast keeps 0x24.
            byte sum = unchecked((byte)(0x53 + 0x22 + 0x50 + 0x01 + 0x5e));
            Assert.Equal(sum, cmd.CalcCheckSum());
            // The sequence number 0x53 goes out as 5e 03, data 0x50 as 5e 00 and 0x5e as 5e 0e.
            // Command, status, 0x01 and the checksum pass unchanged.
            Assert.Equal(new byte[] { 0x53, 0x5e, 0x03, 0x22, 0x00, 0x5e, 0x00, 0x01, 0x5e, 0x0e, sum, 0x50 }, cmd.ToPackageArray());

            // The unframed bytes from ToArray parse back to the same header and data.
            var back = new PT3100P.CmdStruct(cmd.ToArray());
            Assert.Equal(new byte[] { 0x53, 0x22, 0x00 }, new[] { back.SequenceNo, back.CommandID, back.Status });
            Assert.Equal(cmd.Data, back.Data);
            Assert.Equal(6, back.Count);
            // Three bytes with no data give null Data, not an empty array.
            Assert.Null(new PT3100P.CmdStruct(new byte[] { 1, 2, 3 }).Data);
        }

        [Fact]
        public void ChecksumThatIsAFramingByteIsEscaped()
        {
            // 0x20 + 0x30 = 0x50 would end the frame early if it were sent as it is.
            var cmd = new PT3100P.CmdStruct { SequenceNo = 0x20, CommandID = 0x30, Data = new byte[0] };
            // The checksum 0x50 goes out as 5e 00 before the closing 0x50.
            Assert.Equal(new byte[] { 0x53, 0x20, 0x30, 0x00, 0x5e, 0x00, 0x50 }, cmd.ToPackageArray());
        }

        [Fact]
        public void ProbesAFakePrinterOverASerialLine()
        {
            using (var printer = new FakePrinter())
            {
                printer.Reply = cmd =>
                {
                    // Only these three command IDs get a reply; any other is left unanswered.
                    switch (cmd.CommandID)
                    {
                        case 0x12: return FakePrinter.Answer(cmd, 0x42);
                        case 0x80: return FakePrinter.Answer(cmd, (byte)'P', (byte)'T', (byte)'3');
                        case 0x81: return FakePrinter.Answer(cmd, 1, 2, 3);
                        default: return null;
                    }
                };
                var cp = new PT3100P.CmdProcess();
                Assert.True(cp.Open(printer.PortName));
                try
                {
                    // A probe of another port meanwhile, as while a job prints, leaves this one's.
                    using (var other = new FakePrinter())
                    {
                        var probe = new PT3100P.CmdProcess();
                        Assert.True(probe.Open(other.PortName));
                        probe.Close();
                    }
                    Assert.True(cp.ConnectCheck());
                    string model = "";
                    Assert.True(cp.GetModelNo(ref model));
                    Assert.Equal("PT3", model);
                    uint version = 0;
                    Assert.True(cp.GetFirmwareVersion(ref version));
                    // Firmware bytes 1, 2, 3 are expected as 0x010203, the first byte most
                    // significant.
                    Assert.Equal(0x010203u, version);
                    // A command the printer leaves unanswered times out.
                    Assert.Equal(PT3100P.CmdProcess.TapeSizeEnum.None, cp.GetTapeSize());
                }
                finally
                {
                    cp.Close();
                }
            }
        }

        [Fact]
        public void ReplyWithBadChecksumIsDropped()
        {
            using (var printer = new FakePrinter())
            {
                printer.Reply = cmd =>
                {
                    byte[] frame = FakePrinter.Answer(cmd, 0x42);
                    // Flips the low bit of the byte before the closing 0x50, so the checksum no
                    // longer matches.
                    frame[frame.Length - 2] ^= 0x01;
                    return frame;
                };
                var cp = new PT3100P.CmdProcess();
                Assert.True(cp.Open(printer.PortName));
                try
                {
                    // The corrupted reply is dropped, so ConnectCheck gets no valid answer and
                    // returns false.
                    Assert.False(cp.ConnectCheck());
                }
                finally
                {
                    cp.Close();
                }
            }
        }
    }
}
