using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;
using Microsoft.VisualStudio.Modeling.Design;
using System.ComponentModel;
using System.Diagnostics;
namespace Pelredex.TorlaVo
{
	/// <summary>
	/// TorlaVoDiagram domain class.
	/// </summary>
	[CLSCompliant(true)]
	[DomainObjectId("15704d23-cafa-4497-b50f-e47e988129ab")]
	[DomainModelOwner(typeof(TorlaVoDomainModel))]
	[DisplayNameResource("Pelredex.TorlaVo.TorlaVoDiagram.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DescriptionResource("Pelredex.TorlaVo.TorlaVoDiagram.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	public class TorlaVoDiagram : Diagram
	{
		/// <summary>
		/// TorlaVoDiagram domain class Id.
		/// </summary>
		public static readonly Guid DomainClassId = new Guid(0x15704d23, 0xcafa, 0x4497, 0xb5, 0x0f, 0xe4, 0x7e, 0x98, 0x81, 0x29, 0xab);
		#region Constructors
		/// <summary>
		/// TorlaVoDiagram domain class constructor.
		/// </summary>
		/// <param name="store">Store where instance is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once instance is initialized.</param>
		public TorlaVoDiagram(Store store, params PropertyAssignment[] propertyAssignments)
			: this((store != null ? store.DefaultPartitionForClass(DomainClassId) : null), propertyAssignments)
		{
		}
		/// <summary>
		/// TorlaVoDiagram domain class constructor.
		/// </summary>
		/// <param name="partition">Partition where instance is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once instance is initialized.</param>
		public TorlaVoDiagram(Partition partition, params PropertyAssignment[] propertyAssignments)
			: 
			base(partition, propertyAssignments)
		{
		}
		#endregion
		static StyleSet classStyleSet;
		/// <summary>
		/// ClassStyleSet override
		/// </summary>
		protected override StyleSet ClassStyleSet
		{
			get
			{
				// The style set is static, so it is built once and shared by every diagram of this
				// class. The field is copied into a local so that the null check and the return
				// use the same reference.
				StyleSet classStyleSetLocal = classStyleSet;
				// CreateClassStyleSet runs on first access only. Any later change to the shared
				// set affects all open diagrams.
				if (classStyleSetLocal is null)
				{
					classStyleSetLocal = CreateClassStyleSet();
				
					classStyleSet = classStyleSetLocal;
				}
				return classStyleSetLocal;
			}
		}
		// List of shape fields registered for this diagram.
		static IList<ShapeField> shapeFields;

		/// <summary>
		/// ShapeFields override
		/// </summary>
		public override IList<ShapeField> ShapeFields
		{
			get
			{
				// This follows the same lazy static pattern as the style set. One shape field list
				// serves every instance, and it is built the first time any diagram asks for it.
				IList<ShapeField> shapeFieldsRef = shapeFields;
				if (shapeFieldsRef is null)
				{
					// CreateShapeFields leads to InitializeShapeFields, where the static decorator
					// handlers below are attached.
					shapeFieldsRef = CreateShapeFields();
					shapeFields = shapeFieldsRef;
				}
				return shapeFieldsRef;
			}
		}

		#region Toolbox Filtering (generated code)
		/// <summary>
		/// Only toolbox items that carry the "TorlaVo.1.0" filter (Require) are offered while this
		/// diagram is active. Toolbox items must declare the same string, or they will not appear.
		/// </summary>
		static readonly ToolboxItemFilterAttribute[] toolboxFilters = { new ToolboxItemFilterAttribute("TorlaVo.1.0", ToolboxItemFilterType.Require) };
		/// <summary>
		/// Defines the ItemFilter to be used by this diagram
		/// </summary>
		public override ICollection TargetToolboxItemFilterAttributes
		{
			get
			{
				return toolboxFilters;
			}
		}

		/// <summary>
		/// Gets or sets whether child shapes are auto-placed.
		/// </summary>
		public override bool ShouldAutoPlaceChildShapes
		{
			get
			{
				// New child shapes are placed automatically instead of stacking at the origin.
				return true;
			}
		}
		#endregion // Toolbox Filtering (generated code)
		#region Diagram rule helpers (generated code)
		/// <summary>
		/// Standard override of ShouldAddShapeForElement
		/// </summary>
		protected override bool ShouldAddShapeForElement(ModelElement element)
		{
			// Every model element reaching the diagram gets a shape. CreateChildShape below
			// decides which shape type that is.
			return true;
		}
		#endregion // Diagram rule helpers (generated code)
		#region Misc
		#region Connect/Port non-generated
		/// <summary>
		/// Override to specify whether this diagram supports ports.
		/// </summary>
		public override bool SupportsPorts
		{
			get
			{
				// Most diagrams support ports.  Assume this is true unless
				// there is a domain-specific reason not to allow ports on
				// a diagram.
				return true;
			}
		}
		#endregion // Connect/Port non-generated
		#region OnChildConfiguring
		/// <summary>
		/// Standard override for OnChildConfiguring.
		/// </summary>
		/// <param name="child">Child element being configured</param>
		/// <param name="createdDuringViewFixup">True if created during view fixup.</param>
		protected override void OnChildConfiguring(ShapeElement child, bool createdDuringViewFixup)
		{
			// Node shapes need no endpoints. Only binary connectors must be attached to their two
			// end shapes before they are drawn.
			BinaryLinkShape linkShape = child as BinaryLinkShape;
			if (linkShape == null)
			{
				base.OnChildConfiguring(child, createdDuringViewFixup);
				return;
			}
			NodeShape source;
			NodeShape target;
			// The ends are looked up from the model link's role players, so both end elements must
			// already have shapes on this diagram.
			GetSourceAndTargetForConnector(linkShape, out source, out target);
			// This is only checked in debug builds. A release build goes on to Connect even if an
			// end is missing.
			Debug.Assert(source != null && target != null, "Unable to find source and target shapes for connector.");
			linkShape.Connect(source, target);
		}
		/// <summary>
		/// Helper function to get the source and target shapes of a given connector
		/// </summary>
		/// <param name="connector">The connector whose endpoints will be returned</param>
		/// <param name="sourceShape">Output: connector source</param>
		/// <param name="targetShape">Output: connector target</param>
		internal void GetSourceAndTargetForConnector(
			BinaryLinkShape connector, out NodeShape sourceShape, out NodeShape targetShape)
		{
			sourceShape = null;
			targetShape = null;

			if (sourceShape == null || targetShape == null)
			{
				// Index 0 is the link's source role player and index 1 is its target, in
				// LinkedElements order.
				NodeShape[] endShapes = GetEndShapesForConnector(connector);
				if (sourceShape == null)
				{
					sourceShape = endShapes[0];
				}
				if (targetShape == null)
				{
					targetShape = endShapes[1];
				}
			}
		}
		/// <summary>
		/// Get the model element that this connector points to.
		/// 0 is the from end and 1 is the to end.
		/// </summary>
		private NodeShape[] GetEndShapesForConnector(BinaryLinkShape connector)
		{
			// Connectors whose subject is not an ElementLink get an array of two nulls.
			ElementLink link = connector.ModelElement as ElementLink;
			NodeShape[] endShapes = new NodeShape[2];
			if (link != null)
			{
				ReadOnlyCollection<ModelElement> roles = link.LinkedElements;
				// Only binary links are resolved. Any other role count also leaves both ends null.
				if (roles.Count == 2)
				{
					// The same model element may be shown on several diagrams. Only a node shape
					// on this diagram can be a valid end, and the first match is taken.
					Diagram currentDiagram = Diagram;
					LinkedElementCollection<PresentationElement> pels = PresentationViewsSubject.GetPresentation(roles[0]);

					foreach (PresentationElement pe in pels)
					{
						NodeShape ns = pe as NodeShape;
						if (ns != null && ns.Diagram == currentDiagram)
						{
							endShapes[0] = ns;
							break;
						}
					}

					// The target end is resolved the same way from the second role player.
					pels = PresentationViewsSubject.GetPresentation(roles[1]);
					foreach (PresentationElement pe in pels)
					{
						NodeShape ns = pe as NodeShape;
						if (ns != null && ns.Diagram == currentDiagram)
						{
							endShapes[1] = ns;
							break;
						}
					}
				}
			}
			return endShapes;
		}
		#endregion // OnChildConfiguring
		#region CreateChildShape overrides
		/// <summary>
		/// Standard override for CreateChildShape.
		/// </summary>
		/// <param name="element">Model element to create the shape for.</param>
		/// <returns>New child shape</returns>
		protected override ShapeElement CreateChildShape(ModelElement element)
		{
			// Ports are tested first and get their own shape types. Each node shape starts at its
			// class's DefaultSize.
			if (element is global::Pelredex.TorlaVo.InPort)
			{
				NodeShape childShape = new global::Pelredex.TorlaVo.InPortShape(this.Partition);
				if (childShape != null) childShape.Size = childShape.DefaultSize;
				return childShape;
			}
			else if (element is global::Pelredex.TorlaVo.OutPort)
			{
				NodeShape childShape = new global::Pelredex.TorlaVo.OutPortShape(this.Partition);
				if (childShape != null) childShape.Size = childShape.DefaultSize;
				return childShape;
			}
			else if (element is global::Pelredex.TorlaVo.Dispatcher)
			{
				global::Pelredex.TorlaVo.DispatcherShape dispatcherShape = new global::Pelredex.TorlaVo.DispatcherShape(this.Partition);
				if (dispatcherShape != null) dispatcherShape.Size = dispatcherShape.DefaultSize;
				return dispatcherShape;
			}
			else if (element is global::Pelredex.TorlaVo.Application)
			{
				global::Pelredex.TorlaVo.ApplicationShape applicationShape = new global::Pelredex.TorlaVo.ApplicationShape(this.Partition);
				if (applicationShape != null) applicationShape.Size = applicationShape.DefaultSize;
				return applicationShape;
			}
			else if (element is global::Pelredex.TorlaVo.Service)
			{
				global::Pelredex.TorlaVo.ServiceShape serviceShape = new global::Pelredex.TorlaVo.ServiceShape(this.Partition);
				if (serviceShape != null) serviceShape.Size = serviceShape.DefaultSize;
				return serviceShape;
			}
			else if (element is global::Pelredex.TorlaVo.DBService)
			{
				global::Pelredex.TorlaVo.DBServiceShape dbServiceShape = new global::Pelredex.TorlaVo.DBServiceShape(this.Partition);
				if (dbServiceShape != null) dbServiceShape.Size = dbServiceShape.DefaultSize;
				return dbServiceShape;
			}
			else if (element is global::Pelredex.TorlaVo.CustomComponent)
			{
				global::Pelredex.TorlaVo.ComponentShape componentShape = new global::Pelredex.TorlaVo.ComponentShape(this.Partition);
				if (componentShape != null) componentShape.Size = componentShape.DefaultSize;
				return componentShape;
			}
			else if (element is global::Pelredex.TorlaVo.Connection)
			{
				// Connection gets a link shape with no size. Its geometry comes from the Connect
				// call in OnChildConfiguring.
				ShapeElement childShape = new global::Pelredex.TorlaVo.AssociationLink(this.Partition);
				return childShape;
			}
			else
				return base.CreateChildShape(element);
		}
		#endregion // CreateChildShape overrides
		#region ShapeField decorator map for Name decorator on Component,

		/// <summary>
		/// This binds the decorator named "Name" to NamedElement.Name, so the label follows the
		/// element's name. The decorator name must match the one declared on the shape class.
		/// </summary>
		internal static class ComponentShapeDecoratorMap
		{
			public static void OnDecoratorsInitialized(object sender, EventArgs e)
			{
				global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeElement shapeElement = (global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeElement)sender;
				// The sender is always the shape raising DecoratorsInitialized. It is cast without
				// a check, so only shape classes may be wired to this handler.
				ShapeElement.FindDecorator(shapeElement.Decorators, "Name").AssociateValueWith(shapeElement.Store, new AssociatedPropertyInfo(global::Pelredex.TorlaVo.NamedElement.NameDomainPropertyId));
			}
		}
		#endregion // ShapeField decorator map for Name decorator on Component,
		#region ShapeField decorator map for Name decorator on Dispatcher,

		internal static class DispatcherShapeDecoratorMap
		{
			public static void OnDecoratorsInitialized(object sender, EventArgs e)
			{
				// Dispatcher, Service, Application and DBService shapes reuse the component
				// mapping. Each of them must also expose a "Name" decorator.
				ComponentShapeDecoratorMap.OnDecoratorsInitialized(sender, e);
			}
		}
		#endregion // ShapeField decorator map for Name decorator on Dispatcher,
		#region ShapeField decorator map for Name decorator on Service,

		internal static class ServiceShapeDecoratorMap
		{
			public static void OnDecoratorsInitialized(object sender, EventArgs e)
			{
				ComponentShapeDecoratorMap.OnDecoratorsInitialized(sender, e);
			}
		}
		#endregion // ShapeField decorator map for Name decorator on Service,
		#region ShapeField decorator map for Name decorator on Application,

		internal static class ApplicationShapeDecoratorMap
		{
			public static void OnDecoratorsInitialized(object sender, EventArgs e)
			{
				ComponentShapeDecoratorMap.OnDecoratorsInitialized(sender, e);
			}
		}
		#endregion // ShapeField decorator map for Name decorator on Application,
		#region ShapeField decorator map for Name decorator on DBService,

		internal static class DBServiceShapeDecoratorMap
		{
			public static void OnDecoratorsInitialized(object sender, EventArgs e)
			{
				ComponentShapeDecoratorMap.OnDecoratorsInitialized(sender, e);
			}
		}
		#endregion // ShapeField decorator map for Name decorator on DBService,
		#region ShapeField decorator map for decorators on AssociationLink,

		internal static class AssociationLinkDecoratorMap
		{
			public static void OnDecoratorsInitialized(object sender, EventArgs e)
			{
				global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeElement shapeElement = (global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeElement)sender;
				// The two role name labels on a connector are bound to the Connection's
				// SourceRoleName and TargetRoleName properties. Those labels are later refreshed
				// by DecoratorPropertyChanged.
				ShapeElement.FindDecorator(shapeElement.Decorators, "SourceRoleName").AssociateValueWith(shapeElement.Store, new AssociatedPropertyInfo(Connection.SourceRoleNameDomainPropertyId));
				ShapeElement.FindDecorator(shapeElement.Decorators, "TargetRoleName").AssociateValueWith(shapeElement.Store, new AssociatedPropertyInfo(Connection.TargetRoleNameDomainPropertyId));
			}
		}
		#endregion // ShapeField decorator map for decorators on AssociationLink,
		#region OnInitialize
		/// <summary>
		/// Standard override to initialize static resources.
		/// </summary>
		/// <param name="shapeFields">The default shape fields.</param>
		protected override void InitializeShapeFields(IList<ShapeField> shapeFields)
		{
			// The base fields are added first so that the diagram keeps its standard fields. The
			// handlers attached after that are static events, so they apply to every instance of
			// each shape class.
			base.InitializeShapeFields(shapeFields);
			global::Pelredex.TorlaVo.ComponentShape.DecoratorsInitialized += new EventHandler(TorlaVoDiagram.ComponentShapeDecoratorMap.OnDecoratorsInitialized);
			global::Pelredex.TorlaVo.DispatcherShape.DecoratorsInitialized += new EventHandler(TorlaVoDiagram.DispatcherShapeDecoratorMap.OnDecoratorsInitialized);
			global::Pelredex.TorlaVo.ServiceShape.DecoratorsInitialized += new EventHandler(TorlaVoDiagram.ServiceShapeDecoratorMap.OnDecoratorsInitialized);
			global::Pelredex.TorlaVo.ApplicationShape.DecoratorsInitialized += new EventHandler(TorlaVoDiagram.ApplicationShapeDecoratorMap.OnDecoratorsInitialized);
			global::Pelredex.TorlaVo.DBServiceShape.DecoratorsInitialized += new EventHandler(TorlaVoDiagram.DBServiceShapeDecoratorMap.OnDecoratorsInitialized);
			global::Pelredex.TorlaVo.AssociationLink.DecoratorsInitialized += new EventHandler(TorlaVoDiagram.AssociationLinkDecoratorMap.OnDecoratorsInitialized);
		}
		#endregion
		#region MouseActions
		/// <summary>
		/// This is set while OnViewMouseEnter swaps the active mouse action. A deactivation raised
		/// by that swap is then not treated as the user having finished with the toolbox item.
		/// </summary>
		private bool changingMouseAction;
		/// <summary>
		/// The connect action is created on first use and reused afterwards. It is released in
		/// Dispose.
		/// </summary>
		private ConnectionConnectAction connectionConnectAction;
		/// <summary>
		/// Determine if a specific filter string is supported by the toolbox
		/// selection. By default all toolbox filter attributes are evaluated.
		/// This can be overridden to support non-standard strings
		/// </summary>
		/// <param name="activeView">DiagramView</param>
		/// <param name="filter">Toolbox filter string</param>
		protected virtual bool SelectedToolboxItemSupportsFilterString(DiagramView activeView, string filter)
		{
			return activeView.SelectedToolboxItemSupportsFilterString(filter);
		}
		/// <summary>
		/// Gets called when the mouse enters the diagram view.
		/// </summary>
		public override void OnViewMouseEnter(DiagramPointEventArgs pointArgs)
		{
			if (pointArgs == null)
			{
				throw new ArgumentNullException("pointArgs");
			}
			DiagramView view = ActiveDiagramView;
			if (view != null)
			{
				MouseAction action = null;
				
				// The connect tool is active only when the selected toolbox item supports
				// "Connection.1.0". Otherwise the view returns to its default action.
				if (SelectedToolboxItemSupportsFilterString(view, "Connection.1.0"))
				{
					if (connectionConnectAction == null)
					{
						connectionConnectAction = new ConnectionConnectAction(this);
						// The handler is attached once, together with the single instance, so
						// repeated mouse entries do not add duplicate subscriptions.
						connectionConnectAction.MouseActionDeactivated += new MouseAction.MouseActionDeactivatedEventHandler(this.OnConnectActionDeactivated);
					}
					action = connectionConnectAction;
				}
				else
				{
					action = null;
				}
				// The view's action is only replaced when it differs, which avoids pointless
				// deactivate and activate cycles on every mouse entry.
				if (pointArgs.DiagramClientView.ActiveMouseAction != action)
				{
					try
					{
						changingMouseAction = true;
						pointArgs.DiagramClientView.ActiveMouseAction = action;
					}					
					finally
					{
						// The finally block clears the flag even if setting the action throws.
						// Otherwise every later deactivation would be ignored.
						changingMouseAction = false;
					}
				}
			}
		}
		private void OnConnectActionDeactivated(object sender, DiagramEventArgs e)
		{
			OnMouseActionDeactivated();
		}
		/// <summary>
		/// A mouse action was deactivated.
		/// </summary>
		protected virtual void OnMouseActionDeactivated()
		{
			DiagramView view = this.ActiveDiagramView;
			if (view != null && view.Toolbox != null)
			{
				// The tool item is marked as used only for a deactivation the user caused, such as
				// completing or cancelling a connection, so the toolbox can fall back to the
				// pointer.
				if (!changingMouseAction)
				{
					view.Toolbox.SelectedToolboxItemUsed();
				}
			}
		}
		#endregion //MouseActions
		#region Cleanup
		/// <summary>
		/// Release connection and other connect states when closing the diagram
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if(this.connectionConnectAction != null)
					{
						this.connectionConnectAction.Dispose();
						// The field is set to null after disposal so that nothing reuses the
						// disposed action.
						this.connectionConnectAction = null;
					}

				}
			}
			finally
			{
				// The base class is disposed even if releasing the connect action throws.
				base.Dispose(disposing);
			}
		}
		#endregion //Cleanup
		#endregion
	}

	#region FixUpDiagram
	/// <summary>
	/// FixUpDiagram fixes up diagram when child elements are added.
	/// </summary>
	internal class FixUpDiagramBase : AddRule
	{
		/// <summary>
		/// Called when the rule is fired. Override this method to control whether the diagram fixup is appropriate for the given element.
		/// </summary>
		protected virtual bool SkipFixup(ModelElement childElement)
		{
			// An element can be added and deleted again within the same transaction. Skipping it
			// prevents creating shapes for elements that no longer exist.
			return childElement.IsDeleted;
		}
	}
	/// <summary>
	/// FixUpDiagram fixes up diagram when child elements are added.
	/// </summary>
	[RuleOn(typeof(global::Pelredex.TorlaVo.Dispatcher), FireTime=TimeToFire.TopLevelCommit, Priority=300020, InitiallyDisabled = true)]
	[RuleOn(typeof(global::Pelredex.TorlaVo.CustomComponent), FireTime=TimeToFire.TopLevelCommit, Priority=300020, InitiallyDisabled = true)]
	[RuleOn(typeof(global::Pelredex.TorlaVo.InPort), FireTime=TimeToFire.TopLevelCommit, Priority=300021, InitiallyDisabled = true)]
	[RuleOn(typeof(global::Pelredex.TorlaVo.OutPort), FireTime=TimeToFire.TopLevelCommit, Priority=300021, InitiallyDisabled = true)]
	[RuleOn(typeof(global::Pelredex.TorlaVo.Application), FireTime=TimeToFire.TopLevelCommit, Priority=300020, InitiallyDisabled = true)]
	[RuleOn(typeof(global::Pelredex.TorlaVo.Service), FireTime=TimeToFire.TopLevelCommit, Priority=300020, InitiallyDisabled = true)]
	[RuleOn(typeof(global::Pelredex.TorlaVo.DBService), FireTime=TimeToFire.TopLevelCommit, Priority=300020, InitiallyDisabled = true)]
	[RuleOn(typeof(global::Pelredex.TorlaVo.Connection), FireTime=TimeToFire.TopLevelCommit, Priority=300100, InitiallyDisabled = true)]
	internal sealed class FixUpDiagram : FixUpDiagramBase
	{
		#region Rule Helpers
		/// <summary>
		/// Standard rule method for ElementAdded for all types
		/// </summary>
		/// <param name="e">ElementAddedEventArgs</param>
		public override void ElementAdded(ElementAddedEventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}
			ModelElement element = e.ModelElement;
			if (SkipFixup(element))
			{
				return;
			}
			ModelElement parent;
			// This check is present by design, do not remove it,
			// domain model may be extended with new connectors
			if (element is ElementLink)
			{
				parent = GetParentForRelationship((ElementLink)element);
			}
			else if (element is global::Pelredex.TorlaVo.InPort)
			{
				parent = GetParentForInPort((global::Pelredex.TorlaVo.InPort)element);
			}
			else if (element is global::Pelredex.TorlaVo.OutPort)
			{
				parent = GetParentForOutPort((global::Pelredex.TorlaVo.OutPort)element);
			}
			else if (element is global::Pelredex.TorlaVo.Dispatcher)
			{
				parent = GetParentForDispatcher((global::Pelredex.TorlaVo.Dispatcher)element);
			}
			else if (element is global::Pelredex.TorlaVo.Application)
			{
				parent = GetParentForApplication((global::Pelredex.TorlaVo.Application)element);
			}
			else if (element is global::Pelredex.TorlaVo.Service)
			{
				parent = GetParentForService((global::Pelredex.TorlaVo.Service)element);
			}
			else if (element is global::Pelredex.TorlaVo.DBService)
			{
				parent = GetParentForDBService((global::Pelredex.TorlaVo.DBService)element);
			}
			else if (element is global::Pelredex.TorlaVo.CustomComponent)
			{
				parent = GetParentForCustomComponent((global::Pelredex.TorlaVo.CustomComponent)element);
			}
			else
			{
				// Unhandled element types get no shape from this rule.
				parent = null;
			}
			if (parent != null)
			{
				// FixUpDiagram creates the child shape under the shapes of the given parent. A
				// null parent, such as a port without a component, means no shape is created.
				Diagram.FixUpDiagram(parent, element);
			}

		}


		#endregion // Rule Helpers
		#region Standard GetParentFor Implementations
		/// <summary>
		/// Gets the parent for an existing element whose parent is the ComponentModel._InPorts domain role
		/// </summary>
		/// <param name="root">The element to get the parent for.</param>
		/// <returns>The parent for the existing element.</returns>
		public static global::Pelredex.TorlaVo.CustomComponent GetParentForInPort(global::Pelredex.TorlaVo.ComponentPort root)
		{
			// A port's shape is nested inside its component's shape, so ports need their component
			// to be shown first.
			global::Pelredex.TorlaVo.CustomComponent modelElement = root.CustomComponent;
			if (null == modelElement)
				return null;
			return modelElement;
		}
		/// <summary>
		/// Gets the parent for an existing element whose parent is the ComponentModel._OutPorts domain role
		/// </summary>
		/// <param name="root">The element to get the parent for.</param>
		/// <returns>The parent for the existing element.</returns>
		public static global::Pelredex.TorlaVo.CustomComponent GetParentForOutPort(global::Pelredex.TorlaVo.ComponentPort root)
		{
			global::Pelredex.TorlaVo.CustomComponent modelElement = root.CustomComponent;
			if (null == modelElement)
				return null;
			return modelElement;
		}
		/// <summary>
		/// Gets the parent for an existing element whose parent is the ComponentModel._CompGroupsCustomComponents domain role
		/// </summary>
		/// <param name="root">The element to get the parent for.</param>
		/// <returns>The parent for the existing element.</returns>
		public static global::Pelredex.TorlaVo.ComponentModel GetParentForCustomComponent(global::Pelredex.TorlaVo.CustomComponent root)
		{
			global::Pelredex.TorlaVo.ComponentModel modelElement = root.ComponentModel;
			if (null == modelElement)
				return null;
			return modelElement;
		}
		/// <summary>
		/// Gets the parent for an existing element whose parent is the ComponentModel._CompGroupsRouter domain role
		/// </summary>
		/// <param name="root">The element to get the parent for.</param>
		/// <returns>The parent for the existing element.</returns>
		public static global::Pelredex.TorlaVo.ComponentModel GetParentForDispatcher(global::Pelredex.TorlaVo.CustomComponent root)
		{
			global::Pelredex.TorlaVo.ComponentModel modelElement = root.ComponentModel;
			if (null == modelElement)
				return null;
			return modelElement;
		}
		/// <summary>
		/// Gets the parent for an existing element whose parent is the ComponentModel._CompGroupsApplications domain role
		/// </summary>
		/// <param name="root">The element to get the parent for.</param>
		/// <returns>The parent for the existing element.</returns>
		public static global::Pelredex.TorlaVo.ComponentModel GetParentForApplication(global::Pelredex.TorlaVo.CustomComponent root)
		{
			global::Pelredex.TorlaVo.ComponentModel modelElement = root.ComponentModel;
			if (null == modelElement)
				return null;
			return modelElement;
		}
		/// <summary>
		/// Gets the parent for an existing element whose parent is the ComponentModel._CompGroupsServices domain role
		/// </summary>
		/// <param name="root">The element to get the parent for.</param>
		/// <returns>The parent for the existing element.</returns>
		public static global::Pelredex.TorlaVo.ComponentModel GetParentForService(global::Pelredex.TorlaVo.CustomComponent root)
		{
			global::Pelredex.TorlaVo.ComponentModel modelElement = root.ComponentModel;
			if (null == modelElement)
				return null;
			return modelElement;
		}
		/// <summary>
		/// Gets the parent for an existing element whose parent is the ComponentModel._CompGroupsDBServices domain role
		/// </summary>
		/// <param name="root">The element to get the parent for.</param>
		/// <returns>The parent for the existing element.</returns>
		public static global::Pelredex.TorlaVo.ComponentModel GetParentForDBService(global::Pelredex.TorlaVo.CustomComponent root)
		{
			global::Pelredex.TorlaVo.ComponentModel modelElement = root.ComponentModel;
			if (null == modelElement)
				return null;
			return modelElement;
		}
		/// <summary>
		/// Gets the parent for an existing element whose parent is determined
		/// by the end's presentation elements. The element returned is the
		/// common ancestor in the Presentation Element hierarchy.
		/// </summary>
		/// <param name="elementLink">The element link.</param>
		/// <returns>The parent for the existing element.</returns>
		private static ModelElement GetParentForRelationship(ElementLink elementLink)
		{
			// Only binary links have a defined parent. Other role counts yield null and no
			// connector.
			ReadOnlyCollection<ModelElement> roles = elementLink.LinkedElements;
			if (roles.Count == 2)
			{
				// These are the two end children of the parent element
				ShapeElement end0 = roles[0] as ShapeElement;
				ShapeElement end1 = roles[1] as ShapeElement;
				if (end0 == null)
				{
					// The first shape found on any diagram is used for this end.
					LinkedElementCollection<PresentationElement> pels = PresentationViewsSubject.GetPresentation(roles[0]);
					foreach (PresentationElement pe in pels)
					{
						ShapeElement eend0 = pe as ShapeElement;
						if (eend0 != null)
						{
							end0 = eend0;
							break;
						}
					}
				}
				if (end1 == null)
				{
					LinkedElementCollection<PresentationElement> pels = PresentationViewsSubject.GetPresentation(roles[1]);
					foreach (PresentationElement pe in pels)
					{
						ShapeElement eend1 = pe as ShapeElement;
						if (eend1 != null)
						{
							end1 = eend1;
							break;
						}
					}
				}
				if (end0 == null || end1 == null)
				{
					// A missing end shape means the connector cannot be placed, so no parent is
					// returned.
					Debug.Fail("Unable to find source and/or target shape for view fixup.");
					return null;
				}

				// Find the closest common parent shape
				ShapeElement parent = end0.ParentShape;
				ShapeElement endParentShape = end1.ParentShape;
				// The outer loop climbs from end0's parent. The inner loop checks whether that
				// parent lies on end1's chain of ancestors.
				for (; parent != endParentShape && parent != null; parent = parent.ParentShape)
				{
					ShapeElement current = endParentShape;
					for (; parent != current && current != null; current = current.ParentShape)
					{
					}
					if (parent == current)
					{
						break;
					}
				}

				// Walk up to the enclosing diagram or swimlane
				for (; parent != null; parent = parent.ParentShape)
				{
					if (parent is Diagram || parent is SwimlaneShape)
					{
						break;
					}
				}
				
				Debug.Assert(parent != null && parent.ModelElement != null, "Unable to find common parent for view fixup.");
				return parent.ModelElement;
				
			}
			else
				return null;

		}
		#endregion //Standard GetParentFor Implementations
	}

	#endregion

	#region DecoratorPropertyChanged
	/// <summary>
	/// ChangeRule: DecoratorPropertyChanged
	/// </summary>
	[RuleOn(typeof(global::Pelredex.TorlaVo.Connection), InitiallyDisabled=true)]
	internal sealed class DecoratorPropertyChanged : ChangeRule
	{
		#region Rule Methods
		/// <summary>
		/// ChangeRule: DecoratorPropertyChanged
		/// </summary>
		/// <remarks>
		/// Refreshes the role name decorators of the connection's shapes
		/// when the source or target role name changes.
		/// </remarks>
		public override void ElementPropertyChanged(ElementPropertyChangedEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			// Only role name changes refresh decorators. Other property changes on Connection are
			// ignored.
			Decorator decorator;
			if (e.DomainProperty.Id == global::Pelredex.TorlaVo.Connection.SourceRoleNameDomainPropertyId)
			{
				// The decorator names must match those bound in AssociationLinkDecoratorMap.
				decorator = AssociationLink.FindAssociationLinkDecorator("SourceRoleName");
				if (decorator != null)
				{
					// This redraws every connector shape showing this Connection, so all views
					// display the new role name.
					decorator.UpdateDecoratorHostShapes(e.ModelElement, global::Pelredex.TorlaVo.Connection.DomainClassId);
				}
			}
			else if (e.DomainProperty.Id ==global::Pelredex.TorlaVo.Connection.TargetRoleNameDomainPropertyId)
			{
				decorator = AssociationLink.FindAssociationLinkDecorator("TargetRoleName");
				if (decorator != null)
				{
					decorator.UpdateDecoratorHostShapes(e.ModelElement, global::Pelredex.TorlaVo.Connection.DomainClassId);
				}
			}
		}

		#endregion

	}
	#endregion
	#region ConnectorRolePlayerChanged
	/// <summary>
	/// RolePlayerChangeRule: ConnectorRolePlayerChanged
	/// </summary>
	[RuleOn(typeof(global::Pelredex.TorlaVo.Connection), FireTime=TimeToFire.TopLevelCommit, Priority=300100, InitiallyDisabled = true)]
	internal sealed class ConnectorRolePlayerChanged : RolePlayerChangeRule
	{
		#region Rule Methods
		/// <summary>
		/// RolePlayerChangeRule: ConnectorRolePlayerChanged
		/// </summary>
		/// <remarks>
		/// If a new role player is set and both end shapes are found, the connector is reattached.
		/// Otherwise the connector is deleted.
		/// </remarks>
		public override void RolePlayerChanged(RolePlayerChangedEventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}
			// A link may be shown by several connectors, possibly on different diagrams, and each
			// one is fixed separately.
			ReadOnlyCollection<PresentationViewsSubject> pvsColl = PresentationViewsSubject.GetLinksToPresentation(e.ElementLink);
			foreach (PresentationViewsSubject pvs in pvsColl)
			{
				BinaryLinkShape linkShape = pvs.Presentation as BinaryLinkShape;
				if (linkShape != null)
				{
					// Connectors on other diagram types are left untouched.
					TorlaVoDiagram ensemblesDiagram = linkShape.Diagram as TorlaVoDiagram;
					if (ensemblesDiagram != null)
					{
						if (e.NewRolePlayer != null)
						{
							NodeShape fromShape;
							NodeShape toShape;
							// The ends are resolved again from the link's current role players on
							// the connector's own diagram.
							ensemblesDiagram.GetSourceAndTargetForConnector(linkShape, out fromShape, out toShape);
							if (fromShape != null && toShape != null)
							{
								// The connector ends are only reassigned when they actually
								// changed, so a connector whose ends already match is left as it
								// is.
								if (!object.Equals(fromShape, linkShape.FromShape))
								{
									linkShape.FromShape = fromShape;
								}
								if (!object.Equals(linkShape.ToShape, toShape))
								{
									linkShape.ToShape = toShape;
								}
							}
							else
							{
								// If the new role player has no shape on this diagram, the
								// connector cannot be drawn and is removed.
								linkShape.Delete();
							}
						}
						else
						{
							// If the role player was cleared, the connector is removed as well.
							linkShape.Delete();
						}
					}
				}
			}
		}
		#endregion

	}
	#endregion
}
