/*
 * Routes each reply from the headset service to the one handler registered for its message name,
 * passing the reply's Parameter; a reply with no handler is ignored.
 */
using System;
using System.Collections.Generic;

public class ProtoManager
{
    public static readonly ProtoManager Instance = new ProtoManager();

    private readonly Dictionary<string, Action<Parameter>> handlers = new Dictionary<string, Action<Parameter>>();

    public void AddDelegateToDic(string message, Action<Parameter> handler)
    {
        lock (handlers)
        {
            // Registering again for the same message replaces the earlier handler.
            handlers[message] = handler;
        }
    }

    public void RemoveDelegateToDic(string message)
    {
        lock (handlers)
        {
            handlers.Remove(message);
        }
    }

    public void OnReceive(ProtoClass reply)
    {
        Action<Parameter> handler;
        lock (handlers)
        {
            handlers.TryGetValue(reply.message, out handler);
        }
        // The handler is invoked outside the lock, so it may add or remove handlers itself.
        handler?.Invoke(reply.parameter);
    }
}
