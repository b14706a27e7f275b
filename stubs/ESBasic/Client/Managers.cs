// Stand-in for ESBasic (served by no registry): the object manager members the client calls,
// beside those DataRabbit calls.
using System.Collections.Generic;

namespace ESBasic.ObjectManagement.Managers
{
    public partial class ObjectManager<TPKey, TObject>
    {
        public int Count
        {
            get
            {
                lock (this.locker)
                {
                    return this.objectDictionary.Count;
                }
            }
        }

        public void Remove(TPKey key)
        {
            lock (this.locker)
            {
                this.objectDictionary.Remove(key);
            }
        }

        public void Clear()
        {
            lock (this.locker)
            {
                this.objectDictionary.Clear();
            }
        }

        /// <summary>A copy of the objects.</summary>
        public List<TObject> GetAll()
        {
            lock (this.locker)
            {
                return new List<TObject>(this.objectDictionary.Values);
            }
        }

        /// <summary>A copy of the objects, for reading.</summary>
        public List<TObject> GetAllReadonly()
        {
            return this.GetAll();
        }

        public List<TPKey> GetKeyList()
        {
            lock (this.locker)
            {
                return new List<TPKey>(this.objectDictionary.Keys);
            }
        }
    }
}
