using System;

/// <summary>
/// This is the clas which will send message to the socket server.
/// </summary>
public class SocketUtils
{

    /// <summary>
    /// This function will send request to the socket sever.
    /// </summary>
    /// <param name="sEvent">Event request will bhe send through.</param>
    /// <param name="sMessage">Message contains some json data.</param>

    public static void SendMessage(string sEvent, string sMessage)
    {
        // Every failure is logged and swallowed, so callers are never told a send failed.
        try
        {
            SocketMessage socketMessage = new SocketMessage(sEvent, sMessage);
            // GetSocket creates and connects a socket if none exists.
            SocketFactory.GetSocket().WebSocket.Send(socketMessage.GetSocketMessage());
        }
        catch (Exception ex)
        {
            Util.ShowLogs("Failed to send socket message having error : " + ex);
        }
    }
}
