/*
 * Manages the application database, opened once in the constructor and kept in the public
 * ApplicationDbContext field that other services reuse. It also manages the per-project SQLite
 * databases, each opened for a single callback through ProjectDbContextFactory and disposed
 * afterwards. Init must run for a project before its data is used: it creates the database if
 * absent, compares each table's columns with its entity's properties, and offers to drop and
 * recreate a database whose structure no longer matches. RemoveDataBaseAsync deletes a project's
 * registry row and its database files under one application transaction, while ClearDatabaseAsync
 * empties the project tables but keeps the schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Windows;
using WC.Data.Entities;
using WebCrawler.Extensions;
using WebCrawler.Helpers;
using WebCrawler.Tools;

namespace WebCrawler.Services
{
    public class DataService
    {
        /// <summary>
        /// One context is shared for the lifetime of this service, and LicenseService reads and
        /// writes the license row through it, so callers share its change tracker.
        /// </summary>
        public WC.Data.ApplicationDbContext ApplicationDbContext = default!;

        public DataService()
        {
            ApplicationDbContext = new WC.Data.ApplicationDbContext();
            // Creates the application database and its schema when they do not exist yet. It runs
            // synchronously, so constructing the service blocks on disk access.
            ApplicationDbContext.Database.EnsureCreated();
        }

        /// <summary>
        /// Passes Guid.ToString(), the hyphenated 36-character form, so the Guid and string
        /// overloads reach the same project database.
        /// </summary>
        public async Task ProjectDbContextFactory(Guid id, Func<WC.Data.ProjectDbContext, Task> func) =>
            await ProjectDbContextFactory(id.ToString(), func);

        public async Task ProjectDbContextFactory(string id, Func<WC.Data.ProjectDbContext, Task> func)
        {
            // A fresh context is created for each call, and await using disposes it only after the
            // callback's task finishes. The callback must not keep the context for later use.
            await using WC.Data.ProjectDbContext context = new WC.Data.ProjectDbContext(id);
            await func(context);
        }

        public async Task RemoveDataBaseAsync(Guid projectId)
        {
            // The transaction covers only the application database, so it can bring the Projects
            // row back if deleting the project files fails below.
            IDbContextTransaction tran = await ApplicationDbContext.Database.BeginTransactionAsync();
            try
            {
                // An unknown id throws here and surfaces as the generic failure message from the
                // catch block.
                WC.Data.Entities.Project project = await ApplicationDbContext.Projects.FirstOrDefaultAsync(x => x.Id == projectId) ?? throw new Exception();

                var idDatabase = project.Id.ToString();
                ApplicationDbContext.Projects.Remove(project);
                await ApplicationDbContext.SaveChangesAsync();

                // Drops the project database through its own context before any leftover files are
                // removed by hand.
                await ProjectDbContextFactory(idDatabase, async (db) => await db.Database.EnsureDeletedAsync());

                // Paths resolve against the process's current directory, e.g. db/<id>.db plus the
                // db/<id>.db-shm and db/<id>.db-wal companions that SQLite keeps in
                // write-ahead-log mode.
                string dbPath = Path.Combine(Environment.CurrentDirectory, "db", idDatabase + ".db");

                string projectDbShm = dbPath + "-shm";
                string projectDbWal = dbPath + "-wal";
                if (File.Exists(dbPath))
                {
                    File.Delete(dbPath);
                }
                if (File.Exists(projectDbShm))
                {
                    File.Delete(projectDbShm);
                }
                if (File.Exists(projectDbWal))
                {
                    File.Delete(projectDbWal);
                }
                // Committed last, so the registry row is removed for good only after every file
                // deletion has succeeded.
                await tran.CommitAsync();
            }
            catch (Exception)
            {
                // Restores the removed Projects row, then replaces any original exception,
                // including a missing project, with one message saying the project files may be in
                // use.
                await tran.RollbackAsync();
                throw new Exception("Не удалось удалить проект, возможно файлы проекта заняты другим приложением.");
            }
            finally
            {
                if (tran is not null) await tran.DisposeAsync();
            }
        }

        /// <summary>
        /// Creates the project database if missing, then checks its structure, all inside one
        /// context from ProjectDbContextFactory.
        /// </summary>
        public async Task Init(Guid projectId) =>
            await ProjectDbContextFactory(projectId, async db =>
            {
                await db.Database.EnsureCreatedAsync();
                try
                {
                    // Each later check is joined with &&, so checking stops at the first table
                    // whose columns differ from its entity.
                    bool isCorrect = await IsTableCorrectAsync<Setting>(db, "Settings");
                    isCorrect = isCorrect && await IsTableCorrectAsync<AppVersion>(db, "AppVersion");
                    isCorrect = isCorrect && await IsTableCorrectAsync<Page>(db, "Pages");
                    isCorrect = isCorrect && await IsTableCorrectAsync<Redirect>(db, "Redirects");
                    isCorrect = isCorrect && await IsTableCorrectAsync<Content>(db, "Contents");
                    isCorrect = isCorrect && await IsTableCorrectAsync<ContentSelective>(db, "ContentSelective");
                    isCorrect = isCorrect && await IsTableCorrectAsync<Url>(db, "Urls");
                    isCorrect = isCorrect && await IsTableCorrectAsync<UrlInPage>(db, "UrlsInPage");
                    isCorrect = isCorrect && await IsTableCorrectAsync<UrlOriginal>(db, "UrlsOriginal");
                    isCorrect = isCorrect && await IsTableCorrectAsync<Robot>(db, "Robots");
                    isCorrect = isCorrect && await IsTableCorrectAsync<Alert>(db, "Alerts");
                    isCorrect = isCorrect && await IsTableCorrectAsync<PageComparison>(db, "PageComparisons");
                    isCorrect = isCorrect && await IsTableCorrectAsync<GeneratorLLMS>(db, "GeneratorLLMS");

                    if (!isCorrect)
                    {
                        // The user chooses between losing the scanned data and aborting. OK drops
                        // and recreates the database; Cancel throws.
                        var result = await CustomMessageBox.ShowAsync("Похоже после обновления программы, изменилась структура данных, придется заново сканировать сайт.", "Просим прощения за неудобства", MessageBoxButton.OKCancel, MessageBoxImage.Warning);

                        if (result == MessageBoxResult.OK)
                        {
                            // Closes the context's connection before the database is dropped and
                            // recreated empty.
                            await db.Database.CloseConnectionAsync();
                            await db.Database.EnsureDeletedAsync();
                            await db.Database.EnsureCreatedAsync();
                            return;
                        }
                        // Thrown inside the try, so the general catch below also shows its error
                        // box before rethrowing.
                        throw new Exception("Ошибка обновления структуры данных");
                    }
                }
                catch (IOException)
                {
                    // An IOException is reported as the database being held by another process,
                    // then rethrown unchanged.
                    await CustomMessageBox.ShowAsync("Не удается скорректировать базу данных, она занята другим процессом.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    throw;
                }
                catch (Exception)
                {
                    await CustomMessageBox.ShowAsync("Опаньки... Что-то пошло не так!", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    throw;
                }
            });

        /// <summary>
        /// Empties every project table in one transaction and keeps
        /// AppState.ProcessRemoveInfoFromDatabase raised while the deletes run.
        /// </summary>
        public async Task ClearDatabaseAsync(Guid projectId)
        {
            // Set before the context is opened, and reset on both the commit path and the rollback
            // path.
            AppState.ProcessRemoveInfoFromDatabase = true;
            await ProjectDbContextFactory(projectId, async (WC.Data.ProjectDbContext db) =>
            {
                await using var tran = await db.Database.CustomBeginTransactionAsync();
                try
                {
                    // Each ExecuteDeleteAsync issues a direct DELETE without loading rows. All of
                    // them run inside the transaction, so a failure leaves every table as it was.
                    await db.UrlsOriginal.ExecuteDeleteAsync();
                    await db.Redirects.ExecuteDeleteAsync();
                    await db.Alerts.ExecuteDeleteAsync();
                    await db.Contents.ExecuteDeleteAsync();
                    await db.ContentSelective.ExecuteDeleteAsync();
                    await db.PageComparisons.ExecuteDeleteAsync();
                    await db.UrlsOriginal.ExecuteDeleteAsync();
                    await db.UrlsInPage.ExecuteDeleteAsync();
                    await db.Robots.ExecuteDeleteAsync();
                    await db.Pages.ExecuteDeleteAsync();
                    await db.Urls.ExecuteDeleteAsync();
                    await db.GeneratorLLMS.ExecuteDeleteAsync();
                    await tran.CommitAsync();
                    AppState.ProcessRemoveInfoFromDatabase = false;
                }
                catch (Exception)
                {
                    // After the rollback, the original exception is replaced by a generic one
                    // saying the database could not be cleared.
                    await tran.RollbackAsync();
                    AppState.ProcessRemoveInfoFromDatabase = false;
                    throw new Exception("Не удалось очистить базу данных");
                }
            });
        }

        /// <summary>
        /// Сравнивает колонки таблицы с свойствами модели, если хоть чтото изменилось, таблица будет считаться не корректной
        /// </summary>
        private async Task<bool> IsTableCorrectAsync<T>(WC.Data.ProjectDbContext db, string tableName)
        {
            await using (DbConnection conn = db.Database.GetDbConnection())
            {
                await conn.OpenAsync();
                await using (DbCommand command = conn.CreateCommand())
                {
                    command.CommandText = "SELECT name FROM pragma_table_info(@tableName)";
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@tableName";
                    parameter.Value = tableName;
                    command.Parameters.Add(parameter);
                    await using (DbDataReader reader = await command.ExecuteReaderAsync())
                    {
                        // Every public property of T counts, whatever its kind. SetEquals ignores
                        // order but compares case-sensitively, so properties Id and Url against
                        // columns Id, Url and Status give false.
                        HashSet<string> properties = typeof(T).GetProperties().Select(p => p.Name).ToHashSet();
                        HashSet<string> columns = new();
                        while (await reader.ReadAsync())
                        {
                            columns.Add(reader.GetString(0));
                        }
                        return properties.SetEquals(columns);
                    }
                }
            }
        }
    }
}
