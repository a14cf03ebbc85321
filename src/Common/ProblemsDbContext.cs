using MiroNex.ProblemsDetector;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace MiroNex.Common
{
    /// <summary>
    /// The problem journal: one SQLite file beside the program.
    /// </summary>
    public class ProblemsDbContext : DbContext
    {
        public DbSet<Problem> Problems { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Data Source=" + MonitoringGlobals.DbFile);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The description arguments are kept as JSON text.
            modelBuilder.Entity<Problem>()
                .Property(problem => problem.NotLocalizedArgs)
                .HasConversion(
                    args => JsonConvert.SerializeObject(args),
                    json => JsonConvert.DeserializeObject<object[]>(json));
        }
    }
}
