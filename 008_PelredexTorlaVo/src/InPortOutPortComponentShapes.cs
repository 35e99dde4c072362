using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Design;
using Microsoft.VisualStudio.Modeling.Diagrams;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Implements the serialization helper.
	/// </summary>
	public sealed class TorlaVoSerializationHelper : TorlaVoSerializationHelperBase
	{
		/// <summary>
		/// Private constructor to avoid instantiation.
		/// </summary>
		private TorlaVoSerializationHelper()
			: base()
		{
		}
		
		/// <summary>
		/// The private instance of the class.
		/// </summary>
		private static TorlaVoSerializationHelper instance;
		
		/// <summary>
		/// The instance of the helper class.
		/// </summary>	
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public static TorlaVoSerializationHelper Instance
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
	        	// The helper is created on first access and then reused, so every caller of
	        	// Instance shares one object.
	        	if (TorlaVoSerializationHelper.instance == null) TorlaVoSerializationHelper.instance = new TorlaVoSerializationHelper();
	        	return TorlaVoSerializationHelper.instance;
			}
		}
	}
}
namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Represents the in port shape.
	/// </summary>
	[CLSCompliant(true)]
	[DomainObjectId("a05a2d9b-0c18-444e-995a-bd1cd8f300a1")]
	[DisplayNameResource("Pelredex.TorlaVo.InPortShape.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DescriptionResource("Pelredex.TorlaVo.InPortShape.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DomainModelOwner(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	public class InPortShape : global::Microsoft.VisualStudio.Modeling.Diagrams.Port
	{
		#region Constructor, domain class Id
		
		/// <summary>
		/// Initializes a new instance of <see cref="InPortShape"/>.
		/// </summary>
		/// <param name="store">Store in which this instance should be created</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the instance is created.</param>
		public InPortShape(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store != null) ? store.DefaultPartitionForClass(InPortShape.DomainClassId) : null, propertyAssignments)
		{
		}
		/// <summary>
		/// Initializes a new instance of <see cref="InPortShape"/>.
		/// </summary>
		/// <param name="partition">Partition where new instance should be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the instance is created.</param>
		public InPortShape(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}
		/// <summary>
		/// DomainClass id.
		/// </summary>
		public static readonly new global::System.Guid DomainClassId = new global::System.Guid(0xa05a2d9b, 0xc18, 0x444e, 0x99, 0x5a, 0xbd, 0x1c, 0xd8, 0xf3, 0x00, 0xa1);
		#endregion
		#region Static fields, constructor
		
		/// <summary>
		/// Optional StyleSet for InPortShape, if per-type settings have been specified.
		/// </summary>
		private static global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet classStyleSet;
		
		/// <summary>
		/// List of ShapeFields that are exposed in PropertyGrid, if any.
		/// </summary>
		private static global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField> shapeFields;
		
		/// <summary>
		/// List of predefined decorators.
		/// </summary>
		private static global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator> decorators;
		#endregion
		#region Events
		/// <summary>
		/// Implements the OnDoubleClick method to open the source code.
		/// </summary>
		/// <param name="e">The event data.</param>
		public override void OnDoubleClick(DiagramPointEventArgs e)
		{	
			// The port that was double-clicked is taken from the hit item, and the linked
			// component is reached through its model element.
			InPortShape portShape = e.HitDiagramItem.Shape as InPortShape;
			InPort inPort = portShape.ModelElement as InPort;
			// The component's Name is used both as the project name and as the base of the file
			// name, so renaming a component changes which project and file are opened.
			Application application = inPort.CustomComponent as Application;
			EnvDTE.DTE dte = Helper.GetInfo.GetCurrentDte();
			// When no environment object is found, the double-click does nothing and shows no
			// message.
			if (dte != null)
			{
				// Any exception raised while finding the project or opening the file ends in the
				// same warning. This includes a component or project that cannot be found, or a
				// source file that cannot be opened.
				try
				{
					EnvDTE.Project project = Helper.DteHelper.FindProjectByName(dte, application.Name);
					// Every top-level item named "GeneratedCode" is visited, not just the first
					// one. Each match asks for "<Name>.cs" inside that item, so duplicates would
					// open more than once.
					foreach (EnvDTE.ProjectItem projectItem in project.ProjectItems)
					{
						// The match is an exact, case-sensitive string comparison on the item
						// name, so a folder named differently is skipped without a warning.
						if (projectItem.Name == "GeneratedCode")
						{
							// For a component named "Billing", this asks for "Billing.cs" inside
							// the project's GeneratedCode item.
							Helper.DteHelper.OpenComponentSource(dte, projectItem, application.Name + ".cs");
						}
					}
				}
				catch (Exception)
				{
					// The same warning text covers every failure in the try block, so it does not
					// tell whether the project, folder or file was the part that could not be
					// found.
					System.Windows.Forms.MessageBox.Show("For input port the source is not defined.", "Pelredex warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
					return;
				}
			}
		}
		#endregion
		
		#region ClassStyleSet
		/// <summary>
		/// Gets the style set associated with this class.
		/// </summary>
		protected override global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet ClassStyleSet
		{
			get
			{
			    #region Customize ClassStyleSet
				// The style set is held in a static field, so all InPortShape instances share it.
				// It is built once, on first access, and any change to it affects every in port on
				// every diagram.
				if (classStyleSet == null)
				{
					classStyleSet = CreateClassStyleSet();
				}
				return classStyleSet;
				#endregion
			}
		}
		#endregion
		#region ShapeFields
		/// <summary>
		/// Gets a collection of ShapeField objects that defines the fields that represent the properties.
		/// </summary>
		public override global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField> ShapeFields
		{
			get
			{
			    #region Customize ShapeFields getter
				// The shape fields are static and shared across all instances. CreateShapeFields,
				// which ends in InitializeShapeFields, runs only on the first access.
				if (shapeFields == null)
				{
					shapeFields = CreateShapeFields();	
				}
				return shapeFields;
				#endregion
			}
		}
		#endregion
		#region Decorators
		/// <summary>
		/// Gets a list of decorators for the shape.
		/// </summary>
		
		/// <summary>
		/// DecoratorsInitialized notification event.
		/// </summary>
		public new static event EventHandler DecoratorsInitialized;
		public override global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator> Decorators
		{
			get
			{
			    #region Customize Decorators getter
				// The decorator list is static and built once. DecoratorsInitialized is raised
				// only on that first build, so a handler attached afterwards never receives it.
				if (decorators == null)
				{
					decorators = CreateDecorators();
					// The check against null keeps the event from being raised when it has no
					// subscribers.
					if (global::Pelredex.TorlaVo.InPortShape.DecoratorsInitialized != null)
					{
						global::Pelredex.TorlaVo.InPortShape.DecoratorsInitialized(this, EventArgs.Empty);
					}
				}
				return decorators;
				#endregion
			}
		}
		/// <summary>
		/// Finds a predefined decorator by its name.
		/// </summary>
		/// <param name="decoratorName">Decorator Name.</param>
		/// <returns>A decorator with its Name set to the decoratorName parameter value, null if not found.</returns>
		public new static global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator FindInPortShapeDecorator(string decoratorName)
		{
		    #region Customize InPortShape predefined decorator lookup
			// This returns null until the Decorators getter has run at least once, even when the
			// name exists. The getter first runs when a shape of this class is initialized.
			if (decorators == null)
			{
				return null;
			}
			return global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeElement.FindDecorator(decorators, decoratorName);
			#endregion
		}
		#endregion
		#region OnInitialize
		/// <summary>
		/// Called when the model element is initialized.
		/// </summary>
		public override void OnInitialize()
		{
			base.OnInitialize();
			// Reading this.Decorators here is what builds the shared decorator list when the first
			// shape initializes. The base call comes first so that the shape is set up before
			// decorators configure a host shape on it.
			foreach (Microsoft.VisualStudio.Modeling.Diagrams.Decorator decorator in this.Decorators)
			{
				if (decorator.RequiresHost)
				{
					decorator.ConfigureHostShape(this);
				}
			}
		}
		#endregion
		#region DefaultSize
		/// <summary>
		/// Gets the default size of the Shape.
		/// </summary>
		public override global::Microsoft.VisualStudio.Modeling.Diagrams.SizeD DefaultSize
		{
			get
			{
			    #region Customize DefaultSize getter
				// The port is a square with a side of 0.2. This is much smaller than the 1.5 by 1
				// size of the component shape.
				return new SizeD(0.2, 0.2);
				#endregion
			}
		}
		#endregion
		#region InitializeResources, predefined ResourceStrings
		/// <summary>
		/// Called when the shape is created.
		/// </summary>
		/// <param name="classStyleSet">Class style set.</param>
		protected override void InitializeResources(global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet classStyleSet)
		{
			#region Customize InitializeResources
			// The base call runs before the override, so that the outline pen replaces the default
			// pen instead of being replaced by it.
			base.InitializeResources(classStyleSet);
			Microsoft.VisualStudio.Modeling.Diagrams.PenSettings penSettings4 = new Microsoft.VisualStudio.Modeling.Diagrams.PenSettings();
			penSettings4.Width = (float)0.01;
			// Only the outline pen is overridden. The background brush keeps the base setting.
			classStyleSet.OverridePen(global::Microsoft.VisualStudio.Modeling.Diagrams.DiagramPens.ShapeOutline, penSettings4);
			#endregion
		}

		#endregion
		#region BackgroundGradient
		/// <summary>
		/// Determines whether ShapeElement has a background gradient.
		/// </summary>
		public override bool HasBackgroundGradient
		{
			get
			{
			    #region Customize HasBackgroundGradient getter
				// The gradient is on for every instance. Its direction comes from
				// BackgroundGradientMode.
				return true;
				#endregion
			}
		}
		#endregion
		#region BackgroundGradientMode
		/// <summary>
		/// Gets the BackgroundGradientMode for this ShapeElement.
		/// </summary>
		public override global::System.Drawing.Drawing2D.LinearGradientMode BackgroundGradientMode
		{
			get
			{
			    #region Customize BackgroundGradientMode getter
				return System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
				#endregion
			}
		}
		#endregion
		#region InitializeShapeFields, predefined ResourceStrings
		/// <summary>
		/// Initializes the shape fields.
		/// </summary>
		/// <param name="shapeFields">The shape fields.</param>
		protected override void InitializeShapeFields(IList<ShapeField> shapeFields)
		{
			base.InitializeShapeFields(shapeFields);
			global::Microsoft.VisualStudio.Modeling.Diagrams.ImageField imageField1 = new global::Microsoft.VisualStudio.Modeling.Diagrams.ImageField("Image");
			// The image is looked up by resource key. If the key is renamed in the resources, the
			// default image no longer matches this string.
			imageField1.DefaultImage = global::Microsoft.VisualStudio.Modeling.Diagrams.ImageHelper.GetImage(global::Pelredex.TorlaVo.TorlaVoDomainModel.SingletonResourceManager.GetObject("InPortShapeImageDefaultImage"));
			// The field name "Image" is used again as a lookup key in InitializeDecorators, so
			// both strings must stay the same.
			shapeFields.Add(imageField1);
			#region Customize shape fields
			#endregion
		}
		#endregion
		#region InitializeDecorators, predefined names
		/// <summary>
		/// Initializes the decorators.
		/// </summary>
		/// <param name="shapeFields">The shape fields.</param>
		/// <param name="decorators">Decorators.</param>
		protected override void InitializeDecorators(IList<ShapeField> shapeFields, IList<Decorator> decorators)
		{
			base.InitializeDecorators(shapeFields, decorators);
			// This finds the field that was added under "Image" in InitializeShapeFields, which
			// must run first for the lookup to succeed.
			ShapeField imageField = ShapeElement.FindShapeField(shapeFields, "Image");
			// The image is centred on the port with no offset.
			Microsoft.VisualStudio.Modeling.Diagrams.Decorator shapeDecorator4 = new Microsoft.VisualStudio.Modeling.Diagrams.ShapeDecorator(imageField, Microsoft.VisualStudio.Modeling.Diagrams.ShapeDecoratorPosition.Center, Microsoft.VisualStudio.Modeling.Diagrams.PointD.Empty);
			decorators.Add(shapeDecorator4);
			#region Customize decorators
			#endregion
		}
		#endregion
		#region OnBoundsFixup
		/// <summary>
		/// Called when shape is fixed up.
		/// </summary>
		/// <param name="fixupState">One of <see cref="BoundsFixupState"/> enumeration.</param>
		/// <param name="iteration">Number of iteration.</param>
		/// <param name="createdDuringViewFixup">Flag indicating whether the shape was created during InternalFixup.</param>
		public override void OnBoundsFixup(BoundsFixupState fixupState, int iteration, bool createdDuringViewFixup)
		{
			base.OnBoundsFixup(fixupState, iteration, createdDuringViewFixup);
			// Decorator host shapes are repositioned only on the first fixup iteration, so later
			// iterations leave them where they are.
			if (iteration == 0)
			{
				foreach (Microsoft.VisualStudio.Modeling.Diagrams.Decorator decorator in this.Decorators)
				{
					if (decorator.RequiresHost)
					{
						decorator.RepositionHostShape(decorator.GetHostShape(this));
					}
				}
			}
		}
		#endregion
	}
}
namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Represents the out port shape.
	/// </summary>
	[CLSCompliant(true)]
	[DomainObjectId("414941d2-54a5-4ffc-a127-1d6f293d4019")]
	[DisplayNameResource("Pelredex.TorlaVo.OutPortShape.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DescriptionResource("Pelredex.TorlaVo.OutPortShape.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DomainModelOwner(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	public class OutPortShape : global::Microsoft.VisualStudio.Modeling.Diagrams.Port
	{
		#region Constructor, domain class Id
		
		/// <summary>
		/// Initializes a new instance of <see cref="OutPortShape"/>.
		/// </summary>
		/// <param name="store">Store in which this instance should be created</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the instance is created.</param>
		public OutPortShape(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store != null) ? store.DefaultPartitionForClass(OutPortShape.DomainClassId) : null, propertyAssignments)
		{
		}
		/// <summary>
		/// Initializes a new instance of <see cref="OutPortShape"/>.
		/// </summary>
		/// <param name="partition">Partition where new instance should be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the instance is created.</param>
		public OutPortShape(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}
		/// <summary>
		/// DomainClass id.
		/// </summary>
		public static readonly new global::System.Guid DomainClassId = new global::System.Guid(0x414941d2, 0x54a5, 0x4ffc, 0xa1, 0x27, 0x1d, 0x6f, 0x29, 0x3d, 0x40, 0x19);
		#endregion
		#region Static fields, constructor
		
		/// <summary>
		/// Optional StyleSet for OutPortShape, if per-type settings have been specified.
		/// </summary>
		private static global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet classStyleSet;
		
		/// <summary>
		/// List of ShapeFields that are exposed in PropertyGrid, if any.
		/// </summary>
		private static global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField> shapeFields;
		
		/// <summary>
		/// List of predefined decorators.
		/// </summary>
		private static global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator> decorators;
		#endregion
		#region Events
		/// <summary>
		/// Implements the OnDoubleClick method to open the source code.
		/// </summary>
		/// <param name="e">The event data.</param>
		public override void OnDoubleClick(DiagramPointEventArgs e)
		{	
			// The out port follows the same steps as the in port, but it resolves the linked
			// component as a Service instead of an Application.
			OutPortShape portShape = e.HitDiagramItem.Shape as OutPortShape;
			OutPort outPort = portShape.ModelElement as OutPort;
			Service service = outPort.CustomComponent as Service;
			EnvDTE.DTE dte = Helper.GetInfo.GetCurrentDte();
			// When no environment object is found, the double-click does nothing and shows no
			// message.
			if (dte != null)
			{
				try
				{
					EnvDTE.Project project = Helper.DteHelper.FindProjectByName(dte, service.Name);
					// Every top-level item named "GeneratedCode" is visited. Each exact match asks
					// for "<Name>.cs" inside it.
					foreach (EnvDTE.ProjectItem projectItem in project.ProjectItems)
					{
						if (projectItem.Name == "GeneratedCode")
						{
							Helper.DteHelper.OpenComponentSource(dte, projectItem, service.Name + ".cs");
						}
					}
				}
				catch (Exception)
				{
					// Any exception raised while finding the project or opening the file ends in
					// this one warning.
					System.Windows.Forms.MessageBox.Show("For out port the source is not defined.", "Pelredex warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
					return;
				}
			}
		}
		#endregion
		
		#region ClassStyleSet
		/// <summary>
		/// Gets the style set associated with this class.
		/// </summary>
		protected override global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet ClassStyleSet
		{
			get
			{
			    #region Customize ClassStyleSet
				// The style set is static and shared by all OutPortShape instances, and it is
				// built only on first access.
				if (classStyleSet == null)
				{
					classStyleSet = CreateClassStyleSet();
				}
				return classStyleSet;
				#endregion
			}
		}
		#endregion
		#region ShapeFields
		/// <summary>
		/// Gets a collection of ShapeField objects that defines the fields that represent the properties.
		/// </summary>
		public override global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField> ShapeFields
		{
			get
			{
			    #region Customize ShapeFields getter
				// The shape fields are static and built once, on the first access.
				if (shapeFields == null)
				{
					shapeFields = CreateShapeFields();	
				}
				return shapeFields;
				#endregion
			}
		}
		#endregion
		#region Decorators
		/// <summary>
		/// Gets a list of decorators for the shape.
		/// </summary>
		
		/// <summary>
		/// DecoratorsInitialized notification event.
		/// </summary>
		public new static event EventHandler DecoratorsInitialized;
		public override global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator> Decorators
		{
			get
			{
			    #region Customize Decorators getter
				// The decorator list is static. DecoratorsInitialized is raised only when the list
				// is first built.
				if (decorators == null)
				{
					decorators = CreateDecorators();
					if (global::Pelredex.TorlaVo.OutPortShape.DecoratorsInitialized != null)
					{
						global::Pelredex.TorlaVo.OutPortShape.DecoratorsInitialized(this, EventArgs.Empty);
					}
				}
				return decorators;
				#endregion
			}
		}
		/// <summary>
		/// Finds a predefined decorator by its name.
		/// </summary>
		/// <param name="decoratorName">Decorator Name.</param>
		/// <returns>A decorator with its Name set to the decoratorName parameter value, null if not found.</returns>
		public new static global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator FindOutPortShapeDecorator(string decoratorName)
		{
		    #region Customize OutPortShape predefined decorator lookup
			// This returns null until the Decorators getter has built the list.
			if (decorators == null)
			{
				return null;
			}
			return global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeElement.FindDecorator(decorators, decoratorName);
			#endregion
		}
		#endregion
		#region OnInitialize
		/// <summary>
		/// Called when the model element is initialized.
		/// </summary>
		public override void OnInitialize()
		{
			base.OnInitialize();
			// Reading this.Decorators builds the shared list when the first shape of this class
			// initializes.
			foreach (Microsoft.VisualStudio.Modeling.Diagrams.Decorator decorator in this.Decorators)
			{
				if (decorator.RequiresHost)
				{
					decorator.ConfigureHostShape(this);
				}
			}
		}
		#endregion
		#region DefaultSize
		/// <summary>
		/// Gets the default size of the Shape.
		/// </summary>
		public override global::Microsoft.VisualStudio.Modeling.Diagrams.SizeD DefaultSize
		{
			get
			{
			    #region Customize DefaultSize getter
				return new SizeD(0.2, 0.2);
				#endregion
			}
		}
		#endregion
		#region InitializeResources, predefined ResourceStrings
		/// <summary>
		/// Called when the shape is created.
		/// </summary>
		/// <param name="classStyleSet">Class style set.</param>
		protected override void InitializeResources(global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet classStyleSet)
		{
			#region Customize InitializeResources
			base.InitializeResources(classStyleSet);
			Microsoft.VisualStudio.Modeling.Diagrams.PenSettings penSettings8 = new Microsoft.VisualStudio.Modeling.Diagrams.PenSettings();
			// The outline width is the same as for the in port. The pen colour is left at its base
			// value.
			penSettings8.Width = (float)0.01;
			classStyleSet.OverridePen(global::Microsoft.VisualStudio.Modeling.Diagrams.DiagramPens.ShapeOutline, penSettings8);
			#endregion
		}

		#endregion
		#region BackgroundGradient
		/// <summary>
		/// Determines whether ShapeElement has a background gradient.
		/// </summary>
		public override bool HasBackgroundGradient
		{
			get
			{
			    #region Customize HasBackgroundGradient getter
				return true;
				#endregion
			}
		}
		#endregion
		#region BackgroundGradientMode
		/// <summary>
		/// Gets the BackgroundGradientMode for this ShapeElement.
		/// </summary>
		public override global::System.Drawing.Drawing2D.LinearGradientMode BackgroundGradientMode
		{
			get
			{
			    #region Customize BackgroundGradientMode getter
				return System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
				#endregion
			}
		}
		#endregion
		#region InitializeShapeFields, predefined ResourceStrings
		/// <summary>
		/// Initializes the shape fields.
		/// </summary>
		/// <param name="shapeFields">The shape fields.</param>
		protected override void InitializeShapeFields(IList<ShapeField> shapeFields)
		{
			base.InitializeShapeFields(shapeFields);
			global::Microsoft.VisualStudio.Modeling.Diagrams.ImageField imageField2 = new global::Microsoft.VisualStudio.Modeling.Diagrams.ImageField("Image");
			// The resource key must match the name of the resource entry that holds the out port
			// image.
			imageField2.DefaultImage = global::Microsoft.VisualStudio.Modeling.Diagrams.ImageHelper.GetImage(global::Pelredex.TorlaVo.TorlaVoDomainModel.SingletonResourceManager.GetObject("OutPortShapeImageDefaultImage"));
			shapeFields.Add(imageField2);
			#region Customize shape fields
			#endregion
		}
		#endregion
		#region InitializeDecorators, predefined names
		/// <summary>
		/// Initializes the decorators.
		/// </summary>
		/// <param name="shapeFields">The shape fields.</param>
		/// <param name="decorators">Decorators.</param>
		protected override void InitializeDecorators(IList<ShapeField> shapeFields, IList<Decorator> decorators)
		{
			base.InitializeDecorators(shapeFields, decorators);
			// This must match the "Image" name given to the field in InitializeShapeFields.
			ShapeField imageField = ShapeElement.FindShapeField(shapeFields, "Image");
			Microsoft.VisualStudio.Modeling.Diagrams.Decorator shapeDecorator8 = new Microsoft.VisualStudio.Modeling.Diagrams.ShapeDecorator(imageField, Microsoft.VisualStudio.Modeling.Diagrams.ShapeDecoratorPosition.Center, Microsoft.VisualStudio.Modeling.Diagrams.PointD.Empty);
			decorators.Add(shapeDecorator8);
			#region Customize decorators
			#endregion
		}
		#endregion
		#region OnBoundsFixup
		/// <summary>
		/// Called when shape is fixed up.
		/// </summary>
		/// <param name="fixupState">One of <see cref="BoundsFixupState"/> enumeration.</param>
		/// <param name="iteration">Number of iteration.</param>
		/// <param name="createdDuringViewFixup">Flag indicating whether the shape was created during InternalFixup.</param>
		public override void OnBoundsFixup(BoundsFixupState fixupState, int iteration, bool createdDuringViewFixup)
		{
			base.OnBoundsFixup(fixupState, iteration, createdDuringViewFixup);
			// Host shapes are repositioned only on the first fixup iteration.
			if (iteration == 0)
			{
				foreach (Microsoft.VisualStudio.Modeling.Diagrams.Decorator decorator in this.Decorators)
				{
					if (decorator.RequiresHost)
					{
						decorator.RepositionHostShape(decorator.GetHostShape(this));
					}
				}
			}
		}
		#endregion
	}
}
namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Represents the component shape.
	/// </summary>
	[CLSCompliant(true)]
	[DomainObjectId("00d85329-7cd3-4620-8b51-0c5cd073019c")]
	[DisplayNameResource("Pelredex.TorlaVo.ComponentShape.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DescriptionResource("Pelredex.TorlaVo.ComponentShape.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DomainModelOwner(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	public class ComponentShape : global::Microsoft.VisualStudio.Modeling.Diagrams.NodeShape
	{
		#region Constructor, domain class Id
		
		/// <summary>
		/// Initializes a new instance of <see cref="ComponentShape"/>.
		/// </summary>
		/// <param name="store">Store in which this instance should be created</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the instance is created.</param>
		public ComponentShape(global::Microsoft.VisualStudio.Modeling.Store store, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: this((store != null) ? store.DefaultPartitionForClass(ComponentShape.DomainClassId) : null, propertyAssignments)
		{
		}
		/// <summary>
		/// Initializes a new instance of <see cref="ComponentShape"/>.
		/// </summary>
		/// <param name="partition">Partition where new instance should be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the instance is created.</param>
		public ComponentShape(global::Microsoft.VisualStudio.Modeling.Partition partition, params global::Microsoft.VisualStudio.Modeling.PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}
		/// <summary>
		/// DomainClass id.
		/// </summary>
		public static readonly new global::System.Guid DomainClassId = new global::System.Guid(0xd85329, 0x7cd3, 0x4620, 0x8b, 0x51, 0x0c, 0x5c, 0xd0, 0x73, 0x01, 0x9c);
		#endregion
		#region Static fields, constructor
		
		/// <summary>
		/// Optional StyleSet for ComponentShape, if per-type settings have been specified.
		/// </summary>
		private static global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet classStyleSet;
		
		/// <summary>
		/// List of ShapeFields that are exposed in PropertyGrid, if any.
		/// </summary>
		private static global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField> shapeFields;
		
		/// <summary>
		/// List of predefined decorators.
		/// </summary>
		private static global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator> decorators;
		#endregion
		
		#region ClassStyleSet
		/// <summary>
		/// Gets the style set associated with this class.
		/// </summary>
		protected override global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet ClassStyleSet
		{
			get
			{
			    #region Customize ClassStyleSet
				// The style set is static and shared by all ComponentShape instances, and it is
				// built once.
				if (classStyleSet == null)
				{
					classStyleSet = CreateClassStyleSet();
				}
				return classStyleSet;
				#endregion
			}
		}
		#endregion
		#region ShapeFields
		/// <summary>
		/// Gets a collection of ShapeField objects that defines the fields that represent the properties.
		/// </summary>
		public override global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeField> ShapeFields
		{
			get
			{
			    #region Customize ShapeFields getter
				// The shape fields are static and built on the first access.
				if (shapeFields == null)
				{
					shapeFields = CreateShapeFields();	
				}
				return shapeFields;
				#endregion
			}
		}
		#endregion
		#region Decorators
		/// <summary>
		/// Gets a list of decorators for the shape.
		/// </summary>
		
		/// <summary>
		/// DecoratorsInitialized notification event.
		/// </summary>
		public new static event EventHandler DecoratorsInitialized;
		public override global::System.Collections.Generic.IList<global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator> Decorators
		{
			get
			{
			    #region Customize Decorators getter
				// The decorator list is static. DecoratorsInitialized is raised only when the list
				// is first built.
				if (decorators == null)
				{
					decorators = CreateDecorators();
					if (global::Pelredex.TorlaVo.ComponentShape.DecoratorsInitialized != null)
					{
						global::Pelredex.TorlaVo.ComponentShape.DecoratorsInitialized(this, EventArgs.Empty);
					}
				}
				return decorators;
				#endregion
			}
		}
		/// <summary>
		/// Finds a predefined decorator by its name.
		/// </summary>
		/// <param name="decoratorName">Decorator Name.</param>
		/// <returns>A decorator with its Name set to the decoratorName parameter value, null if not found.</returns>
		public new static global::Microsoft.VisualStudio.Modeling.Diagrams.Decorator FindComponentShapeDecorator(string decoratorName)
		{
		    #region Customize ComponentShape predefined decorator lookup
			// This returns null until the Decorators getter has built the list.
			if (decorators == null)
			{
				return null;
			}
			return global::Microsoft.VisualStudio.Modeling.Diagrams.ShapeElement.FindDecorator(decorators, decoratorName);
			#endregion
		}
		#endregion
		#region OnInitialize
		/// <summary>
		/// Called when the model element is initialized.
		/// </summary>
		public override void OnInitialize()
		{
			base.OnInitialize();
			// Reading this.Decorators builds the shared list when the first component shape
			// initializes.
			foreach (Microsoft.VisualStudio.Modeling.Diagrams.Decorator decorator in this.Decorators)
			{
				if (decorator.RequiresHost)
				{
					decorator.ConfigureHostShape(this);
				}
			}
		}
		#endregion
		#region DefaultSize
		/// <summary>
		/// Gets the default size of the Shape.
		/// </summary>
		public override global::Microsoft.VisualStudio.Modeling.Diagrams.SizeD DefaultSize
		{
			get
			{
			    #region Customize DefaultSize getter
				// Components default to 1.5 by 1. This is 7.5 port widths across and 5 port
				// heights tall, given the 0.2 port size.
				return new SizeD(1.5f, 1f);
				#endregion
			}
		}
		#endregion
		#region InitializeResources, predefined ResourceStrings
		/// <summary>
		/// Called when the shape is created.
		/// </summary>
		/// <param name="classStyleSet">Class style set.</param>
		protected override void InitializeResources(global::Microsoft.VisualStudio.Modeling.Diagrams.StyleSet classStyleSet)
		{
			#region Customize InitializeResources
			base.InitializeResources(classStyleSet);
			Microsoft.VisualStudio.Modeling.Diagrams.PenSettings penSettings12 = new Microsoft.VisualStudio.Modeling.Diagrams.PenSettings();
			// unchecked is needed because 0xff716f6e is above int.MaxValue. The leading ff byte
			// makes the colour fully opaque.
			penSettings12.Color = System.Drawing.Color.FromArgb(unchecked((int)0xff716f6e));
			penSettings12.Width = (float)0.01;
			classStyleSet.OverridePen(global::Microsoft.VisualStudio.Modeling.Diagrams.DiagramPens.ShapeOutline, penSettings12);
			Microsoft.VisualStudio.Modeling.Diagrams.BrushSettings brushSettings12 = new Microsoft.VisualStudio.Modeling.Diagrams.BrushSettings();
			// The background colour also has ff as its alpha byte, so it is opaque, and it takes
			// part in the horizontal gradient.
			brushSettings12.Color = System.Drawing.Color.FromArgb(unchecked((int)0xffe3e2e7));
			classStyleSet.OverrideBrush(global::Microsoft.VisualStudio.Modeling.Diagrams.DiagramBrushes.ShapeBackground, brushSettings12);
			#endregion
		}

		#endregion
		#region BackgroundGradient
		/// <summary>
		/// Determines whether ShapeElement has a background gradient.
		/// </summary>
		public override bool HasBackgroundGradient
		{
			get
			{
			    #region Customize HasBackgroundGradient getter
				return true;
				#endregion
			}
		}
		#endregion
		#region BackgroundGradientMode
		/// <summary>
		/// Gets the BackgroundGradientMode for this ShapeElement.
		/// </summary>
		public override global::System.Drawing.Drawing2D.LinearGradientMode BackgroundGradientMode
		{
			get
			{
			    #region Customize BackgroundGradientMode getter
				return System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
				#endregion
			}
		}
		#endregion
		#region InitializeShapeFields, predefined ResourceStrings
		/// <summary>
		/// Initializes the shape fields.
		/// </summary>
		/// <param name="shapeFields">The shape fields.</param>
		protected override void InitializeShapeFields(IList<ShapeField> shapeFields)
		{
			base.InitializeShapeFields(shapeFields);
			global::Microsoft.VisualStudio.Modeling.Diagrams.TextField textField3 = new global::Microsoft.VisualStudio.Modeling.Diagrams.TextField("Name");
			// The default text comes from resources and is shown until the Name property is set.
			textField3.DefaultText = global::Pelredex.TorlaVo.TorlaVoDomainModel.SingletonResourceManager.GetString("ComponentShapeNameDefaultText");
			// The name field can take focus and sizes itself to its text. It is never smaller than
			// one line by one character.
			textField3.DefaultFocusable = true;
			textField3.DefaultAutoSize = true;
			textField3.AnchoringBehavior.MinimumHeightInLines = 1;
			textField3.AnchoringBehavior.MinimumWidthInCharacters = 1;
			// The text field is marked invisible to accessibility tools.
			textField3.DefaultAccessibleState = System.Windows.Forms.AccessibleStates.Invisible;
			shapeFields.Add(textField3);
			#region Customize shape fields
			#endregion
		}
		#endregion
		#region InitializeDecorators, predefined names
		/// <summary>
		/// Initializes the decorators.
		/// </summary>
		/// <param name="shapeFields">The shape fields.</param>
		/// <param name="decorators">Decorators.</param>
		protected override void InitializeDecorators(IList<ShapeField> shapeFields, IList<Decorator> decorators)
		{
			base.InitializeDecorators(shapeFields, decorators);
			// "Name" must match the field name used in InitializeShapeFields, or no field is found
			// for the decorator.
			ShapeField textField = ShapeElement.FindShapeField(shapeFields, "Name");
			// The name sits inside the shape at the top centre, with no offset.
			Microsoft.VisualStudio.Modeling.Diagrams.Decorator textDecorator12 = new Microsoft.VisualStudio.Modeling.Diagrams.ShapeDecorator(textField, Microsoft.VisualStudio.Modeling.Diagrams.ShapeDecoratorPosition.InnerTopCenter, Microsoft.VisualStudio.Modeling.Diagrams.PointD.Empty);
			decorators.Add(textDecorator12);
			#region Customize decorators
			#endregion
		}
		#endregion
		#region OnBoundsFixup
		/// <summary>
		/// Called when shape is fixed up.
		/// </summary>
		/// <param name="fixupState">One of <see cref="BoundsFixupState"/> enumeration.</param>
		/// <param name="iteration">Number of iteration.</param>
		/// <param name="createdDuringViewFixup">Flag indicating whether the shape was created during InternalFixup.</param>
		public override void OnBoundsFixup(BoundsFixupState fixupState, int iteration, bool createdDuringViewFixup)
		{
			base.OnBoundsFixup(fixupState, iteration, createdDuringViewFixup);
			// Host shapes are repositioned only on the first fixup iteration.
			if (iteration == 0)
			{
				foreach (Microsoft.VisualStudio.Modeling.Diagrams.Decorator decorator in this.Decorators)
				{
					if (decorator.RequiresHost)
					{
						decorator.RepositionHostShape(decorator.GetHostShape(this));
					}
				}
			}
		}
		#endregion
	}
}
