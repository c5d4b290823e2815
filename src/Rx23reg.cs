/*
 * Keeps an in-memory copy of the AFE, DSAD0 and DSAD1 register values, with six channels per
 * converter, and moves that copy between a RegParam of selection collections, an INI file and a
 * set of query methods. SetReg pulls the collections' selections into register bits, and SetParam
 * pushes register contents back out to the collections. Save writes every register as a hex string
 * and every voltage as text, and Load reads the same keys back. The query methods decode fields of
 * the per-channel mode and control registers into a format bit, a gain, an averaging count and an
 * oversampling ratio, and they report converter, channel and temperature-sensor states. The
 * constructor must run before any of these, because it allocates every per-channel register
 * object, assigns addresses and loads reset values.
 */
using System;

namespace BELNONIA
{
    public class Rx23reg
    {
        public const uint DSAD_MAX = 2;     // converters DSAD0, DSAD1
        public const uint MAX_CH_NO = 6;    // channels per converter
        public Reg16 afe_opcr = new Reg16();
        public Reg16 afe_vbosr = new Reg16();
        public Reg32 afe_tc0r = new Reg32();
        public Reg32 afe_tc1r = new Reg32();
        public Reg32 afe_tc2r = new Reg32();
        public Reg8  afe_lswc = new Reg8();
        public Reg16[] afe_ds0CHisr = new Reg16[MAX_CH_NO];
        public Reg16[] afe_ds1CHisr = new Reg16[MAX_CH_NO];
        public Reg8 afe_exccr = new Reg8();
        public Reg16 afe_excosr = new Reg16();
        public Reg32 dsad0_ccr = new Reg32();
        public Reg32 dsad1_ccr = new Reg32();
        public Reg32 dsad0_mr = new Reg32();
        public Reg32 dsad1_mr = new Reg32();
        public Reg32[] dsad0_mrCH = new Reg32[MAX_CH_NO];
        public Reg32[] dsad1_mrCH = new Reg32[MAX_CH_NO];
        public UInt32[] dsad0_mrCH_val = new UInt32[MAX_CH_NO];
        public UInt32[] dsad1_mrCH_val = new UInt32[MAX_CH_NO];
        public Reg32[] dsad0_crCH = new Reg32[MAX_CH_NO];
        public Reg32[] dsad1_crCH = new Reg32[MAX_CH_NO];
        public Reg32[] dsad0_osrCH = new Reg32[MAX_CH_NO];
        public Reg32[] dsad1_osrCH = new Reg32[MAX_CH_NO];
        public UInt32[] dsad0_osrCH_val = new UInt32[MAX_CH_NO];
        public UInt32[] dsad1_osrCH_val = new UInt32[MAX_CH_NO];

        public Reg32[] dsad0_gcrCH = new Reg32[MAX_CH_NO];
        public Reg32[] dsad1_gcrCH = new Reg32[MAX_CH_NO];
        public UInt32[] dsad0_gcrCH_val = new UInt32[MAX_CH_NO];
        public UInt32[] dsad1_gcrCH_val = new UInt32[MAX_CH_NO];
        public Reg32[] dsad0_ofcrCH = new Reg32[MAX_CH_NO];
        public Reg32[] dsad1_ofcrCH = new Reg32[MAX_CH_NO];

        public UInt32[] dsad0_ofcrCH_val = new UInt32[MAX_CH_NO];
        public UInt32[] dsad1_ofcrCH_val = new UInt32[MAX_CH_NO];

        /// <summary>
        /// Cached option value that IsEnableDSAD tests bits 4 and 5 of. It is separate from
        /// afe_opcr.Val, so it only reflects whatever was last stored into this field.
        /// </summary>
        public UInt32 afe_opcr_val;

        /// <summary>
        /// Per-channel flags for the GCR and OFCR registers of both converters.
        /// DSAD0and1_GCRmOFCRm_AllUncheck clears all four arrays together.
        /// </summary>
        public bool[] dsad0_gcrCH_we = new bool[MAX_CH_NO];
        public bool[] dsad1_gcrCH_we = new bool[MAX_CH_NO];
        public bool[] dsad0_ofcrCH_we = new bool[MAX_CH_NO];
        public bool[] dsad1_ofcrCH_we = new bool[MAX_CH_NO];

        /// <summary>
        /// Cached mode-register values that IsEnableCh tests channel bits 8 to 13 of, instead of
        /// dsad0_mr.Val and dsad1_mr.Val.
        /// </summary>
        public UInt32 dsad0_mr_val;
        public UInt32 dsad1_mr_val;

        /// <summary>
        /// Reference and supply voltages as plain doubles. SetReg overwrites them from RegParam,
        /// SetParam copies them back, and Save and Load keep them under the VOLTAGE section.
        /// </summary>
        public double voltage_avcc0 = 5.0;
        public double voltage_ref0p = 2.5;
        public double voltage_ref0n = 0.0;
        public double voltage_ref1p = 2.5;
        public double voltage_ref1n = 0.0;

        /// <summary>
        /// The instance given to the constructor. Only GetVRef reads it; SetReg and SetParam work
        /// on the RegParam passed to each call, which may be a different object.
        /// </summary>
        RegParam regParam;

