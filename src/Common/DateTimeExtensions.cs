/*
 * Adds an extension giving the absolute millisecond gap between two DateTimes, whichever comes
 * first.
 */
namespace MiroNex.Common
{
	static class DateTimeExtensions
	{
		public static double GetMillisecondsTo(this DateTime from, DateTime to)
		{
			var differenceInMilliseconds = (from - to).TotalMilliseconds;

			return Math.Abs(differenceInMilliseconds);
		}
	}
}
