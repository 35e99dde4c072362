namespace Pelredex.TorlaVo
{
	#region Service class

	/// <summary>
	/// DomainClass Service
	/// </summary>
	[global::Microsoft.VisualStudio.Modeling.DomainObjectId("f283836c-ecd8-44ab-b304-d660aae1bc52")]
	[global::System.CLSCompliant(true)]
	[global::Microsoft.VisualStudio.Modeling.DomainModelOwner(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	[global::System.ComponentModel.Design.HelpKeyword("Service component3")]
	[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Service.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Service.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	public partial class Service : global::Pelredex.TorlaVo.CustomComponent
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="store">Store in which to create the instance.</param>
		/// <param name="propertyAssignments">Initial property assignments.</param>
		public Service(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store == null) ? null : store.DefaultPartitionForClass(global::Pelredex.TorlaVo.Service.DomainClassId), propertyAssignments)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="partition">Partition where the instance should be created.</param>
		/// <param name="propertyAssignments">Initial property assignments.</param>
		public Service(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}

		#endregion

		#region Domain class Id

		/// <summary>
		/// Domain Class Id for Service.
		/// </summary>
		public static readonly global::System.Guid DomainClassId = new global::System.Guid(0xf283836c, 0xecd8, 0x44ab, 0xb3, 0x04, 0xd6, 0x60, 0xaa, 0xe1, 0xbc, 0x52);
		#endregion
		#region MessageType domain property code

		/// <summary>
		/// MessageType domain property 'MessageType'.
		/// </summary>
		[global::Microsoft.VisualStudio.Modeling.DomainObjectId("c7d4af29-04de-4052-9f91-9ea26a7362e5")]
		[global::System.ComponentModel.ReadOnly(true)]

		[global::Microsoft.VisualStudio.Modeling.DomainProperty(Kind=global::Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Service/MessageType.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Service/MessageType.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string MessageType
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// There is no setter and no storage, so the value exists only as a function of
				// Name. The ReadOnly attribute keeps it from being edited in the property grid.
				return MessageTypePropertyHandler.Instance.GetValue(this);
			}
		}

		/// <summary>
		/// Calculates the value of the 'MessageType' domain property.
		/// </summary>
		/// <param name="element">Element that owns the domain property.</param>
		/// <returns>Calculated value.</returns>
		private string GetMessageTypeValue(global::Pelredex.TorlaVo.Service element)
		{
			// This is recomputed from Name on every read, so a rename shows at once. Name "Orders"
			// gives "OrdersMessageType". A null Name formats as empty, giving "MessageType".
			return string.Format("{0}MessageType", element.Name);
		}

		/// <summary>
		/// MessageType domain property named 'MessageType'.
		/// Calculated value handler class.
		/// </summary>
		internal sealed partial class MessageTypePropertyHandler : global::Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<global::Pelredex.TorlaVo.Service, string>
		{
			#region Constructor, domain property Id

			/// <summary>
			/// The constructor is private, so Instance is the only handler. It keeps no per-element
			/// state, which lets one instance serve all elements.
			/// </summary>
			private MessageTypePropertyHandler()
				: base()
			{
			}

			/// <summary>
			/// MessageType domain property Id.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					// This is the same Guid as the DomainObjectId on MessageType; the two name one
					// property. Changing one without the other splits them.
					return global::Pelredex.TorlaVo.Service.MessageTypeDomainPropertyId;
				}
			}

			#endregion

			#region GetValue method

			/// <summary>
			/// Gets the current value of the 'MessageType' domain property.
			/// </summary>
			/// <param name="element">Element that owns the domain property.</param>
			/// <returns>Current value.</returns>
			public sealed override string GetValue(global::Pelredex.TorlaVo.Service element)
			{
				// One handler serves every Service, so the element has to be passed in. A null
				// element fails here with ArgumentNullException instead of a
				// NullReferenceException inside the calculation.
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				return element.GetMessageTypeValue(element);
			}

			/// <summary>
			/// Cached singleton instance of the 'MessageType' domain property value handler.
			/// </summary>
			public static readonly MessageTypePropertyHandler Instance = new MessageTypePropertyHandler();

			#endregion
		}

		/// <summary>
		/// Domain Property Id for MessageType.
		/// </summary>
		public static readonly global::System.Guid MessageTypeDomainPropertyId = new global::System.Guid(0xc7d4af29, 0x4de, 0x4052, 0x9f, 0x91, 0x9e, 0xa2, 0x6a, 0x73, 0x62, 0xe5);
		#endregion
		#region IsApiOnly domain property code

		/// <summary>
		/// IsApiOnly domain property 'IsApiOnly'.
		/// </summary>
		[global::Microsoft.VisualStudio.Modeling.DomainObjectId("280c3355-c230-47c7-8861-9230615b504d")]

		[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Service/IsApiOnly.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Service/IsApiOnly.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public bool IsApiOnly
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// This reads the field directly, so getting the value raises nothing.
				return this.isApiOnlyPropertyStorage;
			}
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				// The setter goes through the handler rather than writing
				// isApiOnlyPropertyStorage, so the change notifications fire. Assigning the field
				// directly would change the value without them.
				IsApiOnlyPropertyHandler.Instance.SetValue(this, value);
			}
		}
		private bool isApiOnlyPropertyStorage;
		/// <summary>
		/// IsApiOnly domain property named 'IsApiOnly'.
		/// Value handler class.
		/// </summary>
		internal sealed partial class IsApiOnlyPropertyHandler : global::Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<global::Pelredex.TorlaVo.Service, bool>
		{
			#region Constructor, domain property Id

			private IsApiOnlyPropertyHandler()
				: base()
			{
			}

			/// <summary>
			/// IsApiOnly domain property Id.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					// This must stay equal to the DomainObjectId on IsApiOnly, like the other
					// property ids here.
					return global::Pelredex.TorlaVo.Service.IsApiOnlyDomainPropertyId;
				}
			}

			#endregion

			#region GetValue, SetValue methods

			/// <summary>
			/// Gets the current value of the 'IsApiOnly' domain property.
			/// </summary>
			/// <param name="element">Element that owns the domain property.</param>
			/// <returns>Current value.</returns>
			public sealed override bool GetValue(global::Pelredex.TorlaVo.Service element)
			{
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				// This reads the storage field, not the property, so it does not route back
				// through the handler.
				return element.isApiOnlyPropertyStorage;
			}

			/// <summary>
			/// Sets a new value for the 'IsApiOnly' domain property.
			/// </summary>
			/// <param name="element">Element that owns the domain property.</param>
			/// <param name="newValue">New value.</param>
			public sealed override void SetValue(global::Pelredex.TorlaVo.Service element, bool newValue)
			{
				// A null element is rejected before the old value is read, so no notification
				// starts for it.
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				bool oldValue = GetValue(element);
				// Equal values are dropped here, so assigning the current value raises no change
				// notifications at all.
				if (newValue != oldValue)
				{
					// ValueChanging runs before the field is written and ValueChanged after it.
					// Listeners see the old value in the first call and the stored new value in
					// the second. Swapping the steps would show them a field that does not match
					// the call.
					ValueChanging(element, oldValue, newValue);
					element.isApiOnlyPropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}

			/// <summary>
			/// Cached singleton instance of the 'IsApiOnly' domain property value handler.
			/// </summary>
			public static readonly IsApiOnlyPropertyHandler Instance = new IsApiOnlyPropertyHandler();

			#endregion
		}

		/// <summary>
		/// Domain Property Id for IsApiOnly.
		/// </summary>
		public static readonly global::System.Guid IsApiOnlyDomainPropertyId = new global::System.Guid(0x280c3355, 0xc230, 0x47c7, 0x88, 0x61, 0x92, 0x30, 0x61, 0x5b, 0x50, 0x4d);
		#endregion
		#region ApiName domain property code

		/// <summary>
		/// ApiName domain property 'ApiName'.
		/// </summary>
		[global::Microsoft.VisualStudio.Modeling.DomainObjectId("b7ca9010-f04c-45df-ac45-71875cfe1baf")]
		[global::System.ComponentModel.ReadOnly(true)]

		[global::Microsoft.VisualStudio.Modeling.DomainProperty(Kind=global::Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Service/ApiName.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Service/ApiName.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string ApiName
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Like MessageType, this has no storage and is rebuilt from Name on each read.
				return ApiNamePropertyHandler.Instance.GetValue(this);
			}
		}

		/// <summary>
		/// Calculates the value of the 'ApiName' domain property.
		/// </summary>
		/// <param name="element">Element that owns the domain property.</param>
		/// <returns>Calculated value.</returns>
		private string GetApiNameValue(global::Pelredex.TorlaVo.Service element)
		{
			// This follows the same scheme as MessageType: Name "Orders" gives "OrdersApiName",
			// and a null Name gives "ApiName".
			return string.Format("{0}ApiName", element.Name);
		}

		/// <summary>
		/// ApiName domain property named 'ApiName'.
		/// Calculated value handler class.
		/// </summary>
		internal sealed partial class ApiNamePropertyHandler : global::Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<global::Pelredex.TorlaVo.Service, string>
		{
			#region Constructor, domain property Id

			private ApiNamePropertyHandler()
				: base()
			{
			}

			/// <summary>
			/// ApiName domain property Id.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Service.ApiNameDomainPropertyId;
				}
			}

			#endregion

			#region GetValue method

			/// <summary>
			/// Gets the current value of the 'ApiName' domain property.
			/// </summary>
			/// <param name="element">Element that owns the domain property.</param>
			/// <returns>Current value.</returns>
			public sealed override string GetValue(global::Pelredex.TorlaVo.Service element)
			{
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				return element.GetApiNameValue(element);
			}

			/// <summary>
			/// Cached singleton instance of the 'ApiName' domain property value handler.
			/// </summary>
			public static readonly ApiNamePropertyHandler Instance = new ApiNamePropertyHandler();

			#endregion
		}

		/// <summary>
		/// Domain Property Id for ApiName.
		/// </summary>
		public static readonly global::System.Guid ApiNameDomainPropertyId = new global::System.Guid(0xb7ca9010, 0xf04c, 0x45df, 0xac, 0x45, 0x71, 0x87, 0x5c, 0xfe, 0x1b, 0xaf);
		#endregion
		#region Assembly domain property code

		/// <summary>
		/// Assembly domain property 'Assembly'.
		/// </summary>
		[global::Microsoft.VisualStudio.Modeling.DomainObjectId("6b839afd-27a6-4380-82c8-c3955221b51f")]
		[global::System.ComponentModel.ReadOnly(true)]

		[global::Microsoft.VisualStudio.Modeling.DomainProperty(Kind=global::Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Service/Assembly.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Service/Assembly.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string Assembly
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// This is calculated with no backing field. Each read runs GetAssemblyValue and
				// checks the disk again, with up to two File.Exists calls. The value therefore
				// follows dlls built or copied after the element was created.
				return AssemblyPropertyHandler.Instance.GetValue(this);
			}
		}

		/// <summary>
		/// Calculates the value of the 'Assembly' domain property.
		/// </summary>
		/// <param name="element">Element that owns the domain property.</param>
		/// <returns>Assembly file name, or a hint when the assembly cannot be found.</returns>
		private string GetAssemblyValue(global::Pelredex.TorlaVo.Service element)
		{
			// The service's own build output is checked first, at ProjectPath + Name + "\" + Name
			// + ".dll". No separator is added after ProjectPath, so it has to end with one. For
			// example, ProjectPath "C:\Src\" and Name "Orders" give "C:\Src\Orders\Orders.dll". A
			// null Name joins as empty text. File.Exists returns false for a missing, malformed or
			// unreadable path rather than throwing.
			string projectFile = element.ComponentModel.ProjectPath + element.Name + "\\" + element.Name + ".dll";
			// A dll found here wins over a copy in the assembly folder, so a local build is
			// reported even when both exist.
			if (global::System.IO.File.Exists(projectFile))
			{
				// Only the file name is returned, never the folder, so the shown text is the same
				// whichever location matched.
				return element.Name + ".dll";
			}

			// This is fetched again on every evaluation of the property, because nothing here
			// caches it.
			string baseProjectName = global::Pelredex.TorlaVo.Helper.GetInfo.GetBaseProjectName();
			// String == is ordinal and case-sensitive, so a Name that differs from the base
			// project name only in letter case takes the assembly-folder branch.
			if (element.Name == baseProjectName)
			{
				// The base project is never looked up in the assembly folder. When its dll is
				// absent, the value becomes a prompt to build instead of a file name.
				string baseProjectFile = element.ComponentModel.ProjectPath + baseProjectName + "\\" + baseProjectName + ".dll";
				return global::System.IO.File.Exists(baseProjectFile) ? baseProjectName + ".dll" : "Compile the project.";
			}

			// Unlike ProjectPath, AssemblyPath gets an explicit backslash, so it is expected
			// without a trailing one. For example, AssemblyPath "C:\Libs" and Name "Orders" give
			// "C:\Libs\Orders.dll".
			string assemblyFile = element.ComponentModel.AssemblyPath + "\\" + element.Name + ".dll";
			// The property holds either a file name ending in ".dll" or one of two hint sentences.
			// Code that reads Assembly as a file name has to tell these apart first.
			return global::System.IO.File.Exists(assemblyFile) ? element.Name + ".dll" : "Add dll to the assembly folder.";
		}

		/// <summary>
		/// Assembly domain property named 'Assembly'.
		/// Calculated value handler class.
		/// </summary>
		internal sealed partial class AssemblyPropertyHandler : global::Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<global::Pelredex.TorlaVo.Service, string>
		{
			#region Constructor, domain property Id

			private AssemblyPropertyHandler()
				: base()
			{
			}

			/// <summary>
			/// Assembly domain property Id.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Service.AssemblyDomainPropertyId;
				}
			}

			#endregion

			#region GetValue method

			/// <summary>
			/// Gets the current value of the 'Assembly' domain property.
			/// </summary>
			/// <param name="element">Element that owns the domain property.</param>
			/// <returns>Current value.</returns>
			public sealed override string GetValue(global::Pelredex.TorlaVo.Service element)
			{
				// A null element is rejected before any path is built or any file is checked.
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				return element.GetAssemblyValue(element);
			}

			/// <summary>
			/// Cached singleton instance of the 'Assembly' domain property value handler.
			/// </summary>
			public static readonly AssemblyPropertyHandler Instance = new AssemblyPropertyHandler();

			#endregion
		}

		/// <summary>
		/// Domain Property Id for Assembly.
		/// </summary>
		public static readonly global::System.Guid AssemblyDomainPropertyId = new global::System.Guid(0x6b839afd, 0x27a6, 0x4380, 0x82, 0xc8, 0xc3, 0x95, 0x52, 0x21, 0xb5, 0x1f);
		#endregion
		#region Description domain property code

		/// <summary>
		/// Description domain property 'Description'.
		/// </summary>
		[global::Microsoft.VisualStudio.Modeling.DomainObjectId("3592583b-c76e-4162-9feb-ca9b51d84223")]

		[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.Service/Description.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.Service/Description.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string Description
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.descriptionPropertyStorage;
			}
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				DescriptionPropertyHandler.Instance.SetValue(this, value);
			}
		}
		/// <summary>
		/// This starts as empty text, not null, so a new element has an empty description until one
		/// is set.
		/// </summary>
		private string descriptionPropertyStorage = string.Empty;
		/// <summary>
		/// Description domain property named 'Description'.
		/// Value handler class.
		/// </summary>
		internal sealed partial class DescriptionPropertyHandler : global::Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<global::Pelredex.TorlaVo.Service, string>
		{
			#region Constructor, domain property Id

			private DescriptionPropertyHandler()
				: base()
			{
			}

			/// <summary>
			/// Description domain property Id.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Service.DescriptionDomainPropertyId;
				}
			}

			#endregion

			#region GetValue, SetValue methods

			/// <summary>
			/// Gets the current value of the 'Description' domain property.
			/// </summary>
			/// <param name="element">Element that owns the domain property.</param>
			/// <returns>Current value.</returns>
			public sealed override string GetValue(global::Pelredex.TorlaVo.Service element)
			{
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				return element.descriptionPropertyStorage;
			}

			/// <summary>
			/// Sets a new value for the 'Description' domain property.
			/// </summary>
			/// <param name="element">Element that owns the domain property.</param>
			/// <param name="newValue">New value.</param>
			public sealed override void SetValue(global::Pelredex.TorlaVo.Service element, string newValue)
			{
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				string oldValue = GetValue(element);
				// String != compares contents, not references, but null and empty are different
				// values. Setting null over the default empty text counts as a change, and null is
				// then stored.
				if (newValue != oldValue)
				{
					ValueChanging(element, oldValue, newValue);
					element.descriptionPropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}

			/// <summary>
			/// Cached singleton instance of the 'Description' domain property value handler.
			/// </summary>
			public static readonly DescriptionPropertyHandler Instance = new DescriptionPropertyHandler();

			#endregion
		}

		/// <summary>
		/// Domain Property Id for Description.
		/// </summary>
		public static readonly global::System.Guid DescriptionDomainPropertyId = new global::System.Guid(0x3592583b, 0xc76e, 0x4162, 0x9f, 0xeb, 0xca, 0x9b, 0x51, 0xd8, 0x42, 0x23);
		#endregion
	}
	#endregion
}
namespace Pelredex.TorlaVo
{
	#region DBService class

