/*
 * Stand-in for the SQL Server Compact 4.0 engine and its Entity Framework provider, which run on
 * Windows only: this configuration serves the provider name "System.Data.SqlServerCe.4.0" with
 * SQLite (System.Data.SQLite and its EF6 provider). The caller sets it before the first context,
 * as the real program's configuration file would, with
 * DbConfiguration.SetConfiguration(new SqlServerCompactConfiguration()).
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.IO;

namespace SqlServerCompact
{
    public class SqlServerCompactConfiguration : DbConfiguration
    {
        public const string ProviderName = "System.Data.SqlServerCe.4.0";

        public SqlServerCompactConfiguration()
        {
            SQLiteFunction.RegisterFunction(typeof(LenFunction));
            SQLiteFunction.RegisterFunction(typeof(CharIndexFunction));

            SetProviderFactory(ProviderName, SQLiteFactory.Instance);
            SetProviderServices(ProviderName, new CompactProviderServices());
            SetDefaultConnectionFactory(new CompactConnectionFactory());
            SetMigrationSqlGenerator(ProviderName, () => new SqliteMigrationSqlGenerator());
            AddInterceptor(new CompactCommandInterceptor());
        }
    }

    /// <summary>
    /// Makes a new, empty library file from newlibrary.sql, as the program starts a new library
    /// from its empty library file; opening it with BookLibraryEntities then upgrades it.
    /// </summary>
    public static class NewLibrary
    {
        public static void Create(string path)
        {
            SQLiteConnection.CreateFile(path);
            using (var connection = new SQLiteConnection("Data Source=" + path))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "newlibrary.sql"));
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Turns a plain "Data Source=..." connection string into a SQLite connection.
    /// </summary>
    public class CompactConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new SQLiteConnection(nameOrConnectionString);
        }
    }

    /// <summary>
    /// SQL Server's LEN: the length without trailing blanks.
    /// </summary>
    [SQLiteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class LenFunction : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[0] is string text ? (object)text.TrimEnd(' ').Length : null;
        }
    }

    /// <summary>
    /// SQL Server's CHARINDEX(search, text): the 1-based position of search in text, 0 if absent.
    /// </summary>
    [SQLiteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class CharIndexFunction : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (!(args[0] is string search) || !(args[1] is string text))
                return null;
            return text.IndexOf(search, StringComparison.Ordinal) + 1;
        }
    }
}
