using Xunit;

namespace BELNONIA.Tests
{
    /// <summary>
    /// The SINC4 tab rests on these: the ratio the tab edits and shows, and the channel's
    /// oversampling and averaging read from its registers.
    /// </summary>
    public class Sinc4Tests
    {
        [Fact]
        public void OsrCodeAndRatioConvertBothWays()
        {
            Sinc4Ctrl sinc4Ctrl = new Sinc4Ctrl();
            Assert.Equal(32u, sinc4Ctrl.ChgOSR02Ratio(0));
            Assert.Equal(32u, sinc4Ctrl.ChgOSR02Ratio(1));
            Assert.Equal(65536u, sinc4Ctrl.ChgOSR02Ratio(4095));
            for (uint osr = 1; osr < 4096; osr++)
            {
                Assert.Equal(osr, sinc4Ctrl.ChgRatio2OSR0(sinc4Ctrl.ChgOSR02Ratio(osr)));
            }
            // A ratio between two table values takes the lower code.
            Assert.Equal(1u, sinc4Ctrl.ChgRatio2OSR0(40));
            Assert.Equal(3u, sinc4Ctrl.ChgRatio2OSR0(71));
        }

        [Fact]
        public void RatioAndAveragingComeFromTheChannelRegisters()
        {
            Rx23reg rx23Reg = new Rx23reg(new RegParam());
            rx23Reg.dsad1_mrCH[2].SetVal(0x30);
            Assert.Equal(512, rx23Reg.GetOverSamplingRatio(1, 2));
            Assert.Equal(1, rx23Reg.GetAvgNum(1, 2));

            // Code 7 takes the ratio from the oversampling register.
            rx23Reg.dsad1_mrCH[2].SetVal(0x000B0070);
            rx23Reg.dsad1_osrCH[2].SetVal(31);
            Assert.Equal(512, rx23Reg.GetOverSamplingRatio(1, 2));
            Assert.Equal(32, rx23Reg.GetAvgNum(1, 2));
            rx23Reg.dsad1_osrCH[2].SetVal(0);
            Assert.Equal(32, rx23Reg.GetOverSamplingRatio(1, 2));

            rx23Reg.dsad0_mrCH[2].SetVal(0x50);
            Assert.Equal(2048, rx23Reg.GetOverSamplingRatio(0, 2));
        }
    }
}
