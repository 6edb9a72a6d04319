using System;
using System.IO;
using System.Net.Sockets;
using UnityEngine;

public class ConnectToServer
{
    private static readonly ConnectToServer instance = new ConnectToServer();

    // The headset's system service on this machine.
    public string Host = "127.0.0.1";
    public int Port = 9527;

    private readonly object sendLock = new object();

    public static ConnectToServer GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Sends one JSON line and hands the one-line reply to ProtoManager before it returns. A message
    /// that can't be sent is logged and dropped.
    /// </summary>
    public void SendMessage(ProtoClass proto)
    {
        lock (sendLock)
        {
            string reply;
            try
            {
                using (var client = new TcpClient(Host, Port))
                {
                    var writer = new StreamWriter(client.GetStream());
                    writer.WriteLine(JsonUtility.ToJson(proto));
                    writer.Flush();
                    reply = new StreamReader(client.GetStream()).ReadLine() ?? throw new IOException("no reply");
                }
            }
            catch (Exception e)
            {
                PiLog.i(this, proto.message + " dropped: " + e.Message);
                return;
            }
            ProtoManager.Instance.OnReceive(JsonUtility.FromJson<ProtoClass>(reply));
        }
    }
}
