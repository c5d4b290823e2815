/*
 * Checks the encoding between the selection lists of RegParam and the register image of Rx23reg.
 * Reflection finds every CbCollection field, and every element of a CbCollection array, by name.
 * Each test therefore covers all lists without naming them, and looks the same name up on a fresh
 * RegParam to set or read that list there. Round trips go from RegParam through SetReg into
 * registers and through SetParam into a second RegParam. A bit-level test compares whole register
 * images before and after a single change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace BELNONIA.Tests
{
    /// <summary>
    /// The Registers tab: settings in RegParam encoded into the register image by Rx23reg.SetReg
    /// and decoded back by SetParam, as Set, Reset, Connect and Load join them.
    /// </summary>
    public class RegisterTests
    {
        /// <summary>Every selection list of a RegParam, arrays flattened, with its name.</summary>
        static IEnumerable<KeyValuePair<string, CbCollection>> Lists(RegParam regParam)
        {
            // Only public fields are seen. An array field yields one entry per element, named with
            // the index appended; for example, element 2 of afe_ds1CHisr_rsel_2_3_ becomes
            // afe_ds1CHisr_rsel_2_3_2.
            foreach (FieldInfo field in typeof(RegParam).GetFields())
            {
                if (field.GetValue(regParam) is CbCollection list)
                {
                    yield return new KeyValuePair<string, CbCollection>(field.Name, list);
                }
                else if (field.GetValue(regParam) is CbCollection[] lists)
                {
                    for (int i = 0; i < lists.Length; i++)
                    {
                        yield return new KeyValuePair<string, CbCollection>(field.Name + i, lists[i]);
                    }
                }
            }
        }

        static Dictionary<string, CbCollection> ByName(RegParam regParam)
        {
            // Maps each name from Lists to that RegParam's own collection, so setting sel_ through
            // the map changes that instance.
            Dictionary<string, CbCollection> byName = new Dictionary<string, CbCollection>();
            foreach (KeyValuePair<string, CbCollection> list in Lists(regParam))
            {
                byName[list.Key] = list.Value;
            }
            return byName;
        }

        [Fact]
        public void ReplaceBitsChangesOnlyTheField()
        {
            // The arguments are value, shift, width and new field. Bits 4..11 of 0xABCD hold 0xBC
            // and become 0x12, giving 0xA12D. In the last case 3 is cut to the one-bit width, so
            // only bit 4 is set.
            Assert.Equal(0xA12Du, BitOps.ReplaceBits(0xABCDu, 4, 8, 0x12));
            Assert.Equal(0xFFFFFFEFu, BitOps.ReplaceBits(0xFFFFFFFFu, 4, 1, 0));
            Assert.Equal(0x10u, BitOps.ReplaceBits(0u, 4, 1, 3));
            // GetBits reads the same field back, here 0x12 from bits 4..11 of 0xA12D.
            Assert.Equal(0x12, BitOps.GetBits(0xA12Du, 4, 8));
            Assert.Equal(1, BitOps.GetBits(0x10u, 4, 1));
        }

        /// <summary>Every register value of the image, in field order.</summary>
        static List<uint> Image(Rx23reg rx23Reg)
        {
            List<uint> image = new List<uint>();
            // Takes each RegBase field and each element of a RegBase array. Two images of one
            // Rx23reg are compared index by index, which relies on GetFields listing the fields in
            // the same order each time.
            foreach (FieldInfo field in typeof(Rx23reg).GetFields())
            {
                if (field.GetValue(rx23Reg) is RegBase reg)
                {
                    image.Add(reg.GetVal());
                }
                else if (field.GetValue(rx23Reg) is RegBase[] regs)
                {
                    foreach (RegBase r in regs)
                    {
                        image.Add(r.GetVal());
                    }
                }
            }
            return image;
        }

        [Fact]
        public void EverySelectionSurvivesSetRegThenSetParam()
        {
            List<string> lost = new List<string>();
            foreach (KeyValuePair<string, CbCollection> list in Lists(new RegParam()))
            {
                // Each selection index is tried alone, with every other list at its default.
                for (int sel = 0; sel < list.Value.collection_.Count; sel++)
                {
                    // An entry that repeats an earlier value (PSEL's TEMPS, shown through the
                    // temperature flag) reads back as the earlier one.
                    if (list.Value.collection_.FindIndex(e => e.Val == list.Value.collection_[sel].Val) != sel)
                    {
                        continue;
                    }
                    // Every case gets fresh objects, so no selection from an earlier case is left
                    // in the registers.
                    RegParam regParam = new RegParam();
                    ByName(regParam)[list.Key].sel_ = sel;
                    Rx23reg rx23Reg = new Rx23reg(regParam);
                    rx23Reg.SetReg(regParam);
                    RegParam read = new RegParam();
                    // Decodes into a separate RegParam, so a matching sel_ can only come from the
                    // register values.
                    rx23Reg.SetParam(read);
                    if (ByName(read)[list.Key].sel_ != sel)
                    {
                        // Failures are collected as name=index and asserted once at the end, so a
                        // single run lists every lost selection.
                        lost.Add(list.Key + "=" + sel);
                    }
                }
            }
            Assert.Equal("", string.Join(" ", lost));
        }

        [Fact]
        public void EveryTwoEntryListWritesExactlyItsOneBit()
        {
            foreach (KeyValuePair<string, CbCollection> list in Lists(new RegParam()))
            {
                // Disable/Enable lists of the values 0 and 1 map to one bit.
                if (list.Value.collection_.Count != 2 || list.Value.collection_[1].Val != 1)
                {
                    continue;
                }
                // The first image is taken after a SetReg of the defaults, so only the flipped
                // selection can differ between the two images.
                RegParam regParam = new RegParam();
                Rx23reg rx23Reg = new Rx23reg(regParam);
                CbCollection cb = ByName(regParam)[list.Key];
                rx23Reg.SetReg(regParam);
                List<uint> before = Image(rx23Reg);
                // Flips the selection between 0 and 1.
                cb.sel_ = 1 - cb.sel_;
                rx23Reg.SetReg(regParam);
                List<uint> after = Image(rx23Reg);

                // One bit in each register the setting feeds (sync-start feeds both converters).
                int registers = 0;
                for (int i = 0; i < before.Count; i++)
                {
                    uint diff = before[i] ^ after[i];
                    if (diff != 0)
                    {
                        // diff & (diff - 1) clears the lowest set bit, so the result is 0 only
                        // when exactly one bit differs. For example, 0x10 & 0x0F is 0, but 0x30 &
                        // 0x2F is 0x20.
                        Assert.True((diff & (diff - 1)) == 0, list.Key + " changed " + diff.ToString("X"));
                        registers++;
                    }
                }
                // A setting that reaches no register at all fails as well.
                Assert.True(registers > 0, list.Key + " changed nothing");
            }
        }

        [Fact]
        public void CorrectionValuesRoundTripThroughReg32()
        {
            RegParam regParam = new RegParam();
            Rx23reg rx23Reg = new Rx23reg(regParam);
            // OFCR holds a signed value: -1 is written as the register word 0xFFFFFFFF and must
            // decode back to -1. GCR's 0xFFFFFFFF must come back unchanged.
            regParam.dsad0_ofcrCH_[3].val_ = -1;
            regParam.dsad1_gcrCH_[4].val_ = 0xFFFFFFFF;
            rx23Reg.SetReg(regParam);
            Assert.Equal(0xFFFFFFFFu, rx23Reg.dsad0_ofcrCH[3].GetVal());

            RegParam read = new RegParam();
            rx23Reg.SetParam(read);
            Assert.Equal(-1, read.dsad0_ofcrCH_[3].val_);
            Assert.Equal(0xFFFFFFFFu, read.dsad1_gcrCH_[4].val_);
        }
    }
}
