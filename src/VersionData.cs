/// <summary>
/// A version a.b.c.d. a.b is the binary version: a client only takes patches within its own
/// binary version and needs a new install to change it. c counts major patches (a.b.c.0) and d the
/// minor patches after each one, so a patch chain steps to a.b.c.0 before a.b.c.x.
/// </summary>
public class VersionData
{
    private readonly int[] values = new int[4];

    public VersionData()
    {
    }

    public VersionData(int[] v)
    {
        for (int i = 0; v != null && i < values.Length && i < v.Length; i++)
        {
            values[i] = v[i];
        }
    }

    public VersionData(VersionData other)
    {
        SetValue(other);
    }

    /// <summary>
    /// Parses "a.b.c.d" (four non-negative integers); on failure returns false and keeps the value.
    /// </summary>
    public bool Load(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        string[] parts = text.Trim().Split('.');
        if (parts.Length != values.Length)
        {
            return false;
        }
        int[] parsed = new int[values.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            if (!int.TryParse(parts[i], out parsed[i]) || parsed[i] < 0)
            {
                return false;
            }
        }
        parsed.CopyTo(values, 0);
        return true;
    }

    public void SetValue(VersionData other)
    {
        other.values.CopyTo(values, 0);
    }

    public VersionData Clone()
    {
        return new VersionData(this);
    }

    public bool Equals(VersionData other)
    {
        return !ReferenceEquals(other, null) && Compare(other) == 0;
    }

    /// <summary>
    /// Strictly newer than other.
    /// </summary>
    public bool Great(VersionData other)
    {
        return Compare(other) > 0;
    }

    /// <summary>
    /// Keeps the binary version a.b: a.b.c.d becomes a.b.0.0.
    /// </summary>
    public void NormalizeToBinaryVersion()
    {
        values[2] = 0;
        values[3] = 0;
    }

    /// <summary>
    /// a.b.c.d becomes the major version a.b.c.0.
    /// </summary>
    public void NormalizeToMajorVersion()
    {
        values[3] = 0;
    }

    public bool IsMajorVersion()
    {
        return values[3] == 0;
    }

    public override string ToString()
    {
        return string.Join(".", values);
    }

    private int Compare(VersionData other)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] != other.values[i])
            {
                return values[i].CompareTo(other.values[i]);
            }
        }
        return 0;
    }
}
