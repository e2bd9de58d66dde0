/// <summary>
/// Holds counters for received and sent bytes and packets, processed protos and actor enters and
/// leaves, plus the game time of the last update. Set copies another instance's counters as a
/// baseline; Rec, once at least one second has passed since the last stamp, replaces each counter
/// with the source's value minus the stored one. Both restamp the time. ToString shows these fields
/// next to the lobby socket's total bytes.
/// </summary>
public class NetworkStatics
{
	// 获取到的数据
	public ulong RecvBytes = 0;
	public ulong SendBytes = 0;
	public ulong RecvPackets = 0;
	public ulong SendPackets = 0;
	public ulong ProcessedProtos = 0;
	public ulong ActorEnters = 0;
	public ulong ActorLeaves = 0;

	public float NetworkStaticsUpdateTick = 0f;

    /// <summary>
    /// 复制一个网络状态
    /// </summary>
    /// <param name="source"></param>
	public void Set(NetworkStatics source)
	{
		RecvBytes = source.RecvBytes;
		SendBytes = source.SendBytes;
		RecvPackets = source.RecvPackets;
		SendPackets = source.SendPackets;
		ProcessedProtos = source.ProcessedProtos;
		ActorEnters = source.ActorEnters;
		ActorLeaves = source.ActorLeaves;

		NetworkStaticsUpdateTick = UnityEngine.Time.time;
	}

    /// <summary>
    /// 每隔1秒刷新
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
	public bool Rec(NetworkStatics source)
	{
		if (UnityEngine.Time.time - NetworkStaticsUpdateTick >= 1f)
		{
			// With 5000 stored and 8000 in source, RecvBytes becomes 3000, so the field then holds
			// a difference rather than a running count.
			RecvBytes = source.RecvBytes - RecvBytes;
			SendBytes = source.SendBytes - SendBytes;
            RecvPackets = source.RecvPackets - RecvPackets;
			SendPackets = source.SendPackets - SendPackets;
			ProcessedProtos = source.ProcessedProtos - ProcessedProtos;
			ActorEnters = source.ActorEnters - ActorEnters;
			ActorLeaves = source.ActorLeaves - ActorLeaves;

			NetworkStaticsUpdateTick = UnityEngine.Time.time;

			return true;
		}

		return false;
	}

	public override string ToString()
	{
		NetworkStatics _stat = TcpManager.Ins.GetTotalStatics(TcpSocketType.LOBBY);

		// Integer division by 1000 drops the remainder, so 2999 bytes shows as 2 KB.
		return string.Format("合计[收({0:0,0} KB) 发({1:0,0} KB)] 字节流量[收({2:0,#0}) 发({3:0,#0})] 包流量[收({4}/{6}) 发({5})] 角色[进({7:#0#}) 出({8:#0#})]",
			_stat.RecvBytes / 1000,
			_stat.SendBytes / 1000,
			RecvBytes,
			SendBytes,
			RecvPackets,
			SendPackets,
			ProcessedProtos,
			ActorEnters,
			ActorLeaves);
	}
}
