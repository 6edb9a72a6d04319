/*
 * Logs a message prefixed with the sender's type name, or with empty brackets when the sender is
 * null.
 */
using UnityEngine;

public class PiLog
{
    public static void i(object sender, string message)
    {
        Debug.Log("[" + (sender == null ? "" : sender.GetType().Name) + "] " + message);
    }
}
