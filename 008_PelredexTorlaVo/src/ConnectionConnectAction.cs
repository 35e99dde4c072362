using System.Windows.Forms;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Called when we are helping make a connection.
	/// </summary>
	internal class ConnectionConnectAction : ConnectAction
	{
		/// <summary>
		/// The types of connections available.
		/// </summary>
		private ConnectionType[] connectionTypes;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="diagram">
		/// The diagram on which the connection will be placed.
		/// </param>
		public ConnectionConnectAction(Diagram diagram) : base(diagram, true)
		{
		}

		/// <summary>
		/// Gets the appropriate cursor for the supplied point.
		/// </summary>
		/// <param name="currentCursor">
		/// The current cursor.
		/// </param>
		/// <param name="diagramClientView">
		/// The DiagramView.
		/// </param>
		/// <param name="mousePosition">
		/// The position of the cursor, in diagram coordinates.
		/// </param>
		/// <returns>
		/// A <see cref="Cursor"/> instance.
		/// </returns>
		public override Cursor GetCursor(Cursor currentCursor, DiagramClientView diagramClientView, PointD mousePosition)
		{
			// Only before a drag has started is the hover point tested; once a source shape is
			// hit, the base class decides the cursor, and an existing No cursor is kept without
			// retesting.
			if ((this.MouseDownHitShape == null) && (currentCursor != Cursors.No))
			{
				// Unless we've actually started making the connection (the mouse has been dragged,
				// i.e. MouseDownHitShape != null), then check that it can be made.
				DiagramHitTestInfo hitInfo = new DiagramHitTestInfo(diagramClientView);
				this.Diagram.DoHitTest(mousePosition, hitInfo);
				// The hit item's shape is taken as the candidate source; with nothing under the
				// mouse this is whatever the hit test reports, possibly the diagram itself.
				ShapeElement sourceShape = hitInfo.HitDiagramItem.Shape;
				// There is always exactly one connection type, so index 0 is the only entry.
				ConnectionType[] connectionTypes = GetConnectionTypes(sourceShape, null);
				ConnectionType connectionType = connectionTypes[0];
				string connectionWarning = string.Empty;
				// The target is passed as null so only the source is judged, matching the
				// source-only branch of ConnectionBuilder.
				if (!connectionType.CanCreateConnection(sourceShape, null, ref connectionWarning))
				{
					return Cursors.No;
				}
			}

			return base.GetCursor(currentCursor, diagramClientView, mousePosition);
		}

		/// <summary>
		/// Returns a classification of the connection required between two shapes.
		/// </summary>
		/// <param name="sourceShapeElement">
		/// The source shape of the connection.
		/// </param>
		/// <param name="targetShapeElement">
		/// The target shape of the connection, or null if the connection has not yet reached a target.
		/// </param>
		/// <returns>
		/// An array of <see cref="ConnectionType"/> instances - the only one in our case.
		/// </returns>
		protected override ConnectionType[] GetConnectionTypes(ShapeElement sourceShapeElement, ShapeElement targetShapeElement)
		{
			// The array is created once per action and reused for every call, whatever shapes are
			// passed.
			if (this.connectionTypes == null)
			{
				this.connectionTypes = new ConnectionType[]
        {
          new ConnectionConnectionType()
        };
			}
			return this.connectionTypes;
		}

		/// <summary>
		/// Private base class for the type of connection.
		/// </summary>
		/// <remarks>
		/// We separate out the base class from the concrete derivative for no reason other than
		/// conforming to the style of other DSL Tools code.
		/// </remarks>
		private class ConnectionConnectionTypeBase : ConnectionType
		{
			protected ConnectionConnectionTypeBase()
			{
			}

			/// <summary>
			/// Removes only shapes that appear to the user to be the actual thing hit.
			/// For example, the parent shape of a TextField is going to be a CompartmentShape -
			/// a shape that cannot ever be picked. Other shapes are going to be invisible on the
			/// Diagram surface, but may have their ParentDragEvents set to DragEvents.ForwardToParent
			/// so that they can handle being attached - a SwimlaneShape for example. To the user,
			/// those sorts of shapes should be considered to be the sources.
			/// </summary>
			/// <param name="shape">
			/// Raw result from HitTest.
			/// </param>
			/// <returns>
			/// A ShapeElement instance, either unchanged as the parameter, or the the parent shape.
			/// </returns>
			private static ShapeElement RemovePassThroughShapes(ShapeElement shape)
			{
				// A compartment is never itself a source or target, so the hit is moved to its
				// parent.
				if (shape is Compartment)
				{
					// Shape to which this test has been connected is a CompartmentShape which 
					// is never going to be a source or target. Go back up a level to the parent.
					return shape.ParentShape;
				}
				else
				{
					SwimlaneShape swimlaneShape = shape as SwimlaneShape;
					// A swimlane that forwards drag and drop stands for its parent, which is then
					// treated as the hit shape.
					if (swimlaneShape != null && swimlaneShape.ForwardDragDropToParent)
					{
						// The shape is a SwimlaneShape, the keyboard connection must end up
						// being associated with its parent (may not in all cases be a swimlane).
						return shape.ParentShape;
					}
					else
					{
						return shape;
					}
				}
			}

			public override bool CanCreateConnection(ShapeElement sourceShapeElement, ShapeElement targetShapeElement, ref string connectionWarning)
			{
                bool flag = true;
				if (sourceShapeElement == null)
					throw new System.ArgumentNullException("sourceShapeElement");

				// Pass-through shapes must be removed before reading the model element, or the
				// wrong element would be tested.
				sourceShapeElement = RemovePassThroughShapes(sourceShapeElement);

				ModelElement sourceElement = sourceShapeElement.ModelElement;
				// A shape with no model element is tested as itself, so the builder receives a
				// non-null element and rejects it by type.
				if (sourceElement == null)
					sourceElement = sourceShapeElement;

				ModelElement targetElement = null;
				if (targetShapeElement != null)
				{
					targetShapeElement = RemovePassThroughShapes(targetShapeElement);
					targetElement = targetShapeElement.ModelElement;
					if (targetElement == null)
						targetElement = targetShapeElement;
				}

                // The base check runs first; the builder rules only narrow a positive answer and
                // never turn a refusal into acceptance.
                flag = base.CanCreateConnection(sourceShapeElement, targetShapeElement, ref connectionWarning);
                if (flag)
                {
                    // With no target yet, only the source is judged, so dragging can start from
                    // any output port.
                    if (targetShapeElement == null)
                    {
                        return ConnectionBuilder.CanAcceptSource(sourceElement);
                    }
                    else
                    {
                        return ConnectionBuilder.CanAcceptSourceAndTarget(sourceElement, targetElement);
                    }
                }
                else
                {
                    return flag;
                }
			}

			/// <summary>
			/// Always true; the real gatekeeping is done in CanCreateConnection.
			/// </summary>
			public override bool IsValidSourceAndTarget(ShapeElement sourceShapeElement, ShapeElement targetShapeElement)
			{
				return true;
			}

			/// <summary>
			/// Creates the connection.
			/// </summary>
			/// <param name="sourceShapeElement">
			/// The source, from which the connection emanates.
			/// </param>
			/// <param name="targetShapeElement">
			/// The target, to which the connection goes.
			/// </param>
			/// <param name="paintFeedbackArgs">
			/// Paint feedback.
			/// </param>
			public override void CreateConnection(ShapeElement sourceShapeElement, ShapeElement targetShapeElement, PaintFeedbackArgs paintFeedbackArgs)
			{
				if (sourceShapeElement == null)
					throw new System.ArgumentNullException("sourceShapeElement");
				if (targetShapeElement == null)
					throw new System.ArgumentNullException("targetShapeElement");

				// Both ends are resolved the same way as in CanCreateConnection so creation acts
				// on the elements that were checked.
				sourceShapeElement = RemovePassThroughShapes(sourceShapeElement);
				targetShapeElement = RemovePassThroughShapes(targetShapeElement);

				ModelElement sourceElement = sourceShapeElement.ModelElement;
				if (sourceElement == null)
					sourceElement = sourceShapeElement;
				ModelElement targetElement = targetShapeElement.ModelElement;
				if (targetElement == null)
					targetElement = targetShapeElement;

				// Connect re-checks the pair and throws InvalidOperationException if it is not
				// acceptable, so creation never bypasses the rules.
				ConnectionBuilder.Connect(sourceElement, targetElement);
			}
		}

		/// <summary>
		/// Private class for the type of connection.
		/// </summary>
		private class ConnectionConnectionType : ConnectionConnectionTypeBase
		{
			/// <summary>
			/// Initializes a new instance.
			/// </summary>
			public ConnectionConnectionType()
			{
			}
		}
	}
}
