namespace Pelredex.TorlaVo
{
	using Microsoft.VisualStudio.Modeling;

	/// <summary>
	/// Copy closure of the TorlaVo model: copying an element takes along the links of its roles
	/// that propagate copy, and the opposite players where the role says so (a component's ports,
	/// a model's components).
	/// </summary>
	internal sealed class TorlaVoCopyClosure : IElementVisitorFilter
	{
		public VisitorFilterResult ShouldVisitRelationship(ModelElement sourceElement, DomainRoleInfo sourceRoleInfo, ElementLink targetRelationship)
		{
			return sourceRoleInfo.PropagatesCopy != PropagatesCopyOption.DoNotPropagateCopy ? VisitorFilterResult.Yes : VisitorFilterResult.DoNotCare;
		}

		public VisitorFilterResult ShouldVisitRolePlayer(ElementLink sourceLink, DomainRoleInfo targetRoleInfo, ModelElement targetRolePlayer)
		{
			return targetRoleInfo.OppositeDomainRole.PropagatesCopy == PropagatesCopyOption.PropagateCopyToLinkAndOppositeRolePlayer ? VisitorFilterResult.Yes : VisitorFilterResult.DoNotCare;
		}
	}

	/// <summary>
	/// Delete closure of the TorlaVo model: deleting an element takes along all its links, and the
	/// players of the roles that propagate delete (a component's ports, a model's components).
	/// </summary>
	internal sealed class TorlaVoDeleteClosure : IElementVisitorFilter
	{
		public VisitorFilterResult ShouldVisitRelationship(ModelElement sourceElement, DomainRoleInfo sourceRoleInfo, ElementLink targetRelationship)
		{
			return VisitorFilterResult.Yes;
		}

		public VisitorFilterResult ShouldVisitRolePlayer(ElementLink sourceLink, DomainRoleInfo targetRoleInfo, ModelElement targetRolePlayer)
		{
			return targetRoleInfo.PropagatesDelete ? VisitorFilterResult.Yes : VisitorFilterResult.DoNotCare;
		}
	}
}
