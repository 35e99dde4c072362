/*
 * Manages the connections of one port that a PelredexService has registered, and reports their
 * lifecycle through events. The service reports registration, new pipes and incoming data by
 * calling this class, which raises events for the user. Each new pipe gets a rising id, a
 * DataSender that writes queued outgoing bytes, and an async loop that reads into pooled buffers
 * and hands data to the service. SendData and both Close methods throw unless the last
 * registration result was Success.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelredex.Subcore
{
	public class InnerPort
	{
		public event Action<object, EventArgs<PortRegistrationResult>> Registered;
		public event Action<object, EventArgs<int>> NewConnectionRecieved;
		public event Action<object, DataEventArgs> DataReceived;
		public event Action<object, EventArgs<int>> Closed;

		private PelredexService _service;
		private ushort _port;
		private bool _registered;
		private int _receiveBufferSize = 10240;
		private Dictionary<int, PortConnectionDescr> _portConnections = new Dictionary<int, PortConnectionDescr>();
		private BufferPool _pool;
		private int _currentId = 1;


		internal InnerPort(PelredexService service, ushort port, int receiveBufferSize)
		{
			_service = service;
			_port = port;
			_receiveBufferSize = receiveBufferSize;
			_pool = new BufferPool(_receiveBufferSize, 8);
		}

		internal void RegistrationResult(PortRegistrationResult result)
		{
			// Any result other than Success clears the flag, so SendData and Close throw after a
			// failed registration.
			_registered = result == PortRegistrationResult.Success;
			if (Registered != null)
				Registered(this, new EventArgs<PortRegistrationResult>(result));
		}

		internal void RecieveData(int connectionId, Buffer buffer)
		{
			// Data for an id that is no longer in the map, for example after a close, is dropped
			// and no event is raised.
			if (_portConnections.ContainsKey(connectionId))
			{
				if (DataReceived != null)
					DataReceived(
						this,
						new DataEventArgs
						{
							Data = buffer.Data,
							Size = buffer.Length,
							ConnectionId	= connectionId
						});
			}
		}

		internal void CloseConnection(int connectionId)
		{
			if (_portConnections.ContainsKey(connectionId))
			{
				// Only the sender is stopped here; the pipe is not closed. Close(int) does both.
				_portConnections[connectionId].Sender.Stop();
				_portConnections.Remove(connectionId);

				if (Closed != null)
					Closed(this, new EventArgs<int>(connectionId));
			}
		}

		internal void NewConnection(NSPipe pipe)
		{
			// Ids start at 1 and go up by one for each connection, so this instance never reuses
			// an id.
			int connectionId = _currentId;
			_currentId++;
			var sender = new DataSender(pipe, _port, connectionId);
			_portConnections[connectionId] = new PortConnectionDescr(pipe, sender);
			// ReceiveAsync is async void, so it runs until its first await and then returns, and
			// setup continues without waiting.
			ReceiveAsync(connectionId, pipe);
			sender.Start();
			
			if (NewConnectionRecieved != null)
				NewConnectionRecieved(this, new EventArgs<int>(connectionId));
		}


		public void SendData(int connectionId, byte[] data, int offset, int size)
		{
			if(_registered == false)
			{
				throw new InnerPortIsNotRegisteredEception();
			}

			PortConnectionDescr descr;
			if(_portConnections.TryGetValue(connectionId, out descr))
			{
				descr.Sender.SendBinaryMessage(data, offset, size);
				return;
			}

			throw new ArgumentException("Connection id does not exist");
		}

		/// <summary>
		/// Gives an array back to the pool that the receive loop takes its read buffers from.
		/// </summary>
		public void ReturnBuffer(byte[] buffer)
		{
			_pool.ReturnBuffer(buffer);
		}

		public void Close()
		{
			if (_registered == false)
			{
				throw new InnerPortIsNotRegisteredEception();
			}
			
			// The port is released through the service before its pipes are closed and the map is
			// cleared; no Closed event is raised here.
			_service.ClosePort(_port);

			foreach (var connection in _portConnections.Values)
			{
				connection.Pipe.Close();
			}
			_portConnections.Clear();
			_registered = false;
		}

		public void Close(int connectionId)
		{
			if(_registered == false)
			{
				throw new InnerPortIsNotRegisteredEception();
			}
			// An unknown id is ignored and no Closed event is raised.
			if (_portConnections.ContainsKey(connectionId))
			{
				_portConnections[connectionId].Pipe.Close();
				_portConnections[connectionId].Sender.Stop();
				_portConnections.Remove(connectionId);
			}
		}
		/// <summary>
		/// A fresh pooled buffer is used for each read. A zero-length read means the remote side
		/// ended, so the connection is reported closed and the loop exits. Exceptions are caught
		/// here because an async void method cannot pass them to a caller.
		/// </summary>
		private async void ReceiveAsync(int connectionId, NSPipe pipe)
		{
			try
			{
				while (true)
				{
					byte[] buffer = _pool.GetBuffer();
					int size = await pipe.Recieve(buffer, 0, buffer.Length);
					var data = new Buffer(buffer, size);
					if (data.Length > 0)
					{
						_service.TcpReceive(_port, connectionId, data);
					}
					else
					{
						_service.TcpClose(_port, connectionId);
						pipe.Close();
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Trace(connectionId, "Exception: " + ex.ToString());
				_service.TcpClose(_port, connectionId);
				pipe.Close();
			}
		}

		private void Trace(int connectionId, string msg)
		{
			// Messages are prefixed as <port.connectionId>; for example, port 80 and connection 3
			// give "<80.3> ".
			_service.Trace("<" + _port.ToString() + "." + connectionId.ToString() + "> " + msg);
		}
	}

	/// <summary>
	/// Writes queued messages to the pipe in FIFO order on its own loop, then waits until Set
	/// signals new data or a stop.
	/// </summary>
	internal class DataSender : SoftThread
	{
		private struct Data
		{
			internal readonly byte[] Bytes;
			internal readonly int Offset;
			internal readonly int Size;
			/// <summary>
			/// Only the array reference is stored, so the bytes are read when they are sent, not
			/// when they are queued.
			/// </summary>
			internal Data(byte[] bytes, int offset, int size)
			{
				Bytes = bytes;
				Offset = offset;
				Size = size;
			}
		}
		private NSPipe _pipe;
		private ConcurrentQueue<Data> _binaryMessageQueue = new ConcurrentQueue<Data>();
		private string _caption;
		private bool _run = true;
		internal DataSender(NSPipe pipe, ushort port, int connectionId)
		{
			_caption = "<" + port.ToString() + "." + connectionId.ToString() + "> Sent: ";
			_pipe = pipe;

		}
		internal override async Task Main()
		{
			Data data;
			while (_run)
			{
				while (_binaryMessageQueue.TryDequeue(out data))
				{
					bool result = await _pipe.Send(data.Bytes, data.Offset, data.Size);
					// When a send fails, the pipe is closed and the current batch stops; the loop
					// then waits again.
					if (result == false)
					{
						_pipe.Close();
						break;
					}
				}
				await Wait();
			}

		}
		internal void Stop()
		{
			_run = false;
			// Set wakes a waiting Main so it can see _run is false and exit.
			Set();
		}
		internal void SendBinaryMessage(byte[] data, int offset, int size)
		{
			_binaryMessageQueue.Enqueue(new Data(data, offset, size));
			// Set after Enqueue makes sure a sleeping Main finds the new item.
			Set();
		}
	}

	internal class PortConnectionDescr
	{
		internal PortConnectionDescr(NSPipe pipe, DataSender sender)
		{
			Pipe = pipe;
			Sender = sender;
		}

		internal NSPipe Pipe { get; set; }

		internal DataSender Sender { get; set; }
	}
	/// <summary>
	/// Size is the number of valid bytes; the Data array can be longer, for example a whole pool
	/// buffer.
	/// </summary>
	public class DataEventArgs
	{
		public byte[] Data { get; set; }
		public int Size { get; set; }
		public int ConnectionId { get; set; }
	}
}
