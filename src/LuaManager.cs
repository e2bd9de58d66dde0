/*
 * Owns the single Lua state. Init creates or replaces it, LoadFile and DoFile read Lua files and
 * compile or run them in it, StartLua runs Boot.lua and binds the per-frame UpdateLua function,
 * and UpdateLua forwards frame timing to Lua. Files come from the VFS in release builds and from
 * streaming assets otherwise. A count of files and bytes read since the last Init is logged when
 * StartLua finishes, and IsLuaStarted is true only while a bound UpdateLua function exists.
 */
using UnityEngine;
using System.IO;
using LuaInterface;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class LuaManager : ZBSingleton<LuaManager>
{
    LuaState luaState = null;
    LuaFunction updateFunction = null;
    LuaFunction recentLoadedChunck = null;
    /// <summary>
    /// Realtime recorded by StartLua; UpdateLua measures its tick from here.
    /// </summary>
    float lastTime;

    const string LUA_SCRIPT_ROOT = "LuaScript/";
    public const string LUA_SCRIPT_VFS_SOURCE_NAME = "LuaScript";
    public const string LUA_SCRIPT_VFS_BC32_NAME = "LuaScript32";
    public const string LUA_SCRIPT_VFS_BC64_NAME = "LuaScript64";
    public const string LUA_SCRIPT_VFS_BYTECODE_TRANSFER_NAME = "BCTrans";

    /// <summary>
    /// Files and bytes loaded since the last Init, shown in the StartLua log line.
    /// </summary>
    uint luaLoadBytes = 0;
    uint luaLoadFiles = 0;

    public void Init()
    {
        luaLoadBytes = 0;
        luaLoadFiles = 0;

        if (luaState == null)
        {
            luaState = new LuaState();
        }
        else
        {
            // The old state is closed before the new one is made; updateFunction is cleared
            // because it belonged to the closed state, which also makes IsLuaStarted false until
            // StartLua runs again.
            luaState.Close();
            // The cached key refs belong to the closed state.
            LuaTable.Reset();
            updateFunction = null;
            luaState = new LuaState();
            LuaFunSet.Init(); //  重新加载表状态
        }
    }

    // For dynamic create Lua Chunk in some case.
    public object[] DoString(string str)
    {
        // Runs the string as a chunk named "chunk" and returns its results.
        return luaState.DoString(str, "chunk");
    }

    public LuaState GetLuaState()
    {
        return luaState;
    }

    public LuaTable NewLuaTable()
    {
        return luaState.NewTable();
    }

    /// <summary>
    /// Releases the chunk kept from the last LoadFile, then the given function; either may be null.
    /// </summary>
    public void DisposeChunk(LuaFunction func){
        if(null != recentLoadedChunck){
            recentLoadedChunck.Dispose();
            recentLoadedChunck = null;
        }
        if(null != func){
            func.Dispose();
        }
    }

    /// <summary>
    /// Compiles without running. Paths are relative to LuaScript/ and the chunk name is the file
    /// name alone, so ui/Login.lua loads LuaScript/ui/Login.lua as Login.lua. The result is also
    /// kept in recentLoadedChunck so DisposeChunk can release it; null means the file was not
    /// found.
    /// </summary>
    public LuaFunction LoadFile(string filename)
    {
        string luaFilePath = LUA_SCRIPT_ROOT + filename;
        string chunkname = Path.GetFileName(filename);

        // BuildSetting.ReleaseMode picks the source: VFSManager in release, streaming assets
        // otherwise.
        if (BuildSetting.ReleaseMode)
        {
            byte[] luaBytecode = VFSManager.Ins.ReadBytes(luaFilePath);
            if(null != luaBytecode)
            {
                luaLoadFiles++;
                luaLoadBytes += (uint)luaBytecode.Length;
                recentLoadedChunck = luaState.LoadBuffer(luaBytecode, chunkname);
                return recentLoadedChunck;
            }
        }
        else
        {
            var bytecode = BaseHelper.ReadStreamingAssetByte(luaFilePath, true);
            if (bytecode != null)
            {
                luaLoadFiles++;
                luaLoadBytes += (uint)bytecode.Length;
                recentLoadedChunck = luaState.LoadBuffer(bytecode, chunkname);
                return recentLoadedChunck;
            }
        }

        return null;
    }

    /// <summary>
    /// Same lookup as LoadFile, but runs the chunk at once and returns its results; a missing file
    /// logs a warning and returns null.
    /// </summary>
    public object[] DoFile(string filename)
    {
        string luaFilePath = LUA_SCRIPT_ROOT + filename;
        string chunkname = Path.GetFileName(filename);

        if (BuildSetting.ReleaseMode)
        {
            byte[] luaBytecode = VFSManager.Ins.ReadBytes(luaFilePath);
            if (null != luaBytecode)
            {
                luaLoadFiles++;
                luaLoadBytes += (uint)luaBytecode.Length;
                return luaState.DoBuffer(luaBytecode, chunkname, null);
            }
        }
        else
        {
            // Load from streamming_asset 
            var bytecode = BaseHelper.ReadStreamingAssetByte(luaFilePath, true);
            if (bytecode != null)
            {
                luaLoadFiles++;
                luaLoadBytes += (uint)bytecode.Length;
                return luaState.DoBuffer(bytecode, chunkname, null);
            }
        }

        Debug.LogWarning("Load Lua Failed: " + filename);
        return null;
    }

    private object[] updateTick = new object[2];
    private object[] updateParam = new object[2];

    public LuaManager()
    {
    }

    /// <summary>
    /// No-op until StartLua has bound UpdateLua. Lua receives real seconds since StartLua, then
    /// this frame's deltaTime: StartLua at 10.0 and realtime 12.5 give a tick of 2.5.
    /// </summary>
    public void UpdateLua()
    {
        if (null == updateFunction) return;

        float delta = Time.deltaTime;
        updateParam[1] = delta;

        float tick = Time.realtimeSinceStartup - lastTime;
        updateTick[0] = tick;
        updateTick[1] = delta;
        updateFunction.Call(null, 2, updateTick);
    }

    public void StartLua()
    {
        lastTime = Time.realtimeSinceStartup;

        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();

        // Boot.lua runs before UpdateLua is looked up, so the lookup sees whatever globals the
        // boot script defined.
        DoFile("Boot.lua");

        stopwatch.Stop();
        Debug.LogWarningFormat("[lua] T[{0}] FC[{1}] BC[{2:N0}]", 
                               stopwatch.ElapsedMilliseconds, 
                               luaLoadFiles, 
                               luaLoadBytes);
        stopwatch.Reset();


        // 卸载Lua依赖的资源包
        VFSManager.Ins.UnloadPackage(LUA_SCRIPT_VFS_SOURCE_NAME);

        updateFunction = luaState.GetFunction("UpdateLua");

        // A missing UpdateLua only logs a warning; per-frame updates and IsLuaStarted then stay
        // off.
        if (null == updateFunction)
        {
            Debug.LogWarning("Can't find lua function: UpdateLua");
        }
    }

    public bool IsLuaStarted(){
        return (null != updateFunction);
    }
}
