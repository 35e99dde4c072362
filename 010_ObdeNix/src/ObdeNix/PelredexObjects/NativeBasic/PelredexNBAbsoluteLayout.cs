/*
 * Draws child objects at absolute positions on a WPF Canvas. Each accepted child is kept both in
 * this object's own child list and in the AbsoluteLayoutModel, which supplies the measured size
 * and position that DrawControl reads.
 */
using System.Windows;
using System.Windows.Controls;
using Pelredex.GraphicsModel;

namespace ObdeNix.PelredexObjects.NativeBasic
{
    class PelredexNBAbsoluteLayout : PelredexNBObject
    {
        #region Constructors

        public PelredexNBAbsoluteLayout()
            : base(PelredexCode.KCmdAbsoluteLayout)
        {
            _model = new AbsoluteLayoutModel();
        }
        #endregion

        /// <summary>
        /// Typed view of the _model that the constructor sets.
        /// </summary>
        protected AbsoluteLayoutModel LayoutModel { get { return _model as AbsoluteLayoutModel; } }

        #region PelredexNBObject functions.

        public override void AddChild(Data.PelredexCommand child)
        {
            PelredexNBObject nbobj = child as PelredexNBObject;
            // Commands that are not PelredexNBObject are dropped without notice, which keeps the
            // child list and the layout model in step.
            if (nbobj != null)
            {
                base.AddChild(child);
                LayoutModel.AddChild(nbobj.Model);
            }
        }

        /// <summary>
        /// Create and return a WPF control drawing this object.
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement DrawControl()
        {
            Canvas canvas = new Canvas();
            canvas.Width = _model.MeasuredSize.Width;
            canvas.Height = _model.MeasuredSize.Height;
            Canvas.SetLeft(canvas, _model.Position.X);
            Canvas.SetTop(canvas, _model.Position.Y);

            canvas.Background = Background.GetBrush();

            // Each child places its own element with Canvas.SetLeft and Canvas.SetTop, so child
            // coordinates are relative to this canvas.
            foreach (PelredexNBObject child in this)
            {
                canvas.Children.Add(child.DrawControl());
            }
            return canvas;
        }

        #endregion
    }

}
