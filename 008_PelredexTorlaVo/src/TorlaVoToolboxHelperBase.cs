namespace Pelredex.TorlaVo
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Globalization;
	using System.Resources;
	using System.Windows.Forms;
	using Microsoft.VisualStudio.Modeling;
	using Microsoft.VisualStudio.Modeling.Design;
	using Microsoft.VisualStudio.Modeling.Diagrams;
	using Image = System.Drawing.Image;
	/// <summary>
	/// Base class for managing 'TorlaVo' items that are in a diagram toolbox.
	/// </summary>
	public abstract class TorlaVoToolboxHelperBase
	{
		#region Constructor and fields

		/// <summary>
		/// Toolbox Filter String for TorlaVo
		/// </summary>
		public const string ToolboxFilterString = "TorlaVo.1.0";
		/// <summary>
		/// Toolbox Filter String for Connection
		/// </summary>
		public const string ConnectionFilterString = "Connection.1.0";

		/// <summary>
		/// Created lazily by ToolboxStore. It is used only to build toolbox prototypes.
		/// </summary>
		private Store toolboxStore;
		private IServiceProvider serviceProviderToUseForExternalResources;
		/// <summary>
		/// Create a TorlaVo ToolboxHelper for the specified service provider.
		/// </summary>
		/// <param name="serviceProvider">Service Provider to Use for External Resources.</param>
		protected TorlaVoToolboxHelperBase(IServiceProvider serviceProvider)
		{
			// Fails here rather than later, when ToolboxStore hands the provider to new Store.
			if(serviceProvider == null) throw new ArgumentNullException("serviceProvider");
			this.serviceProviderToUseForExternalResources = serviceProvider;
		}
		/// <summary>
		/// Keyed by item id. A null result is cached as well, so an unknown id is resolved once and
		/// then comes back as null from the cache.
		/// </summary>
		private Dictionary<string, ModelingToolboxItem> toolboxItemCache = new Dictionary<string, ModelingToolboxItem>();

		/// <summary>
		/// Service Provider for accessing external resources.
		/// </summary>
		protected IServiceProvider ServiceProvider
		{
			get
			{
				return serviceProviderToUseForExternalResources;
			}
		}

		#endregion

		#region DefaultToolboxTab methods and properties

		/// <summary>
		/// The name of the TorlaVo ToolboxTab
		/// </summary>
		public static string DefaultToolboxTabName
		{
			get
			{
			    return  TorlaVoDomainModel.SingletonResourceManager.GetString("TorlaVoToolboxTab", System.Globalization.CultureInfo.CurrentUICulture);
			}
		}

		/// <summary>
		/// Number of items to display in the 'TorlaVo' Toolbox tab.
		/// </summary>
		public static int DefaultToolboxTabToolboxItemsCount
		{
			get
			{
				// Must match the items placed on the TorlaVo tab: InPort, OutPort, Connection,
				// Application and Service, which is 5. DBService and Dispatcher go on the
				// libraries tab and are not counted.
				return 5;
			}
		}

		#endregion

		#region Virtual methods

		/// <summary>
		/// Create and return toolbox items.
		/// </summary>
		/// <remarks>This method must be overridden to provide a set
		/// of toolbox items to the shape. The method is called once
		/// and the results are cached. Overrides should not access
		/// the toolbox store, which is NOT initialized when this is called.
		/// </remarks>
		/// <returns>Set of toolbox items for this DSL.</returns>
	    public virtual IList<ModelingToolboxItem> CreateToolboxItems()
	    {
	        // Empty here. Items are served by id through GetToolboxItem instead.
	        List<ModelingToolboxItem> toolboxItems = new List<ModelingToolboxItem>();
			return toolboxItems;
		}

		/// <summary>
		/// Create an ElementGroupPrototype for the specified domain class.
		/// </summary>
		/// <param name="store">Store to create element in.</param>
		/// <param name="domainClassId">Domain class to create element of.</param>
		/// <returns>ElementGroupPrototype for a given DomainClass.</returns>
		protected virtual ElementGroupPrototype CreateElementToolPrototype(Store store, Guid domainClassId)
		{
			// Creating an element needs an open transaction, which the private GetToolboxItem
			// opens. AddGraph with true also takes the element's embedded children.
			ModelElement element = store.ElementFactory.CreateElement(domainClassId);
			ElementGroup toolElementGroup = new ElementGroup(store.DefaultPartition);
			toolElementGroup.AddGraph(element, true);
			return toolElementGroup.CreatePrototype();
		}

		/// <summary>
		/// Return a toolbox item corresponding to the requested item ID.
		/// </summary>
		/// <param name="itemId">ID of the ToolboxItem to create</param>
		/// <param name="store">Store to use.</param>
		/// <returns>
		/// A ModelingToolboxItem of the appropriate type or null if the itemId
		/// was not recognized.
		/// </returns>
		public virtual ModelingToolboxItem GetToolboxItem(string itemId, Store store)
		{
		    // An empty id, a null id and a null store all return null, the same as an unknown id,
		    // rather than throwing.
		    ModelingToolboxItem modelingToolboxItem = null;
			//Validate params
			if (string.IsNullOrEmpty(itemId))
			{
				return null;
			}
			//Validate params
			if (store == null)
			{
				return null;
			}
			ResourceManager resourceManager = TorlaVoDomainModel.SingletonResourceManager;
			CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
			switch (itemId)
			{
				case "Pelredex.TorlaVo.InPortToolboxItem":
				// The second argument is the item's position within its tab. The TorlaVo tab runs
				// 1 to 5. Require hides the item from any designer that does not carry the
				// "TorlaVo.1.0" filter.
				modelingToolboxItem = new ModelingToolboxItem("Pelredex.TorlaVo.InPortToolboxItem", 1, resourceManager.GetString("InPortToolboxItem", cultureInfo), (global::System.Drawing.Bitmap)ImageHelper.GetImage(resourceManager.GetObject("InPortToolboxBitmap", cultureInfo)), "Pelredex.TorlaVo.TorlaVoToolboxTab", resourceManager.GetString("TorlaVoToolboxTab", cultureInfo), "CreateInPortF1Keyword", resourceManager.GetString("InPortToolboxTooltip", cultureInfo), CreateElementToolPrototype(store, InPort.DomainClassId), new ToolboxItemFilterAttribute[] { new ToolboxItemFilterAttribute(ToolboxFilterString, ToolboxItemFilterType.Require) });
				break;
				case "Pelredex.TorlaVo.OutPortToolboxItem":
				modelingToolboxItem = new ModelingToolboxItem("Pelredex.TorlaVo.OutPortToolboxItem", 2, resourceManager.GetString("OutPortToolboxItem", cultureInfo), (global::System.Drawing.Bitmap)ImageHelper.GetImage(resourceManager.GetObject("OutPortToolboxBitmap", cultureInfo)), "Pelredex.TorlaVo.TorlaVoToolboxTab", resourceManager.GetString("TorlaVoToolboxTab", cultureInfo), "CreateOutPortF1Keyword", resourceManager.GetString("OutPortToolboxTooltip", cultureInfo), CreateElementToolPrototype(store, OutPort.DomainClassId), new ToolboxItemFilterAttribute[] { new ToolboxItemFilterAttribute(ToolboxFilterString, ToolboxItemFilterType.Require) });
				break;
				case "Pelredex.TorlaVo.ConnectionToolboxItem":
				// The connection tool has no element prototype. ConnectionFilterString is added
				// without Require, so only the TorlaVo filter is mandatory.
				modelingToolboxItem = new ModelingToolboxItem("Pelredex.TorlaVo.ConnectionToolboxItem", 3, resourceManager.GetString("ConnectionToolboxItem", cultureInfo), (global::System.Drawing.Bitmap)ImageHelper.GetImage(resourceManager.GetObject("ConnectionToolboxBitmap", cultureInfo)), "Pelredex.TorlaVo.TorlaVoToolboxTab", resourceManager.GetString("TorlaVoToolboxTab", cultureInfo), "ConnectAssociationF1Keyword", resourceManager.GetString("ConnectionToolboxTooltip", cultureInfo), null, new ToolboxItemFilterAttribute[] { new ToolboxItemFilterAttribute(ToolboxFilterString, ToolboxItemFilterType.Require), new ToolboxItemFilterAttribute(ConnectionFilterString) });
				break;
				case "Pelredex.TorlaVo.ApplicationToolboxItem":
				modelingToolboxItem = new ModelingToolboxItem("Pelredex.TorlaVo.ApplicationToolboxItem", 4, resourceManager.GetString("ApplicationToolboxItem", cultureInfo), (global::System.Drawing.Bitmap)ImageHelper.GetImage(resourceManager.GetObject("ApplicationToolboxBitmap", cultureInfo)), "Pelredex.TorlaVo.TorlaVoToolboxTab", resourceManager.GetString("TorlaVoToolboxTab", cultureInfo), "Application", resourceManager.GetString("ApplicationToolboxTooltip", cultureInfo), CreateElementToolPrototype(store, Application.DomainClassId), new ToolboxItemFilterAttribute[] { new ToolboxItemFilterAttribute(ToolboxFilterString, ToolboxItemFilterType.Require) });
				break;
				case "Pelredex.TorlaVo.ServiceToolboxItem":
				modelingToolboxItem = new ModelingToolboxItem("Pelredex.TorlaVo.ServiceToolboxItem", 5, resourceManager.GetString("ServiceToolboxItem", cultureInfo), (global::System.Drawing.Bitmap)ImageHelper.GetImage(resourceManager.GetObject("ServiceToolboxBitmap", cultureInfo)), "Pelredex.TorlaVo.TorlaVoToolboxTab", resourceManager.GetString("TorlaVoToolboxTab", cultureInfo), "Service", resourceManager.GetString("ServiceToolboxTooltip", cultureInfo), CreateElementToolPrototype(store, Service.DomainClassId), new ToolboxItemFilterAttribute[] { new ToolboxItemFilterAttribute(ToolboxFilterString, ToolboxItemFilterType.Require) });
				break;
				case "Pelredex.TorlaVo.DBServiceToolboxItem":
				// The position restarts at 1 because this item sits on the separate libraries tab.
				modelingToolboxItem = new ModelingToolboxItem("Pelredex.TorlaVo.DBServiceToolboxItem", 1, resourceManager.GetString("DBServiceToolboxItem", cultureInfo), (global::System.Drawing.Bitmap)ImageHelper.GetImage(resourceManager.GetObject("DBServiceToolboxBitmap", cultureInfo)), "Pelredex.TorlaVo.PelredexLibrariesToolboxTab", resourceManager.GetString("PelredexLibrariesToolboxTab", cultureInfo), "DBService", resourceManager.GetString("DBServiceToolboxTooltip", cultureInfo), CreateElementToolPrototype(store, DBService.DomainClassId), new ToolboxItemFilterAttribute[] { new ToolboxItemFilterAttribute(ToolboxFilterString, ToolboxItemFilterType.Require) });
				break;
				case "Pelredex.TorlaVo.DispatcherToolboxItem":
				modelingToolboxItem = new ModelingToolboxItem("Pelredex.TorlaVo.DispatcherToolboxItem", 2, resourceManager.GetString("DispatcherToolboxItem", cultureInfo), (global::System.Drawing.Bitmap)ImageHelper.GetImage(resourceManager.GetObject("DispatcherToolboxBitmap", cultureInfo)), "Pelredex.TorlaVo.PelredexLibrariesToolboxTab", resourceManager.GetString("PelredexLibrariesToolboxTab", cultureInfo), "Dispatcher", resourceManager.GetString("DispatcherToolboxTooltip", cultureInfo), CreateElementToolPrototype(store, Dispatcher.DomainClassId), new ToolboxItemFilterAttribute[] { new ToolboxItemFilterAttribute(ToolboxFilterString, ToolboxItemFilterType.Require) });
				break;
			}
			return modelingToolboxItem;
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Store for managing toolbox items (do not use for storing models)
		/// </summary>
		protected Store ToolboxStore
		{
			get
			{
				if (toolboxStore == null)
				{
					// Rebuilt here after an exit or unload handler has set it to null. A new pair
					// of handlers is registered each time it is rebuilt.
					toolboxStore = new Store(ServiceProvider);
					// Disposes the store when the process exits or the AppDomain unloads, and
					// nulls the field so that a later read builds a fresh store.
					EventHandler onProcessExitOrUnload = new EventHandler((o,e) =>
					{
                        if (toolboxStore != null)
    					{
    						toolboxStore.Dispose();
    					}
    					toolboxStore = null;
					});
					AppDomain.CurrentDomain.ProcessExit += onProcessExitOrUnload;
					AppDomain.CurrentDomain.DomainUnload += onProcessExitOrUnload;
					// The TorlaVo domain model must be loaded before any prototype can create its
					// domain classes.
					toolboxStore.LoadDomainModels(typeof(global::Pelredex.TorlaVo.TorlaVoDomainModel));
				}
				return toolboxStore;
			}
		}
		private ModelingToolboxItem GetToolboxItem(string itemId)
		{
			ModelingToolboxItem modelingToolboxItem;
			if (!toolboxItemCache.TryGetValue(itemId, out modelingToolboxItem))
			{
				Store store = ToolboxStore;
				// The transaction is disposed without Commit, so it is rolled back. Only the
				// returned item and its prototype are kept.
				using (store.TransactionManager.BeginTransaction("CreateToolboxItems"))
				{
					toolboxItemCache[itemId] = modelingToolboxItem = GetToolboxItem(itemId, store);
				}
			}

			return modelingToolboxItem;
		}

		/// <summary>
		/// Get the requested toolbox data in the specified format.
		/// </summary>
		/// <param name="itemId">ID of the toolbox item to get the data for.</param>
		/// <param name="format">Format of data to return.</param>
		/// <returns>Data stored in the toolbox item.</returns>
		public virtual object GetToolboxItemData(string itemId, DataFormats.Format format)
		{
			// Note: This has to use the DataObject because MPF may not
			// be able to instantiate the toolbox item object here (if
			// it is not installed in the GAC).
		    ModelingToolboxItem modelingToolboxItem = null;
			ResourceManager resourceManager = TorlaVoDomainModel.SingletonResourceManager;
			CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
			// Goes through the cache, so each id is built at most once.
			modelingToolboxItem = this.GetToolboxItem(itemId);
			//Validate retrieved toolboxItem
			if (modelingToolboxItem != null)
			{
				ToolboxItemContainer toolboxItemContainer = new ToolboxItemContainer(modelingToolboxItem);
				IDataObject serializedData = toolboxItemContainer.ToolboxData;
				// Only formats already present in the container's data object are returned. Any
				// other format throws with its name.
				if (serializedData.GetDataPresent(format.Name))
				{
					return serializedData.GetData(format.Name);
				}
				string template = resourceManager.GetString("UnsupportedToolboxFormat", cultureInfo);
				throw new InvalidOperationException(string.Format(cultureInfo, template, format.Name));
			}
			// Reached for unknown ids, including ones cached as null.
			string template1 = resourceManager.GetString("UnresolvedToolboxItem", cultureInfo);
			throw new InvalidOperationException(string.Format(cultureInfo, template1, itemId));
		}
		#endregion
	}

	/// <summary>
	/// Implements a toolbox helper for TorlaVo.
	/// </summary>
	public class TorlaVoToolboxHelper : TorlaVoToolboxHelperBase
	{
		/// <summary>
		/// TorlaVo ToolboxHelper constructor
		/// </summary>
		/// <param name="serviceProvider">Service provider.</param>
		public TorlaVoToolboxHelper(IServiceProvider serviceProvider) : base(serviceProvider) { }
	}
}
