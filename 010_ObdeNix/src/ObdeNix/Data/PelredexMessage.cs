/*
 * Builds an outgoing binary message in a growable byte buffer as nested sections, each a 3-byte
 * little-endian length followed by a 1-byte code. The start offsets of sections whose length is
 * not yet known sit on a stack. Down opens a child and Up closes it, StartNewSection closes the
 * current section and opens a sibling, and FinalizeMessage closes all that remain and wraps the
 * bytes in RawData. Values are added little-endian.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ObdeNix.Data
{
  class PelredexMessage
  {
    const int DEFAULT_SIZE = 0x100;

    private byte[] buffer;
    private UInt32 currentPointer;
    private RawData rawData;

    /// <summary>
    /// Offsets of the open sections' headers; the root section starts at 0.
    /// </summary>
    private Stack<UInt32> sectionStarts = new Stack<uint>();

    public PelredexMessage(PelredexCode code)
    {
      // Bytes 0 to 2 stay zero until the root section is closed; the code goes at byte 3 and
      // content starts at 4.
      buffer = new byte[DEFAULT_SIZE];
      buffer[3] = (byte)code;
      currentPointer = 4;
      sectionStarts.Push(0);
    }

    public PelredexMessage(PelredexCode code, UInt32 clientId, UInt32 connectionId)
      : this(code)
    {
      Add32(clientId);
      Add32(connectionId);
    }

    public RawData getMessage()
    {
      // Returns null until FinalizeMessage has run.
      return rawData;
    }

    public void StartNewSection(PelredexCode code)
    {
      if (currentPointer + 4 > buffer.Length)
        IncreaseBuffer();
      UInt32 sectionStart = sectionStarts.Pop();
      // A section's length counts its own 4-byte header, so a root holding just a client id and
      // connection id closes at 4+8 = 12, written as 12, 0, 0; only the low 24 bits are stored.
      UInt32 messageSize = currentPointer - sectionStart;
      buffer[sectionStart++] = (byte)messageSize;
      buffer[sectionStart++] = (byte)(messageSize >> 8);
      buffer[sectionStart++] = (byte)(messageSize >> 16);
      sectionStarts.Push(currentPointer);
      currentPointer += 3;
      buffer[currentPointer++] = (byte)code;
    }

    public void Down(PelredexCode code) {
      if (currentPointer + 4 > buffer.Length)
        IncreaseBuffer();
      sectionStarts.Push(currentPointer);
      currentPointer += 3;
      buffer[currentPointer++] = (byte)code;
    }

    public void Up() {
      // Throws once every section, the root included, has been closed.
      if (sectionStarts.Count == 0) {
        Exception ex = new Exception("Cannot go up");
        throw ex;
      }
      UInt32 sectionStart = sectionStarts.Pop();
      UInt32 messageSize = currentPointer - sectionStart;
      buffer[sectionStart++] = (byte)messageSize;
      buffer[sectionStart++] = (byte)(messageSize >> 8);
      buffer[sectionStart++] = (byte)(messageSize >> 16);
    }

    public RawData FinalizeMessage()
    {
      while (sectionStarts.Count != 0)
      {
        UInt32 sectionStart = sectionStarts.Pop();
        UInt32 messageSize = currentPointer - sectionStart;
        buffer[sectionStart++] = (byte)messageSize;
        buffer[sectionStart++] = (byte)(messageSize >> 8);
        buffer[sectionStart++] = (byte)(messageSize >> 16);
        Console.WriteLine("Finalize message");
      }
      // The RawData refers to this buffer rather than a copy, and covers only its first
      // currentPointer bytes.
      rawData = new RawData(buffer, 0, currentPointer);
      return rawData;
    }

    public void Add8(Byte value)
    {
      if (currentPointer + 1 > buffer.Length)
        IncreaseBuffer();
      buffer[currentPointer++] = value; 
    }

    public void Add16(UInt16 value)
    {
      if (currentPointer + 2 > buffer.Length)
        IncreaseBuffer();
      buffer[currentPointer++] = (byte)value;
      buffer[currentPointer++] = (byte)(value >> 8);
    }

    public void Add24(UInt32 value)
    {
      if (currentPointer + 3 > buffer.Length)
        IncreaseBuffer();
      buffer[currentPointer++] = (byte)value;
      buffer[currentPointer++] = (byte)(value >> 8);
      buffer[currentPointer++] = (byte)(value >> 16);
    }

    public void Add32(UInt32 value)
    {
      if (currentPointer + 4 > buffer.Length)
        IncreaseBuffer();
      buffer[currentPointer++] = (byte)value;
      buffer[currentPointer++] = (byte)(value >> 8);
      buffer[currentPointer++] = (byte)(value >> 16);
      buffer[currentPointer++] = (byte)(value >> 24);
    }

    public void AddDouble(Double value)
    {
      AddData(BitConverter.GetBytes(value));
    }

    public void AddData(byte[] bytes)
    {
      while (currentPointer + bytes.Length > buffer.Length)
        IncreaseBuffer();
      bytes.CopyTo(buffer, currentPointer);
      currentPointer += (uint)bytes.Length;
    }

    public void AddData(byte[] bytes, int startIndex, int length)
    {
      while (currentPointer + length > buffer.Length)
        IncreaseBuffer();
      Array.Copy(bytes, startIndex, buffer, currentPointer, length);
      currentPointer += (uint)length;
    }

    public void AddData(RawData data)
    {
      while (currentPointer + data.Count > buffer.Length)
        IncreaseBuffer();
      data.CopyDataTo(buffer, currentPointer);
      currentPointer += data.Count;
    }

    private void IncreaseBuffer()
    {
      // Grows by 256 bytes and copies the old contents; one growth covers any fixed-size Add,
      // while the AddData overloads loop until the data fits.
      byte[] newBuffer = new byte[buffer.Length + DEFAULT_SIZE];
      buffer.CopyTo(newBuffer, 0);
      buffer = newBuffer;
    }
  }
}
