/*
 * Holds children laid out by a GridModel, which owns the column and row counts. Each child's model
 * is added to the GridModel as well, and the sizes and positions it produces are what DrawControl
 * reads. Initialize and DrawControl both walk the children in insertion order.
 */
using System.Windows;
using System.Windows.Controls;
using Pelredex.GraphicsModel;

namespace ObdeNix.PelredexObjects.NativeBasic
{
    /// <summary>
    /// A grid object in NB simply contains children are laid out in each cell.
    /// Only the first NumberOfColumns * NumberOfRows children are initialized and drawn.
    /// </summary>
    class PelredexNBGrid : PelredexNBObject
    {

        #region Constructors

        public PelredexNBGrid()
            : base(PelredexCode.KCmdGrid)
        {
            _model = new GridModel();
        }
        #endregion

        #region Properties

        /// <summary>
        /// The count is stored in the GridModel rather than here, so the model and this property
        /// cannot disagree.
        /// </summary>
        public ushort NumberOfColumns
        { 
            get { return LayoutModel.NumberOfColumns; }
            set { LayoutModel.NumberOfColumns = value; }
        }

        public ushort NumberOfRows
        {
            get { return LayoutModel.NumberOfRows; }
            set { LayoutModel.NumberOfRows = value; }
        }

        protected GridModel LayoutModel { get { return _model as GridModel; } }

        #endregion


        #region PelredexNBObject functions.

        public override void AddChild(Data.PelredexCommand child)
        {
            PelredexNBObject nbobj = child as PelredexNBObject;
            // Non-NB commands are dropped, keeping the child list and the GridModel in step.
            if (nbobj != null)
            {
                base.AddChild(child);
                LayoutModel.AddChild(nbobj.Model);
            }
        }
        public override void Initialize(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;

            // Example: 3 columns by 2 rows gives 6, so a seventh child is skipped. A count of 0 in
            // either direction initializes no child.
            int numChildren = NumberOfColumns * NumberOfRows;

            int i = 0;
            foreach (PelredexNBObject child in this)
            {
                if (i >= numChildren)
                {
                    break;
                }
                child.Initialize(dispatcher);
                ++i;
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

            // This limit must match the one in Initialize. Drawing a child that was never
            // initialized would reach a leaf control whose WPF element does not exist yet.
            int numChildren = NumberOfColumns * NumberOfRows;

            int i = 0;
            foreach (PelredexNBObject child in this)
            {
                if (i >= numChildren)
                {
                    break;
                }
                canvas.Children.Add(child.DrawControl());
                ++i;
            }
            return canvas;
        }

        #endregion

    }

}
