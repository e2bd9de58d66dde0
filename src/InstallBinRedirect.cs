/*
 * Looks up the install package URL for the running platform in the version XML's install node and
 * announces it through the VersionNeedInstallNewBinary event.
 */
using UnityEngine ;

using System.Security ;

// 确定可以下载的平台 是要安装的包

public static class InstallBinRedirect {
	// 网关要下载对应可读版本
	public static void SetEnv( SecurityElement root ) {
		// The event fires even when the node or the attribute is missing, and then it carries an
		// empty URL.
		string installUrl = string.Empty;
		SecurityElement installNode = XmlReadHandle.FindChildByName (root, "install");
		if( null != installNode ) {
			// 安装的平台包
			installUrl = XmlReadHandle.GetAttribute( installNode , GetPlatformString() );
			if ( string.IsNullOrEmpty (installUrl) ) {
				Debug.LogError( "install url is empty!" );
			}
		}

		// 设置时要更新 确定此次是否要换引擎
		Eventer.Fire("VersionNeedInstallNewBinary" , installUrl );
	}

	public static string GetPlatformString() {
		if (Application.platform == RuntimePlatform.Android) {
			return "android";
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return "ios";
		} else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) {
			return "win32";
		}
		// Every other platform, the macOS editor included, gets this fallback key.
		return "(unknow)";
	}
}
