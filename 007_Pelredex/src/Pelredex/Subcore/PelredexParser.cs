/*
 * Decodes the client's binary framing. Each section starts with a three-byte little-endian length
 * that includes the header, followed by one code byte. Top-level frames add a client id and an app
 * id, for a 12-byte header. ParseCommand finds one frame in a receive buffer and decodes a login
 * frame into a pooled LoginCommand. The Get readers check a value against an end bound before
 * reading it, and ParseCaption also lets MApp's reader split frames and sections.
 */
using System;
using System.Text;
using Pelredex.Commands;
using Pelredex.Exceptions;
using Pelredex.GraphicsModel;

namespace Pelredex.Subcore
{
    /// <summary>
    /// Code and whole length (header included) of one section.
    /// </summary>
    internal struct SectionCaption
    {
        internal CommandCode Code;
        internal uint Length;
    }

    /// <summary>
    /// Reads client frames. Every reader takes the end of the valid data and throws
    /// ParsingException when the value does not fit before it.
    /// </summary>
    internal static class PelredexParser
    {
        /// <summary>
        /// Three length bytes plus the code byte.
        /// </summary>
        internal const int HeaderSize = 4;

        /// <summary>
        /// Client id and app id follow the header of a top-level frame.
        /// </summary>
        internal const int FrameHeaderSize = 12;

        /// <summary>
        /// A shared pool of short-size buffers, which MApp's reader uses for login frames that fit.
        /// </summary>
        internal static readonly BufferPool StandardBufferPool = new BufferPool(NSPort.shortBufferSize, 8);

        /// <summary>
        /// Parses the frame at offset. Returns -1 while the frame is incomplete, otherwise its
        /// length; command is a LoginCommand for a login frame and null for any other.
        /// </summary>
        internal static int ParseCommand(byte[] buffer, int offset, int count, out PelredexCommand command)
        {
            command = null;
            int end = offset + count;
            // -1 asks the caller for more bytes; no frame is consumed.
            if (count < HeaderSize)
                return -1;
            SectionCaption frame = ParseCaption(buffer, offset, end);
            // A frame this short cannot hold both ids, even when its length fits the buffer.
            if (frame.Length < FrameHeaderSize)
                throw new ParsingException();
            if (frame.Length > count)
                return -1;
            // Later reads stop at this frame's end, so a section cannot run into the next frame.
            end = offset + (int)frame.Length;
            if (frame.Code != CommandCode.KCmdLogin)
                return (int)frame.Length;

            LoginCommand login = LoginCommand.GetCommand();
            try
            {
                // The client id is at bytes 4 to 7 of the frame and the app id at 8 to 11.
                login.ClientId = Get32(buffer, offset + 4, end);
                login.AppId = Get32(buffer, offset + 8, end);
                int pointer = offset + FrameHeaderSize;
                while (pointer < end)
                {
                    SectionCaption section = ParseCaption(buffer, pointer, end);
                    int data = pointer + HeaderSize;
                    int sectionEnd = pointer + (int)section.Length;
                    if (section.Length < HeaderSize || sectionEnd > end)
                        throw new ParsingException();
                    switch (section.Code)
                    {
                        case CommandCode.KCmdLoginReq:
                            login.Type = LoginCommandType.LoginReq;
                            // With a payload shorter than 8 bytes, the certificate id and access
                            // key are not set here.
                            if (sectionEnd - data >= 8)
                            {
                                login.CertificateId = Get32(buffer, data, sectionEnd);
                                login.AccessKey = Get32(buffer, data + 4, sectionEnd);
                            }
                            break;
                        case CommandCode.KCmdSwitchChannel:
                            login.Type = LoginCommandType.SwitchChannel;
                            break;
                        case CommandCode.KCmdLogoff:
                            login.Type = LoginCommandType.Logoff;
                            break;
                        case CommandCode.KCmdLogout:
                            login.Type = LoginCommandType.Logout;
                            break;
                        case CommandCode.KCmdClientInfo:
                            // The payload is 11 bytes: width and height at 0 and 2, three single
                            // bytes at 4 to 6, the locale at 7, and a signed time offset at 9.
                            login.ScreenSize = new PelredexSize(Get16(buffer, data, sectionEnd), Get16(buffer, data + 2, sectionEnd));
                            login.UIModel = (PelredexUIModel)Get8(buffer, data + 4, sectionEnd);
                            login.UIColorScheme = (PelredexUIColorScheme)Get8(buffer, data + 5, sectionEnd);
                            login.PhoneType = (PhoneType)Get8(buffer, data + 6, sectionEnd);
                            login.Locale = Get16(buffer, data + 7, sectionEnd);
                            login.TimeOffset = (short)Get16(buffer, data + 9, sectionEnd);
                            break;
                    }
                    // Sections with other codes are skipped by moving on to their end.
                    pointer = sectionEnd;
                }
            }
            catch
            {
                // The pooled command is released before the exception leaves, so no caller holds a
                // half-filled login.
                login.Release();
                throw;
            }
            command = login;
            return (int)frame.Length;
        }

