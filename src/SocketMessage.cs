using System;
using UnityEngine;

/// <summary>
/// This is an important class to build request and response from
/// and to socket server.
/// </summary>
[Serializable]
public class SocketMessage
{

    /// <summary>
    /// JsonUtility serializes public fields by name, so "e" and "m" are the JSON keys the server
    /// sees.
    /// </summary>
    public string e;
    public string m;

    /// <summary>
    /// This is the constructor which will initialize fields.
    /// </summary>
    /// <param name="sEvent">S event.</param>
    /// <param name="sMessage">S message.</param>
    public SocketMessage(string sEvent, string sMessage)
    {
        e = sEvent;
        m = sMessage;
    }

    /// <summary>
    /// This method returns the json string representation of the 
    /// socket message.
    /// </summary>
    /// <returns>The socket message.</returns>
    public byte[] GetSocketMessage()
    {
        // The JSON goes out as UTF-8 in a binary frame.
        return System.Text.Encoding.UTF8.GetBytes(ToJsonString());
    }

    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}
