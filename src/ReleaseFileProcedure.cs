/*
 * Coroutine run during startup that copies the data files packaged with the app into the writable
 * document directory. It first compares the binary version with the local version, then releases
 * each configured VFS file and the Lua VFS file in turn, passing the comparison result to every
 * release. Any failed step fires GameLaunchFailed with DATA_BAD, reports GAME_UNPACK_FAIL and ends
 * the coroutine. The local version is advanced only after every release has succeeded.
 * DeleteAllReleasedFiles removes the binary and patch directories.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

/*
 保证运行条件
 从包内释放最新的数据到WRITE Path
 */

public static class ReleaseFileProcedure
{
    public static System.Collections.IEnumerator ReleaseFile()
    {
        Stopwatch stopWatch = new Stopwatch();
        stopWatch.Start();

        //新安装包,覆盖释放全部文件
        bool isNewBinary = GlobeVar.binaryVersion.Great(GlobeVar.localVersion);
        if (isNewBinary)
        {
            UnityEngine.Debug.LogWarningFormat("[Reset Doc] Local[{0}] < Bin[{1}]", GlobeVar.localVersion.ToString(), GlobeVar.binaryVersion.ToString());
            yield return new WaitForEndOfFrame();
        }

        //释放VFS
        List<VFSRuntimeConfig> vfsConfigList = VFSRuntimeMap.AllVFSConfig;
        for (int i = 0; i < vfsConfigList.Count; ++i)
        {
            VFSRuntimeConfig vfsConfig = vfsConfigList[i];
            string vfsReleaseDstPath = Path.Combine(DirDefine.DOCUMENT_DIR, vfsConfig.documentPathname);
            // The empty string as the third argument means no bytecode patch applies to ordinary
            // VFS files.
            if (VfsHelper.ReleaseAssetFromResourcesFolderToDoc(vfsReleaseDstPath, vfsConfig.internalAssetPath, string.Empty, isNewBinary))
            {
                UnityEngine.Debug.LogFormat("REL VFS [{0}]", vfsConfig.internalAssetPath);
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("REL VFS [{0}] Fail!", vfsConfig.internalAssetPath);
                Eventer.Fire(GameEvent.GameLaunchFailed, RuntimeEnvResultCode.DATA_BAD);

                SDKSender.SendSDKCommand("EventPoint", "GAME_UNPACK_FAIL");

                yield break;
            }
        }

        string luaVFSAssetPath = VFSRuntimeMap.LuaVFSActualAssetPath;
        string luaVFSReleaseDstPath = string.Empty;
        string luaVFSBCPatch = string.Empty;

        // When the actual Lua VFS is already the preferred one, or no valid bytecode patch exists,
        // the file is released under its own name. Otherwise the actual asset is written under the
        // preferred name, with the bytecode translation asset passed as the patch.
        if(luaVFSAssetPath.Equals(VFSRuntimeMap.LuaVFSPreferredAssetPath) || !VFSRuntimeMap.LuaVFSBCPatchValid)
        {
            luaVFSReleaseDstPath = Path.Combine(DirDefine.DOCUMENT_DIR, VFSRuntimeMap.LuaVFSActualAssetPath + ".bytes");
        }
        else
        {
            luaVFSReleaseDstPath = Path.Combine(DirDefine.DOCUMENT_DIR, VFSRuntimeMap.LuaVFSPreferredAssetPath + ".bytes");
            luaVFSBCPatch = VFSRuntimeMap.LuaByteCodeTransAssetPath;
        }

        if (VfsHelper.ReleaseAssetFromResourcesFolderToDoc(luaVFSReleaseDstPath, luaVFSAssetPath, luaVFSBCPatch, isNewBinary))
        {
            UnityEngine.Debug.LogFormat("REL LUA VFS [{0}] Patch[{1}]", luaVFSAssetPath, luaVFSBCPatch);
        }
        else
        {
            UnityEngine.Debug.LogErrorFormat("REL LUA VFS [{0}] Fail!", luaVFSAssetPath);
            Eventer.Fire(GameEvent.GameLaunchFailed, RuntimeEnvResultCode.DATA_BAD);

            SDKSender.SendSDKCommand("EventPoint", "GAME_UNPACK_FAIL");
            yield break;
        }

        if (isNewBinary)
        { 
            // This point is reached only after all releases succeed, so a failed run leaves the
            // stored local version unchanged.
            GlobeVar.localVersion.SetValue(GlobeVar.binaryVersion);
            if(!VFSRuntimeMap.WriteLocalVersionData(GlobeVar.binaryVersion))
            {
                Eventer.Fire(GameEvent.GameLaunchFailed, RuntimeEnvResultCode.DATA_BAD);

                SDKSender.SendSDKCommand("EventPoint", "GAME_UNPACK_FAIL");

                yield break;
            }
        }

        bool isLastReleaseFileFail = PatchFileUpdate.IsLastReleaseFileFailed();
        if (isLastReleaseFileFail)
        {
            // A successful release clears the failure flag left by an earlier run.
            PatchFileUpdate.ClearReleaseFileFlag();
        }

        stopWatch.Stop();

        SDKSender.SendSDKCommand("EventPoint", "GAME_UNPACK_OK");

        UnityEngine.Debug.LogWarningFormat("[boot]REL_VFS[{0}]", stopWatch.ElapsedMilliseconds);

        yield return new WaitForEndOfFrame();
    }

    public static bool DeleteAllReleasedFiles()
    {
        // Removes the released binary files and the applied patch files; returns true once both
        // calls finish.
        BaseHelper.DeleteFileByDirectory(DirDefine.DOCUMENT_BINARY_DIR);
        BaseHelper.DeleteFileByDirectory(DirDefine.DOCUMENT_PATCH_DIR);
        return true;
    }
}
