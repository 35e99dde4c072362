#pragma warning disable 1591

using Microsoft.VisualStudio.Modeling;

namespace Pelredex.TorlaVo
{
	#region TorlaVoDomainModel domain-specific model

	/// <summary>
	/// TorlaVoDomainModel domain-specific model
	/// </summary>
    [Microsoft.VisualStudio.Modeling.DependsOnDomainModel(typeof(global::Microsoft.VisualStudio.Modeling.Diagrams.CoreDesignSurfaceDomainModel))]
	[Microsoft.VisualStudio.Modeling.DomainObjectId("7e9e679b-52a3-4d32-b5c7-30d83caa5d7a")]
	[Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.TorlaVoDomainModel.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.TorlaVoDomainModel.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[System.CLSCompliant(true)]
	[Microsoft.VisualStudio.Modeling.DependsOnDomainModel(typeof(global::Microsoft.VisualStudio.Modeling.CoreDomainModel))]
	public class TorlaVoDomainModel : DomainModel
	{
		#region Constructor, domain model Id

		/// <summary>
		/// TorlaVoDomainModel domain model Id.
		/// </summary>
		public static readonly System.Guid DomainModelId = new System.Guid(0x7e9e679b, 0x52a3, 0x4d32, 0xb5, 0xc7, 0x30, 0xd8, 0x3c, 0xaa, 0x5d, 0x7a);
		/// <summary>
		/// Hands the store this model is being constructed against to the shared
		/// TorlaVoSerializationHelper; the constructor is its only caller here, so the setup runs
		/// once per model instance.
		/// </summary>
		private void InitializeSerialization(global::Microsoft.VisualStudio.Modeling.Store store)
		{
			TorlaVoSerializationHelper.Instance.InitializeSerialization(store);
		}

		/// <summary>
		/// TorlaVoDomainModel Constructor.
		/// </summary>
		public TorlaVoDomainModel(global::Microsoft.VisualStudio.Modeling.Store store)
			: base(store, DomainModelId)
		{
			// Runs only after base(store, DomainModelId) has completed, so the helper receives a
			// store that this model has already been constructed against under its fixed id.
			this.InitializeSerialization(store);

		}
		#endregion
		#region Domain Model reflection code
		
		/// <summary>
		/// Gets the list of types from this domain model.
		/// </summary>
		protected sealed override System.Type[] GetGeneratedDomainModelTypes()
		{
			// The list holds the element classes, the four relationship classes (Connection,
			// CustomComponentHasPorts, ComponentModelHasCustomComponents and Generalization), and
			// the diagram, link and shape classes. It ends with the three rule classes that
			// EnableDiagramRules and DisableDiagramRules switch, so the rules are declared as part
			// of this model alongside its elements.
			System.Type[] types = new System.Type[] {
				typeof(global::Pelredex.TorlaVo.NamedElement),
				typeof(global::Pelredex.TorlaVo.ComponentModel),
				typeof(global::Pelredex.TorlaVo.CustomComponent),
				typeof(global::Pelredex.TorlaVo.ComponentPort),
				typeof(global::Pelredex.TorlaVo.InPort),
				typeof(global::Pelredex.TorlaVo.OutPort),
				typeof(global::Pelredex.TorlaVo.Dispatcher),
				typeof(global::Pelredex.TorlaVo.Application),
				typeof(global::Pelredex.TorlaVo.Service),
				typeof(global::Pelredex.TorlaVo.DBService),
				typeof(global::Pelredex.TorlaVo.Connection),
				typeof(global::Pelredex.TorlaVo.CustomComponentHasPorts),
				typeof(global::Pelredex.TorlaVo.ComponentModelHasCustomComponents),
				typeof(global::Pelredex.TorlaVo.Generalization),
				typeof(global::Pelredex.TorlaVo.TorlaVoDiagram),
				typeof(global::Pelredex.TorlaVo.AssociationLink),
				typeof(global::Pelredex.TorlaVo.ComponentShape),
				typeof(global::Pelredex.TorlaVo.DispatcherShape),
				typeof(global::Pelredex.TorlaVo.ServiceShape),
				typeof(global::Pelredex.TorlaVo.ApplicationShape),
				typeof(global::Pelredex.TorlaVo.DBServiceShape),
				typeof(global::Pelredex.TorlaVo.InPortShape),
				typeof(global::Pelredex.TorlaVo.OutPortShape),
				typeof(FixUpDiagram),
				typeof(DecoratorPropertyChanged),
				typeof(ConnectorRolePlayerChanged),
			};
			// A new array is built on every call, so a caller that changes the returned array does
			// not affect later callers.
			return types;
		}
		
		/// <summary>
		/// Returns generated domain properties.
		/// </summary>
		protected sealed override DomainMemberInfo[] GetGeneratedDomainProperties()
		{
			// Each entry ties an owning class to a property name, that property's static id field,
			// and the nested handler type that gets and sets its value. A name can recur on
			// different classes: InterfaceAttribute appears on OutPort, Dispatcher and DBService,
			// and Assembly on Dispatcher, Service and DBService. Each occurrence is a separate
			// property with its own id.
			DomainMemberInfo[] properties = new DomainMemberInfo[] {
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.NamedElement), "Name", global::Pelredex.TorlaVo.NamedElement.NameDomainPropertyId, typeof(global::Pelredex.TorlaVo.NamedElement.NamePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.ComponentModel), "AssemblyPath", global::Pelredex.TorlaVo.ComponentModel.AssemblyPathDomainPropertyId, typeof(global::Pelredex.TorlaVo.ComponentModel.AssemblyPathPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.ComponentModel), "ProjectPath", global::Pelredex.TorlaVo.ComponentModel.ProjectPathDomainPropertyId, typeof(global::Pelredex.TorlaVo.ComponentModel.ProjectPathPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.ComponentModel), "DataPath", global::Pelredex.TorlaVo.ComponentModel.DataPathDomainPropertyId, typeof(global::Pelredex.TorlaVo.ComponentModel.DataPathPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.CustomComponent), "ModuleAttribute", global::Pelredex.TorlaVo.CustomComponent.ModuleAttributeDomainPropertyId, typeof(global::Pelredex.TorlaVo.CustomComponent.ModuleAttributePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.InPort), "SubscribeInterface", global::Pelredex.TorlaVo.InPort.SubscribeInterfaceDomainPropertyId, typeof(global::Pelredex.TorlaVo.InPort.SubscribeInterfacePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.OutPort), "PublishInterface", global::Pelredex.TorlaVo.OutPort.PublishInterfaceDomainPropertyId, typeof(global::Pelredex.TorlaVo.OutPort.PublishInterfacePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.OutPort), "InterfaceAttribute", global::Pelredex.TorlaVo.OutPort.InterfaceAttributeDomainPropertyId, typeof(global::Pelredex.TorlaVo.OutPort.InterfaceAttributePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.OutPort), "ApiRestrictions", global::Pelredex.TorlaVo.OutPort.ApiRestrictionsDomainPropertyId, typeof(global::Pelredex.TorlaVo.OutPort.ApiRestrictionsPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Dispatcher), "InterfaceAttribute", global::Pelredex.TorlaVo.Dispatcher.InterfaceAttributeDomainPropertyId, typeof(global::Pelredex.TorlaVo.Dispatcher.InterfaceAttributePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Dispatcher), "Assembly", global::Pelredex.TorlaVo.Dispatcher.AssemblyDomainPropertyId, typeof(global::Pelredex.TorlaVo.Dispatcher.AssemblyPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Application), "ProjectPath", global::Pelredex.TorlaVo.Application.ProjectPathDomainPropertyId, typeof(global::Pelredex.TorlaVo.Application.ProjectPathPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Application), "UseAppTemplate", global::Pelredex.TorlaVo.Application.UseAppTemplateDomainPropertyId, typeof(global::Pelredex.TorlaVo.Application.UseAppTemplatePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Application), "Description", global::Pelredex.TorlaVo.Application.DescriptionDomainPropertyId, typeof(global::Pelredex.TorlaVo.Application.DescriptionPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Application), "Chanel", global::Pelredex.TorlaVo.Application.ChanelDomainPropertyId, typeof(global::Pelredex.TorlaVo.Application.ChanelPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Service), "MessageType", global::Pelredex.TorlaVo.Service.MessageTypeDomainPropertyId, typeof(global::Pelredex.TorlaVo.Service.MessageTypePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Service), "IsApiOnly", global::Pelredex.TorlaVo.Service.IsApiOnlyDomainPropertyId, typeof(global::Pelredex.TorlaVo.Service.IsApiOnlyPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Service), "ApiName", global::Pelredex.TorlaVo.Service.ApiNameDomainPropertyId, typeof(global::Pelredex.TorlaVo.Service.ApiNamePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Service), "Assembly", global::Pelredex.TorlaVo.Service.AssemblyDomainPropertyId, typeof(global::Pelredex.TorlaVo.Service.AssemblyPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Service), "Description", global::Pelredex.TorlaVo.Service.DescriptionDomainPropertyId, typeof(global::Pelredex.TorlaVo.Service.DescriptionPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.DBService), "InterfaceAttribute", global::Pelredex.TorlaVo.DBService.InterfaceAttributeDomainPropertyId, typeof(global::Pelredex.TorlaVo.DBService.InterfaceAttributePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.DBService), "Assembly", global::Pelredex.TorlaVo.DBService.AssemblyDomainPropertyId, typeof(global::Pelredex.TorlaVo.DBService.AssemblyPropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Connection), "SourceRoleName", global::Pelredex.TorlaVo.Connection.SourceRoleNameDomainPropertyId, typeof(global::Pelredex.TorlaVo.Connection.SourceRoleNamePropertyHandler)),
				new DomainMemberInfo(typeof(global::Pelredex.TorlaVo.Connection), "TargetRoleName", global::Pelredex.TorlaVo.Connection.TargetRoleNameDomainPropertyId, typeof(global::Pelredex.TorlaVo.Connection.TargetRoleNamePropertyHandler)),			};
			// Twenty-four entries are returned, covering properties on nine classes;
			// NamedElement's Name is the only entry for that class.
			return properties;
		}
		
