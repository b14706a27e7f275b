// Stand-in for ESBasic (served by no registry): the object manager and cache interface, and LIKE matching, that DataRabbit and the client call.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ESBasic.ObjectManagement.Managers
{
    /// <summary>
    /// A thread-safe map; adding an existing key replaces its object.
    /// </summary>
    public partial class ObjectManager<TPKey, TObject>
    {
        protected Dictionary<TPKey, TObject> objectDictionary = new Dictionary<TPKey, TObject>();
        protected object locker = new object();

        public virtual void Add(TPKey key, TObject obj)
        {
            lock (this.locker)
            {
                this.objectDictionary[key] = obj;
            }
        }

        /// <summary>The key's object; default for a key it does not hold, null among them.</summary>
        public TObject Get(TPKey key)
        {
            lock (this.locker)
            {
                TObject obj = default(TObject);
                if (key != null)
                {
                    this.objectDictionary.TryGetValue(key, out obj);
                }
                return obj;
            }
        }

        public bool Contains(TPKey key)
        {
            lock (this.locker)
            {
                return this.objectDictionary.ContainsKey(key);
            }
        }
    }

    /// <summary>
    /// A cache that is refreshed every RefreshSpanInSecs seconds.
    /// </summary>
    public interface IRefreshableCache
    {
        void Refresh();
        DateTime LastRefreshTime { get; set; }
        int RefreshSpanInSecs { get; }
    }
}

namespace ESBasic.Arithmetic
{
    public static partial class FuzzyMatchHelper
    {
        /// <summary>
        /// SQL LIKE: '%' matches any run of characters, '_' any one character, case ignored.
        /// </summary>
        public static bool IsLike(string value, string pattern)
        {
            StringBuilder regex = new StringBuilder("^");
            foreach (char c in pattern)
            {
                regex.Append(c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()));
            }
            regex.Append('$');
            return Regex.IsMatch(value, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