	/// <summary>
	/// DomainClass DBService
	/// </summary>
	[global::Microsoft.VisualStudio.Modeling.DomainObjectId("27bccbaf-31db-40dc-98d2-67603dfc7247")]
	[global::System.CLSCompliant(true)]
	[global::Microsoft.VisualStudio.Modeling.DomainModelOwner(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	[global::System.ComponentModel.Design.HelpKeyword("Dispatcher")]
	[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.DBService.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.DBService.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	public partial class DBService : global::Pelredex.TorlaVo.CustomComponent
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="store">Store in which to create the instance.</param>
		/// <param name="propertyAssignments">Initial property assignments.</param>
		public DBService(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store == null) ? null : store.DefaultPartitionForClass(global::Pelredex.TorlaVo.DBService.DomainClassId), propertyAssignments)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="partition">Partition where the instance should be created.</param>
		/// <param name="propertyAssignments">Initial property assignments.</param>
		public DBService(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}

		#endregion

		#region Domain class Id

		/// <summary>
		/// Domain Class Id for DBService.
		/// </summary>
		public static readonly global::System.Guid DomainClassId = new global::System.Guid(0x27bccbaf, 0x31db, 0x40dc, 0x98, 0xd2, 0x67, 0x60, 0x3d, 0xfc, 0x72, 0x47);
		#endregion
		#region InterfaceAttribute domain property code

		/// <summary>
		/// InterfaceAttribute domain property 'InterfaceAttribute'.
		/// </summary>
		[global::Microsoft.VisualStudio.Modeling.DomainObjectId("6aba2001-dd40-42aa-9fb3-f447f32567a1")]

		[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.DBService/InterfaceAttribute.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.DBService/InterfaceAttribute.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string InterfaceAttribute
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.interfaceAttributePropertyStorage;
			}
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				InterfaceAttributePropertyHandler.Instance.SetValue(this, value);
			}
		}
		/// <summary>
		/// This starts as empty text, not null, like Description on Service.
		/// </summary>
		private string interfaceAttributePropertyStorage = string.Empty;
		/// <summary>
		/// InterfaceAttribute domain property named 'InterfaceAttribute'.
		/// Value handler class.
		/// </summary>
		internal sealed partial class InterfaceAttributePropertyHandler : global::Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<global::Pelredex.TorlaVo.DBService, string>
		{
			#region Constructor, domain property Id

