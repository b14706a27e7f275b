/*
 * Builds and hands out TransactionScopeFactory objects for one master suit and any number of slave
 * suits, with every data source inside a suit keyed by TSourceKey. The caller sets the
 * configuration dictionaries and loggers, then calls Initialize once. Initialize creates and
 * initializes one factory per configuration entry. It also builds lists per suit that drop
 * factories with equal configurations. Afterwards, GetFactory returns either the master factory
 * for a key or that key's factory in a randomly chosen slave suit. Initialize must come before any
 * lookup, because it fills slaveSuitKeys.
 */
using System;
using System.Collections.Generic;
using ESBasic.Helpers;
using DataRabbit.DBAccessing.ORM;
using DataRabbit.DBAccessing.Relation;
using DataRabbit.DBAccessing.Mapping;

namespace DataRabbit.DBAccessing.Application
{
    /************************
     * 核心概念：
     * 1. master suit 和这个master suit的所有slave suit
     * 2. 这代表了一个“集群”的概念，即可以有很多数据库服务器出现在这里
     * **********************/
    public class TransactionScopeFactoryProvider<TSourceKey, TSlaveSuitKey>
    {
        /******************************
         * master suit的factory dictionary
         * *******************************/
        private IDictionary<TSourceKey, TransactionScopeFactory> masterFactoryDictionary = new Dictionary<TSourceKey, TransactionScopeFactory>();
        /// <summary>
        /// Master configurations by source key; they are read only by Initialize.
        /// </summary>
        public IDictionary<TSourceKey, DataConfiguration> MasterDataConfigurationDictionary
        {
            set { this.configurationDictionary = value; }
        }

        /*******************************
         * 所有slave suit的factory dictionary
         * ******************************/
        private IDictionary<TSlaveSuitKey, IDictionary<TSourceKey, TransactionScopeFactory>> slaveSuitFactoryDictionary = new Dictionary<TSlaveSuitKey, IDictionary<TSourceKey, TransactionScopeFactory>>();
        /// <summary>
        /// Outer key selects a slave suit; the inner dictionary maps source keys to that suit's
        /// configurations.
        /// </summary>
        public IDictionary<TSlaveSuitKey, IDictionary<TSourceKey, DataConfiguration>> SlaveSuitDictionary
        {
            set { this.slaveSuitDictionary = value; }
        }

        /*******************************
         * master suit的所有factory
         * ******************************/
        private IList<TransactionScopeFactory> allMasterFactories = new List<TransactionScopeFactory>();

        /****************************
         * 所有slave suit的所有factory
         * ************************/
        private IDictionary<TSlaveSuitKey, IList<TransactionScopeFactory>> allSlaveFactoriess = new Dictionary<TSlaveSuitKey, IList<TransactionScopeFactory>>();

        /***************************
         * 所有的slaveSuitKey
         * **************************/
        private IList<TSlaveSuitKey> slaveSuitKeys;

        /// <summary>
        /// One shared generator used by GetFactory to pick a slave suit.
        /// </summary>
        private System.Random random = new System.Random();

        private IDictionary<TSourceKey, DataConfiguration> configurationDictionary;

        private IDictionary<TSlaveSuitKey, IDictionary<TSourceKey, DataConfiguration>> slaveSuitDictionary;

        private IDBOperationLogger dboLogger;
        public IDBOperationLogger DBOperationLogger
        {
            // A null value is replaced by an empty logger. If the setter is never called, the
            // field stays null and is passed to the factories as null.
            set { this.dboLogger = value == null ? new EmptyDBOperationLogger() : value; }
        }

