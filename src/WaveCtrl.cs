/*
 * Maps waveform time and sample values to drawing coordinates for twelve channels, which are two
 * converters of six channels each. Callers set the time window X_TimeMin..X_TimeMax in msec and
 * the plane size and scale fields. UpdateDispIdx turns the window into per-channel sample index
 * ranges, MsecToX and SampleToY clamp values into the plane, and GetBaseCh picks the fastest
 * channel to set the horizontal axis.
 */
using System;

namespace BELNONIA
{
    public class WaveCtrl
    {

        // plane
        public double planeWidth;			// グラフを描く領域の幅
        /// <summary>
        /// MsecToX scales by this field, while XToMsec uses planeWidth / TimeWidth. The two
        /// conversions agree only when this field equals that ratio.
        /// </summary>
        public double planeDivTime;       // 描画領域で1[msec]の移動数
        public double planeHeight;       // グラフを描く領域の高さ
        public double planeDivHeight;       // 描画領域で1[LSB]の移動数

        public int grid_no_x;
        public int grid_no_y;
        public double grid_no_w;
        public double grid_no_h;

        private AppParam appParam;
        private SampleData sampleData;

        public int DataCnt;
        public int DataTime;
        public int BaseDataCnt;
        public int BaseDataTime;

        public int BaseADC;
        public int BaseCH;
        public double BaseSPS;

        /// <summary>
        /// Indexed by converter * 6 + channel. Ch selects which entry DispNum uses.
        /// </summary>
        public int[] DispMinIdx = new int[12];
        public int[] DispMaxIdx = new int[12];

        public int Ch;
        public uint adcno;
        public uint ch;

        public double Y_VoltMin;
        public double Y_VoltMax;
        public double X_TimeMin;
        public double X_TimeMax;
        
        public WaveCtrl(AppParam appParam, SampleData sampleData) {
            this.appParam = appParam;
            this.sampleData = sampleData;
        }

        /// <summary>
        /// Counts samples inclusively. An empty channel has minimum 0 and maximum -1, which gives
        /// 0.
        /// </summary>
        public int DispNum
        {
            get { 
                return DispMaxIdx[Ch] - DispMinIdx[Ch] + 1; 
            }
        }

        /// <summary>
        /// 表示サンプル位置更新処理
        /// </summary>
        public void UpdateDispIdx()
        {
            // For example, i = 7 gives converter 1 and channel 1.
            for(uint i = 0; i < 12; i++)
            {
                uint adcno = i / 6;
                uint chno = i % 6;
                // サンプルデータのサイズが0なら表示範囲も0とする
                if (sampleData.Channel[adcno].ch_size[chno] == 0 || sampleData.Channel[adcno].sampleCount[chno] == 0)
                {
                    DispMinIdx[i] = 0;
                    DispMaxIdx[i] = -1;
                }
                else
                {
                    DispMinIdx[i] = sampleData.Channel[adcno].Msec2index(X_TimeMin, chno);
                    DispMaxIdx[i] = sampleData.Channel[adcno].Msec2index(X_TimeMax, chno);

                    // Only the upper index is clamped to the last sample; the lower index is used
                    // as Msec2index returns it.
                    if (DispMaxIdx[i] >= sampleData.Channel[adcno].sampleCount[chno] - 1)
                    {
                        DispMaxIdx[i] = sampleData.Channel[adcno].sampleCount[chno] - 1;
                    }
                }
            }
        }

        /// <summary>
        /// 時刻[msec]から表示座標を求める
        /// 　plane内で指定時刻が表示領域外になる場合は、0or最大の値を返す
        /// </summary>
        /// <param name="msec">時刻[msec]</param>
        /// <returns>表示座標</returns>
        public double MsecToX(double msec)
        {
            // 表示領域外チェック
            if (msec < X_TimeMin) return 0;
            // Times outside the window stick to the plane edges. For example, with X_TimeMin 10
            // and planeDivTime 2, 15 msec maps to 10.
            if (msec > X_TimeMax) return planeWidth;

            // 表示座標に変更
            return (msec - X_TimeMin) * planeDivTime;
        }

        /// <summary>
        /// 表示座標から時刻に変換する
        /// </summary>
        /// <param name="x">表示座標</param>
        /// <returns>時刻</returns>
        public double XToMsec(double x)
        {
            return x / (planeWidth / TimeWidth) + X_TimeMin;
        }

        /// <summary>
        /// サンプルデータの値から表示座標を求める
        ///　 また、plane内でデータが表示領域外になる場合は、0or最大の値を返す
        /// </summary>
        /// <param name="sample">サンプルデータ値</param>
        /// <returns>表示座標</returns>
        public double SampleToY(int sample)
        {
            int tmpSample = sample;

            // The sample is clamped to Y_MIN..Y_MAX, and the axis is inverted so that Y_MIN sits
            // at the bottom. For example, with Y_MIN -100, planeDivHeight 0.5 and planeHeight 200,
            // a sample of -80 maps to 190. The result is capped at planeHeight - 1 so the bottom
            // row stays inside the plane.
            if (sample < appParam.Y_MIN)
            {
                tmpSample = appParam.Y_MIN;
            }
            if (sample > appParam.Y_MAX)
            {
                tmpSample = appParam.Y_MAX;
            }

            double ret = planeHeight - (tmpSample - appParam.Y_MIN) * planeDivHeight;
            if (ret > planeHeight - 1) ret = planeHeight - 1;
            return ret;
        }

        /// <summary>
        /// 横軸 1サンプル目から次のサンプルに移動する距離
        /// </summary>
        /// <param name="adcno">DSAD ch</param>
        /// <param name="ch">CH</param>
        /// <returns></returns>
        public double Xdistance(UInt32 adcno, UInt32 ch)
        {
            // Dividing the window width in msec by 1000 gives seconds, so the divisor is the
            // number of samples in the window. For example, 2000 Sps over 10 msec is 20 samples,
            // which on a 1000-wide plane is 50 per step.
            return planeWidth / (sampleData.Channel[adcno].Sps[ch] * TimeWidth / 1000);
        }

        /// <summary>
        /// 取得波形のSPSの最大値(波形描画の横軸を決める)チャンネルを取得する
        /// </summary>
        public void GetBaseCh()
        {

            int i;
            double maxSps = 0;

            BaseSPS = 0;
            BaseADC = 0;
            BaseCH = 0;

            // Picks the converter with the larger ALLSPS, and a tie picks converter 1. Among that
            // converter's channels that have data, the highest Sps wins, and the strict comparison
            // keeps the first channel on ties. If no channel has data, BaseADC and BaseCH stay 0.
            if (sampleData.Channel[0].ALLSPS > sampleData.Channel[1].ALLSPS)
            {
                i = 0;
            }
            else
            {
                i = 1;
            }

            BaseSPS = sampleData.Channel[i].ALLSPS;

            for (int j = 0; j < 6; j++)
            {
                if (maxSps < sampleData.Channel[i].Sps[j] && sampleData.Channel[i].ch_size[j] > 0)
                {
                    maxSps = sampleData.Channel[i].Sps[j];
                    BaseADC = i;
                    BaseCH = j;
                }
            }
        }

        /// <summary>
        /// グラフ表示時間幅
        /// </summary>
        public double TimeWidth
        {
            get { return X_TimeMax - X_TimeMin; }
        }
    }
}
