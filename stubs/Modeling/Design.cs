// Stand-in for the Visual Studio DSL runtime's design-time types (Microsoft.VisualStudio.Modeling.Sdk:
// resource attributes, element naming, element groups and ModelingToolboxItem). Plain behaviour:
// the attributes look their texts up in the named resources; the name provider gives an element
// with an empty name its class name and a number; a toolbox prototype holds the element it was
// made from.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Resources;

namespace Microsoft.VisualStudio.Modeling.Design
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class DisplayNameResourceAttribute : System.ComponentModel.DisplayNameAttribute
	{
		private readonly string resourceKey;
		private readonly ResourceManager resources;

		public DisplayNameResourceAttribute(string resourceKey, Type resourceType, string resourceBaseName)
		{
			this.resourceKey = resourceKey;
			this.resources = new ResourceManager(resourceBaseName, resourceType.Assembly);
		}

		public override string DisplayName { get { return resources.GetString(resourceKey) ?? resourceKey; } }
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class DescriptionResourceAttribute : System.ComponentModel.DescriptionAttribute
	{
		private readonly string resourceKey;
		private readonly ResourceManager resources;

		public DescriptionResourceAttribute(string resourceKey, Type resourceType, string resourceBaseName)
		{
			this.resourceKey = resourceKey;
			this.resources = new ResourceManager(resourceBaseName, resourceType.Assembly);
		}

		public override string Description { get { return resources.GetString(resourceKey) ?? resourceKey; } }
	}

	/// <summary>
	/// A toolbox entry that creates a copy of its prototype's element when used.
	/// </summary>
	public class ModelingToolboxItem : ToolboxItem
	{
		public ModelingToolboxItem(string id, int position, string displayName, Bitmap bitmap, string tabNameId, string tabName,
			string contextSensitiveHelpKeyword, string description, ElementGroupPrototype prototype, ICollection<System.ComponentModel.ToolboxItemFilterAttribute> filters)
		{
			Id = id;
			Position = position;
			DisplayName = displayName;
			if (bitmap != null)
				Bitmap = bitmap;
			TabNameId = tabNameId;
			TabName = tabName;
			ContextSensitiveHelpKeyword = contextSensitiveHelpKeyword;
			Description = description;
			Prototype = prototype;
			if (filters != null)
				Filter = filters.ToList();
		}

		public string Id { get; private set; }
		public int Position { get; private set; }
		public string TabNameId { get; private set; }
		public string TabName { get; private set; }
		public string ContextSensitiveHelpKeyword { get; private set; }
		public ElementGroupPrototype Prototype { get; private set; }
	}
}

namespace Microsoft.VisualStudio.Modeling
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ElementNameAttribute : Attribute
	{
		public ElementNameAttribute() { }

		public ElementNameAttribute(Type elementNameProvider)
		{
			ElementNameProvider = elementNameProvider;
		}

		public Type ElementNameProvider { get; private set; }
	}

	/// <summary>
	/// Gives new elements a unique name among the elements embedded beside them.
	/// </summary>
	public class ElementNameProvider
	{
		/// <summary>
		/// Calls SetUniqueNameCore with the class name as base name and the named siblings by name.
		/// </summary>
		public void SetUniqueName(ModelElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			DomainPropertyInfo nameProperty = element.GetDomainClass().NameDomainProperty;
			Dictionary<string, ModelElement> siblings = new Dictionary<string, ModelElement>();
			ModelElement parent = DomainClassInfo.FindEmbeddingElement(element);
			if (parent != null && nameProperty != null)
			{
				foreach (KeyValuePair<Guid, List<ElementLink>> entry in parent.links)
				{
					DomainRoleInfo role = parent.Store.DomainDataDirectory.GetDomainRole(entry.Key);
					if (!role.DomainRelationship.IsEmbedding || !role.IsSource)
						continue;
					foreach (ElementLink link in entry.Value)
					{
						ModelElement sibling = link.GetPlayer(role.OppositeDomainRole.Id);
						DomainPropertyInfo siblingName = sibling == null || sibling == element ? null : sibling.GetDomainClass().NameDomainProperty;
						string name = siblingName == null ? null : siblingName.GetValue(sibling) as string;
						if (!string.IsNullOrEmpty(name))
							siblings[name] = sibling;
					}
				}
			}
			SetUniqueNameCore(element, element.GetDomainClass().Name, siblings);
		}

		protected virtual void SetUniqueNameCore(ModelElement element, string baseName, IDictionary<string, ModelElement> siblingNames)
		{
			DomainPropertyInfo nameProperty = element.GetDomainClass().NameDomainProperty;
			int i = 1;
			while (siblingNames.ContainsKey(baseName + i))
				i++;
			nameProperty.SetValue(element, baseName + i);
		}
	}

	/// <summary>
	/// The elements a toolbox prototype copies.
	/// </summary>
	public class ElementGroup
	{
		private readonly List<ModelElement> elements = new List<ModelElement>();

		public ElementGroup(Partition partition)
		{
			Partition = partition;
		}

		public Partition Partition { get; private set; }

		public void AddGraph(ModelElement element, bool withEmbeddedChildren)
		{
			elements.Add(element);
		}

		public ElementGroupPrototype CreatePrototype()
		{
			return new ElementGroupPrototype(elements.Select(e => new ProtoElement(e)));
		}
	}

	public abstract class ProtoElementBase
	{
		public Guid DomainClassId { get; protected set; }
	}

	public class ProtoElement : ProtoElementBase
	{
		internal ProtoElement(ModelElement element)
		{
			DomainClassId = element.GetDomainClass().Id;
		}
	}

	public class ElementGroupPrototype
	{
		internal ElementGroupPrototype(IEnumerable<ProtoElement> rootElements)
		{
			RootProtoElements = rootElements.ToList().AsReadOnly();
		}

		public IList<ProtoElement> RootProtoElements { get; private set; }
	}
}
