/*
 * Stand-in for the SQL Server Compact migration SQL generator: writes the migration operations
 * that this library's migrations and Entity Framework's history table use as SQLite statements.
 * The "dbo." schema is dropped, foreign keys are written into CREATE TABLE (SQLite cannot add one
 * to an existing table), a NOT NULL column that is added gets a default, and index names carry
 * their table since SQLite's index names are database-wide. SQLite cannot alter a column or a
 * constraint of an existing table, so those operations write nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;

namespace SqlServerCompact
{
    public class SqliteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var operations = migrationOperations.ToList();
            var statements = new List<string>();
            foreach (var operation in operations)
            {
                switch (operation)
                {
                    case CreateTableOperation create:
                        statements.Add(CreateTable(create, operations.OfType<AddForeignKeyOperation>().Where(fk => fk.DependentTable == create.Name)));
                        break;
                    case DropTableOperation drop:
                        statements.Add($"DROP TABLE {Name(drop.Name)}");
                        break;
                    case AddColumnOperation add:
                        statements.Add($"ALTER TABLE {Name(add.Table)} ADD COLUMN {Column(add.Column, true)}");
                        break;
                    case DropColumnOperation drop:
                        statements.Add($"ALTER TABLE {Name(drop.Table)} DROP COLUMN [{drop.Name}]");
                        break;
                    case CreateIndexOperation index:
                        statements.Add($"CREATE {(index.IsUnique ? "UNIQUE " : "")}INDEX {IndexName(index.Table, index.Name)} ON {Name(index.Table)} ({Columns(index.Columns)})");
                        break;
                    case DropIndexOperation index:
                        statements.Add($"DROP INDEX {IndexName(index.Table, index.Name)}");
                        break;
                    case HistoryOperation history:
                        statements.AddRange(history.CommandTrees.Select(History));
                        break;
                    case SqlOperation sql:
                        yield return new MigrationStatement { Sql = sql.Sql, SuppressTransaction = sql.SuppressTransaction };
                        break;
                    case AlterColumnOperation _:
                    case AddForeignKeyOperation _:
                    case DropForeignKeyOperation _:
                        break;
                    default:
                        throw new NotSupportedException(operation.GetType().Name + " is not supported on SQLite.");
                }
                foreach (var statement in statements)
                    yield return new MigrationStatement { Sql = statement };
                statements.Clear();
            }
        }

        private static string CreateTable(CreateTableOperation create, IEnumerable<AddForeignKeyOperation> foreignKeys)
        {
            var parts = create.Columns.Select(c => Column(c, false)).ToList();
            if (create.PrimaryKey != null)
                parts.Add($"PRIMARY KEY ({Columns(create.PrimaryKey.Columns)})");
            parts.AddRange(foreignKeys.Select(fk =>
                $"FOREIGN KEY ({Columns(fk.DependentColumns)}) REFERENCES {Name(fk.PrincipalTable)} ({Columns(fk.PrincipalColumns)})"
                + (fk.CascadeDelete ? " ON DELETE CASCADE" : "")));
            return $"CREATE TABLE {Name(create.Name)} ({string.Join(", ", parts)})";
        }

        private static string Column(ColumnModel column, bool added)
        {
            string definition = $"[{column.Name}] {StoreType(column)}";
            if (column.IsNullable == false)
                definition += " NOT NULL";
            if (column.DefaultValue != null)
                definition += " DEFAULT " + Literal(column.DefaultValue);
            else if (column.DefaultValueSql != null)
                definition += " DEFAULT " + column.DefaultValueSql;
            else if (added && column.IsNullable == false)
                definition += " DEFAULT " + Literal(column.ClrDefaultValue);
            return definition;
        }

        private static string StoreType(ColumnModel column)
        {
            if (column.StoreType != null)
                return column.StoreType;
            switch (column.Type)
            {
                case PrimitiveTypeKind.String:
                    return column.MaxLength.HasValue ? $"nvarchar({column.MaxLength})" : "ntext";
                case PrimitiveTypeKind.Binary: return "image";
                case PrimitiveTypeKind.Guid: return "uniqueidentifier";
                case PrimitiveTypeKind.Boolean: return "bit";
                case PrimitiveTypeKind.Byte: return "tinyint";
                case PrimitiveTypeKind.Int16: return "smallint";
                case PrimitiveTypeKind.Int32: return "int";
                case PrimitiveTypeKind.Int64: return "bigint";
                case PrimitiveTypeKind.Double: return "float";
                case PrimitiveTypeKind.Decimal: return $"decimal({column.Precision ?? 18},{column.Scale ?? 0})";
                default: return column.Type.ToString().ToLowerInvariant();
            }
        }

        /// <summary>
        /// The history rows come as insert or delete command trees; they are written with their
        /// values as literals, as the migration contract hands on statements as text.
        /// </summary>
        private static string History(DbModificationCommandTree tree)
        {
            string table = Name(((DbScanExpression)tree.Target.Expression).Target.Table);
            switch (tree)
            {
                case DbInsertCommandTree insert:
                    var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return $"INSERT INTO {table} ({string.Join(", ", clauses.Select(c => Expression(c.Property)))}) "
                        + $"VALUES ({string.Join(", ", clauses.Select(c => Expression(c.Value)))})";
                case DbDeleteCommandTree delete:
                    return $"DELETE FROM {table} WHERE {Expression(delete.Predicate)}";
                default:
                    throw new NotSupportedException(tree.GetType().Name + " is not supported on SQLite.");
            }
        }

        private static string Expression(DbExpression expression)
        {
            switch (expression)
            {
                case DbAndExpression and:
                    return $"({Expression(and.Left)} AND {Expression(and.Right)})";
                case DbComparisonExpression comparison when comparison.ExpressionKind == DbExpressionKind.Equals:
                    return $"{Expression(comparison.Left)} = {Expression(comparison.Right)}";
                case DbPropertyExpression property:
                    return $"[{property.Property.Name}]";
                case DbConstantExpression constant:
                    return Literal(constant.Value);
                default:
                    throw new NotSupportedException(expression.ExpressionKind + " is not supported on SQLite.");
            }
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case string text: return "'" + text.Replace("'", "''") + "'";
                case byte[] bytes: return "X'" + Convert.ToHexString(bytes) + "'";
                case Guid guid: return "X'" + Convert.ToHexString(guid.ToByteArray()) + "'";
                case bool flag: return flag ? "1" : "0";
                case DateTime date: return "'" + date.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static string Columns(IEnumerable<string> columns)
        {
            return string.Join(", ", columns.Select(c => $"[{c}]"));
        }

        private static string IndexName(string table, string index)
        {
            return $"[{Name(table).Trim('[', ']')}_{index}]";
        }

        private static string Name(string name)
        {
            return $"[{name.Substring(name.LastIndexOf('.') + 1)}]";
        }
    }
}
