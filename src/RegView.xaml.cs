/*
 * Edits the AFE, DSAD0 and DSAD1 register selections held in the shared RegParam, and keeps the
 * controls, derived values and packed register view in step with them. Each combo box, number box
 * and channel checkbox writes its choice into regParam and then calls UpdateView. UpdateView runs
 * UpdateCB first, which applies enable, force and error-colour rules and may also rewrite
 * regParam. It then runs UpdateLabel for clock rates and reference voltages, and finally
 * UpdateRegVal, which packs the values through rx23Reg and refreshes the register tab. The six
 * channels of each DSAD share one set of per-channel controls: dsad0_sel_ch and dsad1_sel_ch
 * choose which array entry they show and edit, and the channel-switch handlers reload them.
 * Param2View and the channel switches clear MainWindow.InitializeComplete while they set controls,
 * so the combo handlers ignore those changes, and restore it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BELNONIA
{
    /// <summary>
    /// RegView.xaml の相互作用ロジック
    /// </summary>
    public partial class RegView : UserControl
    {
        /// <summary>
        /// Shared App-wide settings object. Every handler stores a SelectedIndex into one of its
        /// sel_ fields, and Param2View copies those fields back into the controls. Per-channel
        /// fields are arrays indexed by dsad0_sel_ch or dsad1_sel_ch.
        /// </summary>
        public RegParam regParam;
        /// <summary>
        /// App-wide packer, bound to regParam in the constructor. UpdateRegVal calls SetReg on it
        /// after every rule pass, so the register values follow the selections as UpdateCB left
        /// them.
        /// </summary>
        public Rx23reg rx23Reg;
        /// <summary>
        /// Main window whose InitializeComplete flag every combo handler tests first. While the
        /// flag is false, a SelectionChanged changes only the control and leaves regParam alone.
        /// </summary>
        private MainWindow g_MainWindow;
        /// <summary>
        /// Register tab view, assigned from outside after construction. UpdateRegVal refreshes it
        /// only once it is set, which matters for the UpdateView run inside the constructor.
        /// </summary>
        public RegTab regTab;
        /// <summary>
        /// Set to true by every UpdateView and cleared as the last step of the constructor. It
        /// therefore turns true only after some edit or external update has run since the view was
        /// built.
        /// </summary>
        public bool modify;

        /// <summary>
        /// Brush for a control in its normal state: the system control-text colour.
        /// </summary>
        public SolidColorBrush nmlbrush_;
        /// <summary>
        /// Red brush for rule violations. Rules paint through ErrorBrush rather than this field, so
        /// that IsError is set as well.
        /// </summary>
        public SolidColorBrush errbrush_;
        /// <summary>
        /// System gray-text brush, used for bias and excitation combos that are disabled and not in
        /// conflict.
        /// </summary>
        public SolidColorBrush graybrush_;

        /// <summary>
        /// Channel, 0 to 5, of DSAD0 whose per-channel settings the shared DSAD0 controls currently
        /// show and edit. Every per-channel DSAD0 array access uses it as the index, and
        /// CB_DSAD0_CH_SelectionChanged sets it.
        /// </summary>
        public int dsad0_sel_ch = 0;
        /// <summary>
        /// Same role as dsad0_sel_ch, for DSAD1; CB_DSAD1_CH_SelectionChanged sets it.
        /// </summary>
        public int dsad1_sel_ch = 0;

        /// <summary>
        /// Cleared at the start of each UpdateView and set by any read of ErrorBrush during that
        /// pass. Afterwards it tells whether at least one rule painted a control red.
        /// </summary>
        public bool IsError { get; set; }
        /// <summary>
        /// Reading this property has a side effect: it flags IsError before handing back the red
        /// brush. Every error colouring must therefore go through here for the flag to stay
        /// accurate.
        /// </summary>
        public SolidColorBrush ErrorBrush { get { IsError = true; return errbrush_; } }

        /// <summary>
        /// Wires the view to the shared App objects and fills each combo box with its field's
        /// names() list. It then attaches the handlers, loads the stored selections into the
        /// controls and runs one full rule pass.
        /// </summary>
        public RegView()
        {
            // Builds the XAML controls. regParam is still null at this point, which is why the
            // channel-switch handlers test it before use.
            InitializeComponent();
            g_MainWindow = ((MainWindow)Application.Current.MainWindow);

            nmlbrush_ = SystemColors.ControlTextBrush;
            errbrush_ = new SolidColorBrush(Colors.Red);
            graybrush_ = SystemColors.GrayTextBrush;

            // The App instance holds the single RegParam that other views share; this view reads
            // and writes it in place.
            regParam = ((App)Application.Current).regParam;
            // Any code that raises regParam's UpdateFuncs now re-runs this view's whole rule pass.
            regParam.UpdateFuncs += UpdateView;

            rx23Reg = ((App)Application.Current).rx23Reg;
            // Binds the packer to the same RegParam before the first SetReg call in UpdateRegVal.
            rx23Reg.SetParam(regParam);

            // OPCR
            CB_OPCR_DSAD0_EN.ItemsSource = regParam.afe_opcr_dsad0_en_.names();
            // Each list comes from the field's names(), so a combo's SelectedIndex equals that
            // field's sel_ index. The handlers depend on this when they copy SelectedIndex
            // straight into sel_.
            CB_OPCR_DSAD0_EN.SelectionChanged += CB_OPCR_DSAD0_EN_SelectionChanged;

            CB_OPCR_DSAD1_EN.ItemsSource = regParam.afe_opcr_dsad1_en_.names();
            CB_OPCR_DSAD1_EN.SelectionChanged += CB_OPCR_DSAD1_EN_SelectionChanged;

            // CCR_cnfg
            CB_DSAD0_CCR_LPMD.ItemsSource = regParam.dsad0_ccr_lpmd_.names();
            CB_DSAD0_CCR_LPMD.SelectionChanged += CB_DSAD0_CCR_LPMD_SelectionChanged;

            CB_DSAD0_CCR_CLKDIV.ItemsSource = regParam.dsad0_ccr_clkdiv_.names();
            CB_DSAD0_CCR_CLKDIV.SelectionChanged += CB_DSAD0_CCR_CLKDIV_SelectionChanged;

            CB_DSAD1_CCR_LPMD.ItemsSource = regParam.dsad1_ccr_lpmd_.names();
            CB_DSAD1_CCR_LPMD.SelectionChanged += CB_DSAD1_CCR_LPMD_SelectionChanged;

            CB_DSAD1_CCR_CLKDIV.ItemsSource = regParam.dsad1_ccr_clkdiv_.names();
            CB_DSAD1_CCR_CLKDIV.SelectionChanged += CB_DSAD1_CCR_CLKDIV_SelectionChanged;

            // DSADmISR
            CB_AFE_DS00ISR_RSEL_2_3.ItemsSource = regParam.afe_ds0CHisr_rsel_2_3_[0].names();
            // Per-channel fields fill their list from entry [0]. Switching channel changes only
            // SelectedIndex, so every channel of a field is expected to offer the same choices.
            CB_AFE_DS00ISR_RSEL_2_3.SelectionChanged += CB_AFE_DS00ISR_RSEL_2_3_SelectionChanged;

            CB_AFE_DS00ISR_PSEL.ItemsSource = regParam.afe_ds0CHisr_psel_[0].names();
            CB_AFE_DS00ISR_PSEL.SelectionChanged += CB_AFE_DS00ISR_PSEL_SelectionChanged;

            CB_AFE_DS00ISR_NSEL.ItemsSource = regParam.afe_ds0CHisr_nsel_[0].names();
            CB_AFE_DS00ISR_NSEL.SelectionChanged += CB_AFE_DS00ISR_NSEL_0_SelectionChanged;

            CB_AFE_DS10ISR_PSEL.ItemsSource = regParam.afe_ds1CHisr_psel_[0].names();
            CB_AFE_DS10ISR_PSEL.SelectionChanged += CB_AFE_DS10ISR_PSEL_SelectionChanged;

            CB_AFE_DS10ISR_NSEL.ItemsSource = regParam.afe_ds1CHisr_nsel_[0].names();
            CB_AFE_DS10ISR_NSEL.SelectionChanged += CB_AFE_DS10ISR_NSEL_SelectionChanged;

            // DSADmCR0
            CB_DSAD0_CR0_GAIN.ItemsSource = regParam.dsad0_crCH_gain_[0].names();
            // The gain choice loaded into this combo decides in UpdateCB whether the buffer combos
            // below can be changed.
            CB_DSAD0_CR0_GAIN.SelectionChanged += CB_DSAD0_CR0_GAIN_SelectionChanged;

            CB_DSAD0_CR0_BUFP.ItemsSource = regParam.dsad0_crCH_bufp_[0].names();
            CB_DSAD0_CR0_BUFP.SelectionChanged += CB_DSAD0_CR0_BUFP_SelectionChanged;

            CB_DSAD0_CR0_BUFN.ItemsSource = regParam.dsad0_crCH_bufn_[0].names();
            CB_DSAD0_CR0_BUFN.SelectionChanged += CB_DSAD0_CR0_BUFN_SelectionChanged;

            CB_DSAD1_CR0_GAIN.ItemsSource = regParam.dsad1_crCH_gain_[0].names();
            CB_DSAD1_CR0_GAIN.SelectionChanged += CB_DSAD1_CR0_GAIN_SelectionChanged;

            CB_DSAD1_CR0_BUFP.ItemsSource = regParam.dsad1_crCH_bufp_[0].names();
            CB_DSAD1_CR0_BUFP.SelectionChanged += CB_DSAD1_CR0_BUFP_SelectionChanged;

            CB_DSAD1_CR0_BUFN.ItemsSource = regParam.dsad1_crCH_bufn_[0].names();
            CB_DSAD1_CR0_BUFN.SelectionChanged += CB_DSAD1_CR0_BUFN_SelectionChanged;

            // DSADmMR0
            CB_DSAD0_MR0_SDF.ItemsSource = regParam.dsad0_mrCH_sdf_[0].names();
            // SDF lists also come from channel 0's field, like the other per-channel groups.
            CB_DSAD0_MR0_SDF.SelectionChanged += CB_DSAD0_MR0_SDF_SelectionChanged;

            CB_DSAD1_MR0_SDF.ItemsSource = regParam.dsad1_mrCH_sdf_[0].names();
            CB_DSAD1_MR0_SDF.SelectionChanged += CB_DSAD1_MR0_SDF_SelectionChanged;

            // MR
            CB_DSAD0_DSAD1_MR_SYNCST.ItemsSource = regParam.dsad0_dsad1_mr_syncst_.names();
            // SYNCST is one field for both DSADs, not a per-channel array.
            CB_DSAD0_DSAD1_MR_SYNCST.SelectionChanged += CB_DSAD0_DSAD1_MR_SYNCST_SelectionChanged;

            // Voltage Reference Setting
            CB_AFE_OPCR_VREFEN.ItemsSource = regParam.afe_opcr_vrefen_.names();
            // VREFEN is a single chip-level choice that both DSADs' reference rules read.
            CB_AFE_OPCR_VREFEN.SelectionChanged += CB_AFE_OPCR_VREFEN_SelectionChanged;

            CB_AFE_DS00ISR_RSEL_2_3.ItemsSource = regParam.afe_ds0CHisr_rsel_2_3_[0].names();
            CB_AFE_DS00ISR_RSEL_2_3.SelectionChanged += CB_AFE_DS00ISR_RSEL_2_3_SelectionChanged;
            // The RSEL_1 and RSEL_0 handlers read the index from the sender rather than from a
            // named control.
            CB_AFE_DS00ISR_RSEL_1.ItemsSource = regParam.afe_ds0CHisr_rsel_1_[0].names();
            CB_AFE_DS00ISR_RSEL_1.SelectionChanged += CB_AFE_DS00ISR_RSEL_1_SelectionChanged;
            CB_AFE_DS00ISR_RSEL_0.ItemsSource = regParam.afe_ds0CHisr_rsel_0_[0].names();
            CB_AFE_DS00ISR_RSEL_0.SelectionChanged += CB_AFE_DS00ISR_RSEL_0_SelectionChanged;

            CB_AFE_DS10ISR_RSEL_2_3.ItemsSource = regParam.afe_ds1CHisr_rsel_2_3_[0].names();
            CB_AFE_DS10ISR_RSEL_2_3.SelectionChanged += CB_AFE_DS10ISR_RSEL_2_3_SelectionChanged;
            CB_AFE_DS10ISR_RSEL_1.ItemsSource = regParam.afe_ds1CHisr_rsel_1_[0].names();
            CB_AFE_DS10ISR_RSEL_1.SelectionChanged += CB_AFE_DS10ISR_RSEL_1_SelectionChanged;
            CB_AFE_DS10ISR_RSEL_0.ItemsSource = regParam.afe_ds1CHisr_rsel_0_[0].names();
            CB_AFE_DS10ISR_RSEL_0.SelectionChanged += CB_AFE_DS10ISR_RSEL_0_SelectionChanged;

            // BIAS area
            CB_AFE_OPCR_VBIASEN.ItemsSource = regParam.afe_opcr_vbiasen_.names();
            CB_AFE_OPCR_VBIASEN.SelectionChanged += CB_AFE_OPCR_VBIASEN_SelectionChanged;

            CB_AFE_VBOSR_VBIASEN0.ItemsSource = regParam.afe_vbosr_vbiasen0_.names();
            // VBIASEN0 to VBIASEN11 are kept in this numeric order, because UpdateCB compares each
            // terminal's position with the IEXC selections.
            CB_AFE_VBOSR_VBIASEN0.SelectionChanged += CB_AFE_VBOSR_VBIASEN0_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN1.ItemsSource = regParam.afe_vbosr_vbiasen1_.names();
            CB_AFE_VBOSR_VBIASEN1.SelectionChanged += CB_AFE_VBOSR_VBIASEN1_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN2.ItemsSource = regParam.afe_vbosr_vbiasen2_.names();
            CB_AFE_VBOSR_VBIASEN2.SelectionChanged += CB_AFE_VBOSR_VBIASEN2_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN3.ItemsSource = regParam.afe_vbosr_vbiasen3_.names();
            CB_AFE_VBOSR_VBIASEN3.SelectionChanged += CB_AFE_VBOSR_VBIASEN3_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN4.ItemsSource = regParam.afe_vbosr_vbiasen4_.names();
            CB_AFE_VBOSR_VBIASEN4.SelectionChanged += CB_AFE_VBOSR_VBIASEN4_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN5.ItemsSource = regParam.afe_vbosr_vbiasen5_.names();
            CB_AFE_VBOSR_VBIASEN5.SelectionChanged += CB_AFE_VBOSR_VBIASEN5_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN6.ItemsSource = regParam.afe_vbosr_vbiasen6_.names();
            CB_AFE_VBOSR_VBIASEN6.SelectionChanged += CB_AFE_VBOSR_VBIASEN6_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN7.ItemsSource = regParam.afe_vbosr_vbiasen7_.names();
            CB_AFE_VBOSR_VBIASEN7.SelectionChanged += CB_AFE_VBOSR_VBIASEN7_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN8.ItemsSource = regParam.afe_vbosr_vbiasen8_.names();
            CB_AFE_VBOSR_VBIASEN8.SelectionChanged += CB_AFE_VBOSR_VBIASEN8_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN9.ItemsSource = regParam.afe_vbosr_vbiasen9_.names();
            CB_AFE_VBOSR_VBIASEN9.SelectionChanged += CB_AFE_VBOSR_VBIASEN9_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN10.ItemsSource = regParam.afe_vbosr_vbiasen10_.names();
            CB_AFE_VBOSR_VBIASEN10.SelectionChanged += CB_AFE_VBOSR_VBIASEN10_SelectionChanged;
            CB_AFE_VBOSR_VBIASEN11.ItemsSource = regParam.afe_vbosr_vbiasen11_.names();
            CB_AFE_VBOSR_VBIASEN11.SelectionChanged += CB_AFE_VBOSR_VBIASEN11_SelectionChanged;

            CB_AFE_OPCR_IEXCEN.ItemsSource = regParam.afe_opcr_iexcen_.names();
            CB_AFE_OPCR_IEXCEN.SelectionChanged += CB_AFE_OPCR_IEXCEN_SelectionChanged;

            // MODE and CURRENT together drive two rules in UpdateCB: the 4ch current error colour,
            // and the disabling of IEXC2SEL and IEXC3SEL in 2ch mode.
            CB_AFE_EXCCR_MODE.ItemsSource = regParam.afe_exccr_mode_.names();
            CB_AFE_EXCCR_MODE.SelectionChanged += CB_AFE_EXCCR_MODE_SelectionChanged;
            CB_AFE_EXCCR_CURRENT.ItemsSource = regParam.afe_exccr_current_.names();
            CB_AFE_EXCCR_CURRENT.SelectionChanged += CB_AFE_EXCCR_CURRENT_SelectionChanged;

            // Each IEXCnSEL index is treated in UpdateCB as a bias terminal number and matched
            // against VBIASEN0 to VBIASEN11.
            CB_AFE_EXCOSR_IEXC0SEL.ItemsSource = regParam.afe_excosr_iexc0sel_.names();
            CB_AFE_EXCOSR_IEXC0SEL.SelectionChanged += CB_AFE_EXCOSR_IEXC0SEL_SelectionChanged;
            CB_AFE_EXCOSR_IEXC1SEL.ItemsSource = regParam.afe_excosr_iexc1sel_.names();
            CB_AFE_EXCOSR_IEXC1SEL.SelectionChanged += CB_AFE_EXCOSR_IEXC1SEL_SelectionChanged;
            CB_AFE_EXCOSR_IEXC2SEL.ItemsSource = regParam.afe_excosr_iexc2sel_.names();
            CB_AFE_EXCOSR_IEXC2SEL.SelectionChanged += CB_AFE_EXCOSR_IEXC2SEL_SelectionChanged;
            CB_AFE_EXCOSR_IEXC3SEL.ItemsSource = regParam.afe_excosr_iexc3sel_.names();
            CB_AFE_EXCOSR_IEXC3SEL.SelectionChanged += CB_AFE_EXCOSR_IEXC3SEL_SelectionChanged;

            CB_AFE_LSWC_LSWEN.ItemsSource = regParam.afe_lswc_lswen_.names();
            CB_AFE_LSWC_LSWEN.SelectionChanged += CB_AFE_LSWC_LSWEN_SelectionChanged;

            CB_AFE_OPCR_DSADLVM.ItemsSource = regParam.afe_opcr_dsadlvm_.names();
            // The DSADLVM combo's foreground is driven by the AVCC0 check in UpdateDSADLVM.
            CB_AFE_OPCR_DSADLVM.SelectionChanged += CB_AFE_OPCR_DSADLVM_SelectionChanged;

            // A number box calls its CheckFunc with itself. Each handler copies NumberDouble into
            // regParam and returns true, so every value the box accepts is stored.
            ED_PCLKB.CheckFunc += ED_PCLKB_Check;
            ED_AVCC0.CheckFunc += ED_AVCC0_Check;
            ED_REF0N.CheckFunc += ED_REF0N_Check;
            ED_REF0P.CheckFunc += ED_REF0P_Check;
            ED_REF1N.CheckFunc += ED_REF1N_Check;
            ED_REF1P.CheckFunc += ED_REF1P_Check;

            // All six DSAD0 boxes share one Checked and one Unchecked handler. Each box's
            // DataContext holds its channel number, which the handler parses.
            CK_DSAD0_CH0.Checked += CK_DSAD0_CH_Checked;
            CK_DSAD0_CH0.Unchecked += CK_DSAD0_CH_Unchecked;
            CK_DSAD0_CH1.Checked += CK_DSAD0_CH_Checked;
            CK_DSAD0_CH1.Unchecked += CK_DSAD0_CH_Unchecked;
            CK_DSAD0_CH2.Checked += CK_DSAD0_CH_Checked;
            CK_DSAD0_CH2.Unchecked += CK_DSAD0_CH_Unchecked;
            CK_DSAD0_CH3.Checked += CK_DSAD0_CH_Checked;
            CK_DSAD0_CH3.Unchecked += CK_DSAD0_CH_Unchecked;
            CK_DSAD0_CH4.Checked += CK_DSAD0_CH_Checked;
            CK_DSAD0_CH4.Unchecked += CK_DSAD0_CH_Unchecked;
            CK_DSAD0_CH5.Checked += CK_DSAD0_CH_Checked;
            CK_DSAD0_CH5.Unchecked += CK_DSAD0_CH_Unchecked;

            CK_DSAD1_CH0.Checked += CK_DSAD1_CH_Checked;
            CK_DSAD1_CH0.Unchecked += CK_DSAD1_CH_Unchecked;
            CK_DSAD1_CH1.Checked += CK_DSAD1_CH_Checked;
            CK_DSAD1_CH1.Unchecked += CK_DSAD1_CH_Unchecked;
            CK_DSAD1_CH2.Checked += CK_DSAD1_CH_Checked;
            CK_DSAD1_CH2.Unchecked += CK_DSAD1_CH_Unchecked;
            CK_DSAD1_CH3.Checked += CK_DSAD1_CH_Checked;
            CK_DSAD1_CH3.Unchecked += CK_DSAD1_CH_Unchecked;
            CK_DSAD1_CH4.Checked += CK_DSAD1_CH_Checked;
            CK_DSAD1_CH4.Unchecked += CK_DSAD1_CH_Unchecked;
            CK_DSAD1_CH5.Checked += CK_DSAD1_CH_Checked;
            CK_DSAD1_CH5.Unchecked += CK_DSAD1_CH_Unchecked;


            // Controls are loaded first so that the rule pass in UpdateView reads the stored
            // selections rather than the XAML defaults.
            Param2View();
            UpdateView();

            // UpdateView has just set modify; clearing it marks the freshly loaded state as
            // unchanged.
            modify = false;
        }

        /// <summary>
        /// Copies every stored selection from regParam into the controls. The per-channel fields
        /// use the channel selected now for each converter. The handlers stay quiet while the
        /// controls are loaded, as in the constructor, so no rule reads a neighbour not loaded
        /// yet; the caller then runs UpdateView once.
        /// </summary>
        public void Param2View()
        {
            // The previous flag value is kept and restored at the end, rather than set to true. A
            // call made while startup is still in progress therefore leaves the flag false.
            bool complete = g_MainWindow.InitializeComplete;
            g_MainWindow.InitializeComplete = false;

            //-----------------------------
            // OPCR
            //-----------------------------
            // DSADmEN
            CB_OPCR_DSAD0_EN.SelectedIndex = regParam.afe_opcr_dsad0_en_.sel_;

            // DSADmEN
            CB_OPCR_DSAD1_EN.SelectedIndex = regParam.afe_opcr_dsad1_en_.sel_;

            //-----------------------------
            // CCR_cnfg
            //-----------------------------
            // DSADmCCR.LPMD
            CB_DSAD0_CCR_LPMD.SelectedIndex = regParam.dsad0_ccr_lpmd_.sel_;

            // DSADmCCR.CLKDIV
            CB_DSAD0_CCR_CLKDIV.SelectedIndex = regParam.dsad0_ccr_clkdiv_.sel_;

            // DSADmCCR.LPMD
            CB_DSAD1_CCR_LPMD.SelectedIndex = regParam.dsad1_ccr_lpmd_.sel_;

            // DSADmCCR.CLKDIV
            CB_DSAD1_CCR_CLKDIV.SelectedIndex = regParam.dsad1_ccr_clkdiv_.sel_;

            //-----------------------------
            // DSADmISR
            //-----------------------------
            // 12to1chm5.DS0CH0ISR.RSEL[2-3]
            CB_AFE_DS00ISR_RSEL_2_3.SelectedIndex = regParam.afe_ds0CHisr_rsel_2_3_[dsad0_sel_ch].sel_;

            // 12to1chm5.DS0CH0ISR.PSEL
            if (regParam.afe_ds0CHisr_tempsen[dsad0_sel_ch].sel_ == 1) // チップ内部温度ならば
            {
                // Index 14 is the entry that UpdateCB and the channel switch treat as the
                // temperature sensor. psel_ keeps the channel's last non-TEMPS choice, so the
                // tempsen flag has to be tested first or the stored psel_ would hide it.
                CB_AFE_DS00ISR_PSEL.SelectedIndex = 14;
            }
            else
            {
                // No temperature flag is set for this channel, so its stored positive-input index
                // is shown as is.
                CB_AFE_DS00ISR_PSEL.SelectedIndex = regParam.afe_ds0CHisr_psel_[dsad0_sel_ch].sel_;
            }

            // 12to1chm5.DS0CH0ISR.NSEL
            CB_AFE_DS00ISR_NSEL.SelectedIndex = regParam.afe_ds0CHisr_nsel_[dsad0_sel_ch].sel_;

            // 12to1chm5.DS1CH0ISR.PSEL
            CB_AFE_DS10ISR_PSEL.SelectedIndex = regParam.afe_ds1CHisr_psel_[dsad1_sel_ch].sel_;

            // 12to1chm5.DS1CH0ISR.NSEL
            CB_AFE_DS10ISR_NSEL.SelectedIndex = regParam.afe_ds1CHisr_nsel_[dsad1_sel_ch].sel_;

            //-----------------------------
            // DSADmCR0
            //-----------------------------
            // DSADmCR0.GAIN
            CB_DSAD0_CR0_GAIN.SelectedIndex = regParam.dsad0_crCH_gain_[dsad0_sel_ch].sel_;

            // DSADmCR0.BUFP
            CB_DSAD0_CR0_BUFP.SelectedIndex = regParam.dsad0_crCH_bufp_[dsad0_sel_ch].sel_;

            // DSADmCR0.BUFN
            CB_DSAD0_CR0_BUFN.SelectedIndex = regParam.dsad0_crCH_bufn_[dsad0_sel_ch].sel_;

            // DSADmCR0.GAIN
            CB_DSAD1_CR0_GAIN.SelectedIndex = regParam.dsad1_crCH_gain_[dsad1_sel_ch].sel_;

            // DSADmCR0.BUFP
            CB_DSAD1_CR0_BUFP.SelectedIndex = regParam.dsad1_crCH_bufp_[dsad1_sel_ch].sel_;

            // DSADmCR0.BUFN
            CB_DSAD1_CR0_BUFN.SelectedIndex = regParam.dsad1_crCH_bufn_[dsad1_sel_ch].sel_;

            //-----------------------------
            // DSADmMR0
            //-----------------------------
            // DSADmMR0.SDF
            CB_DSAD0_MR0_SDF.SelectedIndex = regParam.dsad0_mrCH_sdf_[dsad0_sel_ch].sel_;

            // DSADmMR0.SDF
            CB_DSAD1_MR0_SDF.SelectedIndex = regParam.dsad1_mrCH_sdf_[dsad1_sel_ch].sel_;

            //-----------------------------
            // MR
            //-----------------------------
            // DSADmMR0.SYNCST
            CB_DSAD0_DSAD1_MR_SYNCST.SelectedIndex = regParam.dsad0_dsad1_mr_syncst_.sel_;

            //-----------------------------
            // AFE0FVRCR
            //-----------------------------
            // VREFEN
            CB_AFE_OPCR_VREFEN.SelectedIndex = regParam.afe_opcr_vrefen_.sel_;

            //-----------------------------
            // 12to1chm0
            //-----------------------------
            CB_AFE_DS00ISR_RSEL_2_3.SelectedIndex = regParam.afe_ds0CHisr_rsel_2_3_[dsad0_sel_ch].sel_;
            // RSEL_2_3 picks the reference source, and the two lower-bit combos are loaded for the
            // same selected channel. UpdateCB later forces both to 0 when the source is AVCC0 or
            // REFOUT.
            CB_AFE_DS00ISR_RSEL_1.SelectedIndex = regParam.afe_ds0CHisr_rsel_1_[dsad0_sel_ch].sel_;
            CB_AFE_DS00ISR_RSEL_0.SelectedIndex = regParam.afe_ds0CHisr_rsel_0_[dsad0_sel_ch].sel_;

            // 12to1chm5
            CB_AFE_DS10ISR_RSEL_2_3.SelectedIndex = regParam.afe_ds1CHisr_rsel_2_3_[dsad1_sel_ch].sel_;
            CB_AFE_DS10ISR_RSEL_1.SelectedIndex = regParam.afe_ds1CHisr_rsel_1_[dsad1_sel_ch].sel_;
            CB_AFE_DS10ISR_RSEL_0.SelectedIndex = regParam.afe_ds1CHisr_rsel_0_[dsad1_sel_ch].sel_;

            //-----------------------------
            // BIAS area
            //-----------------------------
            // VBIASEN
            CB_AFE_OPCR_VBIASEN.SelectedIndex = regParam.afe_opcr_vbiasen_.sel_;

            // VBIASEN0-11
            CB_AFE_VBOSR_VBIASEN0.SelectedIndex = regParam.afe_vbosr_vbiasen0_.sel_;
            CB_AFE_VBOSR_VBIASEN1.SelectedIndex = regParam.afe_vbosr_vbiasen1_.sel_;
            CB_AFE_VBOSR_VBIASEN2.SelectedIndex = regParam.afe_vbosr_vbiasen2_.sel_;
            CB_AFE_VBOSR_VBIASEN3.SelectedIndex = regParam.afe_vbosr_vbiasen3_.sel_;
            CB_AFE_VBOSR_VBIASEN4.SelectedIndex = regParam.afe_vbosr_vbiasen4_.sel_;
            CB_AFE_VBOSR_VBIASEN5.SelectedIndex = regParam.afe_vbosr_vbiasen5_.sel_;
            CB_AFE_VBOSR_VBIASEN6.SelectedIndex = regParam.afe_vbosr_vbiasen6_.sel_;
            CB_AFE_VBOSR_VBIASEN7.SelectedIndex = regParam.afe_vbosr_vbiasen7_.sel_;
            CB_AFE_VBOSR_VBIASEN8.SelectedIndex = regParam.afe_vbosr_vbiasen8_.sel_;
            CB_AFE_VBOSR_VBIASEN9.SelectedIndex = regParam.afe_vbosr_vbiasen9_.sel_;
            CB_AFE_VBOSR_VBIASEN10.SelectedIndex = regParam.afe_vbosr_vbiasen10_.sel_;
            CB_AFE_VBOSR_VBIASEN11.SelectedIndex = regParam.afe_vbosr_vbiasen11_.sel_;

            // IEXCEN
            CB_AFE_OPCR_IEXCEN.SelectedIndex = regParam.afe_opcr_iexcen_.sel_;

            // EXCCR.MODE
            CB_AFE_EXCCR_MODE.SelectedIndex = regParam.afe_exccr_mode_.sel_;
            CB_AFE_EXCCR_CURRENT.SelectedIndex = regParam.afe_exccr_current_.sel_;

            // IEXC0-3SEL
            CB_AFE_EXCOSR_IEXC0SEL.SelectedIndex = regParam.afe_excosr_iexc0sel_.sel_;
            CB_AFE_EXCOSR_IEXC1SEL.SelectedIndex = regParam.afe_excosr_iexc1sel_.sel_;
            CB_AFE_EXCOSR_IEXC2SEL.SelectedIndex = regParam.afe_excosr_iexc2sel_.sel_;
            CB_AFE_EXCOSR_IEXC3SEL.SelectedIndex = regParam.afe_excosr_iexc3sel_.sel_;

            // LSWEN
            CB_AFE_LSWC_LSWEN.SelectedIndex = regParam.afe_lswc_lswen_.sel_;

            // DSADLVM
            CB_AFE_OPCR_DSADLVM.SelectedIndex = regParam.afe_opcr_dsadlvm_.sel_;

            // PCLKB
            ED_PCLKB.Text = regParam.pclkb_.ToString();

            // AVCC0
            ED_AVCC0.Text = regParam.avcc0_.ToString();

            //REF0N, REF0P, REF1N, REF1P
            ED_REF0N.Text = regParam.ref0n_.ToString();
            // The four reference voltages become a DSAD reference when RSEL_2_3 is index 2 or 3.
            ED_REF0P.Text = regParam.ref0p_.ToString();
            ED_REF1N.Text = regParam.ref1n_.ToString();
            ED_REF1P.Text = regParam.ref1p_.ToString();

            //DSAD0 channel
            CK_DSAD0_CH0.IsChecked = !((regParam.dsad0_mr_chen_.val_ & (1 << 8)) > 0);
            // A set bit 8+ch in dsad0_mr_chen_.val_ leaves channel ch out, so each box is checked
            // when its bit is clear. Example: val_ 0x0A00 has bits 9 and 11 set, so CH1 and CH3
            // show unchecked and the other four show checked.
            CK_DSAD0_CH1.IsChecked = !((regParam.dsad0_mr_chen_.val_ & (1 << 9)) > 0);
            CK_DSAD0_CH2.IsChecked = !((regParam.dsad0_mr_chen_.val_ & (1 << 10)) > 0);
            CK_DSAD0_CH3.IsChecked = !((regParam.dsad0_mr_chen_.val_ & (1 << 11)) > 0);
            CK_DSAD0_CH4.IsChecked = !((regParam.dsad0_mr_chen_.val_ & (1 << 12)) > 0);
            CK_DSAD0_CH5.IsChecked = !((regParam.dsad0_mr_chen_.val_ & (1 << 13)) > 0);

            //DSAD1 channel
            CK_DSAD1_CH0.IsChecked = !((regParam.dsad1_mr_chen_.val_ & (1 << 8)) > 0);
            // Same bit layout for DSAD1: bits 8 to 13 stand for channels 0 to 5.
            CK_DSAD1_CH1.IsChecked = !((regParam.dsad1_mr_chen_.val_ & (1 << 9)) > 0);
            CK_DSAD1_CH2.IsChecked = !((regParam.dsad1_mr_chen_.val_ & (1 << 10)) > 0);
            CK_DSAD1_CH3.IsChecked = !((regParam.dsad1_mr_chen_.val_ & (1 << 11)) > 0);
            CK_DSAD1_CH4.IsChecked = !((regParam.dsad1_mr_chen_.val_ & (1 << 12)) > 0);
            CK_DSAD1_CH5.IsChecked = !((regParam.dsad1_mr_chen_.val_ & (1 << 13)) > 0);

            // Restores the caller's flag, so the handlers respond to users again only if the flag
            // was true before.
            g_MainWindow.InitializeComplete = complete;
        }

        #region//周辺回路・電圧基準設定
        /// <summary>
        /// Stores the new REF1P and re-runs all rules. REF1P minus REF1N becomes the reference of a
        /// channel whose RSEL_2_3 index is 3.
        /// </summary>
        private bool ED_REF1P_Check(NumberBox numberBox)
        {
            regParam.ref1p_ = numberBox.NumberDouble;
            UpdateView();
            return true;
        }

        /// <summary>
        /// Stores REF1N, the lower end of the reference used for RSEL_2_3 index 3.
        /// </summary>
        private bool ED_REF1N_Check(NumberBox numberBox)
        {
            regParam.ref1n_ = numberBox.NumberDouble;
            UpdateView();
            return true;
        }

        /// <summary>
        /// Stores REF0P. REF0P minus REF0N is the reference for RSEL_2_3 index 2.
        /// </summary>
        private bool ED_REF0P_Check(NumberBox numberBox)
        {
            regParam.ref0p_ = numberBox.NumberDouble;
            UpdateView();
            return true;
        }

        /// <summary>
        /// Stores REF0N, the lower end of the reference used for index 2.
        /// </summary>
        private bool ED_REF0N_Check(NumberBox numberBox)
        {
            regParam.ref0n_ = numberBox.NumberDouble;
            UpdateView();
            return true;
        }

        /// <summary>
        /// AVCC0 feeds three places: the DSADLVM colour check, the reference for RSEL_2_3 index 0,
        /// and T_VBIAS, which shows half of AVCC0. UpdateDSADLVM runs here and once more inside
        /// UpdateView through UpdateCB.
        /// </summary>
        private bool ED_AVCC0_Check(NumberBox numberBox)
        {
            regParam.avcc0_ = numberBox.NumberDouble;
            UpdateDSADLVM();
            UpdateView();
            return true;
        }

        /// <summary>
        /// Stores PCLKB. UpdateLabel parses ED_PCLKB.Text itself, not regParam.pclkb_, to derive
        /// FDR and FMOD.
        /// </summary>
        private bool ED_PCLKB_Check(NumberBox numberBox)
        {
            regParam.pclkb_ = numberBox.NumberDouble;
            UpdateView();
            return true;
        }

        #endregion

        #region//OPCR

        /// <summary>
        /// Stores the DSAD0 enable choice. Synchronised start needs both DSADs, so when index 0
        /// turns DSAD0 off, SYNCST is dropped to 0 in regParam and in its combo before the rule
        /// pass.
        /// </summary>
        private void CB_OPCR_DSAD0_EN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This flag is false while Param2View or a channel switch loads controls. A load then
            // neither writes back into regParam nor triggers nested rule passes.
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_opcr_dsad0_en_.sel_ = CB_OPCR_DSAD0_EN.SelectedIndex;

                // DSAD0が無効なら同期開始のビットも0にする
                if (regParam.afe_opcr_dsad0_en_.sel_ == 0)
                {
                    regParam.dsad0_dsad1_mr_syncst_.sel_ = 0;
                    // When the index actually changes, setting the combo raises its own handler.
                    // That handler stores the same 0 and runs a rule pass of its own.
                    CB_DSAD0_DSAD1_MR_SYNCST.SelectedIndex = regParam.dsad0_dsad1_mr_syncst_.sel_;
                }

                // The rule pass then also disables the SYNCST combo, because one DSAD is off.
                UpdateView();
            }
        }

        /// <summary>
        /// Mirror of the DSAD0 handler for DSAD1: index 0 also clears SYNCST.
        /// </summary>
        private void CB_OPCR_DSAD1_EN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_opcr_dsad1_en_.sel_ = CB_OPCR_DSAD1_EN.SelectedIndex;

                // DSAD1が無効なら同期開始のビットも0にする
                if (regParam.afe_opcr_dsad1_en_.sel_ == 0)
                {
                    regParam.dsad0_dsad1_mr_syncst_.sel_ = 0;
                    CB_DSAD0_DSAD1_MR_SYNCST.SelectedIndex = regParam.dsad0_dsad1_mr_syncst_.sel_;
                }

                UpdateView();
            }
        }

        #endregion

        #region//CCR設定

        /// <summary>
        /// Choosing LowPower makes UpdateLabel multiply the clock divisor by 4 and narrows the FMOD
        /// range that FModValid accepts.
        /// </summary>
        private void CB_DSAD0_CCR_LPMD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad0_ccr_lpmd_.sel_ = CB_DSAD0_CCR_LPMD.SelectedIndex;

                UpdateView();
            }
        }

        /// <summary>
        /// The CLKDIV index selects an entry of divList in UpdateLabel. Entries whose name contains
        /// "ABS" do not get the low-power ×4.
        /// </summary>
        private void CB_DSAD0_CCR_CLKDIV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad0_ccr_clkdiv_.sel_ = CB_DSAD0_CCR_CLKDIV.SelectedIndex;

                UpdateView();
            }
        }

        /// <summary>
        /// Same as the DSAD0 LPMD handler, for DSAD1.
        /// </summary>
        private void CB_DSAD1_CCR_LPMD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad1_ccr_lpmd_.sel_ = CB_DSAD1_CCR_LPMD.SelectedIndex;

                UpdateView();
            }
        }

        /// <summary>
        /// Same as the DSAD0 CLKDIV handler, for DSAD1.
        /// </summary>
        private void CB_DSAD1_CCR_CLKDIV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad1_ccr_clkdiv_.sel_ = CB_DSAD1_CCR_CLKDIV.SelectedIndex;

                UpdateView();
            }
        }

        #endregion

        #region//12to1chm1

        /// <summary>
        /// Handles the DSAD0 positive-input choice for the selected channel. The temperature choice
        /// is kept as a separate per-channel flag rather than a psel_ value, and the chip-wide
        /// temps enable follows whether any channel uses it.
        /// </summary>
        private void CB_AFE_DS00ISR_PSEL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                // The TEMPS entry is recognised by its text. Choosing it sets only the flag, so
                // psel_ keeps the channel's previous input choice.
                if (CB_AFE_DS00ISR_PSEL.SelectedValue.ToString() == "TEMPS")   // チップ内部温度ならば
                {
                    regParam.afe_ds0CHisr_tempsen[dsad0_sel_ch].sel_ = 1;
                }
                else
                {
                    // Any other entry stores its index and clears the flag, so this channel no
                    // longer counts toward the temps enable.
                    regParam.afe_ds0CHisr_psel_[dsad0_sel_ch].sel_ = CB_AFE_DS00ISR_PSEL.SelectedIndex;
                    regParam.afe_ds0CHisr_tempsen[dsad0_sel_ch].sel_ = 0;
                }

                // TEMPSをどこかのchで設定しているなら内部温度測定を有効にする
                bool te = false;
                // Scans all six DSAD0 channels, not just the selected one. Example: channels 1 and
                // 4 are flagged and channel 4 is changed to another input; te stays true through
                // channel 1, so the enable stays on.
                for (int i = 0; i < 6; i++)
                {
                    te = te || regParam.afe_ds0CHisr_tempsen[i].sel_ == 1;
                }

                if (te)
                {
                    regParam.afe_opcr_temps_en_.sel_ = 1;
                }
                else
                {
                    regParam.afe_opcr_temps_en_.sel_ = 0;
                }

                UpdateView();
            }
        }

        /// <summary>
        /// Stores the negative-input index for the selected DSAD0 channel. UpdateCB may overwrite
        /// it with 12 when PSEL is "Offset det".
        /// </summary>
        private void CB_AFE_DS00ISR_NSEL_0_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_ds0CHisr_nsel_[dsad0_sel_ch].sel_ = CB_AFE_DS00ISR_NSEL.SelectedIndex;

                UpdateView();
            }
        }
        #endregion

        #region//12to1chm5
        /// <summary>
        /// Stores the DSAD1 positive input for the selected channel. DSAD1 has no temperature flag
        /// in this view, so the index is stored as is.
        /// </summary>
        private void CB_AFE_DS10ISR_PSEL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_ds1CHisr_psel_[dsad1_sel_ch].sel_ = CB_AFE_DS10ISR_PSEL.SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the DSAD1 negative input; UpdateCB may force it to 12 under "Offset det".
        /// </summary>
        private void CB_AFE_DS10ISR_NSEL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_ds1CHisr_nsel_[dsad1_sel_ch].sel_ = CB_AFE_DS10ISR_NSEL.SelectedIndex;
                UpdateView();
            }
        }
        #endregion

        #region//周辺回路設定
        #region//DSADmGCr,CCR_cnfgr

        /// <summary>
        /// Stores the DSAD0 gain for the selected channel. Only the "Bypass" gain leaves BUFP and
        /// BUFN selectable; any other gain makes UpdateCB force both to index 1.
        /// </summary>
        private void CB_DSAD0_CR0_GAIN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad0_crCH_gain_[dsad0_sel_ch].sel_ = CB_DSAD0_CR0_GAIN.SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// A choice made here survives the following rule pass only under the "Bypass" gain.
        /// Otherwise UpdateCB resets it to 1.
        /// </summary>
        private void CB_DSAD0_CR0_BUFP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad0_crCH_bufp_[dsad0_sel_ch].sel_ = CB_DSAD0_CR0_BUFP.SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Same as BUFP: a choice is kept only with the "Bypass" gain.
        /// </summary>
        private void CB_DSAD0_CR0_BUFN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad0_crCH_bufn_[dsad0_sel_ch].sel_ = CB_DSAD0_CR0_BUFN.SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// DSAD1 gain for its selected channel, with the same Bypass rule for the buffers.
        /// </summary>
        private void CB_DSAD1_CR0_GAIN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad1_crCH_gain_[dsad1_sel_ch].sel_ = CB_DSAD1_CR0_GAIN.SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// DSAD1 BUFP; kept only while the DSAD1 gain is "Bypass".
        /// </summary>
        private void CB_DSAD1_CR0_BUFP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad1_crCH_bufp_[dsad1_sel_ch].sel_ = CB_DSAD1_CR0_BUFP.SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// DSAD1 BUFN; kept only while the DSAD1 gain is "Bypass".
        /// </summary>
        private void CB_DSAD1_CR0_BUFN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad1_crCH_bufn_[dsad1_sel_ch].sel_ = CB_DSAD1_CR0_BUFN.SelectedIndex;
                UpdateView();
            }
        }
        #endregion

        #region//DSADmMR_cnfgr
        /// <summary>
        /// Stores the DSAD0 SDF choice for the selected channel. UpdateCB ties only this combo's
        /// enabled state to DSAD0 being enabled.
        /// </summary>
        private void CB_DSAD0_MR0_SDF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad0_mrCH_sdf_[dsad0_sel_ch].sel_ = CB_DSAD0_MR0_SDF.SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the DSAD1 SDF choice for its selected channel.
        /// </summary>
        private void CB_DSAD1_MR0_SDF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad1_mrCH_sdf_[dsad1_sel_ch].sel_ = CB_DSAD1_MR0_SDF.SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the synchronised-start choice. UpdateCB keeps the combo disabled unless both DSAD
        /// enables are nonzero, and the enable handlers clear the value when either DSAD turns off.
        /// </summary>
        private void CB_DSAD0_DSAD1_MR_SYNCST_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.dsad0_dsad1_mr_syncst_.sel_ = CB_DSAD0_DSAD1_MR_SYNCST.SelectedIndex;
                UpdateView();
            }
        }

        #endregion

        #region//AFE0DVFCR
        /// <summary>
        /// VREFEN controls two rules. With it off, a REFOUT source is painted red in UpdateCB, and
        /// UpdateVRefDSAD0/1 give a REFOUT channel a reference of 0 instead of 2.5.
        /// </summary>
        private void CB_AFE_OPCR_VREFEN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_opcr_vrefen_.sel_ = CB_AFE_OPCR_VREFEN.SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the DSAD0 reference source for the selected channel. UpdateVRefDSAD0 maps its
        /// index 0 to 3 to a voltage.
        /// </summary>
        private void CB_AFE_DS00ISR_RSEL_2_3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_ds0CHisr_rsel_2_3_[dsad0_sel_ch].sel_ = CB_AFE_DS00ISR_RSEL_2_3.SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores one lower selection bit of the reference. It is forced to 0 and disabled when the
        /// source is AVCC0 or REFOUT.
        /// </summary>
        private void CB_AFE_DS00ISR_RSEL_1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_ds0CHisr_rsel_1_[dsad0_sel_ch].sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Same rule as RSEL_1: this value is forced to 0 under an AVCC0 or REFOUT source.
        /// </summary>
        private void CB_AFE_DS00ISR_RSEL_0_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_ds0CHisr_rsel_0_[dsad0_sel_ch].sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the DSAD1 reference source for its selected channel.
        /// </summary>
        private void CB_AFE_DS10ISR_RSEL_2_3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_ds1CHisr_rsel_2_3_[dsad1_sel_ch].sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// DSAD1 lower reference bit, forced to 0 under an AVCC0 or REFOUT source.
        /// </summary>
        private void CB_AFE_DS10ISR_RSEL_1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_ds1CHisr_rsel_1_[dsad1_sel_ch].sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// DSAD1 lower reference bit, under the same rule.
        /// </summary>
        private void CB_AFE_DS10ISR_RSEL_0_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_ds1CHisr_rsel_0_[dsad1_sel_ch].sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }
        #endregion

        #region//AFE0PBCR
        /// <summary>
        /// Stores the chip-level bias enable. The per-terminal VBIASEN choices are checked for
        /// overlap whatever this value is.
        /// </summary>
        private void CB_AFE_OPCR_VBIASEN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_opcr_vbiasen_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores terminal 0's bias choice. In UpdateCB, an "Enable" here conflicts with any IEXC
        /// combo whose index is 0.
        /// </summary>
        private void CB_AFE_VBOSR_VBIASEN0_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen0_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        private void CB_AFE_VBOSR_VBIASEN1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen1_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        private void CB_AFE_VBOSR_VBIASEN2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen2_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        private void CB_AFE_VBOSR_VBIASEN3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen3_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        private void CB_AFE_VBOSR_VBIASEN4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen4_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        private void CB_AFE_VBOSR_VBIASEN5_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen5_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        private void CB_AFE_VBOSR_VBIASEN6_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen6_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        private void CB_AFE_VBOSR_VBIASEN7_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen7_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        private void CB_AFE_VBOSR_VBIASEN8_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen8_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        private void CB_AFE_VBOSR_VBIASEN9_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen9_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        private void CB_AFE_VBOSR_VBIASEN10_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen10_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Last of the twelve bias terminals: an IEXC index of 11 collides with it.
        /// </summary>
        private void CB_AFE_VBOSR_VBIASEN11_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_vbosr_vbiasen11_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the excitation-current enable.
        /// </summary>
        private void CB_AFE_OPCR_IEXCEN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_opcr_iexcen_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the excitation mode. "2ch" disables IEXC2SEL and IEXC3SEL, and "4ch" turns the
        /// 750 and 1000 current choices red.
        /// </summary>
        private void CB_AFE_EXCCR_MODE_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_exccr_mode_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the current choice; its colour also depends on the mode.
        /// </summary>
        private void CB_AFE_EXCCR_CURRENT_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_exccr_current_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the terminal for excitation output 0. The index doubles as the bias terminal
        /// number in the overlap test.
        /// </summary>
        private void CB_AFE_EXCOSR_IEXC0SEL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_excosr_iexc0sel_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Output 1 terminal, checked against the bias terminals like output 0.
        /// </summary>
        private void CB_AFE_EXCOSR_IEXC1SEL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_excosr_iexc1sel_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Output 2 terminal; its combo is disabled in "2ch" mode.
        /// </summary>
        private void CB_AFE_EXCOSR_IEXC2SEL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_excosr_iexc2sel_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Output 3 terminal; its combo is disabled in "2ch" mode.
        /// </summary>
        private void CB_AFE_EXCOSR_IEXC3SEL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_excosr_iexc3sel_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the LSWEN choice; no rule in UpdateCB reads it.
        /// </summary>
        private void CB_AFE_LSWC_LSWEN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_lswc_lswen_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }

        /// <summary>
        /// Stores the DSADLVM mode. UpdateDSADLVM then checks AVCC0 against 3.6 for index 0, or
        /// against 2.7 for any other index.
        /// </summary>
        private void CB_AFE_OPCR_DSADLVM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (g_MainWindow.InitializeComplete)
            {
                regParam.afe_opcr_dsadlvm_.sel_ = ((ComboBox)sender).SelectedIndex;
                UpdateView();
            }
        }
        #endregion
        #endregion

        #region//DSADm_MR.CHEN
        /// <summary>
        /// Checking a box clears bit 8+ch of dsad0_mr_chen_.val_, which is the sense Param2View
        /// reads. Unlike the combo handlers, these do not test InitializeComplete, so they also run
        /// when Param2View changes IsChecked.
        /// </summary>
        private void CK_DSAD0_CH_Checked(object sender, EventArgs e)
        {
            int ndx;
            // The channel number comes from the box's DataContext; text that is not an integer
            // leaves val_ unchanged.
            if (!int.TryParse(((System.Windows.Controls.CheckBox)sender).DataContext.ToString(), out ndx)) return;
            // Only channels 0 to 5 map to bits 8 to 13; other numbers return without a change.
            if (ndx < 0 || 5 < ndx) return;
            // Example: ndx 2 gives mask 1u << 10 = 0x400, so val_ 0x3F00 becomes 0x3B00 and
            // channel 2 is included again.
            regParam.dsad0_mr_chen_.val_ = regParam.dsad0_mr_chen_.val_ & ~(1u << (8 + ndx));
            UpdateView();
        }

        /// <summary>
        /// Unchecking sets bit 8+ch, marking the channel as left out.
        /// </summary>
        private void CK_DSAD0_CH_Unchecked(object sender, EventArgs e)
        {
            int ndx;
            if (!int.TryParse(((System.Windows.Controls.CheckBox)sender).DataContext.ToString(), out ndx)) return;
            if (ndx < 0 || 5 < ndx) return;
            // Example: ndx 5 ORs in 1u << 13 = 0x2000.
            regParam.dsad0_mr_chen_.val_ = regParam.dsad0_mr_chen_.val_ | 1u << (8 + ndx);
            UpdateView();
        }

        //DSAD1 channel
        private void CK_DSAD1_CH_Checked(object sender, EventArgs e)
        {
            // DSAD1 version of the Checked handler, working on dsad1_mr_chen_ with the same bit
            // layout.
            int ndx;
            if (!int.TryParse(((System.Windows.Controls.CheckBox)sender).DataContext.ToString(), out ndx)) return;
            if (ndx < 0 || 5 < ndx) return;
            regParam.dsad1_mr_chen_.val_ = regParam.dsad1_mr_chen_.val_ & ~(1u << (8 + ndx));
            UpdateView();
        }

        private void CK_DSAD1_CH_Unchecked(object sender, EventArgs e)
        {
            // DSAD1 version of the Unchecked handler.
            int ndx;
            if (!int.TryParse(((System.Windows.Controls.CheckBox)sender).DataContext.ToString(), out ndx)) return;
            if (ndx < 0 || 5 < ndx) return;
            regParam.dsad1_mr_chen_.val_ = regParam.dsad1_mr_chen_.val_ | 1u << (8 + ndx);
            UpdateView();
        }
        #endregion

        #region//表示更新
        /// <summary>
        /// Full rule pass, run after every edit and load. UpdateCB comes first because it may
        /// rewrite regParam (NSEL to 12, BUF to 1, RSEL to 0). UpdateLabel then derives clocks and
        /// references from the final state, and UpdateRegVal packs it.
        /// </summary>
        public void UpdateView()
        {
            // Reset so that only the ErrorBrush reads made in this pass count.
            IsError = false;
            UpdateCB();
            UpdateLabel();
            UpdateRegVal();
            // Marks the settings as changed; the constructor clears this again after its own pass.
            modify = true;
        }
        #endregion

        #region//CBのEnableを更新
        /// <summary>
        /// Applies enable, force and error-colour rules based on the current combo contents. Later
        /// steps override earlier ones: the Offset det, Bypass and TEMPS steps disable controls
        /// that the DSAD enable step turned on, so reordering the steps changes the result.
        /// </summary>
        private void UpdateCB()
        {
            //------------------------
            // DSADmISR
            //------------------------
            // DSADm0変換制御部制御
            bool dsad0Ctrl = CB_OPCR_DSAD0_EN.SelectedValue.ToString() == "Enable" ? true : false;
            // dsad0Ctrl is true only when the enable combo shows "Enable", and it gates every
            // DSAD0 setting below.
            CB_AFE_DS00ISR_PSEL.IsEnabled = dsad0Ctrl;
            CB_AFE_DS00ISR_NSEL.IsEnabled = dsad0Ctrl;

            //------------------------
            // DSADmCR0
            //------------------------
            CB_DSAD0_CR0_GAIN.IsEnabled = dsad0Ctrl;
            CB_DSAD0_CR0_BUFN.IsEnabled = dsad0Ctrl;
            CB_DSAD0_CR0_BUFP.IsEnabled = dsad0Ctrl;

            //------------------------
            // DSADmCCR
            //------------------------
            CB_DSAD0_CCR_LPMD.IsEnabled = dsad0Ctrl;
            CB_DSAD0_CCR_CLKDIV.IsEnabled = dsad0Ctrl;

            //------------------------
            // DSADmMR0
            //------------------------
            CB_DSAD0_MR0_SDF.IsEnabled = dsad0Ctrl;

            //オフセット自己診断選択が選ばれていたら、NSELを選択できなくする
            if (CB_AFE_DS00ISR_PSEL.SelectedValue.ToString() == "Offset det")
            {
                // With "Offset det" as the positive input, the negative input is fixed at index 12
                // and cannot be changed.
                CB_AFE_DS00ISR_NSEL.IsEnabled = false;
                // The chained assignment sets the combo first, then stores the same 12 for the
                // selected channel in regParam.
                regParam.afe_ds0CHisr_nsel_[dsad0_sel_ch].sel_ = CB_AFE_DS00ISR_NSEL.SelectedIndex = 12;
            }

            //------------------------
            // DSADmISR
            //------------------------
            // DSADm1変換制御部制御
            bool dsad1Ctrl = CB_OPCR_DSAD1_EN.SelectedValue.ToString() == "Enable" ? true : false;
            // Same enable rule, for DSAD1.
            CB_AFE_DS10ISR_PSEL.IsEnabled = dsad1Ctrl;
            CB_AFE_DS10ISR_NSEL.IsEnabled = dsad1Ctrl;

            //------------------------
            // DSADmCR0
            //------------------------
            CB_DSAD1_CR0_GAIN.IsEnabled = dsad1Ctrl;
            CB_DSAD1_CR0_BUFN.IsEnabled = dsad1Ctrl;
            CB_DSAD1_CR0_BUFP.IsEnabled = dsad1Ctrl;

            //------------------------
            // DSADmCCR
            //------------------------
            CB_DSAD1_CCR_LPMD.IsEnabled = dsad1Ctrl;
            CB_DSAD1_CCR_CLKDIV.IsEnabled = dsad1Ctrl;

            //------------------------
            // DSADmMR0
            //------------------------
            CB_DSAD1_MR0_SDF.IsEnabled = dsad1Ctrl;

            //オフセット自己診断選択が選ばれていたら、NSELを選択できなくする
            if (CB_AFE_DS10ISR_PSEL.SelectedValue.ToString() == "Offset det")
            {
                CB_AFE_DS10ISR_NSEL.IsEnabled = false;
                regParam.afe_ds1CHisr_nsel_[dsad1_sel_ch].sel_ = CB_AFE_DS10ISR_NSEL.SelectedIndex = 12;
            }

            //バイパスが選ばれていたら、BUFN,BUFP選べないようにして、それぞれ"なし"に設定する
            //DSAD0
            bool dsad0RoutBypass = CB_DSAD0_CR0_GAIN.SelectedValue.ToString() == "Bypass" ? true : false;

            // Applied only while DSAD0 is enabled. When DSAD0 is off, the buffer combos stay
            // disabled from the step above and keep their values.
            if (dsad0Ctrl)
            {
                // BUFN and BUFP are selectable only with a "Bypass" gain.
                CB_DSAD0_CR0_BUFN.IsEnabled = dsad0RoutBypass;
                CB_DSAD0_CR0_BUFP.IsEnabled = dsad0RoutBypass;

                if (!dsad0RoutBypass)
                {
                    // Any other gain pins both buffers of the selected channel to index 1,
                    // overwriting the user's choice.
                    regParam.dsad0_crCH_bufn_[dsad0_sel_ch].sel_ = CB_DSAD0_CR0_BUFN.SelectedIndex = 1;
                    regParam.dsad0_crCH_bufp_[dsad0_sel_ch].sel_ = CB_DSAD0_CR0_BUFP.SelectedIndex = 1;
                }
            }

            //DSAD1
            bool dsad1RoutBypass = CB_DSAD1_CR0_GAIN.SelectedValue.ToString() == "Bypass" ? true : false;

            // Same Bypass rule for DSAD1, again only while DSAD1 is enabled.
            if (dsad1Ctrl)
            {
                CB_DSAD1_CR0_BUFN.IsEnabled = dsad1RoutBypass;
                CB_DSAD1_CR0_BUFP.IsEnabled = dsad1RoutBypass;

                if (!dsad1RoutBypass)
                {
                    regParam.dsad1_crCH_bufn_[dsad1_sel_ch].sel_ = CB_DSAD1_CR0_BUFN.SelectedIndex = 1;
                    regParam.dsad1_crCH_bufp_[dsad1_sel_ch].sel_ = CB_DSAD1_CR0_BUFP.SelectedIndex = 1;
                }
            }

            //内部基準電圧が無効なのに参照電圧としてREFOUTを選択していたらエラー表示にする
            bool vrefValid = CB_AFE_OPCR_VREFEN.SelectedValue.ToString() == "Enable" ? true : false;
            // One VREFEN setting serves both DSADs. A "REFOUT/AVSS0" source is an error only while
            // VREFEN is not "Enable".
            bool vrefsel_err = CB_AFE_DS00ISR_RSEL_2_3.SelectedValue.ToString() == "REFOUT/AVSS0";
            // Painting through ErrorBrush also sets IsError for this pass.
            if ((!vrefValid) && vrefsel_err) CB_AFE_DS00ISR_RSEL_2_3.Foreground = ErrorBrush;
            else CB_AFE_DS00ISR_RSEL_2_3.Foreground = nmlbrush_;

            // The DSAD1 source is checked against the same VREFEN result.
            bool vrefsel_err2 = CB_AFE_DS10ISR_RSEL_2_3.SelectedValue.ToString() == "REFOUT/AVSS0";
            if ((!vrefValid) && vrefsel_err2) CB_AFE_DS10ISR_RSEL_2_3.Foreground = ErrorBrush;
            else CB_AFE_DS10ISR_RSEL_2_3.Foreground = nmlbrush_;

            //参照電圧がAVCC0またはREFOUTならRSEL_1,RSEL_0を選べないようにして0に設定する
            if (CB_AFE_DS00ISR_RSEL_2_3.SelectedValue.ToString() == "AVCC0/AVSS0" ||
                CB_AFE_DS00ISR_RSEL_2_3.SelectedValue.ToString() == "REFOUT/AVSS0")
            {
                // AVCC0 and REFOUT sources leave no choice for the two lower bits.
                CB_AFE_DS00ISR_RSEL_1.IsEnabled = false;
                CB_AFE_DS00ISR_RSEL_0.IsEnabled = false;

                // Both lower selection bits of the selected channel are set to 0, in the combos
                // and in regParam.
                regParam.afe_ds0CHisr_rsel_0_[dsad0_sel_ch].sel_ = CB_AFE_DS00ISR_RSEL_1.SelectedIndex = 0;
                regParam.afe_ds0CHisr_rsel_1_[dsad0_sel_ch].sel_ = CB_AFE_DS00ISR_RSEL_0.SelectedIndex = 0;
            }
            else
            {
                // Any other source re-enables the lower bits, undoing a disable from an earlier
                // pass.
                CB_AFE_DS00ISR_RSEL_1.IsEnabled = true;
                CB_AFE_DS00ISR_RSEL_0.IsEnabled = true;
            }

            // Same lower-bit rule, for the selected DSAD1 channel.
            if (CB_AFE_DS10ISR_RSEL_2_3.SelectedValue.ToString() == "AVCC0/AVSS0" ||
                CB_AFE_DS10ISR_RSEL_2_3.SelectedValue.ToString() == "REFOUT/AVSS0")
            {
                CB_AFE_DS10ISR_RSEL_1.IsEnabled = false;
                CB_AFE_DS10ISR_RSEL_0.IsEnabled = false;

                regParam.afe_ds1CHisr_rsel_0_[dsad1_sel_ch].sel_ = CB_AFE_DS10ISR_RSEL_1.SelectedIndex = 0;
                regParam.afe_ds1CHisr_rsel_1_[dsad1_sel_ch].sel_ = CB_AFE_DS10ISR_RSEL_0.SelectedIndex = 0;
            }
            else
            {
                CB_AFE_DS10ISR_RSEL_1.IsEnabled = true;
                CB_AFE_DS10ISR_RSEL_0.IsEnabled = true;
            }

            // Error Color
            if (CB_AFE_EXCCR_MODE.SelectedValue.ToString() == "4ch")
            {
                // In "4ch" mode the "750" and "1000" current choices are flagged red; in any other
                // mode the colour returns to normal.
                if (CB_AFE_EXCCR_CURRENT.SelectedValue.ToString() == "750" ||
                   CB_AFE_EXCCR_CURRENT.SelectedValue.ToString() == "1000")
                {
                    CB_AFE_EXCCR_CURRENT.Foreground = ErrorBrush;
                }
                else
                {
                    CB_AFE_EXCCR_CURRENT.Foreground = nmlbrush_;
                }
            }
            else
            {
                CB_AFE_EXCCR_CURRENT.Foreground = nmlbrush_;
            }

            // IEXCモードが2ch選択の時は、IEXC2SEL, IEXC3SELを選択肢からはずす
            bool is2ch = CB_AFE_EXCCR_MODE.SelectedValue.ToString() == "2ch" ? true : false;
            // Only the "2ch" mode disables the last two outputs; their stored indexes stay as they
            // are.
            CB_AFE_EXCOSR_IEXC2SEL.IsEnabled = is2ch ? false : true;
            CB_AFE_EXCOSR_IEXC3SEL.IsEnabled = is2ch ? false : true;

            // バイアス電圧供給を選択している端子群と、励振電流供給を選択している端子群
            // 重複したらエラー表示。重複しても無効な選択肢はNGにしない
            ComboBox[] pbcr = new ComboBox[] { CB_AFE_VBOSR_VBIASEN0, CB_AFE_VBOSR_VBIASEN1, CB_AFE_VBOSR_VBIASEN2, CB_AFE_VBOSR_VBIASEN3,
            CB_AFE_VBOSR_VBIASEN4, CB_AFE_VBOSR_VBIASEN5, CB_AFE_VBOSR_VBIASEN6, CB_AFE_VBOSR_VBIASEN7, CB_AFE_VBOSR_VBIASEN8,
            CB_AFE_VBOSR_VBIASEN9, CB_AFE_VBOSR_VBIASEN10, CB_AFE_VBOSR_VBIASEN11};

            // Position i in pbcr is bias terminal i, and an IEXC combo whose SelectedIndex is i
            // drives the same terminal.
            ComboBox[] iexc = new ComboBox[] { CB_AFE_EXCOSR_IEXC0SEL, CB_AFE_EXCOSR_IEXC1SEL, CB_AFE_EXCOSR_IEXC2SEL, CB_AFE_EXCOSR_IEXC3SEL };

            // Combos found in conflict. A combo may be added more than once, which does not affect
            // the Contains test below.
            List<ComboBox> pbcr_check = new List<ComboBox>();
            List<ComboBox> iexc_check = new List<ComboBox>();

            // Twelve terminals times four outputs: 48 comparisons in every pass.
            for (int i = 0; i < pbcr.Length; i++)
            {
                foreach (ComboBox comboBox in iexc)
                {
                    // Example: VBIASEN3 at "Enable" and IEXC1SEL at index 3 add both combos, so
                    // both turn red. VBIASEN3 at any other value never conflicts.
                    if (pbcr[i].SelectedValue.ToString() == "Enable" && comboBox.SelectedIndex == i)
                    {
                        pbcr_check.Add(pbcr[i]);
                        iexc_check.Add(comboBox);
                    }
                }
            }

            foreach (ComboBox comboBox in pbcr)
            {
                // Conflict wins over state: red when in conflict, otherwise normal text when
                // enabled and gray when disabled.
                comboBox.Foreground = pbcr_check.Contains(comboBox) ? ErrorBrush :
                    comboBox.IsEnabled ? nmlbrush_ : graybrush_;
            }
            foreach (ComboBox comboBox in iexc)
            {
                comboBox.Foreground = iexc_check.Contains(comboBox) ? ErrorBrush : comboBox.IsEnabled ? nmlbrush_ : graybrush_;
            }

            // DSADmLVM無効時 AVCC0条件チェック
            UpdateDSADLVM();

            //DSADｍ変換制御部が未使用信号を変換可能かどうか
            if (State.Connect)
            {
                // When State.Connect is true, a channel box is enabled only if State.CanDSADCh
                // allows it and the DSAD enable index is 1. Entries 0 to 5 belong to DSAD0,
                // entries 6 to 11 to DSAD1.
                CK_DSAD0_CH0.IsEnabled = State.CanDSADCh[0] && CB_OPCR_DSAD0_EN.SelectedIndex == 1;
                CK_DSAD0_CH1.IsEnabled = State.CanDSADCh[1] && CB_OPCR_DSAD0_EN.SelectedIndex == 1;
                CK_DSAD0_CH2.IsEnabled = State.CanDSADCh[2] && CB_OPCR_DSAD0_EN.SelectedIndex == 1;
                CK_DSAD0_CH3.IsEnabled = State.CanDSADCh[3] && CB_OPCR_DSAD0_EN.SelectedIndex == 1;
                CK_DSAD0_CH4.IsEnabled = State.CanDSADCh[4] && CB_OPCR_DSAD0_EN.SelectedIndex == 1;
                CK_DSAD0_CH5.IsEnabled = State.CanDSADCh[5] && CB_OPCR_DSAD0_EN.SelectedIndex == 1;

                CK_DSAD1_CH0.IsEnabled = State.CanDSADCh[6] && CB_OPCR_DSAD1_EN.SelectedIndex == 1;
                CK_DSAD1_CH1.IsEnabled = State.CanDSADCh[7] && CB_OPCR_DSAD1_EN.SelectedIndex == 1;
                CK_DSAD1_CH2.IsEnabled = State.CanDSADCh[8] && CB_OPCR_DSAD1_EN.SelectedIndex == 1;
                CK_DSAD1_CH3.IsEnabled = State.CanDSADCh[9] && CB_OPCR_DSAD1_EN.SelectedIndex == 1;
                CK_DSAD1_CH4.IsEnabled = State.CanDSADCh[10] && CB_OPCR_DSAD1_EN.SelectedIndex == 1;
                CK_DSAD1_CH5.IsEnabled = State.CanDSADCh[11] && CB_OPCR_DSAD1_EN.SelectedIndex == 1;
            }
            else
            {
                // Without a connection the boxes follow only the enable combo: index 0 disables
                // all six, any other index enables all six.
                if (CB_OPCR_DSAD0_EN.SelectedIndex == 0)
                {
                    CK_DSAD0_CH0.IsEnabled = false;
                    CK_DSAD0_CH1.IsEnabled = false;
                    CK_DSAD0_CH2.IsEnabled = false;
                    CK_DSAD0_CH3.IsEnabled = false;
                    CK_DSAD0_CH4.IsEnabled = false;
                    CK_DSAD0_CH5.IsEnabled = false;
                }
                else
                {
                    CK_DSAD0_CH0.IsEnabled = true;
                    CK_DSAD0_CH1.IsEnabled = true;
                    CK_DSAD0_CH2.IsEnabled = true;
                    CK_DSAD0_CH3.IsEnabled = true;
                    CK_DSAD0_CH4.IsEnabled = true;
                    CK_DSAD0_CH5.IsEnabled = true;
                }

                if (CB_OPCR_DSAD1_EN.SelectedIndex == 0)
                {
                    CK_DSAD1_CH0.IsEnabled = false;
                    CK_DSAD1_CH1.IsEnabled = false;
                    CK_DSAD1_CH2.IsEnabled = false;
                    CK_DSAD1_CH3.IsEnabled = false;
                    CK_DSAD1_CH4.IsEnabled = false;
                    CK_DSAD1_CH5.IsEnabled = false;
                }
                else
                {
                    CK_DSAD1_CH0.IsEnabled = true;
                    CK_DSAD1_CH1.IsEnabled = true;
                    CK_DSAD1_CH2.IsEnabled = true;
                    CK_DSAD1_CH3.IsEnabled = true;
                    CK_DSAD1_CH4.IsEnabled = true;
                    CK_DSAD1_CH5.IsEnabled = true;
                }
            }

            // ラベル色変更
            TextColor_Change();

            // Shares the two enable results through State.
            State.dsad0Ctrl = dsad0Ctrl;
            State.dsad1Ctrl = dsad1Ctrl;

            //どちらかのDSADが無効なら同期開始を選択できなくする
            if (CB_OPCR_DSAD0_EN.SelectedIndex == 0 || CB_OPCR_DSAD1_EN.SelectedIndex == 0)
                CB_DSAD0_DSAD1_MR_SYNCST.IsEnabled = false;
            else
                CB_DSAD0_DSAD1_MR_SYNCST.IsEnabled = true;

            // The TEMPS check on DSAD0 runs last, so its disables override the enables above.
            // Otherwise RSEL_2_3 is re-enabled, because TEMPS_Ctrl may have disabled it in an
            // earlier pass.
            if (CB_AFE_DS00ISR_PSEL.SelectedIndex == 14) { TEMPS_Ctrl(); }
            else CB_AFE_DS00ISR_RSEL_2_3.IsEnabled = true;
        }

        /// <summary>
        /// Colours the DSADLVM combo by whether AVCC0 meets the minimum for its mode: index 0 needs
        /// at least 3.6, any other index at least 2.7. Example: AVCC0 3.3 shows red at index 0 and
        /// normal at index 1.
        /// </summary>
        private void UpdateDSADLVM()
        {
            if (CB_AFE_OPCR_DSADLVM.SelectedIndex == 0)     // DLDOで固定
            {
                CB_AFE_OPCR_DSADLVM.Foreground = Avcc0Valid(regParam.avcc0_, true) ? nmlbrush_ : ErrorBrush;

            }
            else       // レベルシフタから出力
            {
                CB_AFE_OPCR_DSADLVM.Foreground = Avcc0Valid(regParam.avcc0_, false) ? nmlbrush_ : ErrorBrush;
            }
        }

        /// <summary>
        /// Returns whether regParam.avcc0_ reaches the minimum: 3.6 when v3 is true, 2.7 otherwise.
        /// Both limits are inclusive, so exactly 3.6 passes.
        /// </summary>
        private bool Avcc0Valid(double avcc, bool v3)
        {
            if (v3)
                return 3.6 <= regParam.avcc0_;
            else
                return 2.7 <= regParam.avcc0_;
        }

        /// <summary>
        /// Checks FMOD against an open range: 0.43 to 0.57 normally, or a quarter of it, 0.1075 to
        /// 0.1425, in low power. Both ends are excluded, so exactly 0.57 fails.
        /// </summary>
        private bool FModValid(double fmod, bool lowpower)
        {
            if (lowpower)
                return 0.43 / 4d < fmod && fmod < .57 / 4d;
            else
                return 0.43 < fmod && fmod < .57;
        }
        #endregion

        #region//T_のラベルUpdate
        /// <summary>
        /// Derives FDR and FMOD for each DSAD from PCLKB and the CCR choices, stores FMOD in
        /// regParam and colours both by FModValid. It then updates the reference voltages and the
        /// bias label.
        /// </summary>
        private void UpdateLabel()
        {
            //const SF-16:変換クロック計算部
            //const SF-26:変換データ更新周期計算部
            //const SF-36:内部基準電源回路
            //const SF-41:モード設定

            double pclkb = double.Parse(ED_PCLKB.Text);
            // div0Set and div1Set hold only the low-power factor shown in the /n label: 1
            // normally, 4 when the ×4 applies.
            double fdr0, fdr1, div0, div1;
            int div0Set = 1, div1Set = 1;

            // Divisors by CLKDIV index, with indexes 8 and 9 repeating 1.0 and 2.0. The CLKDIV
            // index must stay below 10 to find an entry.
            double[] divList = new double[10]
                { 1.0, 2.0, 3.0, 4.0, 5.0, 6.0, 7.5, 8.0, 1.0, 2.0 };

            //FDRmを求める
            //(pclkb) / ( (DSADmCCR.LPMD==1) ? (DSADmCCR.CLKDIV確認値×4...(1))
            //                               : (DSADmCCR.CLKDIV確認値)           )
            //(1)CLKDIVの選択肢名に"ABS"を含まないときのみ×4とする
            if (CB_DSAD0_CCR_LPMD.SelectedValue.ToString() == "LowPower" &&
                (CB_DSAD0_CCR_CLKDIV.SelectedValue.ToString().Contains("ABS") == false))
            {
                // LowPower with a CLKDIV name lacking "ABS" quadruples the divisor. Example: index
                // 3 gives 4.0, and times 4 that is 16.
                div0 = divList[CB_DSAD0_CCR_CLKDIV.SelectedIndex] * 4;
                div0Set = 4;
            }
            else
            {
                // Normal mode, or an "ABS" entry, uses the table value alone.
                div0 = divList[CB_DSAD0_CCR_CLKDIV.SelectedIndex];
            }

            if (CB_DSAD1_CCR_LPMD.SelectedValue.ToString() == "LowPower" &&
                (CB_DSAD1_CCR_CLKDIV.SelectedValue.ToString().Contains("ABS") == false))
            {
                div1 = divList[CB_DSAD1_CCR_CLKDIV.SelectedIndex] * 4;
                div1Set = 4;
            }
            else
            {
                div1 = divList[CB_DSAD1_CCR_CLKDIV.SelectedIndex];
            }

            // FMOD is FDR divided by 8. Example: PCLKB 16 with divisor 4 gives FDR 4 and FMOD 0.5,
            // inside 0.43 to 0.57. In LowPower the divisor 16 gives FDR 1 and FMOD 0.125, inside
            // the low-power range.
            fdr0 = pclkb / div0;
            // Stored in regParam so the value is available outside this method.
            regParam.dsad0_fmod_ = fdr0 / 8;

            // The label shows only the ×4 factor, "/1" or "/4", not the CLKDIV divisor.
            T_FDR_DIV_0.Text = "/" + div0Set.ToString();
            T_FDR_0.Text = fdr0.ToString();
            // FDR is coloured by the FMOD test, not by a range of its own.
            T_FDR_0.Foreground = FModValid(regParam.dsad0_fmod_, CB_DSAD0_CCR_LPMD.SelectedValue.ToString() == "LowPower") ? nmlbrush_ : ErrorBrush;
            T_FMOD_0.Text = regParam.dsad0_fmod_.ToString();
            T_FMOD_0.Foreground = FModValid(regParam.dsad0_fmod_, CB_DSAD0_CCR_LPMD.SelectedValue.ToString() == "LowPower") ? nmlbrush_ : ErrorBrush;

            // Same derivation for DSAD1 from its own LPMD and CLKDIV.
            fdr1 = pclkb / div1;
            regParam.dsad1_fmod_ = fdr1 / 8;

            T_FDR_DIV_1.Text = "/" + div1Set.ToString();
            T_FDR_1.Text = fdr1.ToString();
            T_FDR_1.Foreground = FModValid(regParam.dsad1_fmod_, CB_DSAD1_CCR_LPMD.SelectedValue.ToString() == "LowPower") ? nmlbrush_ : ErrorBrush;
            T_FMOD_1.Text = regParam.dsad1_fmod_.ToString();
            T_FMOD_1.Foreground = FModValid(regParam.dsad1_fmod_, CB_DSAD1_CCR_LPMD.SelectedValue.ToString() == "LowPower") ? nmlbrush_ : ErrorBrush;

            //----------------------------
            //レジスタにない値
            //----------------------------
            // VREF0,VREF1値を更新 (all twelve channels, then the two shown)
            regParam.UpdateVRef();
            // Recomputes the selected channel of each DSAD from the current RSEL_2_3 combos and
            // shows it.
            UpdateVRefDSAD0();
            UpdateVRefDSAD1();

            // 同相入力電圧VCMのラベル
            T_VBIAS.Text = (regParam.avcc0_ / 2).ToString();
        }

        /// <summary>
        /// Sets the reference of DSAD0's selected channel from its RSEL_2_3 index and shows it in
        /// T_VR0. An index outside 0 to 3 leaves the stored value as it was.
        /// </summary>
        private void UpdateVRefDSAD0()
        {
            //DSADm_VREF更新(m=0のとき)
            switch (CB_AFE_DS00ISR_RSEL_2_3.SelectedIndex)
            {
                // AVCCO
                case 0:
                    regParam.dsad0CH_vref[dsad0_sel_ch] = regParam.avcc0_;
                    break;
                // REFOUT
                case 1:
                    //不定値となってしまうため、0にしておく
                    if (CB_AFE_OPCR_VREFEN.SelectedValue.ToString() == "Enable")
                    {
                        // With VREFEN at "Enable", the REFOUT reference is taken as 2.5.
                        regParam.dsad0CH_vref[dsad0_sel_ch] = 2.5;
                    }
                    else
                    {
                        regParam.dsad0CH_vref[dsad0_sel_ch] = 0;
                    }
                    break;
                //ADREF0P-ADREF0N
                case 2:
                    // Example: REF0P 3.0 and REF0N 0.5 give a reference of 2.5.
                    regParam.dsad0CH_vref[dsad0_sel_ch] = regParam.ref0p_ - regParam.ref0n_;
                    break;
                //ADREF1P-ADREF1N
                case 3:
                    regParam.dsad0CH_vref[dsad0_sel_ch] = regParam.ref1p_ - regParam.ref1n_;
                    break;
            }

            //表示更新
            T_VR0.Text = regParam.dsad0CH_vref[dsad0_sel_ch].ToString();
        }

        /// <summary>
        /// DSAD1 counterpart of UpdateVRefDSAD0, writing dsad1CH_vref and T_VR1.
        /// </summary>
        private void UpdateVRefDSAD1()
        {
            //DSADmVREF更新(m=1のとき)
            switch (CB_AFE_DS10ISR_RSEL_2_3.SelectedIndex)
            {
                // AVCCO
                case 0:
                    regParam.dsad1CH_vref[dsad1_sel_ch] = regParam.avcc0_;
                    break;
                // REFOUT
                case 1:
                    //不定値となってしまうため、0にしておく
                    if (CB_AFE_OPCR_VREFEN.SelectedValue.ToString() == "Enable")
                    {
                        regParam.dsad1CH_vref[dsad1_sel_ch] = 2.5;
                    }
                    else
                    {
                        regParam.dsad1CH_vref[dsad1_sel_ch] = 0;
                    }
                    break;
                //ADREF0P-ADREF0N
                case 2:
                    regParam.dsad1CH_vref[dsad1_sel_ch] = regParam.ref0p_ - regParam.ref0n_;
                    break;
                //ADREF1P-ADREF1N
                case 3:
                    regParam.dsad1CH_vref[dsad1_sel_ch] = regParam.ref1p_ - regParam.ref1n_;
                    break;
            }

            //表示更新
            T_VR1.Text = regParam.dsad1CH_vref[dsad1_sel_ch].ToString();
        }
        #endregion

        #region//レジスタ表示
        /// <summary>
        /// レジスタ値を更新する
        /// </summary>
        private void UpdateRegVal()
        {
            // Packs regParam into register values. UpdateCB has already applied its forced values,
            // so the packed registers match what the controls show.
            rx23Reg.SetReg(regParam);

            // regTab is null during the constructor's rule pass and until it is assigned, so only
            // the packing runs then.
            if (regTab != null)
            {
                regTab.RegVal.UpdataVal();
            }
        }
        #endregion

        #region//変更チャンネルの切り替え
        /// <summary>
        /// Switches which DSAD0 channel the shared controls edit. It stores the new index, loads
        /// that channel's stored values with the handlers quiet and runs a rule pass. It then
        /// refreshes the reference, tooltips and register tab for that channel.
        /// </summary>
        private void CB_DSAD0_CH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // dsadm is used only in the tooltip texts.
            int dsadm = 0;  //DSAD0
            // The index is taken even when regParam is still null, so the first load uses the
            // XAML's selection.
            dsad0_sel_ch = ((ComboBox)sender).SelectedIndex;

            // regParam is set only after InitializeComponent in the constructor, so a selection
            // raised while the XAML loads stops here.
            if (regParam != null)
            {
                // The channel's fields are loaded with the handlers quiet, as Param2View does,
                // then one UpdateView applies the rules to the whole channel.
                bool complete = g_MainWindow.InitializeComplete;
                g_MainWindow.InitializeComplete = false;

                //チップ内部温度を選択しているのか
                if (regParam.afe_ds0CHisr_tempsen[dsad0_sel_ch].sel_ == 1)
                {
                    // As in Param2View, a set temperature flag shows index 14 instead of psel_.
                    CB_AFE_DS00ISR_PSEL.SelectedIndex = 14;
                }
                else
                {
                    CB_AFE_DS00ISR_PSEL.SelectedIndex = regParam.afe_ds0CHisr_psel_[dsad0_sel_ch].sel_;
                }

                CB_AFE_DS00ISR_NSEL.SelectedIndex = regParam.afe_ds0CHisr_nsel_[dsad0_sel_ch].sel_;
                CB_DSAD0_CR0_GAIN.SelectedIndex = regParam.dsad0_crCH_gain_[dsad0_sel_ch].sel_;
                CB_DSAD0_CR0_BUFP.SelectedIndex = regParam.dsad0_crCH_bufp_[dsad0_sel_ch].sel_;
                CB_DSAD0_CR0_BUFN.SelectedIndex = regParam.dsad0_crCH_bufn_[dsad0_sel_ch].sel_;
                CB_DSAD0_MR0_SDF.SelectedIndex = regParam.dsad0_mrCH_sdf_[dsad0_sel_ch].sel_;
                CB_AFE_DS00ISR_RSEL_0.SelectedIndex = regParam.afe_ds0CHisr_rsel_0_[dsad0_sel_ch].sel_;
                CB_AFE_DS00ISR_RSEL_1.SelectedIndex = regParam.afe_ds0CHisr_rsel_1_[dsad0_sel_ch].sel_;
                CB_AFE_DS00ISR_RSEL_2_3.SelectedIndex = regParam.afe_ds0CHisr_rsel_2_3_[dsad0_sel_ch].sel_;

                g_MainWindow.InitializeComplete = complete;
                // No rule pass runs here while startup is still incomplete; the constructor runs
                // its own afterwards.
                if (complete)
                {
                    UpdateView();
                }
                // Runs even without the rule pass, so T_VR0 shows the new channel's reference.
                UpdateVRefDSAD0();

                //ツールチップ更新
                //DSAD0
                CB_AFE_DS00ISR_PSEL.ToolTip = string.Format("AFE.DS{0}{1}ISR.PSEL", dsadm, dsad0_sel_ch);
                // Tooltips name the registers of the current channel. Example: DSAD0 channel 2
                // gives AFE.DS02ISR.PSEL and DSAD0.CR2.GAIN.
                CB_AFE_DS00ISR_NSEL.ToolTip = string.Format("AFE.DS{0}{1}ISR.NSEL", dsadm, dsad0_sel_ch);
                CB_DSAD0_CR0_GAIN.ToolTip = string.Format("DSAD{0}.CR{1}.GAIN", dsadm, dsad0_sel_ch);
                CB_DSAD0_CR0_BUFP.ToolTip = string.Format("DSAD{0}.CR{1}.BUFP", dsadm, dsad0_sel_ch);
                CB_DSAD0_CR0_BUFN.ToolTip = string.Format("DSAD{0}.CR{1}.BUFN", dsadm, dsad0_sel_ch);
                CB_DSAD0_MR0_SDF.ToolTip = string.Format("DSAD{0}.MR{1}.SDF", dsadm, dsad0_sel_ch);
                CB_AFE_DS00ISR_RSEL_0.ToolTip = string.Format("AFE.DS{0}{1}ISR.RSEL", dsadm, dsad0_sel_ch);
                CB_AFE_DS00ISR_RSEL_1.ToolTip = string.Format("AFE.DS{0}{1}ISR.RSEL", dsadm, dsad0_sel_ch);
                CB_AFE_DS00ISR_RSEL_2_3.ToolTip = string.Format("AFE.DS{0}{1}ISR.RSEL", dsadm, dsad0_sel_ch);

                // Lets the register tab show the registers of the newly selected DSAD0 channel;
                // regTab is expected to be assigned by then.
                regTab.RegVal.UpdataValDsad0(dsad0_sel_ch);

                // TEMPS_Ctrl is applied again after the load, because the UpdateView after it ran
                // UpdateCB, which enabled the controls again.
                if (CB_AFE_DS00ISR_PSEL.SelectedIndex == 14)
                {
                    TEMPS_Ctrl();
                }
                else CB_AFE_DS00ISR_RSEL_2_3.IsEnabled = true;
            }
        }

        /// <summary>
        /// DSAD1 counterpart of the DSAD0 channel switch, without the temperature flag and without
        /// the TEMPS_Ctrl step.
        /// </summary>
        private void CB_DSAD1_CH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int dsadm = 1;  //DSAD1
            dsad1_sel_ch = ((ComboBox)sender).SelectedIndex;

            if (regParam != null)
            {
                bool complete = g_MainWindow.InitializeComplete;
                g_MainWindow.InitializeComplete = false;

                CB_AFE_DS10ISR_PSEL.SelectedIndex = regParam.afe_ds1CHisr_psel_[dsad1_sel_ch].sel_;
                CB_AFE_DS10ISR_NSEL.SelectedIndex = regParam.afe_ds1CHisr_nsel_[dsad1_sel_ch].sel_;
                CB_DSAD1_CR0_GAIN.SelectedIndex = regParam.dsad1_crCH_gain_[dsad1_sel_ch].sel_;
                CB_DSAD1_CR0_BUFP.SelectedIndex = regParam.dsad1_crCH_bufp_[dsad1_sel_ch].sel_;
                CB_DSAD1_CR0_BUFN.SelectedIndex = regParam.dsad1_crCH_bufn_[dsad1_sel_ch].sel_;
                CB_DSAD1_MR0_SDF.SelectedIndex = regParam.dsad1_mrCH_sdf_[dsad1_sel_ch].sel_;
                CB_AFE_DS10ISR_RSEL_0.SelectedIndex = regParam.afe_ds1CHisr_rsel_0_[dsad1_sel_ch].sel_;
                CB_AFE_DS10ISR_RSEL_1.SelectedIndex = regParam.afe_ds1CHisr_rsel_1_[dsad1_sel_ch].sel_;
                CB_AFE_DS10ISR_RSEL_2_3.SelectedIndex = regParam.afe_ds1CHisr_rsel_2_3_[dsad1_sel_ch].sel_;

                // Same restore-then-run order as for DSAD0.
                g_MainWindow.InitializeComplete = complete;
                if (complete)
                {
                    UpdateView();
                }
                UpdateVRefDSAD1();

                //ツールチップ更新
                //DSAD1
                CB_AFE_DS10ISR_PSEL.ToolTip = string.Format("AFE.DS{0}{1}ISR.PSEL", dsadm, dsad1_sel_ch);
                CB_AFE_DS10ISR_NSEL.ToolTip = string.Format("AFE.DS{0}{1}ISR.NSEL", dsadm, dsad1_sel_ch);
                CB_DSAD1_CR0_GAIN.ToolTip = string.Format("DSAD{0}.CR{1}.GAIN", dsadm, dsad1_sel_ch);
                CB_DSAD1_CR0_BUFP.ToolTip = string.Format("DSAD{0}.CR{1}.BUFP", dsadm, dsad1_sel_ch);
                CB_DSAD1_CR0_BUFN.ToolTip = string.Format("DSAD{0}.CR{1}.BUFN", dsadm, dsad1_sel_ch);
                CB_DSAD1_MR0_SDF.ToolTip = string.Format("DSAD{0}.MR{1}.SDF", dsadm, dsad1_sel_ch);
                CB_AFE_DS10ISR_RSEL_0.ToolTip = string.Format("AFE.DS{0}{1}ISR.RSEL", dsadm, dsad1_sel_ch);
                CB_AFE_DS10ISR_RSEL_1.ToolTip = string.Format("AFE.DS{0}{1}ISR.RSEL", dsadm, dsad1_sel_ch);
                CB_AFE_DS10ISR_RSEL_2_3.ToolTip = string.Format("AFE.DS{0}{1}ISR.RSEL", dsadm, dsad1_sel_ch);

                // The register tab follows the new DSAD1 channel.
                regTab.RegVal.UpdataValDsad1(dsad1_sel_ch);
            }
        }
        #endregion

        /// <summary>
        /// Paints each channel label black when its checkbox is enabled and gray otherwise, so it
        /// has to run after UpdateCB sets the boxes' IsEnabled.
        /// </summary>
        private void TextColor_Change()
        {
            if (CK_DSAD0_CH0.IsEnabled) { dsad0CH0_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad0CH0_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD0_CH1.IsEnabled) { dsad0CH1_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad0CH1_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD0_CH2.IsEnabled) { dsad0CH2_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad0CH2_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD0_CH3.IsEnabled) { dsad0CH3_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad0CH3_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD0_CH4.IsEnabled) { dsad0CH4_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad0CH4_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD0_CH5.IsEnabled) { dsad0CH5_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad0CH5_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD1_CH0.IsEnabled) { dsad1CH0_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad1CH0_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD1_CH1.IsEnabled) { dsad1CH1_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad1CH1_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD1_CH2.IsEnabled) { dsad1CH2_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad1CH2_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD1_CH3.IsEnabled) { dsad1CH3_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad1CH3_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD1_CH4.IsEnabled) { dsad1CH4_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad1CH4_text.Fill = System.Windows.Media.Brushes.Gray; }
            if (CK_DSAD1_CH5.IsEnabled) { dsad1CH5_text.Fill = System.Windows.Media.Brushes.Black; }
            else { dsad1CH5_text.Fill = System.Windows.Media.Brushes.Gray; }
        }

        /// <summary>
        /// Disables DSAD0's gain, buffer, negative-input and all reference combos while its
        /// positive input is the temperature entry. Their stored values are left untouched, and
        /// callers run this after UpdateCB so nothing re-enables them.
        /// </summary>
        private void TEMPS_Ctrl()
        {
            CB_DSAD0_CR0_GAIN.IsEnabled = false;
            CB_DSAD0_CR0_BUFP.IsEnabled = false;
            CB_DSAD0_CR0_BUFN.IsEnabled = false;
            CB_AFE_DS00ISR_NSEL.IsEnabled = false;
            CB_AFE_DS00ISR_RSEL_2_3.IsEnabled = false;
            CB_AFE_DS00ISR_RSEL_0.IsEnabled = false;
            CB_AFE_DS00ISR_RSEL_1.IsEnabled = false;
        }

        #region//変更されたレジスタがある場所へカーソルを合わせたらの処理を追加
        //-----------------------
        //DSAD0　
        //-----------------------
        private void CB_DSAD0_CH_MouseEnter(object sender, MouseEventArgs e)
        {
            // Pointing at the DSAD0 channel selector outlines in red the register-tab entries that
            // change with the channel. Each call creates new brushes.
            regTab.RegVal.LBL_AFE_DS00ISR.BorderBrush = new SolidColorBrush(Colors.Red);
            regTab.RegVal.LBL_DSAD0_MR0.BorderBrush = new SolidColorBrush(Colors.Red);
            regTab.RegVal.LBL_DSAD0_CR0.BorderBrush = new SolidColorBrush(Colors.Red);
            regTab.RegVal.LBL_DSAD0_OSR0.BorderBrush = new SolidColorBrush(Colors.Red);
            regTab.RegVal.Border_dsad0_gcr0.BorderBrush = new SolidColorBrush(Colors.Red);
            regTab.RegVal.Border_dsad0_ofcr0.BorderBrush = new SolidColorBrush(Colors.Red);
        }

        private void CB_DSAD0_CH_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears the outlines by painting them transparent.
            regTab.RegVal.LBL_AFE_DS00ISR.BorderBrush = new SolidColorBrush(Colors.Transparent);
            regTab.RegVal.LBL_DSAD0_MR0.BorderBrush = new SolidColorBrush(Colors.Transparent);
            regTab.RegVal.LBL_DSAD0_CR0.BorderBrush = new SolidColorBrush(Colors.Transparent);
            regTab.RegVal.LBL_DSAD0_OSR0.BorderBrush = new SolidColorBrush(Colors.Transparent);
            regTab.RegVal.Border_dsad0_gcr0.BorderBrush = new SolidColorBrush(Colors.Transparent);
            regTab.RegVal.Border_dsad0_ofcr0.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }

        //-----------------------
        //DSAD1　
        //-----------------------
        private void CB_DSAD1_CH_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same highlight, for DSAD1's per-channel registers.
            regTab.RegVal.LBL_AFE_DS10ISR.BorderBrush = new SolidColorBrush(Colors.Red);
            regTab.RegVal.LBL_DSAD1_MR0.BorderBrush = new SolidColorBrush(Colors.Red);
            regTab.RegVal.LBL_DSAD1_CR0.BorderBrush = new SolidColorBrush(Colors.Red);
            regTab.RegVal.LBL_DSAD1_OSR0.BorderBrush = new SolidColorBrush(Colors.Red);
            regTab.RegVal.Border_dsad1_gcr0.BorderBrush = new SolidColorBrush(Colors.Red);
            regTab.RegVal.Border_dsad1_ofcr0.BorderBrush = new SolidColorBrush(Colors.Red);
        }

        private void CB_DSAD1_CH_MouseLeave(object sender, MouseEventArgs e)
        {
            // Removes the DSAD1 highlight.
            regTab.RegVal.LBL_AFE_DS10ISR.BorderBrush = new SolidColorBrush(Colors.Transparent);
            regTab.RegVal.LBL_DSAD1_MR0.BorderBrush = new SolidColorBrush(Colors.Transparent);
            regTab.RegVal.LBL_DSAD1_CR0.BorderBrush = new SolidColorBrush(Colors.Transparent);
            regTab.RegVal.LBL_DSAD1_OSR0.BorderBrush = new SolidColorBrush(Colors.Transparent);
            regTab.RegVal.Border_dsad1_gcr0.BorderBrush = new SolidColorBrush(Colors.Transparent);
            regTab.RegVal.Border_dsad1_ofcr0.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }
        #endregion
    }
}
