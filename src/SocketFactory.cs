using UnityEngine;

public class SocketFactory
{
    /// <summary>
    /// One shared socket, created lazily. After CloseSocket, the next GetSocket opens a new
    /// connection.
    /// </summary>
    static DalledorSocket socket = null;
	/// <summary>
	/// Gets or Create Web Socket Object
	/// </summary>
	/// <returns>The socket.</returns>
    public static DalledorSocket GetSocket()
    {
        if (socket == null)
        {
            socket = new DalledorSocket();
        }
        return socket;
    }

    /// <summary>
    /// Closes the socket.
    /// </summary>
    public static void CloseSocket()
    {
        if (socket != null)
        {
            socket.CloseSocketConnection();
            socket = null;
        }
    }
}
