/*
 * Keeps at most one handler per event name. Adding a handler under an existing name replaces the
 * old one, firing an unregistered name does nothing, and handlers receive a null sender.
 */
using System;
using System.Collections.Generic;

namespace ObdeNix
{
  static class GlobalEvents
  {
    static private Dictionary<String, EventHandler> _listners = new Dictionary<string, EventHandler>();

    public static void AddListener(String name, EventHandler handler) {
      if (_listners.ContainsKey(name))
        _listners.Remove(name);
      _listners.Add(name, handler);
    }

    public static void FireEvent(String name, EventArgs args) {
      EventHandler handler;
      if (_listners.TryGetValue(name, out handler))
        handler(null, args);
    }
  }
}
