/*
 * Wraps one unit of database work around a DataAccessContext. When created with transactions
 * enabled, it opens its own connection and begins a transaction; otherwise the transaction stays
 * null. Every accesser it hands out is bound to that transaction, or to null. The ORM and table
 * accessers also record table names, and Dispose passes those names to the operation logger for
 * transactional scopes. The intended order is: construct, obtain accessers, optionally Commit,
 * then Dispose, which rolls back anything not committed.
 */
using DataRabbit.DBAccessing.Relation;
using DataRabbit.DBAccessing.ORM;
using System;
using System.Collections.Generic;
using System.Data;
using ESBasic.Helpers;

namespace DataRabbit.DBAccessing.Application
{
    public partial class TransactionScope : IDisposable
    {
        /// <summary>
        /// True only when the constructor was asked to enable transactions and opened one.
        /// </summary>
        public bool TransactionEnabled
        {
            get { return this.transaction != null; }
        }
        private DataAccessContext sqlAccessFactory;
        private System.Data.IDbTransaction transaction;
        /// <summary>
        /// Stays null when transactions are disabled, so Commit and Rollback reach it only behind
        /// the transaction null check.
        /// </summary>
        protected System.Data.IDbConnection connection;
        /// <summary>
        /// Set by Commit so that a later Rollback does not try to roll back a transaction that is
        /// already finished.
        /// </summary>
        private bool isCommit;

        /// <summary>
        /// 存放所有涉及到的SourceTable
        /// </summary>
        private System.Collections.Generic.IList<string> overrallSourceTables;
        private IDBOperationLogger dboLogger;

        /// <summary>
        /// A null logger is replaced by an empty logger, so Dispose can call it without a check.
        /// </summary>
        internal TransactionScope(DataAccessContext context, bool enableTrans, IDBOperationLogger logger)
        {
            this.sqlAccessFactory = context;
            this.dboLogger = logger ?? new EmptyDBOperationLogger();
            this.overrallSourceTables = new List<string>();
            if (enableTrans)
            {
                // The connection must be open before BeginTransaction; this scope owns it and
                // closes it in Commit or Rollback.
                this.connection = context.GetConnectionFactory().CreateConnection();
                this.connection.Open();
                this.transaction = this.connection.BeginTransaction();
            }
        }
        /// <summary>
        /// Does nothing without a transaction. Closing the connection here makes a later Rollback
        /// see the Closed state and skip.
        /// </summary>
        public void Commit()
        {
            if(this.transaction != null)
            {
                this.transaction.Commit();
                this.connection.Close();
                this.isCommit = true;
            }
        }

        public void Rollback()
        {
            // The Closed-state test makes repeated calls, and calls after Commit, do nothing.
            if(this.transaction != null && this.connection.State != ConnectionState.Closed)
            {
                if (this.isCommit == false)
                {
                    this.transaction.Rollback();
                }
                this.connection.Close();
            }
        }

        /// <summary>
        /// Rollback runs first so that uncommitted work is discarded. The table list is logged
        /// whether or not Commit ran, but only for transactional scopes.
        /// </summary>
        public void Dispose()
        {
            this.Rollback();
            System.GC.SuppressFinalize(this);
            if(this.transaction != null)
            {
                this.dboLogger.LogBusinessOrder(this.overrallSourceTables);
            }
        }

        public DataRabbit.DBAccessing.Relation.IRelationAccesser NewRelationAccesser()
        {
            return this.sqlAccessFactory.GetRelationAccesser(this.transaction);
        }

        public DataRabbit.DBAccessing.ORM.IOrmAccesser<TEntity> NewOrmAccesser<TEntity>()
        {
            // The default isolation level here is ReadUncommitted, while the overload that takes
            // only a table name defaults to ReadCommitted.
            return this.NewOrmAccesser<TEntity>(System.Data.IsolationLevel.ReadUncommitted);
        }

        public DataRabbit.DBAccessing.ORM.IOrmAccesser<TEntity> NewOrmAccesser<TEntity>(System.Data.IsolationLevel isoLevel)
        {
            // Without an explicit table name, the simple class name of TEntity is recorded as the
            // table.
            this.overrallSourceTables.Add(ESBasic.Helpers.TypeHelper.GetClassSimpleName(typeof(TEntity)));
            return this.sqlAccessFactory.GetOrmAccesser<TEntity>(this.transaction, isoLevel, null);
        }

        public DataRabbit.DBAccessing.ORM.IOrmAccesser<TEntity> NewOrmAccesser<TEntity>(string sourceTableName, System.Data.IsolationLevel isoLevel)
        {
            // A null table name falls back to the type-name overload, so the class name is
            // recorded instead.
            if (sourceTableName == null)
            {
                return this.NewOrmAccesser<TEntity>(isoLevel);
            }
            this.overrallSourceTables.Add(sourceTableName);
            return this.sqlAccessFactory.GetOrmAccesser<TEntity>(this.transaction, isoLevel, sourceTableName);
        }

        public DataRabbit.DBAccessing.ORM.IOrmAccesser<TEntity> NewOrmAccesser<TEntity>(string sourceTableName)
        {
            return this.NewOrmAccesser<TEntity>(sourceTableName, System.Data.IsolationLevel.ReadCommitted);
        }

        public DataRabbit.DBAccessing.Relation.ISPAccesser NewSPAccesser()
        {
            return this.sqlAccessFactory.GetStoredProcedureAccesser(this.transaction);
        }

        public DataRabbit.DBAccessing.Relation.ITableAccesser NewTableAccesser(string table)
        {
            // Names go into a plain list, so a table used twice is recorded twice.
            this.overrallSourceTables.Add(table);
            return this.sqlAccessFactory.GetTableAccesser(table, this.transaction);
        }

        public IDataSchemaAccesser NewDataSchemaAccesser()
        {
            return this.sqlAccessFactory.GetSchemaAccesser(this.transaction);
        }
    }
}
