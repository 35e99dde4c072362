/*
 * Runs a test service that publishes a duplex interface and opens inner port 7001, then loops on
 * Wait for the rest of its life. Messages from subscribers go through OnMessage, which picks a
 * reply by their text. Port data is traced and sent back unchanged on the connection it came from.
 * EngineTestAPI wraps the subscriber side, giving apps calls that block, calls that await, and
 * plain sends, plus an event for incoming messages.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Pelredex.InterfaceAPI;
using Pelredex.Subcore;

namespace Pelredex.EngineTestService
{
    public class TestMessage : IntMessage
    {
        public string Text;
    }

    /// <summary>
    /// A service as an author writes one: it publishes "EngineTestBox" and answers what its
    /// subscribers send, and it echoes what clients send to its inner port 7001. It reports what
    /// happens with Trace.
    /// </summary>
    [StaticLibrary]
    public class EngineTestService : PelredexService
    {
        public const string BoxName = "EngineTestBox";

        protected override async Task Main()
        {
            var box = PelredexInterface.PublishInterface(this, BoxName, InterfaceAttrs.Duplex);
            // The cast assumes every message on this box is a TestMessage; a message of any other
            // type makes the handler throw InvalidCastException.
            box.MessageReceived += (s, e) => OnMessage(box, (TestMessage)e.Value);
            box.Closed += (s, e) => Trace("Subscriber closed: " + e.Value);

            var port = RegisterInnerPort(7001);
            port.Registered += (s, e) => Trace("Port 7001: " + e.Value);
            port.DataReceived += (s, e) =>
            {
                Trace("Port data: " + Encoding.ASCII.GetString(e.Data, 0, e.Size));
                // Echoes the first e.Size bytes of the buffer, the same slice that was traced,
                // back to the connection the data came from.
                port.SendData(e.ConnectionId, e.Data, 0, e.Size);
            };
            // Main never returns, so the service stays in this wait loop.
            while (true)
                await Wait();
        }

        private void OnMessage(PelredexInterface box, TestMessage msg)
        {
            Trace("Service got: " + msg.Text);
            // Texts other than these three are traced and get no reply; "ask" reuses the incoming
            // message as the answer, while "send" builds a new message addressed by the sender's
            // subscriptionID.
            switch (msg.Text)
            {
                case "ask":
                    msg.Text = "answer";
                    msg.SendBack();
                    break;
                case "notify":
                    box.Notify(msg.subscriptionID, "note");
                    break;
                case "send":
                    box.Send(new TestMessage { Text = "pushed", subscriptionID = msg.subscriptionID });
                    break;
            }
        }
    }

    /// <summary>
    /// The client side of the service, as apps use it.
    /// </summary>
    public class EngineTestAPI : BaseAPI
    {
        public event Action<string> Received;

        public EngineTestAPI(MApp app, string name = EngineTestService.BoxName) : base(app, name)
        {
            // A message that is not a TestMessage, or whose Text is null, is reported as
            // "notification"; nothing is raised when no one listens to Received.
            subscribeInterface.MessageReceived += (s, e) => Received?.Invoke((e.Value as TestMessage)?.Text ?? "notification");
        }

        public string Ask(string text)
        {
            // Blocks for the reply and casts it, so a reply of another type throws.
            return ((TestMessage)subscribeInterface.Ask(new TestMessage { Text = text })).Text;
        }

        public async Task<string> SoftAsk(string text)
        {
            return ((TestMessage)await subscribeInterface.SoftAsk(new TestMessage { Text = text })).Text;
        }

        public void Send(string text)
        {
            subscribeInterface.Send(new TestMessage { Text = text });
        }
    }
}
