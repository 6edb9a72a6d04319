using System;
using System.Collections.Generic;

public class EventManager
{
    private static readonly EventManager instance = new EventManager();

    private readonly Dictionary<EventType, EventHandler> listeners = new Dictionary<EventType, EventHandler>();

    public static EventManager GetInstance()
    {
        return instance;
    }

    public void AddListener(EventType type, EventHandler handler)
    {
        lock (listeners)
        {
            listeners.TryGetValue(type, out EventHandler current);
            listeners[type] = current + handler;
        }
    }

    public void RemoveListener(EventType type, EventHandler handler)
    {
        lock (listeners)
        {
            listeners.TryGetValue(type, out EventHandler current);
            listeners[type] = current - handler;
        }
    }

    /// <summary>
    /// Raises the listeners of the type as they stand now: one that a listener adds (a panel it
    /// shows) hears only the next event.
    /// </summary>
    public void EventListener(EventType type, object sender, EventArgs args)
    {
        EventHandler handler;
        lock (listeners)
        {
            listeners.TryGetValue(type, out handler);
        }
        handler?.Invoke(sender, args);
    }
}
