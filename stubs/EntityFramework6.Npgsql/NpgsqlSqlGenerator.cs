// Stand-in for the EF6 provider for PostgreSQL (EntityFramework6.Npgsql is not served here):
// SQL generation from EF query and modification command trees; every constant becomes a parameter.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace EntityFramework6.Npgsql
{
    /// <summary>
    /// Turns one command tree into an <see cref="NpgsqlCommand"/>. Relational nodes are folded into
    /// one SELECT while that keeps their meaning (so ORDER BY stays with its LIMIT and projection) and
    /// nested as an aliased subquery otherwise; scalar nodes are rendered eagerly as text.
    /// </summary>
    internal sealed class NpgsqlSqlGenerator
    {
        private const string DefaultSchema = "dbo";

        private static readonly Dictionary<DbExpressionKind, string> _binaryOperators = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, " = " }, { DbExpressionKind.NotEquals, " <> " },
            { DbExpressionKind.LessThan, " < " }, { DbExpressionKind.LessThanOrEquals, " <= " },
            { DbExpressionKind.GreaterThan, " > " }, { DbExpressionKind.GreaterThanOrEquals, " >= " },
            { DbExpressionKind.And, " AND " }, { DbExpressionKind.Or, " OR " },
            { DbExpressionKind.Plus, " + " }, { DbExpressionKind.Minus, " - " },
            { DbExpressionKind.Multiply, " * " }, { DbExpressionKind.Divide, " / " }, { DbExpressionKind.Modulo, " % " },
        };

        private readonly DbProviderManifest _manifest;
        private readonly NpgsqlCommand _command = new NpgsqlCommand();
        // Maps each bound variable to the SQL alias its row is read through; null means unqualified.
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>();
        private int _constantCount;
        private int _aliasCount;

        private NpgsqlSqlGenerator(DbProviderManifest manifest)
        {
            _manifest = manifest;
        }

        /// <summary>Builds the command (SQL text and typed parameters) for a command tree.</summary>
        public static NpgsqlCommand CreateCommand(DbProviderManifest manifest, DbCommandTree tree)
        {
            var generator = new NpgsqlSqlGenerator(manifest);
            foreach (var parameter in tree.Parameters)
            {
                generator._command.Parameters.Add(new NpgsqlParameter(parameter.Key, GetDbType(parameter.Value)));
            }
            generator._command.CommandText = generator.Generate(tree);
            return generator._command;
        }

        private string Generate(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                return Relational(query.Query).ToSql();
            }
            var modification = (DbModificationCommandTree)tree;
            var table = Table(((DbScanExpression)modification.Target.Expression).Target);
            _aliases[modification.Target.VariableName] = null;
            var insert = tree as DbInsertCommandTree;
            if (insert != null)
            {
                var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                var values = clauses.Count == 0
                    ? " DEFAULT VALUES"
                    : " (" + string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))) + ") VALUES ("
                      + string.Join(", ", clauses.Select(c => Scalar(c.Value))) + ")";
                return "INSERT INTO " + table + values + Returning(insert.Returning);
            }
            var update = tree as DbUpdateCommandTree;
            if (update != null)
            {
                var sets = update.SetClauses.Cast<DbSetClause>()
                    .Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Scalar(c.Value)).ToList();
                if (sets.Count == 0)
                {
                    // Nothing to change but rows affected still counts: assign a column to itself.
                    var first = Quote(((EntityType)modification.Target.VariableType.EdmType).Properties[0].Name);
                    sets.Add(first + " = " + first);
                }
                return "UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE " + Scalar(update.Predicate) + Returning(update.Returning);
            }
            var delete = tree as DbDeleteCommandTree;
            if (delete != null)
            {
                return "DELETE FROM " + table + " WHERE " + Scalar(delete.Predicate);
            }
            throw new NotSupportedException("Command tree kind " + tree.CommandTreeKind + " is not supported by the stand-in PostgreSQL provider.");
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? string.Empty : " RETURNING " + string.Join(", ", Projection(returning));
        }

        #region Relational expressions

        private sealed class SqlSelect
        {
            public string From, Where, GroupBy, OrderBy, Limit, Offset;
            public bool Grouped;
            // Rendered "expr AS alias" items; null selects every column of RowType through RowAlias.
            public List<string> Columns;
            public string RowAlias;
            public EdmType RowType;

            public bool IsPlain => Columns == null && !Grouped && Limit == null && Offset == null;

            public string ToSql()
            {
                var sql = new StringBuilder("SELECT ");
                if (Columns != null)
                {
                    sql.Append(string.Join(", ", Columns));
                }
                else if (RowType is StructuralType)
                {
                    sql.Append(string.Join(", ", ((StructuralType)RowType).Members.Select(m => Quote(RowAlias) + "." + Quote(m.Name))));
                }
                else
                {
                    sql.Append(Quote(RowAlias)).Append(".\"X\"");
                }
                sql.Append(" FROM ").Append(From);
                if (Where != null) sql.Append(" WHERE ").Append(Where);
                if (GroupBy != null) sql.Append(" GROUP BY ").Append(GroupBy);
                if (OrderBy != null) sql.Append(" ORDER BY ").Append(OrderBy);
                if (Limit != null) sql.Append(" LIMIT ").Append(Limit);
                if (Offset != null) sql.Append(" OFFSET ").Append(Offset);
                return sql.ToString();
            }
        }

        private SqlSelect Relational(DbExpression e)
        {
            SqlSelect select;
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    return FromScan((DbScanExpression)e, NextAlias());
                case DbExpressionKind.Filter:
                    var filter = (DbFilterExpression)e;
                    select = Bind(filter.Input.Expression, filter.Input.VariableName, s => s.IsPlain);
                    var predicate = Scalar(filter.Predicate);
                    select.Where = select.Where == null ? predicate : "(" + select.Where + ") AND (" + predicate + ")";
                    return select;
                case DbExpressionKind.Project:
                    var project = (DbProjectExpression)e;
                    select = Bind(project.Input.Expression, project.Input.VariableName, s => s.Columns == null);
                    select.Columns = Projection(project.Projection);
                    select.RowType = ElementType(e);
                    return select;
                case DbExpressionKind.Sort:
                    var sort = (DbSortExpression)e;
                    select = Bind(sort.Input.Expression, sort.Input.VariableName, s => s.IsPlain);
                    select.OrderBy = OrderBy(sort.SortOrder);
                    return select;
                case DbExpressionKind.Skip:
                    var skip = (DbSkipExpression)e;
                    select = Bind(skip.Input.Expression, skip.Input.VariableName, s => s.IsPlain);
                    select.OrderBy = OrderBy(skip.SortOrder);
                    select.Offset = CountText(skip.Count);
                    return select;
                case DbExpressionKind.Limit:
                    var limit = (DbLimitExpression)e;
                    if (limit.WithTies)
                    {
                        break;
                    }
                    select = Relational(limit.Argument);
                    if (select.Limit != null)
                    {
                        select = Wrap(select, NextAlias());
                    }
                    select.Limit = CountText(limit.Limit);
                    return select;
                case DbExpressionKind.GroupBy:
                    var group = (DbGroupByExpression)e;
                    select = Bind(group.Input.Expression, group.Input.VariableName, s => s.IsPlain && s.OrderBy == null);
                    _aliases[group.Input.GroupVariableName] = select.RowAlias;
                    var keys = group.Keys.Select(Scalar).ToList();
                    var names = ((RowType)ElementType(e)).Properties.Select(p => Quote(p.Name)).ToList();
                    select.Columns = keys.Concat(group.Aggregates.Select(Aggregate)).Select((sql, i) => sql + " AS " + names[i]).ToList();
                    select.GroupBy = keys.Count == 0 ? null : string.Join(", ", keys);
                    select.Grouped = true;
                    select.RowType = ElementType(e);
                    return select;
                case DbExpressionKind.NewInstance:
                    // A constructed collection, e.g. EF's single-row table under Any(): SELECT @p AS "X".
                    var alias = NextAlias();
                    var rows = ((DbNewInstanceExpression)e).Arguments.Select(a => "SELECT " + Scalar(a) + " AS \"X\"");
                    return new SqlSelect { From = "(" + string.Join(" UNION ALL ", rows) + ") AS " + Quote(alias), RowAlias = alias, RowType = ElementType(e) };
            }
            // Joins, cross and outer applies, set operations (UNION, INTERSECT, EXCEPT), DISTINCT
            // and LIMIT WITH TIES are not handled, so they reach this throw; the real provider
            // translates joins and the other relational kinds that EF queries produce.
            throw Unsupported(e);
        }

        // Renders the input of a binding; folds the caller into it when canMerge allows, else nests it.
        private SqlSelect Bind(DbExpression input, string variableName, Func<SqlSelect, bool> canMerge)
        {
            var scan = input as DbScanExpression;
            var select = scan != null ? FromScan(scan, variableName) : Relational(input);
            if (!canMerge(select))
            {
                select = Wrap(select, variableName);
            }
            _aliases[variableName] = select.RowAlias;
            return select;
        }

        private SqlSelect FromScan(DbScanExpression scan, string alias)
        {
            return new SqlSelect { From = Table(scan.Target) + " AS " + Quote(alias), RowAlias = alias, RowType = scan.Target.ElementType };
        }

        private static SqlSelect Wrap(SqlSelect inner, string alias)
        {
            return new SqlSelect { From = "(" + inner.ToSql() + ") AS " + Quote(alias), RowAlias = alias, RowType = inner.RowType };
        }

        private List<string> Projection(DbExpression projection)
        {
            var row = projection as DbNewInstanceExpression;
            if (row == null || !(row.ResultType.EdmType is RowType))
            {
                return new List<string> { Scalar(projection) + " AS \"X\"" };
            }
            var properties = ((RowType)row.ResultType.EdmType).Properties;
            return row.Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(properties[i].Name)).ToList();
        }

        private string OrderBy(IEnumerable<DbSortClause> clauses)
        {
            return string.Join(", ", clauses.Select(c => Scalar(c.Expression) + (c.Ascending ? " ASC" : " DESC")));
        }

        private string CountText(DbExpression count)
        {
            // LIMIT/OFFSET counts are the only values written into the SQL text.
            var constant = count as DbConstantExpression;
            return constant != null ? Convert.ToInt64(constant.Value).ToString(System.Globalization.CultureInfo.InvariantCulture) : Scalar(count);
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var function = aggregate as DbFunctionAggregate;
            // Only the Count and BigCount aggregates are rendered here; any other aggregate, such
            // as Sum, Min, Max or Average, throws NotSupportedException, while the real EF6
            // PostgreSQL provider translates those canonical aggregates into SQL.
            if (function == null || (function.Function.Name != "Count" && function.Function.Name != "BigCount"))
            {
                throw new NotSupportedException("Aggregate " + (function == null ? aggregate.GetType().Name : function.Function.Name) + " is not supported by the stand-in PostgreSQL provider.");
            }
            var argument = function.Arguments[0];
            var sql = "COUNT(" + (argument is DbConstantExpression ? "*" : (function.Distinct ? "DISTINCT " : "") + Scalar(argument)) + ")";
            return function.Function.Name == "Count" ? "CAST(" + sql + " AS int4)" : sql;
        }

        #endregion

        #region Scalar expressions

        private string Scalar(DbExpression e)
        {
            string op;
            if (_binaryOperators.TryGetValue(e.ExpressionKind, out op))
            {
                var binary = e as DbBinaryExpression;
                var arguments = binary != null ? new[] { binary.Left, binary.Right } : ((DbArithmeticExpression)e).Arguments.ToArray();
                return "(" + Scalar(arguments[0]) + op + Scalar(arguments[1]) + ")";
            }
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant:
                    var name = "p__c" + _constantCount++;
                    _command.Parameters.Add(new NpgsqlParameter(name, GetDbType(e.ResultType)) { Value = ((DbConstantExpression)e).Value });
                    return "@" + name;
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Null:
                    return "CAST(NULL AS " + StoreTypeName(e.ResultType) + ")";
                case DbExpressionKind.Property:
                    var property = (DbPropertyExpression)e;
                    var variable = property.Instance as DbVariableReferenceExpression;
                    if (variable == null)
                    {
                        break;
                    }
                    return Column(variable.VariableName, property.Property.Name);
                case DbExpressionKind.VariableReference:
                    // Only a variable over scalar rows (column "X") can be used as a value.
                    if (!(e.ResultType.EdmType is PrimitiveType))
                    {
                        break;
                    }
                    return Column(((DbVariableReferenceExpression)e).VariableName, "X");
                case DbExpressionKind.UnaryMinus:
                    return "(-" + Scalar(((DbArithmeticExpression)e).Arguments[0]) + ")";
                case DbExpressionKind.Not:
                    return "(NOT " + Scalar(((DbNotExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull:
                    return "(" + Scalar(((DbIsNullExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.In:
                    var inExpression = (DbInExpression)e;
                    return "(" + Scalar(inExpression.Item) + " IN (" + string.Join(", ", inExpression.List.Select(Scalar)) + "))";
                case DbExpressionKind.Case:
                    var caseExpression = (DbCaseExpression)e;
                    var sql = new StringBuilder("CASE");
                    for (var i = 0; i < caseExpression.When.Count; i++)
                    {
                        sql.Append(" WHEN ").Append(Scalar(caseExpression.When[i])).Append(" THEN ").Append(Scalar(caseExpression.Then[i]));
                    }
                    return sql.Append(" ELSE ").Append(Scalar(caseExpression.Else)).Append(" END").ToString();
                case DbExpressionKind.Cast:
                    return "CAST(" + Scalar(((DbCastExpression)e).Argument) + " AS " + StoreTypeName(e.ResultType) + ")";
                case DbExpressionKind.Element:
                    return "(" + Relational(((DbElementExpression)e).Argument).ToSql() + ")";
                case DbExpressionKind.IsEmpty:
                    return "(NOT EXISTS (" + Relational(((DbIsEmptyExpression)e).Argument).ToSql() + "))";
            }
            // Any scalar kind not handled above throws NotSupportedException, including function
            // calls (such as string methods or canonical date functions) and LIKE; the real
            // provider renders these as SQL.
            throw Unsupported(e);
        }

        private string Column(string variableName, string columnName)
        {
            string alias;
            if (!_aliases.TryGetValue(variableName, out alias))
            {
                throw new InvalidOperationException("Variable '" + variableName + "' is not bound in this command tree.");
            }
            return (alias == null ? string.Empty : Quote(alias) + ".") + Quote(columnName);
        }

        private string StoreTypeName(TypeUsage edmType)
        {
            return NpgsqlProviderManifest.FormatStoreType(_manifest.GetStoreType(edmType));
        }

        #endregion

        private string NextAlias()
        {
            return "t" + _aliasCount++;
        }

        private static EdmType ElementType(DbExpression collection)
        {
            return ((CollectionType)collection.ResultType.EdmType).TypeUsage.EdmType;
        }

        private static Exception Unsupported(DbExpression e)
        {
            return new NotSupportedException("Expression kind " + e.ExpressionKind + " (" + e.GetType().Name + ") is not supported by the stand-in PostgreSQL provider.");
        }

        /// <summary>Quotes an identifier with double quotes.</summary>
        internal static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>Renders an entity set's table; EF's default schema "dbo" means PostgreSQL's default schema.</summary>
        internal static string Table(EntitySetBase entitySet)
        {
            var set = (EntitySet)entitySet;
            var schema = set.Schema;
            return (string.IsNullOrEmpty(schema) || schema == DefaultSchema ? string.Empty : Quote(schema) + ".") + Quote(set.Table ?? set.Name);
        }

        private static NpgsqlDbType GetDbType(TypeUsage type)
        {
            var edmType = type.EdmType is EnumType ? ((EnumType)type.EdmType).UnderlyingType : type.EdmType;
            var primitive = edmType as PrimitiveType;
            switch (primitive == null ? (PrimitiveTypeKind?)null : primitive.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Int16: return NpgsqlDbType.Smallint;
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Single: return NpgsqlDbType.Real;
                case PrimitiveTypeKind.Double: return NpgsqlDbType.Double;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.String: return NpgsqlDbType.Text;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
            }
            // Only the eleven kinds listed above get a parameter type. Other kinds, such as Byte,
            // SByte, Time and DateTimeOffset, throw NotSupportedException here, both for tree
            // parameters and for inlined constants, while the real provider gives them parameter
            // types.
            throw new NotSupportedException("The stand-in PostgreSQL provider has no parameter type for " + edmType.Name + ".");
        }
    }
}
