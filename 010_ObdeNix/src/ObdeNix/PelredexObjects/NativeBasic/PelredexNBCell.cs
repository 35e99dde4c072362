/*
 * Wraps at most one child control in a positioned WPF Canvas. AddChild accepts the first
 * PelredexNBObject child and makes that child's layout model the Content of this cell's
 * ContainerModel. Initialize passes the dispatcher to that child. DrawControl sizes and places a
 * new canvas from the model's measured size and position, then nests the child's drawn element
 * inside it.
 */
using System.Collections.Generic;
using Pelredex.GraphicsModel;
using ObdeNix.Controls;
using ObdeNix.Data;

namespace ObdeNix.PelredexObjects.NativeBasic
{
	class PelredexNBCell : PelredexNBObject
	{
		private System.Windows.Controls.Canvas _cell;

		public PelredexNBCell() : 
			base(PelredexCode.KCmdCell)
		{
			// The container model is what LayoutModel casts back to; AddChild fills its Content.
			_model = new ContainerModel();
		}

		protected Pelredex.GraphicsModel.ContainerModel LayoutModel
		{
			get { return _model as Pelredex.GraphicsModel.ContainerModel; }
		}

		/// <summary>
		/// Children that are not PelredexNBObject, and any child after the first, are ignored.
		/// </summary>
		public override void AddChild(PelredexCommand child)
		{
			PelredexNBObject ctrl = child as PelredexNBObject;

			if( ctrl != null && LayoutModel.Content == null )
			{ 
				base.AddChild(child);

				LayoutModel.Content = ctrl.Model;
			}
		}

		public override void Initialize(IDispatcher dispatcher)
		{
			_dispatcher = dispatcher;

			// Base.Initialize is not called here, and only the first enumerated child is
			// initialized, which matches AddChild keeping at most one child.
			if( ChildrenCount > 0 )
			{
				IEnumerator<PelredexCommand> iter = GetEnumerator();
				PelredexNBObject ctrl = null;

				if (iter.MoveNext() == true)
				{
					ctrl = (PelredexNBObject)iter.Current;
				}

				ctrl.Initialize(_dispatcher);
			}
		}

		public override System.Windows.FrameworkElement DrawControl()
		{
			// A new Canvas is built on every call, with its size and position read from the
			// model's MeasuredSize and Position.
			_cell = new System.Windows.Controls.Canvas();

			_cell.Width = _model.MeasuredSize.Width;
			_cell.Height = _model.MeasuredSize.Height;
			System.Windows.Controls.Canvas.SetLeft(_cell, _model.Position.X);
			System.Windows.Controls.Canvas.SetTop(_cell, _model.Position.Y);

			if (this.ChildrenCount != 0)
			{
				IEnumerator<PelredexCommand> iter = GetEnumerator();
				PelredexNBObject ctrl = null;

				if (iter.MoveNext() == true)
				{
					ctrl = (PelredexNBObject)iter.Current;
				}

				_cell.Children.Add(ctrl.DrawControl()); 
			}

			// The background is applied after the child is added, and it comes from the Background
			// brush set on the base object.
			_cell.Background = this.Background.GetBrush();

			return _cell;
		}
	}
}
