/*
 * Keeps an in-memory model of a register map, where each setting is either a CbCollection of
 * labeled CbEntry choices or a RegVal number, and SetReg ties it to a register address and bit
 * field. The constructor first builds every choice list and value, then binds them to addresses.
 * The per-channel arrays hold six channels each for the dsad0 and dsad1 groups, and the two
 * groups' registers mostly sit 0x200 apart. Plain double fields hold supply and reference-pin
 * voltages, which UpdateVRef turns into each channel's reference voltage through VRef. Update
 * hands control to whatever delegate was placed in UpdateFuncs.
 */
using System.Windows;
using System.Windows.Controls;

namespace BELNONIA
{
    /// <summary>
    /// All fields are public and are read or written directly by other code; apart from the
    /// constructor's setup, only UpdateVRef changes them from inside the class.
    /// </summary>
    public class RegParam
    {
        /// <summary>
        /// Starts at 32.0, assigned as the last step of the constructor.
        /// </summary>
        public double pclkb_;
        public double dsad0_fmod_;
        public double dsad1_fmod_;
        /// <summary>
        /// Reference voltage of each dsad0 channel, indexed 0 to 5 like the per-channel arrays. All
        /// start at 0.0, and UpdateVRef rewrites them from the channel's reference-select field.
        /// </summary>
        public double[] dsad0CH_vref = new double[6];
        /// <summary>
        /// Same layout as dsad0CH_vref, filled from the dsad1 reference-select fields.
        /// </summary>
        public double[] dsad1CH_vref = new double[6];
        /// <summary>
        /// VRef returns this when a channel selects reference code 0; it stays 0.0 until a caller
        /// sets it.
        /// </summary>
        public double avcc0_;
        /// <summary>
        /// VRef subtracts ref0n_ from ref0p_ for code 2 and ref1n_ from ref1p_ for code 3, so the
        /// result is negative if N is set above P.
        /// </summary>
        public double ref0p_;
        public double ref0n_;
        public double ref1p_;
        public double ref1n_;
        /// <summary>
        /// The constructor binds seven settings to address 0xA1400: temps at bit 0, vrefen 1,
        /// vbiasen 2, iexcen 3, dsad0 enable 4, dsad1 enable 5 and dsadlvm 15.
        /// </summary>
        public CbCollection afe_opcr_dsad0_en_;
        public CbCollection afe_opcr_dsad1_en_;
        public CbCollection afe_opcr_temps_en_;
        /// <summary>
        /// Bit 7 of 0xA1000 for dsad0 and of 0xA1200 for dsad1, sharing those addresses with the
        /// clkdiv fields in bits 0–3.
        /// </summary>
        public CbCollection dsad0_ccr_lpmd_;
        public CbCollection dsad1_ccr_lpmd_;
        public CbCollection dsad0_ccr_clkdiv_;
        public CbCollection dsad1_ccr_clkdiv_;
        /// <summary>
        /// Three full 32-bit values at 0xA1410, 0xA1414 and 0xA1418.
        /// </summary>
        public RegVal<uint> afe_tc0r_;
        public RegVal<uint> afe_tc1r_;
        public RegVal<uint> afe_tc2r_;
        /// <summary>
        /// Element i is bound to address 0xA1420 + 4*i for dsad0 and 0xA1438 + 4*i for dsad1.
        /// </summary>
        public CbCollection[] afe_ds0CHisr_psel_ = new CbCollection[6]; //pos-in
        public CbCollection[] afe_ds1CHisr_psel_ = new CbCollection[6]; //pos-in
        /// <summary>
        /// Bits 4–7 of the same per-channel address as the matching psel field, so one channel's
        /// psel and nsel share an address.
        /// </summary>
        public CbCollection[] afe_ds0CHisr_nsel_ = new CbCollection[6]; //n-in
        public CbCollection[] afe_ds1CHisr_nsel_ = new CbCollection[6]; //n-in
        /// <summary>
        /// Only the dsad0 group has this array; element i is bit 15 of 0xA1420 + 4*i.
        /// </summary>
        public CbCollection[] afe_ds0CHisr_tempsen = new CbCollection[6];
        /// <summary>
        /// A 5-bit field at bit 16 of 0xA1040 + 4*i for dsad0, or 0xA1240 + 4*i for dsad1, bound
        /// with RegBits.RegType.gain.
        /// </summary>
        public CbCollection[] dsad0_crCH_gain_ = new CbCollection[6];
        public CbCollection[] dsad0_crCH_bufp_ = new CbCollection[6];
        public CbCollection[] dsad0_crCH_bufn_ = new CbCollection[6];
        public CbCollection[] dsad1_crCH_gain_ = new CbCollection[6];
        public CbCollection[] dsad1_crCH_bufp_ = new CbCollection[6];
        public CbCollection[] dsad1_crCH_bufn_ = new CbCollection[6];
        /// <summary>
        /// A six-bit value at bits 8–13 of 0xA1008; its range of 0 to 0x3F (63) is exactly what six
        /// bits hold.
        /// </summary>
        public RegVal<uint> dsad0_mr_chen_;
        public RegVal<uint> dsad0_chen_;
        public RegVal<uint> dsad1_mr_chen_;
        public RegVal<uint> dsad1_chen_;
        /// <summary>
        /// Bound to bit 2 of 0xA1008 with RegBits.RegType.sync and the extra address 0xA1208. These
        /// are the addresses of dsad0_mr_chen_ and dsad1_mr_chen_, so this one setting belongs to
        /// both groups.
        /// </summary>
        public CbCollection dsad0_dsad1_mr_syncst_;  //dsad0 dsad1 synchronous
        /// <summary>
        /// Per-channel fields at 0xA1020 + 4*i for dsad0 and 0xA1220 + 4*i for dsad1: sdf at bit 2,
        /// osr at bits 4–6, avmd at bits 16–17 and avdn at bits 18–19.
        /// </summary>
        public CbCollection[] dsad0_mrCH_avdn_ = new CbCollection[6];
        public CbCollection[] dsad0_mrCH_avmd_ = new CbCollection[6];
        public CbCollection[] dsad0_mrCH_osr_ = new CbCollection[6];
        /// <summary>
        /// A whole 32-bit register at 0xA10C0 + 4*i for dsad0, or 0xA12C0 + 4*i for dsad1.
        /// </summary>
        public RegVal<uint>[] dsad0_osrCH_ = new RegVal<uint>[6];
        public CbCollection[] dsad0_mrCH_sdf_ = new CbCollection[6];
        public CbCollection[] dsad1_mrCH_avdn_ = new CbCollection[6];
        public CbCollection[] dsad1_mrCH_avmd_ = new CbCollection[6];
        public CbCollection[] dsad1_mrCH_osr_ = new CbCollection[6];
        public RegVal<uint>[] dsad1_osrCH_ = new RegVal<uint>[6];
        public CbCollection[] dsad1_mrCH_sdf_ = new CbCollection[6];
        /// <summary>
        /// VRef reads this selection. When it is 1, a channel with reference code 1 gets 2.5;
        /// otherwise that channel gets 0.
        /// </summary>
        public CbCollection afe_opcr_vrefen_;
        public CbCollection afe_opcr_vbiasen_;
        /// <summary>
        /// Twelve separate collections, afe_vbosr_vbiasenN_ for N from 0 to 11, each bound to bit N
        /// of 0xA140C.
        /// </summary>
        public CbCollection afe_vbosr_vbiasen0_;
        public CbCollection afe_vbosr_vbiasen1_;
        public CbCollection afe_vbosr_vbiasen2_;
        public CbCollection afe_vbosr_vbiasen3_;
        public CbCollection afe_vbosr_vbiasen4_;
        public CbCollection afe_vbosr_vbiasen5_;
        public CbCollection afe_vbosr_vbiasen6_;
        public CbCollection afe_vbosr_vbiasen7_;
        public CbCollection afe_vbosr_vbiasen8_;
        public CbCollection afe_vbosr_vbiasen9_;
        public CbCollection afe_vbosr_vbiasen10_;
        public CbCollection afe_vbosr_vbiasen11_;
        public CbCollection afe_opcr_iexcen_;
        /// <summary>
        /// Mode uses bit 4 and current uses bits 0–2 of 0xA1450. Both pass 8 as the second SetReg
        /// argument, where most other fields pass 16 or 32.
        /// </summary>
        public CbCollection afe_exccr_mode_;
        public CbCollection afe_exccr_current_;
        /// <summary>
        /// Each iexcN select is a 4-bit field at bit 4*N of 0xA1454, so iexc2sel_ covers bits 8–11.
        /// </summary>
        public CbCollection afe_excosr_iexc0sel_;
        public CbCollection afe_excosr_iexc1sel_;
        public CbCollection afe_excosr_iexc2sel_;
        public CbCollection afe_excosr_iexc3sel_;
        /// <summary>
        /// In the channel's input-select register, rsel_2_3_ takes bits 10–11, rsel_1_ bit 9 and
        /// rsel_0_ bit 8. Only the rsel_2_3_ selection feeds VRef.
        /// </summary>
        public CbCollection[] afe_ds0CHisr_rsel_2_3_ = new CbCollection[6];
        public CbCollection[] afe_ds0CHisr_rsel_1_ = new CbCollection[6];
        public CbCollection[] afe_ds0CHisr_rsel_0_ = new CbCollection[6];
        public CbCollection[] afe_ds1CHisr_rsel_2_3_ = new CbCollection[6];
        public CbCollection[] afe_ds1CHisr_rsel_1_ = new CbCollection[6];
        public CbCollection[] afe_ds1CHisr_rsel_0_ = new CbCollection[6];
        /// <summary>
        /// Bit 0 of 0xA141C.
        /// </summary>
        public CbCollection afe_lswc_lswen_;
        public CbCollection afe_opcr_dsadlvm_;
        /// <summary>
        /// Range 0 to 0xFFFFFF (16777215), the largest 24-bit unsigned value. Bound at 0xA1120 +
        /// 4*i for dsad0 and 0xA1320 + 4*i for dsad1.
        /// </summary>
        public RegVal<uint>[] dsad0_gcrCH_ = new RegVal<uint>[6];
        /// <summary>
        /// RegVal&lt;int&gt;, because the range runs from -8388608 to 8388607, that is -2^23 to
        /// 2^23-1. Bound at 0xA1140 + 4*i for dsad0 and 0xA1340 + 4*i for dsad1.
        /// </summary>
        public RegVal<int>[] dsad0_ofcrCH_ = new RegVal<int>[6];
        public RegVal<uint>[] dsad1_gcrCH_ = new RegVal<uint>[6];
        public RegVal<int>[] dsad1_ofcrCH_ = new RegVal<int>[6];
        /// <summary>
        /// Update invokes this directly, so it must be assigned before the first Update call.
        /// Handlers added with += run in the order they were added.
        /// </summary>
        public UpdateDelegate UpdateFuncs;

