/*
 * Talks to a measurement board over a serial port with a framed binary protocol: each request is a
 * command byte from 0x80 upward, a length byte and a payload, and each reply starts with a
 * matching byte from 0xa0 upward and a length. After Open, ConnectExec negotiates the board's
 * capabilities into the static State and reads its registers back into the shared Rx23reg model.
 * WriteRegs, PrepareCalibration and RestoreCalibration push values to the board one verified
 * register write at a time. RunExec, ApplicationRunExec and CalibrationExec each send Run, then
 * read frames on a pool thread until the board's stop reply, with ReceiveSamples filling channel
 * buffers and posting callbacks to the calling thread's Dispatcher. The static port, TokenSource,
 * the three DispatcherTimers and ReadTimeoutFlag are shared by all these paths, so only one
 * exchange or run should use the port at a time.
 */
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BELNONIA
{
    /// <summary>
    /// Every exchange is a blocking write followed by a read of a fixed or header-given length, so
    /// replies are matched to requests only by their order in the byte stream.
    /// </summary>
    public class SerialCom
    {
        /// <summary>
        /// Static, so every instance shares one port; each constructor replaces it with a new,
        /// unopened Win32SerialPort.
        /// </summary>
        static Win32SerialPort serialPort;
        /// <summary>
        /// Set by Open to whether the port opened and cleared by Close; the constructor starts it
        /// false.
        /// </summary>
        public bool IsOpen { get; set; }
        AppParam appParam;
        Rx23reg rx23Reg;
        SampleData sampleData;
        AppData appData;
        readonly Histograms histograms;

        /// <summary>
        /// First raw sample of each calibration run, indexed by channel 0..11 and vrefnum 0..1;
        /// CalibrationExec stores the first 32-bit word of the expected channel's frame here.
        /// </summary>
        public uint[,] CalibrationSample = new uint[12, 2];

        /// <summary>
        /// Completion callbacks of ConnectExec and ReadRegsExec; each call adds its delegate,
        /// invokes the combined delegate on the caller's Dispatcher, then removes it again.
        /// </summary>
        Func<bool, int> ConnectEndFunc;
        Func<bool, int> ReadRegsEndFunc;
        /// <summary>
        /// Run callbacks saved by RunExec and ApplicationRunExec (StopAction also by
        /// CommandValueExec); ReceiveSamples posts FullAction when the first channel buffer fills.
        /// </summary>
        Action StopAction;
        Action FullAction;
        Action NackAction;

        /// <summary>
        /// Created lazily by the run and calibration methods and disposed and nulled in their
        /// continuations; Read checks it before each port read, so cancelling it ends a long
        /// receive loop with OperationCanceledException.
        /// </summary>
        CancellationTokenSource TokenSource;
        Task ReadTask;
        Task CalibrationTask;

        /// <summary>
        /// One flag per sample channel 0..11: the 50 ms display tick sets all of them, and
        /// ReceiveSamples clears a channel's flag when it publishes that channel's count, so the
        /// view gets at most one update per channel per tick.
        /// </summary>
        readonly bool[] timerFlg = new bool[12];
        /// <summary>
        /// Thread that started the current run; its Dispatcher receives the run callbacks, so runs
        /// must be started from a thread that has one.
        /// </summary>
        Thread callerThread;
        /// <summary>
        /// Reused buffer for every frame header read by ReadTransmission; for 0xa9 frames it also
        /// receives the channel byte.
        /// </summary>
        byte[] TransmissionHeader;
        /// <summary>
        /// Per-run wait in milliseconds for the next frame; above 2000 the long-wait timer governs
        /// Read instead of the port's own 2000 ms read timeout.
        /// </summary>
        int TransmissionTimeout;
        /// <summary>
        /// Process priority class saved before a run raises the process to realtime class, and
        /// restored when the run ends or is refused.
        /// </summary>
        int priorityClass;
        int threadPriority;

        private const int REALTIME_PRIORITY_CLASS = 0x100;

        /// <summary>
        /// Stores the shared models, creates the port without opening it, resets State to
        /// disconnected and stopped, and builds the three DispatcherTimers. A DispatcherTimer made
        /// this way ticks on the constructing thread's Dispatcher, so that thread must keep pumping
        /// messages for the timeouts and display updates to fire.
        /// </summary>
        public SerialCom(AppParam appParam, Rx23reg rx23Reg, SampleData sampleData, AppData appData, Histograms histograms)
        {
            this.appParam = appParam;
            this.rx23Reg = rx23Reg;
            this.sampleData = sampleData;
            this.appData = appData;
            this.histograms = histograms;

            serialPort = new Win32SerialPort();
            IsOpen = false;

            // State is static, so these resets affect every view that reads it, not only this
            // instance.
            State.Connect = false;
            State.CanDSAD = false;
            State.CanAPP = false;
            State.ClearDSAD();
            State.ClearApp();
            State.CanWrite = false;
            State.SndCmd = false;
            State.Run = State.RunState.Stop;
            State.RunApp = State.RunState.Stop;

            TransmissionHeader = new byte[2];

            // Display throttle: every 50 ms it re-arms all timerFlg entries; it runs from RunExec
            // or ApplicationRunExec until StopExec or ApplicationStopExec.
            timerDispUpdate = new DispatcherTimer();
            timerDispUpdate.Interval = TimeSpan.FromMilliseconds(50);
            timerDispUpdate.Tick += new EventHandler(TimerFlgUpd);

            // Started by CommandValueCmd during an application run and stopped when ReceiveSamples
            // sees the 0xa8 echo; if 2 s pass first, its handler marks the run TransmissionError
            // and sends Stop.
            timerCmdTimeout = new DispatcherTimer();
            timerCmdTimeout.Interval = TimeSpan.FromMilliseconds(2000);
            timerCmdTimeout.Tick += new EventHandler(TimerCmdTimeoutHandler);
            // Long-wait timer of the receive loops: its interval is set to TransmissionTimeout
            // when that exceeds 2000 ms, and its tick lets the next empty read throw.
            timerReadTimeout = new DispatcherTimer();
            timerReadTimeout.Interval = TimeSpan.FromMilliseconds(2000);
            timerReadTimeout.Tick += new EventHandler(TimerReadTimeoutHandler);
        }

        /// <summary>
        /// Only sets flags; the receive thread does the publishing when its next frame for that
        /// channel arrives.
        /// </summary>
        private void TimerFlgUpd(object sender, EventArgs e)
        {
            for (int index = 0; index < 12; index++)
                timerFlg[index] = true;
        }

        DispatcherTimer timerDispUpdate;
        DispatcherTimer timerCmdTimeout;
        DispatcherTimer timerReadTimeout;
        /// <summary>
        /// Fires when no command-value echo arrived within 2 s during a run; stopping the repeating
        /// timer first keeps it from firing again while the Stop command drains the stream.
        /// </summary>
        private void TimerCmdTimeoutHandler(object sender, EventArgs e)
        {
            timerCmdTimeout.Stop();
            Trace.WriteLine(string.Format("TimerCmdTimeoutHandler"));
            State.RunApp = State.RunState.TransmissionError;
            StopCmd();
        }

        /// <summary>
        /// When true, a port read that returns no bytes raises TimeoutException in Read; while
        /// false, Read retries empty reads, so only the long-wait timer or cancellation can end the
        /// wait. It starts true.
        /// </summary>
        bool ReadTimeoutFlag = true;
        /// <summary>
        /// Arms the timeout once TransmissionTimeout has passed without a new frame; the reader
        /// thread notices it on its next empty read.
        /// </summary>
        private void TimerReadTimeoutHandler(object sender, EventArgs e)
        {
            timerReadTimeout.Stop();
            ReadTimeoutFlag = true;
        }

        /// <summary>
        /// Closes the port if present and marks this object and State as disconnected; it does not
        /// stop a running receive task.
        /// </summary>
        public void Close()
        {
            if (serialPort != null)
                serialPort.Close();
            IsOpen = false;
            State.Connect = false;
        }

        /// <summary>
        /// Applies port name and baud rate from appParam with 8 data bits, no parity, one stop bit,
        /// RTS/CTS handshake and a 2000 ms read timeout; any exception from configuring or opening
        /// is traced and reported as false rather than thrown.
        /// </summary>
        public bool Open()
        {
            bool res = true;

            try
            {
                serialPort.PortName = appParam.Port;
                serialPort.BaudRate = appParam.BaudRate;
                serialPort.Parity = System.IO.Ports.Parity.None;
                serialPort.DataBits = 8;
                serialPort.StopBits = System.IO.Ports.StopBits.One;
                serialPort.Handshake = System.IO.Ports.Handshake.RequestToSend;

                serialPort.ReadTimeout = 2000;
                serialPort.Open();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                res = false;
            }

            IsOpen = res;
            return res;
        }

        /// <summary>
        /// Writes count bytes from the start of buf; failures are traced and rethrown so each
        /// command method decides whether to return false or propagate.
        /// </summary>
        public void Write(byte[] buf, int count)
        {
            try
            {
                serialPort.Write(buf, 0, count);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Blocks until exactly count bytes are in buf, looping because one port read may return
        /// fewer; e.g. count 10 filled by reads of 4 and 6 bytes ends after two passes with
        /// bufIndex 10.
        /// </summary>
        public void Read(byte[] buf, int count)
        {
            int readLen = 0;
            int reMainLen = count;
            int bufIndex = 0;
            while (reMainLen > 0)
            {
                // Checked between reads, so a cancellation takes effect at the latest once the
                // current port read returns.
                TokenSource?.Token.ThrowIfCancellationRequested();
                try
                {

                    readLen = serialPort.Read(buf, bufIndex, reMainLen);
                    bufIndex += readLen;
                    reMainLen -= readLen;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                    throw;
                }
                // An empty read ends the wait only when ReadTimeoutFlag is set; during a long wait
                // the loop reads again until the timer sets the flag.
                if ((readLen == 0) && ReadTimeoutFlag)
                {
                    Trace.WriteLine("read timeout");
                    throw new TimeoutException();
                }
            }
        }

        /// <summary>
        /// Drops unread input and unsent output so the next reply is read from the start of a
        /// frame; RunCmd, ConnectExec and the end of each run rely on this.
        /// </summary>
        public void DiscardBuffer()
        {
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
        }

        /// <summary>
        /// Five-byte capability reply; McuInfo returns the same array, so Read fills it in place
        /// and Clear zeroes every byte, leaving bytes the board did not send at 0.
        /// </summary>
        public class NegotiationData
        {
            public byte[] McuInfo { get => Value; set => Value = value; }
            public void Clear()
            {
                Array.Clear(Value, 0, 5);
            }
            private byte[] Value = new byte[5];
        }

        /// <summary>
        /// Bit fields of capability byte 0 (two two-bit channel fields, a read-enable bit and a
        /// write-enable bit) and of byte 1 (command-enable bit); a channel field equal to its DSAD
        /// value marks a DSAD channel and equal to its APP value an APP channel.
        /// </summary>
        private const byte MCU1_CH0_MASK = 0x60;
        private const byte MCU1_CH0_DSAD = 0x40;
        private const byte MCU1_CH0_APP = 0x60;
        private const byte MCU1_CH1_MASK = 0x18;
        private const byte MCU1_CH1_DSAD = 0x10;
        private const byte MCU1_CH1_APP = 0x18;
        private const byte MCU1_READ_MASK = 0x04;
        private const byte MCU1_READ_EN = 0x04;
        private const byte MCU1_WRITE_MASK = 0x02;
        private const byte MCU1_WRITE_EN = 0x02;
        private const byte MCU2_CMD_MASK = 0x01;
        private const byte MCU2_CMD_EN = 0x01;

        /// <summary>
        /// Sends 0x80 0x00, expects 0xa0 with a length of 1 to 5, reads that many capability bytes
        /// and decodes them into State; any read error or bad header returns false.
        /// </summary>
        public bool NegotiationCmd()
        {
            List<byte> TxBuf = new List<byte>();
            NegotiationData negotiationData = new NegotiationData();
            byte[] RxBuf = new byte[2];

            negotiationData.Clear();

            State.ClearDSAD();
            State.ClearApp();

            TxBuf.Add(0x80);
            TxBuf.Add(0x00);

            try
            {
                Write(TxBuf.ToArray(), TxBuf.Count);
                Read(RxBuf, 2);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }

            // After a wrong first byte the rest of the reply stays in the input until ConnectExec
            // discards the buffers on the next attempt.
            if (RxBuf[0] != 0xa0)
            {
                Trace.WriteLine(string.Format("Negotiation Head Error:res0({0}), res1({1})", RxBuf[0].ToString("x"), RxBuf[1].ToString("x")));
                return false;
            }
            byte len = RxBuf[1];
            // A length of 1..5 keeps the read within the five-byte McuInfo array.
            if ((len < 1) || (5 < len))
            {
                Trace.WriteLine(string.Format("Negotiation Length Error:res0({0}), res1({1})", RxBuf[0].ToString("x"), RxBuf[1].ToString("x")));
                return false;
            }

            try
            {
                Read(negotiationData.McuInfo, len);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }

            byte info;
            // Short format (1 or 2 bytes): only byte 0's two channel fields are decoded and the
            // board cannot report sample rates. Lengths 3 and 4 match neither branch, so no
            // channel field is decoded for them.
            if (len <= 2)
            {
                info = (byte)((MCU1_CH0_MASK & negotiationData.McuInfo[0]));
                State.CanDSADCh[RX23.CH0] = (info == MCU1_CH0_DSAD);
                State.CanAPPCh[RX23.CH0] = (info == MCU1_CH0_APP);
                info = (byte)((MCU1_CH1_MASK & negotiationData.McuInfo[0]));
                State.CanDSADCh[RX23.CH6] = (info == MCU1_CH1_DSAD);
                State.CanAPPCh[RX23.CH1] = (info == MCU1_CH1_APP);
                State.CanAppGetSps = false;
            }
            else if (len == 5)
            {
                info = (byte)((0xc0 & negotiationData.McuInfo[2]));
                State.CanDSADCh[RX23.CH0] = (info == 0x80);
                State.CanAPPCh[RX23.CH0] = (info == 0xc0);
                info = (byte)((0x30 & negotiationData.McuInfo[2]));
                State.CanDSADCh[RX23.CH1] = (info == 0x20);
                State.CanAPPCh[RX23.CH1] = (info == 0x30);
                info = (byte)((0x0c & negotiationData.McuInfo[2]));
                State.CanDSADCh[RX23.CH2] = (info == 0x08);
                State.CanAPPCh[RX23.CH2] = (info == 0x0c);
                info = (byte)((0x03 & negotiationData.McuInfo[2]));
                State.CanDSADCh[RX23.CH3] = (info == 0x02);
                State.CanAPPCh[RX23.CH3] = (info == 0x03);
                info = (byte)((0xc0 & negotiationData.McuInfo[3]));
                State.CanDSADCh[RX23.CH4] = (info == 0x80);
                State.CanAPPCh[RX23.CH4] = (info == 0xc0);
                info = (byte)((0x30 & negotiationData.McuInfo[3]));
                State.CanDSADCh[RX23.CH5] = (info == 0x20);
                State.CanAPPCh[RX23.CH5] = (info == 0x30);
                info = (byte)((0x0c & negotiationData.McuInfo[3]));
                State.CanDSADCh[RX23.CH6] = (info == 0x08);
                State.CanAPPCh[RX23.CH6] = (info == 0x0c);
                info = (byte)((0x03 & negotiationData.McuInfo[3]));
                State.CanDSADCh[RX23.CH7] = (info == 0x02);
                State.CanAPPCh[RX23.CH7] = (info == 0x03);
                info = (byte)((0xc0 & negotiationData.McuInfo[4]));
                State.CanDSADCh[RX23.CH8] = (info == 0x80);
                State.CanAPPCh[RX23.CH8] = (info == 0xc0);
                info = (byte)((0x30 & negotiationData.McuInfo[4]));
                State.CanDSADCh[RX23.CH9] = (info == 0x20);
                State.CanAPPCh[RX23.CH9] = (info == 0x30);
                info = (byte)((0x0c & negotiationData.McuInfo[4]));
                State.CanDSADCh[RX23.CH10] = (info == 0x08);
                State.CanAPPCh[RX23.CH10] = (info == 0x0c);
                info = (byte)((0x03 & negotiationData.McuInfo[4]));
                State.CanDSADCh[RX23.CH11] = (info == 0x02);
                State.CanAPPCh[RX23.CH11] = (info == 0x03);
                State.CanAppGetSps = true;
            }

            // The board is treated as either a DSAD or an APP device: if channels of both kinds
            // are reported, both modes are disabled.
            State.CanDSAD = (Array.IndexOf(State.CanDSADCh, true) != -1) ? true : false;
            State.CanAPP = (Array.IndexOf(State.CanAPPCh, true) != -1) ? true : false;
            if (State.CanDSAD && State.CanAPP)
            {
                State.CanDSAD = false;
                State.CanAPP = false;
            }
            // Rate queries go only to APP devices, so CommandGetSPS returns early without this
            // flag.
            if (!State.CanAPP)
            {
                State.CanAppGetSps = false;
            }

            // Read, write and command permissions come from bytes 0 and 1 in both formats; e.g. a
            // short reply with byte 0 = 0x46 gives CH0 DSAD (0x46 & 0x60 = 0x40), read enabled
            // (0x04) and write enabled (0x02), and with a one-byte reply byte 1 stays 0 so
            // commands are disabled.
            State.CanRead = ((negotiationData.McuInfo[0] & MCU1_READ_MASK) == MCU1_READ_EN) ? true : false;
            State.CanWrite = ((negotiationData.McuInfo[0] & MCU1_WRITE_MASK) == MCU1_WRITE_EN) ? true : false;
            State.CanSndCmd = ((negotiationData.McuInfo[1] & MCU2_CMD_MASK) == MCU2_CMD_EN) ? true : false;

            State.Run = State.RunState.Stop;
            State.RunApp = State.RunState.Stop;

            return true;
        }

        /// <summary>
        /// Runs negotiation and, when reading is allowed, the register readback on a pool thread,
        /// then calls f with the result on the caller's Dispatcher using Invoke, which blocks the
        /// worker until f has run; the caller must therefore not block its own thread waiting on
        /// the returned task.
        /// </summary>
        public Task ConnectExec(Func<bool, int> f)
        {
            ConnectEndFunc += f;
            Thread th = Thread.CurrentThread;
            // Bytes left from an earlier session are dropped so the 0xa0 reply header is read
            // first.
            DiscardBuffer();
            State.SndCmd = false;

            return Task.Run(() =>
            {
                Thread.CurrentThread.Name = "NegotiationThread";
                bool res = false;

                res = NegotiationCmd();
                if (!res)
                {
                    // On a negotiation failure State.Connect is left as it was and neither the
                    // register read nor the rate query is tried.
                    System.Windows.Threading.Dispatcher.FromThread(th).Invoke(ConnectEndFunc, res);
                    ConnectEndFunc -= f;
                    return;
                }

                // Without read permission res stays true and the registers keep their model
                // values; a readback failure makes res false, so State.Connect ends false even
                // though negotiation succeeded.
                if (State.CanRead)
                {
                    try
                    {
                        ReadRegs();
                        State.ChkUpdate_flag = false;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                        res = false;
                    }
                }

                if (appData != null)
                {
                    // The rate query runs even after a failed readback, blocks this worker on a
                    // nested task, and only sets State.AppSpsFlag, not res.
                    GetExtraInfoSPSExec(appData.floatSps);
                }

                // Set before the callback so f sees the final connection state.
                State.Connect = res;

                System.Windows.Threading.Dispatcher.FromThread(th).Invoke(ConnectEndFunc, res);
                ConnectEndFunc -= f;
            });
        }

        /// <summary>
        /// Reads every register back on a pool thread and reports success to f on the caller's
        /// Dispatcher with a blocking Invoke; State.Connect follows the result, so a failed
        /// readback marks the board disconnected.
        /// </summary>
        public Task ReadRegsExec(Func<bool, int> f)
        {
            ReadRegsEndFunc += f;
            Thread th = Thread.CurrentThread;

            return Task.Run(() =>
            {
                Thread.CurrentThread.Name = "ReadRegsThread";
                bool res = true;

                try
                {
                    ReadRegs();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                    res = false;
                }

                State.Connect = res;

                System.Windows.Threading.Dispatcher.FromThread(th).Invoke(ReadRegsEndFunc, res);
                ReadRegsEndFunc -= f;
            });
        }

        /// <summary>
        /// Sends 0x81 0x05, reg.Addr's bytes in host order (a 32-bit address 0x12345678 goes out as
        /// 78 56 34 12 on a little-endian host) and a count byte 0x01. The 10-byte reply must be
        /// 0xa1, length 8, the same address, then the value, which is stored with reg.SetVal; any
        /// mismatch throws and I/O errors are traced and rethrown.
        /// </summary>
        public void RegRead(RegBase reg)
        {
            List<byte> TxBuf = new List<byte>();
            byte[] RxBuf = new byte[2 + 4 + 4];
            uint rVal = 0;

            TxBuf.Add(0x81);
            TxBuf.Add(0x05);
            TxBuf.AddRange(BitConverter.GetBytes(reg.Addr));
            TxBuf.Add(0x01);

            try
            {
                Write(TxBuf.ToArray(), TxBuf.Count);
                Read(RxBuf, RxBuf.Length);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw;
            }

            // Checks run in the order head, length, address, so the first failing one names the
            // error.
            if (RxBuf[0] != 0xa1)
            {
                throw new Exception("Read Head Error");
            }
            else if (RxBuf[1] != 0x08)
            {
                throw new Exception("Read Length Error");
            }
            else if (BitConverter.ToUInt32(RxBuf, 2) != reg.Addr)
            {
                throw new Exception("Read Addr Error");
            }

            rVal = BitConverter.ToUInt32(RxBuf, 6);
            reg.SetVal(rVal);
        }

        /// <summary>
        /// Sends 0x82 0x08 with reg.Addr's bytes and val's 4 bytes; the board echoes address and
        /// value in a 10-byte 0xa2 reply. A wrong head, length or address throws, while a value
        /// that reads back different is only traced and the call still succeeds; val is not stored
        /// into reg.
        /// </summary>
        public void RegWrite(RegBase reg, uint val)
        {
            List<byte> TxBuf = new List<byte>();
            byte[] RxBuf = new byte[2 + 4 + 4];

            TxBuf.Add(0x82);
            TxBuf.Add(0x08);
            TxBuf.AddRange(BitConverter.GetBytes(reg.Addr));
            TxBuf.AddRange(BitConverter.GetBytes(val));

            try
            {
                Write(TxBuf.ToArray(), TxBuf.Count);
                Read(RxBuf, RxBuf.Length);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw;
            }

            if (RxBuf[0] != 0xa2)
            {
                throw new Exception("Write Head Error");
            }
            else if (RxBuf[1] != 0x08)
            {
                throw new Exception("Wrie Length Error");
            }
            else if (BitConverter.ToUInt32(RxBuf, 2) != reg.Addr)
            {
                throw new Exception("Write Addr Error");
            }
            else if (BitConverter.ToUInt32(RxBuf, 6) != val)
            {
                Trace.WriteLine("Write Verify Error");
            }
        }
        /// <summary>
        /// Writes the value currently held in the register model, as WriteRegs does for each
        /// register.
        /// </summary>
        public void RegWrite(RegBase reg)
        {
            RegWrite(reg, reg.GetVal());
        }

        /// <summary>
        /// Drops buffered bytes first so a leftover frame cannot be taken for the acknowledgement,
        /// then requires exactly 0xa3 0x00; failures are traced and returned as false rather than
        /// thrown.
        /// </summary>
        public bool RunCmd()
        {
            List<byte> TxBuf = new List<byte>();
            byte[] RxBuf = new byte[2];

            DiscardBuffer();

            TxBuf.Add(0x83);
            TxBuf.Add(0x00);

            try
            {
                Write(TxBuf.ToArray(), TxBuf.Count);
                Read(RxBuf, RxBuf.Length);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }

            if (RxBuf[0] != 0xa3)
            {
                Trace.WriteLine(string.Format("Run Head Error:res0({0}), res1({1})", RxBuf[0].ToString("x"), RxBuf[1].ToString("x")));
                return false;
            }
            if (RxBuf[1] != 0x00)
            {
                Trace.WriteLine(string.Format("Run Length Error:res0({0}), res1({1})", RxBuf[0].ToString("x"), RxBuf[1].ToString("x")));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only writes 0x84 0x00: its 0xa4 reply arrives inside the sample stream and is consumed
        /// by ReadTransmission, so the receive loop, not this method, sees the stop complete.
        /// </summary>
        public bool StopCmd()
        {
            List<byte> TxBuf = new List<byte>() { 0x84, 0x00 };

            try
            {
                Write(TxBuf.ToArray(), TxBuf.Count);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads one frame: a two-byte header, then for data frames a payload whose length must be
        /// a multiple of 4. 0xa5 frames carry channel 0 and 0xa6 channel 32; 0xa9 frames carry
        /// their own channel byte counted in the length, so header a9 09 then channel 3 leaves len
        /// 8, two 32-bit words. 0xa4 returns before any payload and 0xa8 is the command-value echo;
        /// a read error or unknown header returns false.
        /// </summary>
        public bool ReadTransmission(out uint ch, out int len, byte[] TransData, out bool stopRes, out bool commandValueRes)
        {
            byte cmd = 0;
            len = 0;
            ch = 0;
            stopRes = false;
            commandValueRes = false;

            // 受信応答が何も受信せずに指定時間経過した際は例外を送出するようにしている。
            if (TransmissionTimeout > 2000)
            {
                // The timer is restarted for each frame, so TransmissionTimeout bounds the silence
                // before each frame rather than the whole run; at 2000 ms or less this block is
                // skipped and ReadTimeoutFlag is not changed here.
                timerReadTimeout.Stop();
                ReadTimeoutFlag = false;
                timerReadTimeout.Start();
            } 

            try
            {
                Read(TransmissionHeader, TransmissionHeader.Length);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }
            // Header bytes are kept in locals before the 0xa9 branch reuses the header buffer for
            // the channel byte.
            cmd = TransmissionHeader[0];
            len = TransmissionHeader[1];
            switch (cmd)
            {
                case 0xa5:
                    ch = 0;
                    break;
                case 0xa6:
                    ch = 32;
                    break;
                // The stop reply has no payload to read; ReceiveSamples and CalibrationExec stop
                // looping on stopRes.
                case 0xa4:
                    stopRes = true;
                    return true;
                case 0xa8:
                    commandValueRes = true;
                    break;
                case 0xa9:
                    try
                    {
                        Read(TransmissionHeader, 1);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                        return false;
                    }
                    ch = TransmissionHeader[0];
                    // The channel byte was part of the announced length, so it is taken off before
                    // the payload size check.
                    len--;
                    break;
                default:
                    Trace.WriteLine(string.Format("Transmission Header Error: cmd({0}) len({1})", cmd.ToString("x"), len.ToString("x")));
                    return false;
            }
            // Payloads are whole 32-bit words; a length such as 6 is rejected and its payload
            // stays unread in the stream.
            if (len % 4 != 0)
            {
                Trace.WriteLine(string.Format("Transmission Length Error: cmd({0}) len({1})", cmd.ToString("x"), len.ToString("x")));
                return false;
            }
            try
            {
                // TransData must hold len bytes; len comes from one byte, so at most 252 after the
                // multiple-of-4 check, within the 256-byte buffers the callers pass.
                Read(TransData, len);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The receive loop of RunExec and ApplicationRunExec. It reads frames until the stop reply
        /// (0xa4). A frame's channel is converter * 32 + channel; for n = converter * 6 + channel,
        /// word k of the run is stored at Channel[n / 6].sample[ch_offset[n % 6] + k] and counted
        /// in writeSampleCount. When a channel reaches its ch_size, StopCmd is sent and FullAction
        /// is called once, and the loop reads on until the stop reply. On each display tick the
        /// channel's count is handed to the view through its updateAction. A 0xa8 frame is the
        /// echo of a command value sent during the run. Returns false, after sending StopCmd, when
        /// a frame could not be read.
        /// </summary>
        internal bool ReceiveSamples(SampleDataCh[] Channel, Action UpdateSndCmdBtn)
        {
            // One payload buffer for the whole run; each frame overwrites it and its words are
            // copied out before the next read.
            byte[] RxData = new byte[256];
            bool full = false;
            bool res = true;
            // Null when callerThread has no Dispatcher, in which case the ?. calls below post
            // nothing.
            Dispatcher caller = Dispatcher.FromThread(callerThread);

            // Any timer left from an earlier wait is stopped; ReadTransmission restarts it per
            // frame with the interval set here.
            timerReadTimeout.Stop();
            if (TransmissionTimeout > 2000)
            {
                timerReadTimeout.Interval = TimeSpan.FromMilliseconds(TransmissionTimeout);
            }

            while (true)
            {
                // Checked once per frame in addition to the check inside Read.
                TokenSource?.Token.ThrowIfCancellationRequested();

                // A broken frame leaves the stream out of step, so Stop is sent and the loop ends;
                // the caller turns a false result into TransmissionError.
                if (!ReadTransmission(out uint ch, out int len, RxData, out bool stopRes, out bool commandValueRes))
                {
                    StopCmd();
                    res = false;
                    break;
                }
                if (stopRes)
                {
                    // The board may still be sending after the stop reply; stale bytes are
                    // dropped so the next command's reply is read from a clean stream.
                    DiscardBuffer();
                    break;
                }
                // A matching echo clears State.SndCmd and posts UpdateSndCmdBtn; a different value
                // only stops the timeout timer and leaves SndCmd set.
                if (commandValueRes)
                {
                    timerCmdTimeout.Stop();
                    if (BitConverter.ToSingle(RxData, 0) == commandValue)
                    {
                        State.SndCmd = false;
                        if (UpdateSndCmdBtn != null)
                        {
                            caller?.InvokeAsync(UpdateSndCmdBtn);
                        }
                    }
                    continue;
                }

                // Frames of a channel that has no room in this run are not part of it.
                int n = (int)((ch / 32) * 6 + (ch % 32));
                // Channel numbers map to n = converter * 6 + channel: ch 33 gives n 7 (Channel[1],
                // index 1); ch 6 fails the ch % 32 test and ch 64 gives n 12, so both are skipped,
                // as is any channel whose ch_size is 0.
                if ((ch % 32 >= 6) || (n >= 12) || (Channel[n / 6].ch_size[n % 6] == 0))
                {
                    continue;
                }
                SampleDataCh c = Channel[n / 6];
                int i = n % 6;
                // Words beyond the channel's ch_size are dropped; e.g. with ch_size 100, 98 words
                // stored and a 16-byte frame, only the first 2 of its 4 words are kept.
                for (int k = 0; (k < len / 4) && (c.writeSampleCount[i] < c.ch_size[i]); k++)
                {
                    c.sample[c.ch_offset[i] + c.writeSampleCount[i]] = BitConverter.ToUInt32(RxData, k * 4);
                    c.writeSampleCount[i]++;
                }
                // Only the first channel to fill sends Stop and posts FullAction; later frames
                // still fill other channels until the stop reply ends the loop.
                if ((c.writeSampleCount[i] >= c.ch_size[i]) && !full)
                {
                    full = true;
                    StopCmd();
                    caller?.InvokeAsync(FullAction);
                }
                // sampleCount is the count the view reads and writeSampleCount the writer's;
                // copying one to the other only on a tick limits view refreshes, and the run's
                // continuation copies every final count.
                if (timerFlg[n])
                {
                    timerFlg[n] = false;
                    c.sampleCount[i] = c.writeSampleCount[i];
                    if (c.updateAction != null)
                    {
                        caller?.InvokeAsync(c.updateAction);
                    }
                }
            }

            // The run's long wait ends here, so an empty read of the next command ends at once.
            timerReadTimeout.Stop();
            ReadTimeoutFlag = true;
            return res;
        }

        /// <summary>
        /// Raises the process to realtime class, waits synchronously for the board to acknowledge
        /// Run, then starts ReceiveSamples on the pool with a continuation that runs at the end
        /// whether the task finished, failed or was cancelled. Returns null after posting
        /// NackAction when Run is refused, so callers must check for null before awaiting.
        /// </summary>
        public Task RunExec(Action StopAction, Action FullAction, Action NackAction)
        {
            State.Run = State.RunState.Run;
            
            this.StopAction = StopAction;
            this.FullAction = FullAction;
            this.NackAction = NackAction;
            
            // Recorded before any callback is posted; ReceiveSamples and the continuation post to
            // this thread's Dispatcher.
            callerThread = Thread.CurrentThread;
            // The current priority class is saved before the process is raised to realtime class
            // (0x100), so it is restored when streaming ends or the board refuses Run.
            priorityClass = UnsafeNativeMethods.GetPriorityClass(Process.GetCurrentProcess().SafeHandle);
            UnsafeNativeMethods.SetPriorityClass(Process.GetCurrentProcess().SafeHandle, REALTIME_PRIORITY_CLASS);

            // Result blocks the calling thread until RunCmd finishes, which with ReadTimeoutFlag
            // set is bounded by the port's read timeout per empty read.
            if (!Task.Run(() => { return RunCmd(); }).Result)
            {
                UnsafeNativeMethods.SetPriorityClass(Process.GetCurrentProcess().SafeHandle, priorityClass);
                Dispatcher.FromThread(callerThread).InvokeAsync(NackAction);
                return null;
            }

            // An existing source is kept, so a cancellation already requested on it also applies
            // to this run.
            if (TokenSource == null)
            {
                TokenSource = new CancellationTokenSource();
            }
            // 2ch分のサンプリングが行き渡るようにtotalSpsの6倍の時間を閾値とする
            TransmissionTimeout = (int)(8448_000 / (sampleData.TotalSps() * 6d));
            Trace.WriteLine(string.Format("TransmissionTimeout {0}", TransmissionTimeout.ToString()));

            // From here every 50 ms tick re-arms timerFlg until StopExec stops the timer.
            timerDispUpdate.Start();

            // If the token is already cancelled the task never runs but the continuation still
            // does; an OperationCanceledException from Read ends the task as cancelled without
            // setting TransmissionError.
            ReadTask = Task.Run(() =>
            {
                if (!ReceiveSamples(sampleData.Channel, null))
                {
                    State.Run = State.RunState.TransmissionError;
                }
            }, TokenSource.Token).ContinueWith(t =>
            {
                // Disposed and cleared so the next run or calibration creates a fresh source.
                TokenSource?.Dispose();
                TokenSource = null;
                // Copies every final count, e.g. i = 7 updates Channel[1] index 1, so the view
                // sees samples that arrived after the last display tick.
                for (uint i = 0; i < 12; i++)
                {
                    uint sCh = i / 6;
                    uint sIndex = i % 6;
                    sampleData.Channel[sCh].sampleCount[sIndex] = sampleData.Channel[sCh].writeSampleCount[sIndex];
                }
                Dispatcher.FromThread(callerThread).InvokeAsync(StopAction);
                // SetThreadPriority acts on the pool thread running this continuation, while
                // SetPriorityClass restores the process class saved in RunExec.
                UnsafeNativeMethods.SetThreadPriority(UnsafeNativeMethods.GetCurrentThread(), threadPriority);
                UnsafeNativeMethods.SetPriorityClass(Process.GetCurrentProcess().SafeHandle, priorityClass);
            });

            return ReadTask;
        }
        /// <summary>
        /// Only requests the stop; the receive task ends later when the 0xa4 reply arrives, and its
        /// continuation then posts StopAction.
        /// </summary>
        public void StopExec()
        {
            StopCmd();
            timerDispUpdate.Stop();
        }

        /// <summary>
        /// Sets up one channel 0..11 for calibration: channel / 6 picks the converter and channel %
        /// 6 the register index, e.g. channel 8 gives converter 1, index 2. It writes that
        /// channel's ofcr, gcr and mode registers, then both converters' mr registers, starting
        /// from values in the register model, so ReadRegs must have run first; RestoreCalibration
        /// writes back the snapshots ReadRegs saved for the same registers.
        /// </summary>
        public void PrepareCalibration()
        {
            uint dsad = (uint)appParam.CalibrationChannel / 6;
            uint regCh = (uint)appParam.CalibrationChannel % 6;
            uint mrVal = 0;
            uint mkmr0(uint x)
            {
                x = BitOps.ReplaceBits(x, 2, 1, 0);
                x = BitOps.ReplaceBits(x, 16, 2, 3);
                x = BitOps.ReplaceBits(x, 18, 2, 3);
                return x;
            }

            if (dsad == RX23.DSAD0)
            {
                RegWrite(rx23Reg.dsad0_ofcrCH[regCh], 0);
                RegWrite(rx23Reg.dsad0_gcrCH[regCh], 0x00400000);
                mrVal = rx23Reg.dsad0_mrCH[regCh].GetVal();
                RegWrite(rx23Reg.dsad0_mrCH[regCh], mkmr0(mrVal));

                // For regCh 2 the value ~(1 << 2) has every bit set but bit 2 (low six bits 0x3b),
                // while the other converter gets 0x3f; ReadRegs counts a channel as enabled when
                // bit 8 + index of this register is clear.
                RegWrite(rx23Reg.dsad0_mr, BitOps.ReplaceBits(rx23Reg.dsad0_mr.GetVal(), 8, 6, ~(1 << (ushort)regCh)));
                RegWrite(rx23Reg.dsad1_mr, BitOps.ReplaceBits(rx23Reg.dsad1_mr.GetVal(), 8, 6, 0x3f));
            }
            else
            {
                RegWrite(rx23Reg.dsad1_ofcrCH[regCh], 0);
                RegWrite(rx23Reg.dsad1_gcrCH[regCh], 0x00400000);
                mrVal = rx23Reg.dsad1_mrCH[regCh].GetVal();
                RegWrite(rx23Reg.dsad1_mrCH[regCh], mkmr0(mrVal));

                RegWrite(rx23Reg.dsad1_mr, BitOps.ReplaceBits(rx23Reg.dsad1_mr.GetVal(), 8, 6, ~(1 << (ushort)regCh)));
                RegWrite(rx23Reg.dsad0_mr, BitOps.ReplaceBits(rx23Reg.dsad0_mr.GetVal(), 8, 6, 0x3f));
            }
        }
        /// <summary>
        /// Writes back the calibration channel's ofcr, gcr and mode snapshots and both converters'
        /// mr snapshots, all taken by ReadRegs; appParam.CalibrationChannel must still be the
        /// channel PrepareCalibration used.
        /// </summary>
        public void RestoreCalibration()
        {
            uint dsad = (uint)appParam.CalibrationChannel / 6;
            uint regCh = (uint)appParam.CalibrationChannel % 6;
            if (dsad == RX23.DSAD0)
            {
                RegWrite(rx23Reg.dsad0_ofcrCH[regCh], rx23Reg.dsad0_ofcrCH_val[regCh]);
                RegWrite(rx23Reg.dsad0_gcrCH[regCh], rx23Reg.dsad0_gcrCH_val[regCh]);
                RegWrite(rx23Reg.dsad0_mrCH[regCh], rx23Reg.dsad0_mrCH_val[regCh]);
            }
            else
            {
                RegWrite(rx23Reg.dsad1_ofcrCH[regCh], rx23Reg.dsad1_ofcrCH_val[regCh]);
                RegWrite(rx23Reg.dsad1_gcrCH[regCh], rx23Reg.dsad1_gcrCH_val[regCh]);
                RegWrite(rx23Reg.dsad1_mrCH[regCh], rx23Reg.dsad1_mrCH_val[regCh]);
            }
            RegWrite(rx23Reg.dsad0_mr, rx23Reg.dsad0_mr_val);
            RegWrite(rx23Reg.dsad1_mr, rx23Reg.dsad1_mr_val);
        }

        /// <summary>
        /// Takes one sample for channel and vrefnum: sends Run (blocking the caller on the
        /// acknowledgement), reads frames on a pool thread until one from the channel arrives,
        /// stores its first word, sends Stop and drains frames up to the stop reply, then tells
        /// endFunc on the caller's Dispatcher whether a sample was stored. Returns null when Run is
        /// refused.
        /// </summary>
        public Task CalibrationExec(int channel, int vrefnum, Func<bool, int> endFunc)
        {
            State.Run = State.RunState.Run;
            Thread th = Thread.CurrentThread;
            // A refused Run ends the sampling at once, so the wizard reports it and closes.
            if (!Task.Run(() => { return RunCmd(); }).Result)
            {
                State.Run = State.RunState.Stop;
                System.Windows.Threading.Dispatcher.FromThread(th).BeginInvoke(endFunc, false);
                return null;
            }

            if (TokenSource == null)
            {
                TokenSource = new CancellationTokenSource();
            }

            // Stream channel number of the requested channel, e.g. channel 7 gives 1 * 32 + 1 =
            // 33, matching the numbering ReadTransmission reports.
            int expectCh = ((channel / 6) * 32) + (channel % 6);

            // A fixed 40 s wait per frame, so only the long-wait timer ends an idle wait here.
            TransmissionTimeout = 40000;
            Trace.WriteLine(string.Format("TransmissionTimeout {0}", TransmissionTimeout.ToString()));

            CalibrationTask = Task.Run(() =>
            {
                Thread.CurrentThread.Name = "CalibrationThread";
                byte[] RxData = new byte[256];
                uint ch;
                int len;
                bool stopRes;
                bool commandValueRes;

                // 受信応答が何も受信せずに指定時間経過した際は例外を送出するようにしている。
                timerReadTimeout.Stop();
                // With the fixed 40000 only the first branch is taken; ReadTransmission also
                // restarts the timer for every frame.
                if (TransmissionTimeout > 2000)
                {
                    timerReadTimeout.Interval = TimeSpan.FromMilliseconds(TransmissionTimeout);
                    ReadTimeoutFlag = false;
                    timerReadTimeout.Start();
                }
                else
                {
                    ReadTimeoutFlag = true;
                }

                // Frames of other channels and command echoes are read and discarded until the
                // expected channel or the stop reply appears.
                do
                {
                    if (!ReadTransmission(out ch, out len, RxData, out stopRes, out commandValueRes))
                    {
                        // Reset before the callback: the wizard's Cancel waits on the UI thread
                        // for the state to leave Run.
                        State.Run = State.RunState.Stop;
                        System.Windows.Threading.Dispatcher.FromThread(th).Invoke(endFunc, false);
                        return;
                    }
                } while ((ch != (uint)expectCh) && (!stopRes));
                // A stop reply before the channel's frame leaves no sample, so the run failed.
                bool sampled = !stopRes;
                if (stopRes)
                {
                    State.Run = State.RunState.Stop;
                }
                else
                {
                    // Only the frame's first word is kept; its later words and later frames are
                    // discarded.
                    CalibrationSample[channel, vrefnum] = BitConverter.ToUInt32(RxData, 0);
                    // Stop is sent right after the sample, and the loop below drains frames still
                    // in flight up to the stop reply so the next command reads from a frame
                    // boundary.
                    StopCmd();
                    while (!stopRes)
                    {
                        TokenSource.Token.ThrowIfCancellationRequested();

                        if (!ReadTransmission(out ch, out len, RxData, out stopRes, out commandValueRes))
                        {
                            State.Run = State.RunState.Stop;
                            System.Windows.Threading.Dispatcher.FromThread(th).Invoke(endFunc, false);
                            return;
                        }
                    }
                    State.Run = State.RunState.Stop;
                }
                // Drops anything sent after the stop reply.
                DiscardBuffer();

                // Invoke blocks this worker until endFunc has run, so the continuation's cleanup
                // happens after the callback returns.
                System.Windows.Threading.Dispatcher.FromThread(th).Invoke(endFunc, sampled);

            }, TokenSource.Token).ContinueWith(t =>
            {
                // Runs after success, failure or cancellation; it clears the shared token and
                // timer state for the next run and leaves State.Run at Stop.
                TokenSource.Dispose();
                TokenSource = null;
                // The long wait of the sampling is over, so an empty read ends the next wait.
                timerReadTimeout.Stop();
                ReadTimeoutFlag = true;
                if (State.Run == State.RunState.Run)
                {
                    State.Run = State.RunState.Stop;
                }
            });

            return CalibrationTask;
        }

        /// <summary>
        /// Pushes the register model to the board in a fixed order: AFE registers, then converter
        /// 0's ccr, mr and per-channel mode, cr and osr registers, then the same for converter 1;
        /// gcr and ofcr channels are written only where their write-enable flag is set. The first
        /// failing write throws out of the sequence with earlier writes already applied.
        /// </summary>
        public void WriteRegs()
        {
            RegWrite(rx23Reg.afe_opcr);
            RegWrite(rx23Reg.afe_vbosr);
            RegWrite(rx23Reg.afe_lswc);
            for (int index = 0; index < 6; index++)
                RegWrite(rx23Reg.afe_ds0CHisr[index]);
            for (int index = 0; index < 6; index++)
                RegWrite(rx23Reg.afe_ds1CHisr[index]);
            RegWrite(rx23Reg.afe_exccr);
            RegWrite(rx23Reg.afe_excosr);
            RegWrite(rx23Reg.dsad0_ccr);
            RegWrite(rx23Reg.dsad0_mr);
            for (int index = 0; index < 6; index++)
                RegWrite(rx23Reg.dsad0_mrCH[index]);
            for (int index = 0; index < 6; index++)
                RegWrite(rx23Reg.dsad0_crCH[index]);
            for (int index = 0; index < 6; index++)
                RegWrite(rx23Reg.dsad0_osrCH[index]);
            for (int index = 0; index < 6; index++)
                if (rx23Reg.dsad0_gcrCH_we[index])
                    RegWrite(rx23Reg.dsad0_gcrCH[index]);
            for (int index = 0; index < 6; index++)
                if (rx23Reg.dsad0_ofcrCH_we[index])
                    RegWrite(rx23Reg.dsad0_ofcrCH[index]);
            RegWrite(rx23Reg.dsad1_ccr);
            RegWrite(rx23Reg.dsad1_mr);
            for (int index = 0; index < 6; index++)
                RegWrite(rx23Reg.dsad1_mrCH[index]);
            for (int index = 0; index < 6; index++)
                RegWrite(rx23Reg.dsad1_crCH[index]);
            for (int index = 0; index < 6; index++)
                RegWrite(rx23Reg.dsad1_osrCH[index]);
            for (int index = 0; index < 6; index++)
                if (rx23Reg.dsad1_gcrCH_we[index])
                    RegWrite(rx23Reg.dsad1_gcrCH[index]);
            for (int index = 0; index < 6; index++)
                if (rx23Reg.dsad1_ofcrCH_we[index])
                    RegWrite(rx23Reg.dsad1_ofcrCH[index]);
        }

        /// <summary>
        /// Reads every register into the model and keeps snapshots of opcr, both mr registers and
        /// the per-channel mr, osr, gcr and ofcr registers, which RestoreCalibration writes back;
        /// then derives which channels can show waveforms. A read failure throws, leaving later
        /// registers and the waveform flags as they were.
        /// </summary>
        public void ReadRegs()
        {
            RegRead(rx23Reg.afe_opcr);
            rx23Reg.afe_opcr_val = rx23Reg.afe_opcr.GetVal();

            RegRead(rx23Reg.afe_vbosr);
            RegRead(rx23Reg.afe_tc0r);
            RegRead(rx23Reg.afe_tc1r);
            RegRead(rx23Reg.afe_tc2r);
            RegRead(rx23Reg.afe_lswc);
            for (int index = 0; index < 6; index++)
                RegRead(rx23Reg.afe_ds0CHisr[index]);
            for (int index = 0; index < 6; index++)
                RegRead(rx23Reg.afe_ds1CHisr[index]);
            RegRead(rx23Reg.afe_exccr);
            RegRead(rx23Reg.afe_excosr);

            RegRead(rx23Reg.dsad0_ccr);
            RegRead(rx23Reg.dsad0_mr);
            rx23Reg.dsad0_mr_val = rx23Reg.dsad0_mr.GetVal();
            for (int index = 0; index < 6; index++)
            {
                RegRead(rx23Reg.dsad0_mrCH[index]);
                rx23Reg.dsad0_mrCH_val[index] = rx23Reg.dsad0_mrCH[index].GetVal();
            }
            for (int index = 0; index < 6; index++)
            {
                RegRead(rx23Reg.dsad0_crCH[index]);
            }
            for (int index = 0; index < 6; index++)
            {
                RegRead(rx23Reg.dsad0_osrCH[index]);
                rx23Reg.dsad0_osrCH_val[index] = rx23Reg.dsad0_osrCH[index].GetVal();
            }
            for (int index = 0; index < 6; index++)
            {
                RegRead(rx23Reg.dsad0_gcrCH[index]);
                rx23Reg.dsad0_gcrCH_val[index] = rx23Reg.dsad0_gcrCH[index].GetVal();
            }
            for (int index = 0; index < 6; index++)
            {
                RegRead(rx23Reg.dsad0_ofcrCH[index]);
                rx23Reg.dsad0_ofcrCH_val[index] = rx23Reg.dsad0_ofcrCH[index].GetVal();
            }

            RegRead(rx23Reg.dsad1_ccr);
            RegRead(rx23Reg.dsad1_mr);
            rx23Reg.dsad1_mr_val = rx23Reg.dsad1_mr.GetVal();

            for (int index = 0; index < 6; index++)
            {
                RegRead(rx23Reg.dsad1_mrCH[index]);
                rx23Reg.dsad1_mrCH_val[index] = rx23Reg.dsad1_mrCH[index].GetVal();
            }
            for (int index = 0; index < 6; index++)
            {
                RegRead(rx23Reg.dsad1_crCH[index]);
            }
            for (int index = 0; index < 6; index++)
            {
                RegRead(rx23Reg.dsad1_osrCH[index]);
                rx23Reg.dsad1_osrCH_val[index] = rx23Reg.dsad1_osrCH[index].GetVal();
            }
            for (int index = 0; index < 6; index++)
            {
                RegRead(rx23Reg.dsad1_gcrCH[index]);
                rx23Reg.dsad1_gcrCH_val[index] = rx23Reg.dsad1_gcrCH[index].GetVal();
            }
            for (int index = 0; index < 6; index++)
            {
                RegRead(rx23Reg.dsad1_ofcrCH[index]);
                rx23Reg.dsad1_ofcrCH_val[index] = rx23Reg.dsad1_ofcrCH[index].GetVal();
            }

            // Converter 0's channels need opcr bit 0x10 and converter 1's bit 0x20, plus a DSAD
            // device; a channel is enabled when bit 8 + index of its converter's mr is clear. E.g.
            // opcr 0x30 and dsad0_mr 0x3E00 enable only channel 0 of converter 0, since of 0x3E's
            // bits 0..5 only bit 0 is clear.
            for (int index = 0; index < 6; index++)
            {
                if ((rx23Reg.afe_opcr_val & 0x10u) == 0x10u)
                {
                    if (State.CanDSAD)
                    {
                        State.CanDSADCh_Waveform[index] = ((((rx23Reg.dsad0_mr_val >> 8) & (1 << index)) == 0) ? true : false);
                        State.CanDSADCh_Waveform_conect[index] = State.CanDSADCh_Waveform[index];
                    }
                    else
                    {
                        State.CanDSADCh_Waveform[index] = false;
                        State.CanDSADCh_Waveform_conect[index] = false;
                    }
                }
                else
                {
                    State.CanDSADCh_Waveform[index] = false;
                    State.CanDSADCh_Waveform_conect[index] = false;
                }
                
                if ((rx23Reg.afe_opcr_val & 0x20u) == 0x20u)
                {
                    if (State.CanDSAD)
                    {
                        State.CanDSADCh_Waveform[index + 6] = ((((rx23Reg.dsad1_mr_val >> 8) & (1 << index)) == 0) ? true : false);
                        State.CanDSADCh_Waveform_conect[index+6] = State.CanDSADCh_Waveform[index + 6];
                    }
                    else
                    {
                        State.CanDSADCh_Waveform[index + 6] = false;
                        State.CanDSADCh_Waveform_conect[index + 6] = false;
                    }
                }
                else
                {
                    State.CanDSADCh_Waveform[index + 6] = false;
                    State.CanDSADCh_Waveform_conect[index + 6] = false;
                }
            }
            State.Dsad0Ctrl = State.dsad0Ctrl;
            State.Dsad1Ctrl = State.dsad1Ctrl;
        }

        /// <summary>
        /// Same flow as RunExec for the application channels in appData, tracked in State.RunApp: a
        /// refused Run restores the priority class and posts StopAction, and UpdateSndCmdBtn is
        /// passed to ReceiveSamples so command echoes during the run update the button. Returns
        /// null when Run is refused.
        /// </summary>
        public Task ApplicationRunExec(Action StopAction, Action FullAction, Action UpdateSndCmdBtn)
        {
            State.RunApp = State.RunState.Run;

            this.StopAction = StopAction;
            this.FullAction = FullAction;

            callerThread = Thread.CurrentThread;
            priorityClass = UnsafeNativeMethods.GetPriorityClass(Process.GetCurrentProcess().SafeHandle);
            UnsafeNativeMethods.SetPriorityClass(Process.GetCurrentProcess().SafeHandle, REALTIME_PRIORITY_CLASS);

            if (!Task.Run(() => { return RunCmd(); }).Result)
            {
                UnsafeNativeMethods.SetPriorityClass(Process.GetCurrentProcess().SafeHandle, priorityClass);
                Dispatcher.FromThread(callerThread).InvokeAsync(StopAction);
                return null;
            }

            if (TokenSource == null)
            {
                TokenSource = new CancellationTokenSource();
            }

            // With rates from the board the wait is two sample periods of the slowest channel,
            // e.g. MinSps 0.5 gives 4000 ms, while MinSps 10 gives 200 ms and leaves the port's 2
            // s timeout in charge; with no rate, NaN or 0 it is 10000 ms.
            if (State.AppSpsFlag)
            {
                float minSps = appData.MinSps();
                if ((float.IsNaN(minSps) == true) || (minSps == 0))
                {
                    TransmissionTimeout = 10000;
                }
                else
                {
                    TransmissionTimeout = (int)(2000 / minSps);
                }
            }
            else
            {
                TransmissionTimeout = 10000;
            }
            Trace.WriteLine(string.Format("TransmissionTimeout {0}", TransmissionTimeout.ToString()));

            timerDispUpdate.Start();

            ReadTask = Task.Run(() =>
            {
                if (!ReceiveSamples(appData.Channel, UpdateSndCmdBtn))
                {
                    State.RunApp = State.RunState.TransmissionError;
                }
            }, TokenSource.Token).ContinueWith(t =>
            {
                TokenSource?.Dispose();
                TokenSource = null;
                for (int i = 0; i < 12; i++)
                {
                    uint sCh = (uint)i / 6;
                    uint sIndex = (uint)i % 6;
                    appData.Channel[sCh].sampleCount[sIndex] = appData.Channel[sCh].writeSampleCount[sIndex];
                }
                Dispatcher.FromThread(callerThread).InvokeAsync(StopAction);
                UnsafeNativeMethods.SetThreadPriority(UnsafeNativeMethods.GetCurrentThread(), threadPriority);
                UnsafeNativeMethods.SetPriorityClass(Process.GetCurrentProcess().SafeHandle, priorityClass);
            });

            return ReadTask;
        }
        /// <summary>
        /// Same as StopExec for an application run; the receive task ends on the 0xa4 reply.
        /// </summary>
        public void ApplicationStopExec()
        {
            StopCmd();
            timerDispUpdate.Stop();
        }
        /// <summary>
        /// Sets State.SndCmd before sending and blocks until CommandValueCmd returns; on failure it
        /// marks the application run TransmissionError and calls StopAction directly on the calling
        /// thread. During a run, success only means the value was written: SndCmd clears later when
        /// ReceiveSamples sees the echo.
        /// </summary>
        public void CommandValueExec(float value, Action StopAction)
        {
            State.SndCmd = true;
            this.StopAction = StopAction;

            if (!Task.Run(() => { return CommandValueCmd(value); }).Result)
            {
                State.RunApp = State.RunState.TransmissionError;
                StopAction();
            }


            return;
        }

        /// <summary>
        /// Sends 0x87 0x00 and expects a 6-byte reply 0xa7, length 4, then two 16-bit values in
        /// host byte order for id and ver; errors throw, and id and ver change only on success.
        /// </summary>
        public void GetFwVersion(ref ushort id, ref ushort ver)
        {
            List<byte> TxBuf = new List<byte>();
            byte[] RxBuf = new byte[6];

            TxBuf.Add(0x87);
            TxBuf.Add(0x00);

            try
            {
                Write(TxBuf.ToArray(), TxBuf.Count);
                Read(RxBuf, RxBuf.Length);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw;
            }

            if (RxBuf[0] != 0xa7)
            {
                throw new Exception("Read Head Error");
            }
            else if (RxBuf[1] != 4)
            {
                throw new Exception("Read Length Error");
            }
            id = BitConverter.ToUInt16(RxBuf, 2);
            ver = BitConverter.ToUInt16(RxBuf, 4);
        }

        /// <summary>
        /// Last value sent, kept so the echo can be compared, here or in ReceiveSamples, by exact
        /// float equality.
        /// </summary>
        float commandValue;
        /// <summary>
        /// Sends 0x88 0x04 and the value's 4 float bytes. During an application run the echo
        /// arrives inside the sample stream, so this only starts the 2 s timeout and returns true;
        /// otherwise it reads the 0xa8 0x04 reply and the echoed float itself and marks
        /// TransmissionError on a mismatch.
        /// </summary>
        public bool CommandValueCmd(float value)
        {
            List<byte> TxBuf = new List<byte>();
            byte[] RxBuf = new byte[10];


            TxBuf.Add(0x88);
            TxBuf.Add(0x04);
            TxBuf.AddRange(BitConverter.GetBytes(value));
            commandValue = value;

            try
            {
                Write(TxBuf.ToArray(), TxBuf.Count);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }

            // Reading here during a run would take bytes away from the receive thread, so the
            // reply is left to ReceiveSamples.
            if (State.RunApp == State.RunState.Run)
            {
                timerCmdTimeout.Start();
            }
            else
            {
                try
                {
                    Read(RxBuf, 2);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                    return false;
                }

                if (RxBuf[0] != 0xa8)
                {
                    Trace.WriteLine(string.Format("Command Value Head Error:res0({0}), res1({1})", RxBuf[0].ToString("x"), RxBuf[1].ToString("x")));
                    return false;
                }
                if (RxBuf[1] != 0x04)
                {
                    Trace.WriteLine(string.Format("Command Value Length Error:res0({0}), res1({1})", RxBuf[0].ToString("x"), RxBuf[1].ToString("x")));
                    return false;
                }

                try
                {
                    Read(RxBuf, 4);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                    return false;
                }

                float resValue = BitConverter.ToSingle(RxBuf, 0);
                if (resValue == commandValue)
                {
                    State.SndCmd = false;
                }
                else
                {
                    State.RunApp = State.RunState.TransmissionError;
                    Trace.WriteLine(string.Format("Command Value Error:SndValue({0}), resValue({1})", commandValue.ToString(), resValue.ToString()));
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Blocks the caller while CommandGetSPS fills spsdata and records in State.AppSpsFlag
        /// whether the board supplied rates; ApplicationRunExec bases its timeout on that flag.
        /// </summary>
        public void GetExtraInfoSPSExec(float[] spsdata)
        {
            if (!Task.Run(() => { return CommandGetSPS(spsdata); }).Result)
            {
                State.AppSpsFlag = false;
            }else
                State.AppSpsFlag = true;

            return;
        }

        /// <summary>
        /// Requests sample rates with 8A 02 01 00; spsdata must have at least 12 entries. All are
        /// set to NaN first, so a failure leaves NaN in every entry not yet read. An 0xAA reply of
        /// length 0x32 = 50 carries 2 skipped bytes and then 12 floats (2 + 12 * 4 = 50); an 0xBA
        /// reply of length 2 means the command is not supported.
        /// </summary>
        public bool CommandGetSPS(float[] spsdata)
        {
            List<byte> TxBuf = new List<byte>();
            byte[] RxBuf = new byte[10];

            for (uint i = 0; i < 12; i++)
            {
                spsdata[i] = float.NaN;
            }

            // Devices without the rate flag are never asked, so their rates stay NaN.
            if (!State.CanAppGetSps)
            {
                return false;
            }

            TxBuf.Add(0x8A);
            TxBuf.Add(0x02);
            TxBuf.Add(0x01);
            TxBuf.Add(0x00);

            try
            {
                Write(TxBuf.ToArray(), TxBuf.Count);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }

            try
            {
                Read(RxBuf, 2);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return false;
            }

            if (RxBuf[0] == 0xAA)
            {
                if (RxBuf[1] != 0x32)
                {
                    Trace.WriteLine(string.Format("ExtraInformation Length Error:res0({0}), res1({1})", RxBuf[0].ToString("x"), RxBuf[1].ToString("x")));
                    return false;
                }

                try
                {
                    Read(RxBuf, 2);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                    return false;
                }

                for (uint i = 0; i < 12; i++)
                {
                    try
                    {
                        Read(RxBuf, 4);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                        return false;
                    }
                    spsdata[i] = BitConverter.ToSingle(RxBuf, 0);
                }
            }
            else if (RxBuf[0] == 0xBA)
            {
                if (RxBuf[1] != 2)
                {
                    Trace.WriteLine(string.Format("ExtraInformation Length Error:res0({0}), res1({1})", RxBuf[0].ToString("x"), RxBuf[1].ToString("x")));
                    return false;
                }

                // The two payload bytes are still read so the stream stays aligned for the next
                // command.
                try
                {
                    Read(RxBuf, 2);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                    return false;
                }

                return false; // The MCU doesn't support this command. 
            }
            else
            {
                Trace.WriteLine(string.Format("ExtraInformation Head Error:res0({0}), res1({1})", RxBuf[0].ToString("x"), RxBuf[1].ToString("x")));
                return false;
            }

            return true;
        }

        /// <summary>
        /// kernel32 entry points used for the run priority changes; GetCurrentThread returns a
        /// pseudo-handle for the calling thread.
        /// </summary>
        internal static class UnsafeNativeMethods
        {
            [DllImport("kernel32.dll")]
            internal extern static UIntPtr SetThreadAffinityMask(IntPtr hThread, UIntPtr dwThreadAffinityMask);

            [DllImport("kernel32.dll")]
            internal extern static IntPtr GetCurrentThread();

            [DllImport("kernel32.dll")]
            public static extern int GetThreadPriority(IntPtr handle);

            [DllImport("Kernel32.dll")]
            internal static extern bool SetThreadPriority(IntPtr handle, int priority);

            [DllImport("Kernel32.dll")]
            internal static extern int GetPriorityClass(SafeProcessHandle handle);

            [DllImport("Kernel32.dll")]
            internal static extern bool SetPriorityClass(SafeProcessHandle handle, int priorityClass);
        }
    }
}
