// Stand-in for the Visual Studio DSL text templating host's ModelingTextTransformation
// (Microsoft.VisualStudio.TextTemplating.Modeling), on Mono.TextTemplating's TextTransformation.
// Plain behaviour: Initialize builds a store with the domain models added before it; ValidateStore
// runs the store elements' validation methods of the categories named and reports their errors.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Validation;

namespace Microsoft.VisualStudio.TextTemplating.VSHost
{
	public abstract class ModelingTextTransformation : TextTransformation
	{
		private readonly List<Type> domainModels = new List<Type>();

		protected Store Store { get; private set; }

		protected void AddDomainModel(Type domainModelType)
		{
			if (!domainModels.Contains(domainModelType))
				domainModels.Add(domainModelType);
		}

		public override void Initialize()
		{
			base.Initialize();
			if (Store == null)
				Store = new Store(domainModels.ToArray());
		}

		/// <summary>
		/// Runs the validation methods of the given categories ("Open|Save|Menu|Load|Custom") on
		/// every element and adds the errors they log to errors.
		/// </summary>
		protected void ValidateStore(string categories, CompilerErrorCollection errors)
		{
			ValidationCategories wanted = (ValidationCategories)Enum.Parse(typeof(ValidationCategories), categories.Replace('|', ','), true);
			ValidationContext context = new ValidationContext();
			foreach (ModelElement element in Store.ElementDirectory.AllElements)
				for (Type type = element.GetType(); type != null; type = type.BaseType)
					foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						ValidationMethodAttribute attribute = method.GetCustomAttribute<ValidationMethodAttribute>();
						if (attribute != null && (attribute.Categories & wanted) != 0)
							method.Invoke(element, new object[] { context });
					}
			foreach (ValidationMessage message in context.Errors)
				errors.Add(new CompilerError(null, 0, 0, message.Code, message.Description));
		}

		/// <summary>
		/// Turns a path relative to the model file into one relative to the template file.
		/// </summary>
		public static string ConvertModelRelativePathToTemplateRelativePath(string modelPath, string templatePath, string path)
		{
			string full = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(modelPath)), path));
			Uri templateFolder = new Uri(Path.GetDirectoryName(Path.GetFullPath(templatePath)) + Path.DirectorySeparatorChar);
			return Uri.UnescapeDataString(templateFolder.MakeRelativeUri(new Uri(full)).ToString()).Replace('/', Path.DirectorySeparatorChar);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Store != null)
				Store.Dispose();
			base.Dispose(disposing);
		}
	}
}
