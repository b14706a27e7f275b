/*
 * Maps each DataBaseType to the accesser class that serves it and creates accessers by reflection.
 * The table starts with built-in providers and can be changed through RegisterProvider,
 * UnregisterProvider or LoadProviders. CreateAccesser then looks up config.DataBaseType and
 * invokes the registered type's six-argument constructor. The map is one static dictionary shared
 * by every caller.
 */
using System;
using System.Collections.Generic;
using ESBasic.Helpers;
using DataRabbit.DBAccessing;
using DataRabbit.MySqlProvider;
using DataRabbit.SqlServerProvider;

namespace ProviderRegistry
{
    internal static class ProviderRegistry
    {
        static ProviderRegistry()
        {
            // SqlServer, MySql, GBase and Sqlite are present at start; other types need
            // RegisterProvider.
            ProviderRegistry.typeMapping = ProviderRegistry.CreateDefaultProviders();
        }
       /// <summary>
       /// Maps each DataBaseType to its concrete accesser type; each database type has at most one
       /// entry.
       /// </summary>
       private static IDictionary<DataBaseType,Type> typeMapping ;
       
		private static IDictionary<DataBaseType, Type> CreateDefaultProviders()
		{
			IDictionary<DataBaseType,Type> dic = new Dictionary<DataBaseType,Type>();
			dic.Add(DataBaseType.SqlServer, typeof(SqlServerDatabase));
            dic.Add(DataBaseType.MySql, typeof(MySqlDatabase));
            dic.Add(DataBaseType.GBase, typeof(GBaseProvider.GBaseDatabase));
            dic.Add(DataBaseType.Sqlite, typeof(DataRabbit.SqliteProvider.SqliteDatabase));
			return dic;
		}

        /// <summary>
        /// 注册数据库类型客户端
        /// </summary>
        public static void RegisterProvider(DataBaseType type, Type clientType)
        {
            // Removing before adding makes registration an overwrite: registering a type that is
            // already present replaces its class instead of throwing.
            if (ProviderRegistry.typeMapping.ContainsKey(type))
            {
                ProviderRegistry.typeMapping.Remove(type);
            }
            ProviderRegistry.typeMapping.Add(type, clientType);
        }

        /// <summary>
        /// 注销数据库类型客户端
        /// </summary>
        public static void UnregisterProvider(DataBaseType type)
        {
            // Unregistering a type that is not present does nothing.
            if (ProviderRegistry.typeMapping.ContainsKey(type))
            {
                ProviderRegistry.typeMapping.Remove(type);
            }
        }

        /// <summary>
        /// 创建数据库访问器
        /// </summary>
        public static DataAccessContext CreateAccesser(DataConfiguration config, bool createSchema, bool logSQL, IDBOperationLogger operationLogger, IDBExceptionLogger exceptionLogger, DataBaseSchema schema)
        {
            // An unregistered type yields null rather than an exception, so callers must check the
            // result.
            if (!ProviderRegistry.typeMapping.ContainsKey(config.DataBaseType))
            {
                return null;
            }
            Type type = ProviderRegistry.typeMapping[config.DataBaseType];
            // The argument order must match a public constructor of the provider taking
            // (DataConfiguration, bool, bool, IDBOperationLogger, IDBExceptionLogger,
            // DataBaseSchema); otherwise Activator.CreateInstance throws MissingMethodException.
            object[] args = new object[]
            {
                config,
                createSchema,
                logSQL,
                operationLogger,
                exceptionLogger,
                schema
            };
            DataAccessContext instance = (DataAccessContext)Activator.CreateInstance(type, args);
            return instance;
        }

        /// <summary>
        /// 指示当前已经支持的数据库类型，譬如："SqlServer2005", "MySql"等。
        /// </summary>
        public static IList<DataBaseType> GetRegisteredDatabaseTypes()
        {
            // Returns a copy of the keys, so later registrations do not change a list already
            // handed out.
            IList<DataBaseType> list = new List<DataBaseType>();
            foreach (DataBaseType current in ProviderRegistry.typeMapping.Keys)
            {
                list.Add(current);
            }
            return list;
        }

        /// <summary>
        /// 根据指定的程序集（程序集名不包括后缀，如"DataRabbit"），自动载入其中的数据库类型（注册）
        /// </summary>
        public static void LoadProviders(string dbAssembly)
        {
            // Each type found is constructed once, only to read its DataBaseType. It gets a
            // default configuration and null loggers and schema. Its whole constructor runs, so it
            // must cope with those values.
            IList<Type> listType = ReflectionHelper.LoadDerivedType(typeof(DataAccessContext), dbAssembly, false, null);
            foreach (Type current in listType)
            {
                object[] args = new object[]
                {
                    new DataConfiguration(),
                    false,
                    false,
                    null,
                    null,
                    null
                };
                DataAccessContext dataBaseClient = (DataAccessContext)Activator.CreateInstance(current, args);
                // If two loaded types report the same DataBaseType, the one registered last wins.
                // A loaded type also replaces any built-in entry for its type.
                ProviderRegistry.RegisterProvider(dataBaseClient.DataBaseType, current);
            }
        }
    }
}
