/*
 * Installs downloaded patch bundles onto local storage. PatchFileDownload turns a finished request
 * into an AssetBundle and a result code. InstallSinglePatchBundle reads the bundle's embedded
 * PatchDesc and writes the description under the patch directory. It then checks the target
 * version, releases the optional embedded VFS bundle into the binary Stream folder, and copies
 * each listed bundle and the dependency asset into the patch directory. A marker file set and
 * cleared around a release lets IsLastReleaseFileFailed detect one that was interrupted.
 * GetRemoteFileSize asks a server for a file's length, with a timeout.
 */
using System ;
using System.IO ;
using System.Collections ;
using System.Collections.Generic ;
using UnityEngine ;
using UnityEngine.Networking ;

public static class PatchFileUpdate {
	private static string RELEASE_FILE = "_RELEASE.bytes";

	private const string ASSET_PREFIX_OF_PATCH = "assets/_p/" ;
	private const string ASSET_PREFIX_OF_VFS_STREAM = "assets/resources/binarydata/stream/" ;
	private const string ASSET_POSTFIX_OF_PATCH = ".bytes" ;

	public static string GetReleaseFlagFilepath() {
		return Path.Combine (DirDefine.DOCUMENT_BINARY_DIR, RELEASE_FILE);
	}

	public static void MarkReleaseFileFlag() {
		string filepath = GetReleaseFlagFilepath ();
		BaseHelper.ForceDeleteFile (filepath);
		// The flag's content is never read; IsLastReleaseFileFailed only checks whether the file
		// exists.
		File.WriteAllText (filepath , "temp");
	}

	public static void ClearReleaseFileFlag() {
		BaseHelper.ForceDeleteFile (GetReleaseFlagFilepath ());
	}

	public static bool IsLastReleaseFileFailed () {
		if (File.Exists (GetReleaseFlagFilepath ())) {
			return true;
		}
		return false;
	}

	public static int PatchFileDownload ( string error , string url , UnityWebRequest www , out AssetBundle patchBundle ) {
		int resultCode = 0;
		patchBundle = null;

		// Result codes: 0 when a bundle was obtained, -1 for a transport error or a missing
		// handler, and -3 when the handler isn't a bundle handler or yields no bundle.
		if (error != null || null == www || null == www.downloadHandler) {
			resultCode = -1 ;
			Debug.LogError (string.Format ("Download AB Fail url[{0}] error[{1}]" , url , error)) ;
		} else {
			// 评估错误
			DownloadHandlerAssetBundle handle = www.downloadHandler as DownloadHandlerAssetBundle ;
			if (null == handle) {
				Debug.LogError (string.Format ("DownloadHandlerAssetBundle is null! url[{0}]" , url)) ;
				resultCode = -3;
			} else {
				patchBundle = handle.assetBundle ;
				if (null == patchBundle) {
					Debug.LogError (string.Format ("PatchFileDownload AB is null! url[{0}]" , url)) ;
					resultCode = -3 ;
				} else {
					// www.assetBundle AB可能要自己加载
					resultCode = 0 ;
				}
			}
		}
		return resultCode;
	}
		
	// hot Update Android Storage issue， Release VFS暂时BC 有问题
	// 写入补丁文件
	private static bool writeBytesToPath ( byte[] bytes , string path ) {
		string parentDir = Path.GetDirectoryName (path);
		if( !Directory.Exists(parentDir) ) {
			try {
				BaseHelper.MakDirValid ( parentDir );
			} catch (Exception e) {
				Debug.LogErrorFormat ("releaseTextAssetToPath Fail: MakDirValid[{0}] error[{1}]" , parentDir , e.ToString ());
				return false ;
			}
		}
		try {
			// Any existing file is removed first so that the new bytes replace it completely.
			BaseHelper.ForceDeleteFile (path);
			File.WriteAllBytes (path, bytes);
		} catch (Exception e ) {
			Debug.LogErrorFormat ("ReleasePatchFiles Install Desc Fail[{0}] error[{1}]" , path , e.ToString());
			return false;
		}
		// The size is logged in whole kilobytes by integer division, so 1536 bytes shows as 1KB.
		Debug.LogFormat("Release [{0}] [{1}]KB" , path , bytes.Length/1024 ) ;

		return true;
	}

	// 拷贝单体补丁文件
	private static bool releaseTextAssetToPath ( TextAsset asset , string path ) {
		if ( null == asset || asset.bytes == null) {
			Debug.LogErrorFormat ("releaseTextAssetToPath [{0}]: Bad TextAsset" , path );
			return false;
		}
		bool bResult = writeBytesToPath(asset.bytes,path);
		return bResult;
	}

