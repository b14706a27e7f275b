// Stand-in for ESBasic (served by no registry): property access by name, done here by cached reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using ESBasic.Helpers;

namespace ESBasic.Emit.ForEntity
{
    public interface IPropertyQuicker
    {
        object GetValue(object entity, string propertyName);
        void SetValue(object entity, string propertyName, object value);
    }

    public interface IPropertyQuicker<TEntity> : IPropertyQuicker
    {
        object GetPropertyValue(TEntity entity, string propertyName);
        void SetPropertyValue(TEntity entity, string propertyName, object value);
    }

    public static class PropertyQuickerFactory
    {
        private static Dictionary<Type, object> quickers = new Dictionary<Type, object>();

        public static IPropertyQuicker<TEntity> CreatePropertyQuicker<TEntity>()
        {
            lock (quickers)
            {
                object quicker;
                if (!quickers.TryGetValue(typeof(TEntity), out quicker))
                {
                    quicker = new ReflectionPropertyQuicker<TEntity>();
                    quickers.Add(typeof(TEntity), quicker);
                }
                return (IPropertyQuicker<TEntity>)quicker;
            }
        }

        private class ReflectionPropertyQuicker<TEntity> : IPropertyQuicker<TEntity>
        {
            private Dictionary<string, PropertyInfo> properties = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);

            public ReflectionPropertyQuicker()
            {
                foreach (PropertyInfo info in typeof(TEntity).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (info.GetIndexParameters().Length == 0 && !this.properties.ContainsKey(info.Name))
                    {
                        this.properties.Add(info.Name, info);
                    }
                }
            }

            public object GetPropertyValue(TEntity entity, string propertyName)
            {
                return this.properties[propertyName].GetValue(entity, null);
            }

            public void SetPropertyValue(TEntity entity, string propertyName, object value)
            {
                PropertyInfo info = this.properties[propertyName];
                info.SetValue(entity, TypeHelper.ChangeType(info.PropertyType, value), null);
            }

            public object GetValue(object entity, string propertyName)
            {
                return this.GetPropertyValue((TEntity)entity, propertyName);
            }

            public void SetValue(object entity, string propertyName, object value)
            {
                this.SetPropertyValue((TEntity)entity, propertyName, value);
            }
        }
    }
}
