using System;
using System.Diagnostics;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Design;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Relationship ComponentModelHasCustomComponents.
	/// </summary>
	[CLSCompliant(true)]
	[DomainObjectId("fd994a34-119c-49f3-a193-741945c6f4b8")]
	[DomainRelationship(IsEmbedding = true)]
	[DomainModelOwner(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	[DisplayNameResource("Pelredex.TorlaVo.ComponentModelHasCustomComponents.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DescriptionResource("Pelredex.TorlaVo.ComponentModelHasCustomComponents.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	public class ComponentModelHasCustomComponents : ElementLink
	{
		#region Constructors and domain class Id
		/// <summary>
		/// ComponentModelHasCustomComponents domain class Id.
		/// </summary>
		public static readonly global::System.Guid DomainClassId = new global::System.Guid(0xfd994a34, 0x119c, 0x49f3, 0xa1, 0x93, 0x74, 0x19, 0x45, 0xc6, 0xf4, 0xb8);

		/// <summary>
		/// ComponentModelHasCustomComponents domain role id for 'ComponentModel' role.
		/// </summary>
		public static readonly global::System.Guid ComponentModelDomainRoleId = new global::System.Guid(0xe1e58257, 0xe90f, 0x4cef, 0x8a, 0xd5, 0x9f, 0x95, 0x30, 0xe6, 0x14, 0x16);
		/// <summary>
		/// ComponentModelHasCustomComponents domain role id for 'CustomComponent' role.
		/// </summary>
		public static readonly global::System.Guid CustomComponentDomainRoleId = new global::System.Guid(0x9934a866, 0x5c83, 0x4a1c, 0x87, 0xaf, 0xbc, 0x39, 0xcf, 0x4e, 0x85, 0xf0);
	
		/// <summary>
		/// Initializes a new instance of <see cref="ComponentModelHasCustomComponents"/>.
		/// </summary>
		/// <param name="source">Role player for domain role 'ComponentModel'.</param>
		/// <param name="target">Role player for domain role 'CustomComponent'.</param>
		public ComponentModelHasCustomComponents(global::Pelredex.TorlaVo.ComponentModel source, global::Pelredex.TorlaVo.CustomComponent target)
			: 
				base((source == null ? null : source.Partition),
					new global::Microsoft.VisualStudio.Modeling.RoleAssignment[] {
						new global::Microsoft.VisualStudio.Modeling.RoleAssignment(ComponentModelDomainRoleId, source),
						new global::Microsoft.VisualStudio.Modeling.RoleAssignment(CustomComponentDomainRoleId, target) },
					null)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="ComponentModelHasCustomComponents"/>.
		/// </summary>
		/// <param name="store">The <see cref="global::Microsoft.VisualStudio.Modeling.Store"/> where the element is to be created.</param>
		/// <param name="roleAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.RoleAssignment">role assignments</see> for the new <see cref="ComponentModelHasCustomComponents"/>.</param>
		public ComponentModelHasCustomComponents(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments)
			: this((store == null ? null : store.DefaultPartitionForClass(DomainClassId)), roleAssignments, null)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="ComponentModelHasCustomComponents"/>.
		/// </summary>
		/// <param name="store">The <see cref="global::Microsoft.VisualStudio.Modeling.Store"/> where the element is to be created.</param>
		/// <param name="roleAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.RoleAssignment">role assignments</see> for the new <see cref="ComponentModelHasCustomComponents"/>.</param>
		/// <param name="propertyAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.PropertyAssignment">property assignments</see> for the new <see cref="ComponentModelHasCustomComponents"/>.</param>
		public ComponentModelHasCustomComponents(global::Microsoft.VisualStudio.Modeling.Store store, global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments, global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store == null ? null : store.DefaultPartitionForClass(DomainClassId)), roleAssignments, propertyAssignments)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="ComponentModelHasCustomComponents"/>.
		/// </summary>
		/// <param name="partition"><see cref="global::Microsoft.VisualStudio.Modeling.Partition"/> where new element is to be created.</param>
		/// <param name="roleAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.RoleAssignment">role assignments</see> for the new <see cref="ComponentModelHasCustomComponents"/>.</param>
		public ComponentModelHasCustomComponents(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments)
			: this(partition, roleAssignments, null)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="ComponentModelHasCustomComponents"/>.
		/// </summary>
		/// <param name="partition"><see cref="global::Microsoft.VisualStudio.Modeling.Partition"/> where new element is to be created.</param>
		/// <param name="roleAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.RoleAssignment">role assignments</see> for the new <see cref="ComponentModelHasCustomComponents"/>.</param>
		/// <param name="propertyAssignments">List of <see cref="global::Microsoft.VisualStudio.Modeling.PropertyAssignment">property assignments</see> for the new <see cref="ComponentModelHasCustomComponents"/>.</param>
		public ComponentModelHasCustomComponents(global::Microsoft.VisualStudio.Modeling.Partition partition, global::Microsoft.VisualStudio.Modeling.RoleAssignment[] roleAssignments, global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: 
				base(partition, roleAssignments, propertyAssignments)
		{
		}
		#endregion
		
		#region Role properties
		/// <summary>
		/// Gets or sets the role player for the 'ComponentModel' domain role.
		/// </summary>
		[DisplayNameResource("Pelredex.TorlaVo.ComponentModelHasCustomComponents/ComponentModel.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[DescriptionResource("Pelredex.TorlaVo.ComponentModelHasCustomComponents/ComponentModel.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[DomainObjectId("e1e58257-e90f-4cef-8ad5-9f9530e61416")]
		[DomainRole(DomainRoleOrder.Source, PropertyName="CustomComponents", PropertyDisplayNameKey="Pelredex.TorlaVo.ComponentModelHasCustomComponents/ComponentModel.PropertyDisplayName", PropagatesCopy=PropagatesCopyOption.PropagateCopyToLinkAndOppositeRolePlayer, Multiplicity=Multiplicity.ZeroMany)]
		public virtual global::Pelredex.TorlaVo.ComponentModel ComponentModel
		{
			[DebuggerStepThrough()]
			get
			{
				// This is the parent side of an embedding link. The CustomComponent role
				// propagates delete, so deleting this link also deletes the component. Deleting
				// the model removes its links, so it deletes its components too. Copying the model
				// copies this link and the component along with it.
				return (global::Pelredex.TorlaVo.ComponentModel)global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetRolePlayer(this, ComponentModelDomainRoleId);
			}
			[DebuggerStepThrough()]
			set
			{
				// Assigning another model moves this same link, and with it the component, under
				// that model.
				global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetRolePlayer(this, ComponentModelDomainRoleId, value);
			}
		}
		
		/// <summary>
		/// Gets the linked element of ComponentModelHasCustomComponents instance.
		/// </summary>		
		/// <param name="element">The instance of ComponentModelHasCustomComponents.</param>
		[DebuggerStepThrough()]
		public static global::Pelredex.TorlaVo.ComponentModel GetComponentModel(global::Pelredex.TorlaVo.CustomComponent element)
		{
			// The element plays the CustomComponent role, so that role's id is passed and the
			// opposite player, the owning model, comes back. Returns null when the component is in
			// no model.
			return (global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetLinkedElement(element, CustomComponentDomainRoleId) as global::Pelredex.TorlaVo.ComponentModel);
		}
		
		/// <summary>
		/// Sets the linked element of ComponentModelHasCustomComponents instance.
		/// </summary>
		/// <param name="element">The instance of ComponentModelHasCustomComponents.</param>
		/// <param name="newComponentModel">The new linked element.</param>
		[DebuggerStepThrough()]
		public static void SetComponentModel(global::Pelredex.TorlaVo.CustomComponent element, global::Pelredex.TorlaVo.ComponentModel newComponentModel)
		{
			// Works from the component's side of the link. Since the component role is ZeroOne,
			// the new model takes the place of any earlier one.
			global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetLinkedElement(element, CustomComponentDomainRoleId, newComponentModel);
		}
        
		/// <summary>
		/// Gets or sets the role player for the 'CustomComponent' domain role.
		/// </summary>
		[DisplayNameResource("Pelredex.TorlaVo.ComponentModelHasCustomComponents/CustomComponent.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[DescriptionResource("Pelredex.TorlaVo.ComponentModelHasCustomComponents/CustomComponent.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[DomainObjectId("9934a866-5c83-4a1c-87af-bc39cf4e85f0")]
		[DomainRole(DomainRoleOrder.Target, PropertyName="ComponentModel", PropertyDisplayNameKey="Pelredex.TorlaVo.ComponentModelHasCustomComponents/CustomComponent.PropertyDisplayName", PropagatesDelete=true, PropagatesCopy=PropagatesCopyOption.DoNotPropagateCopy, Multiplicity=Multiplicity.ZeroOne)]
		public virtual global::Pelredex.TorlaVo.CustomComponent CustomComponent
		{
			[DebuggerStepThrough()]
			get
			{
				// The component role is ZeroOne, so a component sits in at most one model. The
				// model role is ZeroMany, so a model may hold any number of components. Copying a
				// component on its own does not carry this link, because this role does not
				// propagate copy.
				return (global::Pelredex.TorlaVo.CustomComponent)global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetRolePlayer(this, CustomComponentDomainRoleId);
			}
			[DebuggerStepThrough()]
			set
			{
				global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.SetRolePlayer(this, CustomComponentDomainRoleId, value);
			}
		}
		#endregion
		
		#region Static Methods
		/// <summary>
		/// Gets the linked elements of ComponentModelHasCustomComponents instance.
		/// </summary>
		/// <param name="element">The instance of ComponentModelHasCustomComponents.</param>
		[DebuggerStepThrough()]
		public static global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.CustomComponent> GetCustomComponents(global::Pelredex.TorlaVo.ComponentModel element)
		{
			// The model plays the ComponentModel role, so that id selects the links where it is
			// the parent. The result holds the embedded components themselves, not the links.
			return global::Microsoft.VisualStudio.Modeling.ModelElement.GetRoleCollection<global::Microsoft.VisualStudio.Modeling.LinkedElementCollection<global::Pelredex.TorlaVo.CustomComponent>, global::Pelredex.TorlaVo.CustomComponent>(element, ComponentModelDomainRoleId);
		}
		
		/// <summary>
		/// GetLinksToCustomComponents gets ElementLinks of type ComponentModelHasCustomComponents
		/// whose source is the specified instance of ComponentModel.
		/// </summary>
		/// <param name="componentModelInstance">ComponentModel instance which is the source of the ElementLink to get.</param>
		/// <returns>ReadOnlyCollection of ComponentModelHasCustomComponents instances.</returns>
		[DebuggerStepThrough()]
		public static global::System.Collections.ObjectModel.ReadOnlyCollection<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents> GetLinksToCustomComponents(global::Pelredex.TorlaVo.ComponentModel componentModelInstance)
		{
			// Returns the link objects rather than the components. The collection is empty when
			// the model holds none.
			return global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents>(componentModelInstance, ComponentModelDomainRoleId);
		}
		
		/// <summary>
		/// GetLinkToComponentModel gets ElementLinks of type ComponentModelHasCustomComponents
		/// whose target is the specified instance of CustomComponent.
		/// </summary>
		/// <param name="customComponentInstance">CustomComponent instance which is the target of the ElementLink to get.</param>
		/// <returns>ComponentModelHasCustomComponents instance or a null reference (Nothing in Visual Basic).</returns>
		[DebuggerStepThrough()]
		public static global::Pelredex.TorlaVo.ComponentModelHasCustomComponents GetLinkToComponentModel(global::Pelredex.TorlaVo.CustomComponent customComponentInstance)
		{
			global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents> links = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents>(customComponentInstance, CustomComponentDomainRoleId);
			// Debug.Assert runs only in debug builds. In a release build, if more than one link
			// were present, the first would be returned without any check.
			global::System.Diagnostics.Debug.Assert(links.Count <= 1, "Multiplicity of CustomComponent not obeyed.");
			if (links.Count == 0)
			{
				// A component that belongs to no model yields null.
				return null;
			}
			else
			{
				return links[0];
			}
		}
		
		/// <summary>
		/// GetLinks gets ElementLinks of type ComponentModelHasCustomComponents
		/// between the two specified instances.
		/// </summary>
		/// <param name="source">Role player for domain role of [ComponentModel, with a multiplicity of ZeroMany]</param>
		/// <param name="target">Role player for domain role of [CustomComponent, with a multiplicity of ZeroOne]</param>
		/// <returns>ReadOnlyCollection of ComponentModelHasCustomComponents instances.</returns>
		[DebuggerStepThrough()]
		public static global::System.Collections.ObjectModel.ReadOnlyCollection<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents> GetLinks(global::Pelredex.TorlaVo.ComponentModel source, global::Pelredex.TorlaVo.CustomComponent target)
		{
			// A new list is built on each call, so the result is a snapshot that later link
			// changes do not alter.
			global::System.Collections.Generic.List<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents> links = new global::System.Collections.Generic.List<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents>();
			// Every link of the source is scanned, so the cost grows with the number of components
			// in the model.
			global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents> allLinks = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents>(source, ComponentModelDomainRoleId);
			foreach (global::Pelredex.TorlaVo.ComponentModelHasCustomComponents link in allLinks)
			{
				// target must not be null, because Equals is called on it. A null target throws
				// NullReferenceException.
				if (target.Equals(link.CustomComponent))
				{
					links.Add(link);
				}
			}
			// Returns an empty collection, not null, when the two are unlinked. With ZeroOne on
			// the component role, at most one entry is expected.
			return links.AsReadOnly();
		}
		
		/// <summary>
		/// GetLink gets ElementLinks of type ComponentModelHasCustomComponents
		/// between the two specified instances.
		/// </summary>
		/// <param name="source">Role player for domain role of [ComponentModel, with a multiplicity of ZeroMany]</param>
		/// <param name="target">Role player for domain role of [CustomComponent, with a multiplicity of ZeroOne]</param>
		/// <returns>ComponentModelHasCustomComponents instance or a null reference (Nothing in Visual Basic).</returns>
		[DebuggerStepThrough()]
		public static global::Pelredex.TorlaVo.ComponentModelHasCustomComponents GetLink(global::Pelredex.TorlaVo.ComponentModel source, global::Pelredex.TorlaVo.CustomComponent target)
		{
			// Uses the same scan as GetLinks but stops at the first match.
			global::System.Collections.Generic.IList<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents> allLinks = global::Microsoft.VisualStudio.Modeling.DomainRoleInfo.GetElementLinks<global::Pelredex.TorlaVo.ComponentModelHasCustomComponents>(source, ComponentModelDomainRoleId);
			foreach (global::Pelredex.TorlaVo.ComponentModelHasCustomComponents link in allLinks)
			{
				if (target.Equals(link.CustomComponent))
				{
					return link;
				}
			}
			// Null when source holds no link to target.
			return null;
		}
		#endregion
	}
	
}
