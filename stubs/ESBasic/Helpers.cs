// Stand-in for ESBasic (served by no registry): the type, reflection, string, file and serialization helpers that DataRabbit and the client call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace ESBasic.Helpers
{
    public static partial class TypeHelper
    {
        /// <summary>
        /// The type's name without its namespace (and without a generic arity mark).
        /// </summary>
        public static string GetClassSimpleName(Type type)
        {
            string name = type.Name;
            int mark = name.IndexOf('`');
            return mark < 0 ? name : name.Substring(0, mark);
        }

        /// <summary>
        /// Converts a value to the given type: DBNull and null give the type's default; enums,
        /// nullable types and Guid are handled; everything else goes through Convert.
        /// </summary>
        public static object ChangeType(Type targetType, object value)
        {
            if (value == null || value is DBNull)
            {
                return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
            }
            if (targetType.IsInstanceOfType(value))
            {
                return value;
            }
            Type underlying = Nullable.GetUnderlyingType(targetType);
            if (underlying != null)
            {
                return ChangeType(underlying, value);
            }
            if (targetType.IsEnum)
            {
                return value is string ? Enum.Parse(targetType, (string)value) : Enum.ToObject(targetType, value);
            }
            if (targetType == typeof(Guid))
            {
                return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
            }
            if (targetType == typeof(bool) && value is string)
            {
                string text = ((string)value).Trim();
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            return Convert.ChangeType(value, targetType, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static bool IsNumbericType(Type type)
        {
            switch (Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Primitive types, string, DateTime, decimal, Guid and enums (and their nullable forms).
        /// </summary>
        public static bool IsSimpleType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal) || type == typeof(Guid);
        }
    }

    /// <summary>
    /// Options for LoadDerivedType; no option is read.
    /// </summary>
    public partial class TypeLoadConfig
    {
    }

    public static partial class ReflectionHelper
    {
        /// <summary>
        /// Sets a public property by name, converting the value to the property's type.
        /// </summary>
        public static void SetProperty(object obj, string propertyName, object value)
        {
            PropertyInfo info = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            info.SetValue(obj, TypeHelper.ChangeType(info.PropertyType, value), null);
        }

        /// <summary>
        /// The concrete types that derive from (or implement) baseType, found in the assemblies of
        /// the directory (and its subdirectories when searchChildFolder is set).
        /// </summary>
        public static IList<Type> LoadDerivedType(Type baseType, string directorySearched, bool searchChildFolder, TypeLoadConfig config)
        {
            List<Type> result = new List<Type>();
            SearchOption option = searchChildFolder ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (string file in Directory.GetFiles(directorySearched, "*.dll", option))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types;
                }
                foreach (Type type in types)
                {
                    if (type != null && !type.IsAbstract && !type.IsInterface && baseType.IsAssignableFrom(type))
                    {
                        result.Add(type);
                    }
                }
            }
            return result;
        }
    }

    public static partial class StringHelper
    {
        /// <summary>
        /// Splits "key1:value1 | key2:value2" into a dictionary, each pair at its first colon and
        /// trimmed. Null for an empty string.
        /// </summary>
        public static IDictionary<string, string> AnalyzeConfigString(string configString)
        {
            if (string.IsNullOrEmpty(configString) || configString.Trim().Length == 0)
            {
                return null;
            }
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (string pair in configString.Split('|'))
            {
                int colon = pair.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                dict[pair.Substring(0, colon).Trim()] = pair.Substring(colon + 1).Trim();
            }
            return dict;
        }
    }

    public static partial class FileHelper
    {
        public static byte[] ReadFileReturnBytes(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            return File.ReadAllBytes(filePath);
        }
    }

    /// <summary>
    /// Binary serialization of [Serializable] objects, handed on to the BinaryFormatter of the
    /// System.Runtime.Serialization.Formatters package.
    /// </summary>
    public static partial class SerializeHelper
    {
        static SerializeHelper()
        {
            AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
        }

        public static byte[] SerializeObject(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
#pragma warning disable SYSLIB0011
                new BinaryFormatter().Serialize(stream, obj);
#pragma warning restore SYSLIB0011
                return stream.ToArray();
            }
        }

        public static object DeserializeBytes(byte[] buff, int index, int count)
        {
            using (MemoryStream stream = new MemoryStream(buff, index, count))
            {
#pragma warning disable SYSLIB0011
                return new BinaryFormatter().Deserialize(stream);
#pragma warning restore SYSLIB0011
            }
        }
    }
}
