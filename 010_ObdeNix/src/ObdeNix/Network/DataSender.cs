/*
 * Writes queued RawData messages to a network stream in order on its own thread. The thread sleeps
 * on an event while the queue is empty and is woken by each SendMessage, Stop or StopWhenDone. The
 * stream is closed whenever the thread ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using ObdeNix.Data;

namespace ObdeNix.Network
{
  class DataSender
  {
    private Thread _thread;
    private NetworkStream _writer;
    private bool _stop;
    private Boolean _stopWhenDone;

    public Exception CurrentException { get; private set; }

    private Queue<RawData> _messageQueue = new Queue<RawData>();
    /// <summary>
    /// Auto-reset, so one Set wakes one wait, and a Set made before the wait is not lost.
    /// </summary>
    private AutoResetEvent _waiting = new AutoResetEvent(false);

    public DataSender(NetworkStream writer)
    {
      _writer = writer;
      _thread = new Thread(Run);
      _thread.Start();
    }

    private void Run()
    {
      try
      {
        while (!_stop)
        {
          // Once Stop is seen the loop ends even if messages remain queued, whereas StopWhenDone
          // lets the queue drain before breaking.
          if (_messageQueue.Count > 0)
          {
            RawData msg;
            lock (_messageQueue)
            {
              msg = _messageQueue.Dequeue();
            }
            msg.writeToStream(_writer);
          }
          else
          {
            if (_stopWhenDone) break;
            _waiting.WaitOne();
          }
        }
      }
      catch (Exception ex)
      {
        CurrentException = ex;
        Console.WriteLine("Data sender: Exception");
      }
      finally
      {
        _writer.Close();
      }
      Console.WriteLine("Data sender: End");
    }

    public void SendMessage(RawData data)
    {
      lock (_messageQueue)
      {
        _messageQueue.Enqueue(data);
        _waiting.Set();
      }
    }

    public void Stop()
    {
      _stop = true;
      _waiting.Set();
    }

    public void StopWhenDone() {
      _stopWhenDone = true;
      _waiting.Set();
    }

    public void SetTimeOut(int timeout)
    {
      // WriteTimeout is in milliseconds.
      _writer.WriteTimeout = timeout;
    }
  }
}
