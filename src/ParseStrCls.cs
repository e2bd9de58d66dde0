/*
 * Two plain containers for parsed text: CsvSplitLines keeps a row-by-column string grid that Init
 * must size before SetLine fills it, and NoticeFormatStr splits a string list into a key and its
 * format arguments.
 */
using System;
using System.Collections.Generic;

public class CsvSplitLines
{
    string[,] lineData;
    public int column;
    public int row;

    public string Get(int _row, int _column)
    {
        // A row or column at or past the size gives an empty string instead of throwing.
        return (_row < row && _column < column) ? lineData[_row, _column] : string.Empty;
    }

    public void Init(int _row, int _column)
    {
        row = _row;
        column = _column;
        lineData = new string[row, column];
    }

    /// <summary>
    /// line must not be longer than column; cells past line's length keep their previous value.
    /// </summary>
    public void SetLine(int index, string[] line)
    {
        for (int i = 0; i < line.Length; ++i)
        {
            lineData[index, i] = line[i];
        }
    }
}

public class NoticeFormatStr
{
    public string strKey;
    public List<string> formatArgsList = new List<string>();
    /// <summary>
    /// The first entry becomes strKey and the rest are appended; the list isn't cleared, so a
    /// second call adds to earlier args. Example: [k, a, b] gives key k and args a, b.
    /// </summary>
    public bool ParseStringInfo(List<string> strArgs)
    {
        if (strArgs.Count <= 0)
        {
            return false;
        }

        strKey = strArgs[0];

        for (int i = 1; i < strArgs.Count; ++i)
        {
            formatArgsList.Add(strArgs[i]);
        }

        return true;
    }

    public int GetArgsCount()
    {
        return formatArgsList.Count;
    }

    public string GetArgAt(int index)
    {
        if (index >= formatArgsList.Count)
        {
            return string.Empty;
        }
        return formatArgsList[index];
    }
}
