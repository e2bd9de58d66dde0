/*
 * Scene singleton for spell state. The first instance created becomes Ins and a later one only
 * logs; OnDestroy clears Ins only if it still refers to the destroyed instance. Beyond that, it
 * holds protected lock-time and last-spell fields and a static control mark, and it publishes
 * string error codes.
 */
using UnityEngine;

public class SpellManager : MonoBehaviourX
{
    private static SpellManager ins;
    public static SpellManager Ins
    {
        get { return ins; }
    }
    void Awake()
    {
        if (null != ins)
        {
            Debug.LogError("SpellManager Recreate!!");
            return;
        }
        ins = this;
    }

    void Start () {
		
	}
    void OnDestroy()
    {
		DestroyScope();
        if (ins == this)
        {
            ins = null;
        }
    }
    //由于手指按在施法键上不放 必须在一秒内松开。。所以释放技能时的锁定值至少一秒 所以这里利用时间锁定 并且阻止显示SpellError 协议
    protected float spellLockOverTime;
    protected uint lastSpellId = 0;
    /// <summary>
    /// Static, so it is shared by every SpellManager and outlives any single instance.
    /// </summary>
    private static uint masterSpellControlMark = 0;

    //技能常见错误码
    public static string SPELLHIT_WAIT_OVER = "SPELLHIT_WAIT_OVER";//等待技能冷却

    public static string SPELLHIT_CAST_DAZED = "SPELLHIT_CAST_DAZED";//技能
    public static string SPELLHIT_CAST_IMMUTE = "SPELLHIT_CAST_IMMUTE";//技能
    public static string SPELLHIT_CAST_IMCASTSPELL = "SPELLHIT_CAST_IMCASTSPELL";//技能

    public static string SPELLHIT_NORMAL_ATTACK_DISABLE = "SPELLHIT_NORMAL_ATTACK_DISABLE";//不能攻击 （buff)
    public static string SPELLHIT_NO_TARGET = "SPELLHIT_NO_TARGET";//需要选中敌方目标
    public static string SPELLHIT_CAST_WALL = "SPELLHIT_CAST_WALL";//技能施放时选中目标，被墙挡住
    public static string SPELLHIT_CAMP_INVALID = "SPELLHIT_CAMP_INVALID";//阵营不对
    public static string SPELLHIT_DISTANCE_SO_FAR = "SPELLHIT_DISTANCE_SO_FAR";//距离太远
    public static string SPELLHIT_DISTANCE_SO_NEAR = "SPELLHIT_DISTANCE_SO_NEAR";//距离太近

    public static string SPELLHIT_IN_CD = "SPELLHIT_IN_CD";//冷却中

    /// <summary>
    /// The stored value carries an IN_CD segment that the field name lacks, so compare against the
    /// field rather than against a string built from its name.
    /// </summary>
    public static string SPELLHIT_NO_RELACEMENT = "SPELLHIT_IN_CD_NO_RELACEMENT";//这个技能没有替代技能

    public static string SPELLHIT_NO_FP = "SPELLHIT_NO_FP";//没有行动力

    public static string SPELLHIT_NOT_IN_ZOMBIE_STANCE = "SPELLHIT_NOT_IN_ZOMBIE_STANCE";//使用弓弩技能，不在屠杀战姿中

    public static string SPELLHIT_SOURCE_IN_SAFE = "SPELLHIT_SOURCE_IN_SAFE";
    public static string SPELLHIT_TARGET_IN_SAFE = "SPELLHIT_TARGET_IN_SAFE";

    public static string SPELLHIT_WAIT_SVR_RSP = "SPELLHIT_WAIT_SVR_RSP";
    public static string SPELLHIT_PK_STATE_PEACE = "SPELLHIT_PK_STATE_PEACE";

    public static string SPELLHIT_PLAYER_HAVE_NO_SPELL = "SPELLHIT_PLAYER_HAVE_NO_SPELL";//玩家技能未学习

    public static string SPELLHIT_DISTANCE_CANNOT_MOVE_MECHANIC = "SPELLHIT_DISTANCE_CANNOT_MOVE_MECHANIC";

    public static string SPELLHIT_TAB_NO_TARGET = "SPELLHIT_TAB_NO_TARGET";
}
