namespace Utilizr.Util
{
    /// <summary>
    /// One stage of a time-based progress estimate, with how long it is expected to take.
    /// </summary>
    public class ProgressEstimatorSegment
    {
        public long ExpectedMs { get; }

        public ProgressEstimatorSegment(long expectedMs)
        {
            ExpectedMs = expectedMs;
        }
    }
}