        /// <summary>
        /// Every array element must be allocated here before SetReg, SetParam or Load touch it,
        /// because new Reg16[MAX_CH_NO] and new Reg32[MAX_CH_NO] start out as null.
        /// </summary>
        public Rx23reg(RegParam regParam)
        {
            int i;
            for (i = 0; i < MAX_CH_NO; i++)
            {
                afe_ds0CHisr[i] = new Reg16();
                afe_ds1CHisr[i] = new Reg16();
                dsad0_mrCH[i] = new Reg32();
                dsad1_mrCH[i] = new Reg32();
                dsad0_crCH[i] = new Reg32();
                dsad1_crCH[i] = new Reg32();
                dsad0_osrCH[i] = new Reg32();
                dsad1_osrCH[i] = new Reg32();

                dsad0_gcrCH[i] = new Reg32();
                dsad1_gcrCH[i] = new Reg32();
                dsad0_ofcrCH[i] = new Reg32();
                dsad1_ofcrCH[i] = new Reg32();
            }

            // Kept so that GetVRef can read the per-channel reference voltages later.
            this.regParam = regParam;

            dsad0_mr.Addr = 0xA1008;
            dsad1_mr.Addr = 0xA1208;

            // Per-channel registers sit 4 bytes apart, and each DSAD1 register is 0x200 above its
            // DSAD0 counterpart. For example, CR0 is 0xA1040 for DSAD0 and 0xA1240 for DSAD1, and
            // OSR5 is 0xA10D4 against 0xA12D4.
            dsad0_crCH[0].Addr = 0xA1040;
            dsad0_crCH[1].Addr = 0xA1044;
            dsad0_crCH[2].Addr = 0xA1048;
            dsad0_crCH[3].Addr = 0xA104C;
            dsad0_crCH[4].Addr = 0xA1050;
            dsad0_crCH[5].Addr = 0xA1054;

            dsad1_crCH[0].Addr = 0xA1240;
            dsad1_crCH[1].Addr = 0xA1244;
            dsad1_crCH[2].Addr = 0xA1248;
            dsad1_crCH[3].Addr = 0xA124C;
            dsad1_crCH[4].Addr = 0xA1250;
            dsad1_crCH[5].Addr = 0xA1254;

            dsad0_osrCH[0].Addr = 0xA10C0;
            dsad0_osrCH[1].Addr = 0xA10C4;
            dsad0_osrCH[2].Addr = 0xA10C8;
            dsad0_osrCH[3].Addr = 0xA10CC;
            dsad0_osrCH[4].Addr = 0xA10D0;
            dsad0_osrCH[5].Addr = 0xA10D4;

            dsad1_osrCH[0].Addr = 0xA12C0;
            dsad1_osrCH[1].Addr = 0xA12C4;
            dsad1_osrCH[2].Addr = 0xA12C8;
            dsad1_osrCH[3].Addr = 0xA12CC;
            dsad1_osrCH[4].Addr = 0xA12D0;
            dsad1_osrCH[5].Addr = 0xA12D4;

            dsad0_gcrCH[0].Addr = 0xA1120;
            dsad0_gcrCH[1].Addr = 0xA1124;
            dsad0_gcrCH[2].Addr = 0xA1128;
            dsad0_gcrCH[3].Addr = 0xA112C;
            dsad0_gcrCH[4].Addr = 0xA1130;
            dsad0_gcrCH[5].Addr = 0xA1134;

            dsad1_gcrCH[0].Addr = 0xA1320;
            dsad1_gcrCH[1].Addr = 0xA1324;
            dsad1_gcrCH[2].Addr = 0xA1328;
            dsad1_gcrCH[3].Addr = 0xA132C;
            dsad1_gcrCH[4].Addr = 0xA1330;
            dsad1_gcrCH[5].Addr = 0xA1334;

            dsad0_ofcrCH[0].Addr = 0xA1140;
            dsad0_ofcrCH[1].Addr = 0xA1144;
            dsad0_ofcrCH[2].Addr = 0xA1148;
            dsad0_ofcrCH[3].Addr = 0xA114C;
            dsad0_ofcrCH[4].Addr = 0xA1150;
            dsad0_ofcrCH[5].Addr = 0xA1154;

            dsad1_ofcrCH[0].Addr = 0xA1340;
            dsad1_ofcrCH[1].Addr = 0xA1344;
            dsad1_ofcrCH[2].Addr = 0xA1348;
            dsad1_ofcrCH[3].Addr = 0xA134C;
            dsad1_ofcrCH[4].Addr = 0xA1350;
            dsad1_ofcrCH[5].Addr = 0xA1354;

            afe_tc0r.Addr = 0xA1410;
            afe_tc1r.Addr = 0xA1414;
            afe_tc2r.Addr = 0xA1418;


            // Reset values follow, so the query methods give defined answers before any SetReg or
            // Load.
            afe_opcr.Val = 0;
            afe_vbosr.Val = 0;
            afe_tc0r.Val = 0;
            afe_tc1r.Val = 0;
            afe_tc2r.Val = 0;
            afe_lswc.Val = 0;
            for (i=0;i<MAX_CH_NO;i++)
            {
                // With 0xFF, bit 15 is clear, so TempsFlag returns false for every channel right
                // after construction.
                afe_ds0CHisr[i].Val = 0xFF;
                afe_ds1CHisr[i].Val = 0xFF;
                // Tracing 0x20 through the decoders gives these results. Bits 4 to 6 hold 2, so
                // GetOverSamplingRatioSub returns 64 << 2 = 256. Bits 16 and 17 are 0, so
                // GetAvgNumSub returns 1. Bit 2 is 0, so GetFmt returns 0.
                dsad0_mrCH[i].Val = 0x20;
                dsad1_mrCH[i].Val = 0x20;
                // Bits 16 to 20 of 0x01 are 0, so GetGain passes 0 to ToGain and gets 1.
                dsad0_crCH[i].Val = 0x01;       // Gain
                dsad1_crCH[i].Val = 0x01;       // Gain
                dsad0_osrCH[i].Val = 0;
                dsad1_osrCH[i].Val = 0;

                dsad0_gcrCH[i].Val = 0;
                dsad1_gcrCH[i].Val = 0;
                dsad0_ofcrCH[i].Val = 0;
                dsad1_ofcrCH[i].Val = 0;
            }
            afe_exccr.Val = 0;
            afe_excosr.Val = 0xFFFF;
            dsad0_ccr.Val = 0x07;
            dsad1_ccr.Val = 0x07;
            dsad0_mr.Val = 0;
            dsad1_mr.Val = 0;
            // These repeat the field initializers, so a fresh object starts with avcc0 at 5.0,
            // both positive references at 2.5 and both negative references at 0.0.
            voltage_avcc0 = 5.0;
            voltage_ref0p = 2.5;
            voltage_ref0n = 0.0;
            voltage_ref1p = 2.5;
            voltage_ref1n = 0.0;

        }

