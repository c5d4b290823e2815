/*
 * Drives SerialCom against a BoardStandIn over a pseudo-terminal. The tests cover negotiation and
 * the State capability flags it sets, register reads and writes, and waveform and application runs
 * whose received words are checked against what the board sent. They also cover command value
 * echoes and the calibration register setup and restore. Every test gets a new board and a
 * SerialCom already opened on it. Several tests read the board's register map directly to see what
 * SerialCom wrote.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BELNONIA.Tests
{
    /// <summary>
    /// Connect, register access, runs and command values through SerialCom, built as App builds
    /// it, with the port pointed at the board stand-in.
    /// </summary>
    public class SerialComTests : IDisposable
    {
        /// <summary>
        /// A new board for each test, so register map, counters and settings never carry over
        /// between tests.
        /// </summary>
        readonly BoardStandIn board = new BoardStandIn();
        readonly AppParam appParam = new AppParam();
        readonly RegParam regParam = new RegParam();
        readonly Rx23reg rx23Reg;
        readonly SampleData sampleData;
        readonly AppData appData = new AppData();
        readonly SerialCom serialCom;

        public SerialComTests()
        {
            rx23Reg = new Rx23reg(regParam);
            sampleData = new SampleData(regParam, rx23Reg);
            WaveCtrl waveCtrl = new WaveCtrl(appParam, sampleData);
            Histograms histograms = new Histograms(appParam, sampleData, waveCtrl);
            serialCom = new SerialCom(appParam, rx23Reg, sampleData, appData, histograms);
            // The Registers view encodes regParam once when the main window is built, which gives
            // every register its address.
            rx23Reg.SetReg(regParam);
            // SerialCom opens the slave end of the board's pseudo-terminal as if it were a serial
            // port.
            appParam.Port = board.SlavePath;
            appParam.BaudRate = 115200;
            Assert.True(serialCom.Open());
            // RunExec keeps the caller's thread, whose dispatcher gets FullAction and the view
            // updates; Mono's dispatcher cannot take them, so the tests hand it a thread without one.
            typeof(SerialCom).GetField("callerThread", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(serialCom, new Thread(() => { }));
        }

        public void Dispose()
        {
            serialCom.Close();
            board.Dispose();
        }

        [Fact]
        public void ConnectReadsCapabilitiesRegistersAndRates()
        {
            // CH0 DSAD and CH6 APP: a board that reports both modes is taken as neither.
            board.Negotiation = new byte[] { 0x06, 0x01, 0x80, 0x0c, 0x00 };
            Assert.True(serialCom.NegotiationCmd());
            // The per-channel flags are set even though the overall mode flags stay clear.
            Assert.True(State.CanDSADCh[0] && State.CanAPPCh[6]);
            Assert.False(State.CanDSAD || State.CanAPP);

            // APP on CH1 and CH6, read/write, command send; then registers and rates as
            // ConnectExec reads them.
            board.Negotiation = new byte[] { 0x06, 0x01, 0x30, 0x0c, 0x00 };
            // 0x30 sets bits 4 and 5 of AFE_OPCR, so both converters are on; the word at 0xA1244
            // is expected to arrive in dsad1_crCH[1].
            board.Registers[0xA1400] = 0x30;
            board.Registers[0xA1008] = 0x3E00;
            board.Registers[0xA1244] = 0x12345678;
            // Twelve rates, one per channel; only channel 6 has a nonzero rate.
            board.Rates = new float[12];
            board.Rates[6] = 125.5f;
            Assert.True(serialCom.NegotiationCmd());
            serialCom.ReadRegs();
            serialCom.GetExtraInfoSPSExec(appData.floatSps);

            Assert.True(State.CanAPP && State.CanAPPCh[1] && State.CanAPPCh[6] && !State.CanAPPCh[0]);
            Assert.True(State.CanRead && State.CanWrite && State.CanSndCmd && State.CanAppGetSps);
            Assert.Equal(0x30u, rx23Reg.afe_opcr.GetVal());
            Assert.Equal(0x3E00u, rx23Reg.dsad0_mr_val);
            Assert.Equal(0x12345678u, rx23Reg.dsad1_crCH[1].GetVal());
            Assert.Equal(125.5f, appData.floatSps[6]);
            Assert.True(State.AppSpsFlag);

            // A board without rate info leaves the rates unknown.
            board.Rates = null;
            serialCom.GetExtraInfoSPSExec(appData.floatSps);
            Assert.False(State.AppSpsFlag);
            Assert.True(float.IsNaN(appData.floatSps[6]));
        }

        [Fact]
        public void ShortNegotiationGivesTwoChannelsAndNoCommandSend()
        {
            // One byte: CH0 field DSAD, CH1 field DSAD (channel 6), read only.
            board.Negotiation = new byte[] { 0x54 };
            Assert.True(serialCom.NegotiationCmd());
            Assert.True(State.CanDSAD && State.CanDSADCh[0] && State.CanDSADCh[6]);
            Assert.True(State.CanRead);
            Assert.False(State.CanWrite || State.CanSndCmd || State.CanAppGetSps);
        }

        [Fact]
        public void NegotiationRefusesSilenceWrongHeaderAndLength()
        {
            board.Silent = true;
            Stopwatch watch = Stopwatch.StartNew();
            // With no reply, NegotiationCmd gives up on its own. The elapsed time must lie between
            // 1 and 5 seconds, so it neither fails at once nor waits without limit.
            Assert.False(serialCom.NegotiationCmd());
            Assert.InRange(watch.ElapsedMilliseconds, 1000, 5000);
            board.Silent = false;

            // ConnectExec discards what is left of a refused reply before each negotiation.
            board.NegotiationHeader = 0xa1;
            // A reply header of 0xa1 instead of 0xa0 is refused.
            Assert.False(serialCom.NegotiationCmd());
            serialCom.DiscardBuffer();
            board.NegotiationHeader = 0xa0;
            // Six negotiation bytes and zero bytes are both refused; the other tests accept one
            // byte and five bytes.
            board.Negotiation = new byte[6];
            Assert.False(serialCom.NegotiationCmd());
            serialCom.DiscardBuffer();
            board.Negotiation = new byte[0];
            Assert.False(serialCom.NegotiationCmd());
            board.Negotiation = new byte[] { 0x46 };
            // The default single byte is accepted again, so the refused replies left the port
            // usable.
            Assert.True(serialCom.NegotiationCmd());
        }

        [Fact]
        public void SetWritesRegistersThatResetReadsBack()
        {
            // Sets two selections, a GCR word marked for writing, and an OFCR word with no
            // write-enable.
            regParam.afe_opcr_dsad1_en_.sel_ = 1;
            regParam.dsad0_ccr_clkdiv_.sel_ = 2;
            regParam.dsad1_gcrCH_[2].val_ = 0x3FF000;
            regParam.dsad0_ofcrCH_[1].val_ = -12;
            // Only this GCR of DSAD1 channel 2 gets its write-enable flag; the OFCR of DSAD0
            // channel 1 set above does not.
            rx23Reg.dsad1_gcrCH_we[2] = true;
            rx23Reg.SetReg(regParam);
            serialCom.WriteRegs();
            // OFCR of DSAD0 ch1 has no write-enable, so the board keeps its own.
            Assert.False(board.Registers.ContainsKey(0xA1144));

            serialCom.Close();
            // Reads back through a second SerialCom with its own RegParam and Rx23reg, built
            // without histograms, so the values can only come from the board's register map.
            RegParam readParam = new RegParam();
            Rx23reg readReg = new Rx23reg(readParam);
            // SetReg on the default settings gives each register its address before ReadRegs.
            readReg.SetReg(readParam);
            SerialCom reader = new SerialCom(appParam, readReg, sampleData, appData, null);
            Assert.True(reader.Open());
            reader.ReadRegs();
            readReg.SetParam(readParam);
            Assert.Equal(1, readParam.afe_opcr_dsad1_en_.sel_);
            Assert.Equal(2, readParam.dsad0_ccr_clkdiv_.sel_);
            Assert.Equal(0x3FF000u, readParam.dsad1_gcrCH_[2].val_);

            // Replies now carry the address plus 4, and both a write and a read must refuse such a
            // reply with an Exception.
            board.EchoWrongAddress = true;
            Assert.Throws<Exception>(() => reader.RegWrite(readReg.afe_opcr));
            Assert.Throws<Exception>(() => reader.RegRead(readReg.afe_opcr));
        }

        /// <summary>
        /// Connects to a board with converter 0 on and the given channels of it streaming, and
        /// prepares the sample buffers as WaveformTab.Run does.
        /// </summary>
        void PrepareWaveformRun(params int[] channels)
        {
            // Bits 8..13 of DSAD0's MR start all set, with every channel off, and each given
            // channel's bit is cleared. For example, channels 0 and 3 give 0x3F00 & ~0x100 &
            // ~0x800 = 0x3600.
            uint mr = 0x3F00;
            foreach (int ch in channels)
            {
                mr &= ~(1u << (8 + ch));
            }
            // 0x10 turns on converter 0 only.
            board.Registers[0xA1400] = 0x10;
            board.Registers[0xA1008] = mr;
            Assert.True(serialCom.NegotiationCmd());
            serialCom.ReadRegs();
            // Decodes the registers just read into regParam, from which SampleData then works out
            // rates, offsets and types.
            rx23Reg.SetParam(regParam);
            regParam.dsad0_fmod_ = 4;   // MHz, as the Registers view works it out from PCLKB
            sampleData.Clear();
            sampleData.UpdateSPS();
            sampleData.UpdateOffset();
            sampleData.UpdateType();
        }

        [Fact]
        public void WaveformRunStoresEachChannelsWordsAtItsOffset()
        {
            PrepareWaveformRun(0, 3);
            // Inputs far apart make a word of one channel impossible to mistake for the other
            // channel's.
            board.Input[0] = 0x100;
            board.Input[3] = 0x500000;
            Assert.True(serialCom.RunCmd());
            // ReceiveSamples blocks until the run ends, so it runs on a task while this thread
            // waits and then stops the run.
            Task<bool> run = Task.Run(() => serialCom.ReceiveSamples(sampleData.Channel, null));
            // Frames alternate between channels 0 and 3 with 4 words each, so 40 frames are about
            // 20 per channel, or 80 words. The wait also ends after 5 seconds.
            SpinWait.SpinUntil(() => board.FramesSent >= 40, 5000);
            serialCom.StopExec();
            // Result waits for the receive loop, which must end with true after StopExec.
            Assert.True(run.Result);

            SampleDataCh dsad0 = sampleData.Channel[0];
            Assert.True(dsad0.writeSampleCount[0] >= 40 && dsad0.writeSampleCount[3] >= 40);
            Assert.NotEqual(dsad0.ch_offset[0], dsad0.ch_offset[3]);
            foreach (int ch in new[] { 0, 3 })
            {
                // The board's k-th word of a channel is Input + k. Sample k at the channel's
                // offset equal to Input + k shows that no word was lost, doubled or stored at the
                // other channel's offset.
                for (int k = 0; k < dsad0.writeSampleCount[ch]; k++)
                {
                    Assert.Equal(board.Input[ch] + (uint)k, dsad0.sample[dsad0.ch_offset[ch] + k]);
                }
            }
            // Channel 1 was not enabled, so nothing is stored for it, and exactly one stop command
            // must have reached the board.
            Assert.Equal(0, dsad0.writeSampleCount[1]);
            Assert.Equal(1, board.StopCount);
        }

        [Fact]
        public void RunStopsOnceWhenAChannelIsFullAndOnABrokenFrame()
        {
            PrepareWaveformRun(0, 2);
            // Channel 2's space is cut to 10 words, which at 4 words a frame is 4 + 4 + 2.
            // ReceiveSamples must end by itself, keep exactly 10 words and cause one stop.
            sampleData.Channel[0].ch_size[2] = 10;
            Assert.True(serialCom.RunCmd());
            Assert.True(serialCom.ReceiveSamples(sampleData.Channel, null));
            Assert.Equal(10, sampleData.Channel[0].writeSampleCount[2]);
            Assert.Equal(1, board.StopCount);

            // In the second run the next frame's length is one byte short of whole 4-byte words
            // (15 for 4 words), so ReceiveSamples must return false.
            sampleData.Clear();
            Assert.True(serialCom.RunCmd());
            board.BreakNextFrame = true;
            Assert.False(serialCom.ReceiveSamples(sampleData.Channel, null));
            // Waits up to 2 seconds for the second stop command to reach the board.
            Assert.True(SpinWait.SpinUntil(() => board.StopCount == 2, 2000));
        }

        [Fact]
        public void ApplicationRunKeepsWordsBitForBitAndTakesTheCommandEcho()
        {
            // APP on channel 1, command send.
            board.Negotiation = new byte[] { 0x06, 0x01, 0x30, 0x00, 0x00 };
            board.Registers[0xA1400] = 0x10;
            // 0x3D00 clears only bit 9 of DSAD0's MR, so channel 1 alone streams. Its words are
            // the bits of 1.5f, counting up by one per word.
            board.Registers[0xA1008] = 0x3D00;
            board.Input[1] = (uint)BitConverter.ToInt32(BitConverter.GetBytes(1.5f), 0);
            board.Rates = new float[12];
            board.Rates[1] = 100f;
            Assert.True(serialCom.NegotiationCmd());
            // The board's rate for channel 1, 100, sizes that channel's share when UpdateOffset
            // lays out the buffer.
            serialCom.GetExtraInfoSPSExec(appData.floatSps);
            appData.Clear();
            appData.UpdateOffset();

            Assert.True(serialCom.RunCmd());
            State.RunApp = State.RunState.Run;
            Task<bool> run = Task.Run(() => serialCom.ReceiveSamples(appData.Channel, null));
            State.SndCmd = true;
            // The command is sent while the run is active. The test expects its echo to be taken
            // from the incoming stream, which clears the static SndCmd flag.
            Assert.True(serialCom.CommandValueCmd(2.5f));
            SpinWait.SpinUntil(() => !State.SndCmd && board.FramesSent >= 10, 5000);
            Assert.False(State.SndCmd);
            serialCom.ApplicationStopExec();
            Assert.True(run.Result);
            // Puts the static run state back for the tests that follow.
            State.RunApp = State.RunState.Stop;

            SampleDataCh app = appData.Channel[0];
            Assert.True(app.writeSampleCount[1] >= 10);
            // Samples keep the float bits unchanged, and word 9 is the integer pattern plus 9, not
            // a float value plus 9.
            Assert.Equal(board.Input[1], app.sample[app.ch_offset[1]]);
            Assert.Equal(board.Input[1] + 9, app.sample[app.ch_offset[1] + 9]);
        }

        [Fact]
        public void CommandValueWhenStoppedNeedsAMatchingEcho()
        {
            // With no run active the echoed value decides: 3.25 echoed as 3.25 is accepted, and
            // echoed as 4.25 it is refused.
            Assert.True(serialCom.CommandValueCmd(3.25f));
            board.CommandEchoOffset = 1;
            Assert.False(serialCom.CommandValueCmd(3.25f));
            State.RunApp = State.RunState.Stop;
        }

        [Fact]
        public void CalibrationLeavesOneChannelAndRestoresTheRegisters()
        {
            // Both converters are on, and both MR registers have only bits 12 and 13 set, so
            // channels 0..3 of each converter stream. The words at 0xA1328 and 0xA1348 are the
            // ones PrepareCalibration replaces.
            board.Registers[0xA1400] = 0x30;
            board.Registers[0xA1008] = 0x3000;
            board.Registers[0xA1208] = 0x3000;
            board.Registers[0xA1328] = 0x3FF000;
            board.Registers[0xA1348] = 0xFFFFFFF0;
            serialCom.ReadRegs();
            appParam.CalibrationChannel = 8;     // DSAD1 ch2

            // Preparing must write 0x400000 and 0 into those two registers and leave only bit 10
            // clear in DSAD1's MR (0x3B00, channel 2 alone). It must also set all six channel bits
            // in DSAD0's MR, turning that converter's channels off.
            serialCom.PrepareCalibration();
            Assert.Equal(0x400000u, board.Registers[0xA1328]);
            Assert.Equal(0u, board.Registers[0xA1348]);
            Assert.Equal(0x3B00u, board.Registers[0xA1208] & 0x3F00);
            Assert.Equal(0x3F00u, board.Registers[0xA1008] & 0x3F00);

            // Restoring must write back exactly the values ReadRegs saw before PrepareCalibration.
            serialCom.RestoreCalibration();
            Assert.Equal(0x3FF000u, board.Registers[0xA1328]);
            Assert.Equal(0xFFFFFFF0u, board.Registers[0xA1348]);
            Assert.Equal(0x3000u, board.Registers[0xA1208]);
            Assert.Equal(0x3000u, board.Registers[0xA1008]);
        }
    }
}
