/*
 * Stand-in for what the SQL Server Compact engine understands and SQLite does not, in the SQL
 * that the library sends as it is: dropping a constraint drops the index of that name if there is
 * one, altering a column does nothing (SQLite cannot), and INFORMATION_SCHEMA.INDEXES is answered
 * from SQLite's own catalogue.
 */
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Text.RegularExpressions;

namespace SqlServerCompact
{
    public class CompactCommandInterceptor : DbCommandInterceptor
    {
        private static readonly Regex DropConstraint = new Regex(
            @"^\s*ALTER\s+TABLE\s*\[?[^\s\]]+\]?\s*DROP\s+CONSTRAINT\s*\[?([^\s\];]+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);

        private static readonly Regex AlterColumn = new Regex(
            @"^\s*ALTER\s+TABLE\s*\[?[^\s\]]+\]?\s*ALTER\s+COLUMN\b", RegexOptions.IgnoreCase);

        private const string Indexes =
            "(SELECT m.tbl_name AS TABLE_NAME, l.name AS INDEX_NAME, i.name AS COLUMN_NAME " +
            "FROM sqlite_master m, pragma_index_list(m.tbl_name) l, pragma_index_info(l.name) i WHERE m.type = 'table')";

        public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            if (AlterColumn.IsMatch(command.CommandText))
                interceptionContext.Result = 0;
            else
                command.CommandText = DropConstraint.Replace(command.CommandText, "DROP INDEX IF EXISTS [$1];");
        }

        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            command.CommandText = command.CommandText.Replace("INFORMATION_SCHEMA.INDEXES", Indexes);
        }
    }
}