        /// <summary>
        /// Controls-to-registers direction. Several collections target one register object, so that
        /// register's value is built up by the sequence of calls on it. Reordering calls on the
        /// same register matters only if their bit fields overlap.
        /// </summary>
        public void SetReg(RegParam r)
        {
            afe_opcr.SetReg(r.afe_opcr_dsadlvm_);
            afe_opcr.SetReg(r.afe_opcr_iexcen_);
            afe_opcr.SetReg(r.afe_opcr_vbiasen_);
            afe_opcr.SetReg(r.afe_opcr_vrefen_);
            afe_opcr.SetReg(r.afe_opcr_dsad0_en_);
            afe_opcr.SetReg(r.afe_opcr_dsad1_en_);
            afe_opcr.SetReg(r.afe_opcr_temps_en_);

            afe_vbosr.SetReg(r.afe_vbosr_vbiasen0_);
            afe_vbosr.SetReg(r.afe_vbosr_vbiasen1_);
            afe_vbosr.SetReg(r.afe_vbosr_vbiasen2_);
            afe_vbosr.SetReg(r.afe_vbosr_vbiasen3_);

            afe_vbosr.SetReg(r.afe_vbosr_vbiasen4_);
            afe_vbosr.SetReg(r.afe_vbosr_vbiasen5_);
            afe_vbosr.SetReg(r.afe_vbosr_vbiasen6_);
            afe_vbosr.SetReg(r.afe_vbosr_vbiasen7_);

            afe_vbosr.SetReg(r.afe_vbosr_vbiasen8_);
            afe_vbosr.SetReg(r.afe_vbosr_vbiasen9_);
            afe_vbosr.SetReg(r.afe_vbosr_vbiasen10_);
            afe_vbosr.SetReg(r.afe_vbosr_vbiasen11_);

            afe_lswc.SetReg(r.afe_lswc_lswen_);

            int i;

            for (i=0;i<MAX_CH_NO;i++)
            {
                afe_ds0CHisr[i].SetReg(r.afe_ds0CHisr_nsel_[i]);
                afe_ds0CHisr[i].SetReg(r.afe_ds0CHisr_psel_[i]);
                afe_ds0CHisr[i].SetReg(r.afe_ds0CHisr_rsel_0_[i]);
                afe_ds0CHisr[i].SetReg(r.afe_ds0CHisr_rsel_1_[i]);
                afe_ds0CHisr[i].SetReg(r.afe_ds0CHisr_rsel_2_3_[i]);
                // Only DSAD0's channel selectors take a tempsen collection here and in SetParam.
                // DSAD1's ISRs keep whatever bit 15 they already had.
                afe_ds0CHisr[i].SetReg(r.afe_ds0CHisr_tempsen[i]);

                afe_ds1CHisr[i].SetReg(r.afe_ds1CHisr_nsel_[i]);
                afe_ds1CHisr[i].SetReg(r.afe_ds1CHisr_psel_[i]);
                afe_ds1CHisr[i].SetReg(r.afe_ds1CHisr_rsel_0_[i]);
                afe_ds1CHisr[i].SetReg(r.afe_ds1CHisr_rsel_1_[i]);
                afe_ds1CHisr[i].SetReg(r.afe_ds1CHisr_rsel_2_3_[i]);
            }
            afe_exccr.SetReg(r.afe_exccr_current_);
            afe_exccr.SetReg(r.afe_exccr_mode_);
            afe_excosr.SetReg(r.afe_excosr_iexc0sel_);
            afe_excosr.SetReg(r.afe_excosr_iexc1sel_);
            afe_excosr.SetReg(r.afe_excosr_iexc2sel_);
            afe_excosr.SetReg(r.afe_excosr_iexc3sel_);

            dsad0_ccr.SetReg(r.dsad0_ccr_clkdiv_);
            dsad0_ccr.SetReg(r.dsad0_ccr_lpmd_);
            dsad1_ccr.SetReg(r.dsad1_ccr_clkdiv_);
            dsad1_ccr.SetReg(r.dsad1_ccr_lpmd_);

            dsad0_mr.SetReg(r.dsad0_mr_chen_);
            // One shared syncst collection feeds both mode registers, so DSAD0 and DSAD1 always
            // receive the same selection for that field.
            dsad0_mr.SetReg(r.dsad0_dsad1_mr_syncst_);
            dsad1_mr.SetReg(r.dsad1_mr_chen_);
            dsad1_mr.SetReg(r.dsad0_dsad1_mr_syncst_);


            for (i=0;i<MAX_CH_NO;i++)
            {
                dsad0_mrCH[i].SetReg(r.dsad0_mrCH_avdn_[i]);
                dsad0_mrCH[i].SetReg(r.dsad0_mrCH_avmd_[i]);
                dsad0_mrCH[i].SetReg(r.dsad0_mrCH_osr_[i]);
                dsad0_mrCH[i].SetReg(r.dsad0_mrCH_sdf_[i]);

                dsad1_mrCH[i].SetReg(r.dsad1_mrCH_avdn_[i]);
                dsad1_mrCH[i].SetReg(r.dsad1_mrCH_avmd_[i]);
                dsad1_mrCH[i].SetReg(r.dsad1_mrCH_osr_[i]);
                dsad1_mrCH[i].SetReg(r.dsad1_mrCH_sdf_[i]);

                dsad0_osrCH[i].SetReg(r.dsad0_osrCH_[i]);
                dsad1_osrCH[i].SetReg(r.dsad1_osrCH_[i]);

                // The buffer and gain selections share a single register field, so they go through
                // Dsad_cr0_cb2reg rather than three separate SetReg calls.
                Dsad_cr0_cb2reg(dsad0_crCH[i], r.dsad0_crCH_bufp_[i], r.dsad0_crCH_bufn_[i], r.dsad0_crCH_gain_[i]);
                Dsad_cr0_cb2reg(dsad1_crCH[i], r.dsad1_crCH_bufp_[i], r.dsad1_crCH_bufn_[i], r.dsad1_crCH_gain_[i]);

                dsad0_gcrCH[i].SetReg(r.dsad0_gcrCH_[i]);
                dsad1_gcrCH[i].SetReg(r.dsad1_gcrCH_[i]);

                dsad0_ofcrCH[i].SetReg(r.dsad0_ofcrCH_[i]);
                dsad1_ofcrCH[i].SetReg(r.dsad1_ofcrCH_[i]);
            }

            // Voltages are copied as doubles, with no range check.
            voltage_avcc0 = r.avcc0_;
            voltage_ref0p = r.ref0p_;
            voltage_ref0n = r.ref0n_;
            voltage_ref1p = r.ref1p_;
            voltage_ref1n = r.ref1n_;
        }

