/*
 * Holds the game's directory paths as static fields. InitDirDefine fills the streaming-assets and
 * persistent-data roots and the folders derived from the persistent root. It runs its work only
 * once per run. CheckAndFixAndroidDocumentDir can later swap the document root for the temporary
 * cache path and rebuild those derived folders through FixDocDir.
 */
using System.IO;
using UnityEngine;

public static class DirDefine {
    //用于存储游戏运行时所需的拆分文件
    public static string INTERNAL_DATA_DIR;
    //文档目录
    public static string DOCUMENT_DIR;

    //放置资源，如图片音效等
    public static string DOCUMENT_BINARY_DIR;
    //更新文件目录
    public static string DOCUMENT_PATCH_DIR;
    //请求及入口脚本，暂时存放在这里。其他脚本使用vfs
    public static string RUNTIME_DATA_DIR;

    public static string DBGLOG_DIR;

    /*************************************************************************************/
    //manager工程下root dir
    public static string ROOT_DIR;
    public static string DATA_DIR;
    public static string SDK_DIR;
    //data目录下，放置游戏构建出来ab文件的目录
    public static string ASSETBUNDLE_BUILD_DIR;
    public static string ASSETBUNDLE_UNCOMPRESSED_BUILD_DIR;

    public static string PLUGIN_ANDROID_DIR;
    public static string PLUGIN_IOS_DIR;
    /*************************************************************************************/

    //用于存储运行时VFS相关文件 android和iOS不一样
    public static string EDITOR_BINARYDATA_DIR;

    public static string SCENE_DIR;
	public static string SCENE_EDITOR_DIR;

    public static string STAGE_NODE_DIR;

	//地图路点文件目录（点+线打包后的数据文件）
    public static string STAGE_DATA_DIR;
    //地图网格静态数据
    public static string STAGE_CLIENT_GRID_DATA_DIR;

	public static string NPCFUNCTION_XML_DIR;

    public static string PROJECTBUILD_DIR;

    //用于流式加载的VFS文件存储目录
    public static string EDITOR_STREAM_DIR;
    public static string ASSETBUNDLE_DIR;
    /// <summary>
    /// These relative folder names are set when the class loads, not by InitDirDefine.
    /// </summary>
    public static string STAGE_DATA_RELATIVE_DIR = "Stage/";
    public static string STAGE_CLIENT_GRID_DATA_RELATIVE_DIR = "Grid/";
    /**************************************************/
    public static string VERSION_TMP_DIR;
    public static string VERSION_DB_DIR;
    /**************************************************/

    private static bool IsDirDefineInit;

    public static void InitDirDefine(){
        if (IsDirDefineInit){
            return;
        }
        // Unity's streamingAssetsPath holds read-only bundled data; persistentDataPath is the
        // writable per-app folder.
        INTERNAL_DATA_DIR = Application.streamingAssetsPath;
        DOCUMENT_DIR = Application.persistentDataPath;

        DOCUMENT_BINARY_DIR = Path.Combine(DOCUMENT_DIR, "BinaryData");
        DOCUMENT_PATCH_DIR = Path.Combine(DOCUMENT_DIR, "Patch");
        RUNTIME_DATA_DIR = Path.Combine(DOCUMENT_DIR, "Data");
        DBGLOG_DIR = DOCUMENT_DIR;

        IsDirDefineInit = true;
    }

    /// <summary>
    /// Repeats the derived-path steps of InitDirDefine so those folders follow a replaced
    /// DOCUMENT_DIR.
    /// </summary>
    private static void FixDocDir() {
        DOCUMENT_BINARY_DIR = Path.Combine(DOCUMENT_DIR, "BinaryData");
        DOCUMENT_PATCH_DIR = Path.Combine(DOCUMENT_DIR, "Patch");
        RUNTIME_DATA_DIR = Path.Combine(DOCUMENT_DIR, "Data");
        DBGLOG_DIR = DOCUMENT_DIR;
    }

    /// <summary>
    /// Must run after InitDirDefine, since it reads DOCUMENT_DIR's length. A root of five
    /// characters or fewer, such as an empty string, counts as invalid, and the cache path must
    /// pass the same test. Returns false when neither path qualifies, leaving DOCUMENT_DIR
    /// unchanged.
    /// </summary>
    public static bool CheckAndFixAndroidDocumentDir() {
        if (DOCUMENT_DIR.Length > 5) {
            return true;
        }
        Log.Error(string.Format("DocDir: {0} invalid, fix it.", DOCUMENT_DIR));
        // persistentDataPath返回空时，用过temporaryCachePath
        var tempPath = Application.temporaryCachePath;
        if (tempPath.Length > 5) {
            DOCUMENT_DIR = tempPath;
            Log.Error("NewDocDir=" + DOCUMENT_DIR);
            FixDocDir();
            return true;
        }
        Log.Error(string.Format("temporaryCachePath: {0} invalid", tempPath));
        return false;
    }
}
