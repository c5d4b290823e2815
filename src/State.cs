/*
 * Holds process-wide static state that the UI classes share: run states for DSAD acquisition and
 * the app, the display state, capability flags, and per-channel enable arrays with
 * SystemDefine.Ch_12chs entries. Sinc4Tab reads Run and RunApp to decide whether Apply and Reset
 * are available. The arrays are public references, so any class can change their contents.
 */
using System;

namespace BELNONIA
{
    /// <summary>
    /// プログラムで保持する状態
    /// 　主にDispState.cs Enable RunStateなどの状態に利用する
    /// </summary>
    public static class State
    {
        public enum RunState { Stop, Run, TransmissionError };
        public static RunState Run { get; set; }
        public static RunState RunApp { get; set; }

        /// <summary>
        /// Init has the same value as None, so the default DispApp reads as both.
        /// </summary>
        public enum DispStateApp { None, Connect, Run, FileOpen, Init = None };
        public static DispStateApp DispApp { get; set; }

        public static bool Connect { get; set; }

        public static bool CanDSAD { get; set; }
        private static bool[] DSAD_en = new bool[SystemDefine.Ch_12chs];

        public static bool ChkUpdate_flag = false;

        /// <summary>
        /// The getter returns the shared array itself, and writes through it change global state.
        /// An array assigned through the setter needs at least Ch_12chs elements, because ClearDSAD
        /// clears that many.
        /// </summary>
        public static bool[] CanDSADCh 
        {
            get { return DSAD_en; }
            set { DSAD_en = value; }
        }

        public static void ClearDSAD()
        {
            Array.Clear(DSAD_en, 0, SystemDefine.Ch_12chs);
        }

        public static bool[] CanDSADCh_Waveform = new bool[SystemDefine.Ch_12chs];
        public static bool[] CanDSADCh_Waveform_conect = new bool[SystemDefine.Ch_12chs];

        public static bool CanAPP { get; set; }
        private static bool[] App_en = new bool[SystemDefine.Ch_12chs];
        /// <summary>
        /// This follows the same rule as CanDSADCh: ClearApp clears Ch_12chs entries of whichever
        /// array is current.
        /// </summary>
        public static bool[] CanAPPCh
        {
            get { return App_en; }
            set { App_en = value; }
        }

        public static void ClearApp()
        {
            Array.Clear(App_en, 0, SystemDefine.Ch_12chs);
        }

        public static bool CanRead { get; set; }

        public static bool CanWrite { get; set; }

        public static bool CanSndCmd { get; set; }

        public static bool SndCmd { get; set; }

        public static bool CanAppGetSps { get; set; }
        public static bool AppSpsFlag { get; set; }

        public static bool[] Wave_Ch_cheked = new bool[SystemDefine.Ch_12chs];
        public static bool[] App_Ch_checked = new bool[SystemDefine.Ch_12chs];

        public static bool dsad0Ctrl = false;
        public static bool dsad1Ctrl = false;
        public static bool Dsad0Ctrl = false;
        public static bool Dsad1Ctrl = false;
    }
}
