/*
 * Each builder creates its command before writing the text, because GetWhere and AddParameters add
 * filter and update parameters to that command while the clauses are assembled. One int index,
 * passed by ref from set expressions to the where clause and from the where clause to the
 * group-by, keeps the numbering running within a command instead of restarting at zero.
 * Identifiers pass through the factory's FormatFiledSafely, and the factory's DataBaseType chooses
 * between the SQL Server forms and the others.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using DataRabbit.DBAccessing.ORM;
using ESBasic.Emit.ForEntity;

namespace DataRabbit.DBAccessing.SqlCreating
{
    /// <summary>
    /// Writes the entity repository's commands in the dialect of the factory it is given:
    /// T-SQL for SQL Server (TOP, ROW_NUMBER paging, NOLOCK for ReadUncommitted), LIMIT for the
    /// engines that speak MySQL's dialect and for SQLite. Values go in as parameters, except in
    /// the batch-insert text, which the repository runs without any.
    /// </summary>
    internal class CommandCreator : ICommandCreator
    {
        /// <summary>
        /// Supplies the dialect, identifier quoting, parameter prefix, commands and parameters.
        /// </summary>
        private DbCommandFactory factory;

        public CommandCreator(DbCommandFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// For TOP, NOLOCK and paging only SQL Server is set apart; every other type takes the
        /// LIMIT forms.
        /// </summary>
        private bool IsSqlServer
        {
            get { return this.factory.DataBaseType == DataBaseType.SqlServer; }
        }

        public IDbCommand CreateTruncateCommand(string tableName)
        {
            // SQLite has no truncate statement; a delete without a where clause empties the table.
            string format = this.factory.DataBaseType == DataBaseType.Sqlite ? "delete from {0}" : "truncate table {0}";
            return this.NewCommand(string.Format(format, this.factory.FormatFiledSafely(tableName)));
        }

        public IDbCommand CreateDeleteCommand(IFilterTree tree, DataSchema schema, string tableName)
        {
            // With a null tree GetWhere returns an empty string, and the delete then covers the
            // whole table.
            IDbCommand command = this.NewCommand(null);
            int index = 0;
            command.CommandText = string.Format("delete from {0}{1}", this.factory.FormatFiledSafely(tableName), this.GetWhere(command, tree, ref index));
            return command;
        }

        public IDbCommand CreateDeleteCommand<TEntity>(TEntity entity, DataSchema schema, string tableName)
        {
            // The cast picks the tree overload over this generic one. The filters are built from
            // the primary-key values and joined with And; with no primary key the list is empty,
            // the tree gives no expression, and the delete has no where clause.
            return this.CreateDeleteCommand((IFilterTree)new SimpleFilterTree(this.GetPkeyFiltersByEntity<TEntity>(entity, schema)), schema, tableName);
        }

        public IDbCommand CreateQueryCommand(IFilterTree tree, DataSchema schema, string tableName, IsolationLevel isoLevel, int? topN, IList<Orderby> orderbyList, params string[] columns)
        {
            IDbCommand command = this.NewCommand(null);
            int index = 0;
            // For example, topN 10 with no columns, filter or order on MySQL gives "select * from
            // `t` limit 10"; on SQL Server the same request gives "select top 10 * from t".
            string top = topN != null && this.IsSqlServer ? string.Format("top {0} ", topN) : "";
            string limit = topN != null && !this.IsSqlServer ? string.Format(" limit {0}", topN) : "";
            command.CommandText = string.Format("select {0}{1} from {2}{3}{4}{5}", top, this.GetColumns(columns), this.GetTable(tableName, isoLevel), this.GetWhere(command, tree, ref index), this.GetOrderby(orderbyList), limit);
            return command;
        }

        /// <summary>
        /// The page's rows; with carried aggregates, a second statement over the same filter
        /// gives them in one row, each under its name.
        /// </summary>
        public IDbCommand CreateQueryPageCommand(PageQuery query, DataSchema schema, string tableName, IsolationLevel isoLevel, params string[] columns)
        {
            IDbCommand command = this.NewCommand(null);
            int index = 0;
            string table = this.GetTable(tableName, isoLevel);
            string where = this.GetWhere(command, query.FilterTree, ref index);
            // PageIndex is zero-based: PageIndex 2 with PageSize 20 skips 40 rows.
            int offset = query.PageIndex * query.PageSize;
            string sql;
            if (!this.IsSqlServer)
            {
                // "limit offset,count": for example, "limit 40,20" returns rows 41 to 60 in the
                // given order.
                sql = string.Format("select {0} from {1}{2}{3} limit {4},{5}", this.GetColumns(columns), table, where, this.GetOrderby(query.OrderbyList), offset, query.PageSize);
            }
            else
            {
                IList<Orderby> orderbyList = query.OrderbyList;
                // ROW_NUMBER and the TOP form both need an order, so without one the first
                // primary-key column is used, or the first column when there is no key.
                if (orderbyList == null || orderbyList.Count == 0)
                {
                    orderbyList = new List<Orderby>() { new Orderby(schema.PKeyList.Count > 0 ? schema.PKeyList[0] : schema.ColumnSchemaList[0].ColumnName, true) };
                }
                if (schema.IsSqlServer2005OrHigh)
                {
                    // Rows are numbered inside the subquery, and the outer query keeps those above
                    // the offset up to offset plus size; offset 40 and size 20 keep RowNumber__ 41
                    // to 60. Trim drops the leading space that GetOrderby puts before "order by".
                    sql = string.Format("select * from (select {0}, ROW_NUMBER() OVER ({1}) as RowNumber__ from {2}{3}) as PageTable__ where RowNumber__ > {4} and RowNumber__ <= {5} order by RowNumber__",
                        this.GetColumns(columns), this.GetOrderby(orderbyList).Trim(), table, where, offset, offset + query.PageSize);
                }
                else
                {
                    // Before 2005: the rows of the first pages are left out by their keys.
                    string key = this.factory.FormatFiledSafely(schema.PKeyList[0]);
                    // Needs at least one primary-key column. Substring(7) strips the leading "
                    // where " so the filter can be wrapped in brackets and followed by "and". With
                    // size 20 and offset 40 this reads: select top 20 cols from t where (f) and
                    // key not in (select top 40 key from t where f order by o) order by o.
                    sql = string.Format("select top {0} {1} from {2}{3} {5} not in (select top {6} {5} from {2}{4}{7}){7}",
                        query.PageSize, this.GetColumns(columns), table, where.Length == 0 ? " where" : " where (" + where.Substring(7) + ") and", where, key, offset, this.GetOrderby(orderbyList));
                }
            }

            if (query.CarriedAggregateQueryDictionary.Count > 0)
            {
                // The second statement reuses the page's where text, so it shares the parameters
                // already on the command; it has no order or limit, so it covers every matching
                // row, not only the page.
                sql += string.Format(";select {0} from {1}{2}", this.GetAggregates(query.CarriedAggregateQueryDictionary), table, where);
            }
            command.CommandText = sql;
            return command;
        }

        public IDbCommand CreateAggregateQueryCommand(IFilterTree tree, DataSchema schema, string tableName, IDictionary<string, AggregateQuery> aggregateQueryDic, IsolationLevel isoLevel)
        {
            IDbCommand command = this.NewCommand(null);
            int index = 0;
            command.CommandText = string.Format("select {0} from {1}{2}", this.GetAggregates(aggregateQueryDic), this.GetTable(tableName, isoLevel), this.GetWhere(command, tree, ref index));
            return command;
        }

        public IDbCommand CreateAggregateQueryOfGroupCommand(IFilterTree tree, DataSchema schema, string tableName, IsolationLevel isoLevel, Groupby groupby, IDictionary<string, AggregateQuery> aggregateQueryItems)
        {
            IDbCommand command = this.NewCommand(null);
            int index = 0;
            string where = this.GetWhere(command, tree, ref index);
            IList<FilterParameterCollection> collections = new List<FilterParameterCollection>();
            // Group-by parameters are numbered on from the where clause's parameters and added to
            // the same command.
            string groupbyStatement = groupby.GetGroupbyStatement(this.factory, ref index, ref collections);
            this.AddParameters(command, collections);
            // Without aggregates the select lists only the grouped column; otherwise ", " joins
            // the aggregates after it.
            string aggregates = aggregateQueryItems == null || aggregateQueryItems.Count == 0 ? "" : ", " + this.GetAggregates(aggregateQueryItems);
            command.CommandText = string.Format("select {0}{1} from {2}{3} group by {4}", this.factory.FormatFiledSafely(groupby.ColumnName), aggregates, this.GetTable(tableName, isoLevel), where, groupbyStatement);
            return command;
        }

        public IDbCommand CreateQueryDistinctCommand(IFilterTree tree, DataSchema schema, string tableName, string columnName, IsolationLevel isoLevel)
        {
            IDbCommand command = this.NewCommand(null);
            int index = 0;
            command.CommandText = string.Format("select distinct {0} from {1}{2}", this.factory.FormatFiledSafely(columnName), this.GetTable(tableName, isoLevel), this.GetWhere(command, tree, ref index));
            return command;
        }

        /// <summary>
        /// Every column but the auto-increment and timestamp ones, each as a parameter named after it.
        /// </summary>
        public IDbCommand CreateInsertCommand<TEntity>(string table, DataSchema schema, TEntity entity)
        {
            IDbCommand command = this.NewCommand(null);
            // Values are read by column name, so each inserted column needs a TEntity property of
            // the same name.
            IPropertyQuicker<TEntity> quicker = PropertyQuickerFactory.CreatePropertyQuicker<TEntity>();
            List<string> columns = new List<string>();
            List<string> values = new List<string>();
            foreach (ColumnSchema column in schema.ColumnSchemaList)
            {
                if (column.AutoIncreased || column.IsTimestamp)
                {
                    continue;
                }
                columns.Add(this.factory.FormatFiledSafely(column.ColumnName));
                // The text gets ParameterPrefix plus the column name, while CreateParameter below
                // is given only the bare column name.
                values.Add(this.factory.ParameterPrefix + column.ColumnName);
                command.Parameters.Add(this.factory.CreateParameter(column.ColumnName, quicker.GetPropertyValue(entity, column.ColumnName), ParameterDirection.Input));
            }
            command.CommandText = string.Format("insert into {0} ({1}) values ({2})", this.factory.FormatFiledSafely(table), string.Join(",", columns), string.Join(",", values));
            return command;
        }

        /// <summary>
        /// One insert of many rows, with each value written as a literal of the dialect.
        /// </summary>
        public string CreateBatchInsertCommandText<TEntity>(string table, DataSchema schema, IList<TEntity> entityList)
        {
            IPropertyQuicker<TEntity> quicker = PropertyQuickerFactory.CreatePropertyQuicker<TEntity>();
            List<ColumnSchema> columnList = new List<ColumnSchema>();
            List<string> columns = new List<string>();
            foreach (ColumnSchema column in schema.ColumnSchemaList)
            {
                // Same column choice as CreateInsertCommand; columnList keeps the schemas so that
                // each row's values follow the same column order as the header.
                if (!column.AutoIncreased && !column.IsTimestamp)
                {
                    columnList.Add(column);
                    columns.Add(this.factory.FormatFiledSafely(column.ColumnName));
                }
            }

            StringBuilder sql = new StringBuilder(string.Format("insert into {0} ({1}) values ", this.factory.FormatFiledSafely(table), string.Join(",", columns)));
            for (int i = 0; i < entityList.Count; i++)
            {
                List<string> values = new List<string>();
                foreach (ColumnSchema column in columnList)
                {
                    values.Add(this.GetLiteral(quicker.GetPropertyValue(entityList[i], column.ColumnName)));
                }
                // Rows are joined as (..),(..): two entities give "insert into t (a,b) values
                // (1,'x'),(2,'y')"; an empty list leaves the text ending at "values ".
                sql.Append(i == 0 ? "(" : ",(").Append(string.Join(",", values)).Append(")");
            }
            return sql.ToString();
        }

        public IDbCommand CreateUpdateCommand<TEntity>(string table, DataSchema schema, TEntity entity, bool withoutBlob)
        {
            // Either list is filtered again for auto-increment and timestamp columns by the
            // overload below.
            IList<string> columns = withoutBlob ? (IList<string>)schema.NonBlobNonPkColumnList : schema.NonPKColumnList;
            return this.CreateUpdateCommand<TEntity>(table, schema, columns, entity);
        }

        public IDbCommand CreateUpdateCommand<TEntity>(string table, DataSchema schema, IList<string> dirtyColumnList, TEntity entity)
        {
            IPropertyQuicker<TEntity> quicker = PropertyQuickerFactory.CreatePropertyQuicker<TEntity>();
            List<ColumnUpdating> updatings = new List<ColumnUpdating>();
            foreach (string column in dirtyColumnList)
            {
                ColumnSchema columnSchema = schema.GetColumnSchema(column);
                // A column not found in the schema is still set; only known auto-increment or
                // timestamp columns are skipped.
                if (columnSchema == null || !(columnSchema.AutoIncreased || columnSchema.IsTimestamp))
                {
                    updatings.Add(new ColumnUpdating(column, quicker.GetPropertyValue(entity, column)));
                }
            }
            // The row is found by its primary-key values, as in the entity delete.
            return this.CreateUpdateCommand(table, schema, updatings, new SimpleFilterTree(this.GetPkeyFiltersByEntity<TEntity>(entity, schema)));
        }

        public IDbCommand CreateUpdateCommand(string table, DataSchema schema, ICollection<ColumnUpdating> updatings, IFilterTree tree)
        {
            IDbCommand command = this.NewCommand(null);
            int index = 0;
            List<string> sets = new List<string>();
            List<FilterParameterCollection> collections = new List<FilterParameterCollection>();
            foreach (ColumnUpdating updating in updatings)
            {
                FilterParameterCollection collection;
                // Each set expression takes the running index and hands back its parameters, which
                // are added to the command before the where clause's.
                sets.Add(updating.GetExpression(this.factory, ref index, out collection));
                collections.Add(collection);
            }
            this.AddParameters(command, collections);
            // GetWhere continues the index from where the set expressions left it.
            command.CommandText = string.Format("update {0} set {1}{2}", this.factory.FormatFiledSafely(table), string.Join(",", sets), this.GetWhere(command, tree, ref index));
            return command;
        }

        public IList<Filter> GetPkeyFiltersByEntity<TEntity>(TEntity entity, DataSchema schema)
        {
            // Builds one Filter per primary-key column, in PKeyList order, from the column name
            // and the entity's current value of the property with that name.
            IPropertyQuicker<TEntity> quicker = PropertyQuickerFactory.CreatePropertyQuicker<TEntity>();
            IList<Filter> filters = new List<Filter>();
            foreach (string key in schema.PKeyList)
            {
                filters.Add(new Filter(key, quicker.GetPropertyValue(entity, key)));
            }
            return filters;
        }

        public string CreatSelectAutoIncreasedColumnClause(string autoIncreasedColumn)
        {
            return this.factory.CreatSelectAutoIncreasedColumnClause(autoIncreasedColumn);
        }

        private IDbCommand NewCommand(string text)
        {
            // Most builders start here with null text and assign CommandText once their clauses
            // are built.
            IDbCommand command = this.factory.CreateCommand();
            command.CommandText = text;
            return command;
        }

        private string GetTable(string tableName, IsolationLevel isoLevel)
        {
            string table = this.factory.FormatFiledSafely(tableName);
            // NOLOCK is added only on SQL Server and only for ReadUncommitted; every other level
            // and engine gets the bare quoted name.
            return this.IsSqlServer && isoLevel == IsolationLevel.ReadUncommitted ? table + " with (nolock)" : table;
        }

        private string GetColumns(string[] columns)
        {
            // A null or empty column list selects every column.
            if (columns == null || columns.Length == 0)
            {
                return "*";
            }
            List<string> list = new List<string>();
            foreach (string column in columns)
            {
                list.Add(this.factory.FormatFiledSafely(column));
            }
            return string.Join(",", list);
        }

        /// <summary>
        /// " where ..." with the filters' parameters added to the command; empty without filters.
        /// </summary>
        private string GetWhere(IDbCommand command, IFilterTree tree, ref int index)
        {
            if (tree == null)
            {
                return "";
            }
            IList<FilterParameterCollection> collections = new List<FilterParameterCollection>();
            // The index goes on to the tree so that its parameters number on from any taken
            // earlier in this command.
            string expression = tree.GetBooleanExpression(this.factory, ref index, ref collections);
            this.AddParameters(command, collections);
            // Parameters are added before the expression is checked; the leading space lets the
            // result follow the table name directly.
            return string.IsNullOrEmpty(expression) ? "" : " where " + expression;
        }

        private void AddParameters(IDbCommand command, IEnumerable<FilterParameterCollection> collections)
        {
            foreach (FilterParameterCollection collection in collections)
            {
                foreach (FilterParameter parameter in collection.ParameterList)
                {
                    // Each parameter is added as Input under its FilterParameter name, in
                    // collection order.
                    command.Parameters.Add(this.factory.CreateParameter(parameter.Name, parameter.ParaValue, ParameterDirection.Input));
                }
            }
        }

        private string GetOrderby(IList<Orderby> orderbyList)
        {
            // Empty or null gives no order by. One Orderby on Name with Ascend false gives " order
            // by `Name` desc" on MySQL.
            if (orderbyList == null || orderbyList.Count == 0)
            {
                return "";
            }
            List<string> list = new List<string>();
            foreach (Orderby orderby in orderbyList)
            {
                list.Add(this.factory.FormatFiledSafely(orderby.Column) + (orderby.Ascend ? " asc" : " desc"));
            }
            return " order by " + string.Join(",", list);
        }

        /// <summary>
        /// Each aggregate under its name: count(*) for a count without a column, count(distinct c)
        /// for CountDistinct.
        /// </summary>
        private string GetAggregates(IDictionary<string, AggregateQuery> aggregateQueries)
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, AggregateQuery> pair in aggregateQueries)
            {
                AggregateQuery query = pair.Value;
                string column = query.ColumnName == null ? "*" : this.factory.FormatFiledSafely(query.ColumnName);
                string expression = query.QueryType == AggregateQueryType.CountDistinct
                    ? string.Format("count(distinct {0})", column)
                    : string.Format("{0}({1})", ESBasic.EnumDescription.GetFieldText(query.QueryType), column);
                // The alias is quoted like a column, so a name can also be a reserved word.
                list.Add(string.Format("{0} as {1}", expression, this.factory.FormatFiledSafely(pair.Key)));
            }
            return string.Join(",", list);
        }

        /// <summary>
        /// A value as a SQL literal of the dialect.
        /// </summary>
        private string GetLiteral(object value)
        {
            if (value == null || value is DBNull)
            {
                return "null";
            }
            if (value is bool)
            {
                // true becomes 1 and false becomes 0.
                return (bool)value ? "1" : "0";
            }
            if (value is Enum)
            {
                // An enum becomes its underlying integer; a member with value 3 gives 3.
                return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
            }
            if (value is DateTime)
            {
                // Written under the invariant culture in year-month-day
                // hour:minute:second.millisecond form, so the local culture cannot change the
                // separators.
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            }
            if (value is byte[])
            {
                // ToHexString gives uppercase hex, so the bytes 0x0A 0x1B give X'0A1B' on SQLite
                // and 0x0A1B elsewhere.
                string hex = Convert.ToHexString((byte[])value);
                return this.factory.DataBaseType == DataBaseType.Sqlite ? "X'" + hex + "'" : "0x" + hex;
            }
            if (value is IConvertible && ESBasic.Helpers.TypeHelper.IsNumbericType(value.GetType()))
            {
                // Numbers stay unquoted and use the invariant culture, so 1.5 stays 1.5 even under
                // a culture that writes a decimal comma.
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // Any other value uses ToString with each single quote doubled, so it's becomes
            // 'it''s'; SQL Server gets the Unicode form N'it''s'.
            string text = value.ToString().Replace("'", "''");
            if (this.IsSqlServer)
            {
                return "N'" + text + "'";
            }
            // MySQL's dialect also reads a backslash as an escape.
            return "'" + (this.factory.DataBaseType == DataBaseType.Sqlite ? text : text.Replace("\\", "\\\\")) + "'";
        }
    }
}
