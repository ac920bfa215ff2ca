/*
 * Runs caller-supplied SQL text against the kiosk database, using a fresh context per call.
 * Non-query statements return EF Core's affected-row count. Select statements are read through a
 * raw DbCommand on the context's connection and flattened into CSV text: a header line of quoted
 * column names, then one line of quoted values per row. The sync and async variants build
 * identical output.
 */
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Interfaces.DB;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using System.Text;

namespace Galdelin.Kiosk.Data.Repository.Execute
{
    public class ExecuteUniversalQuery : BaseRepository, IExecuteQuery
    {
        public ExecuteUniversalQuery(IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory)
        {

        }

        public int ExecuteOtherQuery(string queryText)
        {
            using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
            // Returns the row count the provider reports for the statement.
            return context.Database.ExecuteSqlRaw(queryText);
        }

        public async Task<int> ExecuteOtherQueryAsync(string queryText, CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            return await context.Database.ExecuteSqlRawAsync(queryText, token);
        }

        public string ExecuteSelectQuery(string queryText)
        {
            var resultQuery = new StringBuilder();
            using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
            // The command is created on the context's own DbConnection, so it runs with the same
            // connection setup the context uses.
            using (DbCommand command = context.Database.GetDbConnection().CreateCommand())
            {
                command.CommandText = queryText;
                // Opening through the context rather than on the DbConnection lets EF manage the
                // connection and close it when the context is disposed. ExecuteReader needs the
                // connection open.
                context.Database.OpenConnection();

                using (DbDataReader dataReader = command.ExecuteReader())
                {
                    // A result with no rows yields an empty string with no header line, so an
                    // empty result carries no column names.
                    if (!dataReader.HasRows)
                    {
                        return string.Empty;
                    }

                    for (int i = 0; i < dataReader.FieldCount; i++)
                    {
                        if (i > 0)
                        {
                            resultQuery.Append(",");
                        }

                        // Column names are wrapped in double quotes and joined by commas; for
                        // columns Id and Name the header is "Id","Name".
                        resultQuery.Append("\"" + dataReader.GetName(i) + "\"");
                    }

                    resultQuery.AppendLine();

                    while (dataReader.Read())
                    {
                        for (int i = 0; i < dataReader.FieldCount; i++)
                        {
                            if (i > 0)
                            {
                                resultQuery.Append(",");
                            }

                            // Every value goes through ToString and is quoted, so column types are
                            // not kept. A database NULL arrives as DBNull, whose ToString is
                            // empty, giving "". A row (1, kiosk) becomes "1","kiosk".
                            resultQuery.Append("\"" + dataReader.GetValue(i)?.ToString()?.Replace("\"", "\"\"") + "\"");
                        }

                        // AppendLine ends each line with Environment.NewLine, so line endings
                        // follow the host platform.
                        resultQuery.AppendLine();
                    }

                    return resultQuery.ToString();
                }
            }
        }

        public async Task<string> ExecuteSelectQueryAsync(string queryText, CancellationToken token = default)
        {
            var resultQuery = new StringBuilder();
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            using (DbCommand command = context.Database.GetDbConnection().CreateCommand())
            {
                command.CommandText = queryText;
                await context.Database.OpenConnectionAsync(token);
                // Follows the same steps as ExecuteSelectQuery, so both return the same text for
                // the same query.
                using (DbDataReader dataReader = await command.ExecuteReaderAsync(token))
                {
                    if (!dataReader.HasRows)
                    {
                        return string.Empty;
                    }

                    for (int i = 0; i < dataReader.FieldCount; i++)
                    {
                        if (i > 0)
                        {
                            resultQuery.Append(",");
                        }

                        resultQuery.Append("\"" + dataReader.GetName(i) + "\"");
                    }

                    resultQuery.AppendLine();

                    while (dataReader.Read())
                    {
                        for (int i = 0; i < dataReader.FieldCount; i++)
                        {
                            if (i > 0)
                            {
                                resultQuery.Append(",");
                            }

                            resultQuery.Append("\"" + dataReader.GetValue(i)?.ToString()?.Replace("\"", "\"\"") + "\"");
                        }

                        resultQuery.AppendLine();
                    }

                    return resultQuery.ToString();
                }
            }
        }
    }
}
