/*
 * Tests the sample buffer's file round trip, 24-bit decoding, the split of the buffer between
 * channels and the histogram, all through one set of linked objects. xUnit makes a new instance
 * for each test, so the constructor builds a fresh chain each time: Rx23reg feeds SampleData,
 * SampleData feeds WaveCtrl, and both feed Histograms. The buffer is then cleared and the offsets
 * are reset. Record writes samples straight into a SampleDataCh's arrays, so the tests need no
 * acquisition.
 */
using System;
using System.IO;
using Xunit;

namespace BELNONIA.Tests
{
    /// <summary>
    /// The WaveForm and Histogram tabs through SampleData, SampleDataCh, WaveCtrl and Histograms
    /// as App joins them.
    /// </summary>
    public class WaveformTests
    {
        readonly AppParam appParam = new AppParam();
        readonly RegParam regParam = new RegParam();
        readonly Rx23reg rx23Reg;
        readonly SampleData sampleData;
        readonly WaveCtrl waveCtrl;
        readonly Histograms histograms;

        public WaveformTests()
        {
            rx23Reg = new Rx23reg(regParam);
            sampleData = new SampleData(regParam, rx23Reg);
            waveCtrl = new WaveCtrl(appParam, sampleData);
            histograms = new Histograms(appParam, sampleData, waveCtrl);
            sampleData.Clear();
            sampleData.Channel[0].InitOffset();
            sampleData.Channel[1].InitOffset();
        }

        /// <summary>Puts count samples base + k on flat channel n, packed after the ones before.</summary>
        void Record(int n, uint offset, int count, uint value)
        {
            // Flat channel n maps to converter n / 6, slot n % 6, so channel 3 is Channel[0] slot
            // 3 and channel 7 is Channel[1] slot 1.
            SampleDataCh c = sampleData.Channel[n / 6];
            c.ch_offset[n % 6] = offset;
            c.ch_size[n % 6] = (uint)count;
            c.sampleCount[n % 6] = count;
            for (int k = 0; k < count; k++)
            {
                // With offset 0, count 5 and value 0x10, indexes 0 to 4 hold 0x10 to 0x14, so
                // GetSample(4, 0) later reads 0x14.
                c.sample[offset + k] = value + (uint)k;
            }
        }

        [Fact]
        public void SaveThenLoadGivesTheRunBack()
        {
            Record(0, 0, 5, 0x10);
            Record(3, 5, 3, 0xFFFFF0);
            Record(7, 8, 4, 0x800000);
            // Slot 3 holds 0xFFFFF0 and up, so marking it unsigned makes 0xFFFFF2 read back
            // positive, and the test also checks that the type survives the file.
            sampleData.Channel[0].sampleType[3] = SampleDataCh.SampleType.UNSIGNED24;
            DateTime start = new DateTime(2026, 12, 14, 7, 40, 49, DateTimeKind.Utc);
            sampleData.StartUtc = start;
            sampleData.StopUtc = start.AddMinutes(5);
            string file = Path.GetTempFileName();
            sampleData.Save(file);

            sampleData.Clear();
            sampleData.Channel[0].InitType();
            // Load runs under a different zone than Save did, so equal StartUtc and StopUtc values
            // show the stored times are not shifted by the local offset.
            InZone("Asia/Tokyo", () => sampleData.Load(file));
            Assert.Equal(start, sampleData.StartUtc);
            Assert.Equal(start.AddMinutes(5), sampleData.StopUtc);

            SampleDataCh dsad0 = sampleData.Channel[0];
            SampleDataCh dsad1 = sampleData.Channel[1];
            Assert.Equal(new[] { 5, 0, 0, 3, 0, 0 }, dsad0.sampleCount);
            Assert.Equal(new[] { 0, 4, 0, 0, 0, 0 }, dsad1.sampleCount);
            // Empty slots are expected at the end of the slot before them: slots 1 to 3 start at 5
            // after slot 0's five samples, and slots 4 and 5 start at 8 after slot 3's three.
            Assert.Equal(new uint[] { 0, 5, 5, 5, 8, 8 }, dsad0.ch_offset);
            Assert.Equal(8u, dsad1.ch_offset[1]);
            Assert.Equal(SampleDataCh.SampleType.UNSIGNED24, dsad0.sampleType[3]);
            Assert.Equal(0xFFFFF2, dsad0.GetSample(2, 3));
            Assert.Equal(0x14, dsad0.GetSample(4, 0));
            // 0x800000 + 3 = 0x800003, read as signed 24-bit, is 0x800003 - 0x1000000 = -0x7FFFFD.
            Assert.Equal(-0x7FFFFD, dsad1.GetSample(3, 1));

            // A refused file is closed again: the next case rewrites the same file.
            byte[] good = File.ReadAllBytes(file);
            string badFile = Path.GetTempFileName();
            foreach (int at in new[] { 0, 16, 68 })
            {
                byte[] bad = (byte[])good.Clone();
                bad[at] = 13;       // another UUID, version 13, 13 channels
                File.WriteAllBytes(badFile, bad);
                // Assert.Throws needs the exact type Exception, so a derived exception from Load
                // would fail the test.
                Assert.Throws<Exception>(() => sampleData.Load(badFile));
            }
        }

