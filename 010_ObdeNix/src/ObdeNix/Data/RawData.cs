/*
 * A view of a slice of a byte array, given by an offset and a count, with bounds-checked access to
 * bytes, UTF-16 strings, subranges and decoded images. Indexes passed to its methods are relative
 * to the offset.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Media.Imaging;

namespace ObdeNix.Data
{
  public class RawData
  {
    private Byte[] _bytes;
    private UInt32 _offset;

    public UInt32 Count { get; private set; }

    public RawData(Byte[] bytes, UInt32 offset, UInt32 count)
    {
      // A null array yields an empty view with Count 0.
      if (bytes == null || offset < 0 || count < 0) {
        this._bytes = null;
        this._offset = 0;
        this.Count = 0;
      } else  {
        this._bytes = bytes;
        this._offset = offset;
        this.Count = count;
      }
    }

    public void writeToStream(Stream stream)
    {
      stream.Write(_bytes, (int)_offset, (int)Count);
    }

    public async Task WriteToStreamAsync(Stream stream)
    {
      await stream.WriteAsync(_bytes, (int)_offset, (int)Count);
    }

    public Byte this[UInt32 i]
    {
      get
      {
        // With offset 10 and Count 5, index 2 reads the array's byte 12, and index 5 throws.
        if (i < Count)
          return _bytes[i + _offset];
        throw new IndexOutOfRangeException("index: " + i);
      }
      private set { }
    }

    public String GetString(UInt32 startIndex, UInt32 byteLength)
    {
      if (startIndex + byteLength > Count)
        throw new IndexOutOfRangeException("start index: " + startIndex + ", length: " + byteLength);
      // Unicode here is UTF-16 little-endian, so byteLength counts bytes: 6 bytes give 3
      // characters.
      return UnicodeEncoding.Unicode.GetString(_bytes, (int)(startIndex + _offset), (int)byteLength);
    }

    public RawData GetSubdata(UInt32 startIndex, UInt32 length)
    {
      if (startIndex + length > Count)
        throw new IndexOutOfRangeException("start index: " + startIndex + ", length: " + length);
      // Shares the same array, so no bytes are copied.
      return new RawData(_bytes, _offset + startIndex, length);
    }

    public BitmapFrame GetImage(UInt32 startIndex, UInt32 byteLength)
    {
      if (startIndex + byteLength > Count)
        throw new IndexOutOfRangeException("start index: " + startIndex + ", length: " + byteLength);
      MemoryStream stream = new MemoryStream(_bytes, (int)(_offset + startIndex), (int)byteLength);
      // OnLoad makes the decoder read the whole stream now, and only the first frame is returned.
      return BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
    }

    public static RawData Concatenate(RawData data1, RawData data2)
    {
      // Unlike the other methods, this copies both views into a new array.
      byte[] bytes = new Byte[data1.Count + data2.Count];
      Array.Copy(data1._bytes, data1._offset, bytes, 0, data1.Count);
      Array.Copy(data2._bytes, data2._offset, bytes, data1.Count, data2.Count);
      return new RawData(bytes, 0, (UInt32)bytes.Length);
    }

    public void CopyDataTo(Byte[] bytes, UInt32 startIndex)
    {
      Array.Copy(_bytes, _offset, bytes, startIndex, Count);
    }
  }
}
