/*
 * Delegate for an event that hands one DrabeRen to its handler.
 */
using ObdeNix.Data;

namespace ObdeNix.Controls
{
    public delegate void ReturnEvent(object sender, DrabeRen server);
}
