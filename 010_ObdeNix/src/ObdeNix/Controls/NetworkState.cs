/*
 * Three network states, named by traffic-light colours red, yellow and green.
 */
namespace ObdeNix.Controls
{
    public enum NetworkState
    {
        Red,
        Yellow,
        Green
    }
}
