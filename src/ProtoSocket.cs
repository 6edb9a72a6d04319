/// <summary>
/// Message names sent in ProtoClass.message and used as ProtoManager handler keys.
/// </summary>
public static class ProtoSocket
{
    public const string getAppType = "getAppType";
    public const string getIpd = "getIpd";
    public const string setIpd = "setIpd";
}
