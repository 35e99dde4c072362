/*
 * Lists three client states: running, waiting or disconnected.
 */
using ObdeNix.PelredexObjects;

namespace ObdeNix.Client
{
    public enum ClientState
    {
        Running,
        Waiting,
        Disconnected
    }
}