        /// <summary>
        /// Register-to-controls direction, the reverse of SetReg.
        /// </summary>
        public void SetParam(RegParam r)
        {
            // Bit-field collections use SetCb here, matching the SetReg calls above one for one.
            afe_opcr.SetCb(r.afe_opcr_dsadlvm_);
            afe_opcr.SetCb(r.afe_opcr_iexcen_);
            afe_opcr.SetCb(r.afe_opcr_vbiasen_);
            afe_opcr.SetCb(r.afe_opcr_vrefen_);
            afe_opcr.SetCb(r.afe_opcr_dsad0_en_);
            afe_opcr.SetCb(r.afe_opcr_dsad1_en_);
            afe_opcr.SetCb(r.afe_opcr_temps_en_);

            afe_vbosr.SetCb(r.afe_vbosr_vbiasen0_);
            afe_vbosr.SetCb(r.afe_vbosr_vbiasen1_);
            afe_vbosr.SetCb(r.afe_vbosr_vbiasen2_);
            afe_vbosr.SetCb(r.afe_vbosr_vbiasen3_);

            afe_vbosr.SetCb(r.afe_vbosr_vbiasen4_);
            afe_vbosr.SetCb(r.afe_vbosr_vbiasen5_);
            afe_vbosr.SetCb(r.afe_vbosr_vbiasen6_);
            afe_vbosr.SetCb(r.afe_vbosr_vbiasen7_);

            afe_vbosr.SetCb(r.afe_vbosr_vbiasen8_);
            afe_vbosr.SetCb(r.afe_vbosr_vbiasen9_);
            afe_vbosr.SetCb(r.afe_vbosr_vbiasen10_);
            afe_vbosr.SetCb(r.afe_vbosr_vbiasen11_);

            afe_lswc.SetCb(r.afe_lswc_lswen_);

            int i;

            for (i = 0; i < MAX_CH_NO; i++)
            {
                afe_ds0CHisr[i].SetCb(r.afe_ds0CHisr_nsel_[i]);
                afe_ds0CHisr[i].SetCb(r.afe_ds0CHisr_psel_[i]);
                afe_ds0CHisr[i].SetCb(r.afe_ds0CHisr_rsel_0_[i]);
                afe_ds0CHisr[i].SetCb(r.afe_ds0CHisr_rsel_1_[i]);
                afe_ds0CHisr[i].SetCb(r.afe_ds0CHisr_rsel_2_3_[i]);
                afe_ds0CHisr[i].SetCb(r.afe_ds0CHisr_tempsen[i]);

                afe_ds1CHisr[i].SetCb(r.afe_ds1CHisr_nsel_[i]);
                afe_ds1CHisr[i].SetCb(r.afe_ds1CHisr_psel_[i]);
                afe_ds1CHisr[i].SetCb(r.afe_ds1CHisr_rsel_0_[i]);
                afe_ds1CHisr[i].SetCb(r.afe_ds1CHisr_rsel_1_[i]);
                afe_ds1CHisr[i].SetCb(r.afe_ds1CHisr_rsel_2_3_[i]);
            }
            afe_exccr.SetCb(r.afe_exccr_current_);
            afe_exccr.SetCb(r.afe_exccr_mode_);
            afe_excosr.SetCb(r.afe_excosr_iexc0sel_);
            afe_excosr.SetCb(r.afe_excosr_iexc1sel_);
            afe_excosr.SetCb(r.afe_excosr_iexc2sel_);
            afe_excosr.SetCb(r.afe_excosr_iexc3sel_);

            dsad0_ccr.SetCb(r.dsad0_ccr_clkdiv_);
            dsad0_ccr.SetCb(r.dsad0_ccr_lpmd_);
            dsad1_ccr.SetCb(r.dsad1_ccr_clkdiv_);
            dsad1_ccr.SetCb(r.dsad1_ccr_lpmd_);

            // Both mode registers report into the one shared syncst collection. DSAD1's call runs
            // second, so its value is the one left in the collection.
            dsad0_mr.SetCb(r.dsad0_dsad1_mr_syncst_);
            dsad1_mr.SetCb(r.dsad0_dsad1_mr_syncst_);

            for (i = 0; i < MAX_CH_NO; i++)
            {
                dsad0_mrCH[i].SetCb(r.dsad0_mrCH_avdn_[i]);
                dsad0_mrCH[i].SetCb(r.dsad0_mrCH_avmd_[i]);
                dsad0_mrCH[i].SetCb(r.dsad0_mrCH_osr_[i]);
                dsad0_mrCH[i].SetCb(r.dsad0_mrCH_sdf_[i]);

                dsad1_mrCH[i].SetCb(r.dsad1_mrCH_avdn_[i]);
                dsad1_mrCH[i].SetCb(r.dsad1_mrCH_avmd_[i]);
                dsad1_mrCH[i].SetCb(r.dsad1_mrCH_osr_[i]);
                dsad1_mrCH[i].SetCb(r.dsad1_mrCH_sdf_[i]);

                // The OSR, GCR and OFCR values go through SetVal here, where SetReg used SetReg.
                // The buffer and gain field goes through Dsad_cr0_reg2cb, the inverse of
                // Dsad_cr0_cb2reg.
                dsad0_osrCH[i].SetVal(r.dsad0_osrCH_[i]);
                dsad1_osrCH[i].SetVal(r.dsad1_osrCH_[i]);
                Dsad_cr0_reg2cb(dsad0_crCH[i], r.dsad0_crCH_bufp_[i], r.dsad0_crCH_bufn_[i], r.dsad0_crCH_gain_[i]);
                Dsad_cr0_reg2cb(dsad1_crCH[i], r.dsad1_crCH_bufp_[i], r.dsad1_crCH_bufn_[i], r.dsad1_crCH_gain_[i]);
                dsad0_gcrCH[i].SetVal(r.dsad0_gcrCH_[i]);
                dsad1_gcrCH[i].SetVal(r.dsad1_gcrCH_[i]);
                dsad0_ofcrCH[i].SetVal(r.dsad0_ofcrCH_[i]);
                dsad1_ofcrCH[i].SetVal(r.dsad1_ofcrCH_[i]);
            }

            // The channel-enable fields of both mode registers use SetVal. They are handled after
            // the per-channel loop.
            dsad0_mr.SetVal(r.dsad0_mr_chen_);
            dsad1_mr.SetVal(r.dsad1_mr_chen_);

            // Unlike the register calls, the voltages move from this object into r, overwriting
            // what the collections held.
            r.avcc0_ = voltage_avcc0;
            r.ref0p_ = voltage_ref0p;
            r.ref0n_ = voltage_ref0n;
            r.ref1p_ = voltage_ref1p;
            r.ref1n_ = voltage_ref1n;
        }

        /// <summary>
        /// Composes one field value from three collections. If the selected gain item's value is 0,
        /// the field becomes the sum of the selected bufp and bufn values; otherwise the gain value
        /// alone is used and both buffer selections are ignored. For example, bufp 1, bufn 2 and
        /// gain 0 give 3, while gain 17 gives 17 whatever the buffers hold.
        /// </summary>
        public void Dsad_cr0_cb2reg(Reg32 r, CbCollection bufp, CbCollection bufn, CbCollection gain)
        {
            int val = 0;
            if (gain.collection_[gain.sel_].Val == 0)
            {
                val += bufp.collection_[bufp.sel_].Val;
                val += bufn.collection_[bufn.sel_].Val;
            }
            else
            {
                val = gain.collection_[gain.sel_].Val;

            }
            // The combined value lands at the position and width from gain.regbits_. bufp and bufn
            // have no field of their own, and the call leaves the register's other bits unchanged.
            r.Val = BitOps.ReplaceBits(r.Val, gain.regbits_.bit_pos_, gain.regbits_.bit_width_, val);
        }

