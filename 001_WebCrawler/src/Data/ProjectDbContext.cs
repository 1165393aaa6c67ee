/*
 * Maps one project's crawl data to its own SQLite file, chosen by the id given to the constructor.
 * Each project therefore keeps separate pages, URLs, redirects, content, robots rules, alerts,
 * comparisons and settings. The model sets composite keys for join rows and per-page rows, and
 * turns off key generation wherever the caller supplies the ids.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using WC.Data.Entities;

namespace WC.Data
{
    /// <summary>
    /// База данных проекта: db/&lt;id&gt;.db в текущем каталоге
    /// </summary>
    public class ProjectDbContext : DbContext
    {
        private readonly string _id;

        /// <summary>
        /// The id is used verbatim as the file name, so two contexts built with the same id share
        /// one database.
        /// </summary>
        public ProjectDbContext(string id)
        {
            _id = id;
        }

        public DbSet<Setting> Settings { get; set; }
        public DbSet<AppVersion> AppVersion { get; set; }
        public DbSet<Page> Pages { get; set; }
        public DbSet<Redirect> Redirects { get; set; }
        public DbSet<Content> Contents { get; set; }
        public DbSet<ContentSelective> ContentSelective { get; set; }
        public DbSet<Url> Urls { get; set; }
        public DbSet<UrlInPage> UrlsInPage { get; set; }
        public DbSet<UrlOriginal> UrlsOriginal { get; set; }
        public DbSet<Robot> Robots { get; set; }
        public DbSet<Alert> Alerts { get; set; }
        public DbSet<PageComparison> PageComparisons { get; set; }
        public DbSet<GeneratorLLMS> GeneratorLLMS { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            string folder = Path.Combine(Environment.CurrentDirectory, "db");
            Directory.CreateDirectory(folder);
            // Example: id "abc" opens db/abc.db; SQLite does not create missing folders, which is
            // why the folder is created first.
            optionsBuilder.UseSqlite(new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, _id + ".db") }.ToString());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Setting and Redirect are keyed by their string, so a second row with the same Key or
            // Path is rejected rather than added.
            modelBuilder.Entity<Setting>().HasKey(x => x.Key);
            // Page, Content, ContentSelective, Url and GeneratorLLMS take ids from the caller; an
            // id left unset is inserted as 0.
            modelBuilder.Entity<Page>().Property(x => x.Id).ValueGeneratedNever();
            modelBuilder.Entity<Redirect>().HasKey(x => x.Path);
            modelBuilder.Entity<Content>().HasKey(x => x.PageId);
            modelBuilder.Entity<Content>().Property(x => x.PageId).ValueGeneratedNever();
            modelBuilder.Entity<ContentSelective>().HasKey(x => x.PageId);
            modelBuilder.Entity<ContentSelective>().Property(x => x.PageId).ValueGeneratedNever();
            modelBuilder.Entity<Url>().Property(x => x.Id).ValueGeneratedNever();
            // Composite keys: a page links to a given URL at most once, and has at most one Robot
            // row per agent.
            modelBuilder.Entity<UrlInPage>().HasKey(x => new { x.PageId, x.UrlId });
            modelBuilder.Entity<UrlOriginal>().HasKey(x => new { x.PageId, x.UrlId });
            modelBuilder.Entity<Robot>().HasKey(x => new { x.PageId, x.Agent });
            // Id - это Id страницы (0 - весь проект), у одной страницы несколько кодов
            modelBuilder.Entity<Alert>().HasKey(x => new { x.Id, x.Code });
            // The pair is ordered, so A against B and B against A are separate rows.
            modelBuilder.Entity<PageComparison>().HasKey(x => new { x.PageId, x.TargetPageId });
            modelBuilder.Entity<GeneratorLLMS>().Property(x => x.Id).ValueGeneratedNever();
        }
    }
}
