/*
 * A sample app that exercises the engine's screens, controls, keys, device functions and the test
 * service, and traces what happens. Its menu of four buttons calls Show, which either loads a
 * named screen from the embedded resources or builds the same layout in code with BuildMain. Hook
 * then searches the new screen with Find and attaches trace handlers to the first control of each
 * kind. The fields tie calls together: Hook fills the control fields that the Submit handler reads
 * later, key 1 sets _location for key 2, and key 5 sets _api for key 7.
 */
using System;
using System.Threading.Tasks;
using Pelredex.Attributes;
using Pelredex.EngineTestService;
using Pelredex.Graphics;

[assembly: PelredexUID("9a4c7d10-5e2b-4f0a-8c3d-1b6e2f7a9c44")]

namespace Pelredex.EngineTestApp
{
    /// <summary>
    /// An app as an author writes one, using what the engine offers: a menu that shows a screen
    /// loaded from its embedded .ubiqml resources or the same screen built in code, every control's
    /// event, the keys, the device functions and the push. It reports what happens with Trace.
    /// </summary>
    [AppDescription("Engine Test")]
    public class EngineTestApp : MExtendedThreadApp
    {
        private Input _input;
        private CheckBox _check;
        private DropBox _drop;
        private ListBox _list;
        private LocationMonitor _location;
        private EngineTestAPI _api;

        protected override async Task MainOverride()
        {
            // Runs before the menu exists, and so before any button can call Show, which asks
            // Screen.CreateElement for the embedded screens by name.
            Screen.GrabResources(GetType().Assembly);
            var menu = new StackPanel();
            foreach (var name in new[] { "Main", "Code", "Bad", "Unknown" })
            {
                var button = new Button { Text = name };
                // C# gives each foreach pass its own name variable, so each button's handler shows
                // its own screen.
                button.Pressed += (s, e) => Show(name);
                menu.Children.Add(button);
            }
            Screen.Content = menu;
#pragma warning disable 618
            KeyPressed += (s, e) => OnKey(e.Value);
#pragma warning restore 618
            FlushGraphics();
            while (true)
                await Wait();
        }

        private void Show(string name)
        {
            // "Code" shows the layout built by BuildMain and traces nothing, unlike a loaded
            // screen.
            if (name == "Code")
            {
                Screen.Content = BuildMain();
            }
            else
            {
                var content = Screen.CreateElement(name);
                Trace(name + " loaded: " + (content == null ? "null" : content.GetType().Name));
                // When nothing loads, the screen on show stays and keeps the handlers Hook gave it
                // earlier.
                if (content == null)
                    return;
                Screen.Content = content;
            }
            // Hook runs for each screen shown and overwrites the control fields, so the Submit
            // handler always reads the controls of the latest screen.
            Hook(Screen.Content);
        }

        /// <summary>
        /// Main.ubiqml built in code, with the values the XML loader gives what the file leaves out.
        /// </summary>
        private VisualElement BuildMain()
        {
            var root = Like(new StackPanel { Orientation = Orientation.Vertical });
            // Set after Like, because Like resets Padding to 0 and would otherwise undo this
            // value.
            root.Padding = new Thickness(2);
            root.Background = new SolidColorBrush(new Color(0xFF, 0x20, 0x20, 0x20));
            var label = Like(new TextBlock { Foreground = new SolidColorBrush(new Color(0xFF, 0xFF, 0xFF, 0xFF)), Text = "Every control", TextAlignment = TextAlignment.Center });
            label.Font = DefaultFont(12);
            root.Children.Add(label);
            root.Children.Add(Like(new Button { Text = "Submit", Font = DefaultFont(14) }));
            root.Children.Add(Like(new Input { Font = DefaultFont(12), InputMode = InputMode.Text, Clickable = true, Text = "typed" }));
            root.Children.Add(Like(new CheckBox { Text = "Check", Font = DefaultFont(12), Clickable = true, Value = true }));
            var drop = Like(new DropBox { Font = DefaultFont(12), Clickable = true, Index = 1 });
            drop.AddItem("First");
            drop.AddItem("Second");
            root.Children.Add(drop);
            var list = Like(new ListBox { Clickable = true, Orientation = Orientation.Vertical });
            list.Children.Add(Label("Row one"));
            list.Children.Add(Label("Row two"));
            root.Children.Add(list);
            root.Children.Add(Like(new SelectableArea { Content = Label("Selectable") }));
            root.Children.Add(Like(new ImageBlock { Image = Screen.GetImage("logo.png"), Stretch = false }));
            root.Children.Add(Like(new ImageButton { Stretch = true, Image = Screen.GetImage("logo.png") }));
            var grid = Like(new Grid(2, 1));
            grid[0, 0] = Label("Left");
            grid[1, 0] = Label("Right");
            root.Children.Add(grid);
            var overlay = Like(new OverlayPanel());
            overlay.Children.Add(Like(new Rectangle { Fill = new SolidColorBrush(new Color(0xFF, 0xFF, 0, 0)) }));
            overlay.Children.Add(Like(new Ellipse { Stroke = new SolidColorBrush(new Color(0xFF, 0, 0xFF, 0)) }));
            root.Children.Add(overlay);
            root.Children.Add(Like(new Cell { Content = Like(new Line { Direction = LineDirection.Horizontal }) }));
            return root;
        }

