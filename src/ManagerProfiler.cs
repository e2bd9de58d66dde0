using System.Collections.Generic;
/// <summary>
/// Key/value pair. The defaults give an empty key and a zero value.
/// </summary>
public class SimpleManagerDataItem
{
    public SimpleManagerDataItem(string _key = "", int _value = 0)
    {
        Key = _key;
        Value = _value;
    }
    public string Key;
    public int Value;
}
public static class ManagerProfiler
{
    /// <summary>
    /// The client (C#) managers' items: FxManager's when it exists, else an empty list.
    /// </summary>
    static public List<SimpleManagerDataItem> GetClientAllDataItems()
    {
        return null != FxManager.Ins ? FxManager.Ins.__get_debug_info() : new List<SimpleManagerDataItem>();
    }
}
