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
    /// Callers receive null here, not an empty list.
    /// </summary>
    static public List<SimpleManagerDataItem> GetClientAllDataItems()
    {
        return null;
    }
}
