// Stand-in for the Visual Studio DSL runtime's copy and delete closures (Microsoft.VisualStudio.Modeling.Sdk:
// IElementVisitorFilter, ChainingElementVisitorFilter, CoreCopyClosure, CoreDeleteClosure). Plain
// behaviour: a chain asks its filters in order and takes the first answer that is not DoNotCare;
// the core closures have no opinion of their own.
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Modeling
{
	public enum VisitorFilterResult { DoNotCare, Yes, Never }

	/// <summary>
	/// Decides which links and role players a copy or delete of an element takes along.
	/// </summary>
	public interface IElementVisitorFilter
	{
		VisitorFilterResult ShouldVisitRelationship(ModelElement sourceElement, DomainRoleInfo sourceRoleInfo, ElementLink targetRelationship);
		VisitorFilterResult ShouldVisitRolePlayer(ElementLink sourceLink, DomainRoleInfo targetRoleInfo, ModelElement targetRolePlayer);
	}

	public class ChainingElementVisitorFilter : IElementVisitorFilter
	{
		private readonly List<IElementVisitorFilter> filters = new List<IElementVisitorFilter>();

		public void AddFilter(IElementVisitorFilter filter)
		{
			filters.Add(filter);
		}

		public VisitorFilterResult ShouldVisitRelationship(ModelElement sourceElement, DomainRoleInfo sourceRoleInfo, ElementLink targetRelationship)
		{
			foreach (IElementVisitorFilter filter in filters)
			{
				VisitorFilterResult result = filter.ShouldVisitRelationship(sourceElement, sourceRoleInfo, targetRelationship);
				if (result != VisitorFilterResult.DoNotCare)
					return result;
			}
			return VisitorFilterResult.DoNotCare;
		}

		public VisitorFilterResult ShouldVisitRolePlayer(ElementLink sourceLink, DomainRoleInfo targetRoleInfo, ModelElement targetRolePlayer)
		{
			foreach (IElementVisitorFilter filter in filters)
			{
				VisitorFilterResult result = filter.ShouldVisitRolePlayer(sourceLink, targetRoleInfo, targetRolePlayer);
				if (result != VisitorFilterResult.DoNotCare)
					return result;
			}
			return VisitorFilterResult.DoNotCare;
		}
	}

	public class CoreCopyClosure : IElementVisitorFilter
	{
		public VisitorFilterResult ShouldVisitRelationship(ModelElement sourceElement, DomainRoleInfo sourceRoleInfo, ElementLink targetRelationship) { return VisitorFilterResult.DoNotCare; }
		public VisitorFilterResult ShouldVisitRolePlayer(ElementLink sourceLink, DomainRoleInfo targetRoleInfo, ModelElement targetRolePlayer) { return VisitorFilterResult.DoNotCare; }
	}

	public class CoreDeleteClosure : CoreCopyClosure
	{
	}
}
