using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using ESBasic.Helpers;

namespace EntityRowMapping
{
    /// <summary>
    /// Copies values between DataRows, entities and command parameters by column and property name.
    /// </summary>
    internal static class DataHelper
    {
        public static T ConvertRowToObject<T>(DataRow row)
        {
            T entity = Activator.CreateInstance<T>();
            List<string> columns = new List<string>();
            foreach (DataColumn column in row.Table.Columns)
            {
                columns.Add(column.ColumnName);
            }
            RefreshEntityFields(entity, row, columns);
            return entity;
        }

        /// <summary>
        /// Sets each named column's value on the entity property of that name; a column with no
        /// writable property is skipped.
        /// </summary>
        public static void RefreshEntityFields(object entity, DataRow row, IList<string> columns)
        {
            foreach (string column in columns)
            {
                PropertyInfo property = GetProperty(entity, column);
                if (property != null && property.CanWrite && row.Table.Columns.Contains(column))
                {
                    property.SetValue(entity, TypeHelper.ChangeType(property.PropertyType, row[column]), null);
                }
            }
        }

        /// <summary>
        /// Sets each parameter's value from the property named by its SourceColumn; null becomes
        /// DBNull.
        /// </summary>
        public static void FillCommandParameterValue(IDbCommand command, object entity)
        {
            foreach (IDataParameter parameter in command.Parameters)
            {
                parameter.Value = GetColumnValue(entity, parameter.SourceColumn) ?? DBNull.Value;
            }
        }

        /// <summary>
        /// A DataRow's column value, or an entity's property value.
        /// </summary>
        public static object GetColumnValue(object entityOrRow, string column)
        {
            DataRow row = entityOrRow as DataRow;
            if (row != null)
            {
                return row[column];
            }
            return GetProperty(entityOrRow, column).GetValue(entityOrRow, null);
        }

        private static PropertyInfo GetProperty(object entity, string name)
        {
            return entity.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        }
    }
}
