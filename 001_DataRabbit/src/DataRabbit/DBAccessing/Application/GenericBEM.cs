/*
 * Generic entity access bound to one TransactionScope. Each of GetAll, Insert and Update asks that
 * scope for a new ORM accesser for TEntity and passes the call straight to it. All work therefore
 * goes through the scope handed to the constructor.
 */
using System.Collections.Generic;
using ESBasic;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.ORM;
using System.Runtime.CompilerServices;

namespace DataRabbit.DBAccessing.Application
{
    /// <summary>
    /// Singe Entity BLLImp
    /// </summary>
    public class GenericBEM<TEntity> 
    {
        /// <summary>
        /// Set only in the constructor, so every call on this instance goes through the same scope.
        /// </summary>
        private TransactionScope transactionScope;        

        public GenericBEM(TransactionScope transactionScope)
        {
            this.transactionScope = transactionScope;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IList<TEntity> GetAll()
        {
            IOrmAccesser<TEntity> ormAccessMRT = transactionScope.NewOrmAccesser<TEntity>();
            return ormAccessMRT.GetAll();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Insert(TEntity entity)
        {
            IOrmAccesser<TEntity> ormAccessMRT = transactionScope.NewOrmAccesser<TEntity>();
            ormAccessMRT.Insert(entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(TEntity entity)
        {
            IOrmAccesser<TEntity> ormAccessMRT = transactionScope.NewOrmAccesser<TEntity>();
            ormAccessMRT.Update(entity);
        }    
   
    }
}
