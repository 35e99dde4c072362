// Stand-in for the Visual Studio DSL runtime's domain model metadata (Microsoft.VisualStudio.Modeling.Sdk:
// DomainModel, DomainDataDirectory, DomainClassInfo, DomainRelationshipInfo, DomainRoleInfo,
// DomainPropertyInfo, value handlers and the metadata attributes). The metadata is built by reflection
// from the lists a generated domain model returns, as the generated code's comments describe.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Microsoft.VisualStudio.Modeling
{
	public abstract class DomainModel
	{
		protected DomainModel(Store store, Guid domainModelId)
		{
			if (store == null)
				throw new ArgumentNullException("store");
			Store = store;
			Id = domainModelId;
		}

		public Store Store { get; private set; }
		public Guid Id { get; private set; }

		protected virtual Type[] GetGeneratedDomainModelTypes() { return new Type[0]; }
		protected virtual DomainMemberInfo[] GetGeneratedDomainProperties() { return new DomainMemberInfo[0]; }
		protected virtual DomainRolePlayerInfo[] GetGeneratedDomainRoles() { return new DomainRolePlayerInfo[0]; }

		internal Type[] GetGeneratedTypes() { return GetGeneratedDomainModelTypes(); }
		internal DomainMemberInfo[] GetGeneratedProperties() { return GetGeneratedDomainProperties(); }
		internal DomainRolePlayerInfo[] GetGeneratedRoles() { return GetGeneratedDomainRoles(); }

		public virtual ModelElement CreateElement(Partition partition, Type elementType, PropertyAssignment[] propertyAssignments)
		{
			return (ModelElement)Activator.CreateInstance(elementType, partition, propertyAssignments);
		}

		public virtual ElementLink CreateElementLink(Partition partition, Type elementLinkType, RoleAssignment[] roleAssignments, PropertyAssignment[] propertyAssignments)
		{
			return (ElementLink)Activator.CreateInstance(elementLinkType, partition, roleAssignments, propertyAssignments);
		}

		public virtual ResourceManager ResourceManager { get { return null; } }

		public virtual IElementVisitorFilter GetClosureFilter(ClosureType type, ICollection<ModelElement> rootElements)
		{
			return null;
		}
	}

	/// <summary>
	/// The domain model of the runtime's own element and link classes.
	/// </summary>
	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7000")]
	public class CoreDomainModel : DomainModel
	{
		public static readonly Guid DomainModelId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7000");

		public CoreDomainModel(Store store) : base(store, DomainModelId) { }

		protected override Type[] GetGeneratedDomainModelTypes()
		{
			return new Type[] { typeof(ModelElement), typeof(ElementLink) };
		}
	}

	public enum ClosureType { CopyClosure, DeleteClosure }

	public sealed class DomainModelInfo
	{
		internal DomainModelInfo(DomainModel model)
		{
			Model = model;
		}

		public DomainModel Model { get; private set; }
		public Guid Id { get { return Model.Id; } }
		public string Name { get { return Model.GetType().Name; } }
	}

	/// <summary>
	/// Metadata of all loaded domain models, by id and by implementation type.
	/// </summary>
	public class DomainDataDirectory
	{
		private readonly Store store;
		private readonly Dictionary<Guid, DomainClassInfo> classes = new Dictionary<Guid, DomainClassInfo>();
		private readonly Dictionary<Type, DomainClassInfo> classesByType = new Dictionary<Type, DomainClassInfo>();
		private readonly Dictionary<Guid, DomainPropertyInfo> properties = new Dictionary<Guid, DomainPropertyInfo>();
		private readonly Dictionary<Guid, DomainRoleInfo> roles = new Dictionary<Guid, DomainRoleInfo>();

		internal DomainDataDirectory(Store store)
		{
			this.store = store;
		}

		internal void Add(DomainModel model)
		{
			DomainModelInfo modelInfo = new DomainModelInfo(model);
			List<DomainClassInfo> added = new List<DomainClassInfo>();
			foreach (Type type in model.GetGeneratedTypes().Where(t => typeof(ModelElement).IsAssignableFrom(t)))
			{
				DomainClassInfo info = typeof(ElementLink).IsAssignableFrom(type)
					? new DomainRelationshipInfo(modelInfo, type)
					: new DomainClassInfo(modelInfo, type);
				classes.Add(info.Id, info);
				classesByType.Add(type, info);
				added.Add(info);
			}
			foreach (DomainClassInfo info in added)
			{
				for (Type baseType = info.ImplementationClass.BaseType; baseType != null && info.BaseDomainClass == null; baseType = baseType.BaseType)
					classesByType.TryGetValue(baseType, out info.baseClass);
				if (info.BaseDomainClass != null)
					info.BaseDomainClass.localDescendants.Add(info);
			}
			foreach (DomainMemberInfo member in model.GetGeneratedProperties())
			{
				DomainClassInfo owner = GetDomainClass(member.ImplementationClass);
				DomainPropertyInfo property = new DomainPropertyInfo(owner, member);
				owner.localProperties.Add(property);
				properties.Add(property.Id, property);
			}
			foreach (DomainRolePlayerInfo player in model.GetGeneratedRoles())
			{
				DomainRelationshipInfo relationship = (DomainRelationshipInfo)GetDomainClass(player.ImplementationClass);
				DomainRoleInfo role = new DomainRoleInfo(relationship, player, GetDomainClass(relationship.ImplementationClass.GetProperty(player.PropertyName).PropertyType));
				relationship.roles.Add(role);
				roles.Add(role.Id, role);
			}
			foreach (DomainRelationshipInfo relationship in added.OfType<DomainRelationshipInfo>())
				relationship.roles.Sort((a, b) => a.order.CompareTo(b.order));
		}

		public DomainClassInfo GetDomainClass(Guid domainClassId)
		{
			DomainClassInfo info = FindDomainClass(domainClassId);
			if (info == null)
				throw new DomainDataNotFoundException(domainClassId);
			return info;
		}

		public DomainClassInfo GetDomainClass(Type implementationClass)
		{
			DomainClassInfo info;
			for (Type type = implementationClass; type != null; type = type.BaseType)
				if (classesByType.TryGetValue(type, out info))
					return info;
			throw new DomainDataNotFoundException(implementationClass.FullName);
		}

		public DomainClassInfo FindDomainClass(Guid domainClassId)
		{
			DomainClassInfo info;
			return classes.TryGetValue(domainClassId, out info) ? info : null;
		}

		public DomainRoleInfo GetDomainRole(Guid domainRoleId)
		{
			DomainRoleInfo role;
			if (!roles.TryGetValue(domainRoleId, out role))
				throw new DomainDataNotFoundException(domainRoleId);
			return role;
		}

		public DomainPropertyInfo GetDomainProperty(Guid domainPropertyId)
		{
			DomainPropertyInfo property;
			if (!properties.TryGetValue(domainPropertyId, out property))
				throw new DomainDataNotFoundException(domainPropertyId);
			return property;
		}
	}

	public class DomainDataNotFoundException : Exception
	{
		public DomainDataNotFoundException(Guid id) : base("No domain data with Id " + id + " is loaded in the store.") { }
		public DomainDataNotFoundException(string name) : base("No domain data named " + name + " is loaded in the store.") { }
	}

	public class DomainClassInfo
	{
		internal DomainClassInfo baseClass;
		internal readonly List<DomainClassInfo> localDescendants = new List<DomainClassInfo>();
		internal readonly List<DomainPropertyInfo> localProperties = new List<DomainPropertyInfo>();

		internal DomainClassInfo(DomainModelInfo model, Type implementationClass)
		{
			DomainModel = model;
			ImplementationClass = implementationClass;
			DomainObjectIdAttribute id = (DomainObjectIdAttribute)implementationClass.GetCustomAttributes(typeof(DomainObjectIdAttribute), false).FirstOrDefault();
			if (id == null)
				throw new ArgumentException(implementationClass.FullName + " has no DomainObjectId.");
			Id = id.Id;
		}

		public Guid Id { get; private set; }
		public string Name { get { return ImplementationClass.Name; } }
		/// <summary>
		/// This stub returns the implementation type's name as the display name; in the DSL
		/// runtime, the display name is a localized string read from the domain model's resources,
		/// so it can differ from Name.
		/// </summary>
		public string DisplayName { get { return Name; } }
		public Type ImplementationClass { get; private set; }
		public DomainModelInfo DomainModel { get; private set; }
		public DomainClassInfo BaseDomainClass { get { return baseClass; } }

		public ReadOnlyCollection<DomainClassInfo> AllDescendants
		{
			get { return localDescendants.SelectMany(d => new[] { d }.Concat(d.AllDescendants)).ToList().AsReadOnly(); }
		}

		public ReadOnlyCollection<DomainPropertyInfo> AllDomainProperties
		{
			get { return (BaseDomainClass == null ? localProperties : BaseDomainClass.AllDomainProperties.Concat(localProperties)).ToList().AsReadOnly(); }
		}

		/// <summary>
		/// The property marked with ElementNameAttribute, or a string property called Name.
		/// </summary>
		public DomainPropertyInfo NameDomainProperty
		{
			get
			{
				return AllDomainProperties.FirstOrDefault(p => p.PropertyInfo != null && p.PropertyInfo.IsDefined(typeof(ElementNameAttribute), true))
					?? AllDomainProperties.FirstOrDefault(p => p.Name == "Name" && p.PropertyType == typeof(string));
			}
		}

		public bool IsDerivedFrom(Guid domainClassId)
		{
			for (DomainClassInfo info = this; info != null; info = info.BaseDomainClass)
				if (info.Id == domainClassId)
					return true;
			return false;
		}

		public bool IsDerivedFrom(DomainClassInfo domainClass)
		{
			return domainClass != null && IsDerivedFrom(domainClass.Id);
		}

		/// <summary>
		/// The element that embeds this one: the source player of the embedding link it is the
		/// target of, or null.
		/// </summary>
		public static ModelElement FindEmbeddingElement(ModelElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			foreach (KeyValuePair<Guid, List<ElementLink>> entry in element.links)
			{
				DomainRoleInfo role = element.Store.DomainDataDirectory.GetDomainRole(entry.Key);
				if (role.DomainRelationship.IsEmbedding && !role.IsSource)
					foreach (ElementLink link in entry.Value)
						return link.GetPlayer(role.OppositeDomainRole.Id);
			}
			return null;
		}

		public static bool HasNameProperty(ModelElement element)
		{
			return element != null && element.GetDomainClass().NameDomainProperty != null;
		}

		/// <summary>
		/// Names the element after its class and the first number that no other element of that
		/// class in the store uses.
		/// </summary>
		public static void SetUniqueName(ModelElement element)
		{
			DomainClassInfo domainClass = element.GetDomainClass();
			DomainPropertyInfo nameProperty = domainClass.NameDomainProperty;
			if (nameProperty == null)
				throw new InvalidOperationException(domainClass.Name + " has no name property.");
			HashSet<string> used = new HashSet<string>(element.Store.ElementDirectory.FindElements(domainClass.Id)
				.Where(e => e != element).Select(e => nameProperty.GetValue(e) as string));
			int i = 1;
			while (used.Contains(domainClass.Name + i))
				i++;
			nameProperty.SetValue(element, domainClass.Name + i);
		}
	}

	public class DomainRelationshipInfo : DomainClassInfo
	{
		internal readonly List<DomainRoleInfo> roles = new List<DomainRoleInfo>();

		internal DomainRelationshipInfo(DomainModelInfo model, Type implementationClass)
			: base(model, implementationClass)
		{
			DomainRelationshipAttribute attribute = (DomainRelationshipAttribute)implementationClass.GetCustomAttributes(typeof(DomainRelationshipAttribute), true).FirstOrDefault();
			IsEmbedding = attribute != null && attribute.IsEmbedding;
		}

		public bool IsEmbedding { get; private set; }

		/// <summary>
		/// Source role first, target role second; a derived relationship without roles of its
		/// own uses those of its base.
		/// </summary>
		public ReadOnlyCollection<DomainRoleInfo> DomainRoles
		{
			get
			{
				DomainRelationshipInfo baseRelationship = BaseDomainClass as DomainRelationshipInfo;
				return (roles.Count == 0 && baseRelationship != null ? baseRelationship.DomainRoles : roles.AsReadOnly());
			}
		}
	}

	public class DomainRoleInfo
	{
		internal readonly DomainRoleOrder order;

		internal DomainRoleInfo(DomainRelationshipInfo relationship, DomainRolePlayerInfo player, DomainClassInfo rolePlayer)
		{
			DomainRelationship = relationship;
			Id = player.DomainRoleId;
			Name = player.PropertyName;
			RolePlayer = rolePlayer;
			DomainRoleAttribute attribute = (DomainRoleAttribute)relationship.ImplementationClass.GetProperty(player.PropertyName)
				.GetCustomAttributes(typeof(DomainRoleAttribute), true).First();
			order = attribute.Order;
			PropertyName = attribute.PropertyName;
			Multiplicity = attribute.Multiplicity;
			PropagatesDelete = attribute.PropagatesDelete;
			PropagatesCopy = attribute.PropagatesCopy;
		}

		public Guid Id { get; private set; }
		public string Name { get; private set; }
		public string PropertyName { get; private set; }
		public DomainRelationshipInfo DomainRelationship { get; private set; }
		public DomainClassInfo RolePlayer { get; private set; }
		public Multiplicity Multiplicity { get; private set; }
		public bool PropagatesDelete { get; private set; }
		public PropagatesCopyOption PropagatesCopy { get; private set; }
		public bool IsSource { get { return order == DomainRoleOrder.Source; } }
		public bool IsOne { get { return Multiplicity == Multiplicity.One || Multiplicity == Multiplicity.ZeroOne; } }

		public DomainRoleInfo OppositeDomainRole
		{
			get { return DomainRelationship.DomainRoles.First(r => r.Id != Id); }
		}

		// Creates a link of this relationship with player in this role and opposite in the other.
		internal ElementLink CreateLink(ModelElement player, ModelElement opposite)
		{
			RoleAssignment[] assignments = DomainRelationship.DomainRoles
				.Select(r => new RoleAssignment(r.Id, r.Id == Id ? player : opposite)).ToArray();
			return player.Partition.ElementFactory.CreateElementLink(DomainRelationship, assignments);
		}

		private static DomainRoleInfo Role(ModelElement element, Guid roleId)
		{
			return element.Store.DomainDataDirectory.GetDomainRole(roleId);
		}

		public static ModelElement GetRolePlayer(ElementLink link, Guid domainRoleId)
		{
			if (link == null)
				throw new ArgumentNullException("link");
			return link.GetPlayer(domainRoleId);
		}

		public static void SetRolePlayer(ElementLink link, Guid domainRoleId, ModelElement rolePlayer)
		{
			if (link == null)
				throw new ArgumentNullException("link");
			link.SetPlayer(domainRoleId, rolePlayer);
		}

		/// <summary>
		/// Leaves the role empty until the moniker resolver finds the element the moniker names.
		/// </summary>
		public static void SetRolePlayerMoniker(ElementLink link, Guid domainRoleId, Moniker moniker)
		{
			if (link == null)
				throw new ArgumentNullException("link");
			if (moniker == null)
				throw new ArgumentNullException("moniker");
			link.SetPlayer(domainRoleId, null);
			moniker.Link = link;
			moniker.DomainRoleId = domainRoleId;
			link.Store.PendingMonikers.Add(moniker);
		}

		/// <summary>
		/// The element opposite to element in the first link where element plays the role.
		/// </summary>
		public static ModelElement GetLinkedElement(ModelElement element, Guid sourceDomainRoleId)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			DomainRoleInfo role = Role(element, sourceDomainRoleId);
			ElementLink link = element.LinksOf(sourceDomainRoleId).FirstOrDefault();
			return link == null ? null : link.GetPlayer(role.OppositeDomainRole.Id);
		}

		/// <summary>
		/// Replaces the links where element plays the role by one link to newValue (none if null).
		/// </summary>
		public static void SetLinkedElement(ModelElement element, Guid sourceDomainRoleId, ModelElement newValue)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			if (GetLinkedElement(element, sourceDomainRoleId) == newValue && newValue != null)
				return;
			foreach (ElementLink link in element.LinksOf(sourceDomainRoleId).ToList())
				link.Delete();
			if (newValue != null)
				Role(element, sourceDomainRoleId).CreateLink(element, newValue);
		}

		public static ReadOnlyCollection<T> GetElementLinks<T>(ModelElement element, Guid domainRoleId) where T : ElementLink
		{
			if (element == null)
				throw new ArgumentNullException("element");
			return element.LinksOf(domainRoleId).OfType<T>().ToList().AsReadOnly();
		}
	}

	public class DomainPropertyInfo
	{
		private readonly DomainPropertyValueHandler handler;

		internal DomainPropertyInfo(DomainClassInfo owner, DomainMemberInfo member)
		{
			DomainClass = owner;
			Id = member.DomainPropertyId;
			Name = member.PropertyName;
			PropertyInfo = owner.ImplementationClass.GetProperty(member.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			FieldInfo instance = member.PropertyHandlerType.GetField("Instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			handler = (DomainPropertyValueHandler)instance.GetValue(null);
		}

		public Guid Id { get; private set; }
		public string Name { get; private set; }
		public DomainClassInfo DomainClass { get; private set; }
		public PropertyInfo PropertyInfo { get; private set; }
		public Type PropertyType { get { return handler.ValueType; } }

		public object GetValue(ModelElement element)
		{
			return handler.GetValueAsObject(element);
		}

		public void SetValue(ModelElement element, object value)
		{
			handler.SetValueAsObject(element, value);
		}
	}

	public sealed class DomainMemberInfo
	{
		public DomainMemberInfo(Type implementationClass, string propertyName, Guid domainPropertyId, Type propertyHandlerType)
		{
			ImplementationClass = implementationClass;
			PropertyName = propertyName;
			DomainPropertyId = domainPropertyId;
			PropertyHandlerType = propertyHandlerType;
		}

		public Type ImplementationClass { get; private set; }
		public string PropertyName { get; private set; }
		public Guid DomainPropertyId { get; private set; }
		public Type PropertyHandlerType { get; private set; }
	}

	public sealed class DomainRolePlayerInfo
	{
		public DomainRolePlayerInfo(Type implementationClass, string propertyName, Guid domainRoleId)
		{
			ImplementationClass = implementationClass;
			PropertyName = propertyName;
			DomainRoleId = domainRoleId;
		}

		public Type ImplementationClass { get; private set; }
		public string PropertyName { get; private set; }
		public Guid DomainRoleId { get; private set; }
	}

	public abstract class DomainPropertyValueHandler
	{
		public abstract Guid DomainPropertyId { get; }
		internal abstract Type ValueType { get; }
		internal abstract object GetValueAsObject(ModelElement element);
		internal abstract void SetValueAsObject(ModelElement element, object value);
	}

	/// <summary>
	/// Reads and writes one domain property; ValueChanging and ValueChanged bracket each write.
	/// </summary>
	public abstract class DomainPropertyValueHandler<TElement, TValue> : DomainPropertyValueHandler where TElement : ModelElement
	{
		public abstract TValue GetValue(TElement element);
		public abstract void SetValue(TElement element, TValue newValue);

		/// <summary>
		/// These hooks are empty in this stub, so a write only stores the value. In the DSL
		/// runtime, the base hooks take part in recording the change in the store's transaction and
		/// raising its property-change events.
		/// </summary>
		protected virtual void ValueChanging(TElement element, TValue oldValue, TValue newValue) { }
		protected virtual void ValueChanged(TElement element, TValue oldValue, TValue newValue) { }

		internal override Type ValueType { get { return typeof(TValue); } }
		internal override object GetValueAsObject(ModelElement element) { return GetValue((TElement)element); }
		internal override void SetValueAsObject(ModelElement element, object value) { SetValue((TElement)element, (TValue)value); }
	}

	/// <summary>
	/// A property computed on each read; it cannot be set.
	/// </summary>
	public abstract class CalculatedPropertyValueHandler<TElement, TValue> : DomainPropertyValueHandler<TElement, TValue> where TElement : ModelElement
	{
		public override void SetValue(TElement element, TValue newValue)
		{
			throw new InvalidOperationException("A calculated property cannot be set.");
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class DomainObjectIdAttribute : Attribute
	{
		public DomainObjectIdAttribute(string id)
		{
			Id = new Guid(id);
		}

		public Guid Id { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class DependsOnDomainModelAttribute : Attribute
	{
		public DependsOnDomainModelAttribute(Type extendedDomainModelType)
		{
			ExtendedDomainModelType = extendedDomainModelType;
		}

		public Type ExtendedDomainModelType { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DomainModelOwnerAttribute : Attribute
	{
		public DomainModelOwnerAttribute(Type domainModelType)
		{
			DomainModelType = domainModelType;
		}

		public Type DomainModelType { get; private set; }
	}

	public enum DomainPropertyKind { Normal, Calculated, CustomStorage }

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class DomainPropertyAttribute : Attribute
	{
		public DomainPropertyKind Kind { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DomainRelationshipAttribute : Attribute
	{
		public bool IsEmbedding { get; set; }
	}

	public enum DomainRoleOrder { Source, Target }

	public enum Multiplicity { ZeroMany, One, ZeroOne, OneMany }

	public enum PropagatesCopyOption { DoNotPropagateCopy, PropagateCopyToLinkOnly, PropagateCopyToLinkAndOppositeRolePlayer }

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class DomainRoleAttribute : Attribute
	{
		public DomainRoleAttribute(DomainRoleOrder order)
		{
			Order = order;
		}

		public DomainRoleOrder Order { get; private set; }
		public string PropertyName { get; set; }
		public string PropertyDisplayNameKey { get; set; }
		public bool PropagatesDelete { get; set; }
		public PropagatesCopyOption PropagatesCopy { get; set; }
		public Multiplicity Multiplicity { get; set; }
	}
}
