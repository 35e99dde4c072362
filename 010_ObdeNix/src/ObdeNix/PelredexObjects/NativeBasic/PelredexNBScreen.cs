/*
 * Builds the root canvas of a screen at its full Size and places only its first child in it. The
 * dispatcher given to the constructor is passed to that child, which is then measured against the
 * screen size, arranged and drawn before being positioned. Later children are not drawn.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Pelredex.GraphicsModel;
using ObdeNix.Data;

namespace ObdeNix.PelredexObjects.NativeBasic
{
    internal class PelredexNBScreen : PelredexNBObject
    {
        public bool ControlMode { get; set; }

        public PelredexInputMode InputMode { get; set; }

        public ushort FocusedControlID { get; set; }

        public bool HasVirtualKeyboard { get; set; }

        public PelredexWallPaper WallPaper { get; set; }

		public bool DeviceRotation { get; set; }

        public PelredexUIColorScheme UIColorScheme { get; set; }

        public PelredexNBScreen(IDispatcher dispatcher)
            : base(PelredexCode.KCmdScreen)
        {
            _dispatcher = dispatcher;
            _model = new AbsoluteLayoutModel();

		}

		public override FrameworkElement DrawControl()
		{       
            // Total movement for the first element (a contaier expected)
            double time_dX = 0 ;
            double time_dY = 0 ;

            // Get first element, a container as expected
            PelredexNBObject child = null;

            IEnumerator<PelredexCommand> enumChildren = GetEnumerator();

            if (enumChildren.MoveNext())
                child = (PelredexNBObject) enumChildren.Current;

            // Create a Screen
            Canvas screenCanvas = new Canvas();

            if( child!=null ){

                // Measure comes before Arrange, and both come before DrawControl, because drawing
                // reads the model's measured size and position.
                child.Initialize(this._dispatcher);
                child.Model.Measure(this.Size);
                child.Model.Arrange();

                FrameworkElement childElement = child.DrawControl();

                // A child that draws nothing makes the whole screen return null.
                if( childElement==null )
                    return null;

                // If it's abosulte position, get its orign, otherwise, calculate it
                    if ( (child.CommonFlags & (ushort)PelredexCommonFlags.AbsolutePosition )==0){

                        // Free space on each axis after padding, margins and the drawn width or
                        // height. Left or Top uses none of it, Center half, and any other
                        // alignment all. Example: width 480, no padding, margins 10, child 300
                        // gives dx 160; Center places the child at 10 + 80 = 90, Right at 170.
                        double dx, dy; 

                        dx = Size.Width - Padding.Left - child.Margin.Left - childElement.Width
                                        - child.Margin.Right - Padding.Right;
                        dx = dx.Norm();
                        dy = Size.Height - Padding.Top - child.Margin.Top - childElement.Height
                                        - child.Margin.Bottom - Padding.Bottom;
                        dy = dy.Norm();

                        switch (child.HorizontalAlignment)
                        {
                            case PelredexHorizontalAlignment.Left:
                                dx = 0;
                                break;
                            case PelredexHorizontalAlignment.Center:
                                dx = dx/2;
                                break;
                        }

                        switch (child.VerticalAlignment)
                        {
                            case PelredexVerticalAlignment.Top:
                                dy = 0;
                                break;
                            case PelredexVerticalAlignment.Center:
                                dy = dy/2;
                                break;
                        }

                        time_dX = Padding.Left + child.Margin.Left + dx;
                        time_dY = Padding.Top + child.Margin.Top + dy;
                    }else{
                        // With the AbsolutePosition flag the child's Origin is used as it is,
                        // ignoring padding, margins and alignment.
                        PelredexPoint? origin = child.Origin;
                        time_dX = origin.Value.X;
                        time_dY = child.Origin.Value.Y;
                    }

                    // Set its position
                    Canvas.SetLeft(childElement, time_dX);
                    Canvas.SetTop(childElement, time_dY);

                    screenCanvas.Children.Add(childElement);

            }

			screenCanvas.Width = Size.Width;
            screenCanvas.Height = Size.Height;

            // Set the Screen color
		    screenCanvas.Background = Background.GetBrush();

			return screenCanvas;
		}
    }
}
