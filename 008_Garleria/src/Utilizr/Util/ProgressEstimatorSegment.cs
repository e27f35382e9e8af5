namespace Utilizr.Util
{
    public class ProgressEstimatorSegment
    {
        /// <summary>
        /// Expected duration of this segment, in milliseconds.
        /// </summary>
        public long ExpectedMs { get; }

        public ProgressEstimatorSegment(long expectedMs)
        {
            ExpectedMs = expectedMs;
        }
    }
}