		/// <summary>
		/// Returns generated domain roles.
		/// </summary>
		protected sealed override DomainRolePlayerInfo[] GetGeneratedDomainRoles()
		{
			// There are two entries per relationship, one for each end, which gives eight for the
			// four relationship classes. Each name string is paired with that role's static id.
			// Connection's ends are Source and Target, and Generalization's ends are Superclass
			// and Subclass.
			DomainRolePlayerInfo[] roles = new DomainRolePlayerInfo[] {
				new DomainRolePlayerInfo(typeof(global::Pelredex.TorlaVo.Connection), "Source", global::Pelredex.TorlaVo.Connection.SourceDomainRoleId),
				new DomainRolePlayerInfo(typeof(global::Pelredex.TorlaVo.Connection), "Target", global::Pelredex.TorlaVo.Connection.TargetDomainRoleId),
				new DomainRolePlayerInfo(typeof(global::Pelredex.TorlaVo.CustomComponentHasPorts), "CustomComponent", global::Pelredex.TorlaVo.CustomComponentHasPorts.CustomComponentDomainRoleId),
				new DomainRolePlayerInfo(typeof(global::Pelredex.TorlaVo.CustomComponentHasPorts), "Port", global::Pelredex.TorlaVo.CustomComponentHasPorts.PortDomainRoleId),
				new DomainRolePlayerInfo(typeof(global::Pelredex.TorlaVo.ComponentModelHasCustomComponents), "ComponentModel", global::Pelredex.TorlaVo.ComponentModelHasCustomComponents.ComponentModelDomainRoleId),
				new DomainRolePlayerInfo(typeof(global::Pelredex.TorlaVo.ComponentModelHasCustomComponents), "CustomComponent", global::Pelredex.TorlaVo.ComponentModelHasCustomComponents.CustomComponentDomainRoleId),
				new DomainRolePlayerInfo(typeof(global::Pelredex.TorlaVo.Generalization), "Superclass", global::Pelredex.TorlaVo.Generalization.SuperclassDomainRoleId),
				new DomainRolePlayerInfo(typeof(global::Pelredex.TorlaVo.Generalization), "Subclass", global::Pelredex.TorlaVo.Generalization.SubclassDomainRoleId),			};
			// As with the other reflection methods, the array is created again on every call.
			return roles;
		}
		#endregion

