using Xunit;

namespace BELNONIA.Tests
{
    /// <summary>
    /// The calibration arithmetic lives in its window; these are the reference voltage and gain
    /// it reads for the channel, as the Registers view and a connect leave them.
    /// </summary>
    public class CalibrationTests
    {
        [Fact]
        public void ReferenceVoltageFollowsTheChannelsReferenceSelect()
        {
            RegParam regParam = new RegParam();
            Rx23reg rx23Reg = new Rx23reg(regParam);
            regParam.avcc0_ = 5.0;
            regParam.ref0p_ = 3.0;
            regParam.ref0n_ = 0.5;
            regParam.ref1p_ = 2.0;
            regParam.ref1n_ = 1.0;
            double[] expected = { 5.0, 0.0, 2.5, 1.0 };
            for (int sel = 0; sel < 4; sel++)
            {
                regParam.afe_ds1CHisr_rsel_2_3_[2].sel_ = sel;
                regParam.afe_ds0CHisr_rsel_2_3_[5].sel_ = sel;
                regParam.UpdateVRef();
                Assert.Equal(expected[sel], rx23Reg.GetVRef(1, 2));
                Assert.Equal(expected[sel], rx23Reg.GetVRef(0, 5));
            }

            // REFOUT is the internal 2.5 V only while it is enabled.
            regParam.afe_ds1CHisr_rsel_2_3_[2].sel_ = 1;
            regParam.afe_opcr_vrefen_.sel_ = 1;
            regParam.UpdateVRef();
            Assert.Equal(2.5, rx23Reg.GetVRef(1, 2));
        }

        [Fact]
        public void GainFollowsTheChannelsGainCode()
        {
            Rx23reg rx23Reg = new Rx23reg(new RegParam());
            for (uint code = 0; code < 32; code++)
            {
                rx23Reg.dsad0_crCH[3].SetVal(code << 16);
                int expected = (code >= 17 && code <= 23) ? 1 << (int)(code - 16) : 1;
                Assert.Equal(expected, rx23Reg.GetGain(0, 3));
            }
            rx23Reg.dsad1_crCH[0].SetVal(23u << 16);
            Assert.Equal(128, rx23Reg.GetGain(1, 0));
        }
    }
}
