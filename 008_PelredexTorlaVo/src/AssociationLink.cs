using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;
using Microsoft.VisualStudio.Modeling.Design;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// BinaryLinkShape Shape on a Diagram
	/// </summary>
	[Microsoft.VisualStudio.Modeling.DomainObjectId("4475e139-67e1-400c-a7e0-74100fc0a75b")]
	[Microsoft.VisualStudio.Modeling.DomainModelOwnerAttribute(typeof(Pelredex.TorlaVo.TorlaVoDomainModel))]
	[Microsoft.VisualStudio.Modeling.Design.DescriptionResourceAttribute("Pelredex.TorlaVo.AssociationLink.Description", typeof(Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[Microsoft.VisualStudio.Modeling.Design.DisplayNameResourceAttribute("Pelredex.TorlaVo.AssociationLink.DisplayName", typeof(Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[CLSCompliant(true)]
	public class AssociationLink : BinaryLinkShape
	{
		/// <summary>
		/// Must stay equal to the DomainObjectId attribute on this class; the store looks up the
		/// default partition by this id.
		/// </summary>
		public static readonly Guid DomainClassId = new Guid(0x04475e139,0x067e1,0x0400c,0x0a7,0x0e0,0x074,0x010,0x00f,0x0c0,0x0a7,0x05b);

		#region Constructor, domain-class-changing constructor, partition management

		/// <summary>
		/// Domain-constructor, used by the framework to create shapes via Create and CreateLink.
		/// </summary>
		public AssociationLink(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store != null) ? store.DefaultPartitionForClass(AssociationLink.DomainClassId) : null, propertyAssignments)
		{
		}

		/// <summary>
		/// Domain-constructor, used by the framework to create shapes via Create and CreateLink.
		/// </summary>
		public AssociationLink(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}

		#endregion

		#region Customize appearance

		private static StyleSet classStyleSet;
		/// <summary>
		/// The style set is static and shared by every AssociationLink, built once on first access.
		/// </summary>
		protected override StyleSet ClassStyleSet
		{
			get
			{
				if (classStyleSet == null)
				{
					classStyleSet = this.CreateClassStyleSet();
				}
				return classStyleSet;
			}
		}

		/// <summary>
		/// Called when a new ClassStyleSet is created.
		/// </summary>
		/// <param name="classStyleSet">
		/// The new <see cref="StyleSet"/> instance.
		/// </param>
		protected override void InitializeResources(StyleSet classStyleSet)
		{
			base.InitializeResources(classStyleSet);
			// One pen object serves both overrides: the decorator pen is registered before the
			// width is set, and the width applies only to the line pen registered after it.
			PenSettings bendedPen = new PenSettings();

			// The line, arrowhead outline and arrowhead fill all use the same grey, so the link
			// reads as one colour.
			bendedPen.Color = Color.FromArgb(255, 113, 111, 110);
			classStyleSet.OverridePen(DiagramPens.ConnectionLineDecorator, bendedPen);
			bendedPen.Width = 0.01f;
			classStyleSet.OverridePen(DiagramPens.ConnectionLine, bendedPen);
			BrushSettings fillBrush = new BrushSettings();
			fillBrush.Color = Color.FromArgb(255, 113, 111, 110);
			classStyleSet.OverrideBrush(DiagramBrushes.ConnectionLineDecorator, fillBrush);
		}
		/// <summary>
		/// Called in the refresh step, after the resources are initialized
		/// (if they need it), but before the ShapeFields and Decorators are
		/// created. Add instance-specific resources here.
		/// </summary>
		protected override void InitializeInstanceResources()
		{
			base.InitializeInstanceResources();
			// No decorator at the source end and an open arrow of 0.1 by 0.1 at the target end.
			SetDecorators(null, new SizeD(0.1, 0.1), LinkDecorator.DecoratorEmptyArrow, new SizeD(0.1, 0.1), false);
		}
		#endregion

		/// <summary>
		/// Called after InitializeResources and before InitializeDecorators
		/// to let you create custom shape fields and add them to the list.
		/// </summary>
		protected override void InitializeShapeFields(IList<ShapeField> shapeFields)
		{
			base.InitializeShapeFields(shapeFields);
		}

		/// <summary>
		/// Called after InitializeMappings to let you create customer
		/// Decorators and add them to list.
		/// </summary>
		protected override void InitializeDecorators(IList<ShapeField> shapeFields, IList<Decorator> decorators)
		{
			base.InitializeDecorators(shapeFields, decorators);
			
			// The name must match the field mapped to the target role name, or the label will not
			// show that value.
			TextField textField = new TextField("TargetRoleName");
			textField.DefaultText = global::Pelredex.TorlaVo.TorlaVoDomainModel.SingletonResourceManager.GetString("AssociationLinkTargetRoleNameDefaultText");
			textField.DefaultFocusable = true;
			textField.DefaultAutoSize = true;
			// At least one line and one character keep the label clickable even when its text is
			// empty.
			textField.AnchoringBehavior.MinimumHeightInLines = 1;
			textField.AnchoringBehavior.MinimumWidthInCharacters = 1;
			// Labels are hidden from accessibility tools while still drawn and focusable.
			textField.DefaultAccessibleState = AccessibleStates.Invisible;
			Decorator decoratorTargetRoleName = new ConnectorDecorator(textField, ConnectorDecoratorPosition.TargetTop, PointD.Empty);
			decorators.Add(decoratorTargetRoleName);
			textField = new TextField("SourceRoleName");
			textField.DefaultText = global::Pelredex.TorlaVo.TorlaVoDomainModel.SingletonResourceManager.GetString("AssociationLinkSourceRoleNameDefaultText");
			textField.DefaultFocusable = true;
			textField.DefaultAutoSize = true;
			textField.AnchoringBehavior.MinimumHeightInLines = 1;
			textField.AnchoringBehavior.MinimumWidthInCharacters = 1;
			textField.DefaultAccessibleState = AccessibleStates.Invisible;
			// The variable is reused for the source-role label, which sits above the source end.
			decoratorTargetRoleName = new ConnectorDecorator(textField, ConnectorDecoratorPosition.SourceTop, PointD.Empty);
			decorators.Add(decoratorTargetRoleName);
		}

		#region Customize shape field and decorator mappings

		/// <summary>
		/// Shape fields and decorators are cached statically, so every instance shares one list
		/// built on first access.
		/// </summary>
		private static IList<ShapeField> shapeFields;
		/// <summary>
		/// Returns a copy of the list of ShapeFields for the LinkShape.
		/// </summary>
		public override IList<ShapeField> ShapeFields
		{
			get
			{
				if (shapeFields == null)
				{
					shapeFields = base.CreateShapeFields();
				}
				return shapeFields;
			}
		}

		/// <summary>
		/// Event signalling that all decorators are initialized.
		/// </summary>
		public static event EventHandler DecoratorsInitialized;

		private static IList<Decorator> decorators;
		/// <summary>
		/// Returns a copy of the list of Decorators for the LinkShape.
		/// </summary>
		public override IList<Decorator> Decorators
		{
			get
			{
				if (decorators == null)
				{
					// The event fires only when the shared list is first created, never again for
					// later instances.
					decorators = base.CreateDecorators();
					// raise the DecoratorsInitialized event if needed.
					if (DecoratorsInitialized != null)
					{
						DecoratorsInitialized(this, EventArgs.Empty);
					}
				}
				return decorators;
			}
		}
		/// <summary>
		/// Retrieves an AssociationLinkDecorator that was declared in the AssociationLink
		/// Diagram class, if any
		/// </summary>
		/// <param name="decoratorName">The name of the decorator field to retrieve</param>
		/// <returns>An AssociationLinkDecorator</returns>
		public static Decorator FindAssociationLinkDecorator(string decoratorName)
		{
			// Returns null until some instance has read Decorators, since the list is built
			// lazily.
			if (decorators == null)
				return null;
			return ShapeElement.FindDecorator(decorators, decoratorName);
		}
		#endregion

		/// <summary>
		/// Called by diagram framework after creating Decorator instance. Override
		/// this to call configure ConnectorDecorators that RequiresHost after
		/// first adding to "this" shape.
		/// </summary>
		public override void OnInitialize()
		{
			base.OnInitialize();
			// Call ConfigureHostShape on connectors that require hosting for this diagram
			foreach (Decorator shapeDecorator in Decorators)
			{
				// Only decorators that need a host are configured, attaching them to this link
				// instance after it is created.
				if (shapeDecorator.RequiresHost)
				{
					shapeDecorator.ConfigureHostShape(this);
				}
			}	
		}
	}
}
