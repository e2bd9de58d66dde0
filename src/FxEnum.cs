/// <summary>
/// Built-in effects of FxDefines; COUNT sizes its tables and stays last.
/// </summary>
public enum FxEnum
{
    LvUp,
    FuhuoFx,
    TeshuConlFx,
    COUNT,
}
