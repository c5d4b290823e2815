/*
 * Builds dump rows for the active channel's histogram, one per bin, and labels each row with the
 * bin's centre value from appParam's MIN, MAX and bin count.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BELNONIA
{
    public class HistoDumpList
    {
        public ObservableCollection<HistoDumpData> List { get; set; }
        private AppParam appParam;

        public HistoDumpList(Histograms histograms)
        {
            appParam = ((App)System.Windows.Application.Current).appParam;
            double bin = (double)(appParam.Histogram_X_MAX - appParam.Histogram_X_MIN) / appParam.Histogram_X_Bins;
            double offset = appParam.Histogram_X_MIN;

            List = new ObservableCollection<HistoDumpData>();
            for (int i = 0; i < histograms.Channel[histograms.activeChannel].freq.Length; i++)
            {
                // The bin centre is MIN plus i and a half bin widths. With MIN 0, MAX 100 and 10
                // bins, the width is 10, so bin 0 is 5 and bin 9 is 95.
                double x = i;
                List.Add(new HistoDumpData
                {
                    Bin = x * bin + offset + bin / 2,
                    Count = histograms.Channel[histograms.activeChannel].freq[i],
                });
            }
        }
    }
}
