// Stand-in for the headset SDK's PVRSession: it keeps the headset's int settings and prints each.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PVR.Unity
{
    public class PVRSession : MonoBehaviour
    {
        public static PVRSession instance;
        public readonly Dictionary<string, int> intConfig = new Dictionary<string, int>();

        private void Awake()
        {
            instance = this;
        }

        public void setIntConfig(string key, int value)
        {
            intConfig[key] = value;
            Console.WriteLine("headset setting: " + key + " = " + value);
        }
    }
}
