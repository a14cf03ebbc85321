/*
 * Contract for sending one stored problem out as a notification.
 */
using MiroNex.ProblemsDetector;

namespace MiroNex.Common
{
    public interface INotificationSender
    {
        Task SendNotificationAsync(Problem problem);
    }
}