	// 判断目标路径是否位于指定目录之内
	private static bool isPathInsideDir ( string dir , string path ) {
		// Both paths are made absolute and the base gets a trailing separator, so a sibling such
		// as patch2 doesn't count as inside patch. A name whose .. segments lead out of the folder
		// is refused, and the comparison is case-sensitive.
		string basePath = Path.GetFullPath (string.IsNullOrEmpty (dir) ? "." : dir);
		if (!basePath.EndsWith (Path.DirectorySeparatorChar.ToString ()) && !basePath.EndsWith (Path.AltDirectorySeparatorChar.ToString ())) {
			basePath += Path.DirectorySeparatorChar;
		}
		string fullPath = Path.GetFullPath (path);
		return fullPath.StartsWith (basePath, StringComparison.Ordinal);
	}

	// 拷贝合并文件
	private static bool releaseTextAssetToPathFromBundle ( AssetBundle ab , string bundleName ) {
		if (string.IsNullOrEmpty (bundleName)) {
			Debug.LogErrorFormat ("releaseTextAssetToPathFromBundle Bad bundleName [{0}]" , bundleName);
			return false;
		}
		string targetPath;
		try {
			targetPath = Path.Combine (DirDefine.DOCUMENT_PATCH_DIR , bundleName);
			// bundleName comes from the patch description, and a rooted name or a name containing
			// .. would point outside the patch directory. Such a name is refused before anything
			// is written.
			if (!isPathInsideDir (DirDefine.DOCUMENT_PATCH_DIR , targetPath)) {
				Debug.LogErrorFormat ("releaseTextAssetToPathFromBundle Bad bundleName [{0}]" , bundleName);
				return false;
			}
		} catch (Exception e) {
			Debug.LogErrorFormat ("releaseTextAssetToPathFromBundle Bad bundleName [{0}] error[{1}]" , bundleName , e.ToString ());
			return false;
		}

		// Inside the patch bundle, each released file is stored as assets/_p/<bundleName>.bytes.
		string assetName = ASSET_PREFIX_OF_PATCH + bundleName + ASSET_POSTFIX_OF_PATCH ;
		TextAsset asset = ab.LoadAsset<TextAsset>( assetName );

		bool bResult = true;
		if ( !releaseTextAssetToPath( asset , targetPath ) ) {
			bResult = false;
		}

		Resources.UnloadAsset (asset);
		return bResult;
	}

