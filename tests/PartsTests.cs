/*
 * Checks two parts apart from the scene: a request through a local HeadsetService reaching the
 * handler registered for its message, and the language table read from the streaming-assets
 * folder. Parallel test runs are turned off for the whole assembly because the tests share static
 * state, such as the stub engine's object list and the redirected Console.Error.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PartsTests
{
    [Fact]
    public void ServiceReplyReachesTheHandlerOfItsMessage()
    {
        using (var service = new HeadsetService(1, 64, 0))
        {
            ConnectToServer.GetInstance().Port = service.port;
            Parameter received = null;
            // Only getIpd has a handler here, so whatever comes back for setIpd leaves received
            // null.
            ProtoManager.Instance.AddDelegateToDic(ProtoSocket.getIpd, parameter => received = parameter);
            ConnectToServer.GetInstance().SendMessage(new ProtoClass { message = ProtoSocket.setIpd, parameter = new Parameter { ipd = 66 } });
            Assert.Null(received);
            ConnectToServer.GetInstance().SendMessage(new ProtoClass { message = ProtoSocket.getIpd, parameter = new Parameter() });
            // The handler is removed before the assertion, so a failure cannot leave it registered
            // for later tests; received already holds the getIpd reply, which should carry the 66
            // set above.
            ProtoManager.Instance.RemoveDelegateToDic(ProtoSocket.getIpd);
            Assert.Equal(66, received.ipd);
        }
    }

    [Fact]
    public void LanguageTableIsLoaded()
    {
        // A fresh empty folder, so the file written below is the only language file there to
        // parse.
        Application.streamingAssetsPath = Directory.CreateTempSubdirectory().FullName;
        var languages = LanguageManager.GetInstance();
        string folder = Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "Language")).FullName;
        // The file is named after the current language; "note=a=b" checks that a line splits at
        // its first '=' only, giving key note and value a=b.
        File.WriteAllLines(Path.Combine(folder, languages.GetLanguage() + ".txt"), new[] { "title=Eye tracking", "note=a=b" });
        languages.Parse();
        Assert.Equal("Eye tracking", languages.Texts["title"]);
        Assert.Equal("a=b", languages.Texts["note"]);
    }
}
