using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// Plays the engine: starts the headset service stand-in, builds the scene and runs its frames about
/// 60 times a second, one typed command a frame, until the program quits.
/// </summary>
public class Program
{
    public static void Main(string[] args)
    {
        int appType = args.Length > 0 ? int.Parse(args[0]) : 1;
        double ipd = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 64;
        int port = args.Length > 2 ? int.Parse(args[2]) : ConnectToServer.GetInstance().Port;
        using (var service = new HeadsetService(appType, ipd, port))
        {
            ConnectToServer.GetInstance().Port = service.port;
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var scene = new Scene();
            string shown = null;
            while (!Application.isQuitting && !lines.IsCompleted)
            {
                if (lines.TryTake(out string command))
                {
                    if (command.Trim() == "quit")
                    {
                        break;
                    }
                    // The frame of the command, then one in which what it pressed is let go.
                    scene.Run(command);
                    scene.Step();
                }
                scene.Step();
                if (scene.Shown != shown)
                {
                    shown = scene.Shown;
                    Console.WriteLine("panel: " + shown);
                }
                Thread.Sleep(16);
            }
            Engine.Shutdown();
        }
    }
}
