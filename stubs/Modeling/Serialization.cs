// Stand-in for the Visual Studio DSL runtime's XML serialization support (Microsoft.VisualStudio.Modeling.Sdk:
// serializer base classes and directory, serialization context, result and messages, monikers and
// the simple moniker resolver). The generated serializers do the reading and writing; these bases
// give them plain defaults, and the resolver resolves monikers by qualified name when the model's
// serialization helper asks it to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Microsoft.VisualStudio.Modeling
{
	/// <summary>
	/// A DomainXmlSerializerDirectory creates one serializer per domain class from each behavior's
	/// entries. A SerializationContext carries that directory, the file location and a
	/// SerializationResult, which collects messages and sets Failed on the first error.
	/// SerializationUtilities moves an XmlReader between element tags and converts values to and
	/// from invariant text, writing enum flags separated by "|" rather than commas.
	/// SimpleMonikerResolver.ResolveMonikers indexes every element of the store by qualified name.
	/// It then takes and clears the store's pending monikers and sets the waiting role of each live
	/// link. A moniker that names nothing throws when there is no result and is otherwise passed to
	/// OnUnresolvedMoniker. By default, a link is deleted when the found element already has a link
	/// in a role of multiplicity one.
	/// </summary>
	public abstract class DomainXmlSerializationBehavior
	{
		public abstract ReadOnlyCollection<DomainXmlSerializerDirectoryEntry> AllSerializers { get; }
		public abstract ReadOnlyCollection<DomainXmlSerializerNamespaceEntry> AllNamespaces { get; }
	}

	public sealed class DomainXmlSerializerDirectoryEntry
	{
		public DomainXmlSerializerDirectoryEntry(Guid domainClassId, Type serializerType)
		{
			DomainClassId = domainClassId;
			SerializerType = serializerType;
		}

		public Guid DomainClassId { get; private set; }
		public Type SerializerType { get; private set; }
	}

	public sealed class DomainXmlSerializerNamespaceEntry
	{
		public DomainXmlSerializerNamespaceEntry(string xmlNamespace, Type domainModelType)
		{
			XmlNamespace = xmlNamespace;
			DomainModelType = domainModelType;
		}

		public string XmlNamespace { get; private set; }
		public Type DomainModelType { get; private set; }
	}

	/// <summary>
	/// One serializer instance per domain class, from the behaviours added to it.
	/// </summary>
	public class DomainXmlSerializerDirectory
	{
		private readonly Dictionary<Guid, DomainClassXmlSerializer> serializers = new Dictionary<Guid, DomainClassXmlSerializer>();
		private readonly List<DomainXmlSerializerNamespaceEntry> namespaces = new List<DomainXmlSerializerNamespaceEntry>();

		public void AddBehavior(DomainXmlSerializationBehavior behavior)
		{
			if (behavior == null)
				throw new ArgumentNullException("behavior");
			foreach (DomainXmlSerializerDirectoryEntry entry in behavior.AllSerializers)
				serializers[entry.DomainClassId] = (DomainClassXmlSerializer)Activator.CreateInstance(entry.SerializerType);
			namespaces.AddRange(behavior.AllNamespaces);
		}

		public DomainClassXmlSerializer GetSerializer(Guid domainClassId)
		{
			DomainClassXmlSerializer serializer;
			return serializers.TryGetValue(domainClassId, out serializer) ? serializer : null;
		}

		public ReadOnlyCollection<DomainXmlSerializerNamespaceEntry> Namespaces { get { return namespaces.AsReadOnly(); } }

		internal IEnumerable<DomainClassXmlSerializer> Serializers { get { return serializers.Values; } }

		/// <summary>
		/// Clears the working data every serializer caches between runs.
		/// </summary>
		public void Reset()
		{
			foreach (DomainClassXmlSerializer serializer in serializers.Values)
				serializer.Reset();
		}
	}

	public class RootElementSettings
	{
		public string SchemaTargetNamespace { get; set; }
		public Version Version { get; set; }
	}

	/// <summary>
	/// Reads and writes the elements of one domain class. The defaults read and write nothing;
	/// the generated serializers override what their class needs.
	/// </summary>
	public abstract class DomainClassXmlSerializer
	{
		public virtual void Reset() { }

		public virtual string XmlTagName { get { return string.Empty; } }
		public virtual string MonikerTagName { get { return string.Empty; } }
		public virtual string MonikerAttributeName { get { return string.Empty; } }

		public virtual void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			ReadPropertiesFromAttributes(serializationContext, element, reader);
			SerializationUtilities.Skip(reader);
		}

		protected virtual void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader) { }
		protected virtual void ReadElements(SerializationContext serializationContext, ModelElement element, XmlReader reader) { }

		public virtual ModelElement TryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			return null;
		}

		protected virtual ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			return null;
		}

		public virtual Moniker TryCreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			return null;
		}

		protected virtual Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			return null;
		}

		public virtual void WriteMoniker(SerializationContext serializationContext, ModelElement element, XmlWriter writer, ModelElement sourceRolePlayer, DomainRelationshipXmlSerializer relSerializer) { }

		public void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			Write(serializationContext, element, writer, null);
		}

		public virtual void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings) { }

		protected virtual void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer) { }
		protected virtual void WriteElements(SerializationContext serializationContext, ModelElement element, XmlWriter writer) { }

		public virtual string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			return string.Empty;
		}

		public virtual string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			return string.Empty;
		}
	}

	public abstract class DomainRelationshipXmlSerializer : DomainClassXmlSerializer
	{
		public virtual ElementLink TryCreateDerivedInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			return null;
		}

		public virtual Moniker MonikerizeReference(SerializationContext serializationContext, ModelElement sourceElement, Guid domainClassId, string monikerString, Store store)
		{
			return new Moniker(new MonikerKey(monikerString, Guid.Empty, domainClassId, store), store);
		}

		public virtual string SerializeReference(SerializationContext serializationContext, ModelElement sourceElement, ModelElement targetElement)
		{
			DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(targetElement.GetDomainClass().Id);
			return serializer.CalculateQualifiedName(serializationContext.Directory, targetElement);
		}

		public virtual bool SerializesId { get { return false; } }
		public virtual bool UsesFullForm { get { return false; } }
	}

	public class SerializationContext
	{
		public SerializationContext(DomainXmlSerializerDirectory directory, string location, SerializationResult result)
		{
			if (directory == null)
				throw new ArgumentNullException("directory");
			Directory = directory;
			Location = location;
			Result = result ?? new SerializationResult();
		}

		public DomainXmlSerializerDirectory Directory { get; private set; }
		public string Location { get; private set; }
		public SerializationResult Result { get; private set; }
		public bool WriteOptionalPropertiesWithDefaultValue { get; set; }
	}

	public enum SerializationMessageKind { Info, Warning, Error }

	public class SerializationMessage
	{
		public SerializationMessage(SerializationMessageKind kind, string message, string location, int line, int column)
		{
			Kind = kind;
			Message = message;
			Location = location;
			Line = line;
			Column = column;
		}

		public SerializationMessageKind Kind { get; private set; }
		public string Message { get; private set; }
		public string Location { get; private set; }
		public int Line { get; private set; }
		public int Column { get; private set; }

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{0}({1},{2}): {3}: {4}", Location, Line, Column, Kind, Message);
		}
	}

	/// <summary>
	/// The messages of one load or save; it has failed once an error is added.
	/// </summary>
	public class SerializationResult : IEnumerable<SerializationMessage>
	{
		private readonly List<SerializationMessage> messages = new List<SerializationMessage>();

		public bool Failed { get; set; }

		public void AddMessage(SerializationMessage message)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			messages.Add(message);
			if (message.Kind == SerializationMessageKind.Error)
				Failed = true;
		}

		public IEnumerator<SerializationMessage> GetEnumerator() { return messages.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class SerializationException : Exception
	{
		public SerializationException(SerializationResult serializationResult)
			: base(string.Join(Environment.NewLine, serializationResult.Select(m => m.ToString())))
		{
			SerializationResult = serializationResult;
		}

		public SerializationResult SerializationResult { get; private set; }
	}

	public static class SerializationUtilities
	{
		/// <summary>
		/// Moves the reader past the current element (or end tag) to the next element or end tag.
		/// </summary>
		public static void Skip(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element)
				reader.Skip();
			else if (!reader.EOF)
				reader.Read();
			MoveToNextElementOrEnd(reader);
		}

		/// <summary>
		/// Moves the reader from an element's start tag to its first child element, or to its end tag.
		/// </summary>
		public static void SkipToFirstChild(XmlReader reader)
		{
			reader.Read();
			MoveToNextElementOrEnd(reader);
		}

		private static void MoveToNextElementOrEnd(XmlReader reader)
		{
			while (!reader.EOF && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement)
				reader.Read();
		}

		/// <summary>
		/// Reads a value of type T; flags of an enum are separated by "|".
		/// </summary>
		public static bool TryGetValue<T>(SerializationContext serializationContext, string value, out T result)
		{
			result = default(T);
			if (value == null)
				return false;
			try
			{
				if (typeof(T) == typeof(string))
					result = (T)(object)value;
				else if (typeof(T).IsEnum)
					result = (T)Enum.Parse(typeof(T), value.Replace('|', ','));
				else if (typeof(T) == typeof(bool))
					result = (T)(object)XmlConvert.ToBoolean(value.ToLowerInvariant());
				else
					result = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
				return true;
			}
			catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException || ex is OverflowException)
			{
				return false;
			}
		}

		public static string GetString<T>(SerializationContext serializationContext, T value)
		{
			if (value == null)
				return null;
			if (typeof(T) == typeof(bool))
				return XmlConvert.ToString((bool)(object)value);
			if (typeof(T).IsEnum)
				return value.ToString().Replace(", ", "|");
			return TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
		}

		/// <summary>
		/// Declares the directory's other model namespaces on the root element.
		/// </summary>
		public static void WriteDomainModelNamespaces(DomainXmlSerializerDirectory directory, XmlWriter writer, string targetNamespace)
		{
			int i = 0;
			foreach (DomainXmlSerializerNamespaceEntry entry in directory.Namespaces)
				if (entry.XmlNamespace != targetNamespace)
					writer.WriteAttributeString("xmlns", "dm" + i++, null, entry.XmlNamespace);
		}

		/// <summary>
		/// The element's name property, or its class and Id when it has none.
		/// </summary>
		public static string GetElementName(ModelElement element)
		{
			if (element == null)
				return string.Empty;
			DomainPropertyInfo name = element.GetDomainClass().NameDomainProperty;
			string value = name == null ? null : name.GetValue(element) as string;
			return string.IsNullOrEmpty(value) ? element.ToString() : value;
		}

		public static void AddMessage(SerializationContext serializationContext, SerializationMessageKind kind, string message, XmlReader reader)
		{
			IXmlLineInfo lineInfo = reader as IXmlLineInfo;
			serializationContext.Result.AddMessage(new SerializationMessage(kind, message, serializationContext.Location,
				lineInfo != null ? lineInfo.LineNumber : 0, lineInfo != null ? lineInfo.LinePosition : 0));
		}
	}

	public class MonikerKey
	{
		public MonikerKey(string moniker, Guid domainRelationshipId, Guid domainClassId, Store store)
		{
			Moniker = moniker;
			DomainRelationshipId = domainRelationshipId;
			DomainClassId = domainClassId;
			Store = store;
		}

		public string Moniker { get; private set; }
		public Guid DomainRelationshipId { get; private set; }
		public Guid DomainClassId { get; private set; }
		public Store Store { get; private set; }
	}

	/// <summary>
	/// A reference by qualified name to an element, filled in by a moniker resolver.
	/// </summary>
	public class Moniker
	{
		public Moniker(MonikerKey key, Store store)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			MonikerKey = key;
			Store = store;
		}

		public MonikerKey MonikerKey { get; private set; }
		public Store Store { get; private set; }
		public string Location { get; set; }
		public int Line { get; set; }
		public int Column { get; set; }
		public ModelElement ModelElement { get; internal set; }

		internal ElementLink Link { get; set; }
		internal Guid DomainRoleId { get; set; }

		public override string ToString()
		{
			return MonikerKey.Moniker;
		}
	}

	public interface IMonikerResolver
	{
		ModelElement ResolveMoniker(Moniker moniker);
	}

	public class AmbiguousMonikerException : Exception
	{
		public AmbiguousMonikerException(string moniker, ModelElement element)
			: base("The moniker '" + moniker + "' names more than one element.")
		{
			Moniker = moniker;
			Element = element;
		}

		public string Moniker { get; private set; }
		public ModelElement Element { get; private set; }
	}

	/// <summary>
	/// Indexes the store's elements by qualified name and fills the link roles that wait for a
	/// moniker. Derived resolvers say which classes have monikers and how names are made.
	/// </summary>
	public class SimpleMonikerResolver : IMonikerResolver, IDisposable
	{
		private readonly Store store;
		private readonly Dictionary<string, ModelElement> elements = new Dictionary<string, ModelElement>(StringComparer.CurrentCulture);

		public SimpleMonikerResolver(Store store)
		{
			if (store == null)
				throw new ArgumentNullException("store");
			this.store = store;
		}

		public Store Store { get { return store; } }
		protected bool IsDisposed { get; private set; }

		public static bool IsFullyQualified(string moniker)
		{
			return !string.IsNullOrEmpty(moniker) && moniker[0] == '/';
		}

		protected virtual bool CanBeMonikerized(DomainClassInfo domainClassInfo) { return false; }
		protected virtual string CalculateQualifiedName(ModelElement mel) { return string.Empty; }
		protected virtual string UnresolvedMonikerExceptionMessage { get { return "The moniker '{0}' cannot be resolved."; } }

		protected virtual void OnUnresolvedMoniker(SerializationResult serializationResult, Moniker moniker) { }
		protected virtual void OnAmbiguousMoniker(SerializationContext context, string moniker, ModelElement element1, ModelElement element2) { }

		/// <summary>
		/// A role of multiplicity one already held by another link: the new link is deleted.
		/// </summary>
		protected virtual void OnMonikerResolvedToDuplicateLink(SerializationResult serializationResult, Moniker moniker)
		{
			if (moniker.Link != null && !moniker.Link.IsDeleted)
				moniker.Link.Delete();
		}

		/// <summary>
		/// Indexes the element under its qualified name; a second element with the same name throws.
		/// </summary>
		public void ProcessAddedElement(ModelElement element)
		{
			if (element == null || element.IsDeleted || !CanBeMonikerized(element.GetDomainClass()))
				return;
			string name = CalculateQualifiedName(element);
			if (string.IsNullOrEmpty(name))
				return;
			ModelElement existing;
			if (elements.TryGetValue(name, out existing) && existing != element)
				throw new AmbiguousMonikerException(name, existing);
			elements[name] = element;
		}

		public ModelElement ResolveMoniker(Moniker moniker)
		{
			ModelElement element;
			if (moniker != null && elements.TryGetValue(moniker.MonikerKey.Moniker, out element)
				&& !element.IsDeleted && element.GetDomainClass().IsDerivedFrom(moniker.MonikerKey.DomainClassId))
				return element;
			return null;
		}

		/// <summary>
		/// Indexes every element of the store, then sets the player of each role that waits for a
		/// moniker. A moniker that names nothing leaves its role empty.
		/// </summary>
		public void ResolveMonikers(SerializationContext context)
		{
			SerializationResult result = context == null ? null : context.Result;
			foreach (ModelElement element in store.ElementDirectory.AllElements)
			{
				try
				{
					ProcessAddedElement(element);
				}
				catch (AmbiguousMonikerException ex)
				{
					OnAmbiguousMoniker(context, ex.Moniker, ex.Element, element);
				}
			}
			List<Moniker> pending = store.PendingMonikers.ToList();
			store.PendingMonikers.Clear();
			foreach (Moniker moniker in pending.Where(m => m.Link != null && !m.Link.IsDeleted))
			{
				ModelElement element = ResolveMoniker(moniker);
				if (element == null)
				{
					if (result == null)
						throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, UnresolvedMonikerExceptionMessage ?? "{0}", moniker));
					OnUnresolvedMoniker(result, moniker);
					continue;
				}
				moniker.ModelElement = element;
				DomainRoleInfo role = store.DomainDataDirectory.GetDomainRole(moniker.DomainRoleId);
				if (role.IsOne && element.LinksOf(role.Id).Count > 0)
				{
					OnMonikerResolvedToDuplicateLink(result, moniker);
					continue;
				}
				moniker.Link.SetPlayer(moniker.DomainRoleId, element);
			}
		}

		public void Reset()
		{
			elements.Clear();
		}

		public void Dispose()
		{
			elements.Clear();
			IsDisposed = true;
		}
	}

	public interface ISchemaResolver { }
	public interface ISerializerLocator { }
}
