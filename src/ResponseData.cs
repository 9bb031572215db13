using GARRIVAN;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Holds a response's code, message and JSON data; Success is true only when the code is 0.
/// </summary>
public struct ResponseData
{
    public int Code;
    public string Message;
    public JObject Data;
    public bool Success => Code == 0;
}
