using System.Windows;
using System.Windows.Controls;
using Canvas = System.Windows.Controls.Canvas;
using Pelredex.GraphicsModel;
using ObdeNix.Data;

namespace ObdeNix.PelredexObjects.NativeBasic
{
    /// <summary>
    /// A container whose child positions come from LinearLayoutModel. Each child draws itself onto
    /// this canvas at its arranged position.
    /// </summary>
    internal class PelredexNBLinearLayout : PelredexNBObject
    {
        protected LinearLayoutModel LayoutModel
        {
            get { return _model as LinearLayoutModel; }
        }

        public PelredexOrientation Orientation
        {
            get { return LayoutModel.Orientation; }
            set { LayoutModel.Orientation = value; }
        }

        public PelredexNBLinearLayout()
            : base(PelredexCode.KCmdLinearLayout)
        {
            _model = new LinearLayoutModel();
        
        }

        /// <summary>
        /// Children that are not PelredexNBObject are ignored. Others go into both the child list
        /// and the model, which keeps drawing and layout in step.
        /// </summary>
        public override void AddChild(PelredexCommand child)
        {
            PelredexNBObject child2 = child as PelredexNBObject;

            if (child2 == null)
                return;
           
            base.AddChild(child);
            
            //Add child to model
            LayoutModel.AddChild(child2.Model);
        }

        public override FrameworkElement DrawControl()
        {
            // Create the Layout
            Canvas layout = new Canvas();

            layout.Width = _model.MeasuredSize.Width;
            layout.Height = _model.MeasuredSize.Height;

            Canvas.SetLeft(layout, _model.Position.X);
            Canvas.SetTop(layout, _model.Position.Y);

            // Set the Layout's color
            layout.Background = Background.GetBrush();

            // Add children to layout
            foreach (PelredexNBObject child in this)
            {
                layout.Children.Add(child.DrawControl());
            }

            return layout;
        }
    }
}