		#region Factory methods
		/// <summary>
		/// Creates an element of specified type
		/// </summary>
		/// <param name="partition">Partition where element should be created.</param>
		/// <param name="elementType">Element type which belongs to this domain model.</param>
		/// <param name="propertyAssignments">A list of properties to set on the newly created element. These do not include the element's ID,
		/// which is automatically created, nor do they include properties that have default values.</param>
		/// <returns>Created element.</returns>
		public sealed override ModelElement CreateElement(Partition partition, System.Type elementType, PropertyAssignment[] propertyAssignments)
		{
			// A null type is rejected here, before the map is touched; a non-null type that is not
			// in the map is rejected further down with an ArgumentException.
			if (elementType == null)
				throw new System.ArgumentNullException("elementType");

			// The map is static and filled on first use, so every instance of this model shares
			// one type-to-index table for the rest of the process.
			if (createElementMap == null)
			{
				// Seventeen entries are added, with indexes 0 to 16; the 19 passed to the
				// constructor is only the initial capacity.
				createElementMap = new System.Collections.Generic.Dictionary<System.Type, int>(19);
				// Only classes with a constructor case below are keys. NamedElement,
				// ComponentPort, the relationship classes and the rule classes are absent, so
				// asking for any of them raises the ArgumentException below.
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.ComponentModel), 0);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.CustomComponent), 1);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.InPort), 2);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.OutPort), 3);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.Dispatcher), 4);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.Application), 5);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.Service), 6);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.DBService), 7);
				// From index 8 on, the diagram and presentation classes are built through the same
				// path as model elements.
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.TorlaVoDiagram), 8);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.AssociationLink), 9);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.ComponentShape), 10);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.DispatcherShape), 11);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.ServiceShape), 12);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.ApplicationShape), 13);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.DBServiceShape), 14);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.InPortShape), 15);
				createElementMap.Add(typeof(global::Pelredex.TorlaVo.OutPortShape), 16);
			}
			
			int index;
			// A single lookup gives the index that selects the case. For example, typeof(InPort)
			// yields 2, which reaches new InPort(partition, propertyAssignments).
			if (!createElementMap.TryGetValue(elementType, out index))
			{
				// The text comes from the UnrecognizedElementType resource, formatted in the
				// current culture with the requested type's short name.
				string message = string.Format(
					System.Globalization.CultureInfo.CurrentCulture, SingletonResourceManager.GetString("UnrecognizedElementType"), elementType.Name);
				throw new System.ArgumentException(message, "elementType");
			}

			// Each index in the map must match a case label here, so adding a class means changing
			// the map and the switch together.
			switch (index)
			{
				case 0:
					return new global::Pelredex.TorlaVo.ComponentModel(partition, propertyAssignments);
				case 1:
					return new global::Pelredex.TorlaVo.CustomComponent(partition, propertyAssignments);
				case 2:
					return new global::Pelredex.TorlaVo.InPort(partition, propertyAssignments);
				case 3:
					return new global::Pelredex.TorlaVo.OutPort(partition, propertyAssignments);
				case 4:
					return new global::Pelredex.TorlaVo.Dispatcher(partition, propertyAssignments);
				case 5:
					return new global::Pelredex.TorlaVo.Application(partition, propertyAssignments);
				case 6:
					return new global::Pelredex.TorlaVo.Service(partition, propertyAssignments);
				case 7:
					return new global::Pelredex.TorlaVo.DBService(partition, propertyAssignments);
				case 8:
					return new global::Pelredex.TorlaVo.TorlaVoDiagram(partition, propertyAssignments);
				case 9:
					return new global::Pelredex.TorlaVo.AssociationLink(partition, propertyAssignments);
				case 10:
					return new global::Pelredex.TorlaVo.ComponentShape(partition, propertyAssignments);
				case 11:
					return new global::Pelredex.TorlaVo.DispatcherShape(partition, propertyAssignments);
				case 12:
					return new global::Pelredex.TorlaVo.ServiceShape(partition, propertyAssignments);
				case 13:
					return new global::Pelredex.TorlaVo.ApplicationShape(partition, propertyAssignments);
				case 14:
					return new global::Pelredex.TorlaVo.DBServiceShape(partition, propertyAssignments);
				case 15:
					return new global::Pelredex.TorlaVo.InPortShape(partition, propertyAssignments);
				case 16:
					return new global::Pelredex.TorlaVo.OutPortShape(partition, propertyAssignments);
			}
			// This is reached only by an index that has no case; with the map as built, every
			// index from 0 to 16 has one.
			return null;
		}
		/// <summary>
		/// This field is null until the first CreateElement call, after which all model instances
		/// share it.
		/// </summary>
		private static System.Collections.Generic.Dictionary<System.Type, int> createElementMap;

		/// <summary>
		/// Creates an element link of specified type.
		/// </summary>
		/// <param name="partition">Partition where element should be created.</param>
		/// <param name="elementLinkType">Element link type which belongs to this domain model.</param>
		/// <param name="roleAssignments">List of relationship role to be assigned to the new link.</param>
		/// <param name="propertyAssignments">A list of properties to set on the newly created element. These do not include the element's ID,
		/// which is automatically created, nor do they include properties that have default values.</param>
		/// <returns>Created element.</returns>
		public sealed override ElementLink CreateElementLink(Partition partition, System.Type elementLinkType, RoleAssignment[] roleAssignments, PropertyAssignment[] propertyAssignments)
		{
			// The link type and the role assignments are both checked for null. The
			// propertyAssignments argument is not checked and goes to the link constructor
			// unchanged.
			if (elementLinkType == null)
				throw new System.ArgumentNullException("elementLinkType");

			if (roleAssignments == null)
				throw new System.ArgumentNullException("roleAssignments");
			// Only the four relationship classes become keys. An element class such as InPort
			// passed here fails the lookup and throws, just as a relationship class passed to
			// CreateElement does.
			if (createElementLinkMap == null)
			{
				createElementLinkMap = new System.Collections.Generic.Dictionary<System.Type, int>(4);
				createElementLinkMap.Add(typeof(global::Pelredex.TorlaVo.Connection), 0);
				createElementLinkMap.Add(typeof(global::Pelredex.TorlaVo.CustomComponentHasPorts), 1);
				createElementLinkMap.Add(typeof(global::Pelredex.TorlaVo.ComponentModelHasCustomComponents), 2);
				createElementLinkMap.Add(typeof(global::Pelredex.TorlaVo.Generalization), 3);
			}
			
			int index;
			// For example, typeof(Generalization) yields 3, and case 3 builds the link from the
			// given partition, role assignments and property assignments.
			if (!createElementLinkMap.TryGetValue(elementLinkType, out index))
			{
				// This uses the UnrecognizedElementLinkType resource, so a bad link type gets a
				// different message from a bad element type.
				string message = string.Format(
					System.Globalization.CultureInfo.CurrentCulture, SingletonResourceManager.GetString("UnrecognizedElementLinkType"), elementLinkType.Name);
				throw new System.ArgumentException(message, "elementLinkType");
			}

			switch (index)
			{
				case 0:
					return new global::Pelredex.TorlaVo.Connection(partition, roleAssignments, propertyAssignments);
				case 1:
					return new global::Pelredex.TorlaVo.CustomComponentHasPorts(partition, roleAssignments, propertyAssignments);
				case 2:
					return new global::Pelredex.TorlaVo.ComponentModelHasCustomComponents(partition, roleAssignments, propertyAssignments);
				case 3:
					return new global::Pelredex.TorlaVo.Generalization(partition, roleAssignments, propertyAssignments);
			}
			// As in CreateElement, null comes back only for an index that has no case; all four
			// indexes have one.
			return null;
		}
		/// <summary>
		/// This table is separate from createElementMap, so element types and link types are
		/// resolved against different tables.
		/// </summary>
		private static System.Collections.Generic.Dictionary<System.Type, int> createElementLinkMap;
		#endregion

	
		#region Domain Model resource accessor

		/// <summary>
		/// Gets the ResourceManager for the TorlaVoDomainModel domain model.
		/// </summary>
		public override System.Resources.ResourceManager ResourceManager
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// The instance property returns the same cached object as the static one, so
				// resource text read through either path comes from one manager.
				return SingletonResourceManager;
			}
		}

		/// <summary>
		/// Returns a ResourceManager for this domain model.
		/// </summary>
		public static System.Resources.ResourceManager SingletonResourceManager
		{
			// DebuggerStepThrough makes the debugger step over this small getter instead of
			// stopping inside it.
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// The manager is created on first access, and every later call reuses it.
				if (resourceManager == null)
				{
					// The base name matches the resource name given to the DisplayNameResource and
					// DescriptionResource attributes on the class. Lookups go to the assembly that
					// contains TorlaVoDomainModel.
					resourceManager = new System.Resources.ResourceManager(ResourceBaseName, typeof(TorlaVoDomainModel).Assembly);
				}
				return resourceManager;
			}
		}
		/// <summary>
		/// Contains the domain model's ResourceManager.
		/// </summary>
		private static System.Resources.ResourceManager resourceManager;

		/// <summary>
		/// Resource base name used by this domain model
		/// </summary>
		public const string ResourceBaseName = "Pelredex.TorlaVo.GeneratedCode.DomainModelResx";
		#endregion

		#region Copy/Remove closures
		/// <summary>
		/// Returns the copy closure filter, chaining this model's copy closure with the core and design surface copy closures.
		/// </summary>
		private static global::Microsoft.VisualStudio.Modeling.IElementVisitorFilter CopyClosure
		{
			get
			{
				// The chain is built on first request and cached in a static field, so every model
				// instance shares one copy chain.
				if (copyClosure == null)
				{
					// The chaining filter combines several closure filters into one
					// IElementVisitorFilter that the store can use for a copy.
					global::Microsoft.VisualStudio.Modeling.ChainingElementVisitorFilter filter = new global::Microsoft.VisualStudio.Modeling.ChainingElementVisitorFilter();
					// This model's own closure goes in ahead of the core and design surface
					// closures, which are the same two models named in the DependsOnDomainModel
					// attributes.
					filter.AddFilter(new TorlaVoCopyClosure());
					filter.AddFilter(new global::Microsoft.VisualStudio.Modeling.CoreCopyClosure());
					filter.AddFilter(new global::Microsoft.VisualStudio.Modeling.Diagrams.CoreDesignSurfaceCopyClosure());
					// The field is set only after all three filters have been added, so once
					// copyClosure is non-null it holds the whole chain.
					copyClosure = filter;
				}
				return copyClosure;
			}
		}
		/// <summary>
		/// Contains the copy closure filter.
		/// </summary>
		private static global::Microsoft.VisualStudio.Modeling.IElementVisitorFilter copyClosure;

		/// <summary>
		/// Returns the delete closure filter, chaining this model's delete closure with the core and design surface delete closures.
		/// </summary>
		private static global::Microsoft.VisualStudio.Modeling.IElementVisitorFilter DeleteClosure
		{
			get
			{
				// This mirrors CopyClosure using delete filters. The cache field is named
				// removeClosure while the property is named DeleteClosure, and both refer to the
				// same cached chain.
				if (removeClosure == null)
				{
					global::Microsoft.VisualStudio.Modeling.ChainingElementVisitorFilter filter = new global::Microsoft.VisualStudio.Modeling.ChainingElementVisitorFilter();
					// This model's delete closure comes first, followed by the core delete closure
					// and the design surface delete closure.
					filter.AddFilter(new TorlaVoDeleteClosure());
					filter.AddFilter(new global::Microsoft.VisualStudio.Modeling.CoreDeleteClosure());
					filter.AddFilter(new global::Microsoft.VisualStudio.Modeling.Diagrams.CoreDesignSurfaceDeleteClosure());
					removeClosure = filter;
				}
				return removeClosure;
			}
		}
		/// <summary>
		/// Contains the remove closure filter.
		/// </summary>
		private static global::Microsoft.VisualStudio.Modeling.IElementVisitorFilter removeClosure;

		/// <summary>
		/// Returns copy and delete closure as requested.
		/// </summary>
		/// <param name="type">Closure type requested.</param>
		/// <param name="rootElements">Collection of elements to be operated on.</param>
		/// <returns>A filter representing the closure specified.</returns>
		public override global::Microsoft.VisualStudio.Modeling.IElementVisitorFilter GetClosureFilter(global::Microsoft.VisualStudio.Modeling.ClosureType type, global::System.Collections.Generic.ICollection<global::Microsoft.VisualStudio.Modeling.ModelElement> rootElements)
		{
			// Copy and delete requests are answered from the cached chains without looking at
			// rootElements. Every other closure type, together with rootElements, goes to the base
			// class.
			switch (type)
			{
				case Microsoft.VisualStudio.Modeling.ClosureType.CopyClosure:
					return CopyClosure;
				case Microsoft.VisualStudio.Modeling.ClosureType.DeleteClosure:
					return DeleteClosure;
			}
			// Here rootElements reaches the base implementation unchanged.
			return base.GetClosureFilter(type, rootElements);
		}
		#endregion
		#region Static methods to enable/disable Diagram Rules
		/// <summary>
		/// Enables the DomainModel(s) diagram fixup rules.
		/// </summary>
		public static void EnableDiagramRules(global::Microsoft.VisualStudio.Modeling.Store store)
		{
			// A null store throws before any rule is touched. The three rules are the same classes
			// listed at the end of GetGeneratedDomainModelTypes.
			if (store == null) throw new System.ArgumentNullException("store");
			global::Microsoft.VisualStudio.Modeling.RuleManager ruleManager = store.RuleManager;
			// Each rule is enabled by its type on this store's rule manager. DisableDiagramRules
			// names the same three types, so keeping the two lists identical lets every rule it
			// switches off be switched back on here.
			ruleManager.EnableRule(typeof(FixUpDiagram));
			ruleManager.EnableRule(typeof(DecoratorPropertyChanged));
			ruleManager.EnableRule(typeof(ConnectorRolePlayerChanged));
		}

		/// <summary>
		/// Disables the DomainModel(s) diagram fixup rules.
		/// </summary>
		public static void DisableDiagramRules(global::Microsoft.VisualStudio.Modeling.Store store)
		{
			// Disabling these rules lets a caller change elements in this store without the fixup,
			// decorator and connector rules reacting; EnableDiagramRules turns all three back on.
			if (store == null) throw new System.ArgumentNullException("store");
			global::Microsoft.VisualStudio.Modeling.RuleManager ruleManager = store.RuleManager;
			ruleManager.DisableRule(typeof(FixUpDiagram));
			ruleManager.DisableRule(typeof(DecoratorPropertyChanged));
			ruleManager.DisableRule(typeof(ConnectorRolePlayerChanged));
		}

		#endregion
	
	}
	#endregion
	
}
#pragma warning restore 1591
