/*
 * Keeps an in-memory copy of the entities matched by a filter tree, keyed by primary key. Refresh
 * reads them through a new transaction scope at ReadUncommitted isolation. It builds a fresh
 * dictionary, swaps it in whole, then raises CacheRefreshed, and lookups read whichever dictionary
 * is current. Both setters must be called before Initialize, which just runs the first Refresh.
 * Until then, GetEntity and GetAll have no dictionary to read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ESBasic.Collections;
using DataRabbit.DBAccessing;
using ESBasic.ObjectManagement.Managers;
using System.Runtime.CompilerServices;

namespace DataRabbit.DBAccessing.Application
{
    /// <summary>
    /// Auto-Refreshable Cache
    /// </summary>
    public class RefreshedEntityCache<TPKey, TEntity> : IRefreshableCache where TEntity : class, IEntity<TPKey>
    {
        protected TransactionScopeFactory transactionScopeFactory;
        public TransactionScopeFactory TransactionScopeFactory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { transactionScopeFactory = value; }
        }

        /// <summary>
        /// Starts with an empty delegate, so raising it in Refresh needs no null check when nobody
        /// has subscribed.
        /// </summary>
        public event ESBasic.CbSimple CacheRefreshed = delegate { };

        private IFilterTree treeForLoad;
        public IFilterTree TreeForLoad
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { treeForLoad = value; }
        }

        private Dictionary<TPKey, TEntity> cacheMap;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            this.Refresh();
        }

        private DateTime lastRefreshTimeMCE;
        public DateTime LastRefreshTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return lastRefreshTimeMCE; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { lastRefreshTimeMCE = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            List<TEntity> tempList = transactionScopeFactory.NewTransactionScope().NewOrmAccesser<TEntity>(IsolationLevel.ReadUncommitted).GetMuch(treeForLoad);
            Dictionary<TPKey, TEntity> tempMap = new Dictionary<TPKey, TEntity>();
            foreach (TEntity entity in tempList)
            {
                // Dictionary.Add throws if two loaded entities share a primary key. The refresh
                // then stops before the assignment below, and the previous map stays in use.
                tempMap.Add(entity.GetPKeyValue(), entity);
            }
            // The map is filled completely before this one assignment, so lookups never see a
            // half-built dictionary.
            cacheMap = tempMap;

            CacheRefreshed();
        }

        public int RefreshSpanInSecs
        {
            // Reports 0 no matter what; this class itself sets no refresh timer and reloads only
            // when Refresh runs.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return 0; }
        }        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TEntity GetEntity(TPKey pkey)
        {
            // A missing key gives null rather than an exception, which the class constraint on
            // TEntity makes possible.
            if (!cacheMap.ContainsKey(pkey))
            {
                return null;
            }

            return cacheMap[pkey];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<TEntity> GetAll()
        {
            // Reads the values of whichever map is current at the moment of the call.
            return ESBasic.Collections.CollectionConverter.CopyAllToList<TEntity>(cacheMap.Values);
        }
    }
}
