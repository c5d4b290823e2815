/*
 * Converts between a 12-channel sample display's data space and canvas pixels. UpdateDispIdx takes
 * the visible X range from AppParam and derives each channel's visible sample index range. CntToX,
 * XToCnt and SampleToY then map counts and sample values onto a canvas of planeWidth by
 * planeHeight, which callers must set first. When State.AppSpsFlag is set, X values are scaled
 * into sample counts by each channel's rate in AppData.floatSps; otherwise they are used as counts
 * directly. GetBaseCh separately picks the channel with the highest rate.
 */
namespace BELNONIA
{
	public class ApplicationCtrl
	{
		// キャンバス
        public double planeWidth;
        public double planeHeight;

		// グリッド情報
        public int grid_no_x;
        public int grid_no_y;
        public double grid_no_w;
        public double grid_no_h;
        
        /// <summary>
        /// Sample count of the channel picked in the dump window; ApplicationDump sets it on
        /// channel change and sizes its scrollbar and key navigation from it.
        /// </summary>
        public int DataCnt;
        public int DataTime;

		// コントロール描画用変数
        public int BaseCH;                                                                       //!< base ch 0-11
        public float BaseSPS;

		public double X_TimeMin;                                                                //!< X表示最小値(フォーム)　
		public double X_TimeMax;                                                                //!< X表示最大値(フォーム)

        public double TimeWidth
        {
            get
            {
                return X_TimeMax - X_TimeMin;
            }
        }

		/// <summary>
		/// Indexed by combined channel 0-11; ApplicationDump opens its list at DispMinIdx of the
		/// chosen channel.
		/// </summary>
		public int[] DispMinIdx = new int[12];                                                  //!< 各chの表示最小値idx
		public int[] DispMaxIdx = new int[12];                                                  //!< 各chの表示最大値idx

        private AppParam appParam;
        private AppData appData;
        public ApplicationCtrl(AppParam appParam, AppData appData)
        {
            this.appParam = appParam;
            this.appData = appData;
        }

		/// <summary>
		/// DispIdxの更新
		/// </summary>
		public void UpdateDispIdx()
		{
			// Channel i lives in Channel[i / 6] at sub-index i % 6, so channel 8 is Channel[1]
			// index 2. With the rate flag, X is multiplied by floatSps / 1000: X 250 to 500 at
			// 2000 samples/s gives indexes 500 to 1000. The start is truncated and the end rounded
			// up (10.3 becomes 11). The end is then capped at the last sample, or set to 0 for an
			// empty channel.
			double minTime;
			double maxTime;

			// 表示最小値,最大値を計算
			X_TimeMin = appParam.Application_X_Top;
			X_TimeMax = appParam.Application_X_Top + appParam.Application_X_Width;

			// 各chの表示最小値,最大値を計算
			for (int i = 0; i < 12; i++)
			{
                if (State.AppSpsFlag) // サンプリング時間
				{
					double worksps = appData.floatSps[i] / 1000.0f;            //!< サンプリング周期(ms)
					
                    minTime = X_TimeMin * worksps;
					maxTime = X_TimeMax * worksps;
				}
				else
				{
					minTime = X_TimeMin;       
					maxTime = X_TimeMax;       
				}

				DispMinIdx[i] = (int)minTime;
				DispMaxIdx[i] = (int)maxTime;

				if (DispMaxIdx[i] < maxTime)	// 端数切り上げ
					DispMaxIdx[i]++;
				if (DispMaxIdx[i] >= appData.Channel[i / 6].sampleCount[i % 6])
				{
					if (appData.Channel[i / 6].sampleCount[i % 6] > 0)
						DispMaxIdx[i] = appData.Channel[i / 6].sampleCount[i % 6] - 1;
					else
						DispMaxIdx[i] = 0;
				}
			}
		}

