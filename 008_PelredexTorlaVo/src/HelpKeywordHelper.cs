namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Base implementation of the TorlaVo domain model help system keyword provider.
	/// </summary>
	public abstract class TorlaVoHelpKeywordHelperBase
	{
		#region Contructors
		
		/// <summary>
		/// Protects constructor.
		/// </summary>
		protected TorlaVoHelpKeywordHelperBase()
		{
		}

		#endregion
		
		#region Private members
		
		private global::System.Collections.Generic.Dictionary<string, string> helpKeywords;
		
		#endregion
		
	    #region Methods
		
		/// <summary>
		/// Initialize help keywords.
		/// </summary>
		protected virtual void Initialize()
		{
		    // Initialize always installs a new dictionary, discarding whatever the field held
		    // before. The capacity of 5 matches the five entries added below. Add throws
		    // ArgumentException on a duplicate key, so any added key must differ from these.
		    this.helpKeywords = new global::System.Collections.Generic.Dictionary<string, string>(5);
		    // A domain property key is built from the class full name, "/" and the property name,
		    // as GetDomainPropertyHelpKeyword forms it.
		    this.helpKeywords.Add("Pelredex.TorlaVo.NamedElement/Name", "``````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````````");
			// A domain class key is the bare full type name, matched against GetType().FullName.
			this.helpKeywords.Add("Pelredex.TorlaVo.Dispatcher", @"Dispatcher");
			this.helpKeywords.Add("Pelredex.TorlaVo.Application", @"Application component3");
			this.helpKeywords.Add("Pelredex.TorlaVo.Service", @"Service component3");
			this.helpKeywords.Add("Pelredex.TorlaVo.DBService", @"Dispatcher");
		}
		
		/// <summary>
		/// Gets the help keywords collection. If it doesn't exist an empty collection is created.
		/// </summary>
		protected global::System.Collections.Generic.IDictionary<string, string> HelpKeywords
		{
		    get
		    {
		        if(this.helpKeywords == null)
		        {
		            this.helpKeywords = new global::System.Collections.Generic.Dictionary<string, string>(10);
		        }
		        return helpKeywords;
		    }
		}
		
		/// <summary>
		/// Get the help keyword for a self DomainClass. If the keyword isn't found, returns an empty string.
		/// This is the most usual method to be overridden, since Domain Properties and Domain Relationships
		/// are implemented as classes.
		/// </summary>
		/// <param name="modelElement">Domain element to resolve help keyword.</param>
		public virtual string GetHelpKeyword(global::Microsoft.VisualStudio.Modeling.ModelElement modelElement)
		{
		    if(modelElement == null) throw new global :: System.ArgumentNullException("modelElement");
		
		    if(this.helpKeywords == null)
		    {
		        // The keywords are loaded on the first lookup rather than in the constructor.
		        this.Initialize();
		    }
		    string help;
		    // This is an exact match on the runtime type. A subclass without its own entry gets an
		    // empty string, not its base class's keyword.
		    if(this.helpKeywords.TryGetValue(modelElement.GetType().FullName, out help))
		    {
		        return help;
		    }
		    else return string.Empty;
		}
		
		/// <summary>
		/// Get the help keyword for a Domain Role. If the keyword isn't found, returns an empty string.
		/// </summary>
		/// <param name="domainRole"> Domain role to resolve help keyword.</param>
		public virtual string GetDomainRoleHelpKeyword(global::Microsoft.VisualStudio.Modeling.DomainRoleInfo domainRole)
		{
		    if(domainRole == null) throw new global :: System.ArgumentNullException("domainRole");
		
		    if(this.helpKeywords == null)
		    {
		        this.Initialize();
		    }
		    string help;
		    // The key is the relationship class full name, "/" and the role name, e.g.
		    // "Pelredex.TorlaVo.Generalization/Superclass".
		    if(this.helpKeywords.TryGetValue(domainRole.DomainRelationship.ImplementationClass.FullName + "/" + domainRole.Name, out help))
		    {
		        return help;
		    }
		    else return string.Empty;
		}
		
		/// <summary>
		/// Get the help keyword for a Domain Property. If the keyword isn't found, returns an empty string.
		/// </summary>
		/// <param name="domainProperty"> Domain property to resolve help keyword.</param>
		public virtual string GetDomainPropertyHelpKeyword(global::Microsoft.VisualStudio.Modeling.DomainPropertyInfo domainProperty)
		{
		    if(domainProperty == null) throw new global :: System.ArgumentNullException("domainProperty");
		
		    if(this.helpKeywords == null)
		    {
		        this.Initialize();
		    }
		    string help;
		    // For example, a Name property whose DomainClass is NamedElement looks up
		    // "Pelredex.TorlaVo.NamedElement/Name".
		    if(this.helpKeywords.TryGetValue(domainProperty.DomainClass.ImplementationClass.FullName + "/" + domainProperty.Name, out help))
		    {
		        return help;
		    }
		    else return string.Empty;
		}
	
		#endregion
	}
	
	/// <summary>
	/// Default implementation of a TorlaVo domain model help system keyword provider.
	/// </summary>
	public class TorlaVoHelpKeywordHelper : TorlaVoHelpKeywordHelperBase
	{
	    #region Contructors
		
		/// <summary>
		/// Protects constructor.
		/// </summary>
		protected TorlaVoHelpKeywordHelper()
		{
		}
		
		#endregion
		
		#region Private members
		private static TorlaVoHelpKeywordHelper helpKeywordHelper;
		
		/// <summary>
		/// Gets an instance of a <see cref = "TorlaVoHelpKeywordHelper"/>.
		/// </summary>
		public static TorlaVoHelpKeywordHelper Instance
		{
		    get
		    {
		        // The helper is created on first access and then reused.
		        if(helpKeywordHelper == null)
		        {
		            helpKeywordHelper = new TorlaVoHelpKeywordHelper();
		        }
    		    return helpKeywordHelper;
		    }
		}
		#endregion
	}
}