			private InterfaceAttributePropertyHandler()
				: base()
			{
			}

			/// <summary>
			/// InterfaceAttribute domain property Id.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.DBService.InterfaceAttributeDomainPropertyId;
				}
			}

			#endregion

			#region GetValue, SetValue methods

			/// <summary>
			/// Gets the current value of the 'InterfaceAttribute' domain property.
			/// </summary>
			/// <param name="element">Element that owns the domain property.</param>
			/// <returns>Current value.</returns>
			public sealed override string GetValue(global::Pelredex.TorlaVo.DBService element)
			{
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				return element.interfaceAttributePropertyStorage;
			}

			/// <summary>
			/// Sets a new value for the 'InterfaceAttribute' domain property.
			/// </summary>
			/// <param name="element">Element that owns the domain property.</param>
			/// <param name="newValue">New value.</param>
			public sealed override void SetValue(global::Pelredex.TorlaVo.DBService element, string newValue)
			{
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				string oldValue = GetValue(element);
				// The rule is the same as for Description: contents are compared, null differs
				// from empty, and an equal value raises no notifications.
				if (newValue != oldValue)
				{
					ValueChanging(element, oldValue, newValue);
					element.interfaceAttributePropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}

			/// <summary>
			/// Cached singleton instance of the 'InterfaceAttribute' domain property value handler.
			/// </summary>
			public static readonly InterfaceAttributePropertyHandler Instance = new InterfaceAttributePropertyHandler();

			#endregion
		}

		/// <summary>
		/// Domain Property Id for InterfaceAttribute.
		/// </summary>
		public static readonly global::System.Guid InterfaceAttributeDomainPropertyId = new global::System.Guid(0x6aba2001, 0xdd40, 0x42aa, 0x9f, 0xb3, 0xf4, 0x47, 0xf3, 0x25, 0x67, 0xa1);
		#endregion
		#region Assembly domain property code

		/// <summary>
		/// Assembly domain property 'Assembly'.
		/// </summary>
		[global::Microsoft.VisualStudio.Modeling.DomainObjectId("fc544aa7-5507-43d6-a588-cd41ef78af36")]
		[global::System.ComponentModel.ReadOnly(true)]
		[global::Microsoft.VisualStudio.Modeling.DomainProperty(Kind=global::Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		[global::System.ComponentModel.DefaultValue("DispatcherService.dll")]
		[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.DBService/Assembly.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.DBService/Assembly.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string Assembly
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				return AssemblyPropertyHandler.Instance.GetValue(this);
			}
		}

		/// <summary>
		/// Calculates the value of the 'Assembly' domain property.
		/// </summary>
		/// <returns>Assembly file name.</returns>
		private string GetAssemblyValue()
		{
			// This is a fixed name. It depends neither on Name nor on any folder, and no file
			// check is made.
			return "DBService.dll";
		}

		/// <summary>
		/// Assembly domain property named 'Assembly'.
		/// Calculated value handler class.
		/// </summary>
		internal sealed partial class AssemblyPropertyHandler : global::Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<global::Pelredex.TorlaVo.DBService, string>
		{
			#region Constructor, domain property Id

			private AssemblyPropertyHandler()
				: base()
			{
			}

			/// <summary>
			/// Assembly domain property Id.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.DBService.AssemblyDomainPropertyId;
				}
			}

			#endregion

			#region GetValue method

			/// <summary>
			/// Gets the current value of the 'Assembly' domain property.
			/// </summary>
			/// <param name="element">Element that owns the domain property.</param>
			/// <returns>Current value.</returns>
			public sealed override string GetValue(global::Pelredex.TorlaVo.DBService element)
			{
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				// The element is only checked for null; the returned value does not depend on it.
				return element.GetAssemblyValue();
			}

			/// <summary>
			/// Cached singleton instance of the 'Assembly' domain property value handler.
			/// </summary>
			public static readonly AssemblyPropertyHandler Instance = new AssemblyPropertyHandler();

			#endregion
		}

		/// <summary>
		/// Domain Property Id for Assembly.
		/// </summary>
		public static readonly global::System.Guid AssemblyDomainPropertyId = new global::System.Guid(0xfc544aa7, 0x5507, 0x43d6, 0xa5, 0x88, 0xcd, 0x41, 0xef, 0x78, 0xaf, 0x36);
		#endregion

	}
	#endregion
}
