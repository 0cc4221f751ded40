/*
 * Wraps a fixed-size byte buffer and reads or writes integers, chars, bytes and UTF-16 strings at
 * given byte offsets. Conversions go through BitConverter, so multi-byte values follow the
 * machine's byte order. Get and Set choose a typed accessor from a Type, and Data exposes the
 * buffer itself for sending or receiving as a whole. Offsets are not checked against any field
 * layout, and an offset past the end throws from BitConverter, Buffer.BlockCopy or the array.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;//allow to use sructs for serialization

namespace BrameRo
{
    /// <summary>
    /// Класс самомаршаллируемой структуры
    /// </summary>
    public class SelfMarshalledStruct
    {
        //---------
        protected byte[] data;
        //---------
        public SelfMarshalledStruct(int size)
        {
            // Zero-filled buffer whose size never changes; every accessor works on it by byte
            // offset.
            data = new byte[size];
        }
        //---------
        public char GetChar(int offset)
        {
            // Reads two bytes at offset as a UTF-16 char.
            return BitConverter.ToChar(data, offset);
        }
        //---------
        public void SetChar(int offset, char val)
        {
            // Each setter converts the value to bytes and copies exactly its size to offset,
            // leaving the rest of the buffer untouched.
            Buffer.BlockCopy(BitConverter.GetBytes(val), 0, data, offset, sizeof(char));
        }
        //---------
        public Int32 GetInt32(int offset)
        {
            return BitConverter.ToInt32(data, offset);
        }
        //---------
        public void SetInt32(int offset, Int32 val)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(val), 0, data, offset, sizeof(Int32));
        }
        //---------
        public UInt32 GetUInt32(int offset)
        {
            return BitConverter.ToUInt32(data, offset);
        }
        //---------
        public void SetUInt32(int offset, UInt32 val)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(val), 0, data, offset, sizeof(UInt32));
        }
        //---------
        public Int16 GetInt16(int offset)
        {
            return BitConverter.ToInt16(data, offset);
        }
        //---------
        public void SetInt16(int offset, Int16 val)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(val), 0, data, offset, sizeof(Int16));
        }
        //---------
        public UInt16 GetUInt16(int offset)
        {
            return BitConverter.ToUInt16(data, offset);
        }
        //---------
        public void SetUInt16(int offset, UInt16 val)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(val), 0, data, offset, sizeof(UInt16));
        }
        //---------
        public string GetStringUni(int offset, int len)
        {
            // Here len counts bytes, so 20 bytes give up to 10 chars, with trailing NUL chars
            // trimmed.
            return Encoding.Unicode.GetString(data, offset, len).TrimEnd(new char[] { '\0' });
        }
        //---------
        public void SetStringUni(String str, int offset, int len)
        {
            // Here len counts chars: at most len chars are written as two bytes each, with no
            // terminator added, and the bytes after the text keep their old content.
            Encoding.Unicode.GetBytes(str, 0, Math.Min(str.Length, len), data, offset);
        }
        //---------
        public byte this[int offset]
        {
            get
            {
                return data[offset];
            }
            set
            {
                data[offset] = value;
            }
        }
        //---------
        public object Get(Type t, int offset)
        {
            // Only the listed primitive types are read; anything else, including char, float and
            // string, gives null.
            if (t.IsPrimitive)
            {
                if (t.BaseType == typeof(Int32) || t == typeof(Int32))
                    return GetInt32(offset);
                if (t.BaseType == typeof(Int16) || t == typeof(Int16))
                    return GetInt16(offset);
                if (t.BaseType == typeof(UInt32) || t == typeof(UInt32))
                    return GetUInt32(offset);
                if (t.BaseType == typeof(UInt16) || t == typeof(UInt16))
                    return GetUInt16(offset);
                if (t.BaseType == typeof(Byte) || t == typeof(Byte))
                    return this[offset];
            }
            return null;
        }
        public void Set(Type t, int offset, object Val)
        {
            if (t.IsPrimitive)
            {
                // Val has to be boxed as exactly the type matched, because each branch unboxes it;
                // strings are written in full, and other types are ignored.
                if (t.BaseType == typeof(Int32) || t == typeof(Int32))
                    this.SetInt32(offset, (Int32)Val);
                else if (t.BaseType == typeof(Int16) || t == typeof(Int16))
                    this.SetInt16(offset, (Int16)Val);
                else if (t.BaseType == typeof(UInt32) || t == typeof(UInt32))
                    this.SetUInt32(offset, (UInt32)Val);
                else if (t.BaseType == typeof(UInt16) || t == typeof(UInt16))
                    this.SetUInt16(offset, (UInt16)Val);
                else if (t.BaseType == typeof(Byte) || t == typeof(Byte))
                    this[offset] = (Byte)Val;
            }
            else if (t == typeof(string))
                this.SetStringUni((String)Val, offset, ((String)Val).Length);
        }

        //---------
        public byte[] Data { get { return data; } }
    }
}