        internal static SectionCaption ParseCaption(byte[] buffer, int offset, int end)
        {
            Check(offset, HeaderSize, end);
            // Example: bytes 0x10 0x00 0x00 0x03 give length 16 and code 3, which is KCmdEvent.
            return new SectionCaption
            {
                Length = (uint)(buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16),
                Code = (CommandCode)buffer[offset + 3]
            };
        }

        internal static byte Get8(byte[] buffer, int offset, int end)
        {
            Check(offset, 1, end);
            return buffer[offset];
        }

        internal static ushort Get16(byte[] buffer, int offset, int end)
        {
            Check(offset, 2, end);
            // BitConverter uses the machine's byte order, unlike the caption's length, which is
            // assembled as little-endian byte by byte.
            return BitConverter.ToUInt16(buffer, offset);
        }

        internal static uint Get32(byte[] buffer, int offset, int end)
        {
            Check(offset, 4, end);
            return BitConverter.ToUInt32(buffer, offset);
        }

        internal static double GetDouble(byte[] buffer, int offset, int end)
        {
            Check(offset, 8, end);
            return BitConverter.ToDouble(buffer, offset);
        }

        /// <summary>
        /// A 16-bit count of UTF-16 units, then the units; null when it does not fit.
        /// </summary>
        internal static string GetString(byte[] buffer, int offset, int end)
        {
            if (offset < 0 || offset + 2 > end)
                return null;
            // The count is in UTF-16 units: a count of 3 needs 6 bytes after the 2-byte count, so
            // offset + 8 must not pass end. A string that does not fit gives null instead of
            // throwing.
            int size = BitConverter.ToUInt16(buffer, offset) * 2;
            if (offset + 2 + size > end)
                return null;
            return Encoding.Unicode.GetString(buffer, offset + 2, size);
        }

        /// <summary>
        /// The payload of the session data section at offset.
        /// </summary>
        internal static byte[] GetSessionData(byte[] buffer, int offset, int end)
        {
            SectionCaption section = ParseCaption(buffer, offset, end);
            // The size is clamped to the bytes present: a caption of 20 with only 12 bytes left
            // gives 8. A negative size means the caption's own length is below the header size.
            int size = Math.Min((int)section.Length, end - offset) - HeaderSize;
            if (section.Code != CommandCode.KCmdSessionData || size < 0)
                return null;
            byte[] data = new byte[size];
            System.Buffer.BlockCopy(buffer, offset + HeaderSize, data, 0, size);
            return data;
        }

        private static void Check(int offset, int size, int end)
        {
            // Example: offset 10 with size 4 and end 13 throws, because the value would need byte
            // 13.
            if (offset < 0 || offset + size > end)
                throw new ParsingException();
        }
    }
}
