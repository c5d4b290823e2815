/*
 * Shows register values from the application's shared Rx23reg object as fixed-width hex text in a
 * WPF user control, and writes checkbox changes back into that object's per-channel write-enable
 * flags. The constructor takes the register object from the App instance and fills every field
 * once. Later refreshes go through UpdataVal, which reads each unit's channel selection from
 * regtab_ and passes it to that unit's filler. Temperature boxes hold text only while
 * State.Connect is true.
 */
using System;
using System.Windows.Controls;

namespace BELNONIA
{
    public partial class RegValues : UserControl
    {
        /// <summary>
        /// The click handlers read this without a null check, so it must be set before they can
        /// fire; while it is null, UpdataVal shows channel 0 for both units.
        /// </summary>
        public RegTab regtab_;
        public Rx23reg rx23reg_;

        public RegValues()
        {
            InitializeComponent();
            rx23reg_ = ((App)App.Current).rx23Reg;

            // Runs before anyone can assign regtab_, so the first fill always shows channel 0.
            UpdataVal();
        }

        public void UpdataVal()
        {
            int idx = 0;

            // The format widths pad but never truncate; for example, 0x1A under X4 shows as
            // "001A".
            AFE_OPCR.Text  = rx23reg_.afe_opcr.Val.ToString("X4");
            AFE_VBOSR.Text = rx23reg_.afe_vbosr.Val.ToString("X4");
            AFE_LSWC.Text  = rx23reg_.afe_lswc.Val.ToString("X2");
            AFE_EXCCR.Text = rx23reg_.afe_exccr.Val.ToString("X2");
            AFE_EXCOSR.Text= rx23reg_.afe_excosr.Val.ToString("X4");

            DSAD0_CCR.Text = rx23reg_.dsad0_ccr.Val.ToString("X8");
            DSAD1_CCR.Text = rx23reg_.dsad1_ccr.Val.ToString("X8");

            DSAD0_MR.Text  = rx23reg_.dsad0_mr.Val.ToString("X8");
            DSAD1_MR.Text  = rx23reg_.dsad1_mr.Val.ToString("X8");

            // SelectedIndex is -1 when nothing is selected, and that value is passed on unchanged
            // as the channel index.
            if (regtab_ != null)
                idx = regtab_.RegV.CB_DSAD0_CH.SelectedIndex;
            UpdataValDsad0(idx);

            if (regtab_ != null)
                idx = regtab_.RegV.CB_DSAD1_CH.SelectedIndex;
            UpdataValDsad1(idx);

            UpdateTemps();
        }

        public void UpdateTemps()
        {
            if (State.Connect)
            {
                {
                    // Reinterprets the bytes of Val as a single-precision float rather than
                    // converting its numeric value; for example, the bits 0x41200000 display as
                    // 10.
                    float val = BitConverter.ToSingle( BitConverter.GetBytes( rx23reg_.afe_tc0r.Val ), 0);
                    TC0R.Text = val.ToString();
                }
                {
                    float val = BitConverter.ToSingle(BitConverter.GetBytes(rx23reg_.afe_tc1r.Val), 0);
                    TC1R.Text = val.ToString();
                }
                {
                    float val = BitConverter.ToSingle(BitConverter.GetBytes(rx23reg_.afe_tc2r.Val), 0);
                    TC2R.Text = val.ToString();
                }
            }
            else
            {
                // Cleared so that no earlier reading stays visible while disconnected.
                TC0R.Text = "";
                TC1R.Text = "";
                TC2R.Text = "";
            }
        }

