/*
 * Delegate for an event that hands a list of DrabeRen to its handler.
 */
using System.Collections.Generic;

using ObdeNix.Data;

namespace ObdeNix.Controls
{
    public delegate void ReturnListEvent(object sender, List<DrabeRen> server);
}
