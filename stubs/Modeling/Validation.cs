// Stand-in for the Visual Studio DSL runtime's validation types (Microsoft.VisualStudio.Modeling.Sdk:
// validation attributes, ValidationContext, ValidationController). Plain behaviour: a context
// collects the errors logged into it; nothing runs validation methods by itself.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.VisualStudio.Modeling.Validation
{
	public enum ValidationState { Inherited, Enabled, Disabled }

	[Flags]
	public enum ValidationCategories { Open = 1, Save = 2, Menu = 4, Load = 8, Custom = 16 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ValidationStateAttribute : Attribute
	{
		public ValidationStateAttribute(ValidationState state)
		{
			State = state;
		}

		public ValidationState State { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ValidationMethodAttribute : Attribute
	{
		public ValidationMethodAttribute(ValidationCategories categories)
		{
			Categories = categories;
		}

		public ValidationCategories Categories { get; private set; }
	}

	public class ValidationMessage
	{
		internal ValidationMessage(string description, string code, ModelElement[] elements)
		{
			Description = description;
			Code = code;
			Elements = elements ?? new ModelElement[0];
		}

		public string Description { get; private set; }
		public string Code { get; private set; }
		public IList<ModelElement> Elements { get; private set; }
	}

	public class ValidationContext
	{
		private readonly List<ValidationMessage> errors = new List<ValidationMessage>();

		public ReadOnlyCollection<ValidationMessage> Errors { get { return errors.AsReadOnly(); } }

		public void LogError(string description, string code, params ModelElement[] elements)
		{
			errors.Add(new ValidationMessage(description, code, elements));
		}
	}

	/// <summary>
	/// This class is empty in this stub, whereas the DSL runtime's ValidationController has the
	/// Validate methods that run the validation methods of elements for given categories.
	/// </summary>
	public class ValidationController
	{
	}
}
