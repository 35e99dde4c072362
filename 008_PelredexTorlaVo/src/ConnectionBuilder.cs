using System;
using System.Diagnostics;
using Microsoft.VisualStudio.Modeling;

namespace Pelredex.TorlaVo
{

	/// <summary>
	/// Provides static methods to help in the process of making connections.
	/// </summary>
	public static class ConnectionBuilder
	{

		/// <summary>
		/// Determines whether the specified element can be used as the source of a connection link.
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
			else if (candidate is OutPort)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether the specified element can be the target of a connection link.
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
			else if (candidate is InPort)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether two specified elements can be linked by a connection.
		/// </summary>
		/// <param name="candidateSource">
		/// 
		///                     The element that you want to test as a source.
		///                 </param><param name="candidateTarget">
		/// 
		///                     The element that you want to test as a target.
		///                 </param>
		/// <returns>
		/// Return value of type <see cref="T:System.Boolean"/>, true if the two elements can be linked by a connection.
		/// </returns>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="candidateSource"/> is null.</exception>
		public static bool CanAcceptSourceAndTarget(ModelElement candidateSource, ModelElement candidateTarget)
		{
			// A null source with a null target simply fails, but a null source with a real target
			// throws, since a target cannot be tested without a source.
			if (candidateSource == null)
			{
				if (candidateTarget != null)
				{
					throw new ArgumentNullException("candidateSource");
				}
				return false;
			}
			// Null target is the "source only" check: the answer is then whether the source alone
			// is acceptable, so this method can also serve mid-drag before a target is reached.
			bool flag = ConnectionBuilder.CanAcceptSource(candidateSource);
			if (!flag || candidateTarget == null)
			{
				return flag;
			}
			// Only the output-port-to-input-port pairing is accepted; any other pairing falls
			// through to false.
			if (candidateSource is OutPort)
			{
				if (candidateTarget is InPort)
				{
					OutPort outPort = (OutPort)candidateSource;
					InPort inPort = (InPort)candidateTarget;
					// An input port accepts at most one incoming connection; if any output port
					// already feeds it, another link is refused.
					if (inPort == null || Connection.GetLinkToSource(inPort) != null)
						return false;
					// Duplicate links between the same output and input port are refused even
					// where the check above would allow them.
					if (inPort == null || outPort == null || Connection.GetLinks(outPort, inPort).Count > 0)
						return false;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Connects a ModelElement to the specified target by using a connection link, and run the rules.
		/// </summary>
		/// <param name="source">
		/// 
		///                     The source for the connection link.
		///                 </param><param name="target">
		/// 
		///                     The target for the connection link.
		///                 </param>
		/// <returns>
		/// Return value of type <see cref="T:Microsoft.VisualStudio.Modeling.ElementLink"/>, the connection created.
		/// </returns>
		/// <exception cref="T:System.ArgumentNullException">Thrown if <paramref name="target"/> is null.</exception>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="source"/> is null.</exception>
		/// <exception cref="T:System.InvalidOperationException"><see cref="Method:Pelredex.TorlaVo.ConnectionBuilder.CanAcceptSource(Microsoft.VisualStudio.Modeling.ModelElement)"/> and <see cref="Method:Pelredex.TorlaVo.ConnectionBuilder.CanAcceptTarget(Microsoft.VisualStudio.Modeling.ModelElement)"/> have previously agreed that the connection could be accepted.</exception>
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
			// Re-runs the full check, so Connect never creates a link the rules reject; reaching
			// the fail below means the caller skipped or raced the check.
			if (ConnectionBuilder.CanAcceptSourceAndTarget(source, target))
			{
				if (source is OutPort)
				{
					if (target is InPort)
					{
						OutPort outPort = (OutPort)source;
						InPort inPort = (InPort)target;
						ElementLink link = new Connection(outPort, inPort);
						// Links whose domain class has a name property get a unique name in the
						// store so they are distinguishable.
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
