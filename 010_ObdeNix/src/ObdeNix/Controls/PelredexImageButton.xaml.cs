/*
 * Shows one of two images as the button's whole content, chosen by whether the button is pressed.
 * Any change to NormalImage, SelectedImage or Stretch, and every IsPressed change, calls
 * UpdateImage. UpdateImage rebuilds both the source and the stretch mode from the current values,
 * so the order in which they are set does not matter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObdeNix.Controls
{
    /// <summary>
    /// Interaction logic for PelredexImageButton.xaml. The content is one image: SelectedImage
    /// while the button is pressed, NormalImage otherwise or when there is no selected image.
    /// </summary>
    public partial class PelredexImageButton : Button
    {
        private Image _image = new Image();

        public PelredexImageButton()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so this image replaces any Content set there.
            Content = _image;
        }

        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(PelredexImageButton),
            new PropertyMetadata(null, (d, e) => ((PelredexImageButton)d).UpdateImage()));
        public static readonly DependencyProperty SelectedImageProperty = DependencyProperty.Register("SelectedImage", typeof(ImageSource), typeof(PelredexImageButton),
            new PropertyMetadata(null, (d, e) => ((PelredexImageButton)d).UpdateImage()));
        /// <summary>
        /// A stretched image fills the button; otherwise it keeps its own size.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Boolean), typeof(PelredexImageButton),
            new PropertyMetadata(false, (d, e) => ((PelredexImageButton)d).UpdateImage()));

        public ImageSource NormalImage
        {
            get { return (ImageSource)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public ImageSource SelectedImage
        {
            get { return (ImageSource)GetValue(SelectedImageProperty); }
            set { SetValue(SelectedImageProperty, value); }
        }

        public Boolean Stretch
        {
            get { return (Boolean)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            UpdateImage();
        }

        /// <summary>
        /// Nothing calls this from the constructor, and default values raise no change callback. So
        /// until a property is set or the button is pressed, the image keeps Image's own defaults:
        /// no source and Uniform stretch, even though Stretch reads false.
        /// </summary>
        private void UpdateImage()
        {
            // When the button is pressed but SelectedImage is null, NormalImage is shown instead;
            // if both are null, the button shows nothing.
            _image.Source = (IsPressed && SelectedImage != null) ? SelectedImage : NormalImage;
            // True maps to Fill, which ignores the image's aspect ratio; false maps to None, which
            // keeps its natural size.
            _image.Stretch = Stretch ? System.Windows.Media.Stretch.Fill : System.Windows.Media.Stretch.None;
        }
    }
}
