/*
 * Payload of a ProtoClass; JsonUtility maps the fields to JSON keys ipd and appType.
 */
using System;

[Serializable]
public class Parameter
{
    public double ipd;
    public int appType;
}
