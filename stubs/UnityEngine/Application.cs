// Stand-in for UnityEngine.Application.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string streamingAssetsPath = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");

        // Set by Quit; whoever steps the frames stops on it.
        public static bool isQuitting;

        public static void Quit()
        {
            isQuitting = true;
        }
    }
}
