/*
 * Draws an image button whose size comes from its selected image and whose two images are fetched
 * through the dispatcher. Initialize must run before DrawControl or GetObject, because it stores
 * the dispatcher and creates the PelredexImageButton that those methods use. DrawControl places
 * the button from the layout model. For each image it then either applies the image at once or
 * registers a callback that applies it when the dispatcher has it. Clicks are reported to the
 * dispatcher, or as global events when there is no dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObdeNix.Controls;
using ObdeNix.Data;

using PelredexSize = Pelredex.GraphicsModel.PelredexSize;

namespace ObdeNix.PelredexObjects.NativeBasic
{
	class PelredexNBImageButton : PelredexNBObject
	{
		PelredexImageButton _button;

		public PelredexNBImageButton()
			: base(PelredexCode.KCmdImageButton)
		{
			// The leaf model calls Measure back to get this control's desired size.
			_model = new Pelredex.GraphicsModel.LeafModel(Measure);
		}

		public PelredexImageRef NormalImage { get; set; }
		public PelredexImageRef SelectedImage { get; set; }
		public bool Stretch { get; set; }

		public override void Initialize(IDispatcher dispatcher)
		{
			base.Initialize(dispatcher);

			_button = new PelredexImageButton();
			_button.ClipToBounds = true;
			_button.Click += new RoutedEventHandler(_button_Click);
			_button.Stretch = true;
			_button.Background = this.Background.GetBrush();
		}

		/// <summary>
		/// The size offered is ignored; for example, a selected image of 48 by 32 gives a desired
		/// size of 48 by 32 whatever space is available.
		/// </summary>
		public PelredexSize Measure(PelredexSize size)
		{ 
			double width    = this.SelectedImage.Size.Width;
			double height   = this.SelectedImage.Size.Height;

			return new PelredexSize(width, height);
        }

		public override System.Windows.FrameworkElement DrawControl()
		{
			_button.Width = _model.MeasuredSize.Width;
			_button.Height = _model.MeasuredSize.Height;

			Canvas.SetLeft(_button, _model.Position.X);
			Canvas.SetTop(_button, _model.Position.Y);

			// A null result means the image is not available yet, so the button can first appear
			// without it until the registered callback sets it.
			PelredexImageDescr? image = _dispatcher.GetImage(this.NormalImage.ImageId);

			if (image == null)
			{
				_dispatcher.RegisterCallbackOnImage(this.NormalImage.ImageId, this.SetNormalImage);
			}
			else
			{
				SetNormalImage(image.Value);
			}


			image = _dispatcher.GetImage(this.SelectedImage.ImageId);
			
			if (image == null)
			{
				_dispatcher.RegisterCallbackOnImage(this.SelectedImage.ImageId, this.SetSelectedImage);
			}
			else
			{
				SetSelectedImage(image.Value);
			}

			return _button;
		}

		private void SetNormalImage(PelredexImageDescr descr)
		{
			_button.NormalImage = descr.Image.Source;
		}

		private void SetSelectedImage(PelredexImageDescr descr)
		{
			_button.SelectedImage = descr.Image.Source;
		}

		private void _button_Click(object sender, RoutedEventArgs e)
		{
			// With no dispatcher, the click goes out as two named global events. Otherwise the
			// dispatcher gets the control event first and the mouse-capture notice second.
			if (_dispatcher == null)
			{
				GlobalEvents.FireEvent("Control got capture", new PelredexControlEventArgs(this));
				GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs(this));
			}
			else
			{
				_dispatcher.OnControlEvent(this, new PelredexControlEventArgs(this));
				_dispatcher.OnControlGotMouseCapture(this, new PelredexControlEventArgs(this));
			}
		}

		public override System.Windows.FrameworkElement GetObject()
		{
			return _button;
		}

	}
}
