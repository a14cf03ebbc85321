/*
 * Base status for a monitored item: an error flag plus the local time of its last status change. A
 * time of DateTime.MaxValue means it was never set.
 */
namespace MiroNex.ProblemsDetector
{
    internal class ProblemInfo
    {
        public DateTime LastUpdatedStatusLocalTime { get; protected set; }
        public bool IsErrorStatus { get; protected set; }

        protected bool IsInit { get; private set; }

        public ProblemInfo()
        {
            LastUpdatedStatusLocalTime = DateTime.MaxValue;
            IsErrorStatus = false;
        }

        public void UpdateErrorStatus(bool isError)
        {
            IsInit = true;
            IsErrorStatus = isError;
            LastUpdatedStatusLocalTime = DateTime.Now;
        }

        /// <summary>
        /// Does nothing once Init or UpdateErrorStatus has run, so it only stamps the time when the
        /// item first becomes known.
        /// </summary>
        public void Init()
        {
            if (IsInit)
            {
                return;
            }

            LastUpdatedStatusLocalTime = DateTime.Now;
            IsInit = true;
        }
    }
}