	// 要考虑同时兼容 VFS_BC 和VFS_LUA 包
	private static bool installPatchVFSPackages ( AssetBundle vfsPatchBundle ) {
		// 这里不能叫RuntimeMap只是一个临时存储地方
		string patchToLuaTempPath = Path.Combine (DirDefine.DOCUMENT_BINARY_DIR , "Stream/" + VFSRuntimeMap.PreferredLuaVFSName + ASSET_POSTFIX_OF_PATCH );
		// The preferred name is lower-cased for the lookup inside the bundle, while the file on
		// disk keeps its original case.
		string patchToLuaAssetPath = ASSET_PREFIX_OF_VFS_STREAM + VFSRuntimeMap.PreferredLuaVFSName.ToLower () + ASSET_POSTFIX_OF_PATCH;

		// 可以直接更新的
		TextAsset vfsAsset = vfsPatchBundle.LoadAsset<TextAsset> (patchToLuaAssetPath);
		if (null != vfsAsset) {
			// Hot Update Android Storage issue
			if( !releaseTextAssetToPath(vfsAsset,patchToLuaTempPath) ) {
				return false;
			}
			Resources.UnloadAsset (vfsAsset);
		} else {
			// 走BC的解决方案
			string backupAssetPath = ASSET_PREFIX_OF_VFS_STREAM + VFSRuntimeMap.BackupLuaVFSName.ToLower () + ASSET_POSTFIX_OF_PATCH;
			string bcPatchAssetPath = ASSET_PREFIX_OF_VFS_STREAM + "BCTrans".ToLower () + ASSET_POSTFIX_OF_PATCH;
			TextAsset backupAsset = vfsPatchBundle.LoadAsset<TextAsset> (backupAssetPath);
			TextAsset patchAsset = vfsPatchBundle.LoadAsset<TextAsset> (bcPatchAssetPath);
			byte[] backupVf = null;
			byte[] patchVf = null;
			if (null != backupAsset) {
				backupVf = backupAsset.bytes ;
				Resources.UnloadAsset (backupAsset);
			}
			if (null != patchAsset) {
				// The patch bytes are read only when there is a backup to apply them to.
				if (null != backupVf) {
					patchVf = patchAsset.bytes;
				}
				Resources.UnloadAsset (patchAsset);
			}

			// ApplyLuaBCPatch must succeed before the backup bytes are written as the new script
			// package; if it fails, the full-package route is tried.
			if (null != backupVf && null != patchVf && VfsHelper.ApplyLuaBCPatch (backupVf, patchVf) ) {
				if( !writeBytesToPath(backupVf , patchToLuaTempPath ) ) {
					return false;
				}
			} else {
				// 如果没有VF 那么有直接Patch Lua的可能
				string fullPatchAssetPath = ASSET_PREFIX_OF_VFS_STREAM + "LuaScript".ToLower () + ASSET_POSTFIX_OF_PATCH;
				TextAsset fullPatchAsset = vfsPatchBundle.LoadAsset<TextAsset> (fullPatchAssetPath);
				if (null != fullPatchAsset) {
					// 直接拷贝Lua脚本包
					if( !releaseTextAssetToPath(fullPatchAsset , patchToLuaTempPath ) ) {
						return false;
					}
					Resources.UnloadAsset (fullPatchAsset);
				} 
			}
		}

		// 接下来要做 stage 和 grid
		foreach( string assetName in vfsPatchBundle.GetAllAssetNames ()) {
			// Each asset name ending in one of these suffixes is copied to a fixed file, so
			// several matches overwrite one another and the last one enumerated wins.
			if (assetName.EndsWith("stage.bytes")) {
				TextAsset asset = vfsPatchBundle.LoadAsset<TextAsset> (assetName) ;
				if( !releaseTextAssetToPath(asset , Path.Combine (DirDefine.DOCUMENT_BINARY_DIR , "Stream/Stage.bytes")) ) {
					return false;
				}
				Resources.UnloadAsset (asset);
			} else if (assetName.EndsWith ("grid.bytes")) {
				TextAsset asset = vfsPatchBundle.LoadAsset<TextAsset> (assetName) ;
				if( !releaseTextAssetToPath( asset , Path.Combine (DirDefine.DOCUMENT_BINARY_DIR , "Stream/Grid.bytes")) ) {
					return false;
				}
				Resources.UnloadAsset (asset);
			} else if (assetName.EndsWith ("tabledata.bytes")) {
				TextAsset asset = vfsPatchBundle.LoadAsset<TextAsset> (assetName) ;
				if( !releaseTextAssetToPath( asset , Path.Combine (DirDefine.DOCUMENT_BINARY_DIR , "Stream/TableData.bytes") ) ) {
					return false;
				}
				Resources.UnloadAsset ( asset );
			}
		}

		return true;
	}

