namespace Pelredex.TorlaVo
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Text;
	using System.Xml;

	using Microsoft.VisualStudio.Modeling;
	using Microsoft.VisualStudio.Modeling.Diagrams;
	using Microsoft.VisualStudio.Modeling.Validation;

	/// <summary>
	/// Loads and saves component models (.torlavo files) and their diagrams with the serializers of
	/// ComponentsSerializationBehavior, and gives the serializers their attribute and extension
	/// handling.
	/// </summary>
	public abstract class TorlaVoSerializationHelperBase
	{
		/// <summary>
		/// One serializer directory per store, made when the domain model is created in the store.
		/// </summary>
		private static readonly ConditionalWeakTable<Store, DomainXmlSerializerDirectory> directories = new ConditionalWeakTable<Store, DomainXmlSerializerDirectory>();

		protected TorlaVoSerializationHelperBase()
		{
		}

		#region Serializer directory and moniker resolvers

		/// <summary>
		/// Sets up serialization for the store: its directory of TorlaVo (and design surface)
		/// serializers.
		/// </summary>
		public virtual void InitializeSerialization(Store store)
		{
			GetDirectory(store);
		}

		/// <summary>
		/// The serializer directory of the store.
		/// </summary>
		public virtual DomainXmlSerializerDirectory GetDirectory(Store store)
		{
			if (store == null)
				throw new ArgumentNullException("store");
			return directories.GetValue(store, s =>
			{
				DomainXmlSerializerDirectory directory = new DomainXmlSerializerDirectory();
				directory.AddBehavior(ComponentsSerializationBehavior.Instance);
				directory.AddBehavior(CoreDesignSurfaceSerializationBehavior.Instance);
				return directory;
			});
		}

		/// <summary>
		/// New moniker resolvers for the store, by the id of the domain model whose elements they
		/// resolve. Each call gives fresh resolvers, so a caller may reset and drop them.
		/// </summary>
		public virtual IDictionary<Guid, IMonikerResolver> GetMonikerResolvers(Store store)
		{
			if (store == null)
				throw new ArgumentNullException("store");
			Dictionary<Guid, IMonikerResolver> resolvers = new Dictionary<Guid, IMonikerResolver>();
			resolvers.Add(TorlaVoDomainModel.DomainModelId, new ComponentsSerializationBehaviorMonikerResolver(store, GetDirectory(store)));
			return resolvers;
		}

		/// <summary>
		/// Resolves the monikers read so far in the store, reporting into the context's result.
		/// </summary>
		private void ResolveMonikers(SerializationContext serializationContext, Store store)
		{
			foreach (IMonikerResolver resolver in GetMonikerResolvers(store).Values)
			{
				SimpleMonikerResolver simpleResolver = resolver as SimpleMonikerResolver;
				if (simpleResolver != null)
				{
					simpleResolver.ResolveMonikers(serializationContext);
					simpleResolver.Dispose();
				}
			}
		}

		#endregion

		#region Attributes and extensions

		/// <summary>
		/// The value of the attribute on the reader's element, or null when it is absent.
		/// </summary>
		public virtual string ReadAttribute(SerializationContext serializationContext, ModelElement element, XmlReader reader, string attributeName)
		{
			return reader.GetAttribute(attributeName);
		}

		/// <summary>
		/// Writes one attribute of the element being written.
		/// </summary>
		public virtual void WriteAttributeString(SerializationContext serializationContext, ModelElement element, XmlWriter writer, string attributeName, string attributeValue)
		{
			writer.WriteAttributeString(attributeName, attributeValue);
		}

		/// <summary>
		/// Reads the "extensions" child, which comes first among an element's children. This model
		/// defines no extension elements, so its content is skipped with a warning.
		/// </summary>
		public virtual void ReadExtensions(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element
				&& string.CompareOrdinal(reader.LocalName, "extensions") == 0)
			{
				ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
				SerializationUtilities.Skip(reader);
			}
		}

		/// <summary>
		/// Writes the element's extensions. This model defines no extension elements, so there is
		/// nothing to write.
		/// </summary>
		public virtual void WriteExtensions(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
		}

		#endregion

		#region Load

		/// <summary>
		/// Loads a model file into the store. Returns the model, or null when the result failed.
		/// </summary>
		public virtual ComponentModel LoadModel(SerializationResult serializationResult, Store store, string fileName, ISchemaResolver schemaResolver, ValidationController validationController, ISerializerLocator serializerLocator)
		{
			if (store == null)
				throw new ArgumentNullException("store");
			return LoadModel(serializationResult, store.DefaultPartitionForClass(ComponentModel.DomainClassId), fileName, schemaResolver, validationController, serializerLocator);
		}

		/// <summary>
		/// Loads a model file into the partition, inside one serializing transaction that is
		/// committed only when the result has not failed.
		/// </summary>
		public virtual ComponentModel LoadModel(SerializationResult serializationResult, Partition partition, string fileName, ISchemaResolver schemaResolver, ValidationController validationController, ISerializerLocator serializerLocator)
		{
			if (serializationResult == null)
				throw new ArgumentNullException("serializationResult");
			if (partition == null)
				throw new ArgumentNullException("partition");
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException("fileName");
			return ReadRoot(serializationResult, partition, fileName, ComponentModel.DomainClassId) as ComponentModel;
		}

		/// <summary>
		/// Loads a model file and its diagram file into the store. A diagram file that does not
		/// exist gives a new diagram of the model with a shape for each element.
		/// </summary>
		public virtual ComponentModel LoadModelAndDiagram(SerializationResult serializationResult, Store store, string modelFileName, string diagramFileName, ISchemaResolver schemaResolver, ValidationController validationController, ISerializerLocator serializerLocator)
		{
			if (store == null)
				throw new ArgumentNullException("store");
			if (string.IsNullOrEmpty(diagramFileName))
				throw new ArgumentNullException("diagramFileName");
			Partition partition = store.DefaultPartitionForClass(ComponentModel.DomainClassId);
			ComponentModel modelRoot = LoadModel(serializationResult, partition, modelFileName, schemaResolver, validationController, serializerLocator);
			if (modelRoot == null)
				return null;
			if (File.Exists(diagramFileName))
			{
				TorlaVoDiagram diagram = ReadRoot(serializationResult, partition, diagramFileName, TorlaVoDiagram.DomainClassId) as TorlaVoDiagram;
				return diagram == null ? null : modelRoot;
			}
			using (Transaction transaction = store.TransactionManager.BeginTransaction("Create diagram", true))
			{
				CreateDiagram(modelRoot);
				transaction.Commit();
			}
			return modelRoot;
		}

		/// <summary>
		/// A diagram of the model with a shape for each component, port and connection.
		/// </summary>
		private static TorlaVoDiagram CreateDiagram(ComponentModel modelRoot)
		{
			TorlaVoDiagram diagram = new TorlaVoDiagram(modelRoot.Partition);
			diagram.ModelElement = modelRoot;
			foreach (CustomComponent component in modelRoot.CustomComponents)
			{
				Diagram.FixUpDiagram(modelRoot, component);
				foreach (ComponentPort port in component.Ports)
					Diagram.FixUpDiagram(component, port);
			}
			foreach (CustomComponent component in modelRoot.CustomComponents)
				foreach (OutPort port in component.Ports.OfType<OutPort>())
					foreach (Connection connection in Connection.GetLinksToTargets(port))
						Diagram.FixUpDiagram(modelRoot, connection);
			return diagram;
		}

		/// <summary>
		/// Reads the root element of a file with the serializer of the root class and resolves its
		/// monikers. The elements stay in the store only when the result has not failed.
		/// </summary>
		private ModelElement ReadRoot(SerializationResult serializationResult, Partition partition, string fileName, Guid rootClassId)
		{
			DomainXmlSerializerDirectory directory = GetDirectory(partition.Store);
			directory.Reset();
			DomainClassXmlSerializer serializer = directory.GetSerializer(rootClassId);
			SerializationContext serializationContext = new SerializationContext(directory, fileName, serializationResult);
			ModelElement root = null;
			using (Transaction transaction = partition.Store.TransactionManager.BeginTransaction("Load " + fileName, true))
			{
				try
				{
					XmlReaderSettings settings = new XmlReaderSettings();
					settings.IgnoreWhitespace = true;
					settings.IgnoreComments = true;
					settings.IgnoreProcessingInstructions = true;
					using (XmlReader reader = XmlReader.Create(fileName, settings))
					{
						reader.MoveToContent();
						root = serializer.TryCreateInstance(serializationContext, reader, partition);
						if (root == null && !serializationResult.Failed)
							SerializationUtilities.AddMessage(serializationContext, SerializationMessageKind.Error,
								string.Format(CultureInfo.CurrentCulture, TorlaVoDomainModel.SingletonResourceManager.GetString("UnexpectedRootElement"), reader.LocalName, serializer.XmlTagName), reader);
						if (root != null && !serializationResult.Failed)
							serializer.Read(serializationContext, root, reader);
					}
				}
				catch (XmlException ex)
				{
					serializationResult.AddMessage(new SerializationMessage(SerializationMessageKind.Error, ex.Message, fileName, ex.LineNumber, ex.LinePosition));
				}
				if (!serializationResult.Failed)
					ResolveMonikers(serializationContext, partition.Store);
				if (serializationResult.Failed)
					return null;
				transaction.Commit();
			}
			return root;
		}

		#endregion

		#region Save

		/// <summary>
		/// Saves the model to a file in UTF-8, leaving out properties at their default value.
		/// </summary>
		public virtual void SaveModel(SerializationResult serializationResult, ComponentModel modelRoot, string fileName)
		{
			SaveModel(serializationResult, modelRoot, fileName, Encoding.UTF8, false);
		}

		/// <summary>
		/// Saves the model to a file. The file is written only when the result has not failed.
		/// </summary>
		public virtual void SaveModel(SerializationResult serializationResult, ComponentModel modelRoot, string fileName, Encoding encoding, bool writeOptionalPropertiesWithDefaultValue)
		{
			if (modelRoot == null)
				throw new ArgumentNullException("modelRoot");
			byte[] content = WriteRoot(serializationResult, modelRoot, fileName, encoding, writeOptionalPropertiesWithDefaultValue);
			if (!serializationResult.Failed)
				File.WriteAllBytes(fileName, content);
		}

		/// <summary>
		/// Writes the root element with its namespace and version into memory.
		/// </summary>
		private byte[] WriteRoot(SerializationResult serializationResult, ModelElement root, string fileName, Encoding encoding, bool writeOptionalPropertiesWithDefaultValue)
		{
			if (serializationResult == null)
				throw new ArgumentNullException("serializationResult");
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException("fileName");
			DomainXmlSerializerDirectory directory = GetDirectory(root.Store);
			directory.Reset();
			SerializationContext serializationContext = new SerializationContext(directory, fileName, serializationResult);
			serializationContext.WriteOptionalPropertiesWithDefaultValue = writeOptionalPropertiesWithDefaultValue;
			RootElementSettings rootElementSettings = new RootElementSettings();
			rootElementSettings.SchemaTargetNamespace = ComponentsSerializationBehavior.DomainModelXmlNamespace;
			rootElementSettings.Version = new Version(1, 0, 0, 0);
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = encoding;
			using (MemoryStream stream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(stream, settings))
				{
					directory.GetSerializer(root.GetDomainClass().Id).Write(serializationContext, root, writer, rootElementSettings);
				}
				return stream.ToArray();
			}
		}

		#endregion
	}
}
