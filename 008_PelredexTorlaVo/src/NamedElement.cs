/*
 * Stores the Name domain property for model elements and sends every write through a singleton
 * handler. On a write, the handler validates the new value, may remove a Visual Studio project
 * named after the old value, and then records the change. Reads through the Name property return
 * the raw stored string. The handler's GetValue passes non-empty Dispatcher names through
 * LibInfo.GetComponentName. SetValue compares the new value with that GetValue result and prompts
 * the user with message boxes. Only after the project step does it call ValueChanging, assign the
 * field and call ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Design;
using Microsoft.VisualStudio.Modeling.Diagrams;
using Pelredex.TorlaVo.Helper;
using EnvDTE;
using System.Windows.Forms; 
using DslDesign = global::Microsoft.VisualStudio.Modeling.Design;

namespace Pelredex.TorlaVo
{
	#region Domain Model class NamedElement
	/// <summary>
	/// DomainClass Pelredex.TorlaVo.NamedElement.
	/// The model element which has the property name.
	/// </summary>
	[CLSCompliant(true)]
	[DslDesign::DisplayNameResource("Pelredex.TorlaVo.NamedElement.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DslDesign::DescriptionResource("Pelredex.TorlaVo.NamedElement.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
	[DomainObjectId("652719fb-5f48-46a6-a3c1-60204ce50240")]
	[DomainModelOwner(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel))]
	[DebuggerDisplay("{GetType().Name,nq} (Name = {namePropertyStorage})")]
	public abstract class NamedElement : ModelElement
	{
		#region Constructor, domain class Id
		/// <summary>
		/// NamedElement domain class Id.
		/// </summary>
		public static readonly new Guid DomainClassId = new Guid(0x652719FB, 0x5F48, 0x46A6, 0xA3, 0xC1, 0x60, 0x20, 0x4C, 0xE5, 0x02, 0x40);
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="partition">Partition where the new element is to be created.</param>
		/// <param name="propertyAssignments">List of domain property id/value pairs to set once the element is created.</param>
		protected NamedElement(Partition partition, PropertyAssignment[] propertyAssignments)
			: base(partition, propertyAssignments)
		{
		}
		#endregion // Constructor, domain class Id
		
		#region Domain Properties
		
		#region Name domain property code
		
		/// <summary>
		/// Name domain property Id.
		/// </summary>
		public static readonly Guid NameDomainPropertyId = new Guid(0x0C065CA3, 0x20F0, 0x4E33, 0x93, 0x40, 0x2C, 0x2D, 0x33, 0x68, 0xA8, 0x3D);
		
		/// <summary>
		/// Raw name backing field; it starts empty, so GetValue and the non-empty checks in
		/// SetValue treat a new element as unnamed.
		/// </summary>
		private string namePropertyStorage = "";
		
		/// <summary>
		/// Read/write property. Returns/Sets domain property value.
		/// Storage handler for Name domain property.
		/// </summary>
		[System.ComponentModel.Design.HelpKeyword("``````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````")]
		[ElementName(typeof(Pelredex.TorlaVo.Helper.CustomNameProvider))]
		[global::Microsoft.VisualStudio.Modeling.Design.DescriptionResource("Pelredex.TorlaVo.NamedElement/Name.Description", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[DefaultValue("")]
		[global::Microsoft.VisualStudio.Modeling.Design.DisplayNameResource("Pelredex.TorlaVo.NamedElement/Name.DisplayName", typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel), "Pelredex.TorlaVo.GeneratedCode.DomainModelResx")]
		[DomainObjectId("0c065ca3-20f0-4e33-9340-2c2d3368a83d")]
		public string Name
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Returns the stored string directly, without the Dispatcher mapping that the
				// handler's GetValue applies.
				return namePropertyStorage;
			}
			[global::System.Diagnostics.DebuggerStepThrough]
			set
			{
				// Writes go through the handler so validation, the project prompt and the change
				// notifications run; assigning namePropertyStorage directly would skip all three.
				Pelredex.TorlaVo.NamedElement.NamePropertyHandler.Instance.SetValue(this, value);
			}
		}
		#region NamePropertyHandler class
		/// <summary>
		/// Handler for NamedElement.Name domain property.
		/// </summary>
		internal sealed class NamePropertyHandler : DomainPropertyValueHandler<NamedElement, string>
		{
			#region Constructor, default (singleton) instance
			/// <summary>
			/// Private constructor for singleton pattern.
			/// </summary>
			private NamePropertyHandler()
			{
			}
			
			/// <summary>
			/// NamedElement.Name singleton property handler.
			/// </summary>
			public static readonly NamePropertyHandler Instance = new NamePropertyHandler();
			#endregion // Constructor, default (singleton) instance
			
			#region Property handler properties
			/// <summary>
			/// Gets the Id of the NamedElement.Name domain property.
			/// </summary>
			public sealed override Guid DomainPropertyId
			{
				[global::System.Diagnostics.DebuggerStepThrough]
				get
				{
					// Ties this handler to the Name property's Guid declared on the outer class.
					return global::Pelredex.TorlaVo.NamedElement.NameDomainPropertyId;
				}
			}			
			#endregion //Property handler properties
			
			#region Handler methods
			/// <summary>
			/// NamedElement.Name GetValue implementation.
			/// </summary>
			public sealed override string GetValue(NamedElement element)
			{
				if (element == null)
					throw new ArgumentNullException("element");
					// Only Dispatcher elements get a mapped name; every other element gets the raw
					// stored string back.
					Pelredex.TorlaVo.Dispatcher modelDispatcher = element as Pelredex.TorlaVo.Dispatcher;
					if(modelDispatcher != null)
					{
						// A null or empty name is returned as stored, so GetComponentName is only
						// called with a non-empty name.
						if (string.IsNullOrEmpty(element.namePropertyStorage))
							return element.namePropertyStorage;
						return LibInfo.GetComponentName(element.namePropertyStorage);
					}
					return element.namePropertyStorage ;
			}
			/// <summary>
			/// NamedElement.Name SetValue implementation.
			/// </summary>
			public sealed override void SetValue(NamedElement element, string newValue)
			{
				if (element == null)
					throw new ArgumentNullException("element");
				
				// oldValue comes from GetValue, so for a Dispatcher the inequality test and the
				// project lookup below use the mapped name, not the raw field.
				string oldValue = GetValue(element);
				
				// An Application's Description is cleared on every call, even before validation;
				// it gets the old name back only if a matching project is found below.
				var application = element as Pelredex.TorlaVo.Application;
				if (application != null)
					application.Description = "";

				var dispatcher = element as Pelredex.TorlaVo.Dispatcher;
				var dbService = element as Pelredex.TorlaVo.DBService;
				// Dispatcher and DBService names skip the pattern check, so they may hold any
				// string.
				if (dispatcher == null && dbService == null)
				{
					if (!string.IsNullOrEmpty(newValue))
					{
						// Requires a letter followed by at least one letter or digit: "A1" passes,
						// while "A", "1A" and "My_App" fail. A null or empty value skips this test
						// and is accepted.
						if (!System.Text.RegularExpressions.Regex.IsMatch(newValue, "^[a-zA-Z][a-zA-Z0-9]+$"))
						{
							System.Windows.Forms.MessageBox.Show("Incorrect component name", "Pelredex component name validation error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
							// A rejected name leaves the stored value unchanged and raises no
							// change events.
							return;
						}
					}
				}
				
				// An equal value returns without touching any project or raising events.
				if (newValue != oldValue)
				{
					EnvDTE.DTE dte = Pelredex.TorlaVo.Helper.GetInfo.GetCurrentDte();
					try
					{
						// An element with no previous name has no project to rename, so only the
						// store is updated.
						if (!string.IsNullOrEmpty(oldValue))
						{
							// A null result means no project carries the old name, and the prompts
							// are skipped.
							EnvDTE.Project projectElement = Helper.DteHelper.FindProjectByName(dte, oldValue);

							if (projectElement != null)
							{
								if(application != null)
								{
									application.Description = oldValue;
								}
								string message = string.Format("The '{0}' project will be renamed.", oldValue);
								MessageBox.Show(message, "Pelredex warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								// Answering No leaves the project in the solution, but the new
								// name is still stored below.
								DialogResult dr = MessageBox.Show("All automatical generated sections will be generated again. Continue?", "Pelredex warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

								if (dr == DialogResult.Yes)
								{
									EnvDTE.Project p = Helper.DteHelper.FindProjectByName(dte, oldValue);
									
									// The work directory is deleted before the project is removed
									// from the solution.
									Helper.GetInfo.DeleteWorkDir();
									((EnvDTE._Solution)dte.Solution).Remove(p);
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Any exception from the lookup, the prompts or the removal is shown and
						// then swallowed, so the element is still renamed.
						System.Windows.Forms.MessageBox.Show(ex.Message);
					}

					// The order lets listeners see the old value before the field changes and the
					// new value after it.
					ValueChanging(element, oldValue, newValue);
					element.namePropertyStorage = newValue;
					ValueChanged(element, oldValue, newValue);
				}
			}
			#endregion	//Handler methods
		}
		#endregion //NamePropertyHandler class
		
		
		#endregion //Name domain property code
		
		#endregion
	}
	#endregion // Domain Model class NamedElement
}
