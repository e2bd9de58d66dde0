/// <summary>
/// Used for adressing the grid world. MapGridCoord(x, y)
/// </summary>
public struct MapGridCoord
{
    /// <summary>
    /// Write through x and y rather than these fields: the properties refresh _hashCode, and the
    /// operators below set the fields and then call _updateHashCode themselves.
    /// </summary>
    public int _x;
    public int _y;
    private int _hashCode;

    public MapGridCoord(int x, int y)
    {
        _x = x;
        _y = y;
        // A struct constructor must assign every field before it can call an instance method, so
        // _hashCode is zeroed first.
        _hashCode = 0;
        _updateHashCode();
    }

    // Methods

    /// <summary>
    /// 因为hashCode需要使用，所以使用属性而不是公开属性
    /// </summary>
    public int x { 
        get { return _x; } 
        set { 
            _x = value; 
            _updateHashCode(); 
        } 
    }

    public int y {
        get { return _y; }
        set { 
            _y = value; 
            _updateHashCode(); 
        }
    }

    //! 哈希码生成
    private void _updateHashCode()
    {
        // Negative values are moved into a positive range, and x is shifted 14 bits above y; for
        // (3,-2), v1 = 3 << 14 = 49152 and v2 = 2 + 5000 = 5002, giving 54154.
        int v1 = (_x >= 0 ? _x : -_x + 10000) << 14;
        int v2 = _y >= 0 ? _y : -_y + 5000;
        _hashCode = v1 + v2;
    }

    /// <summary>
    /// Uses the same formula as _updateHashCode, so a hash for (x, y) can be computed without
    /// building a struct; it matches GetHashCode for a coordinate with those values.
    /// </summary>
    public static int MaskHashCode(int _x, int _y)
    {
        int v1 = (_x >= 0 ? _x : -_x + 10000) << 14;
        int v2 = _y >= 0 ? _y : -_y + 5000;
        return v1 + v2;
    }

    // interfaces

    public override bool Equals(object obj)
    {
        if (!(obj is MapGridCoord))
            return false;
        // Equality here compares only the cached hash, whereas == and != compare _x and _y
        // directly.
        return ((MapGridCoord)obj)._hashCode == _hashCode;
    }

    public bool Equals(MapGridCoord obj)
    {
        return obj._hashCode == _hashCode;
    }

    public override int GetHashCode()
    {
        return _hashCode;
    }

    /// <summary> 返回两点距离的平方 </summary>
    public int GetSquareDistance(MapGridCoord operB)
    {
        // Kept squared to avoid a square root; (1,2) to (4,6) gives 9 + 16 = 25.
        int deltaX = _x - operB._x;
        int deltaY = _y - operB._y;
        return deltaX * deltaX + deltaY * deltaY;
    }

    // operators

    public static MapGridCoord operator +(MapGridCoord l, MapGridCoord r)
    {
        // The parameterless constructor leaves _hashCode at 0, so each operator recomputes it
        // after setting the fields.
        MapGridCoord coord = new MapGridCoord();
        coord._x = l._x + r._x;
        coord._y = l._y + r._y;
        coord._updateHashCode(); // 哈希码生成
        return coord;
    }

    public static MapGridCoord operator -(MapGridCoord l, MapGridCoord r)
    {
        MapGridCoord coord = new MapGridCoord();
        coord._x = l._x - r._x;
        coord._y = l._y - r._y;
        coord._updateHashCode(); // 哈希码生成
        return coord;
    }

    public static MapGridCoord operator -(MapGridCoord r)
    {
        MapGridCoord coord = new MapGridCoord();
        coord._x = -r._x;
        coord._y = -r._y;
        coord._updateHashCode();
        return coord;
    }

    public static MapGridCoord operator *(MapGridCoord l, int k)
    {
        MapGridCoord coord = new MapGridCoord();
        coord._x = l._x * k;
        coord._y = l._y * k;
        coord._updateHashCode();
        return coord;
    }

    public static MapGridCoord operator /(MapGridCoord l, int k)
    {
        MapGridCoord coord = new MapGridCoord();
        // Integer division truncates toward zero, so (-3,5)/2 is (-1,2); k = 0 throws
        // DivideByZeroException.
        coord._x = l._x / k;
        coord._y = l._y / k;
        coord._updateHashCode();
        return coord;
    }

    public static bool operator ==(MapGridCoord l, MapGridCoord r)
    {
        return (l._x == r._x && l._y == r._y);
    }

    public static bool operator !=(MapGridCoord l, MapGridCoord r)
    {
        return (l._x != r._x || l._y != r._y);
    }

    // casts & stream
    public override string ToString()
    {
        return "(" + x + "," + y + ")";
    }
}
