using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using printers;

namespace RenlaNor.Tests
{
    /// <summary>
    /// A PT3100P on the other end of a pseudo-terminal: the program opens PortName as its serial
    /// port; this side unframes each command, keeps it, and answers it through Reply.
    /// </summary>
    public sealed class FakePrinter : IDisposable
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int ptsname_r(int fd, StringBuilder buf, IntPtr len);

        private readonly FileStream master;
        private readonly Thread reader;

        public string PortName { get; private set; }

        /// <summary>The commands received, unescaped, without the checksum.</summary>
        public BlockingCollection<PT3100P.CmdStruct> Received { get; } = new BlockingCollection<PT3100P.CmdStruct>();

        /// <summary>Gives the reply frame (as sent on the line) for a command; null sends nothing.</summary>
        public Func<PT3100P.CmdStruct, byte[]> Reply { get; set; }

        static FakePrinter()
        {
            // The port raises DataReceived on pool threads. With no more pool threads than cores,
            // a reply can wait longer for one than the 500 ms that a query waits for it.
            ThreadPool.SetMinThreads(16, 16);
        }

        public FakePrinter()
        {
            int fd = posix_openpt(0x2 | 0x100); // O_RDWR | O_NOCTTY
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
                throw new IOException("no pseudo-terminal");
            var name = new StringBuilder(128);
            ptsname_r(fd, name, (IntPtr)name.Capacity);
            PortName = name.ToString();
            master = new FileStream(new SafeFileHandle((IntPtr)fd, true), FileAccess.ReadWrite, 1);
            Reply = cmd => Answer(cmd, 0);
            reader = new Thread(Run) { IsBackground = true };
            reader.Start();
        }

        /// <summary>A well-formed reply to cmd with the given data.</summary>
        public static byte[] Answer(PT3100P.CmdStruct cmd, params byte[] data)
        {
            return new PT3100P.CmdStruct { SequenceNo = cmd.SequenceNo, CommandID = cmd.CommandID, Data = data }.ToPackageArray();
        }

        private void Run()
        {
            var frame = new List<byte>();
            bool inFrame = false, escape = false;
            var buf = new byte[4096];
            try
            {
                int n;
                while ((n = master.Read(buf, 0, buf.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        byte b = buf[i];
                        if (b == 0x53) { frame.Clear(); inFrame = true; }
                        else if (!inFrame) { }
                        else if (escape) { frame.Add((byte)(0x50 | b)); escape = false; }
                        else if (b == 0x5e) escape = true;
                        else if (b != 0x50) frame.Add(b);
                        else
                        {
                            inFrame = false;
                            var cmd = new PT3100P.CmdStruct(frame.GetRange(0, frame.Count - 1).ToArray());
                            Received.Add(cmd);
                            byte[] reply = Reply(cmd);
                            if (reply != null)
                            {
                                master.Write(reply, 0, reply.Length);
                                master.Flush();
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The other end closed, or the test disposed this one while a reply was due.
            }
        }

        public void Dispose()
        {
            master.Dispose();
        }
    }
}
