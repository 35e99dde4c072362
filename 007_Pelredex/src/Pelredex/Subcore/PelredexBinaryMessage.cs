using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Pelredex.Graphics;

namespace Pelredex.Subcore
{
    /// <summary>
    /// Pooled builder of a client frame. A section is a 24-bit little-endian length, which counts
    /// the 4-byte header, and a code byte; sections nest. A frame made with a code starts with such
    /// a header, followed by the client id and the app id.
    /// </summary>
    internal class PelredexBinaryMessage
    {
        /// <summary>
        /// Code of the frames that carry login, directory and session commands.
        /// </summary>
        internal const CommandCode Cadastre = CommandCode.KCmdLogin;

        private const int DEFAULT_SIZE = 1024;

        /// <summary>
        /// Marks a level opened by Down() that has no section of its own yet.
        /// </summary>
        private const int NoSection = -1;

        private static ConcurrentBag<PelredexBinaryMessage> _pool = new ConcurrentBag<PelredexBinaryMessage>();

        private byte[] _buffer = new byte[DEFAULT_SIZE];
        private int _pointer;
        private Stack<int> _sectionStarts = new Stack<int>();

        internal byte[] Buffer { get { return _buffer; } }

        internal int CommandSize { get { return _pointer; } }

        /// <summary>
        /// Important messages are all sent in order; of the others only the latest one is sent.
        /// </summary>
        internal bool Important { get; set; }

        private PelredexBinaryMessage()
        {
        }

        /// <summary>
        /// A message with no header, for raw data.
        /// </summary>
        internal static PelredexBinaryMessage GetInstance()
        {
            PelredexBinaryMessage msg;
            if (!_pool.TryTake(out msg))
                msg = new PelredexBinaryMessage();
            msg._pointer = 0;
            msg._sectionStarts.Clear();
            msg.Important = true;
            return msg;
        }

        internal static PelredexBinaryMessage GetInstance(CommandCode code)
        {
            var msg = GetInstance();
            msg.OpenSection((byte)code);
            return msg;
        }

        internal static PelredexBinaryMessage GetInstance(CommandCode code, uint clientId, uint appId = 0)
        {
            var msg = GetInstance(code);
            msg.Add32(clientId);
            msg.Add32(appId);
            return msg;
        }

        internal void Realese()
        {
            _pool.Add(this);
        }

        /// <summary>
        /// Closes the current section and opens a sibling of it.
        /// </summary>
        internal void StartNewSection(CommandCode code)
        {
            CloseSection(_sectionStarts.Pop());
            OpenSection((byte)code);
        }

        /// <summary>
        /// Opens a child section of the current one.
        /// </summary>
        internal void Down(CommandCode code)
        {
            OpenSection((byte)code);
        }

        /// <summary>
        /// Goes one level down without a section: the next StartNewSection opens the first child.
        /// </summary>
        internal void Down()
        {
            _sectionStarts.Push(NoSection);
        }

        internal void Up()
        {
            CloseSection(_sectionStarts.Pop());
        }

        internal void FinalizeMessage()
        {
            while (_sectionStarts.Count > 0)
                CloseSection(_sectionStarts.Pop());
        }

        internal void Add8(int value)
        {
            Reserve(1);
            _buffer[_pointer++] = (byte)value;
        }

        internal void Add16(int value)
        {
            Reserve(2);
            _buffer[_pointer++] = (byte)value;
            _buffer[_pointer++] = (byte)(value >> 8);
        }

        internal void Add24(uint value)
        {
            Reserve(3);
            _buffer[_pointer++] = (byte)value;
            _buffer[_pointer++] = (byte)(value >> 8);
            _buffer[_pointer++] = (byte)(value >> 16);
        }

        internal void Add32(uint value)
        {
            Reserve(4);
            _buffer[_pointer++] = (byte)value;
            _buffer[_pointer++] = (byte)(value >> 8);
            _buffer[_pointer++] = (byte)(value >> 16);
            _buffer[_pointer++] = (byte)(value >> 24);
        }

        /// <summary>
        /// A 16-bit count of UTF-16 units, then the units.
        /// </summary>
        internal void AddString(string value)
        {
            value = value ?? "";
            Add16(value.Length);
            AddData(Encoding.Unicode.GetBytes(value));
        }

        internal void AddPoint(Point point)
        {
            Add16((int)point.X);
            Add16((int)point.Y);
        }

        internal void AddSize(Size size)
        {
            Add16((int)size.Width);
            Add16((int)size.Height);
        }

        internal void AddRect(Rect rect)
        {
            Add16((int)rect.X);
            Add16((int)rect.Y);
            Add16((int)rect.Width);
            Add16((int)rect.Height);
        }

        /// <summary>
        /// A 24-bit length of the encoded bytes, the format byte, then the image encoded as JPEG
        /// (at the given quality) or PNG.
        /// </summary>
        internal void AddImage(System.Drawing.Image image, EncodingFormat format, int quality)
        {
            byte[] bytes;
            using (var stream = new MemoryStream())
            {
                if (format == EncodingFormat.EFormatJpeg)
                {
                    var codec = Array.Find(System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders(),
                        c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
                    var parameters = new System.Drawing.Imaging.EncoderParameters(1);
                    parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                    image.Save(stream, codec, parameters);
                }
                else
                    image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                bytes = stream.ToArray();
            }
            Add24((uint)bytes.Length);
            Add8((byte)format);
            AddData(bytes);
        }

        internal void AddData(byte[] data)
        {
            Reserve(data.Length);
            System.Buffer.BlockCopy(data, 0, _buffer, _pointer, data.Length);
            _pointer += data.Length;
        }

        private void OpenSection(byte code)
        {
            Reserve(4);
            _sectionStarts.Push(_pointer);
            _pointer += 3;
            _buffer[_pointer++] = code;
        }

        private void CloseSection(int start)
        {
            if (start == NoSection)
                return;
            int size = _pointer - start;
            _buffer[start] = (byte)size;
            _buffer[start + 1] = (byte)(size >> 8);
            _buffer[start + 2] = (byte)(size >> 16);
        }

        private void Reserve(int count)
        {
            if (_pointer + count <= _buffer.Length)
                return;
            var newBuffer = new byte[Math.Max(_buffer.Length * 2, _pointer + count)];
            System.Buffer.BlockCopy(_buffer, 0, newBuffer, 0, _pointer);
            _buffer = newBuffer;
        }
    }
}
