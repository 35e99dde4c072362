using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.VisualStudio.TextTemplating;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Design;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// A directive processor for the 'TorlaVo' directive used in T4 Text Templates
	/// </summary>
	/// <remarks>
	/// Supported parameters are:
	/// 
	/// TorlaVo processor:
	/// - Provides: 
	///    - ComponentModel: The format is: '&lt;#@ TorlaVo processor name="TorlaVoDirectiveProcessor" #&gt;'
	/// - Requires: 
	///    - FileName: The name of the Pelredex.TorlaVo model file.
	///    
	/// </remarks>
	public class TorlaVoDirectiveProcessorBase : RequiresProvidesDirectiveProcessor
	{
		/// <summary>
		/// The friendly name of this directive processor
		/// </summary>
		public const string TorlaVoDirectiveProcessorName = "TorlaVoDirectiveProcessor";

		/// <summary>
		/// Name of the 'requires' parameter containing the Pelredex.TorlaVo model file
		/// </summary>
		private const string requiresFileParameter = "FileName";

		/// <summary>
		/// Name of the 'requires' parameter containing the Pelredex.TorlaVo model validation message. This is optional.
		/// </summary>
		private const string requiresValidationParameter = "Validation";

		/// <summary>
		/// Name of the 'provides' parameter containing the name of the provided local variable of runtime type ComponentModel
		/// </summary>
		private const string providesModelParameter = "ComponentModel";

		/// <summary>
		/// Name of the 'provides' parameter containing the name of the provided local variable of runtime type ComponentModel
		/// </summary>
		private const string defaultProvidesModelParameter = "ComponentModel";

		/// <summary>
		/// Name of the Pelredex.TorlaVo directive that is processed
		/// </summary>
		private const string supportedDirectiveName = "TorlaVo";

		/// <summary>
		/// Marker so that we know not to generate certain code more than once
		/// </summary>
		private bool oneTimeCodeGenerated;

		/// <summary>
		/// Initializes a new instance of the <see cref="TorlaVoDirectiveProcessorBase"/> class.
		/// </summary>
		public TorlaVoDirectiveProcessorBase()
		{
		}

		/// <summary>
		/// Gets the friendly name of this processor.
		/// </summary>
		/// <value>The friendly name of this processor.</value>
		protected override string FriendlyName
		{
			// This name must match the processor name used in a template's directive, as shown in
			// the class remarks.
			get { return TorlaVoDirectiveProcessorName; }
		}

		/// <summary>
		/// Determines whether the specified directive is supported by this processor
		/// </summary>
		/// <param name="directiveName">Name of the directive</param>
		/// <returns>True if the directive is supported</returns>
		public override bool IsDirectiveSupported(string directiveName)
		{
			// The directive name is matched without regard to case, so "TorlaVo" and "torlavo"
			// both select this processor. Every other override repeats this same test before doing
			// any work.
			return StringComparer.OrdinalIgnoreCase.Compare(directiveName, supportedDirectiveName) == 0;
		}

		/// <summary>
		/// Start of the processing run
		/// </summary>
		/// <param name="languageProvider">Code Dom Provider</param>
		/// <param name="templateContents">Contents of the template being processed</param>
		/// <param name="errors">Compiler errors</param>
		public override void StartProcessingRun(CodeDomProvider languageProvider, string templateContents, CompilerErrorCollection errors)
		{
			// The flag has to be cleared at the start of every run. Otherwise a second template
			// processed by the same instance would never receive the path conversion helper.
			this.oneTimeCodeGenerated = false;

			base.StartProcessingRun(languageProvider, templateContents, errors);
		}
		
		/// <summary>
		/// Initializes the 'requires' dictionary
		/// </summary>
		/// <param name="directiveName">Name of the directive</param>
		/// <param name="requiresDictionary">The 'requires' argument dictionary that should be populated</param>
		protected override void InitializeRequiresDictionary(string directiveName, IDictionary<string, string> requiresDictionary)
		{
			if (StringComparer.OrdinalIgnoreCase.Compare(directiveName, supportedDirectiveName) == 0)
			{
				// A null default leaves FileName without a usable value, so a template is expected
				// to supply it. PostProcessArguments passes it to Host.ResolvePath before any code
				// is generated.
				requiresDictionary[requiresFileParameter] = null;
				// An empty default turns validation off. GeneratePostInitializationCode emits the
				// ValidateStore call only when this value is non-empty.
				requiresDictionary[requiresValidationParameter] = "";
			}
		}

		/// <summary>
		/// Initializes the 'provides' dictionary with defaults
		/// </summary>
		/// <param name="directiveName">Name of the directive</param>
		/// <param name="providesDictionary">The 'provides' argument dictionary that should be populated</param>
		protected override void InitializeProvidesDictionary(string directiveName, IDictionary<string, string> providesDictionary)
		{
			if (StringComparer.OrdinalIgnoreCase.Compare(directiveName, supportedDirectiveName) == 0)
			{
				// The provided name becomes the generated property name, and its lower-cased form
				// is used for the backing field and the transaction variable. For example,
				// "ComponentModel" gives "componentmodelValue" and "componentmodelTransaction".
				providesDictionary[providesModelParameter] = defaultProvidesModelParameter;
			}
		}

		/// <summary>
		/// Generates the transformation code for processing the directive
		/// </summary>
		/// <param name="directiveName">Name of the directive</param>
		/// <param name="codeBuffer">Buffer containing generated code</param>
		/// <param name="languageProvider">The CodeDom Code generator</param>
		/// <param name="requiresArguments">The 'requires' arguments that will be consumed by this method</param>
		/// <param name="providesArguments">The 'provides' arguments that will be consumed by this method</param>
		protected override void GenerateTransformCode(string directiveName, StringBuilder codeBuffer, CodeDomProvider languageProvider, IDictionary<string, string> requiresArguments, IDictionary<string, string> providesArguments)
		{
			if (StringComparer.OrdinalIgnoreCase.Compare(directiveName, supportedDirectiveName) == 0)
			{
				if (languageProvider != null)
				{
					// Create a backing field and a read-only property for the model on the generated transformation
					CodeMemberField componentModelValueField = new CodeMemberField();
					// GeneratePostInitializationCode builds this field name again the same way and
					// assigns the loaded model to it. Both places must derive the name
					// identically, or the generated code will not compile.
					componentModelValueField.Name = providesArguments[providesModelParameter].ToLower(CultureInfo.InvariantCulture) + "Value";
					componentModelValueField.Type = new CodeTypeReference(typeof(ComponentModel));
					componentModelValueField.Attributes = MemberAttributes.Private;

					CodeMemberProperty componentModelProperty = new CodeMemberProperty();
					componentModelProperty.Name = providesArguments[providesModelParameter];
					componentModelProperty.Type = new CodeTypeReference(typeof(ComponentModel));
					componentModelProperty.Attributes = MemberAttributes.Private;
					componentModelProperty.HasSet = false;
					componentModelProperty.HasGet = true;

					// The generated getter only returns the field. The field is filled by the load
					// code emitted in GeneratePostInitializationCode, not here.
					componentModelProperty.GetStatements.Add(new CodeMethodReturnStatement(
						new CodeFieldReferenceExpression(
							new CodeThisReferenceExpression(), 
							componentModelValueField.Name)));

					// The path conversion helper method is generated only once per processing run
					// and only if the template file exists on disk
					CodeMemberMethod convertPathMethod = null;
					CodeVariableDeclarationStatement convertPathMethodVarDecl;

					// Once any directive in a run has emitted its members, the flag suppresses
					// this helper for later directives. Two TorlaVo directives in one template
					// would otherwise declare the method twice and the transformation would fail
					// to compile.
					if (!oneTimeCodeGenerated && File.Exists(this.Host.TemplateFile))
					{
						convertPathMethod = new CodeMemberMethod();
						convertPathMethod.Name = "ConvertComponentModelRelativePathToTemplateRelativePath";
						convertPathMethod.ReturnType = new CodeTypeReference(typeof(string));
						convertPathMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "path"));
						convertPathMethod.Attributes = MemberAttributes.Public;

						// The resolved model path and the template path are baked into the
						// generated method as string literals. The method therefore always
						// converts paths relative to the first directive's model file.
						convertPathMethodVarDecl = new CodeVariableDeclarationStatement(typeof(string), "modelPath",
							new CodePrimitiveExpression(requiresArguments[requiresFileParameter]));
						convertPathMethod.Statements.Add(convertPathMethodVarDecl);

						convertPathMethodVarDecl = new CodeVariableDeclarationStatement(typeof(string), "templatePath",
							new CodePrimitiveExpression(this.Host.TemplateFile));
						convertPathMethod.Statements.Add(convertPathMethodVarDecl);

						CodeMethodReturnStatement returnStatement = new CodeMethodReturnStatement(
							new CodeMethodInvokeExpression(
								new CodeMethodReferenceExpression(
									new CodeTypeReferenceExpression("Microsoft.VisualStudio.TextTemplating.VSHost.ModelingTextTransformation"), "ConvertModelRelativePathToTemplateRelativePath"),
								new CodeVariableReferenceExpression("modelPath"), new CodeVariableReferenceExpression("templatePath"), new CodeVariableReferenceExpression("path")));
						convertPathMethod.Statements.Add(returnStatement);
					}

					// VerbatimOrder keeps members in the order they are written. The field,
					// property and helper method then appear in the buffer exactly as generated
					// below.
					CodeGeneratorOptions options = new CodeGeneratorOptions();
					options.BlankLinesBetweenMembers = true;
					options.IndentString = "    ";
					options.VerbatimOrder = true;
					options.BracingStyle = "C";

					// This writer appends to the shared codeBuffer that the host collects the
					// generated class members from.
					using (StringWriter writer = new StringWriter(codeBuffer, CultureInfo.InvariantCulture))
					{
						languageProvider.GenerateCodeFromMember(componentModelValueField, writer, options);
						languageProvider.GenerateCodeFromMember(componentModelProperty, writer, options);

						if(convertPathMethod != null)
							languageProvider.GenerateCodeFromMember(convertPathMethod, writer, options);
					}
					
					// This is set even when the template file does not exist and no helper was
					// generated. In that case no later directive in the same run will generate it
					// either.
					oneTimeCodeGenerated = true;
				}
			}
		}

		/// <summary>
		/// Generates code that adds the domain models to load to the store of the generated transformation.
		/// </summary>
		/// <param name="directiveName">Name of the directive</param>
		/// <param name="codeBuffer">Buffer containing generated code</param>
		/// <param name="languageProvider">The CodeDom Code generator</param>
		/// <param name="requiresArguments">The 'requires' arguments that will be consumed by this method</param>
		/// <param name="providesArguments">The 'provides' arguments that will be consumed by this method</param>
		protected override void GeneratePreInitializationCode(string directiveName, StringBuilder codeBuffer, CodeDomProvider languageProvider, IDictionary<string, string> requiresArguments, IDictionary<string, string> providesArguments)
		{
			if (StringComparer.OrdinalIgnoreCase.Compare(directiveName, supportedDirectiveName) == 0)
			{
				if (languageProvider != null)
				{
					// Each entry becomes an AddDomainModel(typeof(...)) call emitted before
					// initialization. The domain model types must be registered with the store
					// before the load in the post-initialization code runs.
					string[] additionalModels = {
						"Pelredex.TorlaVo.TorlaVoDomainModel"
					};

					CodeGeneratorOptions options = new CodeGeneratorOptions();
					options.BlankLinesBetweenMembers = true;
					options.IndentString = "    ";
					options.VerbatimOrder = true;
					options.BracingStyle = "C";

					using (StringWriter writer = new StringWriter(codeBuffer, CultureInfo.InvariantCulture))
					{
						foreach (string d in additionalModels)
						{
							CodeExpressionStatement stmt = new CodeExpressionStatement(
								new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "AddDomainModel"), 
								new CodeTypeOfExpression(d)));

							languageProvider.GenerateCodeFromStatement(stmt, writer, options);
						}
					}
				}
			}
		}

		/// <summary>
		/// Override this member to turn on diagram rule enabling and diagram data loading
		/// </summary>
		protected virtual bool LoadDiagramData { get { return false; } }

		/// <summary>
		/// Generates code that loads the model file into the store inside a transaction by calling
		/// TorlaVoSerializationHelper, and validates the store if a validation message was given.
		/// </summary>
		/// <param name="directiveName">Name of the directive</param>
		/// <param name="codeBuffer">Buffer containing generated code</param>
		/// <param name="languageProvider">The CodeDom Code generator</param>
		/// <param name="requiresArguments">The 'requires' arguments that will be consumed by this method</param>
		/// <param name="providesArguments">The 'provides' arguments that will be consumed by this method</param>
		protected override void GeneratePostInitializationCode(string directiveName, StringBuilder codeBuffer, CodeDomProvider languageProvider, IDictionary<string, string> requiresArguments, IDictionary<string, string> providesArguments)
		{
			// This emits code that enables diagram rules when needed, then declares a transaction
			// and loads the model inside try/finally, throws if loading failed, commits, and
			// finally validates if requested.
			if (StringComparer.OrdinalIgnoreCase.Compare(directiveName, supportedDirectiveName) == 0)
			{
				// Set encoding
				string fileName = requiresArguments[requiresFileParameter];

				// The output encoding follows the model file only when that file exists at the
				// resolved path. Otherwise the host keeps its own encoding choice.
				if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
				{
					this.Host.SetOutputEncoding(EncodingHelper.GetEncoding(fileName), false);
				}

				if (languageProvider != null)
				{
					// This is the same lower-cased prefix as the backing field, with "Transaction"
					// appended, so each directive's provided name gets its own local variable.
					string tempVarName = providesArguments[providesModelParameter].ToLower(CultureInfo.InvariantCulture) + "Transaction";

					// Declare and initialize a local Transaction variable
					CodeVariableDeclarationStatement transactionVariableDeclaration;
					transactionVariableDeclaration = new CodeVariableDeclarationStatement(
						new CodeTypeReference(typeof(Transaction)), tempVarName, new CodePrimitiveExpression(null));

					// Wrap the dispose in an if statement
					CodeBinaryOperatorExpression disposeConditionExpression = new CodeBinaryOperatorExpression(
						new CodeVariableReferenceExpression(tempVarName),
						CodeBinaryOperatorType.IdentityInequality,
						new CodePrimitiveExpression(null));

					// The finally block checks for null before calling Dispose. BeginTransaction
					// may throw before the variable is assigned, and the variable starts out as
					// null.
					CodeConditionStatement disposeIfStatement = new CodeConditionStatement(
						disposeConditionExpression,
						new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(tempVarName), "Dispose")));

					List<CodeStatement> tryStatements = new List<CodeStatement>();

					// Declare variable to receive serialization results
					CodeVariableDeclarationStatement serializationResultVariableDeclaration =
						new CodeVariableDeclarationStatement(typeof(SerializationResult),
							     "serializationResult", new CodeObjectCreateExpression(typeof(SerializationResult)));

					CodeMethodInvokeExpression enableRulesExpression = null;
					CodeVariableDeclarationStatement diagramFileNameDeclaration = null;
					CodeAssignStatement diagramFileNameAssign = null;

					CodeMethodInvokeExpression modelLoad;

					// Returning true from LoadDiagramData in a subclass switches the load to
					// LoadModelAndDiagram and enables diagram rules. The diagram file is taken to
					// be the model file name with ".diagram" appended.
					if (LoadDiagramData)
					{
						// Add code to enable diagram rules
						enableRulesExpression = new CodeMethodInvokeExpression(
							new CodeMethodReferenceExpression(
								new CodeTypeReferenceExpression("TorlaVoDomainModel"), "EnableDiagramRules"),
								new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Store"));

						// Declare variable for diagram filename
						diagramFileNameDeclaration = new CodeVariableDeclarationStatement(typeof(string), "diagramFileName");
						// For example, a model file "C:\m\App.torlavo" gives the diagram file
						// "C:\m\App.torlavo.diagram".
						diagramFileNameAssign = new CodeAssignStatement(new CodeVariableReferenceExpression("diagramFileName"),
							new CodeBinaryOperatorExpression(new CodePrimitiveExpression(requiresArguments[requiresFileParameter]), CodeBinaryOperatorType.Add, new CodePrimitiveExpression(".diagram")));

						modelLoad = new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(TorlaVoSerializationHelper)), "Instance"), "LoadModelAndDiagram"),
							new CodeVariableReferenceExpression("serializationResult"),
							new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Store"),
							new CodePrimitiveExpression(requiresArguments[requiresFileParameter]), /* Model file name */
							new CodeVariableReferenceExpression("diagramFileName"), /* diagram file name */
							new CodePrimitiveExpression(null), /* By default do not check for external changes */
							new CodePrimitiveExpression(null), /* Use default Output window pane for logging load status */
							new CodePrimitiveExpression(null)  /* Use Loggingto the Output window and the Error list as default mechanism for reporting load status */
						);
					}
					else
					{
						modelLoad = new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(TorlaVoSerializationHelper)), "Instance"), "LoadModel"),
							new CodeVariableReferenceExpression("serializationResult"),
							new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Store"),
							new CodePrimitiveExpression(requiresArguments[requiresFileParameter]), /* Model file name */
							new CodePrimitiveExpression(null), /* By default do not check for external changes */
							new CodePrimitiveExpression(null), /* Use default Output window pane for logging load status */
							new CodePrimitiveExpression(null)  /* Use Loggingto the Output window and the Error list as default mechanism for reporting load status */
						);
					}

					CodeAssignStatement loadAssignStatement = new CodeAssignStatement(
							new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), providesArguments[providesModelParameter].ToLower(CultureInfo.InvariantCulture) + "Value"),
								modelLoad);

					tryStatements.Add(serializationResultVariableDeclaration);

					// The transaction is named "Load", and the second argument passed to
					// BeginTransaction is true. The model is assigned inside this transaction so
					// that a failed load is never committed.
					tryStatements.Add(new CodeAssignStatement(
						new CodeVariableReferenceExpression(tempVarName),
						new CodeMethodInvokeExpression(
							new CodePropertyReferenceExpression(
								new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Store"), "TransactionManager"), "BeginTransaction", new CodePrimitiveExpression("Load"), new CodePrimitiveExpression(true))));

					tryStatements.Add(loadAssignStatement);
					
					CodePropertyReferenceExpression modelFailedExpression = new CodePropertyReferenceExpression(
						new CodeVariableReferenceExpression("serializationResult"), "Failed");

					// A failed load throws a SerializationException built from the result. Commit
					// is then skipped and the finally block disposes of the uncommitted
					// transaction.
					CodeConditionStatement modelFailedCheck = new CodeConditionStatement(
						modelFailedExpression,
						new CodeThrowExceptionStatement(new CodeObjectCreateExpression(
							new CodeTypeReference(typeof(SerializationException)), new CodeVariableReferenceExpression("serializationResult"))));

					tryStatements.Add(modelFailedCheck);

					tryStatements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(
						new CodeVariableReferenceExpression(tempVarName), "Commit")));

					// There are no catch clauses, so load errors propagate to the transformation.
					// Only the dispose in the finally block runs.
					CodeTryCatchFinallyStatement tryStmt = new CodeTryCatchFinallyStatement(
						tryStatements.ToArray(),
						new CodeCatchClause[] { },
						new CodeStatement[] { disposeIfStatement });

					string validationMessage = requiresArguments[requiresValidationParameter];

					CodeMethodInvokeExpression validationExpression = null;

					if (!string.IsNullOrEmpty(validationMessage))
					{
						validationExpression = new CodeMethodInvokeExpression(
							new CodeThisReferenceExpression(), "ValidateStore", new CodePrimitiveExpression(validationMessage), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Errors"));
					}

					// Generate the try...finally block
					CodeGeneratorOptions options = new CodeGeneratorOptions();
					options.BlankLinesBetweenMembers = true;
					options.IndentString = "    ";
					options.VerbatimOrder = true;
					options.BracingStyle = "C";

					using (StringWriter writer = new StringWriter(codeBuffer, CultureInfo.InvariantCulture))
					{
						// Diagram rules are enabled before the transaction begins, so they are
						// already active while the model and diagram load.
						if (enableRulesExpression != null)
						{
							languageProvider.GenerateCodeFromStatement(new CodeExpressionStatement(enableRulesExpression), writer, options);
						}

						if (diagramFileNameDeclaration != null)
						{
							languageProvider.GenerateCodeFromStatement(diagramFileNameDeclaration, writer, options);
							languageProvider.GenerateCodeFromStatement(diagramFileNameAssign, writer, options);
						}

						languageProvider.GenerateCodeFromStatement(transactionVariableDeclaration, writer, options);

						// Validation is emitted after the try/finally block, so it runs only after
						// a successful commit. A thrown load error skips it.
						languageProvider.GenerateCodeFromStatement(tryStmt, writer, options);

						if (validationExpression != null)
						{
							languageProvider.GenerateCodeFromStatement(new CodeExpressionStatement(validationExpression), writer, options);
						}
					}
				}
			}
		}

		/// <summary>
		/// Processes the 'requires' and 'provides' arguments after the arguments have been retrieved
		/// from the directive but before they are consumed in the call to the Generate* methods
		/// </summary>
		/// <param name="directiveName">Name of the directive</param>
		/// <param name="requiresArguments">The 'requires' arguments</param>
		/// <param name="providesArguments">The 'provides' arguments</param>
		protected override void PostProcessArguments(string directiveName, IDictionary<string, string> requiresArguments, IDictionary<string, string> providesArguments)
		{
			if (StringComparer.OrdinalIgnoreCase.Compare(directiveName, supportedDirectiveName) == 0)
			{
				// Resolve paths
				requiresArguments[requiresFileParameter] = this.Host.ResolvePath(requiresArguments[requiresFileParameter]);
			}
		}

		/// <summary>
		/// Gets the imports that are required for a processing run. Overriden to add assemblies that the
		/// generated transformation requires.
		/// </summary>
		/// <returns>An array of imports required for the processing run </returns>
		public override string[] GetImportsForProcessingRun()
		{
			// The base imports are kept, and these namespaces are added so that generated code can
			// name Transaction, SerializationResult and the model types without qualification.
			List<string> newImports = new List<string>(base.GetImportsForProcessingRun());

			newImports.Add("Microsoft.VisualStudio.Modeling");
			newImports.Add("System.CodeDom.Compiler");
			newImports.Add("Pelredex.TorlaVo");
			
			return newImports.ToArray();
		}

		/// <summary>
		/// Gets the assembly references that are required for a processing run. Overriden to add assemblies that the
		/// generated transformation requires.
		/// </summary>
		/// <returns>An array of assembly references required for the processing run</returns>
		public override string[] GetReferencesForProcessingRun()
		{
			List<string> newReferences = new List<string>(base.GetReferencesForProcessingRun());

			// This processor's own assembly is referenced so that the generated transformation can
			// use ComponentModel and TorlaVoSerializationHelper.
			newReferences.Add(this.GetType().Assembly.Location);
			newReferences.Add(typeof(Microsoft.VisualStudio.Modeling.Diagrams.Diagram).Assembly.Location);
			newReferences.Add(typeof(Microsoft.VisualStudio.Modeling.Store).Assembly.Location);
			// This reference is given as an assembly name rather than a path, and it supplies
			// ModelingTextTransformation, which the generated path helper calls.
			newReferences.Add("Microsoft.VisualStudio.TextTemplating.Modeling.12.0");

			return newReferences.ToArray();
		}
	}
}
