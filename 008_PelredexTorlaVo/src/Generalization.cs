using System;
using System.Diagnostics;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Design;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Relationship Generalization.
	/// </summary>
	[CLSCompliant(true)]
	[DomainObjectId("18669423-c238-4568-8fe6-e4eef59b4857")]
	[DomainRelationship]
	[DomainModelOwner(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	[DisplayNameResource("Pelredex.TorlaVo.Generalization.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DescriptionResource("Pelredex.TorlaVo.Generalization.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	public class Generalization : ElementLink
	{
		#region Constructors and domain class Id
		/// <summary>
		/// Generalization domain class Id.
		/// </summary>
		public static readonly global::System.Guid DomainClassId = new global::System.Guid(0x18669423, 0xc238, 0x4568, 0x8f, 0xe6, 0xe4, 0xee, 0xf5, 0x9b, 0x48, 0x57);

		/// <summary>
		/// Generalization domain role id for 'Superclass' role.
		/// </summary>
		public static readonly global::System.Guid SuperclassDomainRoleId = new global::System.Guid(0x7a320ac0, 0x99bd, 0x4062, 0xbf, 0xe7, 0xff, 0x3f, 0x4a, 0xf6, 0x0e, 0xb8);
		/// <summary>
		/// Generalization domain role id for 'Subclass' role.
		/// </summary>
		public static readonly global::System.Guid SubclassDomainRoleId = new global::System.Guid(0x725c02a5, 0xdaeb, 0x4f8f, 0xaa, 0x66, 0x7a, 0x0b, 0x99, 0x4e, 0x2a, 0xc6);
	
		/// <summary>
		/// Initializes a new instance of <see cref="Generalization"/>.
		/// </summary>
		/// <param name="source">Role player for domain role 'Superclass'.</param>
		/// <param name="target">Role player for domain role 'Subclass'.</param>
		public Generalization(global::Pelredex.TorlaVo.CustomComponent source, global::Pelredex.TorlaVo.CustomComponent target)
			: 
				base((source == null ? null : source.Partition),
					new global::Microsoft.VisualStudio.Modeling.RoleAssignment[] {
						new global::Microsoft.VisualStudio.Modeling.RoleAssignment(SuperclassDomainRoleId, source),
						new global::Microsoft.VisualStudio.Modeling.RoleAssignment(SubclassDomainRoleId, target) },
					null)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="Generalization"/>.
		/// </summary>
		/// <param name="store">The <see cref="global::Microsoft.VisualStudio.Modeling.Store"/> where the element is to be created.</param>
		/// <param name="roleAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.RoleAssignment">role assignments</see> for the new <see cref="Generalization"/>.</param>
		public Generalization(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments)
			: this((store == null ? null : store.DefaultPartitionForClass(DomainClassId)), roleAssignments, null)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="Generalization"/>.
		/// </summary>
		/// <param name="store">The <see cref="global::Microsoft.VisualStudio.Modeling.Store"/> where the element is to be created.</param>
		/// <param name="roleAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.RoleAssignment">role assignments</see> for the new <see cref="Generalization"/>.</param>
		/// <param name="propertyAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.PropertyAssignment">property assignments</see> for the new <see cref="Generalization"/>.</param>
		public Generalization(global::Microsoft.VisualStudio.Modeling.Store store, global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments, global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store == null ? null : store.DefaultPartitionForClass(DomainClassId)), roleAssignments, propertyAssignments)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="Generalization"/>.
		/// </summary>
		/// <param name="partition"><see cref="global::Microsoft.VisualStudio.Modeling.Partition"/> where new element is to be created.</param>
		/// <param name="roleAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.RoleAssignment">role assignments</see> for the new <see cref="Generalization"/>.</param>
		public Generalization(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments)
			: this(partition, roleAssignments, null)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="Generalization"/>.
		/// </summary>
		/// <param name="partition"><see cref="global::Microsoft.VisualStudio.Modeling.Partition"/> where new element is to be created.</param>
		/// <param name="roleAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.RoleAssignment">role assignments</see> for the new <see cref="Generalization"/>.</param>
		/// <param name="propertyAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.PropertyAssignment">property assignments</see> for the new <see cref="Generalization"/>.</param>
		public Generalization(global::Microsoft.VisualStudio.Modeling.Partition partition, global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments, global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: 
				base(partition, roleAssignments, propertyAssignments)
		{
		}
		#endregion
		
		#region Role properties
		/// <summary>
		/// Gets or sets the role player for the 'Superclass' domain role.
		/// </summary>
		[DisplayNameResource("Pelredex.TorlaVo.Generalization/Superclass.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[DescriptionResource("Pelredex.TorlaVo.Generalization/Superclass.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[DomainObjectId("7a320ac0-99bd-4062-bfe7-ff3f4af60eb8")]
		[DomainRole(DomainRoleOrder.Source, PropertyName="Subclasses", PropertyDisplayNameKey="Pelredex.TorlaVo.Generalization/Superclass.PropertyDisplayName", PropagatesCopy=PropagatesCopyOption.DoNotPropagateCopy, Multiplicity=Multiplicity.ZeroMany)]
		public virtual global::Pelredex.TorlaVo.CustomComponent Superclass
		{
			[DebuggerStepThrough()]
			get
			{
				// Superclass is the source role and ZeroMany, so one component can be the base of
				// many. The relationship is not embedding and neither role propagates delete.
				// Deleting this link therefore leaves both components in place. Neither role
				// propagates copy, so copying a component drops its generalization links.
				return (global::Pelredex.TorlaVo.CustomComponent)global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetRolePlayer(this, SuperclassDomainRoleId);
			}
			[DebuggerStepThrough()]
			set
			{
				global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetRolePlayer(this, SuperclassDomainRoleId, value);
			}
		}
		
		/// <summary>
		/// Gets the linked element of Generalization instance.
		/// </summary>		
		/// <param name="element">The instance of Generalization.</param>
		[DebuggerStepThrough()]
		public static global::Pelredex.TorlaVo.CustomComponent GetSuperclass(global::Pelredex.TorlaVo.CustomComponent element)
		{
			// Both roles are played by CustomComponent, so only the role id sets the direction.
			// Here element is taken as the Subclass, and its Superclass is returned. Using
			// SuperclassDomainRoleId instead would return one of its subclasses. Returns null for
			// a component with no superclass.
			return (global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetLinkedElement(element, SubclassDomainRoleId) as global::Pelredex.TorlaVo.CustomComponent);
		}
		
		/// <summary>
		/// Sets the linked element of Generalization instance.
		/// </summary>
		/// <param name="element">The instance of Generalization.</param>
		/// <param name="newSuperclass">The new linked element.</param>
		[DebuggerStepThrough()]
		public static void SetSuperclass(global::Pelredex.TorlaVo.CustomComponent element, global::Pelredex.TorlaVo.CustomComponent newSuperclass)
		{
			// element keeps the Subclass role and newSuperclass becomes its base. Because Subclass
			// is ZeroOne, this replaces any earlier superclass.
			global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetLinkedElement(element, SubclassDomainRoleId, newSuperclass);
		}
        
		/// <summary>
		/// Gets or sets the role player for the 'Subclass' domain role.
		/// </summary>
		[DisplayNameResource("Pelredex.TorlaVo.Generalization/Subclass.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[DescriptionResource("Pelredex.TorlaVo.Generalization/Subclass.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[DomainObjectId("725c02a5-daeb-4f8f-aa66-7a0b994e2ac6")]
		[DomainRole(DomainRoleOrder.Target, PropertyName="Superclass", PropertyDisplayNameKey="Pelredex.TorlaVo.Generalization/Subclass.PropertyDisplayName", PropagatesCopy=PropagatesCopyOption.DoNotPropagateCopy, Multiplicity=Multiplicity.ZeroOne)]
		public virtual global::Pelredex.TorlaVo.CustomComponent Subclass
		{
			[DebuggerStepThrough()]
			get
			{
				// Subclass is the target role and ZeroOne, so each component has at most one
				// superclass.
				return (global::Pelredex.TorlaVo.CustomComponent)global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetRolePlayer(this, SubclassDomainRoleId);
			}
			[DebuggerStepThrough()]
			set
			{
				global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetRolePlayer(this, SubclassDomainRoleId, value);
			}
		}
		#endregion
		
		#region Static Methods
		/// <summary>
		/// Gets the linked elements of Generalization instance.
		/// </summary>
		/// <param name="element">The instance of Generalization.</param>
		[DebuggerStepThrough()]
		public static global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.CustomComponent> GetSubclasses(global::Pelredex.TorlaVo.CustomComponent element)
		{
			// element is taken as the Superclass here. The result lists only its direct
			// subclasses, not their own subclasses in turn.
			return global::Microsoft.VisualStudio.Modeling.ModelElement.GetRoleCollection<global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.CustomComponent>, global::Pelredex.TorlaVo.CustomComponent>(element, SuperclassDomainRoleId);
		}
		
		/// <summary>
		/// GetLinksToSubclasses gets ElementLinks of type Generalization
		/// whose source is the specified instance of CustomComponent.
		/// </summary>
		/// <param name="superclassInstance">CustomComponent instance which is the source of the ElementLink to get.</param>
		/// <returns>ReadOnlyCollection of Generalization instances.</returns>
		[DebuggerStepThrough()]
		public static global::System.Collections.ObjectModel.ReadOnlyCollection<global::Pelredex.TorlaVo.Generalization> GetLinksToSubclasses(global::Pelredex.TorlaVo.CustomComponent superclassInstance)
		{
			// Returns link objects, not components. The collection is empty for a component that
			// no other component inherits from.
			return global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.Generalization>(superclassInstance, SuperclassDomainRoleId);
		}
		
		/// <summary>
		/// GetLinkToSuperclass gets ElementLinks of type Generalization
		/// whose target is the specified instance of CustomComponent.
		/// </summary>
		/// <param name="subclassInstance">CustomComponent instance which is the target of the ElementLink to get.</param>
		/// <returns>Generalization instance or a null reference (Nothing in Visual Basic).</returns>
		[DebuggerStepThrough()]
		public static global::Pelredex.TorlaVo.Generalization GetLinkToSuperclass(global::Pelredex.TorlaVo.CustomComponent subclassInstance)
		{
			// element is queried in its Subclass role, so at most one link is expected.
			global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.Generalization> links = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.Generalization>(subclassInstance, SubclassDomainRoleId);
			// Debug.Assert runs only in debug builds. In a release build, the first link is
			// returned without this check.
			global::System.Diagnostics.Debug.Assert(links.Count <= 1, "Multiplicity of Subclass not obeyed.");
			if (links.Count == 0)
			{
				// A component with no superclass yields null.
				return null;
			}
			else
			{
				return links[0];
			}
		}
		
		/// <summary>
		/// GetLinks gets ElementLinks of type Generalization
		/// between the two specified instances.
		/// </summary>
		/// <param name="source">Role player for domain role of [Superclass, with a multiplicity of ZeroMany]</param>
		/// <param name="target">Role player for domain role of [Subclass, with a multiplicity of ZeroOne]</param>
		/// <returns>ReadOnlyCollection of Generalization instances.</returns>
		[DebuggerStepThrough()]
		public static global::System.Collections.ObjectModel.ReadOnlyCollection<global::Pelredex.TorlaVo.Generalization> GetLinks(global::Pelredex.TorlaVo.CustomComponent source, global::Pelredex.TorlaVo.CustomComponent target)
		{
			// A new list is built on each call, so the result does not change when links are later
			// added or removed.
			global::System.Collections.Generic.List<global::Pelredex.TorlaVo.Generalization> links = new global::System.Collections.Generic.List<global::Pelredex.TorlaVo.Generalization>();
			// Only the source's subclass links are scanned. The cost grows with its number of
			// direct subclasses.
			global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.Generalization> allLinks = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.Generalization>(source, SuperclassDomainRoleId);
			foreach (global::Pelredex.TorlaVo.Generalization link in allLinks)
			{
				// target must not be null, because Equals is called on it and a null target throws
				// NullReferenceException.
				if (target.Equals(link.Subclass))
				{
					links.Add(link);
				}
			}
			// Returns an empty collection, not null, when target does not inherit directly from
			// source.
			return links.AsReadOnly();
		}
		
		/// <summary>
		/// GetLink gets ElementLinks of type Generalization
		/// between the two specified instances.
		/// </summary>
		/// <param name="source">Role player for domain role of [Superclass, with a multiplicity of ZeroMany]</param>
		/// <param name="target">Role player for domain role of [Subclass, with a multiplicity of ZeroOne]</param>
		/// <returns>Generalization instance or a null reference (Nothing in Visual Basic).</returns>
		[DebuggerStepThrough()]
		public static global::Pelredex.TorlaVo.Generalization GetLink(global::Pelredex.TorlaVo.CustomComponent source, global::Pelredex.TorlaVo.CustomComponent target)
		{
			global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.Generalization> allLinks = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.Generalization>(source, SuperclassDomainRoleId);
			foreach (global::Pelredex.TorlaVo.Generalization link in allLinks)
			{
				// Same scan as GetLinks, but returns the first match.
				if (target.Equals(link.Subclass))
				{
					return link;
				}
			}
			// Null when target is not a direct subclass of source.
			return null;
		}
		#endregion
	}
	
}
