/*
 * Runs a two-point calibration wizard for one DSAD channel, stepping through six pages shown in a
 * Frame. The user enters a first reference voltage, and Next starts a sample through serialCom
 * with Samp1End as its completion callback. The user then enters a second voltage, and Samp2End
 * computes gain and offset correction values from both samples. The Page value selects both the
 * shown page and the set of visible buttons, so ShowPage runs after every change of Page. OK
 * writes the results to the register models and the main window tabs. Leaving the wizard after the
 * first sample has started stops any running command and restores the serial state before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace BELNONIA
{
    /// <summary>
    /// Calibration.xaml の相互作用ロジック
    /// </summary>
    public partial class Calibration : NoTitleBtnWindow
    {
        /// <summary>
        /// Wizard steps. Each value's position matches the index of its page in Pages (V1INPUT is
        /// Page1, ERROR is Page6), and ShowPage relies on that match.
        /// </summary>
        public enum CalibPage { V1INPUT, V1SAMP, V2INPUT, V2SAMP, CALCEND, ERROR };
        /// <summary>
        /// Current step. It starts at V1INPUT, the enum's default value, so the constructor shows
        /// Page1.
        /// </summary>
        public CalibPage Page;

        List<Page> Pages = new List<Page>();
        CalibrationPage1 Page1;
        CalibrationPage2 Page2;
        CalibrationPage3 Page3;
        CalibrationPage4 Page4;
        CalibrationPage5 Page5;
        CalibrationPage6 Page6;

        public AppParam appParam = ((App)System.Windows.Application.Current).appParam;
        SerialCom serialCom = ((App)System.Windows.Application.Current).serialCom;
        public Rx23reg rx23Reg = ((App)System.Windows.Application.Current).rx23Reg;
        RegParam regParam = ((App)System.Windows.Application.Current).regParam;
        SampleData sampleData = ((App)System.Windows.Application.Current).sampleData;

        /// <summary>
        /// Results of the last calculation. d1 and d2 are the signed sample codes, and v1 and v2
        /// are the reference voltages. Gcor and Ocor are the raw corrections, and GCR and OFCR are
        /// their rounded register values. CalibrationPage5 reads GCR and OFCR.
        /// </summary>
        public double d1;
        public double d2;
        public double v1;
        public double v2;
        public double vref;
        public double gain;
        public double Gcor;
        public UInt32 GCR;
        public double Ocor;
        public int OFCR;

        public Calibration()
        {
            InitializeComponent();

            //Initialize Pages
            Page1 = new CalibrationPage1(this);
            Page2 = new CalibrationPage2(this);
            Page3 = new CalibrationPage3(this);
            Page4 = new CalibrationPage4(this);
            Page5 = new CalibrationPage5(this);
            Page6 = new CalibrationPage6(this);
            // Pages are added in enum order so that Pages[(int)Page] finds the right page.
            Pages.Add(Page1);
            Pages.Add(Page2);
            Pages.Add(Page3);
            Pages.Add(Page4);
            Pages.Add(Page5);
            Pages.Add(Page6);
            
            ShowPage();
        }
        /// <summary>
        /// Shows the page for Page and sets which of OK, Next and Cancel are visible. Next appears
        /// only on the input steps, OK only on the result and error steps, and Cancel on every step
        /// but the error step. The sampling steps have neither OK nor Next, so only a completion
        /// callback or Cancel leaves them.
        /// </summary>
        void ShowPage()
        {
            frame.NavigationService.Content = Pages[(int)Page];
            switch (Page)
            {
                case CalibPage.V1INPUT:
                    OKbutton.Visibility = Visibility.Hidden;
                    Nextbutton.Visibility = Visibility.Visible;
                    Cancelbutton.Visibility = Visibility.Visible;
                    Page1.UpdatePage();
                    break;
                case CalibPage.V1SAMP:
                    OKbutton.Visibility = Visibility.Hidden;
                    Nextbutton.Visibility = Visibility.Hidden;
                    Cancelbutton.Visibility = Visibility.Visible;
                    break;
                case CalibPage.V2INPUT:
                    OKbutton.Visibility = Visibility.Hidden;
                    Nextbutton.Visibility = Visibility.Visible;
                    Cancelbutton.Visibility = Visibility.Visible;
                    // Carries the channel label chosen on the first page onto the second input
                    // page.
                    Page3.DsadLabel.Content = Page1.DsadCombo.SelectionBoxItem;
                    Page3.UpdatePage();
                    break;
                case CalibPage.V2SAMP:
                    OKbutton.Visibility = Visibility.Hidden;
                    Nextbutton.Visibility = Visibility.Hidden;
                    Cancelbutton.Visibility = Visibility.Visible;
                    break;
                case CalibPage.CALCEND:
                    OKbutton.Visibility = Visibility.Visible;
                    Nextbutton.Visibility = Visibility.Hidden;
                    Cancelbutton.Visibility = Visibility.Visible;
                    // Carries the same channel label onto the result page.
                    Page5.Dsad.Content = Page1.DsadCombo.SelectionBoxItem;

                    Page5.UpdatePage();
                    break;
                case CalibPage.ERROR:
                    OKbutton.Visibility = Visibility.Visible;
                    Nextbutton.Visibility = Visibility.Hidden;
                    Cancelbutton.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Completion callback for the first sample, where f reports whether the transfer
        /// succeeded. A failure shows an error, disconnects the main window and closes the wizard.
        /// Success moves on to the second voltage entry. It always returns 0.
        /// </summary>
        public int Samp1End(bool f)     //コマンド送信後に実行する
        {
            // Cancel closes the wizard while sampling; what the run reports then is not shown.
            if (!IsVisible)
                return 0;
            if (f != true)
            {
                System.Windows.MessageBox.Show("TransmissionError", "Error", System.Windows.MessageBoxButton.OK);
                ((MainWindow)System.Windows.Application.Current.MainWindow).DisConnect();
                Close();

                return 0;
            }

            Page = CalibPage.V2INPUT;
            ShowPage();

            return 0;
        }

        bool Valid(double d)
        {
            if (Double.IsInfinity(d) || Double.IsNaN(d))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Sign-extends the low 24 bits of a raw sample. Shifting left by 8 puts bit 23 in the sign
        /// bit, and the arithmetic shift right brings it back down. For example, 0x00FFFFFF shifted
        /// left gives 0xFFFFFF00, which is -256 as an int, and shifting that right by 8 gives -1.
        /// 0x007FFFFF stays 8388607.
        /// </summary>
        public int Sample2AD(uint sample)
        {
            return (int)(sample << 8 ) >> 8;
        }

        /// <summary>
        /// Computes gain and offset corrections from the two samples of the chosen channel. It
        /// returns whether both are finite and fit their 24-bit register ranges. It reads the
        /// samples that the two CalibrationExec runs stored at index 0 and 1, plus the channel's
        /// reference voltage and gain from rx23Reg.
        /// </summary>
        bool CalcCalibration()
        {
            bool valid = true;

            // Channels 0 to 11 split into a DSAD unit and a channel within it, six per unit. For
            // example, channel 8 gives unit 1, channel 2.
            uint sadNo  = (uint)appParam.CalibrationChannel / 6;
            uint chNo   = (uint)appParam.CalibrationChannel % 6;
            
            d1 = Sample2AD(serialCom.CalibrationSample[appParam.CalibrationChannel, 0]);
            d2 = Sample2AD(serialCom.CalibrationSample[appParam.CalibrationChannel, 1]);
            v1 = appParam.CalibrationRefVoltage1;
            v2 = appParam.CalibrationRefVoltage2;

            vref = rx23Reg.GetVRef(sadNo, chNo);
            gain = rx23Reg.GetGain(sadNo, chNo);

            System.Diagnostics.Trace.WriteLine(string.Format("v1={0}", v1.ToString()));
            System.Diagnostics.Trace.WriteLine(string.Format("v2={0}", v2.ToString()));
            System.Diagnostics.Trace.WriteLine(string.Format("d1={0}", d1.ToString()));
            System.Diagnostics.Trace.WriteLine(string.Format("d2={0}", d2.ToString()));
            System.Diagnostics.Trace.WriteLine(string.Format("vref={0}", vref.ToString()));
            System.Diagnostics.Trace.WriteLine(string.Format("gain={0}", gain.ToString()));

            // Gain correction from the two-point slope: 2^23 * gain * (v2 - v1) / vref / (d2 -
            // d1). Equal reference voltages or equal samples give zero or a division by zero,
            // leaving an infinite or NaN result, which marks the calibration failed below.
            Gcor = Math.Pow(2, 23) * gain * (v2 - v1) / vref / (d2 - d1);
            // Scales Gcor by 2^22 for the register. For gain 1, vref 2, v2 - v1 = 1 and d2 - d1 =
            // 2^22, Gcor is 1 and GCR is 0x400000.
            GCR = (UInt32)(Math.Round(Gcor * Math.Pow(2, 22)));

            // The offset is the code that the line through (v1, d1) and (v2, d2) reaches at zero
            // volts. For v1 = 0.5, d1 = 600, v2 = 1.5 and d2 = 1600, the slope is 1000 per volt
            // and Ocor is 600 - 500 = 100.
            Ocor = d1 - (d2 - d1) / (v2 - v1) * v1;
            OFCR = (int)Math.Round(Ocor);

            System.Diagnostics.Trace.WriteLine(string.Format("Gcor {0}", Gcor.ToString()));
            System.Diagnostics.Trace.WriteLine(string.Format("GCR{0} {1}", chNo, GCR.ToString()));
            System.Diagnostics.Trace.WriteLine(string.Format("Ocor {0}", Ocor.ToString()));
            System.Diagnostics.Trace.WriteLine(string.Format("OFCR{0} {1}", chNo, OFCR.ToString()));

            if (!Valid(Gcor) || !Valid(Ocor))
            {
                valid = false;
            }
            
            // GCR must fit an unsigned 24-bit field.
            if (GCR > 0xFFFFFF)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("GCR{0}({1}) Error", chNo, GCR.ToString("X")));
                valid = false;
            }

            // OFCR must fit a signed 24-bit field, from -2^23 to 2^23 - 1.
            if (OFCR < -8388608 || OFCR >  8388607)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("OFCR{0}({1}) Error", chNo, OFCR.ToString()));
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Completion callback for the second sample. A transfer failure is handled as in Samp1End.
        /// On success it runs the calculation and shows either the result page or the error page.
        /// The error page here means the values were not finite or were out of range.
        /// </summary>
        public int Samp2End(bool f)     //コマンド送信後に実行する
        {
            // Cancel closes the wizard while sampling; what the run reports then is not shown.
            if (!IsVisible)
                return 0;
            if (f != true)
            {
                System.Windows.MessageBox.Show("TransmissionError", "Error", System.Windows.MessageBoxButton.OK);
                ((MainWindow)System.Windows.Application.Current.MainWindow).DisConnect();
                Close();

                return 0;
            }


            if (CalcCalibration())
                Page = CalibPage.CALCEND;
            else
                Page = CalibPage.ERROR;
            
            ShowPage();

            return 0;
        }

        /// <summary>
        /// Next is visible only on the two input steps. The first press calls PrepareCalibration,
        /// and each press samples the channel into slot 0 or 1 with Samp1End or Samp2End as the
        /// callback. The matching sampling step is then shown.
        /// </summary>
        private void Nextbutton_Click(object sender, RoutedEventArgs e)
        {
            switch (Page)
            {
                case CalibPage.V1INPUT:
                    serialCom.PrepareCalibration();
                    serialCom.CalibrationExec(
                        appParam.CalibrationChannel,
                        0,
                        Samp1End);
                    Page = CalibPage.V1SAMP;
                    ShowPage();
                    break;
                case CalibPage.V2INPUT:
                    serialCom.CalibrationExec(
                        appParam.CalibrationChannel,
                        1,
                        Samp2End);
                    Page = CalibPage.V2SAMP;
                    ShowPage();
                    break;
            }
        }

        /// <summary>
        /// On the result step, stores GCR and OFCR for the chosen unit and channel in both rx23Reg
        /// and regParam. It then refreshes the register tab, copies both values into the sinc4
        /// tab's edit row and refreshes that tab. On any step it then closes through the Cancel
        /// path, which also stops and restores the serial state.
        /// </summary>
        private void OKbutton_Click(object sender, RoutedEventArgs e)
        {
            uint sadIdx = (uint)appParam.CalibrationChannel / 6;
            uint chIdx  = (uint)appParam.CalibrationChannel % 6;
            if (Page == CalibPage.CALCEND)
            {
                if (sadIdx == 0)
                {
                    rx23Reg.dsad0_gcrCH[chIdx].SetVal(GCR);
                    // OFCR is cast to UInt32 for the register, so a negative offset keeps its
                    // two's complement bits; for example, -1 becomes 0xFFFFFFFF.
                    rx23Reg.dsad0_ofcrCH[chIdx].SetVal((UInt32)OFCR);
                    regParam.dsad0_gcrCH_[chIdx].val_ = GCR;
                    regParam.dsad0_ofcrCH_[chIdx].val_ = OFCR;
                }
                else
                {
                    rx23Reg.dsad1_gcrCH[chIdx].SetVal(GCR);
                    rx23Reg.dsad1_ofcrCH[chIdx].SetVal((UInt32)OFCR);
                    regParam.dsad1_gcrCH_[chIdx].val_ = GCR;
                    regParam.dsad1_ofcrCH_[chIdx].val_ = OFCR;
                }
                MainWindow main = ((MainWindow)System.Windows.Application.Current.MainWindow);
                main.regtab.RegVal.UpdataVal();

                if (sadIdx == 0)
                {
                    main.sinc4tab.g_DSAD0_REG_GCRCH[main.sinc4tab.Type_EDIT, chIdx] = GCR;
                    main.sinc4tab.g_DSAD0_REG_OFCRCH[main.sinc4tab.Type_EDIT, chIdx] = OFCR;
                }
                else
                {
                    main.sinc4tab.g_DSAD1_REG_GCRCH[main.sinc4tab.Type_EDIT, chIdx] = GCR;
                    main.sinc4tab.g_DSAD1_REG_OFCRCH[main.sinc4tab.Type_EDIT, chIdx] = OFCR;
                }
                main.sinc4tab.UpdateSinc4();
            }
            Cancelbutton_Click(null, null);
        }

        /// <summary>
        /// On V1INPUT no sample has started yet, so it only closes. On any other step it asks a
        /// running command to stop, waits until State.Run leaves Run, discards buffered serial data
        /// and calls RestoreCalibration before closing.
        /// </summary>
        private void Cancelbutton_Click(object sender, RoutedEventArgs e)
        {
            if (Page != CalibPage.V1INPUT)
            {
                if (State.Run == State.RunState.Run)
                    serialCom.StopCmd();
                // Spins until State.Run is no longer Run; nothing inside this loop changes that
                // state.
                do { } while (State.Run == State.RunState.Run);

                serialCom.DiscardBuffer();
                serialCom.RestoreCalibration();
            }

            Close();
        }

        public bool IsEnableDSAD(int dsad)
        {
            return rx23Reg.IsEnableDSAD(dsad);
        }
    }
}
