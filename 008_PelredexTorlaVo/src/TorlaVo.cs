#pragma warning disable 1591

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// DomainRelationship Connection.
	/// </summary>
	[Microsoft.VisualStudio.Modeling.DomainRelationshipAttribute()]
	[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("41c2e71f-e05f-47eb-ae30-039e949821ea")]
	[Microsoft.VisualStudio.Modeling.DomainModelOwnerAttribute(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.Connection.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.Connection.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[global::System.CLSCompliantAttribute(true)]
	public class Connection : global::Microsoft.VisualStudio.Modeling.ElementLink
	{
		#region Constants and Ids
		/// <summary>
		/// Connection domain class Id.
		/// </summary>
		public static readonly global::System.Guid DomainClassId = new global::System.Guid(0x41c2e71f, 0xe05f, 0x47eb, 0xae, 0x30, 0x03, 0x9e, 0x94, 0x98, 0x21, 0xea);
		/// <summary>
		/// Source domain role Id.
		/// </summary>
		public static readonly global::System.Guid SourceDomainRoleId = new global::System.Guid(0x9a70a51a, 0x3ea3, 0x41c5, 0x8d, 0x91, 0xf9, 0xcf, 0xd1, 0xca, 0x8b, 0x57);
		/// <summary>
		/// Target domain role Id.
		/// </summary>
		public static readonly global::System.Guid TargetDomainRoleId = new global::System.Guid(0x92746772, 0x87af, 0x4a83, 0xa9, 0x8f, 0xca, 0xe7, 0x40, 0xf8, 0x0d, 0xc5);
		/// <summary>
		/// SourceRoleName domain property Id.
		/// </summary>
		public static readonly global::System.Guid SourceRoleNameDomainPropertyId = new global::System.Guid(0x31d5ee57, 0x4bc7, 0x468b, 0xba, 0x59, 0x09, 0xe9, 0x9c, 0x39, 0x0c, 0x84);
		/// <summary>
		/// TargetRoleName domain property Id.
		/// </summary>
		public static readonly global::System.Guid TargetRoleNameDomainPropertyId = new global::System.Guid(0x226eeba6, 0xeb5a, 0x4fc4, 0x93, 0x59, 0x60, 0x1d, 0x26, 0xcd, 0x58, 0x1c);
		#endregion
		#region Constructor
		/// <summary>
		/// Creates a  instance.
		/// </summary>
		public Connection(global::Pelredex.TorlaVo.OutPort source, global::Pelredex.TorlaVo.InPort target) : 
				base((source != null ? source.Partition : null), new global::Microsoft.VisualStudio.Modeling.RoleAssignment[] {
					new global::Microsoft.VisualStudio.Modeling.RoleAssignment(global::Pelredex.TorlaVo.Connection.SourceDomainRoleId, source),
					new global::Microsoft.VisualStudio.Modeling.RoleAssignment(global::Pelredex.TorlaVo.Connection.TargetDomainRoleId, target)}, null)
		{
		}
		
		/// <summary>
		/// Creates a  instance.
		/// </summary>
		public Connection(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments) : 
				base((store != null ? store.DefaultPartitionForClass(global::Pelredex.TorlaVo.Connection.DomainClassId) : null), roleAssignments, null)
		{
		}
		
		/// <summary>
		/// Creates a  instance.
		/// </summary>
		public Connection(global::Microsoft.VisualStudio.Modeling.Store store, global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments, global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments) : 
				base((store != null ? store.DefaultPartitionForClass(global::Pelredex.TorlaVo.Connection.DomainClassId) : null), roleAssignments, propertyAssignments)
		{
		}
		
		/// <summary>
		/// Creates a  instance.
		/// </summary>
		public Connection(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments) : 
				base(partition, roleAssignments, null)
		{
		}
		
		/// <summary>
		/// Creates a  instance.
		/// </summary>
		public Connection(global::Microsoft.VisualStudio.Modeling.Partition partition, global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments, global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments) : 
				base(partition, roleAssignments, propertyAssignments)
		{
		}
		#endregion
		#region Domain Roles
		/// <summary>
		/// DomainRole Source, opposite is Targets
		/// </summary>
		[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("9a70a51a-3ea3-41c5-8d91-f9cfd1ca8b57")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.Connection/Source.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainRoleAttribute(global::Microsoft.VisualStudio.Modeling.DomainRoleOrder.Source, PropertyName="Targets", PropertyDisplayNameKey="Pelredex.TorlaVo.Connection/Source.PropertyDisplayName", PropagatesCopy=global::Microsoft.VisualStudio.Modeling.PropagatesCopyOption.DoNotPropagateCopy, Multiplicity=global::Microsoft.VisualStudio.Modeling.Multiplicity.ZeroMany)]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.Connection/Source.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public virtual global::Pelredex.TorlaVo.OutPort Source
		{
			// Reads and writes the OutPort at the Source end of this link. The role attribute
			// gives the opposite property name Targets and multiplicity ZeroMany, so one OutPort
			// can sit at the source of many Connection links.
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Asks the store for the element playing the source role of this particular link
				// and casts it directly, so a role player of another type raises
				// InvalidCastException here instead of returning null.
				return ((global::Pelredex.TorlaVo.OutPort)(((global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetRolePlayer(this, global::Pelredex.TorlaVo.Connection.SourceDomainRoleId)))));
			}
			// Assigning makes another OutPort the source end of this existing link. This setter
			// does not touch SourceRoleName or TargetRoleName.
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				// No field in this class holds the role player; the store keeps it, keyed by
				// SourceDomainRoleId, which is why both accessors go through DomainRoleInfo.
				global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetRolePlayer(this, global::Pelredex.TorlaVo.Connection.SourceDomainRoleId, value);
			}
		}

		/// <summary>
		/// Helper function to get link with role player OutPort
		/// </summary>
		[global::System.Diagnostics.DebuggerStepThrough]
		public static global::Pelredex.TorlaVo.OutPort GetSource(global::Pelredex.TorlaVo.InPort element)
		{
			// Finds the OutPort linked to an InPort by starting from the role the InPort plays,
			// the target role, and following the Connection to the opposite end. The as cast turns
			// a linked element of any other type into null, so callers should be ready for null.
			return ((global::Pelredex.TorlaVo.OutPort)(((global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetLinkedElement(element, global::Pelredex.TorlaVo.Connection.TargetDomainRoleId) as global::Pelredex.TorlaVo.OutPort))));
		}
		
		/// <summary>
		/// Helper function to set link with role player OutPort
		/// </summary>
		[global::System.Diagnostics.DebuggerStepThrough]
		public static void SetSource(global::Pelredex.TorlaVo.InPort element, global::Pelredex.TorlaVo.OutPort newSource)
		{
			// Sets the OutPort on the far side of an InPort. The id passed is TargetDomainRoleId,
			// the role the InPort itself plays, matching the lookup in GetSource rather than
			// naming the role of the new source.
			global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetLinkedElement(element, global::Pelredex.TorlaVo.Connection.TargetDomainRoleId, newSource);
		}
		
		/// <summary>
		/// DomainRole Target, opposite is Source
		/// </summary>
		[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("92746772-87af-4a83-a98f-cae740f80dc5")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.Connection/Target.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.DomainRoleAttribute(global::Microsoft.VisualStudio.Modeling.DomainRoleOrder.Target, PropertyName="Source", PropertyDisplayNameKey="Pelredex.TorlaVo.Connection/Target.PropertyDisplayName", PropagatesCopy=global::Microsoft.VisualStudio.Modeling.PropagatesCopyOption.DoNotPropagateCopy, Multiplicity=global::Microsoft.VisualStudio.Modeling.Multiplicity.One)]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.Connection/Target.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public virtual global::Pelredex.TorlaVo.InPort Target
		{
			// The InPort at the Target end. The role is declared with multiplicity One and
			// opposite property Source, so an InPort is expected to have a single incoming
			// Connection, which GetLinkToSource asserts in debug builds.
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Same lookup as Source but keyed by TargetDomainRoleId; the direct cast throws if
				// the role player is not an InPort.
				return ((global::Pelredex.TorlaVo.InPort)(((global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetRolePlayer(this, global::Pelredex.TorlaVo.Connection.TargetDomainRoleId)))));
			}
			// Reassigns the target end of this link to another InPort, again leaving the two role
			// name strings as they are.
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetRolePlayer(this, global::Pelredex.TorlaVo.Connection.TargetDomainRoleId, value);
			}
		}

		/// <summary>
		/// Helper function to get links with role player InPort
		/// </summary>
		[global::System.Diagnostics.DebuggerStepThrough]
		public static global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.InPort> GetTargets(global::Pelredex.TorlaVo.OutPort element)
		{
			// Returns the InPorts reached from an OutPort by passing SourceDomainRoleId, the role
			// the OutPort plays, so the collection holds the opposite ends. Example: an OutPort
			// linked to InPorts A and B gives a two-element collection of A and B, while
			// GetLinksToTargets on the same port gives the two Connection objects instead.
			return global::Microsoft.VisualStudio.Modeling.ModelElement.GetRoleCollection<global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.InPort>, global::Pelredex.TorlaVo.InPort>(element, Connection.SourceDomainRoleId);
		}
		#endregion
		#region Domain Properties
		/// <summary>
		/// Single shared handler for SourceRoleName. The public setter funnels every write through
		/// it, so the base class's ValueChanging and ValueChanged run around each update of the
		/// backing field.
		/// </summary>
		internal sealed class SourceRoleNamePropertyHandler : global::Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<global::Pelredex.TorlaVo.Connection, string>
		{
			/// <summary>
			/// Private, so the static Instance field is the only object of this type.
			/// </summary>
			private SourceRoleNamePropertyHandler()
			{
			}
			
			/// <summary>
			/// Tells the base handler which domain property it serves; the value is the same GUID
			/// given in the SourceRoleName property's DomainObjectIdAttribute.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Connection.SourceRoleNameDomainPropertyId;
				}
			}
			
			#region Value Handling
			/// <summary>
			/// Reads the private backing field of the given link directly, which the nested class
			/// may do because a nested type can reach its enclosing class's private members.
			/// </summary>
			public sealed override string GetValue(global::Pelredex.TorlaVo.Connection element)
			{
				// A null link is rejected with ArgumentNullException before the field access is
				// attempted.
				if ((element == null))
				{
					throw new global::System.ArgumentNullException("element");
				}
				return element.sourceRoleNamePropertyStorage;
			}
			
			/// <summary>
			/// Writes only when the value differs, and brackets the assignment with ValueChanging
			/// before and ValueChanged after.
			/// </summary>
			public sealed override void SetValue(global::Pelredex.TorlaVo.Connection element, string newValue) 
			{
				if ((element == null))
				{
					throw new global::System.ArgumentNullException("element");
				}
				// The old value is fetched through GetValue, so the null check runs again there,
				// and the comparison below always sees the currently stored string.
				string oldValue = GetValue(element);
				// C# string inequality compares contents ordinally: setting "out" when "out" is
				// stored does nothing and raises no notifications, while "Out" over "out" counts
				// as a change. Null is accepted as a new value and differs from the empty default.
				if ((newValue != oldValue))
				{
					// Raised before the field changes, so anything listening still sees the old
					// value on the element.
					ValueChanging(element, oldValue, newValue);
					element.sourceRoleNamePropertyStorage = newValue;
					// Raised after the assignment with both values, so listeners see the new
					// string on the element.
					ValueChanged(element, oldValue, newValue);
				}
			}
			
			/// <summary>
			/// Created once when the type is initialized and shared by every Connection; the
			/// handler keeps no per-link state and works only on the link passed to it.
			/// </summary>
			public static readonly global::Pelredex.TorlaVo.Connection.SourceRoleNamePropertyHandler Instance = new global::Pelredex.TorlaVo.Connection.SourceRoleNamePropertyHandler();
			#endregion
		}

		/// <summary>
		/// Storage for SourceRoleName
		/// </summary>
		private string sourceRoleNamePropertyStorage = string.Empty;

		/// <summary>
		/// Domain Property SourceRoleName.
		/// Description for Pelredex.TorlaVo.Connection/SourceRoleName.Description
		/// </summary>
		[global::System.ComponentModel.DefaultValueAttribute("")]
		[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("31d5ee57-4bc7-468b-ba59-09e99c390c84")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.Connection/SourceRoleName.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.Connection/SourceRoleName.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string SourceRoleName
		{
			// Domain property SourceRoleName. It starts as string.Empty, which matches the empty
			// DefaultValueAttribute.
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Reads the field without the handler, so reading raises no events.
				return this.sourceRoleNamePropertyStorage;
			}
			// Writes go through the handler instead of the field so that change notifications
			// fire; assigning the field directly would skip them.
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				global::Pelredex.TorlaVo.Connection.SourceRoleNamePropertyHandler.Instance.SetValue(this, value);
			}
		}
		
		/// <summary>
		/// Counterpart of SourceRoleNamePropertyHandler for TargetRoleName: the same null check and
		/// the same compare-then-notify order, but bound to targetRoleNamePropertyStorage and
		/// TargetRoleNameDomainPropertyId.
		/// </summary>
		internal sealed class TargetRoleNamePropertyHandler : global::Microsoft.VisualStudio.Modeling.DomainPropertyValueHandler<global::Pelredex.TorlaVo.Connection, string>
		{
			private TargetRoleNamePropertyHandler()
			{
			}
			
			/// <summary>
			/// Returns TargetRoleNameDomainPropertyId, the same GUID given in the TargetRoleName
			/// property's DomainObjectIdAttribute.
			/// </summary>
			public sealed override global::System.Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					return global::Pelredex.TorlaVo.Connection.TargetRoleNameDomainPropertyId;
				}
			}
			
			#region Value Handling
			/// <summary>
			/// Returns the backing field of the given link; a null link throws
			/// ArgumentNullException.
			/// </summary>
			public sealed override string GetValue(global::Pelredex.TorlaVo.Connection element)
			{
				if ((element == null))
				{
					throw new global::System.ArgumentNullException("element");
				}
				return element.targetRoleNamePropertyStorage;
			}
			
			/// <summary>
			/// Example: with "in" stored, SetValue(link, "in") returns without events;
			/// SetValue(link, "data") raises ValueChanging with ("in", "data"), stores "data", then
			/// raises ValueChanged with the same pair.
			/// </summary>
			public sealed override void SetValue(global::Pelredex.TorlaVo.Connection element, string newValue) 
			{
				if ((element == null))
				{
					throw new global::System.ArgumentNullException("element");
				}
				string oldValue = GetValue(element);
				// As in the SourceRoleName handler, an equal string skips both notifications and
				// leaves the field untouched.
				if ((newValue != oldValue))
				{
					ValueChanging(element, oldValue, newValue);
					element.targetRoleNamePropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}
			
			/// <summary>
			/// Single shared instance used by the TargetRoleName setter.
			/// </summary>
			public static readonly global::Pelredex.TorlaVo.Connection.TargetRoleNamePropertyHandler Instance = new global::Pelredex.TorlaVo.Connection.TargetRoleNamePropertyHandler();
			#endregion
		}

		/// <summary>
		/// Storage for TargetRoleName
		/// </summary>
		private string targetRoleNamePropertyStorage = string.Empty;

		/// <summary>
		/// Domain Property TargetRoleName.
		/// Description for Pelredex.TorlaVo.Connection/TargetRoleName.Description
		/// </summary>
		[global::System.ComponentModel.DefaultValueAttribute("")]
		[Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("226eeba6-eb5a-4fc4-9359-601d26cd581c")]
		[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.Connection/TargetRoleName.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.Connection/TargetRoleName.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		public string TargetRoleName
		{
			// Domain property TargetRoleName, empty by default like SourceRoleName.
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.targetRoleNamePropertyStorage;
			}
			// Routed through the handler, so an unchanged value is ignored and a changed one is
			// announced.
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				global::Pelredex.TorlaVo.Connection.TargetRoleNamePropertyHandler.Instance.SetValue(this, value);
			}
		}
		#endregion
		#region Load, Create and Remove helpers
		#region GetLinksToTargets helpers
		/// <summary>
		/// Returns a list of  links for OutPort
		/// </summary>
		/// <returns>List of  links</returns>
		[global::System.Diagnostics.DebuggerStepThrough]
		public static global::System.Collections.ObjectModel.ReadOnlyCollection<global::Pelredex.TorlaVo.Connection> GetLinksToTargets(global::Pelredex.TorlaVo.OutPort sourceInstance)
		{
				// Returns the Connection link objects, not the InPorts, for every link in which
				// the given OutPort plays the source role.
				return global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.Connection>(sourceInstance, global::Pelredex.TorlaVo.Connection.SourceDomainRoleId);
		}
		#endregion
		#region GetLinkToSource helpers
		/// <summary>
		/// Returns a  instance for InPort
		/// </summary>
		/// <returns> instance</returns>
		[global::System.Diagnostics.DebuggerStepThrough]
		public static global::Pelredex.TorlaVo.Connection GetLinkToSource(global::Pelredex.TorlaVo.InPort targetInstance)
		{
			// Lists links in which the InPort plays the target role; because that role has
			// multiplicity One, the list is expected to hold at most one Connection.
			global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.Connection> linksToSource = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.Connection>(targetInstance, global::Pelredex.TorlaVo.Connection.TargetDomainRoleId);
			// Debug.Assert is compiled only into debug builds, so a release build skips this check
			// and returns the first of several links.
			global::System.Diagnostics.Debug.Assert(linksToSource.Count <= 1, "Multiplicity of Target not obeyed.");
			// An InPort with no incoming Connection yields null rather than an exception.
			if ((linksToSource.Count == 0))
			{
				return null;
			}
			return linksToSource[0];
		}
		#endregion
		#region GetLinks helpers
		/// <summary>
		/// Returns a list of links between given instances
		/// </summary>
		/// <returns>List of links</returns>
		[global::System.Diagnostics.DebuggerStepThrough]
		public static global::System.Collections.ObjectModel.ReadOnlyCollection<global::Pelredex.TorlaVo.Connection> GetLinks(global::Pelredex.TorlaVo.OutPort source, global::Pelredex.TorlaVo.InPort target)
		{
			// Collects every Connection from source to target, so duplicate links between the same
			// two ports all appear. Example: source links to A, B and A again; GetLinks(source, A)
			// returns both A links in the order the store lists them, and GetLinks(source, C)
			// returns an empty collection.
			global::System.Collections.Generic.List<global::Pelredex.TorlaVo.Connection> result = new global::System.Collections.Generic.List<global::Pelredex.TorlaVo.Connection>();
			// Starts from the source side and filters by target, so the work grows with the number
			// of outgoing links of source.
			global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.Connection> elementLinks = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.Connection>(source, global::Pelredex.TorlaVo.Connection.SourceDomainRoleId);
			foreach (global::Pelredex.TorlaVo.Connection link in elementLinks)
			{
				// Equals is called on target, so target must be non-null whenever source has any
				// links; otherwise a NullReferenceException is thrown.
				if (target.Equals(link.Target))
				{
					result.Add(link);
				}
			}
			// AsReadOnly wraps the freshly built list, so callers cannot add or remove entries,
			// and the result does not follow later changes to the model.
			return result.AsReadOnly();
		}
		#endregion
		#region GetLink helpers
		/// <summary>
		/// Returns the first  link between given instances
		/// </summary>
		/// <returns>First </returns>
		[global::System.Diagnostics.DebuggerStepThrough]
		public static global::Pelredex.TorlaVo.Connection GetLink(global::Pelredex.TorlaVo.OutPort source, global::Pelredex.TorlaVo.InPort target)
		{
			// Same scan as GetLinks but stops at the first match without building a list,
			// returning the earliest matching link in the store's order.
			global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.Connection> elementLinks = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.Connection>(source, global::Pelredex.TorlaVo.Connection.SourceDomainRoleId);
			foreach (global::Pelredex.TorlaVo.Connection link in elementLinks)
			{
				// As in GetLinks, target must not be null once source has links.
				if (target.Equals(link.Target))
				{
					return link;
				}
			}
			// Reached when no link from source ends at target, including when source has no links
			// at all.
			return null;
		}
		#endregion
		#endregion
	}

    /// <summary>
    /// DomainRelationship CustomComponentHasPorts.
    /// </summary>
    [Microsoft.VisualStudio.Modeling.DomainRelationshipAttribute(IsEmbedding=true)]
    [Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("6678adab-69ac-4914-a5d4-9f99e84c0e7e")]
    [Microsoft.VisualStudio.Modeling.DomainModelOwnerAttribute(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
    [Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.CustomComponentHasPorts.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
    [Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.CustomComponentHasPorts.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
    [global::System.CLSCompliantAttribute(true)]
    public class CustomComponentHasPorts : global::Microsoft.VisualStudio.Modeling.ElementLink
    {
        #region Constants and Ids
        /// <summary>
        /// CustomComponentHasPorts domain class Id.
        /// </summary>
        public static readonly global::System.Guid DomainClassId = new global::System.Guid(0x6678adab, 0x69ac, 0x4914, 0xa5, 0xd4, 0x9f, 0x99, 0xe8, 0x4c, 0x0e, 0x7e);
        /// <summary>
        /// CustomComponent domain role Id.
        /// </summary>
        public static readonly global::System.Guid CustomComponentDomainRoleId = new global::System.Guid(0x77a7fd62, 0x1442, 0x4026, 0xa3, 0x7d, 0x25, 0xa2, 0x23, 0xbf, 0xa9, 0xa0);
        /// <summary>
        /// Port domain role Id.
        /// </summary>
        public static readonly global::System.Guid PortDomainRoleId = new global::System.Guid(0xbcc8e8d5, 0x86af, 0x49d5, 0x9f, 0x4c, 0x08, 0xca, 0xc4, 0x98, 0x2e, 0x67);
        #endregion
    	#region Constructor
        /// <summary>
        /// Creates a  instance.
        /// </summary>
        public CustomComponentHasPorts(global::Pelredex.TorlaVo.CustomComponent source, global::Pelredex.TorlaVo.ComponentPort target) : 
                base((source != null ? source.Partition : null), new global::Microsoft.VisualStudio.Modeling.RoleAssignment[] {
                            new global::Microsoft.VisualStudio.Modeling.RoleAssignment(global::Pelredex.TorlaVo.CustomComponentHasPorts.CustomComponentDomainRoleId, source),
                            new global::Microsoft.VisualStudio.Modeling.RoleAssignment(global::Pelredex.TorlaVo.CustomComponentHasPorts.PortDomainRoleId, target)}, null)
        {
        }
        
        /// <summary>
        /// Creates a  instance.
        /// </summary>
        public CustomComponentHasPorts(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments) : 
                base((store != null ? store.DefaultPartitionForClass(global::Pelredex.TorlaVo.CustomComponentHasPorts.DomainClassId) : null), roleAssignments, null)
        {
        }
        
        /// <summary>
        /// Creates a  instance.
        /// </summary>
        public CustomComponentHasPorts(global::Microsoft.VisualStudio.Modeling.Store store, global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments, global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments) : 
                base((store != null ? store.DefaultPartitionForClass(global::Pelredex.TorlaVo.CustomComponentHasPorts.DomainClassId) : null), roleAssignments, propertyAssignments)
        {
        }
        
        /// <summary>
        /// Creates a  instance.
        /// </summary>
        public CustomComponentHasPorts(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments) : 
                base(partition, roleAssignments, null)
        {
        }
        
        /// <summary>
        /// Creates a  instance.
        /// </summary>
        public CustomComponentHasPorts(global::Microsoft.VisualStudio.Modeling.Partition partition, global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments, global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments) : 
                base(partition, roleAssignments, propertyAssignments)
        {
        }
        #endregion
    	#region Domain Roles
    
        /// <summary>
        /// DomainRole CustomComponent, opposite is Ports
        /// </summary>
        [Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("77a7fd62-1442-4026-a37d-25a223bfa9a0")]
        [Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.CustomComponentHasPorts/CustomComponent.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
        [Microsoft.VisualStudio.Modeling.DomainRoleAttribute(global::Microsoft.VisualStudio.Modeling.DomainRoleOrder.Source, PropertyName="Ports", PropertyDisplayNameKey="Pelredex.TorlaVo.CustomComponentHasPorts/CustomComponent.PropertyDisplayName", PropagatesCopy=global::Microsoft.VisualStudio.Modeling.PropagatesCopyOption.PropagateCopyToLinkAndOppositeRolePlayer, Multiplicity=global::Microsoft.VisualStudio.Modeling.Multiplicity.ZeroMany)]
        [Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.CustomComponentHasPorts/CustomComponent.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
        public virtual global::Pelredex.TorlaVo.CustomComponent CustomComponent
        {
            // The owning CustomComponent at the Source end of the embedding. ZeroMany with
            // opposite property Ports lets one component own any number of ports, and copying the
            // component copies this link and the port at its other end.
            [global::System.Diagnostics.DebuggerStepThrough]
            get
            {
                // The cast is direct, so a role player that is not a CustomComponent throws
                // InvalidCastException.
                return ((global::Pelredex.TorlaVo.CustomComponent)(((global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetRolePlayer(this, global::Pelredex.TorlaVo.CustomComponentHasPorts.CustomComponentDomainRoleId)))));
            }
            // Assigning makes another CustomComponent the owner end of this same link.
            [global::System.Diagnostics.DebuggerStepThrough]
            set
            {
                global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetRolePlayer(this, global::Pelredex.TorlaVo.CustomComponentHasPorts.CustomComponentDomainRoleId, value);
            }
        }

        /// <summary>
        /// Helper function to get link with role player CustomComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerStepThrough]
        public static global::Pelredex.TorlaVo.CustomComponent GetCustomComponent(global::Pelredex.TorlaVo.ComponentPort element)
        {
            // Finds a port's owner by following the link from the role the port plays,
            // PortDomainRoleId; the as cast yields null for a linked element of another type.
            return ((global::Pelredex.TorlaVo.CustomComponent)(((global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetLinkedElement(element, global::Pelredex.TorlaVo.CustomComponentHasPorts.PortDomainRoleId) as global::Pelredex.TorlaVo.CustomComponent))));
        }
        
        /// <summary>
        /// Helper function to set link with role player CustomComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerStepThrough]
        public static void SetCustomComponent(global::Pelredex.TorlaVo.ComponentPort element, global::Pelredex.TorlaVo.CustomComponent newCustomComponent)
        {
            // Replaces the owner on the far side of the port; as in the getter, the id passed is
            // the role the port itself plays.
            global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetLinkedElement(element, global::Pelredex.TorlaVo.CustomComponentHasPorts.PortDomainRoleId, newCustomComponent);
        }
        
        /// <summary>
        /// DomainRole Port, opposite is CustomComponent
        /// </summary>
        [Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("bcc8e8d5-86af-49d5-9f4c-08cac4982e67")]
        [Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.CustomComponentHasPorts/Port.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
        [Microsoft.VisualStudio.Modeling.DomainRoleAttribute(global::Microsoft.VisualStudio.Modeling.DomainRoleOrder.Target, PropertyName="CustomComponent", PropertyDisplayNameKey="Pelredex.TorlaVo.CustomComponentHasPorts/Port.PropertyDisplayName", PropagatesDelete=true, PropagatesCopy=global::Microsoft.VisualStudio.Modeling.PropagatesCopyOption.DoNotPropagateCopy, Multiplicity=global::Microsoft.VisualStudio.Modeling.Multiplicity.One)]
        [Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.CustomComponentHasPorts/Port.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
        public virtual global::Pelredex.TorlaVo.ComponentPort Port
        {
            // The owned ComponentPort. The role has multiplicity One, so a port is expected to
            // have a single owning component, and it is marked PropagatesDelete with
            // DoNotPropagateCopy, which sets how the store carries deletes and copies through this
            // link for the port end.
            [global::System.Diagnostics.DebuggerStepThrough]
            get
            {
                // The cast is direct, so a role player that is not a ComponentPort throws
                // InvalidCastException.
                return ((global::Pelredex.TorlaVo.ComponentPort)(((global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetRolePlayer(this, global::Pelredex.TorlaVo.CustomComponentHasPorts.PortDomainRoleId)))));
            }
            // Assigning swaps which port this link embeds.
            [global::System.Diagnostics.DebuggerStepThrough]
            set
            {
                global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetRolePlayer(this, global::Pelredex.TorlaVo.CustomComponentHasPorts.PortDomainRoleId, value);
            }
        }

        /// <summary>
        /// Helper function to get links with role player ComponentPort
        /// </summary>
        [global::System.Diagnostics.DebuggerStepThrough]
        public static global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.ComponentPort> GetPorts(global::Pelredex.TorlaVo.CustomComponent element)
        {
            // Returns the ports owned by a component, found through the role the component plays;
            // GetLinksToPorts returns the link objects for the same pairs.
            return global::Microsoft.VisualStudio.Modeling.ModelElement.GetRoleCollection<global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.ComponentPort>, global::Pelredex.TorlaVo.ComponentPort>(element, CustomComponentHasPorts.CustomComponentDomainRoleId);
        }
        #endregion
        #region Load, Create and Remove helpers
        #region GetLinksToPorts helpers
        /// <summary>
        /// Returns a list of  links for CustomComponent
        /// </summary>
        /// <returns>List of  links</returns>
        [global::System.Diagnostics.DebuggerStepThrough]
        public static global::System.Collections.ObjectModel.ReadOnlyCollection<global::Pelredex.TorlaVo.CustomComponentHasPorts> GetLinksToPorts(
                    global::Pelredex.TorlaVo.CustomComponent customComponentInstance)
        {
                // Every CustomComponentHasPorts link in which the component plays the owner role,
                // as a read-only collection of links.
                return global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.CustomComponentHasPorts>(customComponentInstance, global::Pelredex.TorlaVo.CustomComponentHasPorts.CustomComponentDomainRoleId);
        }
        #endregion
        #region GetLinkToCustomComponent helpers
        /// <summary>
        /// Returns a  instance for ComponentPort
        /// </summary>
        /// <returns> instance</returns>
        [global::System.Diagnostics.DebuggerStepThrough]
        public static global::Pelredex.TorlaVo.CustomComponentHasPorts GetLinkToCustomComponent(
                    global::Pelredex.TorlaVo.ComponentPort portInstance)
        {
                // Links in which the port plays its role; at most one is expected because the Port
                // role has multiplicity One.
                global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.CustomComponentHasPorts> linksToCustomComponent = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.CustomComponentHasPorts>(portInstance, global::Pelredex.TorlaVo.CustomComponentHasPorts.PortDomainRoleId);
                // Checked only in debug builds; a release build returns the first link even when
                // there are several.
                global::System.Diagnostics.Debug.Assert(linksToCustomComponent.Count <= 1, "Multiplicity of Port not obeyed.");
                // A port with no owner link gives null.
                if (linksToCustomComponent.Count == 0)
                {
                    return null;
                }
                return linksToCustomComponent[0];
        }
        #endregion
        #region GetLinks helpers
        /// <summary>
        /// Returns a list of links between given instances
        /// </summary>
        /// <returns>List of links</returns>
        [global::System.Diagnostics.DebuggerStepThrough]
        public static global::System.Collections.ObjectModel.ReadOnlyCollection<global::Pelredex.TorlaVo.CustomComponentHasPorts> GetLinks(
                    global::Pelredex.TorlaVo.CustomComponent source, 
                    global::Pelredex.TorlaVo.ComponentPort target)
        {
                // Filters the component's links by port and keeps every match in the store's
                // order, so duplicates all appear.
                global::System.Collections.Generic.List<global::Pelredex.TorlaVo.CustomComponentHasPorts> result = new global::System.Collections.Generic.List<global::Pelredex.TorlaVo.CustomComponentHasPorts>();
                global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.CustomComponentHasPorts> elementLinks = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.CustomComponentHasPorts>(source, global::Pelredex.TorlaVo.CustomComponentHasPorts.CustomComponentDomainRoleId);
                foreach (global::Pelredex.TorlaVo.CustomComponentHasPorts link in elementLinks)
                {
                    // Equals runs on target, so target must be non-null whenever source owns any
                    // ports.
                    if (target.Equals(link.Port))
                    {
                        result.Add(link);
                    }
                }
                // A read-only wrapper over a new list, which later model changes do not update.
                return result.AsReadOnly();
        }
        #endregion
        #region GetLink helpers
        /// <summary>
        /// Returns the first  link between given instances
        /// </summary>
        /// <returns>First </returns>
        [global::System.Diagnostics.DebuggerStepThrough]
        public static global::Pelredex.TorlaVo.CustomComponentHasPorts GetLink(
                    global::Pelredex.TorlaVo.CustomComponent source, 
                    global::Pelredex.TorlaVo.ComponentPort target)
        {
                // Returns the first link from source that embeds target, scanning in the store's
                // order.
                global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.CustomComponentHasPorts> elementLinks = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.CustomComponentHasPorts>(source, global::Pelredex.TorlaVo.CustomComponentHasPorts.CustomComponentDomainRoleId);
                foreach (global::Pelredex.TorlaVo.CustomComponentHasPorts link in elementLinks)
                {
                    if (target.Equals(link.Port))
                    {
                        return link;
                    }
                }
                // Reached when source does not own target through any link.
                return null;
        }
        #endregion
        #endregion
    }
}
#pragma warning restore 1591
