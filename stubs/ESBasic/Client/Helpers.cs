// Stand-in for ESBasic (served by no registry): the file, string, size and reflection helpers
// the client calls, beside those DataRabbit calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ESBasic.Helpers
{
    public static partial class FileHelper
    {
        /// <summary>Writes the bytes to the file, creating its directory; an existing file is replaced.</summary>
        public static void WriteBuffToFile(byte[] buff, string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllBytes(filePath, buff ?? new byte[0]);
        }

        /// <summary>The extension without its dot; empty when there is none.</summary>
        public static string GetExtendName(string filePath)
        {
            string ext = Path.GetExtension(filePath ?? "");
            return ext.Length > 0 ? ext.Substring(1) : ext;
        }

        /// <summary>The directory part, ending with the separator.</summary>
        public static string GetFileDirectory(string filePath)
        {
            string dir = Path.GetDirectoryName(filePath) ?? "";
            return dir.Length == 0 || dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
        }

        public static char GetFilePathSeparatorChar()
        {
            return Path.DirectorySeparatorChar;
        }

        public static string GetFileNameNoPath(string filePath)
        {
            return Path.GetFileName(filePath);
        }

        public static ulong GetFileSize(string filePath)
        {
            return (ulong)new FileInfo(filePath).Length;
        }

        /// <summary>Every file under the directory, in all its subdirectories, as paths relative to the directory.</summary>
        public static List<string> GetOffspringFiles(string dirPath)
        {
            return new List<string>(Directory.GetFiles(dirPath, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dirPath, f)));
        }
    }

    public static partial class StringHelper
    {
        /// <summary>The current time as digits, from the year down to the millisecond: a new unique-enough ID.</summary>
        public static string CreateDateTimeString()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }

        /// <summary>The strings joined by the separator.</summary>
        public static string ContactString(string separator, params string[] strs)
        {
            return string.Join(separator, strs);
        }
    }

    public static partial class ReflectionHelper
    {
        /// <summary>Copies each readable property of the source to the writable property of the same name and type on the target.</summary>
        public static void CopyProperty(object source, object target)
        {
            foreach (PropertyInfo p in source.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!p.CanRead || p.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                PropertyInfo t = target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                if (t != null && t.CanWrite && t.PropertyType.IsAssignableFrom(p.PropertyType) && t.GetSetMethod() != null)
                {
                    t.SetValue(target, p.GetValue(source));
                }
            }
        }
    }

    public static class PublicHelper
    {
        public static string GetSizeString(ulong size)
        {
            return GetSizeString(size, 2);
        }

        /// <summary>The size in B, KB, MB or GB, rounded to the given number of decimals.</summary>
        public static string GetSizeString(ulong size, byte precision)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double v = size;
            int i = 0;
            while (v >= 1024 && i < units.Length - 1)
            {
                v /= 1024;
                i++;
            }
            return Math.Round(v, precision) + units[i];
        }
    }
}

namespace ESBasic
{
    /// <summary>A span of time.</summary>
    public class DateTimeScope
    {
        public DateTimeScope()
        {
        }

        public DateTimeScope(DateTime startDate, DateTime endDate)
        {
            this.StartDate = startDate;
            this.EndDate = endDate;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class Parameter<T1, T2, T3>
    {
        public Parameter(T1 arg1, T2 arg2, T3 arg3)
        {
            this.Arg1 = arg1;
            this.Arg2 = arg2;
            this.Arg3 = arg3;
        }

        public T1 Arg1 { get; set; }
        public T2 Arg2 { get; set; }
        public T3 Arg3 { get; set; }
    }

    public class Parameter<T1, T2, T3, T4> : Parameter<T1, T2, T3>
    {
        public Parameter(T1 arg1, T2 arg2, T3 arg3, T4 arg4) : base(arg1, arg2, arg3)
        {
            this.Arg4 = arg4;
        }

        public T4 Arg4 { get; set; }
    }

    /// <summary>Numbers to bytes and back, little-endian.</summary>
    public static class ByteConverter
    {
        public static byte[] ToBytes<T>(T value) where T : struct
        {
            if (value is int) return BitConverter.GetBytes((int)(object)value);
            if (value is long) return BitConverter.GetBytes((long)(object)value);
            if (value is bool) return BitConverter.GetBytes((bool)(object)value);
            throw new NotSupportedException(typeof(T).Name);
        }

        /// <summary>Reads a value at startIndex and moves startIndex past it.</summary>
        public static T Parse<T>(byte[] buff, ref int startIndex) where T : struct
        {
            object v;
            if (typeof(T) == typeof(int)) { v = BitConverter.ToInt32(buff, startIndex); startIndex += 4; }
            else if (typeof(T) == typeof(long)) { v = BitConverter.ToInt64(buff, startIndex); startIndex += 8; }
            else if (typeof(T) == typeof(bool)) { v = BitConverter.ToBoolean(buff, startIndex); startIndex += 1; }
            else throw new NotSupportedException(typeof(T).Name);
            return (T)v;
        }
    }
}

namespace ESBasic.Collections
{
    public static partial class CollectionConverter
    {
        /// <summary>The list as a list of one of its items' base types.</summary>
        public static List<TBase> ConvertListUpper<TBase, T>(List<T> list) where T : TBase
        {
            List<TBase> result = new List<TBase>();
            foreach (T t in list)
            {
                result.Add(t);
            }
            return result;
        }
    }
}
