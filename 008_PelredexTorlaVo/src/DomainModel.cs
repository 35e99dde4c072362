/*
 * Defines the element classes of a domain model held in a modeling store: a root ComponentModel
 * that owns CustomComponent elements, components that own abstract ComponentPort elements, and
 * InPort, a port linked to OutPort sources. Computed read-only properties go through singleton
 * calculated-value handlers, which null-check the element and then call a private method. Each
 * read therefore recomputes the value, and a read of AssemblyPath first runs two CopyAssemblyFiles
 * helper calls. Merge overrides decide which dropped elements a container accepts, link those
 * elements on merge and delete the links on disconnect. A validation method registers every store
 * element with its moniker resolver to report clashes, then resets the resolvers.
 */
namespace Pelredex.TorlaVo
{
	/// <summary>
	/// DomainModel TorlaVo
	/// </summary>
	[Microsoft.VisualStudio.Modeling.Validation.ValidationStateAttribute(Microsoft.VisualStudio.Modeling.Validation.ValidationState.Enabled)]
	[Microsoft.VisualStudio.Modeling.DomainModelOwnerAttribute(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.ComponentModel.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[global::System.CLSCompliant(true)]
	[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("fdffc3c2-6fcc-4527-bb07-5926b51e5320")]
	[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.ComponentModel.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	public class ComponentModel : Microsoft.VisualStudio.Modeling.ModelElement
	{
		#region Constructor, domain class Id
		
		/// <summary>
		/// ComponentModel domain class Id.
		/// </summary>
		public static readonly global::System.Guid DomainClassId = new global::System.Guid(0xfdffc3c2, 0x6fcc, 0x4527, 0xbb, 0x7, 0x59, 0x26, 0xb5, 0x1e, 0x53, 0x20);
		
		/// <summary>
		/// Implements ModelElement.ModelElement(Store, PropertyAssignment[]).
		/// </summary>
		public ComponentModel(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
            : this(store != null ? store.DefaultPartitionForClass(DomainClassId) : null, propertyAssignments)
		{
		}
		
		/// <summary>
		/// Implements ModelElement.ModelElement(Partition, PropertyAssignment[]).
		/// </summary>
		public ComponentModel(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
            : base(partition, propertyAssignments)
		{
		}
		#endregion
		#region Handling custom properties
		/// <summary>
		/// AssemblyPath domain property Id.
		/// </summary>
		public static readonly global::System.Guid AssemblyPathDomainPropertyId = new global::System.Guid(0x1b1e21ce, 0xe2ba, 0x4ee7, 0xb1, 0x7b, 0xe5, 0x49, 0x1f, 0x7a, 0x6c, 0x8e);
		/// <summary>
		/// Gets or sets the value of domain property AssemblyPath.
		/// </summary>
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.ComponentModel/AssemblyPath.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("1b1e21ce-e2ba-4ee7-b17b-e5491f7a6c8e")]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.ComponentModel/AssemblyPath.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[global::System.ComponentModel.DefaultValueAttribute("")]
		[global::System.ComponentModel.ReadOnlyAttribute(true)]
		[Microsoft.VisualStudio.Modeling.DomainPropertyAttribute(Kind = global::Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		public global::System.String AssemblyPath
		{
			// There is no setter, so this property can't be assigned. Its value comes only from
			// GetAssemblyPathValue, reached through the handler, and it is recomputed on every
			// read because nothing caches it.
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Goes through the handler singleton instead of calling GetAssemblyPathValue
				// directly, so this getter and the handler share one path to the value. The
				// handler throws ArgumentNullException for a null element.
				return global::Pelredex.TorlaVo.ComponentModel.AssemblyPathPropertyHandler.Instance.GetValue(this);
			}
		}
		
		/// <summary>
		/// Returns current value for property 'AssemblyPath'.
		/// </summary>
		private string GetAssemblyPathValue()
		{
			
                // The path is built from the ProgramFiles(x86) environment variable plus a fixed
                // subfolder and its Library child. If the variable is unset,
                // GetEnvironmentVariable returns null and string.Format renders it as empty. The
                // result then begins with a bare backslash, making it relative to the root of the
                // current drive.
                string consoleLocation = string.Format("{0}\\PelredexMobile\\Library\\", System.Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
                // This expects GetBaseProjectPath to end with a separator. A base of D:\Work\
                // gives D:\Work\Assembly\, while D:\Work would give D:\WorkAssembly\. This one
                // string is both the destination of the two calls below and the property's return
                // value.
                string assemblyLocation = string.Format("{0}Assembly\\", global::Pelredex.TorlaVo.Helper.GetInfo.GetBaseProjectPath());
                // The Library folder is copied first and the PelredexMobile root second, and both
                // copies target the same destination. The same source string is passed as both of
                // the first two arguments.
                Helper.GetInfo.CopyAssemblyFiles(consoleLocation, consoleLocation, assemblyLocation);
                // The same local is reassigned for the second call, while assemblyLocation keeps
                // the value computed above. Both calls therefore share one destination.
                consoleLocation = string.Format("{0}\\PelredexMobile\\", System.Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
                Helper.GetInfo.CopyAssemblyFiles(consoleLocation, consoleLocation, assemblyLocation);
                // Returns the string computed before the calls, so nothing CopyAssemblyFiles does
                // can change the result. If either call throws, the exception escapes the
                // AssemblyPath getter and no path is returned. Without caching, every read repeats
                // both calls.
                return assemblyLocation;
		}
		
		/// <summary>
		/// ProjectPath domain property Id.
		/// </summary>
		public static readonly global::System.Guid ProjectPathDomainPropertyId = new global::System.Guid(0xfa082ba4, 0x4c08, 0x4d14, 0x97, 0x31, 0x3b, 0xe5, 0x87, 0x61, 0x23, 0x40);
		/// <summary>
		/// Gets or sets the value of domain property ProjectPath.
		/// </summary>
		[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("fa082ba4-4c08-4d14-9731-3be587612340")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.ComponentModel/ProjectPath.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.ComponentModel/ProjectPath.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[global::System.ComponentModel.DefaultValueAttribute("C://temp/projects/")]
		[global::System.ComponentModel.ReadOnlyAttribute(true)]
		[Microsoft.VisualStudio.Modeling.DomainPropertyAttribute(Kind = global::Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		public global::System.String ProjectPath
		{
			// This property is read-only with no setter. DefaultValueAttribute does not set a
			// value, so the getter returns whatever GetProjectPathValue yields, not the string in
			// that attribute.
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				return global::Pelredex.TorlaVo.ComponentModel.ProjectPathPropertyHandler.Instance.GetValue(this);
			}
		}
		
		/// <summary>
		/// Returns current value for property 'ProjectPath'.
		/// </summary>
		private string GetProjectPathValue()
		{
			
                // Passes the helper's result through unchanged and uncached, so each read calls
                // GetBaseProjectPath again. AssemblyPath is built from the same helper, so the two
                // properties line up as long as the helper keeps returning the same base.
                return Helper.GetInfo.GetBaseProjectPath();
		}
		
		/// <summary>
		/// DataPath domain property Id.
		/// </summary>
		public static readonly global::System.Guid DataPathDomainPropertyId = new global::System.Guid(0x72b0aa87, 0xa1cc, 0x4375, 0xa3, 0x8a, 0x5, 0xa7, 0xd2, 0xb7, 0x29, 0xba);
		/// <summary>
		/// Gets or sets the value of domain property DataPath.
		/// </summary>
		[global::System.ComponentModel.ReadOnlyAttribute(true)]
		[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("72b0aa87-a1cc-4375-a38a-05a7d2b729ba")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.ComponentModel/DataPath.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.ComponentModel/DataPath.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainPropertyAttribute(Kind = global::Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		public global::System.String DataPath
		{
			// This computed property has no setter and no DefaultValue attribute. Its value always
			// comes from GetDataPathValue by way of the DataPath handler.
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				return global::Pelredex.TorlaVo.ComponentModel.DataPathPropertyHandler.Instance.GetValue(this);
			}
		}
		
		/// <summary>
		/// Returns current value for property 'DataPath'.
		/// </summary>
		private string GetDataPathValue()
		{
			
               // Returns the helper's result as it is. Nothing here checks it for null or adds a
               // trailing separator.
               return Helper.GetInfo.GetBaseApplicationDataPath();
		}
		#endregion
		#region Property value handlers
		/// <summary>
		/// Value handler for the ComponentModel.AssemblyPath domain property.
		/// </summary>
		internal sealed class AssemblyPathPropertyHandler : global::Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<global::Pelredex.TorlaVo.ComponentModel, global::System.String>
		{
			/// <summary>
			/// A private constructor plus the static Instance field below make this a singleton.
			/// Every AssemblyPath read goes through this one object.
			/// </summary>
			private AssemblyPathPropertyHandler() { }
			
			/// <summary>
			/// Gets the singleton instance of the ComponentModel.AssemblyPath domain property value handler.
			/// </summary>
			public static readonly AssemblyPathPropertyHandler Instance = new AssemblyPathPropertyHandler();
			
			/// <summary>
			/// Gets the Id of the ComponentModel.AssemblyPath domain property.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					// Returns the id field declared on ComponentModel. That Guid spells the same
					// value as the DomainObjectId string on the AssemblyPath property
					// (1b1e21ce-e2ba-4ee7-b17b-e5491f7a6c8e), so keep the two equal if either
					// changes.
					return AssemblyPathDomainPropertyId;
				}
			}
			
			/// <summary>
			/// Gets a strongly-typed value of the property on specified element.
			/// </summary>
			public override sealed global::System.String GetValue(global::Pelredex.TorlaVo.ComponentModel element)
			{
				// A null element fails fast with ArgumentNullException naming the parameter,
				// before any path is built or any helper is called.
				if (element == null) throw new global::System.ArgumentNullException("element");
				// A nested class may call private members of the enclosing type, which is how the
				// handler reaches GetAssemblyPathValue.
				return element.GetAssemblyPathValue();
			}
		}
		
		/// <summary>
		/// Value handler for the ComponentModel.ProjectPath domain property.
		/// </summary>
		internal sealed class ProjectPathPropertyHandler : global::Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<global::Pelredex.TorlaVo.ComponentModel, global::System.String>
		{
			/// <summary>
			/// Singleton pattern as in the AssemblyPath handler: no outside construction, one
			/// shared Instance.
			/// </summary>
			private ProjectPathPropertyHandler() { }
			
			/// <summary>
			/// Gets the singleton instance of the ComponentModel.ProjectPath domain property value handler.
			/// </summary>
			public static readonly ProjectPathPropertyHandler Instance = new ProjectPathPropertyHandler();
			
			/// <summary>
			/// Gets the Id of the ComponentModel.ProjectPath domain property.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					// Must stay equal to the DomainObjectId on ProjectPath
					// (fa082ba4-4c08-4d14-9731-3be587612340), which this Guid field spells out.
					return ProjectPathDomainPropertyId;
				}
			}
			
			/// <summary>
			/// Gets a strongly-typed value of the property on specified element.
			/// </summary>
			public override sealed global::System.String GetValue(global::Pelredex.TorlaVo.ComponentModel element)
			{
				// Null is rejected here, so GetProjectPathValue always runs on a real element.
				if (element == null) throw new global::System.ArgumentNullException("element");
				// Delegates to the private method, which only forwards the helper's base project
				// path.
				return element.GetProjectPathValue();
			}
		}
		
		/// <summary>
		/// Value handler for the ComponentModel.DataPath domain property.
		/// </summary>
		internal sealed class DataPathPropertyHandler : global::Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<global::Pelredex.TorlaVo.ComponentModel, global::System.String>
		{
			/// <summary>
			/// One shared instance per property, exposed through Instance, with no public
			/// constructor.
			/// </summary>
			private DataPathPropertyHandler() { }
			
			/// <summary>
			/// Gets the singleton instance of the ComponentModel.DataPath domain property value handler.
			/// </summary>
			public static readonly DataPathPropertyHandler Instance = new DataPathPropertyHandler();
			
			/// <summary>
			/// Gets the Id of the ComponentModel.DataPath domain property.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					// Pairs this handler with DataPathDomainPropertyId, whose value matches the
					// DataPath property's DomainObjectId string.
					return DataPathDomainPropertyId;
				}
			}
			
			/// <summary>
			/// Gets a strongly-typed value of the property on specified element.
			/// </summary>
			public override sealed global::System.String GetValue(global::Pelredex.TorlaVo.ComponentModel element)
			{
				// Null element rejected with ArgumentNullException before the helper is reached.
				if (element == null) throw new global::System.ArgumentNullException("element");
				// The computed value is whatever GetBaseApplicationDataPath returns on this call.
				return element.GetDataPathValue();
			}
		}
		#endregion
		#region Domain roles
		/// <summary>
		/// Provides strongly-typed access to CustomComponents property of the ComponentModelHasCustomComponents relationship, which plays role CustomComponents.
		/// </summary>
		public virtual global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.CustomComponent> CustomComponents
		{
			// A live view over ComponentModelHasCustomComponents links in which this element plays
			// the ComponentModel role. Adding to it or removing from it creates or deletes links
			// in the store, which requires an open transaction.
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// The role id passed is the one this model plays. The collection holds the
				// elements at the other end, the CustomComponent role.
				return GetRoleCollection<global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.CustomComponent>, global::Pelredex.TorlaVo.CustomComponent>(global::Pelredex.TorlaVo.ComponentModelHasCustomComponents.ComponentModelDomainRoleId); 
			}
		}
		#endregion
		#region Merge methods
		/// <summary>
		/// Implements ModelElement.CanMerge(ProtoElementBase, ElementGroupPrototype).
		/// </summary>
		protected override bool CanMerge(global::Microsoft.VisualStudio.Modeling.ProtoElementBase rootElement, global::Microsoft.VisualStudio.Modeling.ElementGroupPrototype elementGroupPrototype)
  		{
  			// A null prototype is rejected outright. A null root element skips the type test below
  			// and goes straight to the base decision.
  			if (elementGroupPrototype == null)
			{
				throw new global::System.ArgumentNullException("elementGroupPrototype");
			}
            if (rootElement != null) {
                // Looks up the dropped root's domain class through this element's partition, so
                // the test uses the same domain data directory as the model itself.
                global::Microsoft.VisualStudio.Modeling.DomainClassInfo rootType = Partition.DomainDataDirectory.GetDomainClass(rootElement.DomainClassId);
                // Only the root's class is tested. Any root that IsDerivedFrom reports as derived
                // from CustomComponent is accepted at once, without consulting the base rule.
                if (rootType.IsDerivedFrom(global::Pelredex.TorlaVo.CustomComponent.DomainClassId)) {
                    return true;
                }
            }
			// Every other root, and a null root, is decided by ModelElement's own merge rule.
			return base.CanMerge(rootElement, elementGroupPrototype);
  		}
  		/// <summary>
		/// Implements ModelElement.MergeRelate(ModelElement, ElementGroup).
		/// </summary>
		protected override void MergeRelate(global::Microsoft.VisualStudio.Modeling.ModelElement sourceElement, global::Microsoft.VisualStudio.Modeling.ElementGroup elementGroup)
		{
			// Unlike CanMerge, a null source element throws here.
			if (sourceElement == null)
			{
				throw new global::System.ArgumentNullException("sourceElement");
			}
			// The as-cast yields null for anything that isn't a CustomComponent, which steers such
			// elements into the else branch rather than throwing.
			global::Pelredex.TorlaVo.CustomComponent tempTypedElement = sourceElement as global::Pelredex.TorlaVo.CustomComponent;
			if (tempTypedElement != null)
			{
				// Adding to the role collection creates a ComponentModelHasCustomComponents link,
				// which makes the dropped component a child of this model.
				this.CustomComponents.Add(tempTypedElement);
			}
			else
			{
                // Both conditions must hold for the early return: the source is an
                // ExtensionElement, and the top-level transaction's context info contains this
                // exact key string. An extension element without that key, like any other element,
                // goes on to the base implementation.
                if (sourceElement is global::Microsoft.VisualStudio.Modeling.ExtensionElement &&
                   sourceElement.Store.TransactionManager.CurrentTransaction.TopLevelTransaction.Context.ContextInfo.ContainsKey("{9DAFD42A-DC0E-4d78-8C3F-8266B2CF8B33}"))
                {
                    // Returns without linking the element to anything.
                    return;
                }
				base.MergeRelate(sourceElement, elementGroup);
			}
		}
		/// <summary>
		/// Implements ModelElement.MergeDisconnect(ModelElement).
		/// </summary>
		protected override void MergeDisconnect(global::Microsoft.VisualStudio.Modeling.ModelElement sourceElement)
		{
			if (sourceElement == null)
			{
				throw new global::System.ArgumentNullException("sourceElement");
			}
			// Mirrors MergeRelate: CustomComponent sources are unlinked here, and every other
			// element is left to the base class.
			global::Pelredex.TorlaVo.CustomComponent tempTypedElement = sourceElement as global::Pelredex.TorlaVo.CustomComponent;
			if (tempTypedElement != null)
			{
				// GetLinks returns the links between this model and the given component, and the
				// loop deletes each one. This method never calls Delete on the component itself,
				// only on the links.
				foreach (global::Microsoft.VisualStudio.Modeling.ElementLink link in global::Pelredex.TorlaVo.ComponentModelHasCustomComponents.GetLinks(this, tempTypedElement))
				{
					link.Delete(global::Pelredex.TorlaVo.ComponentModelHasCustomComponents.ComponentModelDomainRoleId, global::Pelredex.TorlaVo.ComponentModelHasCustomComponents.CustomComponentDomainRoleId);
				}
			}
			else
			{
				base.MergeDisconnect(sourceElement); 
			}
		}
		#endregion
		#region Validation methods
		/// <summary>
		/// Implements Microsoft.VisualStudio.Modeling.ModelElement.ValidateMonikerAmbiguity(ValidationContext).
		/// </summary>
		[global::Microsoft.VisualStudio.Modeling.Validation.ValidationMethodAttribute(global::Microsoft.VisualStudio.Modeling.Validation.ValidationCategories.Open | global::Microsoft.VisualStudio.Modeling.Validation.ValidationCategories.Menu | global::Microsoft.VisualStudio.Modeling.Validation.ValidationCategories.Custom)]
		private void ValidateMonikerAmbiguity(global::Microsoft.VisualStudio.Modeling.Validation.ValidationContext context)
		{
			// During a serialization transaction the method returns at once and logs nothing.
			if (Store.InSerializationTransaction) return;
			// Resolvers are keyed by domain model id, so one resolver serves all elements
			// belonging to one domain model.
			global::System.Collections.Generic.IDictionary<global::System.Guid, global::Microsoft.VisualStudio.Modeling.IMonikerResolver> resolvers = global::Pelredex.TorlaVo.TorlaVoSerializationHelper.Instance.GetMonikerResolvers(Store);
			global::Microsoft.VisualStudio.Modeling.IMonikerResolver resolver;
			global::Microsoft.VisualStudio.Modeling.SimpleMonikerResolver monikerManager;
			// Walks every element in the store, not just those under this model. One validation of
			// a ComponentModel therefore checks monikers store-wide.
			foreach (global::Microsoft.VisualStudio.Modeling.ModelElement element in Store.ElementDirectory.AllElements)
			{
				// Uses the element's own domain model, so elements of other models loaded into the
				// same store look up their own resolver.
				global::System.Guid domainModelId = element.GetDomainClass().DomainModel.Id;
				resolver = null;
				// Elements whose domain model has no entry, or whose entry is null, are skipped.
				if (resolvers.TryGetValue(domainModelId, out resolver) && resolver != null)
				{
					// Only SimpleMonikerResolver exposes ProcessAddedElement. Resolvers of any
					// other kind are passed over.
					monikerManager = resolver as global::Microsoft.VisualStudio.Modeling.SimpleMonikerResolver;
					if (monikerManager != null)
					{
						try
						{
							// Registers the element's moniker with the resolver. A clash surfaces
							// as AmbiguousMonikerException, whose Moniker and Element give the
							// clashing key and the other element holding it.
							monikerManager.ProcessAddedElement(element);
						}
						catch(global::Microsoft.VisualStudio.Modeling.AmbiguousMonikerException ex)
						{
							// The error is logged and the loop continues, so all clashes are
							// reported in one pass. The message comes from the AmbiguousMoniker
							// resource, formatted with the moniker, this element's name and the
							// other element's name. This model and the clashing element are
							// attached to the error.
							context.LogError(global::System.String.Format(global::System.Globalization.CultureInfo.CurrentCulture, global::Pelredex.TorlaVo.TorlaVoDomainModel.SingletonResourceManager.GetString("AmbiguousMoniker"), ex.Moniker, global::Microsoft.VisualStudio.Modeling.SerializationUtilities.GetElementName(element), global::Microsoft.VisualStudio.Modeling.SerializationUtilities.GetElementName(ex.Element)), "AmbiguousMoniker", new global::Microsoft.VisualStudio.Modeling.ModelElement[]{this, ex.Element});
						}
					}
				}
			}
			// After the pass, each simple resolver is reset and the dictionary is cleared.
			// Monikers registered during this check therefore do not carry over into the next use
			// of these resolvers.
			foreach (global::Microsoft.VisualStudio.Modeling.IMonikerResolver resolverValue in resolvers.Values)
			{
				resolver = (global::Microsoft.VisualStudio.Modeling.IMonikerResolver)resolverValue;
				monikerManager = resolver as global::Microsoft.VisualStudio.Modeling.SimpleMonikerResolver;
				if (monikerManager != null) monikerManager.Reset();
			}
			resolvers.Clear();
		}
		#endregion
	}

	/// <summary>
	/// DomainClass CustomComponent
	/// </summary>
	[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.CustomComponent.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("3c0af84d-b1e5-4286-8412-97b180c29e40")]
	[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.CustomComponent.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.DomainModelOwnerAttribute(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	[global::System.CLSCompliant(true)]
	public class CustomComponent : global::Pelredex.TorlaVo.NamedElement
	{
		#region Constructor, domain class Id
		
		/// <summary>
		/// CustomComponent domain class Id.
		/// </summary>
		public static readonly global::System.Guid DomainClassId = new global::System.Guid(0x3c0af84d, 0xb1e5, 0x4286, 0x84, 0x12, 0x97, 0xb1, 0x80, 0xc2, 0x9e, 0x40);
		
		/// <summary>
		/// Implements ModelElement.ModelElement(Store, PropertyAssignment[]).
		/// </summary>
		public CustomComponent(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
            : this(store != null ? store.DefaultPartitionForClass(DomainClassId) : null, propertyAssignments)
		{
		}
		
		/// <summary>
		/// Implements ModelElement.ModelElement(Partition, PropertyAssignment[]).
		/// </summary>
		public CustomComponent(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
            : base(partition, propertyAssignments)
		{
		}
		#endregion
		#region Handling custom properties
		/// <summary>
		/// ModuleAttribute domain property Id.
		/// </summary>
		public static readonly global::System.Guid ModuleAttributeDomainPropertyId = new global::System.Guid(0xc2018b68, 0x0050, 0x4019, 0xb2, 0xef, 0x4b, 0x80, 0xe5, 0xee, 0xeb, 0xe8);
	
		/// <summary>
		/// The backing field starts as an empty string, matching the DefaultValue("") attribute.
		/// Only the handler's SetValue writes to it, so changes made through the property raise the
		/// change notifications.
		/// </summary>
		private string moduleAttributePropertyStorage = string.Empty;
		/// <summary>
		/// Gets or sets the value of domain property ModuleAttribute.
		/// </summary>
		[global::System.ComponentModel.DefaultValueAttribute("")]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.CustomComponent/ModuleAttribute.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("c2018b68-0050-4019-b2ef-4b80e5eeebe8")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.CustomComponent/ModuleAttribute.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public global::System.String ModuleAttribute
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Reads the field directly. The handler's GetValue returns the same field, so both
				// routes give the same value.
				return this.moduleAttributePropertyStorage;
			}
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				// Setting goes through the handler so that ValueChanging and ValueChanged fire.
				// Writing the field directly would skip both.
				global::Pelredex.TorlaVo.CustomComponent.ModuleAttributePropertyHandler.Instance.SetValue(this, value);
			}
		}
		/// <summary>
		/// Value handler for the CustomComponent.ModuleAttribute domain property.
		/// </summary>
		internal sealed class ModuleAttributePropertyHandler : global::Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<global::Pelredex.TorlaVo.CustomComponent, global::System.String>
		{
			/// <summary>
			/// A private constructor means the static Instance below is the only handler object for
			/// ModuleAttribute.
			/// </summary>
			private ModuleAttributePropertyHandler() { }
			
			/// <summary>
			/// Gets the singleton instance of the CustomComponent.ModuleAttribute domain property value handler.
			/// </summary>
			public static readonly ModuleAttributePropertyHandler Instance = new ModuleAttributePropertyHandler();
			
			/// <summary>
			/// Gets the Id of the CustomComponent.ModuleAttribute domain property.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					// The returned id matches the ModuleAttribute DomainObjectId string,
					// c2018b68-0050-4019-b2ef-4b80e5eeebe8.
					return ModuleAttributeDomainPropertyId;
				}
			}
			
			/// <summary>
			/// Gets a strongly-typed value of the property on specified element.
			/// </summary>
			public override sealed global::System.String GetValue(global::Pelredex.TorlaVo.CustomComponent element)
			{
				// A null element throws ArgumentNullException before the field is read.
				if (element == null) throw new global::System.ArgumentNullException("element");
				return element.moduleAttributePropertyStorage;
			}
			
			/// <summary>
			/// Sets property value on an element.
			/// </summary>
			public override sealed void SetValue(global::Pelredex.TorlaVo.CustomComponent element, global::System.String newValue)
			{
				// Null element rejected. A null newValue is allowed and is stored as given.
				if (element == null) throw new global::System.ArgumentNullException("element");
				
				// The old value is the current field contents, read through GetValue.
				global::System.String oldValue = GetValue(element);
				// String != compares by value, ordinal and case-sensitive. Setting "abc" over
				// "abc" does nothing, and "ABC" over "abc" counts as a change. Null over "" is
				// also a change, because null and empty are unequal.
				if (newValue != oldValue)
				{
					// ValueChanging runs before the field is written, so anything reacting to it
					// still sees the old value on the element.
					ValueChanging(element, oldValue, newValue);
					element.moduleAttributePropertyStorage = newValue;
					// ValueChanged runs after the write, receiving both values, once for each real
					// change.
					ValueChanged(element, oldValue, newValue);
				}
			}
		}
		#endregion
		#region Domain roles
		/// <summary>
		/// Provides strongly-typed access to Ports property of the CustomComponentHasPorts relationship, which plays role Ports.
		/// </summary>
		public virtual global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.ComponentPort> Ports
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// A collection of ComponentPort elements linked by CustomComponentHasPorts, read
				// with this component in the CustomComponent role. Adding to it creates links in
				// the store.
				return GetRoleCollection<global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.ComponentPort>, global::Pelredex.TorlaVo.ComponentPort>(global::Pelredex.TorlaVo.CustomComponentHasPorts.CustomComponentDomainRoleId); 
			}
		}
		/// <summary>
		/// Provides strongly-typed access to ComponentModel property of the ComponentModelHasCustomComponents relationship, which plays role ComponentModel.
		/// </summary>
		public virtual global::Pelredex.TorlaVo.ComponentModel ComponentModel
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Returns the model at the other end of ComponentModelHasCustomComponents, with
				// this element in the CustomComponent role. The as-cast yields null when no such
				// link exists or the linked element isn't a ComponentModel.
				return global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetLinkedElement(this, global::Pelredex.TorlaVo.ComponentModelHasCustomComponents.CustomComponentDomainRoleId) as global::Pelredex.TorlaVo.ComponentModel; 
			}
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				// Hands the value to SetLinkedElement for this element's CustomComponent role, so
				// ownership is kept as a store link rather than in a field.
				global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetLinkedElement(this, global::Pelredex.TorlaVo.ComponentModelHasCustomComponents.CustomComponentDomainRoleId, value); 
			}
		}
		/// <summary>
		/// Provides strongly-typed access to Subclasses property of the Generalization relationship, which plays role Subclasses.
		/// </summary>
		public virtual global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.CustomComponent> Subclasses
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Note the role id: SuperclassDomainRoleId is the role this component plays in
				// Generalization links. The collection therefore holds the elements at the other
				// end, its subclasses.
				return GetRoleCollection<global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.CustomComponent>, global::Pelredex.TorlaVo.CustomComponent>(global::Pelredex.TorlaVo.Generalization.SuperclassDomainRoleId); 
			}
		}
		/// <summary>
		/// Provides strongly-typed access to Superclass property of the Generalization relationship, which plays role Superclass.
		/// </summary>
		public virtual global::Pelredex.TorlaVo.CustomComponent Superclass
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Here this component plays the Subclass role, so the single linked element at the
				// opposite end is its superclass. The result is null when there is none.
				return global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetLinkedElement(this, global::Pelredex.TorlaVo.Generalization.SubclassDomainRoleId) as global::Pelredex.TorlaVo.CustomComponent; 
			}
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				// Setting goes through SetLinkedElement on the Subclass role, the same role the
				// getter reads.
				global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetLinkedElement(this, global::Pelredex.TorlaVo.Generalization.SubclassDomainRoleId, value); 
			}
		}
		#endregion
		#region Merge methods
		/// <summary>
		/// Implements ModelElement.CanMerge(ProtoElementBase, ElementGroupPrototype).
		/// </summary>
		protected override bool CanMerge(global::Microsoft.VisualStudio.Modeling.ProtoElementBase rootElement, global::Microsoft.VisualStudio.Modeling.ElementGroupPrototype elementGroupPrototype)
  		{
  			// Same contract as ComponentModel.CanMerge: a null prototype throws, and a null root
  			// goes to the base rule.
  			if (elementGroupPrototype == null)
			{
				throw new global::System.ArgumentNullException("elementGroupPrototype");
			}
            if (rootElement != null) {
                global::Microsoft.VisualStudio.Modeling.DomainClassInfo rootType = Partition.DomainDataDirectory.GetDomainClass(rootElement.DomainClassId);
                // ComponentPort is abstract, so any accepted root belongs to some concrete class
                // derived from it, such as InPort.
                if (rootType.IsDerivedFrom(global::Pelredex.TorlaVo.ComponentPort.DomainClassId)) {
                    return true;
                }
            }
			// Roots that aren't ports fall back to ModelElement's merge rule.
			return base.CanMerge(rootElement, elementGroupPrototype);
  		}
  		/// <summary>
		/// Implements ModelElement.MergeRelate(ModelElement, ElementGroup).
		/// </summary>
		protected override void MergeRelate(global::Microsoft.VisualStudio.Modeling.ModelElement sourceElement, global::Microsoft.VisualStudio.Modeling.ElementGroup elementGroup)
		{
			// A null source element throws before any cast.
			if (sourceElement == null)
			{
				throw new global::System.ArgumentNullException("sourceElement");
			}
			// The as-cast accepts InPort and any other subclass of ComponentPort. Everything else
			// yields null.
			global::Pelredex.TorlaVo.ComponentPort tempTypedElement = sourceElement as global::Pelredex.TorlaVo.ComponentPort;
			if (tempTypedElement != null)
			{
				// Adding to Ports creates a CustomComponentHasPorts link, making the port owned by
				// this component.
				this.Ports.Add(tempTypedElement);
			}
			else
			{
                // Same rule as in ComponentModel: an ExtensionElement is skipped only when the
                // top-level transaction context contains this exact key.
                if (sourceElement is global::Microsoft.VisualStudio.Modeling.ExtensionElement &&
                   sourceElement.Store.TransactionManager.CurrentTransaction.TopLevelTransaction.Context.ContextInfo.ContainsKey("{9DAFD42A-DC0E-4d78-8C3F-8266B2CF8B33}"))
                {
                    return;
                }
				base.MergeRelate(sourceElement, elementGroup);
			}
		}
		/// <summary>
		/// Implements ModelElement.MergeDisconnect(ModelElement).
		/// </summary>
		protected override void MergeDisconnect(global::Microsoft.VisualStudio.Modeling.ModelElement sourceElement)
		{
			if (sourceElement == null)
			{
				throw new global::System.ArgumentNullException("sourceElement");
			}
			// Ports are unlinked here, and any other element goes to the base MergeDisconnect.
			global::Pelredex.TorlaVo.ComponentPort tempTypedElement = sourceElement as global::Pelredex.TorlaVo.ComponentPort;
			if (tempTypedElement != null)
			{
				// Deletes each CustomComponentHasPorts link between this component and the port.
				// The port element itself is not deleted by this method.
				foreach (global::Microsoft.VisualStudio.Modeling.ElementLink link in global::Pelredex.TorlaVo.CustomComponentHasPorts.GetLinks(this, tempTypedElement))
				{
					link.Delete(global::Pelredex.TorlaVo.CustomComponentHasPorts.CustomComponentDomainRoleId, global::Pelredex.TorlaVo.CustomComponentHasPorts.PortDomainRoleId);
				}
			}
			else
			{
				base.MergeDisconnect(sourceElement); 
			}
		}
		#endregion
	}

	/// <summary>
	/// Abstract DomainClass ComponentPort
	/// </summary>
	[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.ComponentPort.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("6464b211-71ab-412e-98ee-692779d26beb")]
	[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.ComponentPort.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.DomainModelOwnerAttribute(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	[global::System.CLSCompliant(true)]
	public abstract class ComponentPort : global::Pelredex.TorlaVo.NamedElement
	{
		#region Constructor, domain class Id
		
		/// <summary>
		/// ComponentPort domain class Id.
		/// </summary>
		public static readonly global::System.Guid DomainClassId = new global::System.Guid(0x6464b211, 0x71ab, 0x412e, 0x98, 0xee, 0x69, 0x27, 0x79, 0xd2, 0x6b, 0xeb);
	
		/// <summary>
		/// Initializes a new instance of <see cref="ComponentPort"/>.
		/// </summary>
		/// <param name="partition">Partition where instance should be created</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once instance is created.</param>
		protected ComponentPort(global::Microsoft.VisualStudio.Modeling.Partition partition, global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments) 
			: 
				base(partition, propertyAssignments)
		{
		}
		#endregion
		#region Domain roles
		/// <summary>
		/// Provides strongly-typed access to CustomComponent property of the CustomComponentHasPorts relationship, which plays role CustomComponent.
		/// </summary>
		public virtual global::Pelredex.TorlaVo.CustomComponent CustomComponent
		{
			// ComponentPort is abstract, and its only constructor is protected and takes a
			// partition, so ports are created through concrete subclasses such as InPort.
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Reads the owning component with this port in the Port role of
				// CustomComponentHasPorts. The result is null for a port not yet linked to a
				// component.
				return global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetLinkedElement(this, global::Pelredex.TorlaVo.CustomComponentHasPorts.PortDomainRoleId) as global::Pelredex.TorlaVo.CustomComponent; 
			}
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				// Sets the owner through the same Port role the getter reads, so the link is
				// stored in the store rather than in a field.
				global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetLinkedElement(this, global::Pelredex.TorlaVo.CustomComponentHasPorts.PortDomainRoleId, value); 
			}
		}
		#endregion
	}

	#region InPort domain class

	/// <summary>
	/// DomainClass InPort
	/// </summary>
	[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("8a02f523-3ab7-4bf9-a75e-34da08f4d748")]
	[global::System.CLSCompliant(true)]
	[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.InPort.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.InPort.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.DomainModelOwnerAttribute(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	public class InPort : global::Pelredex.TorlaVo.ComponentPort
	{
		#region Constructor, domain class Id
		
		/// <summary>
		/// InPort domain class Id.
		/// </summary>
		public static readonly global::System.Guid DomainClassId = new global::System.Guid(0x8a02f523, 0x3ab7, 0x4bf9, 0xa7, 0x5e, 0x34, 0xda, 0x08, 0xf4, 0xd7, 0x48);
		
		/// <summary>
		/// Implements ModelElement.ModelElement(Store, PropertyAssignment[]).
		/// </summary>
		public InPort(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
            : this(store != null ? store.DefaultPartitionForClass(DomainClassId) : null, propertyAssignments)
		{
		}
		
		/// <summary>
		/// Implements ModelElement.ModelElement(Partition, PropertyAssignment[]).
		/// </summary>
		public InPort(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
            : base(partition, propertyAssignments)
		{
		}
		#endregion
		#region Handling custom properties
		/// <summary>
		/// SubscribeInterface domain property Id.
		/// </summary>
		public static readonly global::System.Guid SubscribeInterfaceDomainPropertyId = new global::System.Guid(0x5b046ee6, 0x03ac, 0x486d, 0x9d, 0x5f, 0xf4, 0x1a, 0xcd, 0x31, 0x1b, 0x4e);
		/// <summary>
		/// Gets or sets the value of domain property SubscribeInterface.
		/// </summary>
		[global::System.ComponentModel.ReadOnlyAttribute(true)]
		[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("5b046ee6-03ac-486d-9d5f-f41acd311b4e")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.InPort/SubscribeInterface.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.InPort/SubscribeInterface.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainPropertyAttribute(Kind = global::Microsoft.VisualStudio.Modeling.DomainPropertyKind.Calculated)]
		public global::System.String SubscribeInterface
		{
			// This computed property has no setter. Each read derives it again from the port's
			// current Sources.
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Goes through the handler singleton, which null-checks and then calls
				// GetSubscribeInterfaceValue.
				return global::Pelredex.TorlaVo.InPort.SubscribeInterfacePropertyHandler.Instance.GetValue(this);
			}
		}
		
		/// <summary>
		/// Returns current value for property 'SubscribeInterface'.
		/// </summary>
		private string GetSubscribeInterfaceValue(InPort element)
		{
			
                // Reads the element parameter rather than this, but the handler passes the same
                // InPort as both, so they agree. Starting from empty means a port with no sources
                // reports an empty string.
                string publish = string.Empty;

                // Sources are the OutPorts connected to this port by Connection links in which
                // this port is the target.
                foreach (OutPort port in element.Sources)
                {
                    // Each pass overwrites publish, so the result is the PublishInterface of the
                    // last source in collection order. With sources A publishing IA and B
                    // publishing IB, the value is IB; with only A, it is IA.
                    publish = port.PublishInterface;
                }

                // If the last source's PublishInterface is null, null is returned, because nothing
                // here turns it into an empty string.
                return publish;
            }
		/// <summary>
		/// Value handler for the InPort.SubscribeInterface domain property.
		/// </summary>
		internal sealed class SubscribeInterfacePropertyHandler : global::Microsoft.VisualStudio.Modeling.CalculatedPropertyValueHandler<global::Pelredex.TorlaVo.InPort, global::System.String>
		{
			/// <summary>
			/// Singleton handler: private constructor, one shared Instance.
			/// </summary>
			private SubscribeInterfacePropertyHandler() { }
			
			/// <summary>
			/// Gets the singleton instance of the InPort.SubscribeInterface domain property value handler.
			/// </summary>
			public static readonly SubscribeInterfacePropertyHandler Instance = new SubscribeInterfacePropertyHandler();
			
			/// <summary>
			/// Gets the Id of the InPort.SubscribeInterface domain property.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					// Returns the SubscribeInterface id, whose value matches the property's
					// DomainObjectId string.
					return SubscribeInterfaceDomainPropertyId;
				}
			}
			
			/// <summary>
			/// Gets a strongly-typed value of the property on specified element.
			/// </summary>
			public override sealed global::System.String GetValue(global::Pelredex.TorlaVo.InPort element)
			{
				// A null element throws ArgumentNullException before any Sources are read.
				if (element == null) throw new global::System.ArgumentNullException("element");
				// The element is both the receiver and the argument of the call.
				return element.GetSubscribeInterfaceValue(element);
			}
		}
		#endregion
		#region Domain roles
		/// <summary>
		/// Provides strongly-typed access to Sources property of the Connection relationship, which plays role Sources.
		/// </summary>
		public virtual global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.OutPort> Sources
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Collects OutPorts through Connection links with this port in the Target role.
				// The collection is empty when nothing connects to the port, which is why
				// SubscribeInterface then stays empty.
				return GetRoleCollection<global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.OutPort>, global::Pelredex.TorlaVo.OutPort>(global::Pelredex.TorlaVo.Connection.TargetDomainRoleId); 
			}
		}
		#endregion
	}
	#endregion
}
