/*
 * Converts a WPF bitmap into a 1-bit column array and sends it to a label printer over a serial
 * port using a framed request/response protocol. ImageToPrintArray produces that array; Print
 * sends it at once on a named port, while queued jobs go into PrintQueue and StartPrint hands them
 * to a single background thread. That thread uses the port in printConfig.device and publishes its
 * state through the static _IsBusy and _PrintThread fields. CmdProcess builds each command as a
 * CmdStruct, escapes and checksums it, and parses replies byte by byte from the serial receive
 * event into a queue that SendAndResponse polls. GetDeviceList probes serial ports, but not the
 * one the print thread holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;

namespace printers
{
    public class PT3100P
    {
        /// <summary>
        /// Wraps src in a BitmapFrame and returns a CroppedBitmap of the given rectangle.
        /// ImageToPrintArray uses it to cut out a full-width horizontal band.
        /// </summary>
        private static BitmapSource GetPartImage(BitmapSource src,
        int XCoordinate, int YCoordinate, int Width, int Height)
        {
            return new CroppedBitmap(
                BitmapFrame.Create(src),
                new Int32Rect(
                    XCoordinate,
                    YCoordinate,
                    Width,
                    Height));
        }

        /// <summary>
        /// Returns an array indexed [band, column], where each byte holds 8 vertical pixels of one
        /// column and bit k is row band*8+k, set for a dark pixel. For a 300x200 image, YOffset =
        /// (200-128)/2 = 36, rows 36..163 are kept, and the result is [17, 300].
        /// </summary>
        public static byte[,] ImageToPrintArray(BitmapSource bmp)   // 从位图数据生成打印缓冲
        {
            int imageWidth = bmp.PixelWidth;
            int imageHeight = bmp.PixelHeight;

            int YOffset = 0;
            if (imageHeight > 128)
            {
                // Taller images are centred vertically and clipped to 128 rows; shorter ones keep
                // their height and start at row 0.
                YOffset = (imageHeight - 128) / 2;
                imageHeight = 128;
            }

            BitmapSource bbmp = GetPartImage(bmp, 0, YOffset, imageWidth, imageHeight);

            var writableBitmap = new WriteableBitmap(bbmp);
            // Rounds bits up to whole bytes, so Bgra32 gives 4 and Gray8 gives 1.
            int bytesPerPixel = (bbmp.Format.BitsPerPixel + 7) / 8;
            // Rows are assumed tightly packed, width times bytes per pixel, which is the smallest
            // stride CopyPixels accepts.
            int stride = imageWidth * bytesPerPixel;
            byte[] pixels = new byte[imageHeight * stride];
            // height/8 + 1 bands always leaves room for a partial last band. When the height is a
            // multiple of 8, as with 128 giving 17 bands, the last band stays zero.
            byte[,] printData = new byte[imageHeight / 8 + 1, imageWidth];

            writableBitmap.CopyPixels(pixels, stride, 0);

            // Steps through the pixels bytesPerPixel bytes at a time and tests only the first byte
            // of each against 150.
            for (int i = 0; i < pixels.Length / bytesPerPixel; i++)    // 黑白化并灰度化
            {
                byte BW = 0;
                byte val = 0;
                // For Bgr32 or Bgra32 formats the byte tested is the blue channel. Above 150
                // counts as white, and 150 or less counts as dark (val = 1).
                BW = (byte)((pixels[i * bytesPerPixel] > 150) ? 0xff : 0x00);
                val = (byte)((BW == 0xff) ? 0 : 1);
                // Only the local pixels array is overwritten; the bitmap passed in is left as it
                // was.
                for (int c = 0; c < Math.Min(bytesPerPixel, 3); c++)
                    pixels[i * bytesPerPixel + c] = BW;

                // Recovers the column and row from the linear pixel index, so with width 300, i =
                // 605 gives x = 5, y = 2.
                UInt16 x = (UInt16)(i % imageWidth);
                UInt16 y = (UInt16)(i / imageWidth);

                try // 装入打印缓冲
                {
                    // Row 13 lands in band 1 at bit 5, so the byte's bits run top to bottom from
                    // the least significant bit.
                    printData[y / 8, x] |= (byte)(val << (y % 8));
                }
                catch { }
            }

            return printData;
        }

        /// <summary>
        /// Prints synchronously on its own connection, bypassing the queue and the print thread.
        /// The port name must look like "COM3": Substring(3) yields "3", which Byte.Parse turns
        /// into port 3. Names of three characters or fewer do nothing.
        /// </summary>
        public static void Print(
            string port, byte quantity,  BitmapSource bmp,
            byte margin, byte depth, byte autoCut, byte mirrorEn
            )
        {
            byte[,] printData = ImageToPrintArray(bmp);
            if (port.Length > 3)
            {
                byte port_number = Byte.Parse(port.Substring(3));
                CmdProcess serial = new CmdProcess();
                // Only an exception stops the sequence early, because each call's bool result is
                // not examined. The catch closes the port and rethrows.
                try
                {
                    serial.Open(port_number);
                    serial.CleanPrintBuffer();
                    serial.PrintBufferWrite(printData);
                    serial.SetPrintConfig(margin, depth, autoCut, mirrorEn);
                    // The print length passed to the printer is the column count of the array.
                    serial.StartPrint((ushort)printData.GetLength(1), quantity);
                    serial.Close();
                }
                catch
                {
                    serial.Close();
                    throw;
                }
            }
        }


        /// <summary>
        /// Each port the print thread is using is reported from printConfig.device instead of being
        /// opened, because it is already held. Every other port goes through OpenTest, which opens,
        /// queries and closes it, and only ports that pass are listed. One CmdProcess is reused for
        /// all probes, since each Open replaces its SerialPort.
        /// </summary>
        public static DeviceInfo[] GetDeviceList()
        {
            CmdProcess cp = new CmdProcess();
            List<DeviceInfo> device_list = new List<DeviceInfo>();
            string[] port_list = SerialPort.GetPortNames();
            foreach (var port in port_list)
            {
                // A new DeviceInfo per port keeps each listed entry a separate object.
                DeviceInfo di = new DeviceInfo();
                if (_IsBusy && printConfig.device.Port.Equals(port))    // 当前打印机正处于打印状态
                {
                    device_list.Add(printConfig.device);
                }
                else
                {
                    // Assumes a "COMn" name. A suffix that is not a number from 0 to 255 makes
                    // Byte.Parse throw out of this method.
                    byte port_number = Byte.Parse(port.Substring(3));
                    if (cp.OpenTest(port_number, ref di))
                        device_list.Add(di);
                }
            }
            return device_list.ToArray();
        }

        /// <summary>
        /// True from the moment the print thread opens its port until the thread finishes.
        /// </summary>
        public static bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
        }

        /// <summary>
        /// Body of the background print thread. The port name is read once, at thread start.
        /// Margin, depth, autoCut and mirrorEn are read again for every job, so changes to
        /// printConfig take effect from the next job.
        /// </summary>
        private static void PrintThreadProcess()
        {
            CmdProcess cp = new CmdProcess();
            bool drained = false;
            try
            {
                // Uses the string overload of Open, so device.Port must hold a full name such as
                // "COM3".
                if (cp.Open(printConfig.device.Port))
                {
                    _IsBusy = true;
                    // The thread ends once the queue is empty, or when the printer is still busy
                    // after ten status polls; the jobs left then wait for the next StartPrint.
                    while (!(drained = PrintQueue.IsEmpty) && cp.WaitBusy(10))
                    {
                        PrintBuffer pb;
                        // If TryDequeue fails, the loop just returns to the emptiness check.
                        if (PrintQueue.TryDequeue(out pb))
                        {
                            // Uses the same command order as Print: clear the buffer, write the
                            // image, apply the settings, then start.
                            cp.CleanPrintBuffer();
                            cp.PrintBufferWrite(pb.PrintData);
                            cp.SetPrintConfig(printConfig.margin, printConfig.depth, printConfig.autoCut, printConfig.mirrorEn);
                            cp.StartPrint((ushort)pb.PrintData.GetLength(1), pb.Quantity);
                            // The pause scales with label width: 700 columns give 700 * 1500 / 70
                            // = 15000 ms before the next job is taken.
                            Thread.Sleep(pb.PrintData.GetLength(1) * 1500 / 70);
                        }
                    }
                    cp.Close();
                }
            }
            catch
            {
                // Any exception closes the port and is not rethrown. The thread then falls through
                // to the state reset below, and the remaining jobs stay queued.
                cp.Close();
            }
            // Cleared so that the next StartPrint can create a new thread. A job queued while the
            // thread was ending, after it found the queue empty, is started here.
            _IsBusy = false;
            _PrintThread = null;
            // drained is false when the loop stopped because WaitBusy timed out, or when Open
            // returned false, so no new thread is started in those cases.
            if (drained)
                StartPrint();
        }

        /// <summary>
        /// The lock on PrintQueue makes checking and creating _PrintThread atomic among StartPrint
        /// callers. The method does nothing if the queue is empty or a thread already exists.
        /// </summary>
        public static void StartPrint()
        {
            lock (PrintQueue)
            {
                if (PrintQueue.Count > 0)
                {
                    if (_PrintThread == null)
                    {
                        _PrintThread = new Thread(PrintThreadProcess);
                        _PrintThread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Filled by OpenTest. Port holds "COMn", and Version holds three reply bytes packed as
        /// described in GetFirmwareVersion.
        /// </summary>
        public class DeviceInfo
        {
            public string ModelNo;
            public string Port;
            public uint Version;
        }

        /// <summary>
        /// Shared settings read by the print thread; device.Port chooses the port it opens.
        /// </summary>
        public class PrintConfig    // 用户打印配置
        {
            public DeviceInfo device = new DeviceInfo();
            public byte margin = 10;
            public byte depth = 0;
            public byte autoCut = 1;
            public byte mirrorEn = 0;
        }

        /// <summary>
        /// One queued job: an array in the ImageToPrintArray layout plus the copy count passed to
        /// StartPrint.
        /// </summary>
        public class PrintBuffer
        {
            public byte Quantity;
            public byte[,] PrintData;
            public PrintBuffer(byte[,] printData, byte quantity)
            {
                this.PrintData = printData;
                this.Quantity = quantity;
            }
        }

        /// <summary>
        /// An unframed protocol message whose byte order is sequence number, command id, status,
        /// then Data.
        /// </summary>
        public class CmdStruct
        {
            public byte SequenceNo;
            public byte CommandID;
            public byte Status;
            public byte[] Data;

            /// <summary>
            /// Starts with a two-byte Data array, which every sender here replaces before sending.
            /// </summary>
            public CmdStruct()
            {
                Data = new byte[2];
            }
            /// <summary>
            /// Parses a received body with at least one data byte. With fewer than 4 bytes, every
            /// field keeps its default and Data stays null.
            /// </summary>
            public CmdStruct(byte[] data)
            {
                if (data.Length >= 4)
                {
                    SequenceNo = data[0];
                    CommandID = data[1];
                    Status = data[2];
                    Data = new byte[data.Length - 3];
                    Array.Copy(data, 3, Data, 0, Data.Length);
                }
            }

            public byte[] ToArray()
            {
                // The result is 3 + Data.Length bytes, the same length reported by Count.
                byte[] arr = new byte[Data.Length + 3];
                arr[0] = SequenceNo;
                arr[1] = CommandID;
                arr[2] = Status;
                Array.Copy(Data, 0, arr, 3, Data.Length);
                return arr;
            }

            /// <summary>
            /// Builds the wire frame: 0x53, the escaped body, the escaped checksum, then 0x50. Each
            /// 0x50, 0x53 or 0x5E byte becomes 0x5E followed by its low nibble (00, 03 or 0E),
            /// which PutData turns back. For example, seq 0, command 0x12, status 0 and data 00 sum
            /// to 0x12 and give 53 00 12 00 00 12 50.
            /// </summary>
            public byte[] ToPackageArray()
            {
                List<byte> buf = new List<byte>();

                byte[] arr = ToArray();
                // The checksum covers the unescaped bytes, and is escaped itself only if it
                // collides with a marker.
                byte chk = CalcCheckSum();
                buf.Add(0x53);
                foreach (byte b in arr)
                {
                    switch (b)
                    {
                        case 0x50:
                        case 0x53:
                        case 0x5e:
                            buf.Add(0x5e);
                            buf.Add((byte)(b & 0x0f));
                            break;
                        default:
                            buf.Add(b);
                            break;
                    }
                }
                switch (chk)
                {
                    case 0x50:
                    case 0x53:
                    case 0x5e:
                        buf.Add(0x5e);
                        buf.Add((byte)(chk & 0x0f));
                        break;
                    default:
                        buf.Add(chk);
                        break;
                }
                buf.Add(0x50);
                return buf.ToArray();
            }
            /// <summary>
            /// Sums the unescaped message bytes modulo 256, because byte addition wraps; 0x80 +
            /// 0x90 gives 0x10.
            /// </summary>
            public byte CalcCheckSum()
            {
                byte sum = 0;
                byte[] arr = ToArray();
                foreach (byte b in arr)
                {
                    sum += b;
                }
                return sum;
            }
            /// <summary>
            /// Uses the same sum as the instance method, applied to a raw body. PutData uses it to
            /// verify incoming frames.
            /// </summary>
            public static byte CalcCheckSum(byte[] arr)
            {
                byte sum = 0;
                foreach (byte b in arr)
                {
                    sum += b;
                }
                return sum;
            }
            public int Count
            {
                get
                {
                    return 3 + Data.Length;
                }
            }
        }



        /// <summary>
        /// Owns one serial connection. Open must come before any command, and Close disposes the
        /// port. Each command takes the next _sequenceNo, which wraps from 255 to 0. Replies are
        /// not matched by sequence number; SendAndResponse takes the first complete frame received
        /// after it clears the queue.
        /// </summary>
        public class CmdProcess
        {
            enum EnumState
            {
                Init,
                MsgIn,
                EscCodeDetected,
            };



            /// <summary>
            /// Feeds one received byte into the frame parser. In Init it waits for 0x53. In MsgIn,
            /// 0x50 ends the frame: the last buffered byte is taken as the checksum and compared
            /// with the sum of the rest. A matching frame is queued as a CmdStruct; a mismatch is
            /// dropped. For example, 53 00 12 00 42 54 50 passes, because 00+12+00+42 = 54, and is
            /// queued with Data [42].
            /// </summary>
            private bool PutData(byte data)     // 增加一个数据
            {
                switch (_state)
                {
                    case EnumState.Init:
                        if (data == 0x53)
                        {
                            _buf.Clear();
                            _state = EnumState.MsgIn;
                        }
                        break;
                    case EnumState.MsgIn:
                        if (data == 0x50)
                        {
                            byte chk = 0;
                            // An empty frame (53 50) compares checksum 0 with the sum of nothing,
                            // which is also 0. It is therefore queued as a CmdStruct whose Data is
                            // null.
                            if (_buf.Count > 0)
                            {
                                chk = _buf[_buf.Count - 1];
                                _buf.RemoveAt(_buf.Count - 1);
                            }
                            if (chk == CmdStruct.CalcCheckSum(_buf.ToArray()))
                            {
                                _receiveBuf.Enqueue(new CmdStruct(_buf.ToArray()));
                            }
                            _buf.Clear();
                            _state = EnumState.Init;
                        }
                        else if (data == 0x53)
                        {
                            // A new start byte inside a frame discards the partial frame and
                            // begins again.
                            _buf.Clear();
                        }
                        else if (data == 0x5e)
                        {
                            _state = EnumState.EscCodeDetected;
                        }
                        else
                        {
                            _buf.Add(data);
                        }
                        break;
                    case EnumState.EscCodeDetected:
                        // Reverses the sender's escaping: 03 becomes 53, 00 becomes 50 and 0E
                        // becomes 5E. Any other byte after 0x5E is also rebuilt from its low
                        // nibble with 0x50.
                        _buf.Add((byte)(data & 0x0f | 0x50));
                        _state = EnumState.MsgIn;
                        break;
                    default:
                        break;
                }
                return false;
            }

            /// <summary>
            /// Parser state and the partial frame body. They are changed only under the _receiveBuf
            /// lock, by the receive handler and by Clear.
            /// </summary>
            EnumState _state = EnumState.Init;
            List<byte> _buf = new List<byte>();
            /// <summary>
            /// Each CmdProcess has its own port, so a probe does not take the print thread's.
            /// </summary>
            private SerialPort _serial = new SerialPort();
            /// <summary>
            /// Completed, checksum-valid replies waiting for Receive. The object also serves as the
            /// lock for all parser state.
            /// </summary>
            private Queue<CmdStruct> _receiveBuf = new Queue<CmdStruct>();
            /// <summary>
            /// Serialises SendAndResponse calls on this instance, so one command's reply cannot be
            /// consumed by another.
            /// </summary>
            private Mutex _mutex = new Mutex();
            private byte _sequenceNo = 0;
            /// <summary>
            /// Runs on the SerialPort event thread, reading up to 1024 available bytes per event
            /// and parsing them under the lock.
            /// </summary>
            private void RxMsgReceivedEventHandling(object sender, SerialDataReceivedEventArgs e)
            {
                byte[] buf = new byte[1024];
                int count = (sender as SerialPort).Read(buf, 0, buf.Length);
                lock (_receiveBuf)
                {
                    for (int i = 0; i < count; i++)
                    {
                        PutData(buf[i]);
                    }
                }
            }
            /// <summary>
            /// Discards half-parsed input and unread replies before a command is sent, so a reply
            /// left over from an earlier command is not taken as this one's.
            /// </summary>
            private void Clear()
            {
                lock (_receiveBuf)
                {
                    _state = EnumState.Init;
                    _buf.Clear();
                    _receiveBuf.Clear();
                }
            }
            /// <summary>
            /// Opens the port, then runs ConnectCheck, GetModelNo and GetFirmwareVersion in that
            /// order, filling deviceInfo as each step succeeds. It returns true only if all three
            /// queries succeed; a failed version query still leaves Port and ModelNo set. The port
            /// is closed on every path after a successful Open, and any exception gives false.
            /// </summary>
            public bool OpenTest(byte port, ref DeviceInfo deviceInfo)
            {
                bool bResult = false;
                string modelNo = "";
                uint version = 0;
                try
                {
                    bResult = Open(port);       // 尝试打开指定COM口
                    if (!bResult) return false; // 失败返回
                    bResult = ConnectCheck();  // 查询PT3-100P连接状态
                    if (!bResult)
                    {
                        Close();
                        return bResult;
                    }
                    deviceInfo.Port = @"COM"+port.ToString(); // COM口

                    bResult = GetModelNo(ref modelNo);  // 查询PT3-100P型号
                    if(!bResult)
                    {
                        Close();
                        return bResult;
                    }
                    deviceInfo.ModelNo = modelNo;

                    bResult = GetFirmwareVersion(ref version); // 查询PT3-100P固件版本
                    if(bResult)
                    {
                        deviceInfo.Version = version;
                    }
                    Close();
                }
                catch
                {
                    Close();
                    bResult = false;    // 测试异常，返回false
                }
                return bResult;

            }


            /// <summary>
            /// Opens "COM"+port at 115200 baud, 8 data bits, no parity, 1 stop bit. SerialPort.Open
            /// throws if the port cannot be opened, so false comes only if IsOpen is still false
            /// afterwards. The receive handler is attached only after a successful open.
            /// </summary>
            public bool Open(byte port)
            {
                string portName = @"COM"+port.ToString();
                _serial = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
                _serial.Open();
                if (_serial.IsOpen)
                {
                    _serial.DataReceived += RxMsgReceivedEventHandling;
                    return true;
                }
                return false;
            }


            /// <summary>
            /// Same as the byte overload, but takes the full port name directly.
            /// </summary>
            public bool Open(string port)
            {
                _serial = new SerialPort(port, 115200, Parity.None, 8, StopBits.One);
                _serial.Open();
                if (_serial.IsOpen)
                {
                    _serial.DataReceived += RxMsgReceivedEventHandling;
                    return true;
                }
                return false;
            }


            /// <summary>
            /// Closes and disposes the current port. The SerialPort object is kept, so a later Open
            /// replaces it.
            /// </summary>
            public void Close()
            {
                if (_serial != null)
                {
                    _serial.Close();
                    _serial.Dispose();
                }
            }


            /// <summary>
            /// Sends nothing if the port is closed; the following Receive then times out and the
            /// command returns false.
            /// </summary>
            private void Send(CmdStruct cmd)
            {
                if (_serial.IsOpen)
                {
                    byte[] arr = cmd.ToPackageArray();
                    _serial.Write(arr, 0, arr.Length);
                }
            }

            /// <summary>
            /// Polls the reply queue once per iteration, sleeping 1 ms between polls. Since
            /// Sleep(1) can last longer, the real wait is at least timeout milliseconds, often
            /// more.
            /// </summary>
            private bool Receive(ref CmdStruct rsp, ushort timeout)
            {
                for (int i = 0; i < timeout; i++)
                {
                    lock (_receiveBuf)
                    {
                        if (_receiveBuf.Count > 0)
                        {
                            rsp = _receiveBuf.Dequeue();
                            return true;
                        }
                    }
                    Thread.Sleep(1);
                }
                return false;
            }

            /// <summary>
            /// timeout applies twice, once to acquiring the mutex and once to waiting for the
            /// reply, so a call can take about twice that long. The mutex is released in finally
            /// even if Send throws.
            /// </summary>
            public bool SendAndResponse(CmdStruct cmd, ref CmdStruct rsp, ushort timeout)
            {
                if (_mutex.WaitOne(timeout))
                {
                    try
                    {
                        Clear();
                        Send(cmd);
                        return Receive(ref rsp, timeout);
                    }
                    finally
                    {
                        _mutex.ReleaseMutex();
                    }
                }
                return false;
            }


            /// <summary>
            /// Sends the image in chunks of up to 128 columns, with one command per band per chunk.
            /// 300 columns go as 128, 128 and 44 at x = 0, 128 and 256. At most 16 bands are sent,
            /// so a 17th band is never written. The method returns false at the first failed write,
            /// and also when the width is 0.
            /// </summary>
            public bool PrintBufferWrite(byte[,] datasToPrint)
            {
                bool bResult = false;
                UInt16 imageWidth = (UInt16)datasToPrint.GetLength(1);
                int x = 0;
                int y = 0;
                // Centres the bands in a 128-row head, rounded down to a multiple of 8. 9 bands
                // give (128-72)/2 = 28, which becomes 24. 17 bands give -4, and -4 % 8 is -4 in
                // C#, so y becomes 0.
                y = (128 - datasToPrint.GetLength(0) * 8) / 2;
                y -= y % 8;

                while (imageWidth > 0)
                {
                    UInt16 printWidth=Math.Min(imageWidth, (UInt16)128);
                    byte[] data = new byte[printWidth];
                    for (int v = 0; v < Math.Min(datasToPrint.GetLength(0), 16); v++)
                    {
                        for (int u = 0; u < printWidth; u++)
                        {
                            data[u] = datasToPrint[v, x * 128 + u];
                        }
                        bResult = PrintBufferWrite((UInt16)(datasToPrint.GetLength(1) - imageWidth), (UInt16)((y + (v * 8))), data);
                        if (!bResult)
                        {
                            return bResult;
                        }
                    }
                    imageWidth -= printWidth;
                    x++;
                }
                return bResult;
            }


            /// <summary>
            /// Command 0x22. Its data is x, y and the byte count, each as a little-endian 16-bit
            /// value, followed by the column bytes; x = 256 is sent as 00 01.
            /// </summary>
            public bool PrintBufferWrite(UInt16 x, UInt16 y, byte[] data)
            {
                CmdStruct cmd = new CmdStruct();
                CmdStruct rsp = new CmdStruct();
                cmd.CommandID = 0x22;
                cmd.SequenceNo = _sequenceNo++;
                cmd.Status = 0;
                cmd.Data = new byte[data.Length + 6];
                cmd.Data[0] = (byte)x;
                cmd.Data[1] = (byte)(x >> 8);
                cmd.Data[2] = (byte)y;
                cmd.Data[3] = (byte)(y >> 8);
                cmd.Data[4] = (byte)data.Length;
                cmd.Data[5] = (byte)(data.Length >> 8);
                Array.Copy(data, 0, cmd.Data, 6, data.Length);
                return SendAndResponse(cmd, ref rsp, 2000);
            }

            /// <summary>
            /// Command 0x2F. Data is 0, the copy count, then the length in columns, little-endian.
            /// </summary>
            public bool StartPrint(ushort length, byte quantity)
            {
                CmdStruct cmd = new CmdStruct();
                CmdStruct rsp = new CmdStruct();
                cmd.CommandID = 0x2F;
                cmd.SequenceNo = _sequenceNo++;
                cmd.Status = 0;
                cmd.Data = new byte[4];
                cmd.Data[0] = 0;
                cmd.Data[1] = quantity;
                cmd.Data[2] = (byte)length;
                cmd.Data[3] = (byte)(length >> 8);
                return SendAndResponse(cmd, ref rsp, 2000);
            }

            /// <summary>
            /// Command 0x61, which sends the four settings in argument order.
            /// </summary>
            public bool SetPrintConfig(byte margin, byte depth, byte autoCut, byte mirrorEn)
            {
                CmdStruct cmd = new CmdStruct();
                CmdStruct rsp = new CmdStruct();
                cmd.CommandID = 0x61;
                cmd.SequenceNo = _sequenceNo++;
                cmd.Status = 0;
                cmd.Data = new byte[4];
                cmd.Data[0] = margin;
                cmd.Data[1] = depth;
                cmd.Data[2] = autoCut;
                cmd.Data[3] = mirrorEn;
                return SendAndResponse(cmd, ref rsp, 2000);
            }

            /// <summary>
            /// Command 0x21 with a single zero data byte. Print and the print thread send it before
            /// writing image data.
            /// </summary>
            public bool CleanPrintBuffer()
            {
                CmdStruct cmd = new CmdStruct();
                CmdStruct rsp = new CmdStruct();
                cmd.CommandID = 0x21;
                cmd.SequenceNo = _sequenceNo++;
                cmd.Status = 0;
                cmd.Data = new byte[1];
                cmd.Data[0] = 0;
                return SendAndResponse(cmd, ref rsp, 2000);
            }

            /// <summary>
            /// Queries the status about once per second, up to timeoutSec times, and returns true
            /// on the first status of 0. Failed queries also wait a second before the next try.
            /// Each query can itself take up to about a second (500 ms for the mutex plus 500 ms
            /// for the reply).
            /// </summary>
            public bool WaitBusy(uint timeoutSec)
            {
                byte pStatus = 0;
                for (int i = 0; i < timeoutSec; i++)
                {
                    if (GetPrintStatus(ref pStatus))
                    {
                        if (pStatus == 0)
                        {
                            return true;
                        }
                    }
                    Thread.Sleep(1000);
                }
                return false;
            }

            /// <summary>
            /// Command 0x52. On success, the first reply data byte is written to printStatus;
            /// otherwise it is left as it was.
            /// </summary>
            public bool GetPrintStatus(ref byte printStatus)
            {
                bool bResult = false;
                CmdStruct cmd = new CmdStruct();
                CmdStruct rsp = new CmdStruct();
                cmd.CommandID = 0x52;
                cmd.SequenceNo = _sequenceNo++;
                cmd.Status = 0;
                cmd.Data = new byte[1];
                cmd.Data[0] = 0;
                bResult = SendAndResponse(cmd, ref rsp, 500);
                if (bResult)
                {
                    printStatus = rsp.Data[0];
                }
                return bResult;
            }

            /// <summary>
            /// Command 0x12. It succeeds only when the first reply data byte equals 0x42.
            /// </summary>
            public bool ConnectCheck()
            {
                bool bResult = false;
                CmdStruct cmd = new CmdStruct();
                CmdStruct rsp = new CmdStruct();
                cmd.CommandID = 0x12;
                cmd.SequenceNo = _sequenceNo++;
                cmd.Status = 0;
                cmd.Data = new byte[1];
                cmd.Data[0] = 0;
                bResult = SendAndResponse(cmd, ref rsp, 500);
                if (bResult)
                {
                    return rsp.Data[0] == 0x42;
                }
                return false;
            }

            /// <summary>
            /// Command 0x80. Each reply data byte becomes one char with the same code value.
            /// </summary>
            public bool GetModelNo(ref string modelNo)
            {
                bool bResult = false;
                CmdStruct cmd = new CmdStruct();
                CmdStruct rsp = new CmdStruct();
                cmd.CommandID = 0x80;
                cmd.SequenceNo = _sequenceNo++;
                cmd.Status = 0;
                cmd.Data = new byte[1];
                cmd.Data[0] = 0;
                bResult = SendAndResponse(cmd, ref rsp, 500);
                if (bResult)
                {
                    string s = "";
                    for (int i = 0; i < rsp.Data.Length; i++)
                    {
                        s += ((char)(rsp.Data[i])).ToString();
                    }
                    modelNo = s;
                }
                return bResult;
            }
            /// <summary>
            /// Command 0x81. Packs the first three reply bytes most significant first, so 01 02 03
            /// gives 0x010203 = 66051.
            /// </summary>
            public bool GetFirmwareVersion(ref uint version)
            {
                bool bResult = false;
                CmdStruct cmd = new CmdStruct();
                CmdStruct rsp = new CmdStruct();
                cmd.CommandID = 0x81;
                cmd.SequenceNo = _sequenceNo++;
                cmd.Status = 0;
                cmd.Data = new byte[1];
                cmd.Data[0] = 0;
                bResult = SendAndResponse(cmd, ref rsp, 500);
                if (bResult)
                {
                    version = (uint)(rsp.Data[0] << 16 | rsp.Data[1] << 8 | rsp.Data[2]);
                }
                return bResult;
            }

            /// <summary>
            /// Values match the byte in the 0x51 reply. None is also returned when the query fails.
            /// </summary>
            public enum TapeSizeEnum
            {
                _6mm = 0,
                _9mm = 1,
                _12mm = 2,
                _18mm = 3,
                _24mm = 4,
                None = 5,
            }

            /// <summary>
            /// Casts the reply byte directly, so a value above 5 yields an enum value with no name.
            /// </summary>
            public TapeSizeEnum GetTapeSize()   //获取色带型号
            {
                bool bResult = false;
                CmdStruct cmd = new CmdStruct();
                CmdStruct rsp = new CmdStruct();
                cmd.CommandID = 0x51;
                cmd.SequenceNo = _sequenceNo++;
                cmd.Status = 0;
                cmd.Data = new byte[1];
                cmd.Data[0] = 0;
                bResult = SendAndResponse(cmd, ref rsp, 500);
                return bResult ? (TapeSizeEnum)rsp.Data[0] : TapeSizeEnum.None;
            }




        }

        /// <summary>
        /// Shared by the print thread and GetDeviceList, which uses device.Port to recognise the
        /// busy port.
        /// </summary>
        public static PrintConfig printConfig = new PrintConfig();

        /// <summary>
        /// Callers enqueue PrintBuffer jobs here and then call StartPrint. The print thread
        /// dequeues them.
        /// </summary>
        public static ConcurrentQueue<PrintBuffer> PrintQueue = new ConcurrentQueue<PrintBuffer>();
        /// <summary>
        /// Non-null while a print thread exists. PrintThreadProcess resets it to null as it ends,
        /// so StartPrint can create the next thread.
        /// </summary>
        private static Thread _PrintThread = null;
        private static bool _IsBusy = false;
    }
}
