/*
 * Checks the Application tab's data handling: saving a run with AppData and loading it back,
 * loading an older file layout, refusing damaged files, sharing the sample buffer between
 * application channels by rate, and how ApplicationCtrl picks the base channel. xUnit gives each
 * test fresh AppData and ApplicationCtrl objects, but State is static and shared. So the
 * constructor clears it, and tests that set State flags clear them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace BELNONIA.Tests
{
    /// <summary>
    /// The Application tab through AppData and ApplicationCtrl as App joins them.
    /// </summary>
    public class ApplicationTests
    {
        readonly AppParam appParam = new AppParam();
        readonly AppData appData = new AppData();
        readonly ApplicationCtrl applicationCtrl;

        /// <summary>
        /// Starts every test from a cleared AppData with initial offsets on both converter halves,
        /// and with the application flags of the static State cleared.
        /// </summary>
        public ApplicationTests()
        {
            applicationCtrl = new ApplicationCtrl(appParam, appData);
            appData.Clear();
            appData.Channel[0].InitOffset();
            appData.Channel[1].InitOffset();
            State.ClearApp();
        }

        /// <summary>
        /// Writes the bytes to a new temporary file and returns its path, so an edited file image
        /// can be handed to Load.
        /// </summary>
        static string Write(byte[] data)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, data);
            return file;
        }

        [Fact]
        public void SaveThenLoadGivesTheRunBack()
        {
            float word = 1.5f;
            // Channel 8 is converter 1, channel 2 (1 * 6 + 2), hence Channel[1] index 2 and
            // floatSps[8]. Its three words are the bit patterns of 1.5, 2.5 and 3.5, placed from
            // offset 40.
            SampleDataCh app1 = appData.Channel[1];
            app1.ch_offset[2] = 40;
            app1.sampleCount[2] = 3;
            for (int k = 0; k < 3; k++)
            {
                // Keeps the float's bits unchanged in the uint sample, so the round trip can be
                // checked bit for bit.
                app1.sample[40 + k] = (uint)BitConverter.ToInt32(BitConverter.GetBytes(word + k), 0);
            }
            appData.floatSps[8] = 12.5f;
            DateTime start = new DateTime(2026, 12, 14, 7, 40, 49, DateTimeKind.Utc);
            appData.StartUtc = start;
            string file = Path.GetTempFileName();
            appData.Save(file);

            appData.Clear();
            // Loads under another time zone through WaveformTests.InZone; the start must still
            // come back as the same UTC instant.
            WaveformTests.InZone("America/New_York", () => appData.Load(file));
            Assert.Equal(start, appData.StartUtc);
            Assert.Equal(3, app1.sampleCount[2]);
            // Load lays the samples out from offset 0 rather than the saved 40, so the second
            // word, 2.5, is now sample[1].
            Assert.Equal(0u, app1.ch_offset[2]);
            Assert.Equal(2.5f, BitConverter.ToSingle(BitConverter.GetBytes(app1.sample[1]), 0));
            Assert.Equal(12.5f, appData.floatSps[8]);
            // A rate that was never set comes back as NaN. The saved rate marks channel 8 as
            // checked and sets the rate flag.
            Assert.True(float.IsNaN(appData.floatSps[0]));
            Assert.True(State.App_Ch_checked[8] && State.AppSpsFlag);

            // Version 1 has no rate in its chunk.
            byte[] good = File.ReadAllBytes(file);
            List<byte> v1 = new List<byte>(good);
            // Offset 16 holds the version. The saved chunk keeps the channel at 72, the rate at 76
            // and the count at 80, so dropping bytes 76..79 and writing 1 gives a version-1 chunk
            // whose count sits at 76.
            v1[16] = 1;
            v1.RemoveRange(76, 4);
            appData.Load(Write(v1.ToArray()));
            Assert.Equal(3, app1.sampleCount[2]);
            // Without a stored rate the channel's rate is NaN and the flag stays clear, while the
            // samples still load.
            Assert.True(float.IsNaN(appData.floatSps[8]));
            Assert.False(State.AppSpsFlag);

            // Another UUID, a newer version, channel 12, a count past the buffer; each refused
            // file is closed again, as the next case rewrites it.
            string badFile = Path.GetTempFileName();
            // Each pair is a byte offset and a 32-bit value written there: 0 at offset 0 changes
            // the UUID, 3 at 16 is a newer version, 12 at 72 is a channel past 0..11, and
            // 0x7FFFFFFF at 80 is a count longer than the buffer.
            foreach (KeyValuePair<int, uint> bad in new Dictionary<int, uint> { { 0, 0 }, { 16, 3 }, { 72, 12 }, { 80, 0x7FFFFFFF } })
            {
                byte[] data = (byte[])good.Clone();
                BitConverter.GetBytes(bad.Value).CopyTo(data, bad.Key);
                File.WriteAllBytes(badFile, data);
                // Assert.Throws requires exactly the type Exception, so a derived exception such
                // as IOException would fail the check.
                Assert.Throws<Exception>(() => appData.Load(badFile));
            }
        }

        [Fact]
        public void ApplicationChannelsGetSpaceInProportionToTheirRates()
        {
            // Only channels 1 and 7 may run in application mode. Their rates of 100 and 300 split
            // the buffer 1:3, so channel 1 gets a quarter and channel 7 three quarters, with 2
            // words of leeway for rounding.
            State.CanAPPCh[1] = true;
            State.CanAPPCh[7] = true;
            appData.floatSps[1] = 100;
            appData.floatSps[7] = 300;
            appData.floatSps[2] = 500;      // not an application channel
            appData.UpdateOffset();

            long quarter = AppData.sample_application.Length / 4;
            Assert.InRange(appData.Channel[0].ch_size[1], quarter - 2, quarter + 2);
            Assert.InRange(appData.Channel[1].ch_size[1], 3 * quarter - 2, 3 * quarter + 2);
            Assert.Equal(0u, appData.Channel[0].ch_size[2]);
            // Channel 7 is Channel[1] index 1, and its space starts where channel 1's ends, so
            // both converter halves are laid out in the one sample_application buffer.
            Assert.Equal(appData.Channel[0].ch_size[1], appData.Channel[1].ch_offset[1]);
            // Clears the static flags set above so that later tests do not see them.
            State.ClearApp();
        }

        [Fact]
        public void BaseChannelIsTheFastestLowerOnATieIgnoringNaN()
        {
            float[] sps = new float[12];
            for (int i = 0; i < 12; i++)
            {
                sps[i] = float.NaN;
            }
            // The rates are 50 at channel 3 and 80 at both 5 and 9, with the rest NaN. The highest
            // rate is 80, and of the two tied channels the lower one, 5, is taken.
            sps[3] = 50;
            sps[5] = 80;
            sps[9] = 80;
            applicationCtrl.GetBaseCh(sps);
            Assert.Equal(5, applicationCtrl.BaseCH);
            Assert.Equal(80, applicationCtrl.BaseSPS);
        }
    }
}
