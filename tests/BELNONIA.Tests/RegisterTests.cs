using Xunit;

namespace BELNONIA.Tests
{
    public class RegisterTests
    {
        [Fact]
        public void ReplaceBitsChangesOnlyTheField()
        {
            Assert.Equal(0xA12Du, BitOps.ReplaceBits(0xABCDu, 4, 8, 0x12));
            Assert.Equal(0xFFFFFFEFu, BitOps.ReplaceBits(0xFFFFFFFFu, 4, 1, 0));
            Assert.Equal(0x10u, BitOps.ReplaceBits(0u, 4, 1, 3));
            Assert.Equal(0x12, BitOps.GetBits(0xA12Du, 4, 8));
            Assert.Equal(1, BitOps.GetBits(0x10u, 4, 1));
        }

        [Fact]
        public void EnablingConverter0SetsOnlyOpcrBit4()
        {
            RegParam regParam = new RegParam();
            Rx23reg rx23Reg = new Rx23reg(regParam);
            rx23Reg.SetReg(regParam);
            uint before = rx23Reg.afe_opcr.GetVal();

            regParam.afe_opcr_dsad0_en_.sel_ = 1;
            rx23Reg.SetReg(regParam);

            Assert.Equal(before | 0x10u, rx23Reg.afe_opcr.GetVal());
        }
    }
}
