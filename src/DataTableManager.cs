/*
 * Loads every data table named in a binary index into a Lua table, keyed by the class name each
 * table's content reports. LoadAllTable reads the index, fetches each table through
 * loadTableDataFile and hands it to appendSingleTable, stopping at the first failure.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using LuaInterface;
using Object = UnityEngine.Object;

public static class DataTableManager {
    private const string TABLE_DATA_ROOT = "TableData/";
    private const string TABLE_DATA_POSTFIX = ".bytes";

    public static byte[] loadTableDataFile(string filename) {
        // Example: table name Item resolves to TableData/Item.bytes, read from the VFS in release
        // mode and from streaming assets otherwise.
        var fullName = TABLE_DATA_ROOT + filename + TABLE_DATA_POSTFIX;
        if (BuildSetting.ReleaseMode) {
            return ZBSingleton<VFSManager>.Ins.ReadBytes(fullName);
        }
        return BaseHelper.ReadStreamingAssetByte(fullName, true);
    }

    public static bool LoadAllTable(LuaTable globalTable) {
        var sw = new Stopwatch();
        sw.Start();
        var result = true;
        var listData = loadTableDataFile("list");
        if (listData != null) {
            using (var br = new BinaryReader(new MemoryStream(listData))) {
                // The index holds a 16-bit entry count, then for each entry a 16-bit byte length
                // and that many name bytes, decoded with the platform default encoding.
                var length = br.ReadUInt16();
                for (var i = 0; i < length; i++) {
                    var len = br.ReadUInt16();
                    var bytes = br.ReadBytes(len);
                    var tableName = Encoding.Default.GetString(bytes);
                    var content = loadTableDataFile(tableName);
                    if (content == null) {
                        result = false;
                        break;
                    }
                    if (!appendSingleTable(globalTable, content, tableName)) {
                        result = false;
                        break;
                    }
                }
            }
        }
        else {
            result = false;
        }
        // The package unload and the disposal of globalTable happen on success and failure alike.
        ZBSingleton<VFSManager>.Ins.UnloadPackage("TableData");
        globalTable.Dispose();
        sw.Stop();
        UnityEngine.Debug.LogWarningFormat("[TB][{0}]ms", sw.ElapsedMilliseconds);
        return result;
    }

    private static bool appendSingleTable(LuaTable globalTable, byte[] content, string fileName) {
        var subTbl = ZBSingleton<LuaManager>.Ins.NewLuaTable();
        // FillTable returns the table's class name; a null or empty name marks the content as
        // unreadable and makes this method return false.
        var tableClassname = subTbl.FillTable(content);
        if (!string.IsNullOrEmpty(tableClassname)) {
            globalTable[tableClassname] = subTbl;
        }
        else {
            UnityEngine.Debug.LogErrorFormat("[Table Data] FillTable Failed [{0}]", fileName);
        }
        subTbl.Dispose();
        return !string.IsNullOrEmpty(tableClassname);
    }
}
