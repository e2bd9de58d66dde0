/// <summary>
/// Target type of the card being played; Lua passes it as an int (CmdBattleCard.SetTargetType).
/// </summary>
public enum TargetEnum
{
    TARGET_TYPE_SINGLE,
    TARGET_TYPE_ALL,
    TARGET_TYPE_SELF,
}
