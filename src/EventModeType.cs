/// <summary>
/// Event mode flag; NONE, being zero, is the default value.
/// </summary>
public enum EventModeType
{
    NONE,
    ASSIGN,
}