		/// <summary>
		/// サンプリングカウンタから表示位置Ｘ座標へ変換
		/// </summary>
		/// <param name="cnt">サンプリングカウンタ（引数）</param>
		/// <param name="ch"></param>
		/// <returns>X座標（戻り値）</returns>
		public double CntToX(double cnt, int ch)
		{
		    // Counts before the range clamp to 0 and counts after it to planeWidth. In between the
		    // map is linear: a range of 100..300 on a 400-pixel plane puts count 150 at (150 -
		    // 100) * 400 / 200 = 100.
		    double minTime, maxTime;
		    double timeWidth; //カウント表示幅

		    // グラフ表示エリアの最小値、最大値のカウント値を計算
			if (State.AppSpsFlag) // サンプリング時間
			{
				double worksps = appData.floatSps[ch] / 1000.0f;             //!< サンプリング周期(ms)

				minTime = X_TimeMin * worksps;   
				maxTime = X_TimeMax * worksps;   
				timeWidth = TimeWidth * worksps; 
			}
			else
			{
				minTime = X_TimeMin;              
				maxTime = X_TimeMax;              
				timeWidth = TimeWidth;           
			}

		    // 最小値以下なら 0
            if (cnt < minTime)
                return 0;

		    // 最大値以上なら最大幅（グラフエリア幅）
            if (cnt > maxTime)
                return planeWidth;

		    // それ以外なら計算
		    return (cnt - minTime) * planeWidth / timeWidth;
		}

		/// <summary>
		/// 表示位置Ｘ座標からサンプリングカウンタへ変換
		/// </summary>
		/// <param name="x">Ｘ座標（引数）</param>
		/// <param name="ch"></param>
		/// <returns>サンプリングカウンタ（戻り値）[count]</returns>
        public double XToCnt(double x, int ch)
        {
            // Inverse of CntToX without clamping: x 100 on the same plane gives 100 / (400 / 200)
            // + 100 = 150. A pixel outside the plane yields a count outside the visible range.
            double minTime, timeWidth;

            // grf_ApplicationにすでにAppSPSが反映済み。逆変換しなければならない
            if (State.AppSpsFlag) // サンプリング時間
            {
                minTime = X_TimeMin * (appData.floatSps[ch] / 1000.0f);             //!< サンプリング周期(ms)
                timeWidth = TimeWidth * (appData.floatSps[ch] / 1000.0f);  //!< サンプリング周期(ms)
            }
            else
            {
                minTime = X_TimeMin;               
                timeWidth = TimeWidth;             
            }

            return (x / (planeWidth / timeWidth)) + minTime; //!< サンプリングカウンタを求める
        }

		/// <summary>
		/// サンプル値から表示位置Ｙ座標へ変換
		/// </summary>
        public double SampleToY(float sample)
        {
            // Values are clamped into Application_Y_MIN..MAX and flipped so that larger values sit
            // higher. With a range of 0..10 on a 180-pixel plane, 5 maps to 180 - 5 * 18 = 90, and
            // the minimum maps to 180, which is pulled back to 179.
            float work = sample;
            if (sample > appParam.Application_Y_MAX) work = appParam.Application_Y_MAX;             // 範囲補正
            if (sample < appParam.Application_Y_MIN) work = appParam.Application_Y_MIN;

            // グラフ座標位置 = グラフ表示エリアの高さ（１８０） - (センサ値 - Ｙ座標の表示最小値1(MIN）) * (グラフ表示エリアの高さ（１８０）/(Ｙ座標の表示最大値2（MAX）-Ｙ座標の表示最小値1（MIN)))
            double y = planeHeight - (work - appParam.Application_Y_MIN) * planeHeight / (appParam.Application_Y_MAX - appParam.Application_Y_MIN);

            // 表示位置が最大値を超えているならば最大値を表示位置とする
            if (y > planeHeight - 1)
                y = planeHeight - 1;

            return y;
        }

		/// <summary>
		/// X軸表示密度を計算
		/// </summary>
		/// <returns>X軸表示密度</returns>
		public double Xdistance()
        {
            // Pixels per X unit, the same scale CntToX uses when the rate flag is off.
            return planeWidth / TimeWidth;
        }

		/// <summary>
		/// BaseSPS更新
		/// </summary>
		/// <param name="spsList"></param>
		public void GetBaseCh(float[] spsList)
        {
            // Keeps the strictly largest non-NaN rate, so ties go to the lower channel; if no rate
            // is above 0, BaseCH and BaseSPS stay 0. spsList needs at least SystemDefine.Ch_12chs
            // entries.
            BaseSPS = 0.0f;
            BaseCH = 0;
            for (int ch = 0; ch < SystemDefine.Ch_12chs; ch++)
            {
                if (BaseSPS < spsList[ch] && !float.IsNaN(spsList[ch]))
                {
                    BaseSPS = spsList[ch];
                    BaseCH = ch;
                }
            }
        }
	}
}
