// Stand-in for the headset's system service: a TCP server on loopback that keeps the app type and
// the IPD in mm, and answers each one-line JSON request with one line.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

public class HeadsetService : IDisposable
{
    public int appType;
    public double ipd;
    public readonly int port;
    private readonly TcpListener listener;

    public HeadsetService(int appType, double ipd, int port)
    {
        this.appType = appType;
        this.ipd = ipd;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        try
        {
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    writer.WriteLine(Answer(JsonNode.Parse(new StreamReader(client.GetStream()).ReadLine())));
                }
            }
        }
        catch (Exception e) when (e is SocketException || e is InvalidOperationException)
        {
            // The listener was stopped.
        }
    }

    private string Answer(JsonNode request)
    {
        string message = (string)request["message"];
        if (message == "setIpd")
        {
            ipd = (double)request["parameter"]["ipd"];
            Console.WriteLine("service IPD: " + ipd + " mm");
        }
        return new JsonObject
        {
            ["message"] = message,
            ["ready"] = true,
            ["parameter"] = new JsonObject { ["ipd"] = ipd, ["appType"] = appType }
        }.ToJsonString();
    }

    public void Dispose()
    {
        listener.Stop();
    }
}
