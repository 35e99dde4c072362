// Stand-in for the Visual Studio DSL runtime's diagram serialization (Microsoft.VisualStudio.Modeling.Sdk.Diagrams:
// ShapeElementSerializer, NodeShapeSerializer, DiagramSerializer and the serialization behaviour of
// the design surface). Plain format: a shape element carries its Id (written by the generated
// serializer) and, for node shapes, an "absoluteBounds" attribute "x, y, width, height"; its children
// are the moniker of the element it presents and a "nestedChildShapes" element with its child shapes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Microsoft.VisualStudio.Modeling.Diagrams
{
	public abstract class ShapeElementSerializer : DomainClassXmlSerializer
	{
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			NodeShape node = element as NodeShape;
			string bounds = reader.GetAttribute("absoluteBounds");
			if (node == null || bounds == null)
				return;
			double[] values;
			try
			{
				values = bounds.Split(',').Select(v => double.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray();
			}
			catch (FormatException)
			{
				values = null;
			}
			if (values == null || values.Length != 4)
			{
				SerializationUtilities.AddMessage(serializationContext, SerializationMessageKind.Warning, "Ignored absoluteBounds value '" + bounds + "'.", reader);
				return;
			}
			node.Location = new PointD(values[0], values[1]);
			node.Size = new SizeD(values[2], values[3]);
		}

		/// <summary>
		/// Reads the presented element's moniker and the nested child shapes; stops on any other element.
		/// </summary>
		protected override void ReadElements(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			ShapeElement shape = (ShapeElement)element;
			while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				if (reader.LocalName == "nestedChildShapes")
				{
					ReadNestedChildShapes(serializationContext, shape, reader);
					continue;
				}
				Moniker subject = null;
				if (shape.LinksOf(PresentationViewsSubject.PresentationDomainRoleId).Count == 0)
					foreach (DomainClassXmlSerializer serializer in serializationContext.Directory.Serializers.Where(s => !string.IsNullOrEmpty(s.MonikerTagName)))
					{
						subject = serializer.TryCreateMonikerInstance(serializationContext, reader, shape, PresentationViewsSubject.DomainClassId, shape.Partition);
						if (subject != null)
							break;
					}
				if (subject == null)
					return;
				ElementLink link = new PresentationViewsSubject(shape.Partition, new[] {
					RoleAssignment.CreatePlaceholderRoleAssignment(PresentationViewsSubject.SubjectDomainRoleId),
					new RoleAssignment(PresentationViewsSubject.PresentationDomainRoleId, shape) }, null);
				DomainRoleInfo.SetRolePlayerMoniker(link, PresentationViewsSubject.SubjectDomainRoleId, subject);
				SerializationUtilities.Skip(reader);
			}
		}

		private static void ReadNestedChildShapes(SerializationContext serializationContext, ShapeElement shape, XmlReader reader)
		{
			if (reader.IsEmptyElement)
			{
				SerializationUtilities.Skip(reader);
				return;
			}
			SerializationUtilities.SkipToFirstChild(reader);
			while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				ShapeElement child = null;
				foreach (DomainClassXmlSerializer serializer in serializationContext.Directory.Serializers.OfType<ShapeElementSerializer>())
				{
					child = serializer.TryCreateInstance(serializationContext, reader, shape.Partition) as ShapeElement;
					if (child != null)
						break;
				}
				if (child == null)
				{
					SerializationUtilities.AddMessage(serializationContext, SerializationMessageKind.Warning, "Unexpected shape element '" + reader.LocalName + "'.", reader);
					SerializationUtilities.Skip(reader);
					continue;
				}
				shape.NestedChildShapes.Add(child);
				serializationContext.Directory.GetSerializer(child.GetDomainClass().Id).Read(serializationContext, child, reader);
			}
			SerializationUtilities.Skip(reader);
		}

		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			NodeShape node = element as NodeShape;
			if (node != null)
				writer.WriteAttributeString("absoluteBounds", string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}",
					node.Location.X, node.Location.Y, node.Size.Width, node.Size.Height));
		}

		protected override void WriteElements(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			ShapeElement shape = (ShapeElement)element;
			ModelElement subject = shape.ModelElement;
			if (subject != null)
			{
				DomainClassXmlSerializer subjectSerializer = serializationContext.Directory.GetSerializer(subject.GetDomainClass().Id);
				DomainRelationshipXmlSerializer linkSerializer = (DomainRelationshipXmlSerializer)serializationContext.Directory.GetSerializer(PresentationViewsSubject.DomainClassId);
				subjectSerializer.WriteMoniker(serializationContext, subject, writer, shape, linkSerializer);
			}
			IList<ShapeElement> children = shape.NestedChildShapes;
			if (children.Count == 0)
				return;
			writer.WriteStartElement("nestedChildShapes");
			foreach (ShapeElement child in children)
				serializationContext.Directory.GetSerializer(child.GetDomainClass().Id).Write(serializationContext, child, writer);
			writer.WriteEndElement();
		}
	}

	public abstract class NodeShapeSerializer : ShapeElementSerializer { }

	public abstract class DiagramSerializer : NodeShapeSerializer { }

	/// <summary>
	/// Writes and resolves the reference from a shape to the element it presents.
	/// </summary>
	public class PresentationViewsSubjectSerializer : DomainRelationshipXmlSerializer
	{
		public override Moniker MonikerizeReference(SerializationContext serializationContext, ModelElement sourceElement, Guid domainClassId, string monikerString, Store store)
		{
			return new Moniker(new MonikerKey(monikerString, PresentationViewsSubject.DomainClassId, domainClassId, store), store);
		}
	}

	/// <summary>
	/// Adds the design surface's own serializer to a directory.
	/// </summary>
	public sealed class CoreDesignSurfaceSerializationBehavior : DomainXmlSerializationBehavior
	{
		public static readonly CoreDesignSurfaceSerializationBehavior Instance = new CoreDesignSurfaceSerializationBehavior();

		public override ReadOnlyCollection<DomainXmlSerializerDirectoryEntry> AllSerializers
		{
			get { return new[] { new DomainXmlSerializerDirectoryEntry(PresentationViewsSubject.DomainClassId, typeof(PresentationViewsSubjectSerializer)) }.ToList().AsReadOnly(); }
		}

		public override ReadOnlyCollection<DomainXmlSerializerNamespaceEntry> AllNamespaces
		{
			get { return new List<DomainXmlSerializerNamespaceEntry>().AsReadOnly(); }
		}
	}
}
