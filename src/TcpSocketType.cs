/// <summary>
/// An enum of TCP socket kinds whose only member is LOBBY.
/// </summary>
public enum TcpSocketType
{
    LOBBY,
}
