using MiroNex.ProblemsDetector;
using MiroNex.WebJson;
using Microsoft.EntityFrameworkCore;

namespace MiroNex.Common
{
    /// <summary>
    /// Stores problems in the journal and hands each new one to the notification sender; every
    /// call opens its own context, so the detector and requests never share one.
    /// </summary>
    public class ProblemsDbProvider : IProblemsProvider
    {
        private readonly INotificationSender _notificationSender;

        public ProblemsDbProvider(INotificationSender notificationSender)
        {
            _notificationSender = notificationSender;

            using (var db = new ProblemsDbContext())
            {
                db.Database.EnsureCreated();
            }
        }

        public async Task SaveProblemAsync(Problem problem)
        {
            using (var db = new ProblemsDbContext())
            {
                db.Problems.Add(problem);
                await db.SaveChangesAsync();
            }

            // A failed send must not fail the save: the detector would store the problem again.
            try
            {
                await _notificationSender.SendNotificationAsync(problem);
            }
            catch (Exception ex)
            {
                MonitoringLogger.ErrorLogger.Error(ex, "can't send notification of problem " + problem.Id);
            }
        }

        public async Task<List<Problem>> GetFilteredProblems(ProblemFilterInfo filter)
        {
            using (var db = new ProblemsDbContext())
            {
                IQueryable<Problem> problems = db.Problems;

                if (filter.ServerIds != null && filter.ServerIds.Count > 0)
                    problems = problems.Where(problem => filter.ServerIds.Contains(problem.ServerId));

                if (filter.StartTimeUtc != null)
                    problems = problems.Where(problem => problem.TimeUtc >= filter.StartTimeUtc);

                if (filter.EndTimeUtc != null)
                    problems = problems.Where(problem => problem.TimeUtc <= filter.EndTimeUtc);

                return await problems.ToListAsync();
            }
        }
    }
}
