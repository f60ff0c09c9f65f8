// Stand-in for Unity Netcode's FastBufferWriter and FastBufferReader: real bytes. A byte and a bool take one byte, a
// double eight (little-endian), a string a four-byte length then its UTF-8 bytes. The writer grows up to its max size
// and throws past it; the reader throws past the end.
using System;
using System.Text;
using Unity.Collections;

namespace Unity.Netcode;

public sealed class FastBufferWriter : IDisposable
{
    private byte[] _buf;
    private int _len;
    private readonly int _max;

    public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
    {
        _buf = new byte[size];
        _max = maxSize < size ? size : maxSize;
    }

    private void Put(byte[] bytes)
    {
        if (_buf == null) throw new ObjectDisposedException(nameof(FastBufferWriter));
        int need = _len + bytes.Length;
        if (need > _max) throw new OverflowException($"FastBufferWriter: {need} bytes is past the max size {_max}");
        if (need > _buf.Length) Array.Resize(ref _buf, Math.Min(_max, Math.Max(need, _buf.Length * 2)));
        Buffer.BlockCopy(bytes, 0, _buf, _len, bytes.Length);
        _len = need;
    }

    public void WriteValueSafe(byte value) => Put(new[] { value });
    public void WriteValueSafe(bool value) => Put(new[] { value ? (byte)1 : (byte)0 });
    public void WriteValueSafe(double value) => Put(LittleEndian(BitConverter.GetBytes(value)));

    /// <summary>
    /// This stub writes the UTF-8 byte count and UTF-8 bytes, while Unity Netcode writes the
    /// string's character count and then two bytes per character (one with oneByteChars), so the
    /// sent bytes differ from the game's.
    /// </summary>
    public void WriteValueSafe(string value)
    {
        var text = Encoding.UTF8.GetBytes(value);
        Put(LittleEndian(BitConverter.GetBytes(text.Length)));
        Put(text);
    }

    internal static byte[] LittleEndian(byte[] b)
    {
        if (!BitConverter.IsLittleEndian) Array.Reverse(b);
        return b;
    }

    public byte[] ToArray()
    {
        var copy = new byte[_len];
        if (_len > 0) Buffer.BlockCopy(_buf, 0, copy, 0, _len);
        return copy;
    }

    public void Dispose() => _buf = null;
}

public sealed class FastBufferReader
{
    private readonly byte[] _buf;
    private int _pos;

    public FastBufferReader(byte[] buffer, Allocator allocator) => _buf = (byte[])buffer.Clone();

    private byte[] Take(int n)
    {
        if (n < 0 || _pos + n > _buf.Length) throw new OverflowException($"FastBufferReader: reading {n} bytes at {_pos} is past the end ({_buf.Length})");
        var b = new byte[n];
        Buffer.BlockCopy(_buf, _pos, b, 0, n);
        _pos += n;
        return b;
    }

    public void ReadValueSafe(out byte value) => value = Take(1)[0];
    public void ReadValueSafe(out bool value) => value = Take(1)[0] != 0;
    public void ReadValueSafe(out double value) => value = BitConverter.ToDouble(FastBufferWriter.LittleEndian(Take(8)), 0);

    public void ReadValueSafe(out string value)
    {
        int n = BitConverter.ToInt32(FastBufferWriter.LittleEndian(Take(4)), 0);
        value = Encoding.UTF8.GetString(Take(n));
    }
}
