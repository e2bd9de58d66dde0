/*
 * Holds the notice server's JSON reply as filled by JsonUtility and converts it into Lua tables
 * for the event fired by GetNoticeInfo. Each notice's info text is URL-unescaped when copied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;

[Serializable]
public class NoticeJsonResult
{
    public int result;
    public string error;
    public List<NoticeContent> content;

    public LuaTable MakeTable()
    {
        LuaTable result = ZBSingleton<LuaManager>.Ins.NewLuaTable();
        result["result"] = this.result;
        result["error"] = this.error;
        if (content != null)
        {
            LuaTable table = ZBSingleton<LuaManager>.Ins.NewLuaTable();
            for (int i = 0; i < content.Count; ++i)
            {
                LuaTable tmpTable = content[i].MakeTable(); 
                // Lua arrays start at 1, so notice i is stored at i+1; the child handle is
                // disposed once the parent table holds it.
                table[i+1] = tmpTable;
                tmpTable.Dispose();
            }
            result["content"] = table;
            table.Dispose();
        }
        return result;
    }
}

[Serializable]
public class NoticeContent
{
    public int timeStamp;
    public string info;
    public LuaTable MakeTable()
    {
        LuaTable result = ZBSingleton<LuaManager>.Ins.NewLuaTable();
        result["timeStamp"] = timeStamp;
        result["info"] = UnityEngine.WWW.UnEscapeURL(info);
        return result;
    }
}
