/*
 * Contract for storing a problem and reading the problems that match a filter.
 */
using MiroNex.ProblemsDetector;
using MiroNex.WebJson;

namespace MiroNex.Common
{
    public interface IProblemsProvider
    {
        Task SaveProblemAsync(Problem problem);
        Task<List<Problem>> GetFilteredProblems(ProblemFilterInfo filter);
    }
}