        /// <summary>
        /// Splits the field written by Dsad_cr0_cb2reg back into three selections. A value of 3
        /// gives vbufp 1, vbufn 2 and vgain 0. A value of 18 gives vbufp 0, vbufn 0 and vgain 18.
        /// </summary>
        public void Dsad_cr0_reg2cb(Reg32 r, CbCollection bufp, CbCollection bufn, CbCollection gain)
        {
            int val = BitOps.GetBits(r.Val, gain.regbits_.bit_pos_, gain.regbits_.bit_width_);
            int vbufp, vbufn, vgain;

            // Values 0 to 3 are read as buffer bits with gain 0, and anything above 3 is read as a
            // gain code. This mirrors the cb2reg rule that a nonzero gain replaces the buffer
            // values.
            if (val <= 3)
            {
                vbufp = (val & 1);
                // Bit 1 is kept in place, so vbufn is 0 or 2. This matches the sum-based encoding
                // in Dsad_cr0_cb2reg.
                vbufn = (val & 2);
                vgain = 0;
            }
            else
            {
                vbufp = vbufn = 0;
                vgain = val;
            }
            CbOps.Val2Cb(vbufp, bufp);
            CbOps.Val2Cb(vbufn, bufn);
            CbOps.Val2Cb(vgain, gain);
        }


        /// <summary>
        /// Writes the register image to an INI file. Section names group the registers (AFE, DSAD0,
        /// DSAD1, VOLTAGE), and Load reads back exactly the same key set.
        /// </summary>
        public void Save(string fname)
        {
            Inifile f = new Inifile(fname);

            // Each value is written as "0x" plus uppercase hex padded to the register's width. X2
            // is used for the 8-bit registers, X4 for the 16-bit ones and X8 for the 32-bit ones,
            // so 0x20 in a mode register is saved as 0x00000020.
            f.Set("AFE", "OPCR", string.Format("0x{0}", afe_opcr.Val.ToString("X4")));
            f.Set("AFE", "VBOSR", string.Format("0x{0}", afe_vbosr.Val.ToString("X4")));
            f.Set("AFE", "LSWC", string.Format("0x{0}", afe_lswc.Val.ToString("X2")));

            f.Set("AFE", "DS00ISR", string.Format("0x{0}", afe_ds0CHisr[0].Val.ToString("X4")));
            f.Set("AFE", "DS01ISR", string.Format("0x{0}", afe_ds0CHisr[1].Val.ToString("X4")));
            f.Set("AFE", "DS02ISR", string.Format("0x{0}", afe_ds0CHisr[2].Val.ToString("X4")));
            f.Set("AFE", "DS03ISR", string.Format("0x{0}", afe_ds0CHisr[3].Val.ToString("X4")));
            f.Set("AFE", "DS04ISR", string.Format("0x{0}", afe_ds0CHisr[4].Val.ToString("X4")));
            f.Set("AFE", "DS05ISR", string.Format("0x{0}", afe_ds0CHisr[5].Val.ToString("X4")));
            f.Set("AFE", "DS10ISR", string.Format("0x{0}", afe_ds1CHisr[0].Val.ToString("X4")));
            f.Set("AFE", "DS11ISR", string.Format("0x{0}", afe_ds1CHisr[1].Val.ToString("X4")));
            f.Set("AFE", "DS12ISR", string.Format("0x{0}", afe_ds1CHisr[2].Val.ToString("X4")));
            f.Set("AFE", "DS13ISR", string.Format("0x{0}", afe_ds1CHisr[3].Val.ToString("X4")));
            f.Set("AFE", "DS14ISR", string.Format("0x{0}", afe_ds1CHisr[4].Val.ToString("X4")));
            f.Set("AFE", "DS15ISR", string.Format("0x{0}", afe_ds1CHisr[5].Val.ToString("X4")));

            f.Set("AFE", "EXCCR", string.Format("0x{0}", afe_exccr.Val.ToString("X2")));
            f.Set("AFE", "EXCOSR", string.Format("0x{0}", afe_excosr.Val.ToString("X4")));

            f.Set("DSAD0", "CCR", string.Format("0x{0}", dsad0_ccr.Val.ToString("X8")));
            f.Set("DSAD0", "MR", string.Format("0x{0}", dsad0_mr.Val.ToString("X8")));

            f.Set("DSAD0", "MR0", string.Format("0x{0}", dsad0_mrCH[0].Val.ToString("X8")));
            f.Set("DSAD0", "MR1", string.Format("0x{0}", dsad0_mrCH[1].Val.ToString("X8")));
            f.Set("DSAD0", "MR2", string.Format("0x{0}", dsad0_mrCH[2].Val.ToString("X8")));
            f.Set("DSAD0", "MR3", string.Format("0x{0}", dsad0_mrCH[3].Val.ToString("X8")));
            f.Set("DSAD0", "MR4", string.Format("0x{0}", dsad0_mrCH[4].Val.ToString("X8")));
            f.Set("DSAD0", "MR5", string.Format("0x{0}", dsad0_mrCH[5].Val.ToString("X8")));

            f.Set("DSAD0", "CR0", string.Format("0x{0}", dsad0_crCH[0].Val.ToString("X8")));
            f.Set("DSAD0", "CR1", string.Format("0x{0}", dsad0_crCH[1].Val.ToString("X8")));
            f.Set("DSAD0", "CR2", string.Format("0x{0}", dsad0_crCH[2].Val.ToString("X8")));
            f.Set("DSAD0", "CR3", string.Format("0x{0}", dsad0_crCH[3].Val.ToString("X8")));
            f.Set("DSAD0", "CR4", string.Format("0x{0}", dsad0_crCH[4].Val.ToString("X8")));
            f.Set("DSAD0", "CR5", string.Format("0x{0}", dsad0_crCH[5].Val.ToString("X8")));

            f.Set("DSAD0", "OSR0", string.Format("0x{0}", dsad0_osrCH[0].Val.ToString("X8")));
            f.Set("DSAD0", "OSR1", string.Format("0x{0}", dsad0_osrCH[1].Val.ToString("X8")));
            f.Set("DSAD0", "OSR2", string.Format("0x{0}", dsad0_osrCH[2].Val.ToString("X8")));
            f.Set("DSAD0", "OSR3", string.Format("0x{0}", dsad0_osrCH[3].Val.ToString("X8")));
            f.Set("DSAD0", "OSR4", string.Format("0x{0}", dsad0_osrCH[4].Val.ToString("X8")));
            f.Set("DSAD0", "OSR5", string.Format("0x{0}", dsad0_osrCH[5].Val.ToString("X8")));

            f.Set("DSAD0", "GCR0", string.Format("0x{0}", dsad0_gcrCH[0].Val.ToString("X8")));
            f.Set("DSAD0", "GCR1", string.Format("0x{0}", dsad0_gcrCH[1].Val.ToString("X8")));
            f.Set("DSAD0", "GCR2", string.Format("0x{0}", dsad0_gcrCH[2].Val.ToString("X8")));
            f.Set("DSAD0", "GCR3", string.Format("0x{0}", dsad0_gcrCH[3].Val.ToString("X8")));
            f.Set("DSAD0", "GCR4", string.Format("0x{0}", dsad0_gcrCH[4].Val.ToString("X8")));
            f.Set("DSAD0", "GCR5", string.Format("0x{0}", dsad0_gcrCH[5].Val.ToString("X8")));

            f.Set("DSAD0", "OFCR0", string.Format("0x{0}", dsad0_ofcrCH[0].Val.ToString("X8")));
            f.Set("DSAD0", "OFCR1", string.Format("0x{0}", dsad0_ofcrCH[1].Val.ToString("X8")));
            f.Set("DSAD0", "OFCR2", string.Format("0x{0}", dsad0_ofcrCH[2].Val.ToString("X8")));
            f.Set("DSAD0", "OFCR3", string.Format("0x{0}", dsad0_ofcrCH[3].Val.ToString("X8")));
            f.Set("DSAD0", "OFCR4", string.Format("0x{0}", dsad0_ofcrCH[4].Val.ToString("X8")));
            f.Set("DSAD0", "OFCR5", string.Format("0x{0}", dsad0_ofcrCH[5].Val.ToString("X8")));

            f.Set("DSAD1", "CCR", string.Format("0x{0}", dsad1_ccr.Val.ToString("X8")));
            f.Set("DSAD1", "MR", string.Format("0x{0}", dsad1_mr.Val.ToString("X8")));

            f.Set("DSAD1", "MR0", string.Format("0x{0}", dsad1_mrCH[0].Val.ToString("X8")));
            f.Set("DSAD1", "MR1", string.Format("0x{0}", dsad1_mrCH[1].Val.ToString("X8")));
            f.Set("DSAD1", "MR2", string.Format("0x{0}", dsad1_mrCH[2].Val.ToString("X8")));
            f.Set("DSAD1", "MR3", string.Format("0x{0}", dsad1_mrCH[3].Val.ToString("X8")));
            f.Set("DSAD1", "MR4", string.Format("0x{0}", dsad1_mrCH[4].Val.ToString("X8")));
            f.Set("DSAD1", "MR5", string.Format("0x{0}", dsad1_mrCH[5].Val.ToString("X8")));

            f.Set("DSAD1", "CR0", string.Format("0x{0}", dsad1_crCH[0].Val.ToString("X8")));
            f.Set("DSAD1", "CR1", string.Format("0x{0}", dsad1_crCH[1].Val.ToString("X8")));
            f.Set("DSAD1", "CR2", string.Format("0x{0}", dsad1_crCH[2].Val.ToString("X8")));
            f.Set("DSAD1", "CR3", string.Format("0x{0}", dsad1_crCH[3].Val.ToString("X8")));
            f.Set("DSAD1", "CR4", string.Format("0x{0}", dsad1_crCH[4].Val.ToString("X8")));
            f.Set("DSAD1", "CR5", string.Format("0x{0}", dsad1_crCH[5].Val.ToString("X8")));


            f.Set("DSAD1", "OSR0", string.Format("0x{0}", dsad1_osrCH[0].Val.ToString("X8")));
            f.Set("DSAD1", "OSR1", string.Format("0x{0}", dsad1_osrCH[1].Val.ToString("X8")));
            f.Set("DSAD1", "OSR2", string.Format("0x{0}", dsad1_osrCH[2].Val.ToString("X8")));
            f.Set("DSAD1", "OSR3", string.Format("0x{0}", dsad1_osrCH[3].Val.ToString("X8")));
            f.Set("DSAD1", "OSR4", string.Format("0x{0}", dsad1_osrCH[4].Val.ToString("X8")));
            f.Set("DSAD1", "OSR5", string.Format("0x{0}", dsad1_osrCH[5].Val.ToString("X8")));

            f.Set("DSAD1", "GCR0", string.Format("0x{0}", dsad1_gcrCH[0].Val.ToString("X8")));
            f.Set("DSAD1", "GCR1", string.Format("0x{0}", dsad1_gcrCH[1].Val.ToString("X8")));
            f.Set("DSAD1", "GCR2", string.Format("0x{0}", dsad1_gcrCH[2].Val.ToString("X8")));
            f.Set("DSAD1", "GCR3", string.Format("0x{0}", dsad1_gcrCH[3].Val.ToString("X8")));
            f.Set("DSAD1", "GCR4", string.Format("0x{0}", dsad1_gcrCH[4].Val.ToString("X8")));
            f.Set("DSAD1", "GCR5", string.Format("0x{0}", dsad1_gcrCH[5].Val.ToString("X8")));

            f.Set("DSAD1", "OFCR0", string.Format("0x{0}", dsad1_ofcrCH[0].Val.ToString("X8")));
            f.Set("DSAD1", "OFCR1", string.Format("0x{0}", dsad1_ofcrCH[1].Val.ToString("X8")));
            f.Set("DSAD1", "OFCR2", string.Format("0x{0}", dsad1_ofcrCH[2].Val.ToString("X8")));
            f.Set("DSAD1", "OFCR3", string.Format("0x{0}", dsad1_ofcrCH[3].Val.ToString("X8")));
            f.Set("DSAD1", "OFCR4", string.Format("0x{0}", dsad1_ofcrCH[4].Val.ToString("X8")));
            f.Set("DSAD1", "OFCR5", string.Format("0x{0}", dsad1_ofcrCH[5].Val.ToString("X8")));

            // double.ToString() without a format provider uses the current culture, so the decimal
            // separator in the file follows the machine's settings.
            f.Set("VOLTAGE", "AVCC0", voltage_avcc0.ToString());
            f.Set("VOLTAGE", "REF0P", voltage_ref0p.ToString());
            f.Set("VOLTAGE", "REF0N", voltage_ref0n.ToString());
            f.Set("VOLTAGE", "REF1P", voltage_ref1p.ToString());
            f.Set("VOLTAGE", "REF1N", voltage_ref1n.ToString());
        }

