/*
 * Drives the PT3100P printer code against FakePrinter, a pseudo-terminal that answers every
 * command, and checks the frames it receives. WriteBands opens a CmdProcess, writes a band array
 * with PrintBufferWrite and returns every command the fake received. Next takes one command at a
 * time, for the job that prints on its own. The tests cover how bands are split and placed on the
 * head, the limit on bands, stopping at an unanswered band, and the whole command sequence of one
 * queued job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using printers;
using Xunit;

// PT3100P keeps its print queue and settings in static fields, so tests that print must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenlaNor.Tests
{
    public class PT3100PPrintTests
    {
        static PT3100P.CmdStruct Next(FakePrinter printer)
        {
            PT3100P.CmdStruct cmd;
            // TryTake waits up to 5 s, so a missing command fails the test instead of hanging it.
            Assert.True(printer.Received.TryTake(out cmd, 5000), "the printer received no command");
            return cmd;
        }

        static List<PT3100P.CmdStruct> WriteBands(FakePrinter printer, byte[,] bands, bool expected)
        {
            var cp = new PT3100P.CmdProcess();
            Assert.True(cp.Open(printer.PortName));
            try
            {
                Assert.Equal(expected, cp.PrintBufferWrite(bands));
            }
            finally
            {
                // Closed in finally, so the port is released even when the assertion fails.
                cp.Close();
            }
            return printer.Received.ToList();
        }

        [Fact]
        public void BufferGoesOutInChunksOf128ColumnsCentredOnTheHead()
        {
            // Each byte is v * 7 + x, so neighbouring columns and bands differ and misplaced data
            // shows up.
            var bands = new byte[9, 300];
            for (int v = 0; v < 9; v++)
                for (int x = 0; x < 300; x++)
                    bands[v, x] = (byte)(v * 7 + x);
            using (var printer = new FakePrinter())
            {
                var sent = WriteBands(printer, bands, true);
                // 300 columns give chunks starting at 0, 128 and 256, the last 44 wide. Each chunk
                // is sent as 9 band commands: 27 in all.
                Assert.Equal(27, sent.Count);
                int n = 0;
                foreach (int x in new[] { 0, 128, 256 })
                {
                    int width = Math.Min(128, 300 - x);
                    for (int v = 0; v < 9; v++, n++)
                    {
                        var cmd = sent[n];
                        Assert.Equal(0x22, cmd.CommandID);
                        // Each command's sequence number is one more than the one before, counted
                        // from the first and wrapped to a byte.
                        Assert.Equal((byte)(sent[0].SequenceNo + n), cmd.SequenceNo);
                        // 9 bands are 72 rows: (128 - 72) / 2 = 28, rounded down to 24.
                        int y = 24 + v * 8;
                        // Data starts with x as two little-endian bytes, then y and the chunk
                        // width, each a low byte followed by 0, then the band's bytes for those
                        // columns.
                        var head = new byte[] { (byte)x, (byte)(x >> 8), (byte)y, 0, (byte)width, 0 };
                        var columns = Enumerable.Range(x, width).Select(c => bands[v, c]);
                        Assert.Equal(head.Concat(columns).ToArray(), cmd.Data);
                    }
                }
            }
        }

        [Fact]
        public void OnlySixteenBandsOfAFullHeightImageAreSentFromTheTop()
        {
            using (var printer = new FakePrinter())
            {
                var sent = WriteBands(printer, new byte[17, 5], true);
                // 17 bands exceed the 16 (128 rows) the head takes, so there is no centring. The y
                // offsets run 0, 8, … 120, and the 17th band is not sent.
                Assert.Equal(Enumerable.Range(0, 16).Select(v => v * 8), sent.Select(cmd => (int)cmd.Data[2]));
            }
        }

        [Fact]
        public void FirstUnansweredBandStopsTheWrite()
        {
            using (var printer = new FakePrinter())
            {
                int count = 0;
                // The second command gets no reply, so the write returns false and only those two
                // commands reach the printer.
                printer.Reply = cmd => ++count == 2 ? null : FakePrinter.Answer(cmd, 0);
                Assert.Equal(2, WriteBands(printer, new byte[9, 300], false).Count);
            }
        }

        [Fact]
        public void QueuedPageIsPrintedAsOneJob()
        {
            using (var printer = new FakePrinter())
            {
                // The job prints on the fake's port; the queued buffer is 10 columns wide, with 3
                // copies.
                PT3100P.printConfig.device = new PT3100P.DeviceInfo { Port = printer.PortName };
                PT3100P.PrintQueue.Enqueue(new PT3100P.PrintBuffer(new byte[9, 10], 3));
                PT3100P.StartPrint();

                Assert.Equal(0x52, Next(printer).CommandID);     // printer status, 0 = ready
                var clean = Next(printer);
                Assert.Equal(new byte[] { 0x21, 0 }, new[] { clean.CommandID, clean.Data[0] });
                for (int v = 0; v < 9; v++)
                    Assert.Equal(0x22, Next(printer).CommandID);
                var config = Next(printer);
                Assert.Equal(0x61, config.CommandID);
                Assert.Equal(new byte[] { 10, 0, 1, 0 }, config.Data);  // margin, depth, auto cut, mirror
                var start = Next(printer);
                Assert.Equal(0x2F, start.CommandID);
                Assert.Equal(new byte[] { 0, 3, 10, 0 }, start.Data);   // quantity 3, length 10 columns

                // The job runs on its own, so this polls up to 100 times, 50 ms apart, for IsBusy
                // to clear.
                for (int i = 0; i < 100 && PT3100P.IsBusy; i++) Thread.Sleep(50);
                Assert.False(PT3100P.IsBusy);
                // Nothing follows the start command, so the job sent exactly this sequence.
                Assert.Empty(printer.Received);
            }
        }
    }
}
