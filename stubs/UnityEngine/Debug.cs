// Stand-in for UnityEngine.Debug: the log goes to standard error, apart from what the screen shows.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