        /// <summary>
        /// Reads the same sections and keys Save writes, straight into the existing register
        /// objects and voltage fields. The arrays must already be allocated by the constructor.
        /// </summary>
        public void Load(string fname)
        {
            Inifile f = new Inifile(fname);

            f.Get("AFE", "OPCR", afe_opcr);
            f.Get("AFE", "VBOSR", afe_vbosr);
            f.Get("AFE", "LSWC", afe_lswc);

            f.Get("AFE", "DS00ISR", afe_ds0CHisr[0]);
            f.Get("AFE", "DS01ISR", afe_ds0CHisr[1]);
            f.Get("AFE", "DS02ISR", afe_ds0CHisr[2]);
            f.Get("AFE", "DS03ISR", afe_ds0CHisr[3]);
            f.Get("AFE", "DS04ISR", afe_ds0CHisr[4]);
            f.Get("AFE", "DS05ISR", afe_ds0CHisr[5]);
            f.Get("AFE", "DS10ISR", afe_ds1CHisr[0]);
            f.Get("AFE", "DS11ISR", afe_ds1CHisr[1]);
            f.Get("AFE", "DS12ISR", afe_ds1CHisr[2]);
            f.Get("AFE", "DS13ISR", afe_ds1CHisr[3]);
            f.Get("AFE", "DS14ISR", afe_ds1CHisr[4]);
            f.Get("AFE", "DS15ISR", afe_ds1CHisr[5]);

            f.Get("AFE", "EXCCR", afe_exccr);
            f.Get("AFE", "EXCOSR", afe_excosr);

            f.Get("DSAD0", "CCR", dsad0_ccr);
            f.Get("DSAD0", "MR", dsad0_mr);

            f.Get("DSAD0", "MR0", dsad0_mrCH[0]);
            f.Get("DSAD0", "MR1", dsad0_mrCH[1]);
            f.Get("DSAD0", "MR2", dsad0_mrCH[2]);
            f.Get("DSAD0", "MR3", dsad0_mrCH[3]);
            f.Get("DSAD0", "MR4", dsad0_mrCH[4]);
            f.Get("DSAD0", "MR5", dsad0_mrCH[5]);

            f.Get("DSAD0", "CR0", dsad0_crCH[0]);
            f.Get("DSAD0", "CR1", dsad0_crCH[1]);
            f.Get("DSAD0", "CR2", dsad0_crCH[2]);
            f.Get("DSAD0", "CR3", dsad0_crCH[3]);
            f.Get("DSAD0", "CR4", dsad0_crCH[4]);
            f.Get("DSAD0", "CR5", dsad0_crCH[5]);

            f.Get("DSAD0", "OSR0", dsad0_osrCH[0]);
            f.Get("DSAD0", "OSR1", dsad0_osrCH[1]);
            f.Get("DSAD0", "OSR2", dsad0_osrCH[2]);
            f.Get("DSAD0", "OSR3", dsad0_osrCH[3]);
            f.Get("DSAD0", "OSR4", dsad0_osrCH[4]);
            f.Get("DSAD0", "OSR5", dsad0_osrCH[5]);

            f.Get("DSAD0", "GCR0", dsad0_gcrCH[0]);
            f.Get("DSAD0", "GCR1", dsad0_gcrCH[1]);
            f.Get("DSAD0", "GCR2", dsad0_gcrCH[2]);
            f.Get("DSAD0", "GCR3", dsad0_gcrCH[3]);
            f.Get("DSAD0", "GCR4", dsad0_gcrCH[4]);
            f.Get("DSAD0", "GCR5", dsad0_gcrCH[5]);

            f.Get("DSAD0", "OFCR0", dsad0_ofcrCH[0]);
            f.Get("DSAD0", "OFCR1", dsad0_ofcrCH[1]);
            f.Get("DSAD0", "OFCR2", dsad0_ofcrCH[2]);
            f.Get("DSAD0", "OFCR3", dsad0_ofcrCH[3]);
            f.Get("DSAD0", "OFCR4", dsad0_ofcrCH[4]);
            f.Get("DSAD0", "OFCR5", dsad0_ofcrCH[5]);

            f.Get("DSAD1", "CCR", dsad1_ccr);
            f.Get("DSAD1", "MR", dsad1_mr);

            f.Get("DSAD1", "MR0", dsad1_mrCH[0]);
            f.Get("DSAD1", "MR1", dsad1_mrCH[1]);
            f.Get("DSAD1", "MR2", dsad1_mrCH[2]);
            f.Get("DSAD1", "MR3", dsad1_mrCH[3]);
            f.Get("DSAD1", "MR4", dsad1_mrCH[4]);
            f.Get("DSAD1", "MR5", dsad1_mrCH[5]);

            f.Get("DSAD1", "CR0", dsad1_crCH[0]);
            f.Get("DSAD1", "CR1", dsad1_crCH[1]);
            f.Get("DSAD1", "CR2", dsad1_crCH[2]);
            f.Get("DSAD1", "CR3", dsad1_crCH[3]);
            f.Get("DSAD1", "CR4", dsad1_crCH[4]);
            f.Get("DSAD1", "CR5", dsad1_crCH[5]);


            f.Get("DSAD1", "OSR0", dsad1_osrCH[0]);
            f.Get("DSAD1", "OSR1", dsad1_osrCH[1]);
            f.Get("DSAD1", "OSR2", dsad1_osrCH[2]);
            f.Get("DSAD1", "OSR3", dsad1_osrCH[3]);
            f.Get("DSAD1", "OSR4", dsad1_osrCH[4]);
            f.Get("DSAD1", "OSR5", dsad1_osrCH[5]);

            f.Get("DSAD1", "GCR0", dsad1_gcrCH[0]);
            f.Get("DSAD1", "GCR1", dsad1_gcrCH[1]);
            f.Get("DSAD1", "GCR2", dsad1_gcrCH[2]);
            f.Get("DSAD1", "GCR3", dsad1_gcrCH[3]);
            f.Get("DSAD1", "GCR4", dsad1_gcrCH[4]);
            f.Get("DSAD1", "GCR5", dsad1_gcrCH[5]);

            f.Get("DSAD1", "OFCR0", dsad1_ofcrCH[0]);
            f.Get("DSAD1", "OFCR1", dsad1_ofcrCH[1]);
            f.Get("DSAD1", "OFCR2", dsad1_ofcrCH[2]);
            f.Get("DSAD1", "OFCR3", dsad1_ofcrCH[3]);
            f.Get("DSAD1", "OFCR4", dsad1_ofcrCH[4]);
            f.Get("DSAD1", "OFCR5", dsad1_ofcrCH[5]);

            // The voltage fields are passed by ref so Inifile.Get can assign the parsed double
            // directly.
            f.Get("VOLTAGE", "AVCC0", ref voltage_avcc0);
            f.Get("VOLTAGE", "REF0P", ref voltage_ref0p);
            f.Get("VOLTAGE", "REF0N", ref voltage_ref0n);
            f.Get("VOLTAGE", "REF1P", ref voltage_ref1p);
            f.Get("VOLTAGE", "REF1N", ref voltage_ref1n);
        }

