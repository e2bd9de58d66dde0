/// <summary>
/// Unity layer indexes by role, for use in masks and GameObject.layer; 30 and 31 are the top two of
/// Unity's 32 layers.
/// </summary>
public class LayersDefine {
    public const int Default = 0;
    public const int Ngui = 8;
    public const int MainPlayer = 9;
    public const int OtherPlayer = 10;
    public const int MonsterAndNPC = 11;
    public const int Hud = 12;
    public const int UI3DAvatar = 13;
    public const int Terrain = 14;
    public const int AnimInclude = 15;
    public const int AnimExclude = 16;
    public const int MainCamera = 17;
    public const int Hiden = 30;
    public const int Temp = 31;
}
