namespace Pelredex.TorlaVo
{
	#region DBServiceShape class
	/// <summary>
	/// The generated diagram-rendering class for domain class <see cref="DBService"/>.
	/// </summary>
	[System.CLSCompliant(true)]
	[global::Microsoft.VisualStudio.Modeling.DomainObjectIdAttribute("fdf2d3b3-234e-43e6-aa58-ff91f4cf906c")]
	[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.DBServiceShape.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.DBServiceShape.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[global::Microsoft.VisualStudio.Modeling.DomainModelOwner(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	public class DBServiceShape : ComponentShape
	{
		#region Constructor, domain class Id

		/// <summary>
		/// DBServiceShape Constructor
		/// </summary>
		/// <param name="store">Store where this element is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the element is created.</param>
		public DBServiceShape(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this(store != null ? store.DefaultPartitionForClass(DBServiceShape.DomainClassId) : null, propertyAssignments)
		{
		}
		/// <summary>
		/// DBServiceShape Constructor
		/// </summary>
		/// <param name="partition">Partition where this element is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the element is created.</param>
		public DBServiceShape(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}

		/// <summary>
		/// Domain Class Id for DBServiceShape
		/// </summary>
		public static readonly new global::System.Guid DomainClassId = new global::System.Guid(0xfdf2d3b3U, 0x234e, 0x43e6, 0xaa, 0x58, 0xff, 0x91, 0xf4, 0xcf, 0x90, 0x6c);
		#endregion
		#region Fields

		/// <summary>
		/// Static caches shared by every DBServiceShape. Each is built on first read and never
		/// reset, so all shapes of this class share one style set, one field list and one decorator
		/// list.
		/// </summary>
		private static global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet classStyleSet;
		private static global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField> shapeFields;
		private static global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator> decorators;
		#endregion
		#region Shape overrides
		/// <summary>
		/// The default StyleSet for this shape
		/// </summary>
		protected override global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet ClassStyleSet
		{
			get
			{
				// Built once on first read through CreateClassStyleSet. Later reads return the
				// same object for every instance.
				if (classStyleSet == null)
				{
					classStyleSet = CreateClassStyleSet();
				}
				return classStyleSet;
			}
		}

		/// <summary>
		/// Gets the custom shape fields.
		/// </summary>
		public override global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField> ShapeFields
		{
			get
			{
				// The base CreateShapeFields runs InitializeShapeFields below, so this list holds
				// the "Interface" text field.
				return shapeFields ?? (shapeFields = base.CreateShapeFields()); 
			}
		}
		/// <summary>
		/// This is a static event, so handlers are shared across all instances. A handler stays
		/// referenced until it is removed.
		/// </summary>
		private static global::System.EventHandler decoratorsInitialized;
		/// <summary>
		/// This event is signalled once this GDI+ shape class has initialized its decorators.
		/// </summary>
		/// <remarks>
		/// Decorators can only be accessed (see <see cref="Decorators"/>) after they have been
		/// initialized (see <see cref="InitializeDecorators"/>). This event is signalled after the
		/// decorators are initialized so that clients subscribing to this event can immediately
		/// use decorators.
		/// </remarks>
		public static event global::System.EventHandler DecoratorsInitialized 
		{ 
			add { decoratorsInitialized += value; } 
			remove { decoratorsInitialized -= value; } 
		}
		/// <summary>
		/// Gets the shape decorators.
		/// </summary>
		public override global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator> Decorators
		{
            get
            {
                // Only the first read builds the list and raises DecoratorsInitialized. Handlers
                // added after that never see the event.
                if (decorators == null)
                {
                    decorators = base.CreateDecorators();
                    // The handler is copied to a local so that a remove between the null check and
                    // the call cannot null it mid-invoke.
                    global::System.EventHandler decoratorsInitializedRef = decoratorsInitialized;
                    if (decoratorsInitializedRef != null)
                    {
                        decoratorsInitializedRef(this, global::System.EventArgs.Empty);
                    }
                }
                return decorators;
            }		}
		/// <summary>
		/// Finds the decorator with the given name.
		/// </summary>
		/// <param name="decoratorName">Name of decorator to find.</param>
		/// <returns><see cref="Decorator"/> whose name matches the given name.</returns>
		public static global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator FindDBServiceShapeDecorator(string decoratorName)
		{
			// Returns null until some DBServiceShape has read Decorators, not only when the name
			// is unknown.
			return decorators != null ? global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeElement.FindDecorator(decorators, decoratorName) : null;
		}
		/// <summary>
		/// Initializes the resources used by the shape.
		/// </summary>
		/// <remarks>
		/// Base.InitializeResources is called on entry and sets pen and brush settings to values
		/// named using the defaults scheme of the domain model. Any further overrides should be
		/// done after calling the base implementation.
		/// </remarks>
		/// <param name="classStyleSet">The class style set to override.</param>
		protected override void InitializeResources(global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet classStyleSet)
		{
			// The base call goes first: it applies the model's default pens and brushes, and the
			// overrides below must replace them rather than be replaced by them.
			base.InitializeResources(classStyleSet);
			global::Microsoft.VisualStudio.Modeling.Diagrams.PenSettings penSettings1 = new global::Microsoft.VisualStudio.Modeling.Diagrams.PenSettings();
			penSettings1.Color = global::System.Drawing.Color.FromKnownColor(global::System.Drawing.KnownColor.Black);
			// 0.03125 = 1/32 of a diagram unit.
			penSettings1.Width = 0.03125F;
			classStyleSet.OverridePen(global::Microsoft.VisualStudio.Modeling.Diagrams.DiagramPens.ShapeOutline, penSettings1);
			global::Microsoft.VisualStudio.Modeling.Diagrams.BrushSettings brushSettings1 = new global::Microsoft.VisualStudio.Modeling.Diagrams.BrushSettings();
			brushSettings1.Color = global::System.Drawing.Color.FromKnownColor(global::System.Drawing.KnownColor.OliveDrab);
			classStyleSet.OverrideBrush(global::Microsoft.VisualStudio.Modeling.Diagrams.DiagramBrushes.ShapeBackground, brushSettings1);
		}
		/// <summary>
		/// Aggregate the uses of GetHasBackgroundGradient for each of the decorator categories
		/// </summary>
		public override bool HasBackgroundGradient
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Aggregate the uses of GetBackgroundGradientMode for each of the decorator categories
		/// </summary>
		public override global::System.Drawing.Drawing2D.LinearGradientMode BackgroundGradientMode
		{
			get
			{
				return global::System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
			}
		}

		#endregion
		#region Customize appearance
		/// <summary>
		/// Initializes the shape fields.
		/// </summary>
		protected override void InitializeShapeFields(global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField> shapeFields)
		{
			base.InitializeShapeFields(shapeFields);
			// The name "Interface" must match the FindShapeField lookup in InitializeDecorators.
			// If only one of them is renamed, the decorator gets a null field.
			global::Microsoft.VisualStudio.Modeling.Diagrams.TextField textField1 = new global::Microsoft.VisualStudio.Modeling.Diagrams.TextField("Interface");
			textField1.DefaultText = string.Empty;
			textField1.DefaultFocusable = true;
			textField1.DefaultAutoSize = true;
			textField1.AnchoringBehavior.MinimumHeightInLines = 1;
			textField1.AnchoringBehavior.MinimumWidthInCharacters = 1;
			// Hidden from accessibility clients, so screen readers skip this text.
			textField1.DefaultAccessibleState = global::System.Windows.Forms.AccessibleStates.Invisible;
			shapeFields.Add(textField1);
		}
		/// <summary>
		/// Initializes the shape decorators.
		/// </summary>
		/// <remarks>
		/// Decorators can only be accessed after they have been initialized. Once accessed,
		/// their lifetime becomes explicit: decorators need to be explicitly disposed.
		/// </remarks>
		/// <param name="shapeFields">The initialized ShapeFields of this shape.</param>
		/// <param name="decorators">The shape decorators to initialize.</param>
		protected override void InitializeDecorators(global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField> shapeFields, global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator> decorators)
		{
			// The base decorators go in first. The Interface decorator is appended after them.
			base.InitializeDecorators(shapeFields, decorators);
			global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField interfaceShapeField = global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeElement.FindShapeField(shapeFields, "Interface");
			// Places the Interface text at the inner top centre with no offset.
			global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator nestedElementContainersDecorator = new global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeDecorator(interfaceShapeField, global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeDecoratorPosition.InnerTopCenter, global::Microsoft.VisualStudio.Modeling.Diagrams.PointD.Empty);
			decorators.Add(nestedElementContainersDecorator);
		}

		#endregion
	}
	#endregion
}
