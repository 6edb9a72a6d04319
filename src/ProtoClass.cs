/*
 * One JSON message exchanged with the headset service, with its parameters.
 */
using System;

[Serializable]
public class ProtoClass
{
    public string message;
    public bool ready;
    public Parameter parameter;
}