        private static Font DefaultFont(double size)
        {
            return new Font(new FontFamily("Arial"), size, FontStyle.Regular);
        }

        private static TextBlock Label(string text)
        {
            var label = Like(new TextBlock { Text = text });
            label.Font = DefaultFont(12);
            return label;
        }

        /// <summary>
        /// Gives an element the values the summary of BuildMain speaks of: width and height 0 with
        /// content wrapping off, and zero padding and margin. It returns the same element so that
        /// it can wrap an object initializer, and a caller sets its own values afterwards.
        /// </summary>
        private static T Like<T>(T element) where T : VisualElement
        {
            element.Width = 0d;
            element.WrapContentH = false;
            element.Height = 0d;
            element.WrapContentV = false;
            element.Padding = new Thickness(0);
            element.Margin = new Thickness(0);
            return element;
        }

        /// <summary>
        /// Reports each control's event; Submit reports the values the client sent back.
        /// </summary>
        private void Hook(VisualElement content)
        {
            _input = Find<Input>(content);
            _check = Find<CheckBox>(content);
            _drop = Find<DropBox>(content);
            _list = Find<ListBox>(content);
            // Find searches depth first in child order, so this is the "Submit" button, the first
            // Button in the tree BuildMain builds.
            var submit = Find<Button>(content);
            if (submit != null)
                submit.Pressed += (s, e) => Trace("Submit: text=" + _input.Text + ", checked=" + _check.Value + ", index=" + _drop.Index + ", focus=" + _list.Focus);
            var imageButton = Find<ImageButton>(content);
            if (imageButton != null)
                imageButton.Pressed += (s, e) => Trace("Pressed image button");
            if (_input != null)
                _input.Clicked += (s, e) => Trace("Clicked input: " + e.Value);
            if (_check != null)
                _check.Clicked += (s, e) => Trace("Clicked check box");
            if (_drop != null)
                _drop.Clicked += (s, e) => Trace("Clicked drop box");
            if (_list != null)
                _list.Clicked += (s, e) => Trace("Clicked list box: " + e.Value);
            var area = Find<SelectableArea>(content);
            if (area != null)
                area.Clicked += (s, e) => Trace("Clicked selectable area");
        }

        /// <summary>
        /// Returns the element itself when it is a T. Otherwise it searches a panel's children in
        /// order and then a container's single Content, giving the first match or null. For
        /// example, the TextBlock "Selectable" is found through the SelectableArea's Content.
        /// </summary>
        private static T Find<T>(VisualElement element) where T : VisualElement
        {
            if (element is T)
                return (T)element;
            var panel = element as AbstractPanel;
            if (panel != null)
            {
                foreach (var child in panel.Children)
                {
                    var found = Find<T>(child);
                    if (found != null)
                        return found;
                }
            }
            var container = element as AbstractContainer;
            return container != null && container.Content != null ? Find<T>(container.Content) : null;
        }

        /// <summary>
        /// 1 starts the location monitor, 2 stops it, 3 reads a barcode, 4 sends a push, 5 talks to
        /// the test service, 6 subscribes to a name nobody publishes, 7 closes the test service's
        /// interface.
        /// </summary>
        private void OnKey(char key)
        {
            Trace("Key " + key);
            switch (key)
            {
                case '1':
                    // Each press of 1 makes a new monitor and keeps it in _location, so key 2
                    // stops the one made last.
                    _location = new LocationMonitor(this);
                    _location.GotLastPosition += (s, e) => Trace("Position " + s.RC + " " + s.Latitude + " " + s.Longitude + " " + s.Altitude);
                    _location.Start();
                    break;
                case '2':
                    _location.Stop();
                    break;
                case '3':
                    var reader = new BarcodeReader(this);
                    reader.BarcodeReady += (s, e) => Trace("Barcode " + s.RC + " " + s.MainData + " " + s.AdditionalData);
                    reader.Read();
                    break;
                case '4':
                    SendNotification("Hello push");
                    break;
                case '5':
                    _api = new EngineTestAPI(this);
                    _api.Received += text => Trace("Received " + text);
                    Trace("Ask: " + _api.Ask("ask"));
                    // Result waits for SoftAsk's task inside the key handler, and the trace line
                    // is written only when the task has finished.
                    Trace("SoftAsk: " + _api.SoftAsk("ask").Result);
                    _api.Send("notify");
                    _api.Send("send");
                    break;
                case '7':
                    // Closes the API made by the last press of 5.
                    _api.Close();
                    break;
                case '6':
                    try
                    {
                        // No host serves the box name "NobodyBox", so the constructor throws
                        // InterfaceHostNotFoundException and only its message is traced.
                        new EngineTestAPI(this, "NobodyBox");
                    }
                    catch (Pelredex.InterfaceAPI.InterfaceHostNotFoundException e)
                    {
                        Trace(e.Message);
                    }
                    break;
            }
        }

        protected override void OnScreenResizeEventOverride()
        {
            // Traces the new physical size in the form "Resized <width>x<height>".
            Trace("Resized " + Screen.PhysicalWidth + "x" + Screen.PhysicalHeight);
        }
    }
}
