/*
 * Loads a TorlaVo component model from the file at DocumentPath into a modeling store for a
 * text-template transformation, and offers static Visual Studio automation helpers for finding
 * projects and items and running IDE commands on a file. Initialize registers the domain model,
 * runs base initialization, then loads the model inside a "Load" transaction. IsPelredexTemplate
 * calls Initialize itself before reading the loaded components, so DocumentPath must be set first.
 * The VSHelper methods share no state and walk solution folders and nested project items through
 * the DTE object model.
 */
namespace OpenItem {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using Microsoft.VisualStudio.Modeling;
    using Microsoft.VisualStudio.Modeling.Validation;
    using Microsoft.VisualStudio.TextTemplating;
    using Microsoft.VisualStudio.TextTemplating.VSHost;
    using Pelredex.TorlaVo;
    using EnvDTE;
    using EnvDTE80;

    public partial class GeneratedTextTransformation : Microsoft.VisualStudio.TextTemplating.VSHost.ModelingTextTransformation {

        public class VSHelper
        {
            /// <summary>
            /// Opens the item in its primary view and activates it so the commands act on it, runs
            /// each non-blank command through DTE2, saves, then hides the window. Any exception
            /// after the null check is caught and returned as a message; an empty result means
            /// success.
            /// </summary>
            public static string ExecuteVsCommand(DTE dte, ProjectItem item, params string[] command)
            {
                if (item == null)
                    throw new ArgumentNullException("item");

                var result = string.Empty;
                try
                {
                    var window = item.Open(EnvDTE.Constants.vsViewKindPrimary);
                    window.Activate();
                    foreach (var c in command)
                    {
                        if (string.IsNullOrWhiteSpace(c)) continue;
                        // If dte is not a DTE2, dte2 is null and the call throws, which the catch
                        // turns into the returned error text.
                        var dte2 = dte as DTE2;
                        dte2.ExecuteCommand(c, string.Empty);
                    }
                    item.Save(string.Empty);
                    window.Visible = false; // close window after command is finished
                }
                catch (Exception ex)
                {
                    result = string.Format("Error processing file {0} {1}", item.Name, ex.Message);
                }
                return result;
            }

            /// <summary>
            /// Strips only the last extension, e.g. "Foo.tt" gives "Foo".
            /// </summary>
            public static string GetTemplatePlaceholderName(ProjectItem item)
            {
                return string.Format("{0}", Path.GetFileNameWithoutExtension(item.Name));
            }

            /// <summary>
            /// Compares item names with the file-name part of fullName only, so a full name ending
            /// in a.cs matches an item named a.cs, and only immediate items are searched.
            /// </summary>
            private static ProjectItem FindProjectItem(ProjectItems items, string fullName, bool canCreateIfNotExists)
            {
                var result = items.Cast<ProjectItem>()
                                                  .Where(i=>
                                                      i.Name == Path.GetFileName(fullName))
                                                  .FirstOrDefault();
                if (result == null && canCreateIfNotExists)
                {
                    // Disposing the writer releases the new empty file before AddFromFile reads
                    // it.
                    File.CreateText(fullName).Dispose();
                    result = items.AddFromFile(fullName);
                }
                return result;
            }

            public static Project GetProject(DTE dte, string projectName)
            {
                // First throws InvalidOperationException when no project has this name.
                return GetAllProjects(dte).Where(p => p.Name == projectName).First();
            }

            /// <summary>
            /// Projects held directly in solution folders are added first, then top-level projects
            /// that are not solution folders; only one level of solution folders is unwrapped.
            /// </summary>
            public static IEnumerable<Project> GetAllProjects(DTE dte)
            {
                List<EnvDTE.Project> result = new List<EnvDTE.Project>();

                var solutionFolders = dte.Solution.Projects.Cast<Project>().Where(p => p.Kind == EnvDTE.Constants.vsProjectKindSolutionItems);
                foreach (var sp in solutionFolders)
                {
                    if (sp.ProjectItems == null) continue;
                    foreach (ProjectItem i in sp.ProjectItems)
                        if (i.Object is Project) result.Add(i.Object as Project);
                }

                var projects = dte.Solution.Projects.Cast<Project>().Where(p => p.Kind != EnvDTE.Constants.vsProjectKindSolutionItems);
                if (projects.Count() > 0) result.AddRange(projects);

                return result;
            }

