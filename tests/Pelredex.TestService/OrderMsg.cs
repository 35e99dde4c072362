using Pelredex.InterfaceAPI;

namespace Pelredex.TestService
{
    /// <summary>
    /// The message of a small order service's API, as a service author writes one: OpenItem's
    /// ProcessAssembly turns it into C# source.
    /// </summary>
    public class OrderMsg : IntMessage
    {
        public OrderMsg(int orderId, string item)
        {
            OrderId = orderId;
            Item = item;
        }

        public int OrderId { get; set; }

        public string Item { get; private set; }

        public OrderState State { get; set; }
    }

    public enum OrderState
    {
        New,
        Paid
    }
}
