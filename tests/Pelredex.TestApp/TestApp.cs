using System.Threading.Tasks;
using Pelredex.Attributes;
using Pelredex.Graphics;

[assembly: PelredexUID("5b0f2a4e-1c1d-4c53-9d55-7d1a3f0c2b11")]

namespace Pelredex.TestApp
{
    /// <summary>
    /// An app as an author writes one: it shows one screen with a label and a button and counts the
    /// presses of the button.
    /// </summary>
    [AppDescription("Test App")]
    public class TestApp : MExtendedThreadApp
    {
        private int _presses;

        protected override async Task MainOverride()
        {
            var label = new TextBlock { Text = "Hello from the test app" };
            var button = new Button { Text = "Press me" };
            button.Pressed += (s, e) => label.Text = "Pressed " + ++_presses;
            var panel = new StackPanel();
            panel.Children.Add(label);
            panel.Children.Add(button);
            Screen.Content = panel;
            FlushGraphics();
            while (true)
                await Wait();
        }
    }
}