        /// <summary>
        /// Returns bit 2 of the channel's mode register. Any adcno other than 0 selects DSAD1, and
        /// a ch of 6 or more indexes past the six-element arrays and throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetFmt(uint adcno, uint ch)
        {
            if (adcno == 0)
            {
                return BitOps.GetBits(dsad0_mrCH[ch].GetVal(), 2, 1);
            }
            else
            {
                return BitOps.GetBits(dsad1_mrCH[ch].GetVal(), 2, 1);
            }
        }
        /// <summary>
        /// Reads the reference voltage from the RegParam kept by the constructor, not from
        /// voltage_ref0p and its siblings. Any nonzero adcno uses the DSAD1 table.
        /// </summary>
        public double GetVRef(uint adcno, uint ch)
        {
            if (adcno == 0)
            {
                return regParam.dsad0CH_vref[ch];
            }
            else
            {
                return regParam.dsad1CH_vref[ch];
            }
        }

        /// <summary>
        /// Takes the 5-bit field at bits 16 to 20 of the channel's control register and converts it
        /// with ToGain. Here the position is fixed, whereas Dsad_cr0_cb2reg takes its position from
        /// gain.regbits_.
        /// </summary>
        public int GetGain(uint adcno, uint ch)
        {
            if (adcno == 0)
            {
                return ToGain(BitOps.GetBits(dsad0_crCH[ch].GetVal(), 16, 5));
            }
            else
            {
                return ToGain(BitOps.GetBits(dsad1_crCH[ch].GetVal(), 16, 5));
            }
        }

