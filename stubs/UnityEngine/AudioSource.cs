// Stand-in for UnityEngine.AudioSource: playing prints the sound.
using System;

namespace UnityEngine
{
    public class AudioSource : Component
    {
        public int timesPlayed;

        public void Play()
        {
            timesPlayed++;
            Console.WriteLine("sound: " + gameObject.name);
        }
    }
}