        private IDBExceptionLogger dbeLogger;
        public IDBExceptionLogger DBExceptionLogger
        {
            set { this.dbeLogger = value == null ? new EmptyDBExceptionLogger() : value; }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public virtual void Initialize()
        {
            #region 初始化master factory

            // Without master configurations, masterFactoryDictionary stays empty and GetFactory
            // with fromMaster true throws KeyNotFoundException.
            if (this.configurationDictionary != null)
            {
                foreach(TSourceKey key in this.configurationDictionary.Keys)
                {
                    TransactionScopeFactory factory = new TransactionScopeFactory();
                    DataConfiguration config = this.configurationDictionary[key];
                    factory.DataConfiguration = config;
                    factory.DBOperationLogger = this.dboLogger;
                    factory.DBExceptionLogger = this.dbeLogger;
                    // Factory initialization can throw, for example on an invalid schema file;
                    // factories already added stay in the dictionary.
                    factory.Initialize();
                    this.masterFactoryDictionary.Add(key, factory);
                }

                // Each key keeps its own factory, but the all-masters list keeps only the first of
                // several equal configurations. For example, keys A and B with equal
                // configurations give 2 dictionary entries but 1 list entry.
                foreach (TransactionScopeFactory factory in this.masterFactoryDictionary.Values)
                {
                    bool hasExist = false;
                    foreach (TransactionScopeFactory ftemp in this.allMasterFactories)
                    {
                        if (ftemp.Equals(factory))
                        {
                            hasExist = true;
                            break;
                        }
                    }
                    if (!hasExist)
                    {
                        this.allMasterFactories.Add(factory);
                    }
                }
            }

            #endregion

            #region 初始化slave factories

            if (this.slaveSuitDictionary != null)
            {
                foreach (TSlaveSuitKey key in this.slaveSuitDictionary.Keys)
                {
                    // Dictionary.Add throws on an existing key, so calling Initialize a second
                    // time fails here or at the master Add.
                    this.slaveSuitFactoryDictionary.Add(key, new Dictionary<TSourceKey, TransactionScopeFactory>());
                    foreach (TSourceKey sourceKey in this.slaveSuitDictionary[key].Keys)
                    {
                        TransactionScopeFactory factory = new TransactionScopeFactory();
                        DataConfiguration config = this.slaveSuitDictionary[key][sourceKey];
                        factory.DataConfiguration = config;
                        factory.DBOperationLogger = this.dboLogger;
                        factory.DBExceptionLogger = this.dbeLogger;
                        factory.Initialize();
                        this.slaveSuitFactoryDictionary[key].Add(sourceKey, factory);
                    }
                }

                // Duplicates are removed only within each suit; equal configurations in different
                // suits each keep their factory.
                foreach (TSlaveSuitKey key in this.slaveSuitFactoryDictionary.Keys)
                {
                    this.allSlaveFactoriess.Add(key, new List<TransactionScopeFactory>());
                    foreach (TransactionScopeFactory factory in this.slaveSuitFactoryDictionary[key].Values)
                    {
                        bool hasExist = false;
                        foreach (TransactionScopeFactory ftemp in this.allSlaveFactoriess[key])
                        {
                            if (ftemp.Equals(factory))
                            {
                                hasExist = true;
                                break;
                            }
                        }
                        if (!hasExist)
                        {
                            this.allSlaveFactoriess[key].Add(factory);
                        }
                    }
                }
            }
            // The keys are copied to a list so they can be indexed at random; the list is empty
            // when no slave suits are configured.
            this.slaveSuitKeys = ESBasic.Collections.CollectionConverter.CopyAllToList(this.slaveSuitFactoryDictionary.Keys);
            #endregion
        }

        public TransactionScopeFactory GetFactory(TSourceKey sourceKey,bool fromMaster)
        {
            if (fromMaster)
            {
                return this.masterFactoryDictionary[sourceKey];
            }
            // With no slave suits, a slave request returns null rather than falling back to the
            // master.
            if (this.slaveSuitKeys.Count == 0)
            {
                return null;
            }
            // Next's upper bound is exclusive, so with 3 suits the index is 0, 1 or 2. Each call
            // picks again, so consecutive calls may hit different suits.
            int index = this.random.Next(0, this.slaveSuitKeys.Count);
            // Throws KeyNotFoundException if the chosen suit has no entry for sourceKey.
            return this.slaveSuitFactoryDictionary[this.slaveSuitKeys[index]][sourceKey];
        }

        public TransactionScopeFactory GetSlaveFactory(TSourceKey sourceKey, TSlaveSuitKey slaveSuitKey)
        {
            // Picks the named suit directly, with no random choice.
            return this.slaveSuitFactoryDictionary[slaveSuitKey][sourceKey];
        }

        public IList<TransactionScopeFactory> GetAllMasterFactories()
        {
            // Returns the internal list itself, so changes made by the caller affect this
            // provider.
            return this.allMasterFactories;
        }

        public IList<TransactionScopeFactory> GetAllSlaveFactories(TSlaveSuitKey slaveSuitKey)
        {
            // Throws KeyNotFoundException for a suit key that was not configured.
            return this.allSlaveFactoriess[slaveSuitKey];
        }
    }
}
