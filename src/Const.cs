/*
 * Shared numeric constants for movement speed, actor state, status bit flags, routing targets,
 * gesture types and socket error codes; being consts, their values are embedded into other
 * assemblies when those are built.
 */
using UnityEngine;
using LuaInterface;

public class Const
{
	public const float playerSpeed = 5f;
	public const float actorSpeed = 3f;

	public const uint ACTOR_ALIVE = 0x00u;
	public const uint ACTOR_DIE = 0x01u;
	public const uint ACTOR_SOUL = 0x02u;
	public const uint DIR_ROUTING = 0x03u;

	/// <summary>
	/// Every one of the 32 bits is set, so this value contains each single-bit MCBITMAS flag listed
	/// below it.
	/// </summary>
	public const uint MCBITMAS_DIE = 0xffffffffu;
	public const uint MCBITMAS_DAZZED = 0x01u;
	public const uint MCBITMAS_IMMUTE = 0x02u;
	public const uint MCBITMAS_IMMOBILE = 0x04u;
	public const uint MCBITMAS_IMMOBILE_MECHANIC = 0x08u;
	public const uint MCBITMAS_IMCASTSPELL = 0x10u;

	public const short SCENE_ROUTING = 0;
	public const short WORLD_ROUTING = 1;
	public const short GATE_ROUTING = 2;

	public const short GATE_HEAD_CTL_ID1 = 1;

    /// <summary>
    /// The nonzero values 1, 2 and 4 are distinct single bits.
    /// </summary>
    public const uint GESTURE_TYPE_NONE = 0;
    public const uint GESTURE_TYPE_SWIPE_SCREEN = 1;
    public const uint GESTURE_TYPE_DB_SWIPE_SCREEN = 2;
    public const uint GESTURE_TYPE_PINCH = 4;

    /// <summary>
    /// Socket error codes run from 1 to 7 with no gaps and no repeats.
    /// </summary>
    public const int SOCKET_READ_POOL_SELECTERROR = 1;
    public const int SOCKET_RECV_SIZE_NOT_MATCH = 2;
    public const int SOCKET_RECV_EXCEPTION = 3;
    public const int SOCKET_RECV_TIMEOUT = 4;
    public const int SOCKET_BAD_PACKAGE = 5;
	public const int SOCKET_SEND_EXCEPTION = 6;
	public const int SOCKET_SEND_LENGTH_NOTMATCH = 7;
}
