using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Proto dispatch of the game connection. The socket itself is not here: Receive is where the
/// socket's reader hands over each message. Messages are queued and their callbacks run on the main
/// thread by IncomingProtosCallback, once per frame.
/// </summary>
public class TcpManager
{
    private class Incoming
    {
        public TcpSocketType socket;
        public INetUnpackedCallBack callback;
        public bool later;
    }

    private static readonly TcpManager ins = new TcpManager();
    private readonly List<Incoming> incoming = new List<Incoming>();
    private readonly Dictionary<TcpSocketType, NetworkStatics> statics = new Dictionary<TcpSocketType, NetworkStatics>();
    private bool holdBack;

    public static TcpManager Ins
    {
        get { return ins; }
    }

    /// <summary>
    /// Decodes a received message body with the handler registered for its proto and queues the
    /// result; may be called from any thread.
    /// </summary>
    public void Receive(TcpSocketType socket, INetUnpackedCallBack handler, byte[] buff)
    {
        INetUnpackedCallBack unpacked = handler.Unpack(buff);
        lock (incoming)
        {
            NetworkStatics stat = GetTotalStatics(socket);
            stat.RecvBytes += (ulong)buff.Length;
            stat.RecvPackets++;
            if (unpacked != null)
            {
                incoming.Add(new Incoming { socket = socket, callback = unpacked });
            }
        }
    }

    /// <summary>
    /// Runs the queued callbacks in arrival order. After DelayLaterProtoCallback one call runs
    /// nothing, and the messages held then are handed on with laterProcess set.
    /// </summary>
    public void IncomingProtosCallback()
    {
        Incoming[] batch;
        lock (incoming)
        {
            if (holdBack)
            {
                holdBack = false;
                foreach (Incoming item in incoming)
                {
                    item.later = true;
                }
                return;
            }
            batch = incoming.ToArray();
            incoming.Clear();
        }
        foreach (Incoming item in batch)
        {
            item.callback.Callback(item.later);
            lock (incoming)
            {
                GetTotalStatics(item.socket).ProcessedProtos++;
            }
        }
    }

    public void DelayLaterProtoCallback()
    {
        lock (incoming)
        {
            holdBack = true;
        }
    }

    /// <summary>
    /// Drops every message not yet handed on.
    /// </summary>
    public void ClearCallBack()
    {
        lock (incoming)
        {
            incoming.Clear();
        }
    }

    public void DisconnectAndRelogin(string reason)
    {
        Debug.LogWarning("TcpManager disconnect: " + reason);
        ClearCallBack();
        Eventer.Fire("NetworkDisconnect", reason);
    }

    public NetworkStatics GetTotalStatics(TcpSocketType socket)
    {
        lock (statics)
        {
            NetworkStatics stat;
            if (!statics.TryGetValue(socket, out stat))
            {
                stat = new NetworkStatics();
                statics.Add(socket, stat);
            }
            return stat;
        }
    }
}
