namespace Pelredex.TorlaVo
{
	#region Imports 

	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;

	using Microsoft.VisualStudio.Modeling;
	using Microsoft.VisualStudio.Modeling.Diagrams;

	#endregion

	/// <summary>
	/// Handles serialization of DSL-specific types.
	/// </summary>
	public abstract class ComponentsSerializationBehaviorBase : DomainXmlSerializationBehavior
	{
		#region Constants

		/// <summary>
		/// Model's namespace.  This must match the Namespace defined in the XmlSchemaDefinitionAttribute defined on DomainModel
		/// </summary>
		public const string DomainModelXmlNamespace = "http://schemas.microsoft.com/dsltools/TorlaVo";

		#endregion

		#region Fields

		/// <summary>
		/// Static, so the serializer list is built once per AppDomain and shared by every instance
		/// and derived behaviour.
		/// </summary>
		private static List<DomainXmlSerializerDirectoryEntry> serializerTypes;
		private static List<DomainXmlSerializerNamespaceEntry> namespaceEntries;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ComponentsSerializationBehaviorBase class.
		/// </summary>
		protected ComponentsSerializationBehaviorBase()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets a list of serializers that can be overridden by overriders.
		/// </summary>
		/// <value>List of serializers.</value>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected virtual ReadOnlyCollection<DomainXmlSerializerDirectoryEntry> CustomSerializerTypes
		{
			[DebuggerStepThrough]
			get
			{ 
				// By default there are no extra serializers; a derived class returns its entries
				// here and they are appended after the generated ones.
				return null;
			}
		}

		/// <summary>
		/// Gets all DomainXmlSerializerTypes supported by the directory
		/// </summary>
		/// <value>List of serializers with directory keys.</value>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override ReadOnlyCollection<DomainXmlSerializerDirectoryEntry> AllSerializers
		{
			// The list is filled lazily on first read; it is not locked, so two threads reading it
			// at once can both build it.
			get
			{
				if (serializerTypes == null)
				{
					ReadOnlyCollection<DomainXmlSerializerDirectoryEntry> customSerializers = CustomSerializerTypes;
					int customSerializerCount = (customSerializers == null) ? 0 : customSerializers.Count;
					// The capacity of 23 is the count of generated entries below; keep it in step
					// when adding or removing one.
					serializerTypes = new List<DomainXmlSerializerDirectoryEntry>(23 + customSerializerCount);

					// Add default entries for generated serializers
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(NamedElement.DomainClassId, typeof(NamedElementSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(ComponentModel.DomainClassId, typeof(ComponentModelSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(CustomComponent.DomainClassId, typeof(CustomComponentSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(ComponentPort.DomainClassId, typeof(ComponentPortSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(InPort.DomainClassId, typeof(InPortSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(OutPort.DomainClassId, typeof(OutPortSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(Dispatcher.DomainClassId, typeof(DispatcherSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(Application.DomainClassId, typeof(ApplicationSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(Service.DomainClassId, typeof(ServiceSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(DBService.DomainClassId, typeof(DBServiceSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(Connection.DomainClassId, typeof(ConnectionSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(CustomComponentHasPorts.DomainClassId, typeof(CustomComponentHasPortsSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(ComponentModelHasCustomComponents.DomainClassId, typeof(ComponentModelHasCustomComponentsSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(Generalization.DomainClassId, typeof(GeneralizationSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(InPortShape.DomainClassId, typeof(InPortShapeSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(OutPortShape.DomainClassId, typeof(OutPortShapeSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(ComponentShape.DomainClassId, typeof(ComponentShapeSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(DispatcherShape.DomainClassId, typeof(DispatcherShapeSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(ServiceShape.DomainClassId, typeof(ServiceShapeSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(ApplicationShape.DomainClassId, typeof(ApplicationShapeSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(DBServiceShape.DomainClassId, typeof(DBServiceShapeSerializer)));
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(AssociationLink.DomainClassId, typeof(AssociationLinkSerializer)));
					// The diagram entry is what lets the directory hand out
					// TorlaVoDiagramSerializer for TorlaVoDiagram and its descendants without
					// their own entry.
					serializerTypes.Add(new DomainXmlSerializerDirectoryEntry(TorlaVoDiagram.DomainClassId, typeof(TorlaVoDiagramSerializer)));

					// Add in the custom ones
					if (customSerializerCount > 0)
					{
						// Custom entries come after the generated ones.
						serializerTypes.AddRange(customSerializers);
					}
				}

				// AsReadOnly gives callers a wrapper, so they cannot change the shared list.
				return serializerTypes.AsReadOnly();
			}
		}

		/// <summary>
		/// Gets all ModelNamespaceEntries supported by the directory
		/// </summary>
		/// <value>List of namespace with .NET type mappings.</value>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override ReadOnlyCollection<DomainXmlSerializerNamespaceEntry> AllNamespaces
		{
			get
			{
				if (namespaceEntries == null)
				{
					namespaceEntries = new List<DomainXmlSerializerNamespaceEntry>();
					// One namespace maps the model's XML namespace to its domain model type; it
					// must equal DomainModelXmlNamespace.
					namespaceEntries.Add(new DomainXmlSerializerNamespaceEntry(DomainModelXmlNamespace, typeof(TorlaVoDomainModel)));
				}

				return namespaceEntries.AsReadOnly();
			}
		}

		#endregion
	}

	/// <summary>
	/// Handles singleton
	/// </summary>
	public sealed class ComponentsSerializationBehavior : ComponentsSerializationBehaviorBase
	{
		#region Fields

		private static ComponentsSerializationBehavior instance;

		#endregion

		#region Properties

		/// <summary>
		/// Furnishes the singleton instance.
		/// </summary>
		/// <value>Singleton instance of this type.</value>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public static ComponentsSerializationBehavior Instance
		{
			get
			{
				// Lazy creation without a lock; concurrent first calls can create two instances,
				// which is harmless since the behaviour holds no instance state.
				if (instance == null)
					instance = new ComponentsSerializationBehavior();
				return instance;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Private constructor to follow pattern
		/// </summary>
		private ComponentsSerializationBehavior()
		{
		}

		#endregion
	}
}
