namespace Pelredex.TorlaVo
{
	#region OutPort class

	/// <summary>
	/// OutPort domain class.
	/// </summary>
	/// <remarks>
	/// AssimilationPolicy: 
	/// OutPorts can be re-assigned to another Publisher
	/// </remarks>
	[Microsoft.VisualStudio.Modeling.DomainObjectId("05b946ab-d235-4b38-b48f-6c1a8d8284c4")]
	[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.OutPort.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.OutPort.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[System.CLSCompliant(true)]
	[Microsoft.VisualStudio.Modeling.DomainModelOwner(typeof(TorlaVoDomainModel))]
	public class OutPort : ComponentPort
	{
		/// <summary>
		/// OutPort domain class Id.
		/// </summary>
		public static readonly System.Guid DomainClassId = new System.Guid(0x05b946ab,0xd235,0x4b38,0xb4,0x8f,0x6c,0x1a,0x8d,0x82,0x84,0xc4);

		#region Constructor

		/// <summary>
		/// OutPort domain class constructor. (For instance creation, please use Store.ElementFactory instead.)
		/// </summary>
		/// <param name="store">Store where the element is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the element is created.</param>
		public OutPort(Microsoft.VisualStudio.Modeling.Store store, params Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store == null) ? null : store.DefaultPartitionForClass(DomainClassId), propertyAssignments)
		{
		}

		/// <summary>
		/// OutPort domain class constructor. (For instance creation, please use Partition.ElementFactory instead.)
		/// </summary>
		/// <param name="partition">Partition where the element is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the element is created.</param>
		public OutPort(Microsoft.VisualStudio.Modeling.Partition partition, params Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}

		#endregion

		#region Local domain property handlers

		/// <summary>
		/// This handler has no setter. PublishInterface is calculated from Name on every read, so
		/// any value it shows cannot be assigned directly.
		/// </summary>
		internal sealed class PublishInterfacePropertyHandler : Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<OutPort, string>
		{
			#region Constructor, domain property id

			// Constructor is private to prevent multiple instantiation of singleton
			private PublishInterfacePropertyHandler() {}

			/// <summary>
			/// This property handler's domain property id.
			/// </summary>
			public sealed override System.Guid DomainPropertyId
			{
				[System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.OutPort.PublishInterfaceDomainPropertyId;
				}
			}

			#endregion

			#region GetValue

			/// <summary>
			/// Gets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to get the property value.</param>
			public sealed override string GetValue(OutPort element)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				// Only the getter is delegated here, and a new value is computed each time it is
				// read. No change events are raised when Name changes.
				return element.GetPublishInterfaceValue(element);
			}

			#endregion

			#region Singleton Instance property

			/// <summary>
			/// Gets global singleton instance for this property handler.
			/// </summary>
			public static readonly OutPort.PublishInterfacePropertyHandler Instance = new OutPort.PublishInterfacePropertyHandler();

			#endregion
		}

		/// <summary>
		/// This handler stores OutPort.InterfaceAttribute in a per-element field. All writes pass
		/// through SetValue so that the store can track them.
		/// </summary>
		internal sealed class InterfaceAttributePropertyHandler : Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<OutPort, string>
		{
			#region Constructor, domain property id

			// Constructor is private to prevent multiple instantiation of singleton
			private InterfaceAttributePropertyHandler() {}

			/// <summary>
			/// This domain property's id.
			/// </summary>
			public sealed override System.Guid DomainPropertyId
			{
				[System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.OutPort.InterfaceAttributeDomainPropertyId;
				}
			}

			#endregion

			#region GetValue

			/// <summary>
			/// Gets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to get the property value.</param>
			/// <returns>Domain property value.</returns>
			public sealed override string GetValue(OutPort element)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				// The getter reads the field directly, so it never raises events.
				return element.interfaceAttributePropertyStorage;
			}

			#endregion

			#region SetValue

