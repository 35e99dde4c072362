using System;
using System.Diagnostics;
using Microsoft.VisualStudio.Modeling;

namespace Pelredex.TorlaVo
{

	/// <summary>
	/// Provides static methods to help in the process of making generalizations.
	/// </summary>
	public static class GeneralizationBuilder
	{

		/// <summary>
		/// Determines whether the specified element can be used as the source of a generalization link.
		/// </summary>
		/// <param name="candidate">
		/// 
		///                     The element to be tested.
		///                 </param>
		/// <returns>
		/// Return value of type <see cref="T:System.Boolean"/>, true if yes, otherwise no.
		/// </returns>
		public static bool CanAcceptSource(ModelElement candidate)
		{
			if (candidate == null)
				return false;
			else if (candidate is CustomComponent)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether the specified element can be the target of a generalization link.
		/// </summary>
		/// <param name="candidate">
		/// 
		///                     The element to be tested.
		///                 </param>
		/// <returns>
		/// A <see cref="T:System.Boolean"/> flag indicating whether the element can be used as the target.
		/// </returns>
		public static bool CanAcceptTarget(ModelElement candidate)
		{
			if (candidate == null)
				return false;
			else if (candidate is CustomComponent)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether two specified elements can be linked by a generalization.
		/// </summary>
		/// <param name="candidateSource">
		/// 
		///                     The element that you want to test as a source.
		///                 </param><param name="candidateTarget">
		/// 
		///                     The element that you want to test as a target.
		///                 </param>
		/// <returns>
		/// Return value of type <see cref="T:System.Boolean"/>, true if the two elements can be linked by a generalization.
		/// </returns>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="candidateSource"/> is null.</exception>
		public static bool CanAcceptSourceAndTarget(ModelElement candidateSource, ModelElement candidateTarget)
		{
			// Both null returns false; only a null source paired with a real target throws.
			if (candidateSource == null)
			{
				if (candidateTarget != null)
				{
					throw new ArgumentNullException("candidateSource");
				}
				return false;
			}
			// As with connections, a null target means only the source is judged.
			bool flag = GeneralizationBuilder.CanAcceptSource(candidateSource);
			if (!flag || candidateTarget == null)
			{
				return flag;
			}
			// Both ends must be components; a component may be linked to itself here, as nothing
			// compares the two.
			if (candidateSource is CustomComponent)
			{
				if (candidateTarget is CustomComponent)
				{
					CustomComponent superCustomComponent = (CustomComponent)candidateSource;
					CustomComponent minorCustomComponent = (CustomComponent)candidateTarget;
					// The check is made on the target component: if a generalization already leads
					// from it to a superclass, this link is refused, so the result depends on the
					// target's own existing link and not the source's.
					if (minorCustomComponent == null || Generalization.GetLinkToSuperclass(minorCustomComponent) != null)
						return false;
					// Refuses a second generalization between the same pair of components.
					if (minorCustomComponent == null || superCustomComponent == null || Generalization.GetLinks(superCustomComponent, minorCustomComponent).Count > 0)
						return false;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Connects a ModelElement to the specified target by using a generalization link, and run the rules.
		/// </summary>
		/// <param name="source">
		/// 
		///                     The source for the generalization link.
		///                 </param><param name="target">
		/// 
		///                     The target for the generalization link.
		///                 </param>
		/// <returns>
		/// Return value of type <see cref="T:Microsoft.VisualStudio.Modeling.ElementLink"/>, the generalization created.
		/// </returns>
		/// <exception cref="T:System.ArgumentNullException">Thrown if <paramref name="target"/> is null.</exception>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="source"/> is null.</exception>
		/// <exception cref="T:System.InvalidOperationException"><see cref="Method:Pelredex.TorlaVo.GeneralizationBuilder.CanAcceptSource(Microsoft.VisualStudio.Modeling.ModelElement)"/> and <see cref="Method:Pelredex.TorlaVo.GeneralizationBuilder.CanAcceptTarget(Microsoft.VisualStudio.Modeling.ModelElement)"/> have previously agreed that the connection could be accepted.</exception>
		public static ElementLink Connect(ModelElement source, ModelElement target)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			// Connect repeats the full acceptance test and never builds an unchecked link.
			if (GeneralizationBuilder.CanAcceptSourceAndTarget(source, target))
			{
				if (source is CustomComponent)
				{
					if (target is CustomComponent)
					{
						CustomComponent superCustomComponent = (CustomComponent)source;
						CustomComponent minorCustomComponent = (CustomComponent)target;
						// The source becomes the superclass end and the target the subclass end of
						// the new link.
						ElementLink link = new Generalization(superCustomComponent, minorCustomComponent);
						if (DomainClassInfo.HasNameProperty(link))
						{
							DomainClassInfo.SetUniqueName(link);
						}
						return link;
					}
				}
			}
			Debug.Fail("Having agreed that the connection can be accepted we should never fail to make one.");
			throw new InvalidOperationException();
		}
	}
}
