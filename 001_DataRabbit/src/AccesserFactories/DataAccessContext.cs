using System;

namespace AccesserFactories
{
    /// <summary>
    /// Entry point for one database; every Create method takes an IDbTransaction so that accessers
    /// can run in a shared transaction.
    /// </summary>
    interface DataAccessContext
    {
        /// <summary>
        /// sourceTable names the table; isolationLevel is what the accesser reports through its
        /// IsolationLevel property.
        /// </summary>
        DataRabbit.DBAccessing.ORM.IOrmAccesser<TEntity> CreateOrmAccesser<TEntity>(System.Data.IDbTransaction tran, System.Data.IsolationLevel isolationLevel, string sourceTable);

        DataRabbit.DBAccessing.Relation.IRelationAccesser CreateRelationAccesser(System.Data.IDbTransaction tran);
        DataRabbit.DBAccessing.Relation.ISPAccesser CreateSPAccesser(System.Data.IDbTransaction tran);
        
        DataRabbit.DBAccessing.Relation.ITableAccesser CreateTableAccesser(string tableName, System.Data.IDbTransaction tran);
        DataRabbit.DBAccessing.Relation.ITableAccesser CreateTableAccesser(System.Type type, System.Data.IDbTransaction tran);
        DataRabbit.DBAccessing.IDataSchemaAccesser CreateSchemaAccesser(System.Data.IDbTransaction tran);
        
       
        string GetProviderName();
        
        
        DataRabbit.DBAccessing.DataBaseType DataBaseType { get; }

        
        /// <summary>
        /// Provider, command creator and mapping source here are the parts the accessers above are
        /// built from.
        /// </summary>
        ProviderAccess.DbCommandFactory GetProvider();
        DataRabbit.DBAccessing.ORM.ICommandCreator GetCommandCreator();
        MappingFactories.MappingSource GetMappingSource();
    }
}
