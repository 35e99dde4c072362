/*
 * Moves around Visual Studio's editor through the DTE automation model. GoToFile brings a project
 * item's primary view to the front, opening it first if needed. OpenComponentSource calls it on a
 * named child item and then folds every region that runs from a PublishServiceSection marker to a
 * PublishServiceSectionEnd marker. FindProjectByName looks up a solution project by name.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.Modeling;
using EnvDTE;
using EnvDTE80;



namespace Pelredex.TorlaVo.Helper
{
    public static class DteHelper
    {
        public static void GoToFile(ProjectItem item)
        {
            // A null item is ignored, so a lookup result can be passed straight in.
            if (item == null) return;
            try
            {
                if (item.get_IsOpen(EnvDTE.Constants.vsViewKindPrimary))
                    item.Document.Activate();
                else
                {
                    var view = item.Open(EnvDTE.Constants.vsViewKindPrimary);
                    view.Visible = true;
                    view.Activate();
                    view.SetFocus();
                }
            }
            catch (Exception ex)
            {
                // Open or activate failures are shown to the user and not rethrown, so the caller
                // carries on.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        public static Project FindProjectByName(EnvDTE.DTE vs, string name)
        {
            foreach (Project project in vs.Solution.Projects)
            {
                // String equality is case-sensitive. The first match wins, and null is returned
                // when nothing matches.
                if (project.Name == name) 
                    return project;
            }
            return null;
        }

        public static void OpenComponentSource(EnvDTE.DTE dte, ProjectItem prjItem, string projectItemName)
        {
            foreach (ProjectItem item in prjItem.ProjectItems)
			{
				if (item.Name == projectItemName)
				{
                    GoToFile(item);
                    
                    // Reads the selection of whatever document GoToFile left active. If there is
                    // no active document or no text selection, this item is skipped.
                    TextSelection ts = dte.ActiveDocument == null ? null : dte.ActiveDocument.Selection as TextSelection;
                    if (ts == null) continue;
                    ts.StartOfDocument();

                    while (ts.FindPattern("PublishServiceSection", 0, (EnvDTE.TextRanges)null))
                    {
                        // Keeps the start marker's position so the selection can be stretched back
                        // to it once the end marker is found.
                        int ln = ts.TopPoint.Line;
                        int cn = ts.TopPoint.LineCharOffset;

                        if (ts.FindPattern("PublishServiceSectionEnd", 0, null))
                        {
                            // Swapping the anchor and then extending back to the start marker
                            // selects the whole marked block for OutlineSection. LineDown then
                            // moves past it before the next search.
                            ts.SwapAnchor();
                            ts.MoveToLineAndOffset(ln, cn, true);
                            ts.OutlineSection();
                            ts.LineDown();
                        }
                    }
				}
			}
        }
    }
}