        /// <summary>Runs act with the machine's time zone set to zone, then sets it back.</summary>
        internal static void InZone(string zone, Action act)
        {
            string tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", zone);
            // On Unix-like systems TimeZoneInfo.Local comes from TZ, and clearing the cache makes
            // it re-read the new value.
            TimeZoneInfo.ClearCachedData();
            try
            {
                act();
            }
            finally
            {
                // The finally block restores TZ even if act throws, and a null value removes the
                // variable.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void SampleToADReadsSignedAndUnsigned24BitCodes()
        {
            SampleDataCh c = sampleData.Channel[0];
            // Only the low 24 bits are expected to count: 0xFFFFFF reads as -1 when signed and as
            // 16777215 when unsigned, and 0x7FFFFF is the largest positive code, 8388607.
            Assert.Equal(-1, c.Sample2AD(0x03FFFFFF, 0));
            Assert.Equal(8388607, c.Sample2AD(0x007FFFFF, 0));
            c.sampleType[1] = SampleDataCh.SampleType.UNSIGNED24;
            Assert.Equal(0xFFFFFF, c.Sample2AD(0x03FFFFFF, 1));
        }

        [Fact]
        public void BufferIsSplitInProportionToTheEnabledChannelsRates()
        {
            // Converter 0 on with channels 0 and 1 (oversampling 64 and 256), converter 1 off.
            regParam.afe_opcr_dsad0_en_.sel_ = 1;
            rx23Reg.SetReg(regParam);
            rx23Reg.afe_opcr_val = rx23Reg.afe_opcr.GetVal();
            rx23Reg.dsad0_mr_val = 0x3C00;
            rx23Reg.dsad1_mr_val = 0x3F00;
            rx23Reg.dsad0_mrCH_val[0] = 0x00;
            rx23Reg.dsad0_mrCH_val[1] = 0x20;
            regParam.dsad0_fmod_ = 4;
            // The rates are set first, because UpdateOffset is then expected to divide the buffer
            // in their proportion.
            sampleData.UpdateSPS();
            sampleData.UpdateOffset();

            SampleDataCh dsad0 = sampleData.Channel[0];
            Assert.True(dsad0.Sps[0] > dsad0.Sps[1]);
            Assert.Equal(dsad0.Sps[0] / dsad0.Sps[1], (double)dsad0.ch_size[0] / dsad0.ch_size[1], 3);
            // The total may fall up to 2 short of the buffer, allowing for each of the two channel
            // sizes being rounded down.
            Assert.InRange<long>(dsad0.ch_size[0] + dsad0.ch_size[1], SampleData.sample_waveform.Length - 2, SampleData.sample_waveform.Length);
            // Channel 1 is packed directly after channel 0, and the disabled slots and converter
            // get no space.
            Assert.Equal(dsad0.ch_size[0], dsad0.ch_offset[1]);
            Assert.Equal(0u, dsad0.ch_size[2]);
            Assert.Equal(0u, sampleData.Channel[1].ch_size[0]);
        }

        [Fact]
        public void HistogramCountsEveryShownSample()
        {
            appParam.Histogram_X_MIN = -10;
            appParam.Histogram_X_MAX = 10;
            appParam.Histogram_X_Bins = 20;
            sampleData.Channel[0].ALLSPS = 1000;
            waveCtrl.X_TimeMin = 0;
            waveCtrl.X_TimeMax = 1000;
            waveCtrl.Ch = 3;
            histograms.activeChannel = 3;
            histograms.Channel[3].UpdateAction = () => { };

            // The second pass rewrites the same slot with one sample, so freq summing to 6 instead
            // of 1 would mean the counts carried over from the first pass.
            foreach (int count in new[] { 5, 1 })
            {
                Record(3, 100, count, 0xFFFFFE);    // -2, -1, 0, 1, 2
                waveCtrl.UpdateDispIdx();
                histograms.Reload();

                int[] freq = histograms.Channel[3].freq;
                Assert.Equal(waveCtrl.DispNum, SumOf(freq));
            }
        }

        /// <summary>
        /// An empty array gives 0.
        /// </summary>
        static int SumOf(int[] values)
        {
            int sum = 0;
            foreach (int v in values)
            {
                sum += v;
            }
            return sum;
        }
    }
}
