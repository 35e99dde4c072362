// Stand-in for the Visual Studio DSL runtime's design surface (Microsoft.VisualStudio.Modeling.Sdk.Diagrams:
// diagrams, shapes, presentation links, styles, decorators, mouse actions). Plain behaviour: shapes are
// store elements that nest in their parent shape and present one model element; bounds are kept as
// numbers; nothing is drawn, styles and decorators only hold what the shapes give them, and the view
// and mouse types exist for the designer code to compile (no window runs them here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Modeling.Diagrams
{
	/// <summary>
	/// The domain model of the design surface's own classes and relationships.
	/// </summary>
	[DependsOnDomainModel(typeof(CoreDomainModel))]
	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7100")]
	public class CoreDesignSurfaceDomainModel : DomainModel
	{
		public static readonly Guid DomainModelId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7100");

		public CoreDesignSurfaceDomainModel(Store store) : base(store, DomainModelId) { }

		protected override Type[] GetGeneratedDomainModelTypes()
		{
			return new Type[] { typeof(PresentationElement), typeof(ShapeElement), typeof(NodeShape), typeof(Port), typeof(Diagram),
				typeof(LinkShape), typeof(BinaryLinkShape), typeof(PresentationViewsSubject), typeof(ParentShapeContainsNestedChildShapes) };
		}

		protected override DomainRolePlayerInfo[] GetGeneratedDomainRoles()
		{
			return new DomainRolePlayerInfo[] {
				new DomainRolePlayerInfo(typeof(PresentationViewsSubject), "Subject", PresentationViewsSubject.SubjectDomainRoleId),
				new DomainRolePlayerInfo(typeof(PresentationViewsSubject), "Presentation", PresentationViewsSubject.PresentationDomainRoleId),
				new DomainRolePlayerInfo(typeof(ParentShapeContainsNestedChildShapes), "ParentShape", ParentShapeContainsNestedChildShapes.ParentShapeDomainRoleId),
				new DomainRolePlayerInfo(typeof(ParentShapeContainsNestedChildShapes), "NestedChildShapes", ParentShapeContainsNestedChildShapes.NestedChildShapesDomainRoleId),
			};
		}
	}

	public class CoreDesignSurfaceCopyClosure : CoreCopyClosure { }
	public class CoreDesignSurfaceDeleteClosure : CoreDeleteClosure { }

	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7101")]
	public abstract class PresentationElement : ModelElement
	{
		public static readonly new Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7101");

		protected PresentationElement(Partition partition, PropertyAssignment[] propertyAssignments) : base(partition, propertyAssignments) { }

		/// <summary>
		/// The model element this shape presents.
		/// </summary>
		public ModelElement ModelElement
		{
			get { return DomainRoleInfo.GetLinkedElement(this, PresentationViewsSubject.PresentationDomainRoleId); }
			set { DomainRoleInfo.SetLinkedElement(this, PresentationViewsSubject.PresentationDomainRoleId, value); }
		}

		public ModelElement Subject { get { return ModelElement; } }
	}

	/// <summary>
	/// Links a model element (Subject) to each shape that presents it (Presentation).
	/// </summary>
	[DomainRelationship]
	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7110")]
	public sealed class PresentationViewsSubject : ElementLink
	{
		public static readonly new Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7110");
		public static readonly Guid SubjectDomainRoleId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7111");
		public static readonly Guid PresentationDomainRoleId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7112");

		public PresentationViewsSubject(Partition partition, RoleAssignment[] roleAssignments, PropertyAssignment[] propertyAssignments)
			: base(partition, roleAssignments, propertyAssignments) { }

		[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7111")]
		[DomainRole(DomainRoleOrder.Source, PropertyName = "PresentationRolePlayers", Multiplicity = Multiplicity.ZeroMany)]
		public ModelElement Subject { get { return GetPlayer(SubjectDomainRoleId); } }

		[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7112")]
		[DomainRole(DomainRoleOrder.Target, PropertyName = "Subject", Multiplicity = Multiplicity.ZeroOne, PropagatesDelete = true)]
		public PresentationElement Presentation { get { return (PresentationElement)GetPlayer(PresentationDomainRoleId); } }

		public static LinkedElementCollection<PresentationElement> GetPresentation(ModelElement element)
		{
			return new LinkedElementCollection<PresentationElement>(element, SubjectDomainRoleId);
		}

		public static ReadOnlyCollection<PresentationViewsSubject> GetLinksToPresentation(ModelElement subject)
		{
			return DomainRoleInfo.GetElementLinks<PresentationViewsSubject>(subject, SubjectDomainRoleId);
		}
	}

	/// <summary>
	/// Embeds each shape in the shape it is drawn in.
	/// </summary>
	[DomainRelationship(IsEmbedding = true)]
	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7120")]
	public sealed class ParentShapeContainsNestedChildShapes : ElementLink
	{
		public static readonly new Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7120");
		public static readonly Guid ParentShapeDomainRoleId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7121");
		public static readonly Guid NestedChildShapesDomainRoleId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7122");

		public ParentShapeContainsNestedChildShapes(Partition partition, RoleAssignment[] roleAssignments, PropertyAssignment[] propertyAssignments)
			: base(partition, roleAssignments, propertyAssignments) { }

		[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7121")]
		[DomainRole(DomainRoleOrder.Source, PropertyName = "NestedChildShapes", Multiplicity = Multiplicity.ZeroMany)]
		public ShapeElement ParentShape { get { return (ShapeElement)GetPlayer(ParentShapeDomainRoleId); } }

		[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7122")]
		[DomainRole(DomainRoleOrder.Target, PropertyName = "ParentShape", Multiplicity = Multiplicity.ZeroOne, PropagatesDelete = true)]
		public ShapeElement NestedChildShapes { get { return (ShapeElement)GetPlayer(NestedChildShapesDomainRoleId); } }
	}

	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7102")]
	public abstract class ShapeElement : PresentationElement, IDisposable
	{
		public static readonly new Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7102");

		protected ShapeElement(Partition partition, PropertyAssignment[] propertyAssignments) : base(partition, propertyAssignments) { }

		public ShapeElement ParentShape
		{
			get { return DomainRoleInfo.GetLinkedElement(this, ParentShapeContainsNestedChildShapes.NestedChildShapesDomainRoleId) as ShapeElement; }
		}

		public LinkedElementCollection<ShapeElement> NestedChildShapes
		{
			get { return new LinkedElementCollection<ShapeElement>(this, ParentShapeContainsNestedChildShapes.ParentShapeDomainRoleId); }
		}

		/// <summary>
		/// The diagram this shape is drawn on: itself for a diagram, else the nearest parent diagram.
		/// </summary>
		public virtual Diagram Diagram
		{
			get { return this as Diagram ?? (ParentShape == null ? null : ParentShape.Diagram); }
		}

		/// <summary>
		/// The name of the presented element, or the shape's class name.
		/// </summary>
		public virtual string AccessibleName
		{
			get { return ModelElement != null ? SerializationUtilities.GetElementName(ModelElement) : GetDomainClass().Name; }
		}

		protected virtual StyleSet ClassStyleSet { get { return null; } }
		public StyleSet StyleSet { get { return ClassStyleSet; } }
		public virtual IList<ShapeField> ShapeFields { get { return new List<ShapeField>(); } }
		public virtual IList<Decorator> Decorators { get { return new List<Decorator>(); } }
		public virtual bool HasBackgroundGradient { get { return false; } }
		public virtual System.Drawing.Drawing2D.LinearGradientMode BackgroundGradientMode { get { return System.Drawing.Drawing2D.LinearGradientMode.Horizontal; } }

		protected StyleSet CreateClassStyleSet()
		{
			StyleSet styleSet = new StyleSet();
			InitializeResources(styleSet);
			return styleSet;
		}

		protected IList<ShapeField> CreateShapeFields()
		{
			List<ShapeField> fields = new List<ShapeField>();
			InitializeShapeFields(fields);
			return fields;
		}

		protected IList<Decorator> CreateDecorators()
		{
			List<Decorator> decorators = new List<Decorator>();
			InitializeDecorators(ShapeFields, decorators);
			return decorators;
		}

		protected virtual void InitializeResources(StyleSet classStyleSet) { }
		protected virtual void InitializeInstanceResources() { }
		protected virtual void InitializeShapeFields(IList<ShapeField> shapeFields) { }
		protected virtual void InitializeDecorators(IList<ShapeField> shapeFields, IList<Decorator> decorators) { }

		public virtual void OnInitialize() { }
		public virtual void OnDoubleClick(DiagramPointEventArgs e) { }
		public virtual void OnBoundsFixup(BoundsFixupState fixupState, int iteration, bool createdDuringViewFixup) { }

		public static Decorator FindDecorator(IList<Decorator> decorators, string decoratorName)
		{
			return decorators.FirstOrDefault(d => d.Field != null && d.Field.Name == decoratorName);
		}

		public static ShapeField FindShapeField(IList<ShapeField> shapeFields, string fieldName)
		{
			return shapeFields.FirstOrDefault(f => f.Name == fieldName);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing) { }
	}

	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7103")]
	public abstract class NodeShape : ShapeElement
	{
		public static readonly new Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7103");

		protected NodeShape(Partition partition, PropertyAssignment[] propertyAssignments) : base(partition, propertyAssignments) { }

		/// <summary>
		/// In this stub these are plain stored values, independent of each other. In the DSL
		/// runtime a node shape's location and size are both read from and written to its absolute
		/// bounds.
		/// </summary>
		public PointD Location { get; set; }
		public SizeD Size { get; set; }
		public virtual SizeD DefaultSize { get { return new SizeD(1, 1); } }
	}

	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7104")]
	public abstract class Port : NodeShape
	{
		public static readonly new Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7104");

		protected Port(Partition partition, PropertyAssignment[] propertyAssignments) : base(partition, propertyAssignments) { }
	}

	public abstract class SwimlaneShape : NodeShape
	{
		protected SwimlaneShape(Partition partition, PropertyAssignment[] propertyAssignments) : base(partition, propertyAssignments) { }

		public virtual bool ForwardDragDropToParent { get { return false; } }
	}

	public abstract class Compartment : ShapeElement
	{
		protected Compartment(Partition partition, PropertyAssignment[] propertyAssignments) : base(partition, propertyAssignments) { }
	}

	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7105")]
	public abstract class LinkShape : ShapeElement
	{
		public static readonly new Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7105");

		protected LinkShape(Partition partition, PropertyAssignment[] propertyAssignments) : base(partition, propertyAssignments) { }
	}

	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7106")]
	public abstract class BinaryLinkShape : LinkShape
	{
		public static readonly new Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7106");

		protected BinaryLinkShape(Partition partition, PropertyAssignment[] propertyAssignments) : base(partition, propertyAssignments) { }

		public NodeShape FromShape { get; set; }
		public NodeShape ToShape { get; set; }

		public void Connect(NodeShape fromShape, NodeShape toShape)
		{
			FromShape = fromShape;
			ToShape = toShape;
		}

		/// <summary>
		/// Empty in this stub, so the decorators and sizes passed in are dropped. The DSL runtime
		/// draws them at the link's source and target ends.
		/// </summary>
		protected void SetDecorators(LinkDecorator sourceDecorator, SizeD sourceSize, LinkDecorator targetDecorator, SizeD targetSize, bool fixedSize) { }
	}

	[DomainObjectId("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7107")]
	public abstract class Diagram : NodeShape
	{
		public static readonly new Guid DomainClassId = new Guid("d9a1a1d5-5d1c-4d7a-9a8e-1c3f5e0a7107");

		protected Diagram(Partition partition, PropertyAssignment[] propertyAssignments) : base(partition, propertyAssignments) { }

		public virtual ICollection TargetToolboxItemFilterAttributes { get { return new object[0]; } }
		public virtual bool ShouldAutoPlaceChildShapes { get { return false; } }
		public virtual bool SupportsPorts { get { return false; } }
		public DiagramView ActiveDiagramView { get; set; }

		protected virtual bool ShouldAddShapeForElement(ModelElement element) { return false; }
		protected virtual ShapeElement CreateChildShape(ModelElement element) { return null; }
		protected virtual void OnChildConfiguring(ShapeElement child, bool createdDuringViewFixup) { }
		public virtual void OnViewMouseEnter(DiagramPointEventArgs pointArgs) { }
		/// <summary>
		/// Empty in this stub, so hitTestInfo keeps whatever HitDiagramItem it already had (null
		/// for a new one). The DSL runtime fills it with the diagram item under the point.
		/// </summary>
		public void DoHitTest(PointD point, DiagramHitTestInfo hitTestInfo) { }

		/// <summary>
		/// Adds a shape for newChild under each shape that presents existingParent, on the
		/// diagrams that want one; a link's shape goes directly on the diagram.
		/// </summary>
		public static void FixUpDiagram(ModelElement existingParent, ModelElement newChild)
		{
			foreach (ShapeElement parentShape in PresentationViewsSubject.GetPresentation(existingParent).OfType<ShapeElement>().ToList())
			{
				Diagram diagram = parentShape.Diagram;
				if (diagram == null || !diagram.ShouldAddShapeForElement(newChild))
					continue;
				ShapeElement child = diagram.CreateChildShape(newChild);
				if (child == null)
					continue;
				child.ModelElement = newChild;
				(newChild is ElementLink ? diagram : parentShape).NestedChildShapes.Add(child);
				diagram.OnChildConfiguring(child, true);
			}
		}
	}

	public struct PointD
	{
		public static readonly PointD Empty = new PointD();

		public PointD(double x, double y) : this()
		{
			X = x;
			Y = y;
		}

		public double X { get; set; }
		public double Y { get; set; }
	}

	public struct SizeD
	{
		public SizeD(double width, double height) : this()
		{
			Width = width;
			Height = height;
		}

		public double Width { get; set; }
		public double Height { get; set; }
	}

	public enum BoundsFixupState { ViewFixup, Invalid, NeedsRouting }

	public enum DiagramPens { ShapeOutline, ConnectionLine, ConnectionLineDecorator }
	public enum DiagramBrushes { ShapeBackground, ConnectionLineDecorator }

	public class PenSettings
	{
		public Color Color { get; set; }
		public float Width { get; set; }
	}

	public class BrushSettings
	{
		public Color Color { get; set; }
	}

	/// <summary>
	/// The pens and brushes a shape class overrides.
	/// </summary>
	public class StyleSet
	{
		public Dictionary<DiagramPens, PenSettings> Pens { get; } = new Dictionary<DiagramPens, PenSettings>();
		public Dictionary<DiagramBrushes, BrushSettings> Brushes { get; } = new Dictionary<DiagramBrushes, BrushSettings>();

		public void OverridePen(DiagramPens pen, PenSettings settings) { Pens[pen] = settings; }
		public void OverrideBrush(DiagramBrushes brush, BrushSettings settings) { Brushes[brush] = settings; }
	}

	public class AnchoringBehavior
	{
		public double MinimumHeightInLines { get; set; }
		public double MinimumWidthInCharacters { get; set; }
	}

	public abstract class ShapeField
	{
		protected ShapeField(string fieldName)
		{
			Name = fieldName;
		}

		public string Name { get; private set; }
		public AnchoringBehavior AnchoringBehavior { get; } = new AnchoringBehavior();
		public bool DefaultFocusable { get; set; }
		public bool DefaultAutoSize { get; set; }
		public AccessibleStates DefaultAccessibleState { get; set; }
		public AssociatedPropertyInfo AssociatedProperty { get; internal set; }
	}

	public class TextField : ShapeField
	{
		public TextField(string fieldName) : base(fieldName) { }

		public string DefaultText { get; set; }
	}

	public class ImageField : ShapeField
	{
		public ImageField(string fieldName) : base(fieldName) { }

		public Image DefaultImage { get; set; }
	}

	public static class ImageHelper
	{
		/// <summary>
		/// The image a resource holds, as an image or as image file bytes.
		/// </summary>
		public static Image GetImage(object resource)
		{
			byte[] bytes = resource as byte[];
			if (bytes != null)
				return Image.FromStream(new System.IO.MemoryStream(bytes));
			return resource as Image;
		}
	}

	public class AssociatedPropertyInfo
	{
		public AssociatedPropertyInfo(Guid domainPropertyId)
		{
			DomainPropertyId = domainPropertyId;
		}

		public Guid DomainPropertyId { get; private set; }
	}

	public enum ShapeDecoratorPosition { Center, InnerTopCenter, InnerTopLeft, OuterTopCenter }
	public enum ConnectorDecoratorPosition { SourceTop, TargetTop, SourceBottom, TargetBottom, Center }

	public abstract class Decorator
	{
		protected Decorator(ShapeField field)
		{
			Field = field;
		}

		public ShapeField Field { get; private set; }
		public virtual bool RequiresHost { get { return false; } }

		public void AssociateValueWith(Store store, AssociatedPropertyInfo propertyInfo)
		{
			Field.AssociatedProperty = propertyInfo;
		}

		public void ConfigureHostShape(ShapeElement parentShape) { }
		public ShapeElement GetHostShape(ShapeElement parentShape) { return null; }
		public void RepositionHostShape(ShapeElement hostShape) { }
		public void UpdateDecoratorHostShapes(ModelElement element, Guid domainClassId) { }
	}

	public class ShapeDecorator : Decorator
	{
		/// <summary>
		/// The position and offset are ignored in this stub. The DSL runtime uses them to place the
		/// decorator's field on the shape.
		/// </summary>
		public ShapeDecorator(ShapeField field, ShapeDecoratorPosition position, PointD offset) : base(field) { }
	}

	public class ConnectorDecorator : Decorator
	{
		/// <summary>
		/// The position and offset are ignored in this stub. The DSL runtime uses them to place the
		/// decorator's field along the connector.
		/// </summary>
		public ConnectorDecorator(ShapeField field, ConnectorDecoratorPosition position, PointD offset) : base(field) { }
	}

	public class LinkDecorator
	{
		public static readonly LinkDecorator DecoratorEmptyArrow = new LinkDecorator();
	}

	public class DiagramItem
	{
		public DiagramItem(ShapeElement shape)
		{
			Shape = shape;
		}

		public ShapeElement Shape { get; private set; }
	}

	public class DiagramHitTestInfo
	{
		public DiagramHitTestInfo(DiagramClientView view)
		{
			View = view;
		}

		public DiagramClientView View { get; private set; }
		public DiagramItem HitDiagramItem { get; set; }
	}

	public class DiagramEventArgs : EventArgs { }

	public class DiagramPointEventArgs : DiagramEventArgs
	{
		public DiagramPointEventArgs(DiagramItem hitDiagramItem, DiagramClientView diagramClientView)
		{
			HitDiagramItem = hitDiagramItem;
			DiagramClientView = diagramClientView;
		}

		public DiagramItem HitDiagramItem { get; private set; }
		public DiagramClientView DiagramClientView { get; private set; }
	}

	public class PaintFeedbackArgs : EventArgs { }

	public class DiagramClientView
	{
		public MouseAction ActiveMouseAction { get; set; }
	}

	public interface IToolboxUser
	{
		void SelectedToolboxItemUsed();
	}

	public class DiagramView
	{
		public IToolboxUser Toolbox { get; set; }
		public string SelectedToolboxItemFilter { get; set; }

		public bool SelectedToolboxItemSupportsFilterString(string filter)
		{
			// In this stub this is only a string comparison with SelectedToolboxItemFilter, which
			// nothing here sets. The DSL runtime instead asks whether the selected toolbox item
			// carries the given filter.
			return SelectedToolboxItemFilter == filter;
		}
	}

	public abstract class MouseAction : IDisposable
	{
		public delegate void MouseActionDeactivatedEventHandler(object sender, DiagramEventArgs e);

		public event MouseActionDeactivatedEventHandler MouseActionDeactivated;

		protected void OnMouseActionDeactivated(DiagramEventArgs e)
		{
			if (MouseActionDeactivated != null)
				MouseActionDeactivated(this, e);
		}

		public virtual Cursor GetCursor(Cursor currentCursor, DiagramClientView diagramClientView, PointD mousePosition)
		{
			return currentCursor;
		}

		public void Dispose() { }
	}

	public abstract class ConnectAction : MouseAction
	{
		/// <summary>
		/// allowMultipleConnections is ignored in this stub. The DSL runtime's ConnectAction takes
		/// it into account when connecting shapes.
		/// </summary>
		protected ConnectAction(Diagram diagram, bool allowMultipleConnections)
		{
			Diagram = diagram;
		}

		public Diagram Diagram { get; private set; }
		public ShapeElement MouseDownHitShape { get; set; }

		protected virtual ConnectionType[] GetConnectionTypes(ShapeElement sourceShapeElement, ShapeElement targetShapeElement)
		{
			return new ConnectionType[0];
		}
	}

	public abstract class ConnectionType
	{
		public virtual bool CanCreateConnection(ShapeElement sourceShapeElement, ShapeElement targetShapeElement, ref string connectionWarning)
		{
			return sourceShapeElement != null;
		}

		public virtual bool IsValidSourceAndTarget(ShapeElement sourceShapeElement, ShapeElement targetShapeElement)
		{
			return true;
		}

		public virtual void CreateConnection(ShapeElement sourceShapeElement, ShapeElement targetShapeElement, PaintFeedbackArgs paintFeedbackArgs) { }
	}
}