            public static ProjectItem GetProjectItemWithName(ProjectItems items, string itemName)
            {
                // Searches every depth and returns the first match in child-before-parent order;
                // throws when nothing matches.
                return GetAllProjectItemsRecursive(items).Cast<ProjectItem>().Where(i => i.Name == itemName).First();
            }

            public static string GetProjectItemFullPath(ProjectItem item)
            {
                // Reads the item's "FullPath" property and converts its value to text.
                return item.Properties.Item("FullPath").Value.ToString();
            }

            public static IEnumerable<ProjectItem> GetAllSolutionItems(DTE dte)
            {
                List<EnvDTE.ProjectItem> result = new List<ProjectItem>();
                var projects = GetAllProjects(dte);
                foreach (var project in projects)
                {
                    if (project == null || project.ProjectItems == null) continue;
                    result.AddRange(GetAllProjectItemsRecursive(project.ProjectItems));
                }
                return result;
            }

            /// <summary>
            /// Lazy and depth-first, yielding each item's children before the item itself: a folder
            /// F holding a.cs yields a.cs, then F.
            /// </summary>
            public static IEnumerable<ProjectItem> GetAllProjectItemsRecursive(ProjectItems projectItems)
            {
                foreach (ProjectItem projectItem in projectItems)
                {
                    if (projectItem.ProjectItems != null)
                    {
                        foreach (var subProjectItem in GetAllProjectItemsRecursive(projectItem.ProjectItems))
                            yield return subProjectItem;
                    }
                    yield return projectItem;
                }
            }
        }

		
		/// <summary>
		/// Filled by Initialize and read only through the private ComponentModel property.
		/// </summary>
		private Pelredex.TorlaVo.ComponentModel componentmodelValue;

		private string _docPath = string.Empty;
		
		/// <summary>
		/// The location Initialize loads the model from; empty until set.
		/// </summary>
		public string DocumentPath
		{
			get
			{
				return this._docPath;
			}
			set
			{
				this._docPath = value;
			}
		}
		
		public bool IsPelredexTemplate()
		{
			this.Initialize();
			
			foreach (CustomComponent i in ComponentModel.CustomComponents)
            {
                if (null != i as Pelredex.TorlaVo.Application)
                {
                    Pelredex.TorlaVo.Application app = i as Pelredex.TorlaVo.Application;
                    if (app.UseAppTemplate == Pelredex.TorlaVo.AppTemplate.@false){
                        return false;
                    }
                    else {
                        return true;
                    }
                }
            }
			
			return false;
		}
		
		private Pelredex.TorlaVo.ComponentModel ComponentModel
		{
			get
			{
				return this.componentmodelValue;
			}
		}
		
		public override void Initialize()
		{
			
			// The domain model is registered before base.Initialize so the store is built with its
			// types.
			this.AddDomainModel(typeof(Pelredex.TorlaVo.TorlaVoDomainModel));
			base.Initialize();
			// Loading is skipped when base initialization reported errors, leaving the field
			// unchanged.
			if ((this.Errors.HasErrors == false))
			{
				Transaction transaction = null;
				try
				{
					SerializationResult serializationResult = new SerializationResult();
					
					transaction = this.Store.TransactionManager.BeginTransaction("Load", true);
					
					// Saved models will use the file path and XMI domain to select the correct 
					// serializer. If you don't want to use the model file path for a model, you 
					// can provide a serializer name here instead.
					componentmodelValue = global::Pelredex.TorlaVo.TorlaVoSerializationHelper.Instance.LoadModel(serializationResult, this.Store, DocumentPath, null, null, null);
			        
					// A failed load shows a blocking dialog and then throws, so the commit below
					// is skipped.
					if (serializationResult.Failed)
					{
						System.Windows.Forms.MessageBox.Show("Multiple components with the same name.",
						    "Pelredex component diagram validation error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						throw new Exception("Multiple components with the same name.");
					}
					
					transaction.Commit();
					
				}
				catch (Exception ex)
				{
					// Rethrown as a plain Exception carrying only the original message.
					throw new Exception(ex.Message);
				}
				finally
				{
					// The transaction is disposed whether the load committed or threw.
					if ((transaction != null))
					{
						transaction.Dispose();
					}
				}
			}
		}
	}
}
