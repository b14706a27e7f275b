// Stand-in for ESPlus's CompactPropertySerializer (served by no registry): hands the work on to
// Newtonsoft.Json (UTF-8 JSON bytes). A subclass that serializes some types itself overrides the
// two CustomizeExtense hooks; a value of such a type is carried as base64 of the hook's bytes.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace ESPlus.Serialization
{
    public class CompactPropertySerializer
    {
        public static readonly CompactPropertySerializer Default = new CompactPropertySerializer();

        private readonly JsonSerializerSettings settings;

        public CompactPropertySerializer()
        {
            this.settings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                Converters = { new HookConverter(this) },
            };
        }

        public byte[] Serialize<T>(T obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, typeof(T), this.settings));
        }

        public byte[] Serialize(object obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, this.settings));
        }

        public T Deserialize<T>(byte[] buff, int startIndex)
        {
            if (buff == null || buff.Length <= startIndex)
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(buff, startIndex, buff.Length - startIndex), this.settings);
        }

        /// <summary>Writes a value of a type the subclass serializes itself; false leaves it to the serializer.</summary>
        protected virtual bool CustomizeExtenseSerialize(MemoryStream ms, Type type, object objValue)
        {
            return false;
        }

        /// <summary>Reads a value written by CustomizeExtenseSerialize from data at startIndex, moving startIndex past it.</summary>
        protected virtual bool CustomizeExtenseDeserialize(Type type, byte[] data, ref int startIndex, out object objValue)
        {
            objValue = null;
            return false;
        }

        // Asks the hooks about each type once (with a null value) and carries their bytes as base64.
        private class HookConverter : JsonConverter
        {
            private readonly CompactPropertySerializer owner;
            private readonly ConcurrentDictionary<Type, bool> handled = new ConcurrentDictionary<Type, bool>();

            public HookConverter(CompactPropertySerializer owner)
            {
                this.owner = owner;
            }

            public override bool CanConvert(Type objectType)
            {
                return this.handled.GetOrAdd(objectType, t => this.owner.CustomizeExtenseSerialize(new MemoryStream(), t, null));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                MemoryStream ms = new MemoryStream();
                this.owner.CustomizeExtenseSerialize(ms, value.GetType(), value);
                writer.WriteValue(Convert.ToBase64String(ms.ToArray()));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                byte[] data = Convert.FromBase64String((string)reader.Value);
                int index = 0;
                object value;
                this.owner.CustomizeExtenseDeserialize(objectType, data, ref index, out value);
                return value;
            }
        }
    }
}
