namespace Pelredex.TorlaVo
{
	#region Imports

	using System;
	using System.Diagnostics;

	using Microsoft.VisualStudio.Modeling;
	using Microsoft.VisualStudio.Modeling.Validation;

	#endregion

	/// <summary>
	/// Contains validation support for qualified names.
	/// </summary>
	public class ComponentsSerializationBehaviorMonikerResolverBase : SimpleMonikerResolver
	{
		#region Fields

		/// <summary>
		/// The directory supplies the serializer for each class, which decides both whether a class
		/// has monikers and what its moniker string is.
		/// </summary>
		private DomainXmlSerializerDirectory directory;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes the SimpleMonikerResolver instance for the specified store.
		/// </summary>
		/// <param name="store">Parent store.</param>
		/// <param name="directory">Directory containing serializers.</param>
		public ComponentsSerializationBehaviorMonikerResolverBase(Store store, DomainXmlSerializerDirectory directory)
			: base(store)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");

			this.directory = directory;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns true if the class can be qualified.
		/// </summary>
		/// <param name="domainClassInfo">Info for class.</param>
		/// <returns>true if the class can be qualified.</returns>
		protected override bool CanBeMonikerized(DomainClassInfo domainClassInfo)
		{
			// After disposal or without a directory, no class is treated as monikerizable, rather
			// than throwing.
			if (this.IsDisposed || this.directory == null || domainClassInfo == null)
				return false;
			DomainClassXmlSerializer serializer = this.directory.GetSerializer(domainClassInfo.Id);
			if (serializer != null)
				return !string.IsNullOrEmpty(serializer.MonikerTagName);
			return false;
		}

		/// <summary>
		/// Helper method to calculate element's moniker.
		/// </summary>
		/// <param name="mel">Model element.</param>
		/// <returns>Preferred moniker for the specified model element.
		/// If you override this, you must override the IsValidMoniker method too.</returns>
		protected override string CalculateQualifiedName(ModelElement mel)
		{
			// An empty name means the element has no moniker; this is also the result for any
			// class that has no serializer.
			if (this.IsDisposed || this.directory == null || mel == null)
				return string.Empty;
			string resolvedName = string.Empty;
			DomainClassXmlSerializer serializer = this.directory.GetSerializer(mel.GetDomainClass().Id);
			if (serializer != null)
				resolvedName = serializer.CalculateQualifiedName(this.directory, mel);
			return resolvedName;
		}

		/// <summary>
		/// Deserializtion error handler for unresolved monikers (i.e monikers not pointing to any existing element)
		/// Deserializer calls this method when no element with the specified moniker is found.
		/// This method simply adds an error message for unresolved monikers into the deserialization result.
		/// Derived classes can override this method to not add any error message or to add customized error messages into the deserialization result.
		/// </summary>
		/// <param name="serializationResult">Deserialization result object, to which to add error messages. This may be null in case when resolver is called outside of deserializer context. For instance full validation context.</param>
		/// <param name="moniker">An unresolved moniker.</param>
		protected override void OnUnresolvedMoniker(SerializationResult serializationResult, Moniker moniker)
		{
			// With no result, as when called from validation rather than deserialization,
			// unresolved monikers are ignored silently.
			if (serializationResult != null)
			{
				ComponentsSerializationBehaviorSerializationMessages.UnresolvedMoniker(serializationResult, moniker);
			}
		}

		/// <summary>
		/// Error reporting method for monikers for which resolved model element is already referenced by a role.
		/// </summary>
		/// <param name="serializationResult">Deserialization result to receive the error message.</param>
		/// <param name="moniker">An unresolved moniker.</param>
		protected override void OnMonikerResolvedToDuplicateLink(SerializationResult serializationResult, Moniker moniker)
		{
			if (serializationResult != null)
			{
				ComponentsSerializationBehaviorSerializationMessages.MonikerResolvedToDuplicateLink(serializationResult, moniker);
			}
			// The base handler still runs after the message is recorded, so its own handling of
			// the duplicate is kept.
			base.OnMonikerResolvedToDuplicateLink(serializationResult, moniker);
		}

		/// <summary>
		/// Error reporting method for ambiguous monikers i.e when a moniker asssociated with a typeId points to more than one model element
		/// </summary>
		/// <param name="context">Serialization context, may be null.</param>
		/// <param name="moniker">An ambiguous moniker</param>
		/// <param name="element1">Model element from the first found moniker/element pair</param>
		/// <param name="element2">Model element from second found moniker/element pair</param>
		protected override void OnAmbiguousMoniker(SerializationContext context, string moniker, ModelElement element1, ModelElement element2)
		{
			if (context != null)
			{
				ComponentsSerializationBehaviorSerializationMessages.AmbiguousMoniker(
					context, moniker, element1, element2);
			}
			// The base handler runs even with no context, so its ambiguity handling applies in
			// validation too.
			base.OnAmbiguousMoniker(context, moniker, element1, element2);
		}

		/// <summary>
		/// Exception message to use when the document cannot be opened with this behavior's DomainModelSerializer.
		/// </summary>
		/// <value>The unresolved moniker exception message string.</value>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected override string UnresolvedMonikerExceptionMessage
		{
			[DebuggerStepThrough]
			get
			{
				// Read from resources at each access; null if the "CannotOpenDocument" key is
				// missing.
				return ComponentsSerializationBehaviorSerializationMessages.ResourceManager.GetString("CannotOpenDocument");
			}
		}

		#endregion
	}

	/// <summary>
	/// Contains validation support for qualified names.
	/// </summary>
	public class ComponentsSerializationBehaviorMonikerResolver : ComponentsSerializationBehaviorMonikerResolverBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the SimpleMonikerResolver instance for the specified store.
		/// </summary>
		/// <param name="store">Parent store.</param>
		/// <param name="directory">Directory containing serializers.</param>
		public ComponentsSerializationBehaviorMonikerResolver(Store store, DomainXmlSerializerDirectory directory)
			: base(store, directory)
		{
		}

		#endregion
	}
}
