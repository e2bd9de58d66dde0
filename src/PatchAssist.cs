/*
 * Plans and cleans up incremental patching from the version XML. Each child element describes one
 * patch from its prev version to its next version. _getNextConfig picks the highest next version
 * reachable from the current version that doesn't pass a target. GetNextConfig prefers a step that
 * lands on a major version. GetPatchTasks chains these steps into PatchFileTask entries until the
 * target is reached. ClearLocalVersionRecordAndPatchFiles deletes the released binary files and
 * the patch files.
 */
using System ;
using System.Collections.Generic ;
using System.Security ;
using System.Security.Cryptography ;
using System.IO ;

public static class PatchAssist {

	// 这里设计为兼容主版本号优先处理到主版本号 然后直接执行对应即可
	static bool _getNextConfig( SecurityElement root , VersionData currentVersion , VersionData target
		, out SecurityElement nextNode , out VersionData nextVersion ) {
		SecurityElement nextElement = null;
		VersionData optimizedVersion = null;

		if (null != root && null != root.Children) {
			foreach (SecurityElement element in root.Children) {
				// 这里prev是检测是否有下一个升级包
				VersionData prevVersion = new VersionData ();
				if (!prevVersion.Load (XmlReadHandle.GetAttribute (element, "prev"))) {
					continue;
				}

				if (!prevVersion.Equals( currentVersion) ) {
					continue;
				}

				VersionData destVersion = new VersionData ();
				if (!destVersion.Load (XmlReadHandle.GetAttribute (element, "next"))) {
					continue;
				}

				// Patches that overshoot the target are skipped, and among the rest the highest
				// next version wins: with current 1.0.0 and target 1.0.5, entries leading to 1.0.2
				// and 1.1.0 leave 1.0.2.
				if (destVersion.Great (target)) {
					//检测升级版本是否大于目标版本
					continue;
				}

				if (null == optimizedVersion) {
					optimizedVersion = destVersion;
					nextElement = element;
				}
				else if (destVersion.Great (optimizedVersion)) {
					optimizedVersion = destVersion;
					nextElement = element;
				}
			} // for all patch version
		}

		nextVersion = optimizedVersion;
		nextNode = nextElement;

		return (null != optimizedVersion);
	}

	/// <summary>
	/// 取得跳跃的下一级版本，用与Patch
	/// </summary>
	/// <returns>The next config.</returns>
	public static bool GetNextConfig( VersionData current , SecurityElement root , VersionData target
		, out SecurityElement nextNode , out VersionData nextVersion ) {

		// 分析后具有主版本号需求 过程中达到主版本的目标 就优化主版本号处理
		VersionData tempTargetVer = new VersionData ();
		tempTargetVer.SetValue (target);
		tempTargetVer.NormalizeToMajorVersion ();
		// The first pass aims at the major-version form of the target and accepts only a step that
		// moves forward and lands on a major version. If no such step exists, the second pass aims
		// at the exact target.
		if (_getNextConfig (root, current, tempTargetVer, out nextNode, out nextVersion)) {
			if (nextVersion.Great (current)) {
				if(nextVersion.IsMajorVersion()) {
					return true;
				}
			}
		}

		//  max========(x.a.0) before (x.a.x) 不能超越目标版本 要求精确到文件更新到位
		if (_getNextConfig (root, current, target, out nextNode, out nextVersion)) {
			if (nextVersion.Great (current)) {
				return true;
			}
		}
		return false;
	}

	// 产生可以寻径情况 这些路线最合适 生成一系列的patch文件列表
	public static List<PatchFileTask> GetPatchTasks ( VersionData orginalVersion , VersionData targetVersion, SecurityElement root) {
		List<PatchFileTask> patchConfig = new List<PatchFileTask>();

		SecurityElement nextNode = null;
		VersionData nextVersion = null;
		while (GetNextConfig (orginalVersion, root, targetVersion, out nextNode, out nextVersion)) {
			PatchFileTask task = new PatchFileTask ();
			// orginalVersion is advanced in place below, so the caller's VersionData object ends
			// at the last version reached.
			task.orginalVersion.SetValue (orginalVersion);
			task.destVersion.SetValue (nextVersion);

			string patchSize = XmlReadHandle.GetAttribute(nextNode,"size");
			if( !string.IsNullOrEmpty(patchSize) ) {
				long size = 0;
				if( long.TryParse(patchSize,out size) ) {
					task.fileSize = size ;
				}
			}

			// Mirror URLs are read from the attributes url1, url2 and so on up to url99, stopping
			// at the first one that is missing.
			for( int urlCount = 1 ; urlCount < 100 ; urlCount++ ) {
				string url = XmlReadHandle.GetAttribute ( nextNode , string.Format("url{0}" , urlCount ) ) ;
				if( string.IsNullOrEmpty(url) ) {
					break;
				}
				task.pushUrl (url);
			}

			patchConfig.Add (task);

			if ( nextVersion.Equals (targetVersion) ) {
				// 版本被匹配到 达到回归 返回找寻到补丁信息
				return patchConfig ;
			}
			orginalVersion.SetValue (nextVersion);
		}
		// 链路中断不完整更新 不更新文件了 两头装拉倒
		patchConfig.Clear();
		// Reaching this point means the chain stopped before the target, so the list is emptied
		// rather than returning a partial path.
		return patchConfig;
	}

	/// <summary>
	/// Only .bytes files are deleted from the binary directory, but every file is deleted from the
	/// patch directory. Both searches cover all subfolders, and the folders themselves stay.
	/// </summary>
	public static void ClearLocalVersionRecordAndPatchFiles () {
		// 清除记录文件
		if (Directory.Exists (DirDefine.DOCUMENT_BINARY_DIR)) {
			// 枚举指定目录以及子目录
			string[] filepaths = Directory.GetFiles (DirDefine.DOCUMENT_BINARY_DIR, "*.bytes", SearchOption.AllDirectories);
			if (null != filepaths) {
				foreach (string target in filepaths) {
					BaseHelper.ForceDeleteFile( target );
				}
			}
		}

		// 清除合并器 记录 构建记录文件
		if( Directory.Exists(DirDefine.DOCUMENT_PATCH_DIR) ) {
			// 枚举指定目录以及子目录
			string[] filepaths = Directory.GetFiles(DirDefine.DOCUMENT_PATCH_DIR , "*" , SearchOption.AllDirectories);
			if (null != filepaths) {
				foreach (string target in filepaths) {
					BaseHelper.ForceDeleteFile( target );
				}
			}
		}
	}
}
