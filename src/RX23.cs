namespace BELNONIA
{
    /// <summary>
    /// Channel numbers 0..11 (converter * 6 + channel) and converter numbers of the board.
    /// </summary>
    public static class RX23
    {
        public const int DSAD0 = 0;
        public const int CH0 = 0;
        public const int CH1 = 1;
        public const int CH2 = 2;
        public const int CH3 = 3;
        public const int CH4 = 4;
        public const int CH5 = 5;
        public const int CH6 = 6;
        public const int CH7 = 7;
        public const int CH8 = 8;
        public const int CH9 = 9;
        public const int CH10 = 10;
        public const int CH11 = 11;
    }

    public static class SystemDefine
    {
        public const int Ch_12chs = 12;     // two converters, six channels each
    }
}