        /// <summary>
        /// Codes 17 to 23 map to the powers of two 2 to 128; for example, 20 gives 16. Every other
        /// code gives 1, including 0 to 3, which Dsad_cr0_reg2cb treats as buffer settings.
        /// </summary>
        int ToGain(int n)
        {
            int gain = 1;
            switch (n)
            {
                case 17:
                    gain = 2;
                    break;
                case 18:
                    gain = 4;
                    break;
                case 19:
                    gain = 8;
                    break;
                case 20:
                    gain = 16;
                    break;
                case 21:
                    gain = 32;
                    break;
                case 22:
                    gain = 64;
                    break;
                case 23:
                    gain = 128;
                    break;
            }
            return gain;
        }

        /// <summary>
        /// Picks the channel's mode register by converter, then decodes it with GetAvgNumSub. Any
        /// nonzero adcno selects DSAD1.
        /// </summary>
        public int GetAvgNum(uint adcno, uint ch)
        {
            UInt32 mrCH = 0;
            if (adcno == 0)
            {
                mrCH = dsad0_mrCH[ch].GetVal();
            }
            else
            {
                mrCH = dsad1_mrCH[ch].GetVal();
            }
            return GetAvgNumSub(mrCH);
        }
        /// <summary>
        /// When bits 16 and 17 are both 0, averaging is off and the count is 1. Otherwise bits 18
        /// and 19 give n and the count is 8 &lt;&lt; n, so n from 0 to 3 yields 8, 16, 32 or 64.
        /// </summary>
        public int GetAvgNumSub(UInt32 mrCH)
        {
            if (BitOps.GetBits(mrCH, 16, 2) == 0)
            {
                return 1;
            }
            else
            {
                int n = BitOps.GetBits(mrCH, 18, 2);
                return 8 << n;
            }
        }
            /// <summary>
            /// Collects the channel's mode and OSR register values, then decodes them with
            /// GetOverSamplingRatioSub. Any nonzero adcno selects DSAD1.
            /// </summary>
            public int GetOverSamplingRatio(uint adcno, uint ch){
            UInt32  mr0, osr0;
            if(adcno==0)
            {
                mr0 =  dsad0_mrCH[ch].GetVal();
                osr0 = dsad0_osrCH[ch].GetVal();
            }else{
                mr0 =  dsad1_mrCH[ch].GetVal();
                osr0 = dsad1_osrCH[ch].GetVal();
            }
            return GetOverSamplingRatioSub(mr0, osr0);
        }
        /// <summary>
        /// Bits 4 to 6 of the mode register choose the ratio.
        /// </summary>
        public int GetOverSamplingRatioSub(UInt32 mr0, UInt32 osr0)
        {
            int n = BitOps.GetBits(mr0, 4, 3);
            
            
            // Codes 0 to 5 give fixed ratios of 64 << n, that is 64, 128, 256, 512, 1024 and 2048.
            if (n <= 5)
            {
                return 64 << n; 
            }
            else
            {
                // Codes 6 and 7 take the ratio from the OSR register instead. A value of 0 gives
                // 32, and any other value v gives (v + 1) * 16, so v = 3 gives 64.
                if (osr0 == 0)
                {
                    return 32;
                }
                else
                {
                    return (int)((osr0 + 1) * 16);
                }
            }
        }

        /// <summary>
        /// Tests bit 4 of afe_opcr_val for converter 0 and bit 5 for any other value of dsad.
        /// </summary>
        public bool IsEnableDSAD(int dsad)
        {
            int n ;
            if(dsad == 0)
            {
                n = 4;
            }else{
                n = 5;
            }
            int dsaden = BitOps.GetBits(afe_opcr_val, n, 1);
            return (dsaden == 1);
        }

        /// <summary>
        /// ch_12chs numbers all twelve channels, with 0 to 5 on DSAD0 and 6 to 11 on DSAD1. For
        /// example, 8 becomes dsad 1 and ch 2, and the method tests bit 10 of dsad1_mr_val. A
        /// disabled converter makes the method return false without looking at the mode value.
        /// </summary>
        public bool IsEnableCh(int ch_12chs)
        {
            int dsad = ch_12chs / 6;
            int ch = ch_12chs % 6;
            if(IsEnableDSAD(dsad)){
               
                if(dsad == 0){
                    // The result is true when the channel's bit is clear and false when it is set.
                    return ((dsad0_mr_val & (1 << (8 + ch)))==0);
                }else{
                    return ((dsad1_mr_val & (1 << (8 + ch))) == 0);
                }
            }else{
                return false;
            }
        }
        /// <summary>
        /// Sets every GCR and OFCR flag of both converters to false in one pass over the six
        /// channels.
        /// </summary>
        public void DSAD0and1_GCRmOFCRm_AllUncheck()
        {
            uint i = 0;
            for(i = 0; i < MAX_CH_NO; i++){
                dsad0_gcrCH_we[i] = false;
                dsad0_ofcrCH_we[i] = false;

                dsad1_gcrCH_we[i] = false;
                dsad1_ofcrCH_we[i] = false;
            }
        }

        /// <summary>
        /// Splits the 12-channel number the same way as IsEnableCh, then returns bit 15 of that
        /// channel's ISR. Values of 12 or more give dsad of 2 or more, which takes the DSAD1
        /// branch.
        /// </summary>
        public bool TempsFlag(uint ch_12chs)
        {
            uint dsad = ch_12chs / MAX_CH_NO;
            uint ch = ch_12chs % MAX_CH_NO;
            uint isr;
            if(dsad == 0){
                isr = afe_ds0CHisr[ch].GetVal();
            }else{
                isr = afe_ds1CHisr[ch].GetVal();
            }
            return (((isr >> 15)&1) == 1);
        }

    }
}
