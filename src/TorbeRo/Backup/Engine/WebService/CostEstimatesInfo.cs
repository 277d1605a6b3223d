/*
 * Storage cost figures for a report: current data size, price per GB, and an optional threshold.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public class CostEstimatesInfo
    {
        public long CurrentDataSize { get; set; }

        public double PriceGB { get; set; }

        public double ThresholdCost { get; set; }

        public bool UseThreshold { get; set; }
    }
}
