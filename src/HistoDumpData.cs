/*
 * One dump row, holding a bin's centre value and its count.
 */
namespace BELNONIA
{
    public class HistoDumpData
    {
        public double Bin { get; set; }
        public int Count { get; set; }
    }
}
