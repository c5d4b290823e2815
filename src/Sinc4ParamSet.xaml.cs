/*
 * Edits the sinc4 filter settings of one ADC channel and the graph's axis limits. It keeps the
 * edit-side register copies held by the main window's sinc4 tab in step with the controls. Each
 * combo-box handler and NumberBox check function writes its value into the [Type_EDIT, ch] slot of
 * a DSAD0 or DSAD1 array, picked by ADCNo, then asks the tab to redraw through UpdateSinc4. The
 * ratio and averaging count, together with fMod in the shared Sinc4Ctrl, give the displayed output
 * rate. Handlers do nothing until the main window reports InitializeComplete, so events raised
 * while controls are built change no state.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BELNONIA
{
    /// <summary>
    /// Sinc4ParamSet.xaml の相互作用ロジック
    /// </summary>
    public partial class Sinc4ParamSet : UserControl
    {
        /// <summary>
        /// Resolved once, when the control is constructed, so the application's main window must
        /// already exist and be a MainWindow by then.
        /// </summary>
        public MainWindow g_MainWindow = (MainWindow)Application.Current.MainWindow;

        /// <summary>
        /// App-wide instances fetched in the constructor; edits made here change the shared objects
        /// rather than copies held by this control.
        /// </summary>
        public RegParam regParam;
        Sinc4Ctrl sinc4Ctrl;

        public bool Sinc4Edit = false;

        public int g_OutputSampleRate;
        public int g_targetGainGCRm;

        /// <summary>
        /// Number of samples averaged into one output and the divisor used by DispOutSRate; the
        /// handlers fall back to 1 when no count is chosen, so it is not left at 0.
        /// </summary>
        public int g_DataNums;

        public int g_GCR0;

        public bool g_OSRm;

        /// <summary>
        /// Both derived from cmbADCNo: ADCNo picks the DSAD0 or DSAD1 arrays, ch picks the column
        /// within them.
        /// </summary>
        public int ADCNo = 0;
        public int ch = 0;
        public readonly int CORRECT_GAIN_X_1 = 0x400000;
        /// <summary>
        /// Stays -1 until an averaging count that differs from the register-side selection is
        /// chosen.
        /// </summary>
        public int tempAvgDataNumIndex = -1;

        public Sinc4ParamSet()
        {
            InitializeComponent();
            regParam = ((App)Application.Current).regParam;
            sinc4Ctrl = ((App)Application.Current).sinc4Ctrl;

            // Runs while ADCNo and ch still hold their defaults, so the lists start as those of
            // ADC 0, channel 0.
            SetComboBoxItems();

            // Each NumberBox calls its CheckFunc to validate and apply an entered value; every one
            // here returns true, correcting the box text itself when needed.
            txtOutputSampleRate.CheckFunc = TxtOutputSampleRateCheck;
            txtRatio.CheckFunc = TxtRatioCheck;
            txtGCR0.CheckFunc = TxtGCR0Check;
            txtOFCR0.CheckFunc = TxtOFCR0Check;
            txtMinH.CheckFunc = TxtMinHCheck;
            txtMaxH.CheckFunc = TxtMaxHCheck;
            txtMinV.CheckFunc = TxtMinVCheck;
            txtMaxV.CheckFunc = TxtMaxVCheck;

            // Setting the index raises CmbADCNo_SelectionChanged, which does nothing unless the
            // main window has already finished initialising.
            this.cmbADCNo.SelectedIndex = ADCNo;
        }

        private void CmbADCNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete == true)
            {
                int cmb_no = ((ComboBox)sender).SelectedIndex;
                // The list holds six channels per ADC, so index 8 gives ADC 1, channel 2.
                ADCNo = cmb_no / 6;
                ch = cmb_no % 6;

                // The chosen channel's registers are loaded into the edit values it shows.
                g_MainWindow.sinc4tab.GetRegisterValue(ADCNo);
                g_MainWindow.sinc4tab.UpdateSinc4();
            }
 
        }

        private void CmbOSR_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete == true)
            {
                // Stops the handler from writing back when the selection is changed in code, for
                // example while displayed values are refreshed.
                if (cmbOSR.IsDropDownOpen == false)  //ユーザの操作による変更では無い場合は処理を抜ける
                {
                    return;
                }
                if (ADCNo == 0)
                {
                    g_MainWindow.sinc4tab.g_DSAD0_REG_MRCH_OSR_sel[g_MainWindow.sinc4tab.Type_EDIT, ch] = cmbOSR.SelectedIndex;
                }
                else
                {
                    g_MainWindow.sinc4tab.g_DSAD1_REG_MRCH_OSR_sel[g_MainWindow.sinc4tab.Type_EDIT, ch] = cmbOSR.SelectedIndex;
                }

                g_MainWindow.sinc4tab.UpdateSinc4();
            }
        }

        bool TxtRatioCheck(NumberBox numBox)
        {
            UInt32 uintValue;

            if (numBox.Text.Length == 0) uintValue = 0;
            else uintValue = numBox.NumberUint;

             // Out-of-range values are clamped to 32 or 65536; others are rounded to the nearest
             // multiple of 16 by adding 8 and clearing the low four bits, so 100 becomes 96 and
             // 104 becomes 112. An empty box counts as 0 and so becomes 32.
             if (uintValue < 32)
            {
                uintValue = 32;
            }
            else if (uintValue > 65536)
            {
                uintValue = 65536;
            }
            else
            {
                uintValue += 8;
                uintValue = uintValue & 0xFFFFFFF0;
            }

            // Writes the corrected value back so the box shows what was actually applied.
            numBox.NumberUint = uintValue;

            // Only a real change updates the OSR register copy, which sinc4Ctrl derives from the
            // ratio, and refreshes the displayed rate.
            if(sinc4Ctrl.Ratio != uintValue)
            {
                sinc4Ctrl.Ratio = uintValue;
                if (ADCNo == 0)
                {
                    g_MainWindow.sinc4tab.g_DSAD0_REG_OSRCH[g_MainWindow.sinc4tab.Type_EDIT, ch] = sinc4Ctrl.ChgRatio2OSR0(uintValue);
                }
                else
                {
                    g_MainWindow.sinc4tab.g_DSAD1_REG_OSRCH[g_MainWindow.sinc4tab.Type_EDIT, ch] = sinc4Ctrl.ChgRatio2OSR0(uintValue);
                }

                DispOutSRate();
                g_MainWindow.sinc4tab.UpdateSinc4();
            }

            return true;

        }

        bool TxtOutputSampleRateCheck(NumberBox numBox)
        {
            // Only a changed rate recomputes the oversampling ratio and triggers a redraw.
            if (g_OutputSampleRate != numBox.NumberInt)
            {
                g_OutputSampleRate = numBox.NumberInt;

                OverSamplingRatioUpdate();

                g_MainWindow.sinc4tab.UpdateSinc4();

            }

            return true;
        }

        public void DispOutSRate()
        {
            double outSRate = 0.0;

            // Either divisor being 0 would give no usable rate, so ERROR is shown instead.
            if ((sinc4Ctrl.Ratio == 0) || (g_DataNums == 0))
            {
                txtOutSRate.Text = "ERROR";
                return;
            }

            // The modulator frequency is divided by both the decimation ratio and the averaging
            // count; a ratio of 64 with 4 averaged samples divides fMod by 256.
            outSRate = (sinc4Ctrl.fMod / sinc4Ctrl.Ratio) / g_DataNums;
            txtOutSRate.Text = outSRate.ToString();

            return;
        }

        private void CmbAvgMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete == true)
            {
                if (ADCNo == 0)
                {
                    // Stores the selected averaging mode, then re-derives g_DataNums because mode
                    // index 0 forces the count to 1.
                    g_MainWindow.sinc4tab.g_DSAD0_REG_MRCH_AVMD_sel[g_MainWindow.sinc4tab.Type_EDIT, ch] = cmbAvgMode.SelectedIndex;
                }
                else
                {
                    g_MainWindow.sinc4tab.g_DSAD1_REG_MRCH_AVMD_sel[g_MainWindow.sinc4tab.Type_EDIT, ch] = cmbAvgMode.SelectedIndex;
                }

                AvgDataNumCtrlUpdate();

                g_MainWindow.sinc4tab.UpdateSinc4();
            }
        }

        public void AvgDataNumCtrlUpdate()
        {
            if(cmbAvgMode.SelectedIndex == 0) //AUTOAVGMD:No Average
            {
                cmbAvgDataNum.IsEnabled = false;
                g_DataNums = 1;
            }
            else
            {
                cmbAvgDataNum.IsEnabled = true;
                // With no count chosen, as while its list is replaced, 1 keeps the rate defined.
                g_DataNums = (cmbAvgDataNum.SelectedIndex == -1) ? 1 : int.Parse(cmbAvgDataNum.SelectedValue.ToString());
            }
        }

        private void CmbAvgDataNum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete == true)
            {
                // A cleared selection writes nothing to the edit arrays, and only the divisor is
                // reset.
                if (cmbAvgDataNum.SelectedIndex == -1)
                {
                    g_DataNums = 1;
                }
                else
                {
                    if (ADCNo == 0)
                    {
                        g_MainWindow.sinc4tab.g_DSAD0_REG_MRCH_AVDN_sel[g_MainWindow.sinc4tab.Type_EDIT, ch] = cmbAvgDataNum.SelectedIndex;

                        // Remembers the new index whenever it differs from the register-side copy
                        // of the same channel.
                        if (cmbAvgDataNum.SelectedIndex != g_MainWindow.sinc4tab.g_DSAD0_REG_MRCH_AVDN_sel[g_MainWindow.sinc4tab.Type_REG, ch])
                        {
                            tempAvgDataNumIndex = cmbAvgDataNum.SelectedIndex;
                        }
                    }
                    else
                    {
                        g_MainWindow.sinc4tab.g_DSAD1_REG_MRCH_AVDN_sel[g_MainWindow.sinc4tab.Type_EDIT, ch] = cmbAvgDataNum.SelectedIndex;

                        if (cmbAvgDataNum.SelectedIndex != g_MainWindow.sinc4tab.g_DSAD1_REG_MRCH_AVDN_sel[g_MainWindow.sinc4tab.Type_REG, ch])
                        {
                            tempAvgDataNumIndex = cmbAvgDataNum.SelectedIndex;
                        }
                    }

                    // The selected item's text is parsed as the count, so every name in the list
                    // must be an integer string or int.Parse throws.
                    g_DataNums = int.Parse(cmbAvgDataNum.SelectedValue.ToString());
                }
                
                DispOutSRate();
                g_MainWindow.sinc4tab.UpdateSinc4();
            }
        }

        bool TxtGCR0Check(NumberBox numBox)
        {
            // Stores the raw unsigned gain value; unlike most handlers here, it does not trigger a
            // redraw.
            if (ADCNo == 0)
            {
                g_MainWindow.sinc4tab.g_DSAD0_REG_GCRCH[g_MainWindow.sinc4tab.Type_EDIT, ch] = numBox.NumberUint;
            }
            else
            {
                g_MainWindow.sinc4tab.g_DSAD1_REG_GCRCH[g_MainWindow.sinc4tab.Type_EDIT, ch] = numBox.NumberUint;
            }

            return true;
        }

        bool TxtOFCR0Check(NumberBox numBox)
        {
            if (ADCNo == 0)
            {
                // The offset is read as a signed value, unlike the unsigned gain.
                g_MainWindow.sinc4tab.g_DSAD0_REG_OFCRCH[g_MainWindow.sinc4tab.Type_EDIT, ch] = numBox.NumberInt;
            }
            else
            {
                g_MainWindow.sinc4tab.g_DSAD1_REG_OFCRCH[g_MainWindow.sinc4tab.Type_EDIT, ch] = numBox.NumberInt;
            }
            return true;
        }

        private void CmbAxisType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete == true)
            {
                g_MainWindow.sinc4tab.UpdateSinc4();
            }
        }

        private void CmbPhyNorm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete == true)
            {
                UpdateUnit();
                g_MainWindow.sinc4tab.UpdateSinc4();
            }
        }

        bool TxtMinHCheck(NumberBox numBox)
        {
            // A minimum above the current maximum is rejected: the box is reset to the old minimum
            // and nothing changes.
            if (numBox.NumberDouble > sinc4Ctrl.x_axis_max)
            {
                numBox.NumberDouble = sinc4Ctrl.x_axis_min;
                return true;
            }


            if (sinc4Ctrl.x_axis_min != numBox.NumberDouble)
            {
                sinc4Ctrl.x_axis_min = numBox.NumberDouble;

                // Both unit forms are kept so switching units later needs no conversion; with fMod
                // at 1,000,000, a physical 250000 Hz is stored as a normalised 0.25.
                if (((ComboBoxItem)cmbPhyNorm.SelectedValue).Content.ToString() == "Physical")
                {
                    sinc4Ctrl.x_axis_phy_min = numBox.NumberDouble;
                    sinc4Ctrl.x_axis_norm_min = numBox.NumberDouble / sinc4Ctrl.fMod;
                }
                else
                {
                    sinc4Ctrl.x_axis_norm_min = numBox.NumberDouble;
                    sinc4Ctrl.x_axis_phy_min = numBox.NumberDouble * sinc4Ctrl.fMod;
                }

                g_MainWindow.sinc4tab.UpdateSinc4();
            }
            return true;
        }

        bool TxtMaxHCheck(NumberBox numBox)
        {
            // A maximum below the current minimum is rejected, and the box is reset to the old
            // maximum.
            if (numBox.NumberDouble < sinc4Ctrl.x_axis_min)
            {
                numBox.NumberDouble = sinc4Ctrl.x_axis_max;
                return true;
            }

            if (sinc4Ctrl.x_axis_max != numBox.NumberDouble)
            {
                sinc4Ctrl.x_axis_max = numBox.NumberDouble;

                // The same dual storage as TxtMinHCheck: the normalised value is the physical one
                // divided by fMod.
                if (((ComboBoxItem)cmbPhyNorm.SelectedValue).Content.ToString() == "Physical")
                {
                    sinc4Ctrl.x_axis_phy_max = numBox.NumberDouble;
                    sinc4Ctrl.x_axis_norm_max = numBox.NumberDouble / sinc4Ctrl.fMod;
                }
                else
                {
                    sinc4Ctrl.x_axis_norm_max = numBox.NumberDouble;
                    sinc4Ctrl.x_axis_phy_max = numBox.NumberDouble * sinc4Ctrl.fMod;
                }

                g_MainWindow.sinc4tab.UpdateSinc4();
            }

            return true;
        }

        bool TxtMinVCheck(NumberBox numBox)
        {
            // Vertical limits are stored in a single form and have no physical or normalised pair.
            if (numBox.NumberDouble > sinc4Ctrl.y_axis_max)
            {
                numBox.NumberDouble = sinc4Ctrl.y_axis_min;
                return true;
            }

            if (sinc4Ctrl.y_axis_min != numBox.NumberDouble)
            {
                sinc4Ctrl.y_axis_min = numBox.NumberDouble;

                g_MainWindow.sinc4tab.UpdateSinc4();
            }
            return true;
        }

        bool TxtMaxVCheck(NumberBox numBox)
        {
            if (numBox.NumberDouble < sinc4Ctrl.y_axis_min)
            {
                numBox.NumberDouble = sinc4Ctrl.y_axis_max;
                return true;
            }

            if (sinc4Ctrl.y_axis_max != numBox.NumberDouble)
            {
                sinc4Ctrl.y_axis_max = numBox.NumberDouble;

                g_MainWindow.sinc4tab.UpdateSinc4();
            }

            return true;
        }

        public void SetComboBoxItems()
        {
            // Reads the current ADCNo and ch, so the item lists match whichever channel they name
            // when this is called.
            if (ADCNo == 0)
            {
                cmbOSR.ItemsSource = regParam.dsad0_mrCH_osr_[ch].names();

                cmbAvgMode.ItemsSource = regParam.dsad0_mrCH_avmd_[ch].names();

                cmbAvgDataNum.ItemsSource = regParam.dsad0_mrCH_avdn_[ch].names();
            }
            else
            {
                cmbOSR.ItemsSource = regParam.dsad1_mrCH_osr_[ch].names();

                cmbAvgMode.ItemsSource = regParam.dsad1_mrCH_avmd_[ch].names();

                cmbAvgDataNum.ItemsSource = regParam.dsad1_mrCH_avdn_[ch].names();
            }
        }

        public void UpdateUnit()
        {
            // The flag is derived from the displayed item text, which must be exactly "Physical"
            // for physical units.
            if (((ComboBoxItem)cmbPhyNorm.SelectedValue).Content.ToString() == "Physical")
            {
                sinc4Ctrl.PhysicalFlg = true;
            }
            else
            {
                sinc4Ctrl.PhysicalFlg = false;
            }

            g_MainWindow.sinc4tab.UpdateUnit(sinc4Ctrl.PhysicalFlg);

        }

        public void UpdateUnit(bool PhysicalFlg)
        {
            // Swaps in the stored limit pair for the chosen unit and writes it to both boxes, so
            // the horizontal range keeps its meaning across a unit change.
            if (PhysicalFlg == true)
            {
                lblMINunit.Content = "Hz";
                lblMAXunit.Content = "Hz";

                sinc4Ctrl.x_axis_min = sinc4Ctrl.x_axis_phy_min;
                sinc4Ctrl.x_axis_max = sinc4Ctrl.x_axis_phy_max;
            }
            else
            {
                lblMINunit.Content = "";
                lblMAXunit.Content = "";

                sinc4Ctrl.x_axis_min = sinc4Ctrl.x_axis_norm_min;
                sinc4Ctrl.x_axis_max = sinc4Ctrl.x_axis_norm_max;
            }

            txtMinH.NumberDouble = sinc4Ctrl.x_axis_min;
            txtMaxH.NumberDouble = sinc4Ctrl.x_axis_max;

        }


        public void OverSamplingRatioUpdate()
        {
            // A rate of 0 would divide by zero, so ERROR is shown instead.
            if (txtOutputSampleRate.NumberUint != 0)
            {
                double oSR = sinc4Ctrl.fMod / txtOutputSampleRate.NumberUint;

                txtOverSamplingRatio.Text = oSR.ToString();
            }
            else
            {
                txtOverSamplingRatio.Text = "ERROR";
            }
        }

        public void UpdateRatio()
        {
            // Skips everything while txtRatio is still null.
            if (txtRatio != null)
            {
                // An item whose text starts with "OSR" takes the ratio from the editable text box;
                // any other item's text is itself the ratio and must parse as an unsigned integer.
                if (cmbOSR.SelectedValue.ToString().StartsWith("OSR"))
                {
                    g_OSRm = true;
                    txtRatio.IsEnabled = true;
                    sinc4Ctrl.Ratio = txtRatio.NumberUint;
                }
                else
                {
                    g_OSRm = false;
                    txtRatio.IsEnabled = false;
                    sinc4Ctrl.Ratio = uint.Parse(cmbOSR.SelectedValue.ToString());
                }
            }
        }

        public void UpdateDataNums()
        {
            // With no averaging count selected, 1 keeps the output-rate divisor non-zero.
            if (cmbAvgDataNum.SelectedIndex == -1)
            {
                g_DataNums = 1;
            }
            else
            {
                g_DataNums = int.Parse(cmbAvgDataNum.SelectedValue.ToString());
            }
        }
    }
}
