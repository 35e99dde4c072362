// Stand-in for the Visual Studio DSL runtime's store (Microsoft.VisualStudio.Modeling.Sdk:
// Store, Partition, transactions, element directory and factory, rule manager). Plain behaviour:
// one partition, elements kept in memory, rules recorded but never fired, and a rollback that only
// removes the elements created inside the transaction.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.VisualStudio.Modeling
{
	/// <summary>
	/// Disposing does nothing in this stub, so the store and its elements stay as they were,
	/// whereas the DSL runtime's Store releases its data when disposed.
	/// </summary>
	public class Store : IDisposable
	{
		private readonly List<DomainModel> domainModels = new List<DomainModel>();
		internal readonly List<Moniker> PendingMonikers = new List<Moniker>();

		public Store(params Type[] domainModelTypes) : this(null, domainModelTypes) { }

		public Store(IServiceProvider serviceProvider, params Type[] domainModelTypes)
		{
			ServiceProvider = serviceProvider;
			DomainDataDirectory = new DomainDataDirectory(this);
			DefaultPartition = new Partition(this);
			ElementDirectory = new ElementDirectory();
			ElementFactory = new ElementFactory(DefaultPartition);
			TransactionManager = new TransactionManager(this);
			RuleManager = new RuleManager();
			if (domainModelTypes != null && domainModelTypes.Length > 0)
				LoadDomainModels(domainModelTypes);
		}

		public IServiceProvider ServiceProvider { get; private set; }
		public Partition DefaultPartition { get; private set; }
		public DomainDataDirectory DomainDataDirectory { get; private set; }
		public ElementDirectory ElementDirectory { get; private set; }
		public ElementFactory ElementFactory { get; private set; }
		public TransactionManager TransactionManager { get; private set; }
		public RuleManager RuleManager { get; private set; }
		public ReadOnlyCollection<DomainModel> DomainModels { get { return domainModels.AsReadOnly(); } }

		public bool InSerializationTransaction
		{
			get { return TransactionManager.InTransaction && TransactionManager.CurrentTransaction.TopLevelTransaction.IsSerializing; }
		}

		public bool InUndoRedoOrRollback { get; internal set; }

		public Partition DefaultPartitionForClass(Guid domainClassId)
		{
			return DefaultPartition;
		}

		/// <summary>
		/// Loads each domain model after the models it depends on, builds its metadata from the
		/// generated type, property and role lists, and registers its rules.
		/// </summary>
		public void LoadDomainModels(params Type[] domainModelTypes)
		{
			foreach (Type type in domainModelTypes)
				LoadDomainModel(type);
		}

		private void LoadDomainModel(Type type)
		{
			if (domainModels.Any(m => m.GetType() == type))
				return;
			foreach (DependsOnDomainModelAttribute dependency in type.GetCustomAttributes(typeof(DependsOnDomainModelAttribute), false))
				LoadDomainModel(dependency.ExtendedDomainModelType);
			DomainModel model = (DomainModel)Activator.CreateInstance(type, this);
			domainModels.Add(model);
			DomainDataDirectory.Add(model);
			RuleManager.Add(model.GetGeneratedTypes());
		}

		public void Dispose()
		{
		}
	}

	public class Partition
	{
		internal Partition(Store store)
		{
			Store = store;
		}

		public Store Store { get; private set; }
		public DomainDataDirectory DomainDataDirectory { get { return Store.DomainDataDirectory; } }
		public ElementDirectory ElementDirectory { get { return Store.ElementDirectory; } }
		public ElementFactory ElementFactory { get { return Store.ElementFactory; } }
	}

	public class ElementDirectory
	{
		private readonly Dictionary<Guid, ModelElement> elements = new Dictionary<Guid, ModelElement>();
		private readonly List<ModelElement> order = new List<ModelElement>();

		internal void Add(ModelElement element)
		{
			if (elements.ContainsKey(element.Id))
				throw new InvalidOperationException("An element with Id " + element.Id + " already exists in the store.");
			elements.Add(element.Id, element);
			order.Add(element);
		}

		internal void Remove(ModelElement element)
		{
			elements.Remove(element.Id);
			order.Remove(element);
		}

		public ReadOnlyCollection<ModelElement> AllElements { get { return order.ToList().AsReadOnly(); } }

		public ReadOnlyCollection<T> FindElements<T>() where T : ModelElement
		{
			return order.OfType<T>().ToList().AsReadOnly();
		}

		public ReadOnlyCollection<ModelElement> FindElements(Guid domainClassId)
		{
			return order.Where(e => e.GetDomainClass().IsDerivedFrom(domainClassId)).ToList().AsReadOnly();
		}
	}

	/// <summary>
	/// Creates elements and links through the domain model that owns their class.
	/// </summary>
	public class ElementFactory
	{
		/// <summary>
		/// Key of the property assignment that gives a new element its Id.
		/// </summary>
		public static readonly Guid IdPropertyAssignment = new Guid("3a0c4a7e-7c5e-4c1d-9a54-0f1b7d8b3e01");

		private readonly Partition partition;

		internal ElementFactory(Partition partition)
		{
			this.partition = partition;
		}

		public ModelElement CreateElement(Guid domainClassId, params PropertyAssignment[] propertyAssignments)
		{
			return CreateElement(partition.DomainDataDirectory.GetDomainClass(domainClassId), propertyAssignments);
		}

		public ModelElement CreateElement(DomainClassInfo domainClass, params PropertyAssignment[] propertyAssignments)
		{
			if (domainClass == null)
				throw new ArgumentNullException("domainClass");
			return domainClass.DomainModel.Model.CreateElement(partition, domainClass.ImplementationClass, propertyAssignments);
		}

		public ElementLink CreateElementLink(DomainRelationshipInfo relationship, params RoleAssignment[] roleAssignments)
		{
			if (relationship == null)
				throw new ArgumentNullException("relationship");
			return relationship.DomainModel.Model.CreateElementLink(partition, relationship.ImplementationClass, roleAssignments, null);
		}
	}

	public class TransactionManager
	{
		private readonly Store store;
		private readonly Stack<Transaction> open = new Stack<Transaction>();

		internal TransactionManager(Store store)
		{
			this.store = store;
		}

		public Store Store { get { return store; } }
		public bool InTransaction { get { return open.Count > 0; } }
		public Transaction CurrentTransaction { get { return open.Count > 0 ? open.Peek() : null; } }

		public Transaction BeginTransaction(string name)
		{
			return BeginTransaction(name, false, null);
		}

		public Transaction BeginTransaction(string name, bool isSerializing)
		{
			return BeginTransaction(name, isSerializing, null);
		}

		public Transaction BeginTransaction(string name, bool isSerializing, TransactionContext context)
		{
			Transaction transaction = new Transaction(this, CurrentTransaction, name, isSerializing, context ?? new TransactionContext());
			open.Push(transaction);
			return transaction;
		}

		internal void End(Transaction transaction)
		{
			if (open.Count == 0 || open.Peek() != transaction)
				throw new InvalidOperationException("Transactions must end in the reverse order they began.");
			open.Pop();
		}

		internal void Created(ModelElement element)
		{
			if (open.Count > 0)
				open.Peek().created.Add(element);
		}
	}

	public class Transaction : IDisposable
	{
		private readonly TransactionManager manager;
		internal readonly List<ModelElement> created = new List<ModelElement>();

		internal Transaction(TransactionManager manager, Transaction parent, string name, bool isSerializing, TransactionContext context)
		{
			this.manager = manager;
			Parent = parent;
			Name = name;
			IsSerializing = isSerializing || (parent != null && parent.IsSerializing);
			Context = context;
			IsActive = true;
		}

		public string Name { get; private set; }
		public Transaction Parent { get; private set; }
		public bool IsActive { get; private set; }
		public bool IsSerializing { get; private set; }
		public TransactionContext Context { get; private set; }
		public Store Store { get { return manager.Store; } }
		public Transaction TopLevelTransaction { get { return Parent == null ? this : Parent.TopLevelTransaction; } }

		public void Commit()
		{
			if (!IsActive)
				throw new InvalidOperationException("The transaction is not active.");
			IsActive = false;
			manager.End(this);
			if (Parent != null)
				Parent.created.AddRange(created);
		}

		/// <summary>
		/// Removes the elements created inside this transaction. Property changes stay.
		/// </summary>
		public void Rollback()
		{
			if (!IsActive)
				return;
			IsActive = false;
			manager.End(this);
			Store.InUndoRedoOrRollback = true;
			try
			{
				for (int i = created.Count - 1; i >= 0; i--)
					if (!created[i].IsDeleted)
						created[i].Delete();
			}
			finally
			{
				Store.InUndoRedoOrRollback = false;
			}
		}

		public void Dispose()
		{
			Rollback();
		}
	}

	public class TransactionContext
	{
		private readonly Dictionary<object, object> contextInfo = new Dictionary<object, object>();

		public Dictionary<object, object> ContextInfo { get { return contextInfo; } }
	}

	/// <summary>
	/// Keeps the rule types of the loaded models and whether each is enabled. Rules are not fired.
	/// </summary>
	public class RuleManager
	{
		private readonly Dictionary<Type, bool> rules = new Dictionary<Type, bool>();

		internal void Add(IEnumerable<Type> types)
		{
			foreach (Type type in types.Where(t => typeof(Rule).IsAssignableFrom(t)))
			{
				bool disabled = type.GetCustomAttributes(typeof(RuleOnAttribute), true).Cast<RuleOnAttribute>().Any(a => a.InitiallyDisabled);
				rules[type] = !disabled;
			}
		}

		public void EnableRule(Type ruleType)
		{
			SetEnabled(ruleType, true);
		}

		public void DisableRule(Type ruleType)
		{
			SetEnabled(ruleType, false);
		}

		private void SetEnabled(Type ruleType, bool enabled)
		{
			if (!rules.ContainsKey(ruleType))
				throw new ArgumentException("Rule " + ruleType.Name + " is not registered by a loaded domain model.", "ruleType");
			rules[ruleType] = enabled;
		}
	}
}
