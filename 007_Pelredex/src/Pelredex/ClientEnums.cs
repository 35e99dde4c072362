using System;

namespace Pelredex
{
    /// <summary>
    /// Bytes received from a client: the array and how many of its bytes are valid.
    /// </summary>
    internal struct Buffer
    {
        internal byte[] Data;
        internal int Length;

        internal Buffer(byte[] data, int length)
        {
            Data = data;
            Length = length;
        }
    }

    /// <summary>
    /// Result byte of the login reply.
    /// </summary>
    [Flags]
    internal enum ConnectionErrors : byte
    {
        Success = 0,
        WrongCertificate = 1,
        WrongAppId = 2,
        ServerError = 4
    }

    /// <summary>
    /// UI model a client asks for at login: Basic draws on the server, NativeBasic on the client.
    /// </summary>
    public enum PelredexUIModel
    {
        None = 0,
        Basic = 1,
        NativeBasic = 2
    }

    public enum PelredexUIColorScheme
    {
        None = -1,
        Dark = 0,
        Light = 1
    }

    /// <summary>
    /// Kind of device; the client sends it as one byte of its client info.
    /// </summary>
    public enum PhoneType
    {
        None,
        iOS,
        Android,
        WindowsPhone,
        JavaME,
        Emulator
    }
}