        /// <summary>
        /// Builds every collection and value, then binds them to addresses. The loop must run
        /// before the per-channel SetReg calls, because arrays of reference types start filled with
        /// null and calling SetReg on a null element throws.
        /// </summary>
        public RegParam()
        {
            // Two-entry Disable/Enable lists map to a single bit. SetReg with three arguments
            // gives only the bit position; the field width then defaults to 1.
            afe_opcr_dsad0_en_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            // Bit 4 of 0xA1400; the dsad1 enable below uses bit 5 of the same address.
            afe_opcr_dsad0_en_.SetReg(0xA1400, 16, 4);

            afe_opcr_dsad1_en_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_opcr_dsad1_en_.SetReg(0xA1400, 16, 5);

            afe_opcr_temps_en_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            // Bit 0 of the same 0xA1400 address as the two enable bits.
            afe_opcr_temps_en_.SetReg(0xA1400, 16, 0);

            dsad0_ccr_lpmd_ = new CbCollection()
            {
                new CbEntry("Normal", 0),
                new CbEntry("LowPower", 1)
            };
            // The dsad1 copy below uses 0xA1200, which is this address plus 0x200.
            dsad0_ccr_lpmd_.SetReg(0xA1000, 16, 7);

            dsad1_ccr_lpmd_ = new CbCollection()
            {
                new CbEntry("Normal", 0),
                new CbEntry("LowPower", 1)
            };
            dsad1_ccr_lpmd_.SetReg(0xA1200, 16, 7);

            // List position and code part ways after index 7: position 8 holds code 12 and
            // position 9 holds code 13. A code cannot be taken from its position in the list.
            dsad0_ccr_clkdiv_ = new CbCollection()
            {
                new CbEntry("/1", 0),
                new CbEntry("/2", 1),
                new CbEntry("/3", 2),
                new CbEntry("/4", 3),
                new CbEntry("/5", 4),
                new CbEntry("/6", 5),
                new CbEntry("/7.5", 6),
                new CbEntry("/8", 7),
                new CbEntry("(ABS)/1", 12),
                new CbEntry("(ABS)/2", 13)
            };
            // A 4-bit field at bit 0 holds codes up to 15, enough for 13.
            dsad0_ccr_clkdiv_.SetReg(0xA1000, 16, 0, 4);
            dsad1_ccr_clkdiv_ = new CbCollection()
            {
                new CbEntry("/1", 0),
                new CbEntry("/2", 1),
                new CbEntry("/3", 2),
                new CbEntry("/4", 3),
                new CbEntry("/5", 4),
                new CbEntry("/6", 5),
                new CbEntry("/7.5", 6),
                new CbEntry("/8", 7),
                new CbEntry("(ABS)/1", 12),
                new CbEntry("(ABS)/2", 13)
            };
            dsad1_ccr_clkdiv_.SetReg(0xA1200, 16, 0, 4);

            // Each pass builds fresh objects for channel i, so no two channels share a
            // CbCollection or RegVal and selections are kept per channel.
            for (int i = 0; i < 6; ++i)
            {
                // The dsad0 positive-input list has a TEMPS entry that the dsad1 list lacks. Codes
                // 0–11 map straight to AIN0–AIN11.
                afe_ds0CHisr_psel_[i] = new CbCollection()
                {
                    new CbEntry("AIN0", 0),
                    new CbEntry("AIN1", 1),
                    new CbEntry("AIN2", 2),
                    new CbEntry("AIN3", 3),
                    new CbEntry("AIN4", 4),
                    new CbEntry("AIN5", 5),
                    new CbEntry("AIN6", 6),
                    new CbEntry("AIN7", 7),
                    new CbEntry("AIN8", 8),
                    new CbEntry("AIN9", 9),
                    new CbEntry("AIN10", 10),
                    new CbEntry("AIN11", 11),
                    new CbEntry("Open", 15),
                    new CbEntry("Offset det", 12),
                    new CbEntry("TEMPS", 15)
                };
                afe_ds1CHisr_psel_[i] = new CbCollection()
                {
                    new CbEntry("AIN0", 0),
                    new CbEntry("AIN1", 1),
                    new CbEntry("AIN2", 2),
                    new CbEntry("AIN3", 3),
                    new CbEntry("AIN4", 4),
                    new CbEntry("AIN5", 5),
                    new CbEntry("AIN6", 6),
                    new CbEntry("AIN7", 7),
                    new CbEntry("AIN8", 8),
                    new CbEntry("AIN9", 9),
                    new CbEntry("AIN10", 10),
                    new CbEntry("AIN11", 11),
                    new CbEntry("Open", 15),
                    new CbEntry("Offset det", 12)
                };
                // Negative-input lists offer AIN0–AIN11 plus Open, without the Offset det and
                // TEMPS entries of the positive lists.
                afe_ds0CHisr_nsel_[i] = new CbCollection()
                {
                    new CbEntry("AIN0", 0),
                    new CbEntry("AIN1", 1),
                    new CbEntry("AIN2", 2),
                    new CbEntry("AIN3", 3),
                    new CbEntry("AIN4", 4),
                    new CbEntry("AIN5", 5),
                    new CbEntry("AIN6", 6),
                    new CbEntry("AIN7", 7),
                    new CbEntry("AIN8", 8),
                    new CbEntry("AIN9", 9),
                    new CbEntry("AIN10", 10),
                    new CbEntry("AIN11", 11),
                    new CbEntry("Open", 15)
                };
                afe_ds1CHisr_nsel_[i] = new CbCollection()
                {
                    new CbEntry("AIN0", 0),
                    new CbEntry("AIN1", 1),
                    new CbEntry("AIN2", 2),
                    new CbEntry("AIN3", 3),
                    new CbEntry("AIN4", 4),
                    new CbEntry("AIN5", 5),
                    new CbEntry("AIN6", 6),
                    new CbEntry("AIN7", 7),
                    new CbEntry("AIN8", 8),
                    new CbEntry("AIN9", 9),
                    new CbEntry("AIN10", 10),
                    new CbEntry("AIN11", 11),
                    new CbEntry("Open", 15)
                };
                // Labels double with each code step from 8 at code 0, so code 2 gives 32 and code
                // 3 gives 64.
                dsad0_mrCH_avdn_[i] = new CbCollection()
                {
                    new CbEntry("8", 0),
                    new CbEntry("16", 1),
                    new CbEntry("32", 2),
                    new CbEntry("64", 3)
                };
                dsad1_mrCH_avdn_[i] = new CbCollection()
                {
                    new CbEntry("8", 0),
                    new CbEntry("16", 1),
                    new CbEntry("32", 2),
                    new CbEntry("64", 3)
                };
                // Enable is code 3, which fills both bits of the 2-bit field at bit 16 it is later
                // bound to; Disable clears both.
                dsad0_mrCH_avmd_[i] = new CbCollection()
                {
                    new CbEntry("Disable",0),
                    new CbEntry("Enable", 3)
                };
                dsad1_mrCH_avmd_[i] = new CbCollection()
                {
                    new CbEntry("Disable",0),
                    new CbEntry("Enable", 3)
                };
                // Labels follow 64 × 2^code for codes 0–5, so code 4 gives 64 × 16 = 1024. Code 6
                // is not offered, and the seventh entry uses code 7.
                dsad0_mrCH_osr_[i] = new CbCollection()
                {
                    new CbEntry("64", 0),
                    new CbEntry("128", 1),
                    new CbEntry("256", 2),
                    new CbEntry("512", 3),
                    new CbEntry("1024", 4),
                    new CbEntry("2048", 5),
                    new CbEntry("OSR0", 7)
                };
                // Replaces the seventh entry (index 6) so its label names the channel: for i = 3
                // it reads "OSR3", still with code 7. For i = 0 the text is the same as before.
                dsad0_mrCH_osr_[i].collection_[6] = new CbEntry(string.Format("OSR{0}", i), 7);
                dsad1_mrCH_osr_[i] = new CbCollection()
                {
                    new CbEntry("64", 0),
                    new CbEntry("128", 1),
                    new CbEntry("256", 2),
                    new CbEntry("512", 3),
                    new CbEntry("1024", 4),
                    new CbEntry("2048", 5),
                    new CbEntry("OSR0", 7)
                };
                dsad1_mrCH_osr_[i].collection_[6] = new CbEntry(string.Format("OSR{0}", i), 7);
                // Code 0 is "2'sComplement" and code 1 is "StraightBinary", later bound to bit 2
                // of the channel's mode register.
                dsad0_mrCH_sdf_[i] = new CbCollection()
                {
                    new CbEntry("2'sComplement",0),
                    new CbEntry("StraightBinary", 1)
                };
                dsad1_mrCH_sdf_[i] = new CbCollection()
                {
                    new CbEntry("2'sComplement",0),
                    new CbEntry("StraightBinary",1)
                };
                // Each gain code is 16 plus log2 of the factor, so x8 is 16 + 3 = 19 and x128 is
                // 23. Every factor code therefore has bit 4 of the 5-bit field set, while Bypass
                // is 0.
                dsad0_crCH_gain_[i] = new CbCollection()
                {
                    new CbEntry("Bypass", 0),
                    new CbEntry("x1", 16),
                    new CbEntry("x2", 17),
                    new CbEntry("x4", 18),
                    new CbEntry("x8", 19),
                    new CbEntry("x16", 20),
                    new CbEntry("x32", 21),
                    new CbEntry("x64", 22),
                    new CbEntry("x128", 23)
                };
                dsad0_crCH_bufp_[i] = new CbCollection()
                {
                    new CbEntry("Bypass", 0),
                    new CbEntry("Enable", 1)
                };
                dsad0_crCH_bufn_[i] = new CbCollection()
                {
                    new CbEntry("Bypass", 0),
                    new CbEntry("Enable", 2)
                };
                dsad1_crCH_gain_[i] = new CbCollection()
                {
                    new CbEntry("Bypass", 0),
                    new CbEntry("x1", 16),
                    new CbEntry("x2", 17),
                    new CbEntry("x4", 18),
                    new CbEntry("x8", 19),
                    new CbEntry("x16", 20),
                    new CbEntry("x32", 21),
                    new CbEntry("x64", 22),
                    new CbEntry("x128", 23)
                };
                dsad1_crCH_bufp_[i] = new CbCollection()
                {
                    new CbEntry("Bypass", 0),
                    new CbEntry("Enable", 1)
                };
                dsad1_crCH_bufn_[i] = new CbCollection()
                {
                    new CbEntry("Bypass", 0),
                    new CbEntry("Enable", 2)
                };
                // The four codes 0–3 match the cases VRef handles, and UpdateVRef passes this
                // selection to VRef.
                afe_ds0CHisr_rsel_2_3_[i] = new CbCollection()
                {
                    new CbEntry("AVCC0/AVSS0", 0),
                    new CbEntry("REFOUT/AVSS0", 1),
                    new CbEntry("REF0P/REF0N", 2),
                    new CbEntry("REF1P/REF1N", 3)
                };
                // Single-bit companions to the two-bit reference field, bound later to bits 9
                // (rsel_1_) and 8 (rsel_0_).
                afe_ds0CHisr_rsel_1_[i] = new CbCollection()
                {
                    new CbEntry("Disable", 0),
                    new CbEntry("Enable", 1)
                };
                afe_ds0CHisr_rsel_0_[i] = new CbCollection()
                {
                    new CbEntry("Disable",0),
                    new CbEntry("Enable", 1)
                };
                afe_ds1CHisr_rsel_2_3_[i] = new CbCollection()
                {
                    new CbEntry("AVCC0/AVSS0", 0),
                    new CbEntry("REFOUT/AVSS0", 1),
                    new CbEntry("REF0P/REF0N", 2),
                    new CbEntry("REF1P/REF1N", 3)
                };
                afe_ds1CHisr_rsel_1_[i] = new CbCollection()
                {
                    new CbEntry("Disable", 0),
                    new CbEntry("Enable", 1)
                };
                afe_ds1CHisr_rsel_0_[i] = new CbCollection()
                {
                    new CbEntry("Disable",0),
                    new CbEntry("Enable", 1)
                };
                // Created inside the loop, like the collections, so they exist before the SetReg
                // calls that follow the loop.
                dsad0_osrCH_[i] = new RegVal<uint>(0, 32, 0x10000);
                dsad1_osrCH_[i] = new RegVal<uint>(0, 32, 0x10000);
                dsad0_gcrCH_[i] = new RegVal<uint>(0, 0, 0xFFFFFF);
                dsad1_gcrCH_[i] = new RegVal<uint>(0, 0, 0xFFFFFF);
                dsad0_ofcrCH_[i] = new RegVal<int>(0, -8388608, 8388607);
                dsad1_ofcrCH_[i] = new RegVal<int>(0, -8388608, 8388607);
                // Created for dsad0 only; the dsad1 group has no matching array.
                afe_ds0CHisr_tempsen[i] = new CbCollection()
                {
                    new CbEntry("Disable",0),
                    new CbEntry("Enable",1)
                };
            }

            // Each register gets the full uint range up to 0xFFFFFFFF and a 32-bit field at bit 0,
            // so every bit of the word can be set.
            afe_tc0r_ = new RegVal<uint>(0, 0, 0xFFFFFFFF);
            afe_tc0r_.SetReg(0xA1410, 32, 0, 32);
            afe_tc1r_ = new RegVal<uint>(0, 0, 0xFFFFFFFF);
            afe_tc1r_.SetReg(0xA1414, 32, 0, 32);
            afe_tc2r_ = new RegVal<uint>(0, 0, 0xFFFFFFFF);
            afe_tc2r_.SetReg(0xA1418, 32, 0, 32);
            // Input-select addresses step by 4. dsad0 channels use 0xA1420 to 0xA1434, and dsad1
            // continues straight after at 0xA1438 to 0xA144C, so dsad1 channel 0 sits 0x18 (six
            // registers) past dsad0 channel 0.
            afe_ds0CHisr_psel_[0].SetReg(0xA1420, 16, 0, 4);
            afe_ds0CHisr_psel_[1].SetReg(0xA1424, 16, 0, 4);
            afe_ds0CHisr_psel_[2].SetReg(0xA1428, 16, 0, 4);
            afe_ds0CHisr_psel_[3].SetReg(0xA142C, 16, 0, 4);
            afe_ds0CHisr_psel_[4].SetReg(0xA1430, 16, 0, 4);
            afe_ds0CHisr_psel_[5].SetReg(0xA1434, 16, 0, 4);
            afe_ds1CHisr_psel_[0].SetReg(0xA1438, 16, 0, 4);
            afe_ds1CHisr_psel_[1].SetReg(0xA143C, 16, 0, 4);
            afe_ds1CHisr_psel_[2].SetReg(0xA1440, 16, 0, 4);
            afe_ds1CHisr_psel_[3].SetReg(0xA1444, 16, 0, 4);
            afe_ds1CHisr_psel_[4].SetReg(0xA1448, 16, 0, 4);
            afe_ds1CHisr_psel_[5].SetReg(0xA144C, 16, 0, 4);
            // Bits 4–7 at the same addresses as psel's bits 0–3, so one register carries both
            // inputs of a channel.
            afe_ds0CHisr_nsel_[0].SetReg(0xA1420, 16, 4, 4);
            afe_ds0CHisr_nsel_[1].SetReg(0xA1424, 16, 4, 4);
            afe_ds0CHisr_nsel_[2].SetReg(0xA1428, 16, 4, 4);
            afe_ds0CHisr_nsel_[3].SetReg(0xA142C, 16, 4, 4);
            afe_ds0CHisr_nsel_[4].SetReg(0xA1430, 16, 4, 4);
            afe_ds0CHisr_nsel_[5].SetReg(0xA1434, 16, 4, 4);
            afe_ds1CHisr_nsel_[0].SetReg(0xA1438, 16, 4, 4);
            afe_ds1CHisr_nsel_[1].SetReg(0xA143C, 16, 4, 4);
            afe_ds1CHisr_nsel_[2].SetReg(0xA1440, 16, 4, 4);
            afe_ds1CHisr_nsel_[3].SetReg(0xA1444, 16, 4, 4);
            afe_ds1CHisr_nsel_[4].SetReg(0xA1448, 16, 4, 4);
            afe_ds1CHisr_nsel_[5].SetReg(0xA144C, 16, 4, 4);
            // With rsel_1_ at bit 9, rsel_0_ at bit 8 and tempsen at bit 15, the per-channel
            // input-select register uses bits 0–11 and 15.
            afe_ds0CHisr_rsel_2_3_[0].SetReg(0xA1420, 16, 10, 2);
            afe_ds0CHisr_rsel_2_3_[1].SetReg(0xA1424, 16, 10, 2);
            afe_ds0CHisr_rsel_2_3_[2].SetReg(0xA1428, 16, 10, 2);
            afe_ds0CHisr_rsel_2_3_[3].SetReg(0xA142C, 16, 10, 2);
            afe_ds0CHisr_rsel_2_3_[4].SetReg(0xA1430, 16, 10, 2);
            afe_ds0CHisr_rsel_2_3_[5].SetReg(0xA1434, 16, 10, 2);
            afe_ds0CHisr_rsel_1_[0].SetReg(0xA1420, 16, 9);
            afe_ds0CHisr_rsel_1_[1].SetReg(0xA1424, 16, 9);
            afe_ds0CHisr_rsel_1_[2].SetReg(0xA1428, 16, 9);
            afe_ds0CHisr_rsel_1_[3].SetReg(0xA142C, 16, 9);
            afe_ds0CHisr_rsel_1_[4].SetReg(0xA1430, 16, 9);
            afe_ds0CHisr_rsel_1_[5].SetReg(0xA1434, 16, 9);
            afe_ds0CHisr_rsel_0_[0].SetReg(0xA1420, 16, 8);
            afe_ds0CHisr_rsel_0_[1].SetReg(0xA1424, 16, 8);
            afe_ds0CHisr_rsel_0_[2].SetReg(0xA1428, 16, 8);
            afe_ds0CHisr_rsel_0_[3].SetReg(0xA142C, 16, 8);
            afe_ds0CHisr_rsel_0_[4].SetReg(0xA1430, 16, 8);
            afe_ds0CHisr_rsel_0_[5].SetReg(0xA1434, 16, 8);
            // Bit 15 of each dsad0 channel's input-select register; dsad1 channels get no such
            // binding.
            afe_ds0CHisr_tempsen[0].SetReg(0xA1420, 16, 15);
            afe_ds0CHisr_tempsen[1].SetReg(0xA1424, 16, 15);
            afe_ds0CHisr_tempsen[2].SetReg(0xA1428, 16, 15);
            afe_ds0CHisr_tempsen[3].SetReg(0xA142C, 16, 15);
            afe_ds0CHisr_tempsen[4].SetReg(0xA1430, 16, 15);
            afe_ds0CHisr_tempsen[5].SetReg(0xA1434, 16, 15);
            afe_ds1CHisr_rsel_2_3_[0].SetReg(0xA1438, 16, 10, 2);
            afe_ds1CHisr_rsel_2_3_[1].SetReg(0xA143C, 16, 10, 2);
            afe_ds1CHisr_rsel_2_3_[2].SetReg(0xA1440, 16, 10, 2);
            afe_ds1CHisr_rsel_2_3_[3].SetReg(0xA1444, 16, 10, 2);
            afe_ds1CHisr_rsel_2_3_[4].SetReg(0xA1448, 16, 10, 2);
            afe_ds1CHisr_rsel_2_3_[5].SetReg(0xA144C, 16, 10, 2);
            afe_ds1CHisr_rsel_1_[0].SetReg(0xA1438, 16, 9);
            afe_ds1CHisr_rsel_1_[1].SetReg(0xA143C, 16, 9);
            afe_ds1CHisr_rsel_1_[2].SetReg(0xA1440, 16, 9);
            afe_ds1CHisr_rsel_1_[3].SetReg(0xA1444, 16, 9);
            afe_ds1CHisr_rsel_1_[4].SetReg(0xA1448, 16, 9);
            afe_ds1CHisr_rsel_1_[5].SetReg(0xA144C, 16, 9);
            afe_ds1CHisr_rsel_0_[0].SetReg(0xA1438, 16, 8);
            afe_ds1CHisr_rsel_0_[1].SetReg(0xA143C, 16, 8);
            afe_ds1CHisr_rsel_0_[2].SetReg(0xA1440, 16, 8);
            afe_ds1CHisr_rsel_0_[3].SetReg(0xA1444, 16, 8);
            afe_ds1CHisr_rsel_0_[4].SetReg(0xA1448, 16, 8);
            afe_ds1CHisr_rsel_0_[5].SetReg(0xA144C, 16, 8);
            // Mode registers follow the 0x200 group offset: dsad0 channel 2 is at 0xA1028 and
            // dsad1 channel 2 at 0xA1228. avdn's bits 18–19 lie directly above avmd's bits 16–17.
            dsad0_mrCH_avdn_[0].SetReg(0xA1020, 32, 18, 2);
            dsad0_mrCH_avdn_[1].SetReg(0xA1024, 32, 18, 2);
            dsad0_mrCH_avdn_[2].SetReg(0xA1028, 32, 18, 2);
            dsad0_mrCH_avdn_[3].SetReg(0xA102C, 32, 18, 2);
            dsad0_mrCH_avdn_[4].SetReg(0xA1030, 32, 18, 2);
            dsad0_mrCH_avdn_[5].SetReg(0xA1034, 32, 18, 2);
            dsad1_mrCH_avdn_[0].SetReg(0xA1220, 32, 18, 2);
            dsad1_mrCH_avdn_[1].SetReg(0xA1224, 32, 18, 2);
            dsad1_mrCH_avdn_[2].SetReg(0xA1228, 32, 18, 2);
            dsad1_mrCH_avdn_[3].SetReg(0xA122C, 32, 18, 2);
            dsad1_mrCH_avdn_[4].SetReg(0xA1230, 32, 18, 2);
            dsad1_mrCH_avdn_[5].SetReg(0xA1234, 32, 18, 2);
            dsad0_mrCH_avmd_[0].SetReg(0xA1020, 32, 16, 2);
            dsad0_mrCH_avmd_[1].SetReg(0xA1024, 32, 16, 2);
            dsad0_mrCH_avmd_[2].SetReg(0xA1028, 32, 16, 2);
            dsad0_mrCH_avmd_[3].SetReg(0xA102C, 32, 16, 2);
            dsad0_mrCH_avmd_[4].SetReg(0xA1030, 32, 16, 2);
            dsad0_mrCH_avmd_[5].SetReg(0xA1034, 32, 16, 2);
            dsad1_mrCH_avmd_[0].SetReg(0xA1220, 32, 16, 2);
            dsad1_mrCH_avmd_[1].SetReg(0xA1224, 32, 16, 2);
            dsad1_mrCH_avmd_[2].SetReg(0xA1228, 32, 16, 2);
            dsad1_mrCH_avmd_[3].SetReg(0xA122C, 32, 16, 2);
            dsad1_mrCH_avmd_[4].SetReg(0xA1230, 32, 16, 2);
            dsad1_mrCH_avmd_[5].SetReg(0xA1234, 32, 16, 2);
            // Three bits at 4–6 hold codes 0–7, which covers code 7 for the per-channel OSR entry.
            dsad0_mrCH_osr_[0].SetReg(0xA1020, 32, 4, 3);
            dsad0_mrCH_osr_[1].SetReg(0xA1024, 32, 4, 3);
            dsad0_mrCH_osr_[2].SetReg(0xA1028, 32, 4, 3);
            dsad0_mrCH_osr_[3].SetReg(0xA102C, 32, 4, 3);
            dsad0_mrCH_osr_[4].SetReg(0xA1030, 32, 4, 3);
            dsad0_mrCH_osr_[5].SetReg(0xA1034, 32, 4, 3);
            dsad1_mrCH_osr_[0].SetReg(0xA1220, 32, 4, 3);
            dsad1_mrCH_osr_[1].SetReg(0xA1224, 32, 4, 3);
            dsad1_mrCH_osr_[2].SetReg(0xA1228, 32, 4, 3);
            dsad1_mrCH_osr_[3].SetReg(0xA122C, 32, 4, 3);
            dsad1_mrCH_osr_[4].SetReg(0xA1230, 32, 4, 3);
            dsad1_mrCH_osr_[5].SetReg(0xA1234, 32, 4, 3);
            // Width defaults to 1, so only bit 2 changes with this setting.
            dsad0_mrCH_sdf_[0].SetReg(0xA1020, 32, 2);
            dsad0_mrCH_sdf_[1].SetReg(0xA1024, 32, 2);
            dsad0_mrCH_sdf_[2].SetReg(0xA1028, 32, 2);
            dsad0_mrCH_sdf_[3].SetReg(0xA102C, 32, 2);
            dsad0_mrCH_sdf_[4].SetReg(0xA1030, 32, 2);
            dsad0_mrCH_sdf_[5].SetReg(0xA1034, 32, 2);
            dsad1_mrCH_sdf_[0].SetReg(0xA1220, 32, 2);
            dsad1_mrCH_sdf_[1].SetReg(0xA1224, 32, 2);
            dsad1_mrCH_sdf_[2].SetReg(0xA1228, 32, 2);
            dsad1_mrCH_sdf_[3].SetReg(0xA122C, 32, 2);
            dsad1_mrCH_sdf_[4].SetReg(0xA1230, 32, 2);
            dsad1_mrCH_sdf_[5].SetReg(0xA1234, 32, 2);
            // Example: choosing x4 places code 18 (binary 10010) in bits 16–20 of 0xA1040 + 4*i.
            dsad0_crCH_gain_[0].SetReg(0xA1040, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_gain_[1].SetReg(0xA1044, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_gain_[2].SetReg(0xA1048, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_gain_[3].SetReg(0xA104C, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_gain_[4].SetReg(0xA1050, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_gain_[5].SetReg(0xA1054, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufp_[0].SetReg(0xA1040, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufp_[1].SetReg(0xA1044, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufp_[2].SetReg(0xA1048, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufp_[3].SetReg(0xA104C, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufp_[4].SetReg(0xA1050, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufp_[5].SetReg(0xA1054, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufn_[0].SetReg(0xA1040, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufn_[1].SetReg(0xA1044, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufn_[2].SetReg(0xA1048, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufn_[3].SetReg(0xA104C, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufn_[4].SetReg(0xA1050, 32, 16, 5, RegBits.RegType.gain);
            dsad0_crCH_bufn_[5].SetReg(0xA1054, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_gain_[0].SetReg(0xA1240, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_gain_[1].SetReg(0xA1244, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_gain_[2].SetReg(0xA1248, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_gain_[3].SetReg(0xA124C, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_gain_[4].SetReg(0xA1250, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_gain_[5].SetReg(0xA1254, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufp_[0].SetReg(0xA1240, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufp_[1].SetReg(0xA1244, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufp_[2].SetReg(0xA1248, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufp_[3].SetReg(0xA124C, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufp_[4].SetReg(0xA1250, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufp_[5].SetReg(0xA1254, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufn_[0].SetReg(0xA1240, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufn_[1].SetReg(0xA1244, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufn_[2].SetReg(0xA1248, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufn_[3].SetReg(0xA124C, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufn_[4].SetReg(0xA1250, 32, 16, 5, RegBits.RegType.gain);
            dsad1_crCH_bufn_[5].SetReg(0xA1254, 32, 16, 5, RegBits.RegType.gain);
            // Whole 32-bit registers at 0xA10C0 + 4*i; the dsad1 copies start at 0xA12C0, 0x200
            // higher.
            dsad0_osrCH_[0].SetReg(0xA10C0, 32, 0, 32);
            dsad0_osrCH_[1].SetReg(0xA10C4, 32, 0, 32);
            dsad0_osrCH_[2].SetReg(0xA10C8, 32, 0, 32);
            dsad0_osrCH_[3].SetReg(0xA10CC, 32, 0, 32);
            dsad0_osrCH_[4].SetReg(0xA10D0, 32, 0, 32);
            dsad0_osrCH_[5].SetReg(0xA10D4, 32, 0, 32);
            dsad1_osrCH_[0].SetReg(0xA12C0, 32, 0, 32);
            dsad1_osrCH_[1].SetReg(0xA12C4, 32, 0, 32);
            dsad1_osrCH_[2].SetReg(0xA12C8, 32, 0, 32);
            dsad1_osrCH_[3].SetReg(0xA12CC, 32, 0, 32);
            dsad1_osrCH_[4].SetReg(0xA12D0, 32, 0, 32);
            dsad1_osrCH_[5].SetReg(0xA12D4, 32, 0, 32);
            // dsad0_gcrCH_ uses 0xA1120 + 4*i, dsad0_ofcrCH_ uses 0xA1140 + 4*i, and the dsad1
            // arrays sit 0x200 higher in each case.
            dsad0_gcrCH_[0].SetReg(0xA1120, 32, 0, 32);
            dsad0_gcrCH_[1].SetReg(0xA1124, 32, 0, 32);
            dsad0_gcrCH_[2].SetReg(0xA1128, 32, 0, 32);
            dsad0_gcrCH_[3].SetReg(0xA112C, 32, 0, 32);
            dsad0_gcrCH_[4].SetReg(0xA1130, 32, 0, 32);
            dsad0_gcrCH_[5].SetReg(0xA1134, 32, 0, 32);
            dsad1_gcrCH_[0].SetReg(0xA1320, 32, 0, 32);
            dsad1_gcrCH_[1].SetReg(0xA1324, 32, 0, 32);
            dsad1_gcrCH_[2].SetReg(0xA1328, 32, 0, 32);
            dsad1_gcrCH_[3].SetReg(0xA132C, 32, 0, 32);
            dsad1_gcrCH_[4].SetReg(0xA1330, 32, 0, 32);
            dsad1_gcrCH_[5].SetReg(0xA1334, 32, 0, 32);
            dsad0_ofcrCH_[0].SetReg(0xA1140, 32, 0, 32);
            dsad0_ofcrCH_[1].SetReg(0xA1144, 32, 0, 32);
            dsad0_ofcrCH_[2].SetReg(0xA1148, 32, 0, 32);
            dsad0_ofcrCH_[3].SetReg(0xA114C, 32, 0, 32);
            dsad0_ofcrCH_[4].SetReg(0xA1150, 32, 0, 32);
            dsad0_ofcrCH_[5].SetReg(0xA1154, 32, 0, 32);
            dsad1_ofcrCH_[0].SetReg(0xA1340, 32, 0, 32);
            dsad1_ofcrCH_[1].SetReg(0xA1344, 32, 0, 32);
            dsad1_ofcrCH_[2].SetReg(0xA1348, 32, 0, 32);
            dsad1_ofcrCH_[3].SetReg(0xA134C, 32, 0, 32);
            dsad1_ofcrCH_[4].SetReg(0xA1350, 32, 0, 32);
            dsad1_ofcrCH_[5].SetReg(0xA1354, 32, 0, 32);
            // The 0x3F upper bound fits the 6-bit field at bits 8–13 given here; dsad1 uses the
            // same bits at 0xA1208.
            dsad0_mr_chen_ = new RegVal<uint>(0, 0, 0x3F);
            dsad0_mr_chen_.SetReg(0xA1008, 32, 8, 6);
            dsad1_mr_chen_ = new RegVal<uint>(0, 0, 0x3F);
            dsad1_mr_chen_.SetReg(0xA1208, 32, 8, 6);
            dsad0_dsad1_mr_syncst_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            // Field width 1 at bit 2, marked RegBits.RegType.sync, with 0xA1208 passed as a second
            // address next to 0xA1008. This ties one selection to the mode registers of both
            // groups.
            dsad0_dsad1_mr_syncst_.SetReg(0xA1008, 32, 2, 1, RegBits.RegType.sync, 0xA1208);
            afe_opcr_vrefen_ = new CbCollection()
            {
                new CbEntry("Disable",0),
                new CbEntry("Enable", 1)
            };
            // Bit 1 of 0xA1400; VRef checks whether this selection is 1.
            afe_opcr_vrefen_.SetReg(0xA1400, 16, 1);
            afe_opcr_vbiasen_ = new CbCollection()
            {
                new CbEntry("Disable",0),
                new CbEntry("Enable", 1)
            };
            // Bit 2 of 0xA1400, separate from the twelve bits at 0xA140C built next.
            afe_opcr_vbiasen_.SetReg(0xA1400, 16, 2);
            afe_vbosr_vbiasen0_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            // Each afe_vbosr_vbiasenN_ below binds to bit N of 0xA140C, ending with N = 11.
            afe_vbosr_vbiasen0_.SetReg(0xA140C, 16, 0);
            afe_vbosr_vbiasen1_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen1_.SetReg(0xA140C, 16, 1);
            afe_vbosr_vbiasen2_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen2_.SetReg(0xA140C, 16, 2);
            afe_vbosr_vbiasen3_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen3_.SetReg(0xA140C, 16, 3);
            afe_vbosr_vbiasen4_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen4_.SetReg(0xA140C, 16, 4);
            afe_vbosr_vbiasen5_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen5_.SetReg(0xA140C, 16, 5);
            afe_vbosr_vbiasen6_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen6_.SetReg(0xA140C, 16, 6);
            afe_vbosr_vbiasen7_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen7_.SetReg(0xA140C, 16, 7);
            afe_vbosr_vbiasen8_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen8_.SetReg(0xA140C, 16, 8);
            afe_vbosr_vbiasen9_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen9_.SetReg(0xA140C, 16, 9);
            afe_vbosr_vbiasen10_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen10_.SetReg(0xA140C, 16, 10);
            afe_vbosr_vbiasen11_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            afe_vbosr_vbiasen11_.SetReg(0xA140C, 16, 11);
            afe_opcr_iexcen_ = new CbCollection()
            {
                new CbEntry("Disable",0),
                new CbEntry("Enable", 1)
            };
            // Bit 3 of 0xA1400. With temps, vrefen, vbiasen and the two enables, bits 0–5 of that
            // address are all bound.
            afe_opcr_iexcen_.SetReg(0xA1400, 16, 3);
            afe_exccr_mode_ = new CbCollection() {
                new CbEntry("2ch",0),
                new CbEntry("4ch",1)
            };
            // Bit 4 of 0xA1450, above the current field in bits 0–2.
            afe_exccr_mode_.SetReg(0xA1450, 8, 4);
            // Codes run 0–5; the 3-bit field could hold 0–7, but codes 6 and 7 are not offered.
            afe_exccr_current_ = new CbCollection()
            {
                new CbEntry("50", 0),
                new CbEntry("100", 1),
                new CbEntry("250", 2),
                new CbEntry("500", 3),
                new CbEntry("750", 4),
                new CbEntry("1000", 5)
            };
            afe_exccr_current_.SetReg(0xA1450, 8, 0, 3);
            afe_excosr_iexc0sel_ = new CbCollection()
            {
                new CbEntry("AIN0", 0),
                new CbEntry("AIN1", 1),
                new CbEntry("AIN2", 2),
                new CbEntry("AIN3", 3),
                new CbEntry("AIN4", 4),
                new CbEntry("AIN5", 5),
                new CbEntry("AIN6", 6),
                new CbEntry("AIN7", 7),
                new CbEntry("AIN8", 8),
                new CbEntry("AIN9", 9),
                new CbEntry("AIN10", 10),
                new CbEntry("AIN11", 11),
                new CbEntry("Open", 15)
            };
            // iexcN selects use bits 4N to 4N+3 of 0xA1454, for example bits 12–15 for iexc3sel_
            // below.
            afe_excosr_iexc0sel_.SetReg(0xA1454, 16, 0, 4);
            afe_excosr_iexc1sel_ = new CbCollection()
            {
                new CbEntry("AIN0", 0),
                new CbEntry("AIN1", 1),
                new CbEntry("AIN2", 2),
                new CbEntry("AIN3", 3),
                new CbEntry("AIN4", 4),
                new CbEntry("AIN5", 5),
                new CbEntry("AIN6", 6),
                new CbEntry("AIN7", 7),
                new CbEntry("AIN8", 8),
                new CbEntry("AIN9", 9),
                new CbEntry("AIN10", 10),
                new CbEntry("AIN11", 11),
                new CbEntry("Open", 15)
            };
            afe_excosr_iexc1sel_.SetReg(0xA1454, 16, 4, 4);
            afe_excosr_iexc2sel_ = new CbCollection()
            {
                new CbEntry("AIN0", 0),
                new CbEntry("AIN1", 1),
                new CbEntry("AIN2", 2),
                new CbEntry("AIN3", 3),
                new CbEntry("AIN4", 4),
                new CbEntry("AIN5", 5),
                new CbEntry("AIN6", 6),
                new CbEntry("AIN7", 7),
                new CbEntry("AIN8", 8),
                new CbEntry("AIN9", 9),
                new CbEntry("AIN10", 10),
                new CbEntry("AIN11", 11),
                new CbEntry("Open", 15)
            };
            afe_excosr_iexc2sel_.SetReg(0xA1454, 16, 8, 4);
            afe_excosr_iexc3sel_ = new CbCollection()
            {
                new CbEntry("AIN0", 0),
                new CbEntry("AIN1", 1),
                new CbEntry("AIN2", 2),
                new CbEntry("AIN3", 3),
                new CbEntry("AIN4", 4),
                new CbEntry("AIN5", 5),
                new CbEntry("AIN6", 6),
                new CbEntry("AIN7", 7),
                new CbEntry("AIN8", 8),
                new CbEntry("AIN9", 9),
                new CbEntry("AIN10", 10),
                new CbEntry("AIN11", 11),
                new CbEntry("Open", 15)
            };
            afe_excosr_iexc3sel_.SetReg(0xA1454, 16, 12, 4);
            afe_lswc_lswen_ = new CbCollection()
            {
                new CbEntry("Disable", 0),
                new CbEntry("Enable", 1)
            };
            // Bit 0 of 0xA141C, with 8 as the second argument like the fields at 0xA1450.
            afe_lswc_lswen_.SetReg(0xA141C, 8, 0);
            // Code 0 is labeled "3.6V<=AVCC0" and code 1 "2.7V<=AVCC0".
            afe_opcr_dsadlvm_ = new CbCollection()
            {
                new CbEntry("3.6V<=AVCC0", 0),
                new CbEntry("2.7V<=AVCC0", 1)
            };
            // Bit 15, the highest bit bound at 0xA1400.
            afe_opcr_dsadlvm_.SetReg(0xA1400, 16, 15);
            // Runs after all bindings. pclkb_ is the only double field the constructor gives a
            // non-zero value; the others stay 0.0.
            pclkb_ = 32.0;
        }

        /// <summary>
        /// Has no logic of its own and simply runs the handlers stored in UpdateFuncs.
        /// </summary>
        public void Update()
        {
            // Throws NullReferenceException if no handler has been assigned.
            UpdateFuncs();
        }

        /// <summary>
        /// Recomputes the reference voltage of all twelve channels from their settings.
        /// </summary>
        public void UpdateVRef()
        {
            // VRef reads avcc0_, the four reference-pin fields and the vrefen selection, so those
            // should be set before this runs. Both groups are handled in the same pass because
            // they share index i.
            for (int i = 0; i < 6; i++)
            {
                // The current value is passed as the fallback, so a selection outside 0–3 leaves
                // the channel's vref unchanged. Example: selection 2 with ref0p_ = 2.5 and ref0n_
                // = 0 stores 2.5.
                dsad0CH_vref[i] = VRef(afe_ds0CHisr_rsel_2_3_[i].sel_, dsad0CH_vref[i]);
                dsad1CH_vref[i] = VRef(afe_ds1CHisr_rsel_2_3_[i].sel_, dsad1CH_vref[i]);
            }
        }

        /// <summary>
        /// The reference voltage a reference-select field gives: 0 uses AVCC0, 1 uses 2.5 V when
        /// the internal reference is enabled (0 otherwise), 2 and 3 use the REF0 and REF1 pin
        /// differences. For example, REF1P 3.0 and REF1N 0.5 give 2.5. Any other value keeps vref.
        /// </summary>
        double VRef(int rsel, double vref)
        {
            // The default case is reached only when rsel lies outside 0–3.
            switch (rsel)
            {
                case 0:
                    return avcc0_;
                case 1:
                    // The 2.5 is fixed here rather than read from a field. Any vrefen selection
                    // other than 1 gives 0, not the previous vref.
                    return (afe_opcr_vrefen_.sel_ == 1) ? 2.5 : 0;
                case 2:
                    // The difference is returned as is, so zero or negative results pass straight
                    // through to the vref arrays.
                    return ref0p_ - ref0n_;
                case 3:
                    return ref1p_ - ref1n_;
                default:
                    return vref;
            }
        }
    }
}