        /// <summary>
        /// ch indexes every DSAD0 per-channel array and must be in range for all of them. The
        /// labels are rebuilt to name that channel, so ch = 2 gives "DS02ISR" and "MR2". The
        /// checkboxes mirror the stored write-enable flags.
        /// </summary>
        public void UpdataValDsad0(int ch)
        {
            // Unit number used only in the ISR label.
            int idx = 0;
            AFE_DS00ISR.Text = rx23reg_.afe_ds0CHisr[ch].Val.ToString("X4");
            DSAD0_MR0.Text = rx23reg_.dsad0_mrCH[ch].Val.ToString("X8");
            DSAD0_CR0.Text = rx23reg_.dsad0_crCH[ch].Val.ToString("X8");
            DSAD0_OSR0.Text = rx23reg_.dsad0_osrCH[ch].Val.ToString("X8");
            DSAD0_GCR0.Text = rx23reg_.dsad0_gcrCH[ch].Val.ToString("X8");
            DSAD0_OFCR0.Text = rx23reg_.dsad0_ofcrCH[ch].Val.ToString("X8");

            LBL_AFE_DS00ISR.Content = string.Format("DS{0}{1}ISR", idx, ch);
            LBL_DSAD0_MR0.Content   = string.Format("MR{0}", ch);
            LBL_DSAD0_CR0.Content   = string.Format("CR{0}", ch);
            LBL_DSAD0_OSR0.Content  = string.Format("OSR{0}", ch);
            LBL_DSAD0_GCR0.Content  = string.Format("GCR{0}", ch);
            LBL_DSAD0_OFCR0.Content = string.Format("OFCR{0}", ch);

            chkDSAD0_GCR0.IsChecked  = rx23reg_.dsad0_gcrCH_we[ch];
            chkDSAD0_OFCR0.IsChecked = rx23reg_.dsad0_ofcrCH_we[ch];
        }

        /// <summary>
        /// Same as UpdataValDsad0 for unit 1; for example, ch = 3 labels the ISR field "DS13ISR".
        /// </summary>
        public void UpdataValDsad1(int ch)
        {
            int idx = 1;
            AFE_DS10ISR.Text = rx23reg_.afe_ds1CHisr[ch].Val.ToString("X4");
            DSAD1_MR0.Text  = rx23reg_.dsad1_mrCH[ch].Val.ToString("X8");
            DSAD1_CR0.Text  = rx23reg_.dsad1_crCH[ch].Val.ToString("X8");
            DSAD1_OSR0.Text = rx23reg_.dsad1_osrCH[ch].Val.ToString("X8");
            DSAD1_GCR0.Text = rx23reg_.dsad1_gcrCH[ch].Val.ToString("X8");
            DSAD1_OFCR0.Text = rx23reg_.dsad1_ofcrCH[ch].Val.ToString("X8");

            LBL_AFE_DS10ISR.Content = string.Format("DS{0}{1}ISR", idx, ch);
            LBL_DSAD1_MR0.Content   = string.Format("MR{0}", ch);
            LBL_DSAD1_CR0.Content   = string.Format("CR{0}", ch);
            LBL_DSAD1_OSR0.Content  = string.Format("OSR{0}", ch);
            LBL_DSAD1_GCR0.Content  = string.Format("GCR{0}", ch);
            LBL_DSAD1_OFCR0.Content = string.Format("OFCR{0}", ch);

            chkDSAD1_GCR0.IsChecked  = rx23reg_.dsad1_gcrCH_we[ch];
            chkDSAD1_OFCR0.IsChecked = rx23reg_.dsad1_ofcrCH_we[ch];
        }

        private void ChkDSAD0_GCR0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Takes the channel from RegV.dsad0_sel_ch, not from the combo-box index that
            // UpdataVal reads, so the two must agree for the flag to land on the displayed
            // channel.
            int ch = regtab_.RegV.dsad0_sel_ch;
            rx23reg_.dsad0_gcrCH_we[ch] = (bool)chkDSAD0_GCR0.IsChecked;
        }

        private void ChkDSAD0_OFCR0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int ch = regtab_.RegV.dsad0_sel_ch;
            rx23reg_.dsad0_ofcrCH_we[ch] = (bool)chkDSAD0_OFCR0.IsChecked;
        }

        private void ChkDSAD1_GCR0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int ch = regtab_.RegV.dsad1_sel_ch;
            rx23reg_.dsad1_gcrCH_we[ch] = (bool)chkDSAD1_GCR0.IsChecked;
        }

        private void ChkDSAD1_OFCR0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int ch = regtab_.RegV.dsad1_sel_ch;
            rx23reg_.dsad1_ofcrCH_we[ch] = (bool)chkDSAD1_OFCR0.IsChecked;
        }
    }
}
