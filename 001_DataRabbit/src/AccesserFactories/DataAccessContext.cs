/*
 * Groups what one database needs. It hands out accessers for entity, raw SQL, stored procedure,
 * table and schema work. Alongside them it exposes the provider's command factory, SQL command
 * creator and entity mapping source.
 */
using System;

namespace AccesserFactories
{
    /// <summary>
    /// Entry point for one database; every Get method takes an IDbTransaction so that accessers
    /// can run in a shared transaction.
    /// </summary>
    interface DataAccessContext
    {
        /// <summary>
        /// The entity type and sourceTable together pick the table. This is the only getter that
        /// also takes an isolation level.
        /// </summary>
        DataRabbit.DBAccessing.ORM.IOrmAccesser<TEntity> GetOrmAccesser<TEntity>(System.Data.IDbTransaction tran, System.Data.IsolationLevel isolationLevel, string sourceTable);

        DataRabbit.DBAccessing.Relation.IRelationAccesser GetRelationAccesser(System.Data.IDbTransaction tran);
        DataRabbit.DBAccessing.Relation.ISPAccesser GetStoredProcedureAccesser(System.Data.IDbTransaction tran);
        
        DataRabbit.DBAccessing.Relation.ITableAccesser GetTableAccesser(string tableName, System.Data.IDbTransaction tran);
        /// <summary>
        /// Overload keyed by a CLR type instead of a table name.
        /// </summary>
        DataRabbit.DBAccessing.Relation.ITableAccesser GetTableAccesser(System.Type type, System.Data.IDbTransaction tran);
        DataRabbit.DBAccessing.IDataSchemaAccesser GetSchemaAccesser(System.Data.IDbTransaction tran);
        
       
        string GetDatabaseName();
        
        
        DataRabbit.DBAccessing.DataBaseType DataBaseType { get; }

        
        ProviderAccess.DbCommandFactory GetConnectionFactory();
        DataRabbit.DBAccessing.ORM.ICommandCreator GetCommandCreator();
        MappingFactories.MappingSource GetMappingSource();
    }
}