			/// <summary>
			/// Sets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to set the property value.</param>
			/// <param name="newValue">The new value for the property.</param>
			public sealed override void SetValue(OutPort element, string newValue)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				string oldValue = GetValue(element);
				// Equal strings are compared by value here, so setting the same text again raises
				// no change events and creates no undo record. Null counts as a distinct value
				// from the empty string.
				if (newValue != oldValue)
				{
					// ValueChanging must come before the field is written and ValueChanged after
					// it. This lets the store see the old value for undo, rules and events, and
					// lets a handler veto the change before anything is modified. Writing the
					// field outside this pair would skip undo and notifications.
					ValueChanging(element, oldValue, newValue);
					element.interfaceAttributePropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}

			#endregion

			#region Singleton Instance property

			/// <summary>
			/// Gets global singleton instance for this property handler.
			/// </summary>
			public static readonly OutPort.InterfaceAttributePropertyHandler Instance = new OutPort.InterfaceAttributePropertyHandler();

			#endregion
		}

		/// <summary>
		/// This handler stores the API target flags for each OutPort. The type is a flags enum, so
		/// a single value can hold several targets at once.
		/// </summary>
		internal sealed class ApiRestrictionsPropertyHandler : Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<OutPort, APITargets>
		{
			#region Constructor, domain property id

			// Constructor is private to prevent multiple instantiation of singleton
			private ApiRestrictionsPropertyHandler() {}

			/// <summary>
			/// This domain property's id.
			/// </summary>
			public sealed override System.Guid DomainPropertyId
			{
				[System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.OutPort.ApiRestrictionsDomainPropertyId;
				}
			}

			#endregion

			#region GetValue

			/// <summary>
			/// Gets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to get the property value.</param>
			/// <returns>Domain property value encapsulated in APITargets var.</returns>
			public sealed override APITargets GetValue(OutPort element)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				return element.apiRestrictionsPropertyStorage;
			}

			#endregion

			#region SetValue

			/// <summary>
			/// Sets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to set the property value.</param>
			/// <param name="newValue">The new value for the property.</param>
			public sealed override void SetValue(OutPort element, APITargets newValue)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				APITargets oldValue = GetValue(element);
				// Change events fire only when the flag combination really differs. Setting the
				// same mask again is a no-op and creates no undo record.
				if (newValue != oldValue)
				{
					// The field is written between ValueChanging and ValueChanged so that the
					// store records the old mask for undo and rules can react to the change.
					ValueChanging(element, oldValue, newValue);
					element.apiRestrictionsPropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}

			#endregion

			#region Singleton Instance property

			/// <summary>
			/// Gets global singleton instance for this property handler.
			/// </summary>
			public static readonly OutPort.ApiRestrictionsPropertyHandler Instance = new OutPort.ApiRestrictionsPropertyHandler();

			#endregion
		}

		#endregion

		#region Domain Properties

		/// <summary>
		/// ReadOnly; Calculated Property
		/// The intefrace name for this publisher.
		///
		/// Description : 
		/// </summary>
		[global::System.ComponentModel.ReadOnly(true), Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.OutPort/PublishInterface.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectId("3e8a6faf-db22-4492-b729-5509cade79a1")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.OutPort/PublishInterface.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainPropertyAttribute(Kind=Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		public string PublishInterface
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Each read recomputes the value through the singleton handler, so the result is
				// never stale after a rename.
				return global::Pelredex.TorlaVo.OutPort.PublishInterfacePropertyHandler.Instance.GetValue(this);
			}
		}

		/// <summary>
		/// OutPort.PublishInterface domain property id.
		/// </summary>
		public static readonly System.Guid PublishInterfaceDomainPropertyId = new System.Guid(0x3e8a6faf,0xdb22,0x4492,0xb7,0x29,0x55,0x09,0xca,0xde,0x79,0xa1);

		private string GetPublishInterfaceValue(OutPort element)
		{

				// The publish interface is always "I" followed by the port name. A port named
				// "Orders" publishes "IOrders", and a null or empty Name gives just "I". Nothing
				// is stored, so renaming the port changes this value right away, and a rename is
				// the only way to change it.
				return string.Format("I{0}", element.Name);

		}

		/// <summary>
		/// Attribute or Interface
		///
		/// Description : 
		/// </summary>
		[global::System.ComponentModel.DefaultValue("None"), Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.OutPort/InterfaceAttribute.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectId("1c0055fe-60e8-45f9-910a-229d0b59d40f")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.OutPort/InterfaceAttribute.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string InterfaceAttribute
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.interfaceAttributePropertyStorage;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				// Assignments go through the singleton handler and not straight to the field, so
				// that undo and change events take effect.
				global::Pelredex.TorlaVo.OutPort.InterfaceAttributePropertyHandler.Instance.SetValue(this, value);
			}
		}
		/// <summary>
		/// This initial value must match the DefaultValue("None") attribute on InterfaceAttribute.
		/// If the two differ, a new port looks modified in the property grid, and serialization
		/// that skips default values will write or drop it wrongly.
		/// </summary>
		private string interfaceAttributePropertyStorage = "None";

		/// <summary>
		/// OutPort.InterfaceAttribute domain property id.
		/// </summary>
		public static readonly System.Guid InterfaceAttributeDomainPropertyId = new System.Guid(0x1c0055fe,0x60e8,0x45f9,0x91,0x0a,0x22,0x9d,0x0b,0x59,0xd4,0x0f);

		/// <summary>
		/// API Targets
		///
		/// Description : It defines the udf restrictions for a given component.
		/// </summary>
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.OutPort/ApiRestrictions.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectId("f621177f-73d4-4bb3-b3f1-d8cf0382d035")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.OutPort/ApiRestrictions.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[global::System.ComponentModel.DefaultValue(APITargets.Service | APITargets.App)]
		public APITargets ApiRestrictions
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.apiRestrictionsPropertyStorage;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				// This setter routes through the handler so that flag changes are recorded in the
				// store transaction.
				global::Pelredex.TorlaVo.OutPort.ApiRestrictionsPropertyHandler.Instance.SetValue(this, value);
			}
		}
		/// <summary>
		/// This initial value must equal the DefaultValue(APITargets.Service | APITargets.App)
		/// attribute above. Both flags are set, so a new port starts with both targets allowed, not
		/// with a single one.
		/// </summary>
		private APITargets apiRestrictionsPropertyStorage = APITargets.Service | APITargets.App;

		/// <summary>
		/// OutPort.ApiRestrictions domain property id.
		/// </summary>
		public static readonly System.Guid ApiRestrictionsDomainPropertyId = new System.Guid(0xf621177f,0x73d4,0x4bb3,0xb3,0xf1,0xd8,0xcf,0x03,0x82,0xd0,0x35);

		#endregion

		#region Domain Roles

		/// <summary>
		/// Target
		/// DomainRole used to navigate from OutPort to an InPort (embedded as variable length collection).
		/// </summary>
		public virtual Microsoft.VisualStudio.Modeling.LinkedElementCollection<InPort> Targets
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// The port appears as the Source role of Connection links, and the collection
				// lists the InPorts at the other end of each link. Adding an InPort to this
				// collection creates a link, and removing one deletes that link.
				return base.GetRoleCollection<Microsoft.VisualStudio.Modeling.LinkedElementCollection<InPort>, InPort>(global::Pelredex.TorlaVo.Connection.SourceDomainRoleId);
			}
		}

		#endregion
	}

	#endregion

	#region Dispatcher class

	/// <summary>
	/// Dispatcher domain class.
	/// </summary>
	[global::System.ComponentModel.Design.HelpKeyword("Dispatcher")]
	[Microsoft.VisualStudio.Modeling.DomainObjectId("3b57722d-5268-4cd1-9190-65e5e57c76cc")]
	[System.CLSCompliant(true)]
	[Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Dispatcher.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Dispatcher.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.DomainModelOwner(typeof(TorlaVoDomainModel))]
	public class Dispatcher : CustomComponent
	{
		/// <summary>
		/// Dispatcher domain class Id.
		/// </summary>
		public static readonly System.Guid DomainClassId = new System.Guid(0x3b57722d,0x5268,0x4cd1,0x91,0x90,0x65,0xe5,0xe5,0x7c,0x76,0xcc);

		#region Constructor

		/// <summary>
		/// Dispatcher domain class constructor. (For instance creation, please use Store.ElementFactory instead.)
		/// </summary>
		/// <param name="store">Store where the element is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the element is created.</param>
		public Dispatcher(Microsoft.VisualStudio.Modeling.Store store, params Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store == null) ? null : store.DefaultPartitionForClass(DomainClassId), propertyAssignments)
		{
		}

		/// <summary>
		/// Dispatcher domain class constructor. (For instance creation, please use Partition.ElementFactory instead.)
		/// </summary>
		/// <param name="partition">Partition where the element is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the element is created.</param>
		public Dispatcher(Microsoft.VisualStudio.Modeling.Partition partition, params Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}

		#endregion

		#region Local domain property handlers

		/// <summary>
		/// This handler keeps Dispatcher's own InterfaceAttribute. It is separate from OutPort's
		/// handler, which has a different default.
		/// </summary>
		internal sealed class InterfaceAttributePropertyHandler : Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<Dispatcher, string>
		{
			#region Constructor, domain property id

			// Constructor is private to prevent multiple instantiation of singleton
			private InterfaceAttributePropertyHandler() {}

			/// <summary>
			/// This domain property's id.
			/// </summary>
			public sealed override System.Guid DomainPropertyId
			{
				[System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Dispatcher.InterfaceAttributeDomainPropertyId;
				}
			}

			#endregion

			#region GetValue

			/// <summary>
			/// Gets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to get the property value.</param>
			/// <returns>Domain property value.</returns>
			public sealed override string GetValue(Dispatcher element)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				return element.interfaceAttributePropertyStorage;
			}

			#endregion

			#region SetValue

			/// <summary>
			/// Sets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to set the property value.</param>
			/// <param name="newValue">The new value for the property.</param>
			public sealed override void SetValue(Dispatcher element, string newValue)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				string oldValue = GetValue(element);
				// The same-value check keeps a repeated assignment from adding undo records or
				// firing rules.
				if (newValue != oldValue)
				{
					// The write is wrapped in ValueChanging and ValueChanged so the store tracks
					// the Dispatcher's attribute for undo and rules.
					ValueChanging(element, oldValue, newValue);
					element.interfaceAttributePropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}

			#endregion

			#region Singleton Instance property

			/// <summary>
			/// Gets global singleton instance for this property handler.
			/// </summary>
			public static readonly Dispatcher.InterfaceAttributePropertyHandler Instance = new Dispatcher.InterfaceAttributePropertyHandler();

			#endregion
		}

		/// <summary>
		/// Assembly is a calculated property with no setter, so it always reports the fixed value
		/// from GetAssemblyValue.
		/// </summary>
		internal sealed class AssemblyPropertyHandler : Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<Dispatcher, string>
		{
			#region Constructor, domain property id

			// Constructor is private to prevent multiple instantiation of singleton
			private AssemblyPropertyHandler() {}

			/// <summary>
			/// This property handler's domain property id.
			/// </summary>
			public sealed override System.Guid DomainPropertyId
			{
				[System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Dispatcher.AssemblyDomainPropertyId;
				}
			}

			#endregion

			#region GetValue

			/// <summary>
			/// Gets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to get the property value.</param>
			public sealed override string GetValue(Dispatcher element)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				return element.GetAssemblyValue(element);
			}

			#endregion

			#region Singleton Instance property

			/// <summary>
			/// Gets global singleton instance for this property handler.
			/// </summary>
			public static readonly Dispatcher.AssemblyPropertyHandler Instance = new Dispatcher.AssemblyPropertyHandler();

			#endregion
		}

		#endregion

		#region Domain Properties

		/// <summary>
		/// Attribute or Interface
		///
		/// Description : 
		/// </summary>
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Dispatcher/InterfaceAttribute.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Dispatcher/InterfaceAttribute.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectId("3de346ac-efb3-4976-8efd-8ffb3d33346b")]
		public string InterfaceAttribute
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.interfaceAttributePropertyStorage;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				// Writes go through the Dispatcher's own handler, not OutPort's handler of the
				// same name.
				global::Pelredex.TorlaVo.Dispatcher.InterfaceAttributePropertyHandler.Instance.SetValue(this, value);
			}
		}
		/// <summary>
		/// The Dispatcher starts with an empty InterfaceAttribute, while OutPort starts with
		/// "None". The two properties share a name but have different defaults, so code that reads
		/// both must not assume the same "unset" value.
		/// </summary>
		private string interfaceAttributePropertyStorage = string.Empty;

		/// <summary>
		/// Dispatcher.InterfaceAttribute domain property id.
		/// </summary>
		public static readonly System.Guid InterfaceAttributeDomainPropertyId = new System.Guid(0x3de346ac,0xefb3,0x4976,0x8e,0xfd,0x8f,0xfb,0x3d,0x33,0x34,0x6b);

		/// <summary>
		/// ReadOnly; Calculated Property
		/// The name of the assembly that defines this component.
		///
		/// Description : 
		/// </summary>
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Dispatcher/Assembly.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectId("2b66c0b0-5a58-4d5b-bc13-6f900cfaa2d3")]
		[global::System.ComponentModel.DefaultValue("DispatcherService.dll"), global::System.ComponentModel.ReadOnly(true), Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Dispatcher/Assembly.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainPropertyAttribute(Kind=Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		public string Assembly
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Reading this property always returns the fixed assembly name from
				// GetAssemblyValue.
				return global::Pelredex.TorlaVo.Dispatcher.AssemblyPropertyHandler.Instance.GetValue(this);
			}
		}

		/// <summary>
		/// Dispatcher.Assembly domain property id.
		/// </summary>
		public static readonly System.Guid AssemblyDomainPropertyId = new System.Guid(0x2b66c0b0,0x5a58,0x4d5b,0xbc,0x13,0x6f,0x90,0x0c,0xfa,0xa2,0xd3);

		private string GetAssemblyValue(Dispatcher element)
		{
			// The assembly name is fixed and does not depend on the element, so every Dispatcher
			// reports the same value. The DefaultValue attribute on Assembly repeats this string,
			// and the two must be changed together or the property grid will show the value as
			// non-default.
			return "DispatcherService.dll";
		}

		#endregion

		#region Domain Roles
		#endregion
	}

	#endregion

	#region Application class

	/// <summary>
	/// Application domain class.
	/// </summary>
	[Microsoft.VisualStudio.Modeling.DomainObjectId("a0f7fa4a-1c2f-44b3-a3db-9298cd4ede52")]
	[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Application.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Application.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[System.CLSCompliant(true)]
	[global::System.ComponentModel.Design.HelpKeyword("Application component3")]
	[Microsoft.VisualStudio.Modeling.DomainModelOwner(typeof(TorlaVoDomainModel))]
	public class Application : CustomComponent
	{
		/// <summary>
		/// Application domain class Id.
		/// </summary>
		public static readonly System.Guid DomainClassId = new System.Guid(0xa0f7fa4a,0x1c2f,0x44b3,0xa3,0xdb,0x92,0x98,0xcd,0x4e,0xde,0x52);

		#region Constructor

		/// <summary>
		/// Application domain class constructor. (For instance creation, please use Store.ElementFactory instead.)
		/// </summary>
		/// <param name="store">Store where the element is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the element is created.</param>
		public Application(Microsoft.VisualStudio.Modeling.Store store, params Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store == null) ? null : store.DefaultPartitionForClass(DomainClassId), propertyAssignments)
		{
		}

		/// <summary>
		/// Application domain class constructor. (For instance creation, please use Partition.ElementFactory instead.)
		/// </summary>
		/// <param name="partition">Partition where the element is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the element is created.</param>
		public Application(Microsoft.VisualStudio.Modeling.Partition partition, params Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}

		#endregion

		#region Local domain property handlers

		/// <summary>
		/// ProjectPath has no storage of its own. It is rebuilt from the parent model's path and
		/// the element's Name every time it is read.
		/// </summary>
		internal sealed class ProjectPathPropertyHandler : Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<Application, string>
		{
			#region Constructor, domain property id

			// Constructor is private to prevent multiple instantiation of singleton
			private ProjectPathPropertyHandler() {}

			/// <summary>
			/// This property handler's domain property id.
			/// </summary>
			public sealed override System.Guid DomainPropertyId
			{
				[System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Application.ProjectPathDomainPropertyId;
				}
			}

			#endregion

			#region GetValue

			/// <summary>
			/// Gets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to get the property value.</param>
			public sealed override string GetValue(Application element)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				// This call reaches ComponentModel through GetProjectPathValue. If the element is
				// not yet attached to a model, this fails with a null reference rather than
				// returning an empty value.
				return element.GetProjectPathValue(element);
			}

			#endregion

			#region Singleton Instance property

			/// <summary>
			/// Gets global singleton instance for this property handler.
			/// </summary>
			public static readonly Application.ProjectPathPropertyHandler Instance = new Application.ProjectPathPropertyHandler();

			#endregion
		}

		/// <summary>
		/// This handler stores the selected AppTemplate for each Application, starting at
		/// AppTemplate.None.
		/// </summary>
		internal sealed class UseAppTemplatePropertyHandler : Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<Application, AppTemplate>
		{
			#region Constructor, domain property id

			// Constructor is private to prevent multiple instantiation of singleton
			private UseAppTemplatePropertyHandler() {}

			/// <summary>
			/// This domain property's id.
			/// </summary>
			public sealed override System.Guid DomainPropertyId
			{
				[System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Application.UseAppTemplateDomainPropertyId;
				}
			}

			#endregion

			#region GetValue

			/// <summary>
			/// Gets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to get the property value.</param>
			/// <returns>Domain property value encapsulated in AppTemplate var.</returns>
			public sealed override AppTemplate GetValue(Application element)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				return element.useAppTemplatePropertyStorage;
			}

			#endregion

			#region SetValue

			/// <summary>
			/// Sets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to set the property value.</param>
			/// <param name="newValue">The new value for the property.</param>
			public sealed override void SetValue(Application element, AppTemplate newValue)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				AppTemplate oldValue = GetValue(element);
				// Setting the same template again does nothing, so no events fire and no undo step
				// is created.
				if (newValue != oldValue)
				{
					// The order is ValueChanging, then the write, then ValueChanged, so undo and
					// rules see both the old and the new template.
					ValueChanging(element, oldValue, newValue);
					element.useAppTemplatePropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}

			#endregion

			#region Singleton Instance property

			/// <summary>
			/// Gets global singleton instance for this property handler.
			/// </summary>
			public static readonly Application.UseAppTemplatePropertyHandler Instance = new Application.UseAppTemplatePropertyHandler();

			#endregion
		}

		/// <summary>
		/// This handler stores the Application description. Its initial value is the empty string,
		/// not null.
		/// </summary>
		internal sealed class DescriptionPropertyHandler : Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<Application, string>
		{
			#region Constructor, domain property id

			// Constructor is private to prevent multiple instantiation of singleton
			private DescriptionPropertyHandler() {}

			/// <summary>
			/// This domain property's id.
			/// </summary>
			public sealed override System.Guid DomainPropertyId
			{
				[System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Application.DescriptionDomainPropertyId;
				}
			}

			#endregion

			#region GetValue

			/// <summary>
			/// Gets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to get the property value.</param>
			/// <returns>Domain property value.</returns>
			public sealed override string GetValue(Application element)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				return element.descriptionPropertyStorage;
			}

			#endregion

			#region SetValue

			/// <summary>
			/// Sets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to set the property value.</param>
			/// <param name="newValue">The new value for the property.</param>
			public sealed override void SetValue(Application element, string newValue)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				string oldValue = GetValue(element);
				// The comparison is ordinal, so a change in letter case counts as a change and
				// raises events.
				if (newValue != oldValue)
				{
					// The field is written between the two notifications so the store can undo the
					// description change and rules can observe it.
					ValueChanging(element, oldValue, newValue);
					element.descriptionPropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}

			#endregion

			#region Singleton Instance property

			/// <summary>
			/// Gets global singleton instance for this property handler.
			/// </summary>
			public static readonly Application.DescriptionPropertyHandler Instance = new Application.DescriptionPropertyHandler();

			#endregion
		}

		/// <summary>
		/// This handler stores the publish channel under the member name Chanel. The domain
		/// property id and the resource keys use that same spelling, so a rename has to be made in
		/// all of them together.
		/// </summary>
		internal sealed class ChanelPropertyHandler : Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<Application, string>
		{
			#region Constructor, domain property id

			// Constructor is private to prevent multiple instantiation of singleton
			private ChanelPropertyHandler() {}

			/// <summary>
			/// This domain property's id.
			/// </summary>
			public sealed override System.Guid DomainPropertyId
			{
				[System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Application.ChanelDomainPropertyId;
				}
			}

			#endregion

			#region GetValue

			/// <summary>
			/// Gets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to get the property value.</param>
			/// <returns>Domain property value.</returns>
			public sealed override string GetValue(Application element)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				return element.chanelPropertyStorage;
			}

			#endregion

			#region SetValue

			/// <summary>
			/// Sets the value of this domain property for the specified element.
			/// </summary>
			/// <param name="element">The element for which to set the property value.</param>
			/// <param name="newValue">The new value for the property.</param>
			public sealed override void SetValue(Application element, string newValue)
			{
				if (object.ReferenceEquals(element, null))
				{
					throw new System.ArgumentNullException("element");
				}
				string oldValue = GetValue(element);
				// Only a real difference in the channel text raises events. Null and the empty
				// string are treated as different values.
				if (newValue != oldValue)
				{
					// The store is notified before and after the write, and this ordering is what
					// makes the channel change undoable.
					ValueChanging(element, oldValue, newValue);
					element.chanelPropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}

			#endregion

			#region Singleton Instance property

			/// <summary>
			/// Gets global singleton instance for this property handler.
			/// </summary>
			public static readonly Application.ChanelPropertyHandler Instance = new Application.ChanelPropertyHandler();

			#endregion
		}

		#endregion

		#region Domain Properties

		/// <summary>
		/// ReadOnly; Calculated Property
		/// Application Project path.
		///
		/// Description : 
		/// </summary>
		[global::System.ComponentModel.ReadOnly(true), Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Application/ProjectPath.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Application/ProjectPath.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectId("c1adaa44-de01-4ce4-a28d-2bc3a59927ab")]
		[Microsoft.VisualStudio.Modeling.DomainPropertyAttribute(Kind=Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		public string ProjectPath
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Each read recomputes the path, so the result follows later changes to the model
				// path and to Name.
				return global::Pelredex.TorlaVo.Application.ProjectPathPropertyHandler.Instance.GetValue(this);
			}
		}

		/// <summary>
		/// Application.ProjectPath domain property id.
		/// </summary>
		public static readonly System.Guid ProjectPathDomainPropertyId = new System.Guid(0xc1adaa44,0xde01,0x4ce4,0xa2,0x8d,0x2b,0xc3,0xa5,0x99,0x27,0xab);

		private string GetProjectPathValue(Application element)
		{

				// ProjectPath is the model's ProjectPath followed directly by the element name,
				// with no separator added. For example, "C:\Work\" and "Billing" give
				// "C:\Work\Billing", but "C:\Work" and "Billing" give "C:\WorkBilling". Because
				// nothing is stored, the value follows renames and changes to the model path at
				// once. It reads ComponentModel on every get, so the element must have that parent
				// set before the property is read, for instance by a property grid or a text
				// template.
				return element.ComponentModel.ProjectPath + element.Name;

		}

		/// <summary>
		/// Use Application Template
		///
		/// Description : 
		/// </summary>
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Application/UseAppTemplate.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectId("ec24a924-5415-449e-8c85-cf76c3cb2416")]
		[global::System.ComponentModel.DefaultValue(AppTemplate.None), Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Application/UseAppTemplate.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public AppTemplate UseAppTemplate
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.useAppTemplatePropertyStorage;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				// Changes made to the template through this setter are recorded for undo by the
				// handler.
				global::Pelredex.TorlaVo.Application.UseAppTemplatePropertyHandler.Instance.SetValue(this, value);
			}
		}
		/// <summary>
		/// This initial value must match DefaultValue(AppTemplate.None) on UseAppTemplate, so that
		/// a new application is shown with its template at the default.
		/// </summary>
		private AppTemplate useAppTemplatePropertyStorage = AppTemplate.None;

		/// <summary>
		/// Application.UseAppTemplate domain property id.
		/// </summary>
		public static readonly System.Guid UseAppTemplateDomainPropertyId = new System.Guid(0xec24a924,0x5415,0x449e,0x8c,0x85,0xcf,0x76,0xc3,0xcb,0x24,0x16);

		/// <summary>
		/// Description
		///
		/// Description : Description of the application
		/// </summary>
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Application/Description.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectId("fe307e03-f7d4-4b02-863b-87a0fdbc578e")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Application/Description.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string Description
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.descriptionPropertyStorage;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				// The description is written through the handler so that rules and undo see the
				// change.
				global::Pelredex.TorlaVo.Application.DescriptionPropertyHandler.Instance.SetValue(this, value);
			}
		}
		private string descriptionPropertyStorage = string.Empty;

		/// <summary>
		/// Application.Description domain property id.
		/// </summary>
		public static readonly System.Guid DescriptionDomainPropertyId = new System.Guid(0xfe307e03,0xf7d4,0x4b02,0x86,0x3b,0x87,0xa0,0xfd,0xbc,0x57,0x8e);

		/// <summary>
		/// Channel
		///
		/// Description : The Application Publish channel
		/// </summary>
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Application/Chanel.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectId("0d77d84e-1938-4c45-9857-55c4fd3ec956")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Application/Chanel.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string Chanel
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.chanelPropertyStorage;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				// The channel is written through the handler and never to the field directly, so
				// that change tracking is kept.
				global::Pelredex.TorlaVo.Application.ChanelPropertyHandler.Instance.SetValue(this, value);
			}
		}
		private string chanelPropertyStorage = string.Empty;

		/// <summary>
		/// Application.Chanel domain property id.
		/// </summary>
		public static readonly System.Guid ChanelDomainPropertyId = new System.Guid(0x0d77d84e,0x1938,0x4c45,0x98,0x57,0x55,0xc4,0xfd,0x3e,0xc9,0x56);

		#endregion

		#region Domain Roles
		#endregion
	}

	#endregion

}
