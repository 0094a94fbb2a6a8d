/*
 * Tracks loading progress as two percentages: a part-count step that tops out at 95, and
 * accumulated progress measured against the part total. The With methods change this instance and
 * return it, so calls can be chained.
 */
namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    public class BimProgress
    {
        public string Message { get; set; }
        public double Progress { get; set; }
        public int Total {  get; set; }
        public int ModelPartsLoaded { get; set; }
        public int ModelPartsCount { get; set; }

        public BimProgress(int modelPartsCount)
        {
            // The count is doubled because WithModelPartLoading and WithModelPartLoaded each add
            // one step per part. With 10 parts, 20 steps give 95 and 10 steps give 48 after
            // rounding.
            ModelPartsCount = modelPartsCount * 2; 
            Total = modelPartsCount;
        }

        public double GetTotalProgress()
        {
            return GetInitializingProgress() + GetLoadingProgress();
        }

        public double GetInitializingProgress()
        {
            return System.Math.Round(ModelPartsLoaded * 95.0 / ModelPartsCount, 0);
        }

        public double GetLoadingProgress()
        {
            // Progress is the sum built up by WithProgress, so Total 10 and Progress 4 give 40.
            // With zero parts both divisors are zero, and the results are NaN or infinity instead
            // of an exception.
            return System.Math.Round(Progress * 100 / Total, 0);
        }

        public BimProgress WithProgress(double progress)
        {
            Progress += progress;
            return this;
        }

        public BimProgress WithModelPartLoaded()
        {
            ModelPartsLoaded++;
            return this;
        }

        public BimProgress WithModelPartLoading()
        {
            ModelPartsLoaded++;
            return this;
        }

        public BimProgress WithMessage(string message)
        {
            Message = message;
            return this;
        }
    }
}
