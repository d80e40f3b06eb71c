// Stand-in for Unity.Collections (a library): FixedString64, FixedString128 and FixedString4096,
// unmanaged UTF-8 strings of fixed size (a ushort byte length, then the bytes; 64, 128 and 4096
// bytes in all). A string converts implicitly, null giving the empty string; a string too long to
// fit throws ArgumentException instead of being cut short. Comparison is ordinal, byte by byte.
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Unity.Collections
{
    /// <summary>The UTF-8 work shared by the FixedString types, on their buffer and length.</summary>
    internal static class FixedStringUtf8
    {
        public static void Append(Span<byte> buffer, ref ushort length, string value, string typeName)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            int count = Encoding.UTF8.GetByteCount(value);
            if (length + count > buffer.Length)
            {
                throw new ArgumentException($"\"{value}\" does not fit in a {typeName}: it would need {length + count} UTF-8 bytes of at most {buffer.Length}.", nameof(value));
            }
            Encoding.UTF8.GetBytes(value, buffer.Slice(length));
            length = (ushort)(length + count);
        }

        public static int Hash(ReadOnlySpan<byte> content)
        {
            var hash = new HashCode();
            hash.AddBytes(content);
            return hash.ToHashCode();
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct FixedString64 : IEquatable<FixedString64>
    {
        public const int UTF8MaxLengthInBytes = 62;

        private ushort utf8LengthInBytes;
        private fixed byte bytes[UTF8MaxLengthInBytes];

        public FixedString64(string source)
        {
            this = default;
            FixedStringUtf8.Append(Buffer, ref utf8LengthInBytes, source, nameof(FixedString64));
        }

        public static implicit operator FixedString64(string source)
        {
            return new FixedString64(source);
        }

        public bool IsEmpty => utf8LengthInBytes == 0;

        [UnscopedRef]
        private Span<byte> Buffer => MemoryMarshal.CreateSpan(ref bytes[0], UTF8MaxLengthInBytes);

        [UnscopedRef]
        private ReadOnlySpan<byte> Content => Buffer.Slice(0, utf8LengthInBytes);

        public bool Equals(FixedString64 other)
        {
            return Content.SequenceEqual(other.Content);
        }

        public override bool Equals(object obj)
        {
            return obj is FixedString64 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return FixedStringUtf8.Hash(Content);
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(Content);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct FixedString128 : IEquatable<FixedString128>, IComparable<FixedString128>
    {
        public const int UTF8MaxLengthInBytes = 126;

        private ushort utf8LengthInBytes;
        private fixed byte bytes[UTF8MaxLengthInBytes];

        public FixedString128(string source)
        {
            this = default;
            FixedStringUtf8.Append(Buffer, ref utf8LengthInBytes, source, nameof(FixedString128));
        }

        public static implicit operator FixedString128(string source)
        {
            return new FixedString128(source);
        }

        /// <summary>The length in UTF-8 bytes.</summary>
        public int Length => utf8LengthInBytes;

        public bool IsEmpty => utf8LengthInBytes == 0;

        [UnscopedRef]
        private Span<byte> Buffer => MemoryMarshal.CreateSpan(ref bytes[0], UTF8MaxLengthInBytes);

        [UnscopedRef]
        private ReadOnlySpan<byte> Content => Buffer.Slice(0, utf8LengthInBytes);

        /// <summary>The first byte; valid while this string stays where it is.</summary>
        public byte* GetUnsafePtr()
        {
            return (byte*)Unsafe.AsPointer(ref bytes[0]);
        }

        /// <summary>Appends in place; throws ArgumentException if the result would not fit.</summary>
        public void Append(string value)
        {
            FixedStringUtf8.Append(Buffer, ref utf8LengthInBytes, value, nameof(FixedString128));
        }

        /// <summary>Appends the decimal digits of value (invariant culture).</summary>
        public void Append(int value)
        {
            Append(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>The byte offset of the first occurrence of other, or -1.</summary>
        public int IndexOf(FixedString128 other)
        {
            return Content.IndexOf(other.Content);
        }

        public bool Equals(FixedString128 other)
        {
            return Content.SequenceEqual(other.Content);
        }

        public override bool Equals(object obj)
        {
            return obj is FixedString128 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return FixedStringUtf8.Hash(Content);
        }

        public int CompareTo(FixedString128 other)
        {
            return Content.SequenceCompareTo(other.Content);
        }

        public static bool operator ==(FixedString128 a, FixedString128 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(FixedString128 a, FixedString128 b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(Content);
        }
    }

    /// <summary>The project only holds it as a field: the storage alone.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct FixedString4096
    {
        public const int UTF8MaxLengthInBytes = 4094;

        private ushort utf8LengthInBytes;
        private fixed byte bytes[UTF8MaxLengthInBytes];
    }
}
