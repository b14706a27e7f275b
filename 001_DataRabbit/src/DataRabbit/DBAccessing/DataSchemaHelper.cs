/*
 * Checks whether one set of column definitions is satisfied by another, and builds such sets from
 * a DataTable or from an entity type's properties. Each check walks the required columns in order
 * and stops at the first one that is missing or whose type differs. Two types that
 * TypeHelper.IsNumbericType both reports as numeric are accepted as compatible. The entity-type
 * overload first distills a schema from the type and then reuses the schema-to-schema comparison,
 * so both follow the same matching rules. Columns found only in the target are ignored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ESBasic.Helpers;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DataRabbit.DBAccessing
{
    public class DataSchemaHelper
    {
 

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool VerifyDataSchema(DataSchema required, DataSchema target, out string msg)
        {
            // Name matching here is exact and case-sensitive; if the target lists a name twice,
            // only the first match is examined.
            foreach (ColumnSchema req in required.ColumnSchemaList)
            {
                bool containsThisCol = false;
                foreach (ColumnSchema col in target.ColumnSchemaList)
                {
                    if (col.ColumnName == req.ColumnName)
                    {
                        containsThisCol =true;
                        if (col.ColumnType != req.ColumnType)
                        {
                            if (TypeHelper.IsNumbericType(col.ColumnType) && TypeHelper.IsNumbericType(req.ColumnType))
                            {
                                // A numeric-to-numeric difference, for example Int32 required
                                // against Int64 found, counts as a match and ends the search for
                                // this column.
                                break;
                            }
                            else
                            {
                                msg = string.Format("数据类型不一致: {0}",req.ColumnName);
                                return false;
                            }
                        }
                    
                        break;
                    }
                }

                if (!containsThisCol)
                {
                    msg = string.Format("没有该属性: {0}", req.ColumnName);
                    return false;
                }
            }

            
            // msg is null only on success; every failure path sets a message naming the offending
            // column.
            msg=null;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool VerifyDataSchema(DataSchema required, Type targetEntityType, out string msg)
        {
            // The distilled target has no primary-key or auto-increment flags and no column
            // filter, so it holds every readable and writable property that passes the type test
            // and is not marked NotDBField, with enums typed as Int32.
            DataSchema target = DataSchemaHelper.DistillSchema(targetEntityType, null, false, null);
            return DataSchemaHelper.VerifyDataSchema(required, target, out msg);
        }


        /// <summary>
        /// Follows the same rules as the schema overload but checks a live DataTable, compares
        /// names ignoring case and returns no message; a null requirement passes outright.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool VerifyDataSchema(DataSchema required, DataTable destTable)
        {
            if (required == null)
            {
                return true;
            }

            foreach (ColumnSchema req in required.ColumnSchemaList)
            {
                bool containsThisCol = false;
                foreach (DataColumn col in destTable.Columns)
                {
                    if (col.ColumnName.ToUpper() == req.ColumnName.ToUpper()) //datatable的列好可能改变大小写
                    {
                        containsThisCol = true;
                        if (col.DataType != req.ColumnType)
                        {
                            if (TypeHelper.IsNumbericType(col.DataType) && TypeHelper.IsNumbericType(req.ColumnType))
                            {
                                break;
                            }
                            else
                            {
                                return false;
                            }
                        }

                        break;
                    }
                }

                if (!containsThisCol)
                {
                    return false;
                }
            }

            return true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool VerifyDataSchema(DataTable required, Type entityType, out string msg)
        {
            // Only names are checked, not types: each table column needs a public property of
            // exactly that name, since Type.GetProperty(string) matches case-sensitively.
            foreach (DataColumn req in required.Columns)
            {
                PropertyInfo prop = entityType.GetProperty(req.ColumnName);
                if (prop == null)
                {
                    msg = string.Format("实体中没有该属性: {0}",req.ColumnName);
                    return false;
                }
            }

            msg = null;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataSchema DistillSchema(DataTable dt)
        {
            DataSchema schema = new DataSchema();
            // Columns keep their DataTable order, and each records just its name and DataType.
            foreach (DataColumn col in dt.Columns)
            {
                ColumnSchema colSch = new ColumnSchema(col.ColumnName,col.DataType);
                schema.AddColumnSchema(colSch);
            }
            return schema;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataSchema DistillSchema(Type entityType, string pkeyName, bool pkeyAutoIncrease, List<string> columnList)
        {
            DataSchema schema = new DataSchema();

            foreach (PropertyInfo prop in entityType.GetProperties())
            {
                if (!prop.CanRead || !prop.CanWrite)
                {
                    continue;
                }

                if (prop.GetCustomAttributes(typeof(NotDBFieldAttribute), false).Length > 0)
                {
                    continue;
                }

                // A null list keeps every eligible property, while an empty list keeps none.
                if (columnList != null)
                {
                    if (!columnList.Contains(prop.Name))
                    {
                        continue;
                    }
                }

                // Properties that fail both tests are skipped without error.
                if (TypeHelper.IsSimpleType(prop.PropertyType) || prop.PropertyType == typeof(byte[]))
                {
                    Type propType = prop.PropertyType;
                    if (prop.PropertyType.IsEnum)
                    {
                        // Enum properties are stored as Int32 columns, so an enum property and an
                        // Int32 column compare as the same type.
                        propType = typeof(Int32);
                    }
                    ColumnSchema colSch = new ColumnSchema(prop.Name, propType);
                    // At most one property can be flagged as key, and AutoIncreased is set only on
                    // that key; a null pkeyName flags none.
                    if (prop.Name == pkeyName)
                    {
                        colSch.IsPrimaryKey = true;
                        if (pkeyAutoIncrease)
                        {
                            colSch.AutoIncreased = true;
                        }
                    }
                    schema.AddColumnSchema(colSch);
                }
            }

            return schema;
        }

    }
}