	// 从补丁包Bundle里面释放出来
	public static bool InstallSinglePatchBundle ( PatchFileTask task , AssetBundle bundleForPatch ) {

		Debug.LogFormat("Installing Patch Bundle For [{0}]" , task.destVersion.ToString() ) ;

		// 存放desc
		string descAssetName = "assets/_p/desc.bytes" ;

		// 比较清理文件内容
		TextAsset descAsset = bundleForPatch.LoadAsset<TextAsset> (descAssetName);
		if (null == descAsset || descAsset.bytes == null) {
			Debug.LogErrorFormat ("ReleasePatchFiles Desc Asset is Null [{0}]" , descAssetName);
			return false;
		}

		// 依次存放到更新补丁路径中 跟新补丁路径绑定来源版本号
		AssetBundle descBundle = AssetBundle.LoadFromMemory (descAsset.bytes);
		if (null == descBundle) {
			Debug.LogErrorFormat ("ReleasePatchFiles BAD descBundle Fail [{0}]", task.destVersion.ToString ());
			return false;
		}

		// desc.bytes is itself a bundle loaded from memory, and only its first PatchDesc is used.
		PatchDesc[] descObjects = descBundle.LoadAllAssets<PatchDesc>();
		if (null == descObjects || 0 == descObjects.Length) {
			Debug.LogErrorFormat ("ReleasePatchFiles BAD descObjects [{0}]", task.destVersion.ToString ());
			descBundle.Unload (true);
			return false;
		}

		PatchDesc desc = descObjects [0];
		// Unload(false) frees the bundle but keeps the loaded PatchDesc usable for the rest of the
		// install.
		descBundle.Unload (false);

		// patch/X.X.X
		string desTextPath = Path.Combine (DirDefine.DOCUMENT_PATCH_DIR , new VersionData (desc.sourceVersion).ToString ());
		// The description is written before its target version is checked below, so a rejected
		// patch still leaves this file behind.
		if( !releaseTextAssetToPath(descAsset , desTextPath ) ) {
			return false;
		}
		Resources.UnloadAsset (descAsset);
		descAsset = null;

		// A patch whose description targets a different version than the planned step is refused
		// before any script or bundle is written.
		if (!new VersionData (desc.destVersion).Equals( task.destVersion ) ) {
			Debug.LogErrorFormat ("ReleasePatchFiles BAD Patch Version. Patch[{0}] Target[{1}]"
				, new VersionData (desc.destVersion).ToString()
				, task.destVersion.ToString ()
			);
			return false;
		}

		// 释放 VFS 包 要考虑BC的问题安装环境释放两个
		string vfsAssetName = "assets/_p/vfs.bytes";
		TextAsset vfsPatchAsset = bundleForPatch.LoadAsset<TextAsset>(vfsAssetName);
		// A patch without vfs.bytes is still valid and goes straight to the bundle copies.
		if (null == vfsPatchAsset || vfsPatchAsset.bytes == null) {
			Debug.LogFormat ("Patch Bundle [{0}]: No VFS Patch" , task.destVersion.ToString());
			// 万一补丁脚本没有
		} else {
			AssetBundle vfsPatchBundle = AssetBundle.LoadFromMemory (vfsPatchAsset.bytes);
			if (null == vfsPatchBundle) {
				Debug.LogErrorFormat ("ReleasePatchFiles BAD vfsPatchBundle Fail[{0}]", task.destVersion.ToString ());
				return false;
			}
			Resources.UnloadAsset (vfsPatchAsset);
			vfsPatchAsset = null ;

			if( !installPatchVFSPackages(vfsPatchBundle) ) {
				Debug.LogError ("ReleasePatchFiles installPatchVFSPackages Failed");
				vfsPatchBundle.Unload (true);
				return false;
			}
			vfsPatchBundle.Unload (true);
		}

		// 存放Depends 存放Bundles
		for( int ii = 0 ; ii < desc.bundleList.Length;  ii++ ) {
			string bundleName = desc.bundleList [ii];
			if( !releaseTextAssetToPathFromBundle(bundleForPatch , bundleName) ) {
				return false ;
			}
		}

		string depAsset = desc.PatchDepAsset ;
		if( !releaseTextAssetToPathFromBundle(bundleForPatch , depAsset) ){
			return false;
		}

		Resources.UnloadAsset (desc);

		return true;
	}

	public delegate void RemoteFileSizeCallback( string url , long size ) ;

	/// 这个是获得补丁大小 实现异步查询
	public static IEnumerator GetRemoteFileSize( string url , RemoteFileSizeCallback callback , float timeOut = 5.0f ) {
		// Real time is used so that the timeout still runs while timeScale is 0. The loop below
		// polls each frame until the completion handler has taken the callback or timeOut seconds
		// pass, 5 by default. On timeout, the caller gets size 0.
		float startTime = Time.realtimeSinceStartup;

		try {
			// The request runs asynchronously, and its completion handler can run on a different
			// thread from this coroutine.
			System.Net.HttpWebRequest webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create (url);
			webRequest.BeginGetResponse ( delegate(IAsyncResult ar){
				try {
					System.Net.HttpWebResponse myResponse = (System.Net.HttpWebResponse)webRequest.EndGetResponse(ar);
					long totalByte = myResponse.ContentLength;
					myResponse.Close();

					// Interlocked.Exchange lets only one of the completion handler, its failure
					// path or the timeout take the callback, so the callback is called once.
					// ContentLength is -1 when the server sends no length.
					RemoteFileSizeCallback cb = System.Threading.Interlocked.Exchange( ref callback , null );
					if( null != cb ) {
						cb( url , totalByte );
					}
					return;
				} catch(Exception) {}

				RemoteFileSizeCallback failCb = System.Threading.Interlocked.Exchange( ref callback , null );
				if( null != failCb ) {
					failCb( url , 0 );
				}
			} , null);
		} catch( Exception ) {
			if( null != callback ) {
				callback( url , 0 );
				callback = null;
			}
			yield break;
		}

		// 时间兜底
		while ( null != callback && (Time.realtimeSinceStartup - startTime) < timeOut ) {
			yield return null;
		}

		// 时间兜底
		RemoteFileSizeCallback timeoutCb = System.Threading.Interlocked.Exchange( ref callback , null );
		if( null != timeoutCb ) {
			timeoutCb( url , 0 );
		}
	}
}
