/*
 * Reads a network stream on its own thread and queues each read, up to 2048 bytes, as a RawData
 * chunk. Chunks follow read boundaries, not message boundaries. The caller polls hasMessage and
 * then calls getMessage.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using ObdeNix.Data;

namespace ObdeNix.Network
{
  class DataReciever
  {
    const int BUFFER_SIZE = 2048;

    private Thread _thread;
    private NetworkStream _reader;
    private bool _stop;
    public Exception CurrentException { get; private set; }

    private Queue<RawData> _messageQueue = new Queue<RawData>();

    public DataReciever(NetworkStream reader)
    {
      _reader = reader;
      _thread = new Thread(Run);
      _thread.Start();
    }

    private void Run()
    {
      try
      {
        while (!_stop)
        {
          // A new array is needed for each read because every queued RawData keeps a reference to
          // its array.
          Byte[] bytes = new Byte[BUFFER_SIZE];
          int readBytesCount = _reader.Read(bytes, 0, BUFFER_SIZE);
          if (readBytesCount > 0)
          {
            lock (_messageQueue)
            {
              _messageQueue.Enqueue(new RawData(bytes, 0, (uint)readBytesCount));
            }
          }
          else if(!_reader.DataAvailable)
          {
            // A zero-byte read with no data waiting is taken as the end of the stream.
            CurrentException = new Exception("End of stream");
            break;
          }
        }
      }
      catch (Exception ex)
      {
        CurrentException = ex;
        _reader.Close();
      }
      Console.WriteLine("Data reciver: End");
    }

    public void Stop()
    {
      _stop = true;
    }

    public bool hasMessage()
    {
      lock (_messageQueue)
      {
        return !(_messageQueue.Count == 0);
      }
    }

    public RawData getMessage()
    {
      RawData data = null;
      lock (_messageQueue)
      {
        // Queue.Dequeue throws on an empty queue, so check hasMessage first.
        data = _messageQueue.Dequeue();
      }
      return data;
    }
  }
}
