/*
 * Counts one channel's samples into evenly spaced bins between appParam's histogram MIN and MAX,
 * over the sample range the waveform view shows, and tracks the largest count. Histograms holds
 * twelve of these, six per unit, each sharing its unit's sample store, and acts only on the active
 * one. Reload re-reads the bin layout and then recounts.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace BELNONIA
{
    public class Histogram
    {
        private AppParam appParam;
        private SampleDataCh sampleDataCh;
        private WaveCtrl waveCtrl;
        private UInt32 ch;

        public int maxfreq;
        public int[] freq;
        private int offset;
        private double scale;
        
        public Action UpdateAction;

        public Histogram(AppParam appParam, SampleDataCh sampleDataCh, WaveCtrl waveCtrl, UInt32 ch)
        {
            this.sampleDataCh = sampleDataCh;
            this.appParam = appParam;
            this.waveCtrl = waveCtrl;
            this.ch = ch;

            Clear();
        }

        /// <summary>
        /// Reallocates freq and recomputes scale and offset, so a changed bin layout takes effect
        /// only after Clear.
        /// </summary>
        public void Clear()
        {
            freq = new int[appParam.Histogram_X_Bins];
            // The bins split MIN to MAX evenly, as the view and the dump label them.
            scale = (double)appParam.Histogram_X_Bins / (appParam.Histogram_X_MAX - appParam.Histogram_X_MIN);
            offset = appParam.Histogram_X_MIN;
            maxfreq = 0;
        }

        /// <summary>
        /// Recounts from scratch. A channel with no samples leaves every count at zero.
        /// </summary>
        public void Count()
        {
            Array.Clear(freq, 0, freq.Length);
            maxfreq = 0;

            if (sampleDataCh.sampleCount[ch % 6] == 0)
                return;

            // Counts the sample range shown in the waveform view for this channel, both ends
            // included.
            for (int i = waveCtrl.DispMinIdx[ch]; i <= waveCtrl.DispMaxIdx[ch]; i++)
            {
                // ch % 6 picks the channel within this unit's store.
                int sample = sampleDataCh.GetSample(i, ch % 6);
                if (appParam.Histogram_X_MIN <= sample && sample <= appParam.Histogram_X_MAX)
                {
                    // A sample equal to MAX maps one past the last bin and is clamped into it.
                    // With MIN 0, MAX 100 and 10 bins, the scale is 0.1, so 37 goes to bin 3 and
                    // 100 to bin 9.
                    int idx = Math.Min((int)((sample - offset) * scale), freq.Length - 1);
                    freq[idx]++;
                    if (freq[idx] > maxfreq)
                        maxfreq = freq[idx];
                }
            }

            // UpdateAction runs only on a thread that has a Dispatcher.
            if (Dispatcher.FromThread( Thread.CurrentThread) != null)
                UpdateAction();
        }
    }

    public class Histograms
    {
        public Histogram[] Channel;
        /// <summary>
        /// A value of -1 means no channel is active, and Clear and Count then do nothing.
        /// </summary>
        public int activeChannel = -1;
        public Histograms(AppParam appParam, SampleData sampleData, WaveCtrl waveCtrl)
        {
            Channel = new Histogram[12];

            for (int i = 0; i < 12; i++)
            {
                // Channel i reads from unit i / 6's sample store.
                Channel[i] = new Histogram(appParam, sampleData.Channel[i / 6], waveCtrl, (UInt32)i);
            }
        }

        public void Clear()
        {
            if (activeChannel < 0)
                return;

            Channel[activeChannel].Clear();
        }

        public void Count()
        {
            if (activeChannel < 0)
                return;

            Channel[activeChannel].Count();
        }

        public void Reload()
        {
            Clear();
            Count();
        }
    }
}
