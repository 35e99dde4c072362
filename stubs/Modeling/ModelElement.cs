// Stand-in for the Visual Studio DSL runtime's elements and links (Microsoft.VisualStudio.Modeling.Sdk:
// ModelElement, ElementLink, LinkedElementCollection, role and property assignments, merge types).
// Plain behaviour: elements and links live in the store's memory; deleting follows the roles marked
// PropagatesDelete; merging only relates elements that are already created.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.VisualStudio.Modeling
{
	/// <summary>
	/// Each element registers itself with the store's element directory and transaction manager
	/// when it is built, taking its Id from the Id property assignment if one is given and a new
	/// Guid otherwise. Each link records its player for every role and adds itself to that player's
	/// list for the same role. LinkedElementCollection reads the opposite players from that list on
	/// every access, and adds or removes elements by creating or deleting links. Deleting a link
	/// first deletes the players of roles that propagate delete, then detaches the link; deleting
	/// any element then deletes every link it plays in. IsDeleting stops a cycle from deleting the
	/// same element twice.
	/// </summary>
	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7001")]
	public abstract class ModelElement
	{
		public static readonly Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7001");

		// Links this element plays a role in, by role id.
		internal readonly Dictionary<Guid, List<ElementLink>> links = new Dictionary<Guid, List<ElementLink>>();

		protected ModelElement(Partition partition, PropertyAssignment[] propertyAssignments)
		{
			if (partition == null)
				throw new ArgumentNullException("partition");
			Partition = partition;
			Guid id = Guid.Empty;
			if (propertyAssignments != null)
				foreach (PropertyAssignment assignment in propertyAssignments.Where(a => a != null && a.PropertyId == ElementFactory.IdPropertyAssignment))
					id = (Guid)assignment.Value;
			Id = id == Guid.Empty ? Guid.NewGuid() : id;
			Store.ElementDirectory.Add(this);
			Store.TransactionManager.Created(this);
			if (propertyAssignments != null)
				foreach (PropertyAssignment assignment in propertyAssignments.Where(a => a != null && a.PropertyId != ElementFactory.IdPropertyAssignment))
					Store.DomainDataDirectory.GetDomainProperty(assignment.PropertyId).SetValue(this, assignment.Value);
		}

		public Guid Id { get; private set; }
		public Partition Partition { get; private set; }
		public Store Store { get { return Partition.Store; } }
		public bool IsDeleted { get; private set; }
		public bool IsDeleting { get; private set; }

		public DomainClassInfo GetDomainClass()
		{
			return Store.DomainDataDirectory.GetDomainClass(GetType());
		}

		/// <summary>
		/// Deletes the element, its links, and the players of roles that propagate delete, except
		/// through the roles named.
		/// </summary>
		public void Delete(params Guid[] domainRolesToNotPropagate)
		{
			if (IsDeleted || IsDeleting)
				return;
			IsDeleting = true;
			OnDeleting();
			ElementLink self = this as ElementLink;
			if (self != null)
				self.Unlink(domainRolesToNotPropagate ?? new Guid[0]);
			foreach (ElementLink link in links.Values.SelectMany(l => l).ToList())
				link.Delete();
			Store.ElementDirectory.Remove(this);
			IsDeleting = false;
			IsDeleted = true;
		}

		protected virtual void OnDeleting() { }

		internal List<ElementLink> LinksOf(Guid roleId)
		{
			List<ElementLink> list;
			if (!links.TryGetValue(roleId, out list))
				links[roleId] = list = new List<ElementLink>();
			return list;
		}

		protected TCollection GetRoleCollection<TCollection, TElement>(Guid sourceDomainRoleId)
			where TCollection : LinkedElementCollection<TElement>
			where TElement : ModelElement
		{
			return GetRoleCollection<TCollection, TElement>(this, sourceDomainRoleId);
		}

		public static TCollection GetRoleCollection<TCollection, TElement>(ModelElement element, Guid sourceDomainRoleId)
			where TCollection : LinkedElementCollection<TElement>
			where TElement : ModelElement
		{
			return (TCollection)Activator.CreateInstance(typeof(TCollection), element, sourceDomainRoleId);
		}

		protected virtual bool CanMerge(ProtoElementBase rootElement, ElementGroupPrototype elementGroupPrototype)
		{
			return false;
		}

		protected virtual void MergeRelate(ModelElement sourceElement, ElementGroup elementGroup)
		{
		}

		protected virtual void MergeDisconnect(ModelElement sourceElement)
		{
		}

		public override string ToString()
		{
			return GetType().Name + " " + Id.ToString("D");
		}
	}

	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7002")]
	public abstract class ElementLink : ModelElement
	{
		public static readonly new Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7002");

		// Players by role id; a role whose player waits for a moniker holds null.
		private readonly Dictionary<Guid, ModelElement> players = new Dictionary<Guid, ModelElement>();

		protected ElementLink(Partition partition, RoleAssignment[] roleAssignments, PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
			if (roleAssignments == null)
				throw new ArgumentNullException("roleAssignments");
			foreach (RoleAssignment assignment in roleAssignments)
			{
				SetPlayer(assignment.DomainRoleId, assignment.RolePlayer);
				if (assignment.RolePlayerMoniker != null)
					DomainRoleInfo.SetRolePlayerMoniker(this, assignment.DomainRoleId, assignment.RolePlayerMoniker);
			}
		}

		/// <summary>
		/// The role players in role order (source first).
		/// </summary>
		public ReadOnlyCollection<ModelElement> LinkedElements
		{
			get { return GetDomainRelationship().DomainRoles.Select(r => GetPlayer(r.Id)).ToList().AsReadOnly(); }
		}

		public DomainRelationshipInfo GetDomainRelationship()
		{
			return (DomainRelationshipInfo)GetDomainClass();
		}

		internal ModelElement GetPlayer(Guid roleId)
		{
			ModelElement player;
			return players.TryGetValue(roleId, out player) ? player : null;
		}

		internal void SetPlayer(Guid roleId, ModelElement player)
		{
			ModelElement old = GetPlayer(roleId);
			if (old == player && players.ContainsKey(roleId))
				return;
			if (old != null)
				old.LinksOf(roleId).Remove(this);
			players[roleId] = player;
			if (player != null)
				player.LinksOf(roleId).Add(this);
		}

		// Deletes the players of roles that propagate delete (while the link still stands, so
		// their OnDeleting sees it), then detaches the link from its players.
		internal void Unlink(Guid[] rolesToNotPropagate)
		{
			ReadOnlyCollection<DomainRoleInfo> roles = GetDomainRelationship().DomainRoles;
			foreach (DomainRoleInfo role in roles.Where(r => r.PropagatesDelete && !rolesToNotPropagate.Contains(r.Id)).ToList())
			{
				ModelElement player = GetPlayer(role.Id);
				if (player != null)
					player.Delete();
			}
			foreach (DomainRoleInfo role in roles)
			{
				ModelElement player = GetPlayer(role.Id);
				if (player != null)
					player.LinksOf(role.Id).Remove(this);
			}
		}
	}

	/// <summary>
	/// The live list of elements linked to one element through one role.
	/// </summary>
	public class LinkedElementCollection<T> : IList<T>, IList where T : ModelElement
	{
		private readonly ModelElement sourceElement;
		private readonly DomainRoleInfo sourceRole;

		public LinkedElementCollection(ModelElement sourceElement, Guid sourceDomainRoleId)
		{
			if (sourceElement == null)
				throw new ArgumentNullException("sourceElement");
			this.sourceElement = sourceElement;
			this.sourceRole = sourceElement.Store.DomainDataDirectory.GetDomainRole(sourceDomainRoleId);
		}

		private List<T> Items
		{
			get
			{
				Guid opposite = sourceRole.OppositeDomainRole.Id;
				return sourceElement.LinksOf(sourceRole.Id).Select(l => l.GetPlayer(opposite)).OfType<T>().ToList();
			}
		}

		public int Count { get { return Items.Count; } }
		public bool IsReadOnly { get { return false; } }

		public T this[int index]
		{
			get { return Items[index]; }
			set { throw new NotSupportedException(); }
		}

		public void Add(T item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			sourceRole.CreateLink(sourceElement, item);
		}

		public bool Remove(T item)
		{
			Guid opposite = sourceRole.OppositeDomainRole.Id;
			ElementLink link = sourceElement.LinksOf(sourceRole.Id).FirstOrDefault(l => l.GetPlayer(opposite) == item);
			if (link == null)
				return false;
			link.Delete();
			return true;
		}

		public void Clear()
		{
			foreach (ElementLink link in sourceElement.LinksOf(sourceRole.Id).ToList())
				link.Delete();
		}

		public bool Contains(T item) { return Items.Contains(item); }
		public int IndexOf(T item) { return Items.IndexOf(item); }
		public void CopyTo(T[] array, int arrayIndex) { Items.CopyTo(array, arrayIndex); }
		/// <summary>
		/// The index is ignored and the element is added at the end, whereas the DSL runtime's
		/// collection inserts it at that position.
		/// </summary>
		public void Insert(int index, T item) { Add(item); }
		public void RemoveAt(int index) { Remove(Items[index]); }
		public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		object IList.this[int index] { get { return this[index]; } set { throw new NotSupportedException(); } }
		bool IList.IsFixedSize { get { return false; } }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }
		int IList.Add(object value) { Add((T)value); return Count - 1; }
		bool IList.Contains(object value) { return Contains(value as T); }
		int IList.IndexOf(object value) { return IndexOf(value as T); }
		void IList.Insert(int index, object value) { Add((T)value); }
		void IList.Remove(object value) { Remove(value as T); }
		void ICollection.CopyTo(Array array, int index) { ((ICollection)Items).CopyTo(array, index); }
	}

	public class PropertyAssignment
	{
		public PropertyAssignment(Guid propertyId, object value)
		{
			PropertyId = propertyId;
			Value = value;
		}

		public Guid PropertyId { get; private set; }
		public object Value { get; private set; }
	}

	public class RoleAssignment
	{
		public RoleAssignment(Guid domainRoleId, ModelElement rolePlayer)
		{
			DomainRoleId = domainRoleId;
			RolePlayer = rolePlayer;
		}

		/// <summary>
		/// A role whose player is the element the moniker names, once it is resolved.
		/// </summary>
		public RoleAssignment(Guid domainRoleId, Moniker rolePlayerMoniker)
		{
			DomainRoleId = domainRoleId;
			RolePlayerMoniker = rolePlayerMoniker;
		}

		public Guid DomainRoleId { get; private set; }
		public ModelElement RolePlayer { get; private set; }
		public Moniker RolePlayerMoniker { get; private set; }

		/// <summary>
		/// A role whose player is set later, e.g. from a moniker.
		/// </summary>
		public static RoleAssignment CreatePlaceholderRoleAssignment(Guid domainRoleId)
		{
			return new RoleAssignment(domainRoleId, (ModelElement)null);
		}
	}

	public abstract class ExtensionElement : ModelElement
	{
		protected ExtensionElement(Partition partition, PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}
	}
}
