/*
 * Writes and reads CPF images in the compact property format. A non-null image becomes an int
 * length, one flag byte and the encoded bytes, while null becomes the length -1 alone. Both
 * overrides return false for every other type so that the base serializer handles it, and the
 * reader must mirror the writer byte for byte.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using ESBasic;
using ESPlus.Serialization;
using e2KfFTeZx89GM2qPQ4b;

namespace ImageSerialization
{
	internal class ImageCompactSerializer : CompactPropertySerializer
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool CustomizeExtenseDeserialize(Type type, byte[] data, ref int startIndex, out object objValue)
		{
			objValue = null;
			bool isImage = type == typeof(global::CPF.Drawing.Image) || type == typeof(global::CPF.Drawing.Bitmap);
			bool result;
			if (isImage)
			{
				// Any negative length gives a null image; -1 is what the writer emits for null.
				int length = ByteConverter.Parse<int>(data, ref startIndex);
				global::CPF.Drawing.Image img = null;
				bool hasData = length > -1;
				if (hasData)
				{
					// Skips the flag byte that the writer puts after a non-null length.
					startIndex++;
					bool fits = startIndex <= data.Length && length <= data.Length - startIndex;
					if (!fits)
					{
						throw new ArgumentOutOfRangeException("data", "Image data length exceeds the remaining buffer.");
					}
					byte[] array = new byte[length];
					Buffer.BlockCopy(data, startIndex, array, 0, length);
					img = e2KfFTeZx89GM2qPQ4b.ImageHelper.BytesToImage(array);
					startIndex += length;
				}
				objValue = img;
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool CustomizeExtenseSerialize(MemoryStream ms, Type type, object objValue)
		{
			bool isImage = type == typeof(global::CPF.Drawing.Image) || type == typeof(global::CPF.Drawing.Bitmap);
			bool result;
			if (isImage)
			{
				bool isNull = objValue == null;
				if (isNull)
				{
					byte[] bytes = ByteConverter.ToBytes<int>(-1);
					ms.Write(bytes, 0, bytes.Length);
				}
				else
				{
					byte[] b = e2KfFTeZx89GM2qPQ4b.ImageHelper.ImageToBytes((global::CPF.Drawing.Image)objValue);
					byte[] bytes = ByteConverter.ToBytes<int>(b.Length);
					ms.Write(bytes, 0, bytes.Length);
					// This byte is written only on the non-null path, which matches the skip in
					// the reader.
					ms.Write(BitConverter.GetBytes(false), 0, 1);
					ms.Write(b, 0, b.Length);
				}
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
}
