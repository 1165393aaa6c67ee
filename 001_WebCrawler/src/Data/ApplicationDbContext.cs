/*
 * Opens the app-wide SQLite database at db/app.db under the current working directory, which holds
 * the project list and the licence rows.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using WC.Data.Entities;

namespace WC.Data
{
    public class ApplicationDbContext : DbContext
    {
        public DbSet<Project> Projects { get; set; }
        public DbSet<AppLicense> License { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            string folder = Path.Combine(Environment.CurrentDirectory, "db");
            // CreateDirectory does nothing when the folder already exists, so every new context
            // can call it again.
            Directory.CreateDirectory(folder);
            optionsBuilder.UseSqlite(new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, "app.db") }.ToString());
        }
    }
}
