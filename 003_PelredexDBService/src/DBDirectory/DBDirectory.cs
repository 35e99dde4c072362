/*
 * Runs a directory service that stores TypeInfo records in a BinaryDB store keyed by type name
 * (key number 1) and answers get, save and update requests. Main publishes the interface box and
 * subscribes OnMessageReceive, which only queues incoming DirectoryMsg objects. DirectoryDBInit
 * creates the controller before the loop starts, so no queued request is handled without it. The
 * loop drains the queue, dispatches on MessageType, and awaits Wait() once the queue is empty.
 * Each handler sets ResponseStatus and calls SendBack on the same message object.
 */
using System;
using System.Collections.Generic;
using Pelredex.InterfaceAPI;
using Pelredex.Subcore;
using System.Reflection;
using Pelredex.DBService.DBAttributes;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Pelredex.DBService.BinaryDB;
using Pelredex.DBService.DBAPIObjects;
using Pelredex.DBService.Serializer;
using Pelredex.DBService.TypeInfo;

namespace Pelredex.DBService.DBDirectory
{
	[StaticLibrary]
	public class DBDirectory : PelredexService
	{
		#region Variables
		public static string boxName = "DirectoryBox";
		public PelredexInterface publishInterface;
		/// <summary>
		/// Filled by OnMessageReceive and emptied by Main's loop, so requests are handled in
		/// arrival order.
		/// </summary>
		private Queue<DirectoryMsg> messageQueue = new Queue<DirectoryMsg>();

		BinaryDBTypeController<TypeInfo.TypeInfo, DBDirectory> TypeInfoController;
		/// <summary>
		/// Describes where TypeInfo records themselves are kept; the assembly-qualified name is
		/// stripped of its version, culture and key-token suffix, and the constructor reuses that
		/// shortened name as the DB path.
		/// </summary>
		TypeInfo.TypeInfo TypeInfo = new TypeInfo.TypeInfo(typeof(TypeInfo.TypeInfo).AssemblyQualifiedName.Replace(", Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", ""), DBType.BinaryDB, true);

		Dictionary<string, TypeInfo.TypeInfo> typeInfos = new Dictionary<string, TypeInfo.TypeInfo>(); 
		#endregion
		public DBDirectory()
		{
			TypeInfo.DBTypeInfo.DBPath = TypeInfo.TypeName;
		}

		protected override async Task Main()
		{
			publishInterface = PelredexInterface.PublishInterface(this, DBDirectory.boxName, (InterfaceAttrs)(InterfaceAttrs.Consume | InterfaceAttrs.PublishListeners));
			publishInterface.MessageReceived += OnMessageReceive;

			DirectoryDBInit();

			while (true)
			{
				while (messageQueue.Count > 0)
				{
					DirectoryMsg message = messageQueue.Dequeue();
					MessageType type = message.MessageType;

					// A message of any other type is dequeued and dropped without a reply.
					switch (type)
					{
						case MessageType.GetTypeInfo:
							OnGetTypeInfo(message);
							break;
						case MessageType.SaveTypeInfo:
							OnSaveTypeInfo(message);
							break;
						case MessageType.UpdateTypeInfo:
							OnUpdateTypeInfo(message);
							break;
					}
				}
				await Wait();
			}
		}

		private void DirectoryDBInit()
		{
			TypeInfoController = BinaryDBTypeController<TypeInfo.TypeInfo,DBDirectory>.GetBinaryDBTypeController(TypeInfo, typeof(DBContractAttribute), typeof(DBMemberAttribute), typeof(DBKeyAttribute));

		}

		private void OnGetTypeInfo(DirectoryMsg inMsg)
		{
			// Looks up by key number 1, the type name; a missing record comes back null and is
			// answered with Failed.
			TypeInfo.TypeInfo type = TypeInfoController.EGetObject(inMsg.TypeName, 1);
			inMsg.TypeInfo = type;
			inMsg.ResponseStatus = type != null ? ResponseStatus.OK : ResponseStatus.Failed;
			inMsg.SendBack();
		}

		private void OnSaveTypeInfo(DirectoryMsg inMsg)
		{
			bool success = false;
			// A save is refused with Failed when the type name is already stored, so a save never
			// overwrites an existing record.
			bool exist = TypeInfoController.EKeyExists(inMsg.TypeInfo.TypeName, 1);

			if (!exist)
			{
				success = TypeInfoController.ESaveObject(inMsg.TypeInfo);
			}

			inMsg.ResponseStatus = success ? ResponseStatus.OK : ResponseStatus.Failed;
			inMsg.SendBack();
		}

		private void OnUpdateTypeInfo(DirectoryMsg inMsg)
		{
			bool success = false;
			string typeName = inMsg.TypeName;
			// Reading the path requires inMsg.TypeInfo to be set; a null TypeInfo throws before
			// any reply is sent.
			string DBPath = inMsg.TypeInfo.DBTypeInfo.DBPath;
			TypeInfo.TypeInfo newType = inMsg.TypeInfo;
			bool typeExist = TypeInfoController.EKeyExists(typeName, 1);
			// All records are loaded on every update, even when the key is absent, because the
			// path scan below needs them.
			IEnumerable<Relation<TypeInfo.TypeInfo, string>> types = TypeInfoController.EGetAllObjects<string>(1);

			if (typeExist)
			{
				bool canSave = true;
				foreach (Relation<TypeInfo.TypeInfo, string> r in types)
				{
					// Any stored record with the same path blocks the update, including the record
					// being updated, so an update that keeps its current path returns Failed.
					if (r.Object.DBTypeInfo.DBPath.Equals(DBPath))
					{
						canSave = false;
						break;
					}
				}

				if (canSave)
				{
					// The relation pairs the new record with the requested name, so key 1 locates
					// the stored record to replace.
					success = TypeInfoController.EUpdateObject(new Relation<TypeInfo.TypeInfo, string>(newType, typeName), 1);
				}
			}

			inMsg.ResponseStatus = success ? ResponseStatus.OK : ResponseStatus.Failed;
			inMsg.SendBack();
		}

		private void OnMessageReceive(PelredexInterface sender, EventArgs<IntMessage> e)
		{
			// Other IntMessage types cast to null and raise an exception instead of being queued.
			DirectoryMsg message = e.Value as DirectoryMsg;

			if (message != null)
			{
				messageQueue.Enqueue(message);
				return;
			}
			throw new Exception("AAA!!! I cant cast DirectoryMsg type!");
		}
	}
}
