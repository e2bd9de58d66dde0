/*
 * Picks the QA dispatch server for the running binary version from the version XML's qa node and
 * stores its server list URL and port in GlobeVar, returning a code for each outcome.
 */
using UnityEngine ;

using System.Security ;

public static class QaRedirect {
	// 默认查询主流程中的ServerList查询
	public static QaRedirectCode SetQaDispatch ( SecurityElement root ) {
		SecurityElement qaRootNode = XmlReadHandle.FindChildByName (root, "qa");
		if ( null == qaRootNode || null == qaRootNode.Children ) {
			Debug.LogErrorFormat ( "[version.xml] NO QA Config ver[{0}]" , GlobeVar.binaryVersion.ToString () );
			return QaRedirectCode.XmlQaNodeNotConfig ;
		}

		foreach ( SecurityElement qaNode in qaRootNode.Children ) {
			string binaryVersionString = XmlReadHandle.GetAttribute 
				( qaNode , "bin" );
			VersionData binaryVer = new VersionData ();
			// Children whose bin attribute doesn't parse are skipped, and the first child matching
			// the binary version decides the result.
			if ( !binaryVer.Load ( binaryVersionString ) ) {
				continue;
			}

			if ( GlobeVar.binaryVersion.Equals ( binaryVer ) ) {
				// 获得分流服务器IP 这个IP应该是可读 IP
				string serverListUrl = XmlReadHandle.GetAttribute (qaNode, "serverListUrl");
				if ( string.IsNullOrEmpty ( serverListUrl ) ) {
					return QaRedirectCode.DispatchServerIpInvalid ;
				}
				// 获得分流服务器端口
				string serverPort = XmlReadHandle.GetAttribute (qaNode, "serverPort");
				// A missing port is reported with the same code as a missing URL, and in either
				// case neither global is changed.
				if ( string.IsNullOrEmpty ( serverPort ) ) {
					return QaRedirectCode.DispatchServerIpInvalid ;
				}
				Debug.LogFormat ( "[version.xml] GrayScale serverListUrl Found for ver[{0}]" , GlobeVar.binaryVersion.ToString () );
				// 切换最新分流地址
				GlobeVar.serverListUrl = serverListUrl;
				GlobeVar.serverPort = serverPort;
				return QaRedirectCode.OK;
			}
		}
		Debug.LogErrorFormat ( "[version.xml] serverListUrl for QA ver[{0}] NOT FOUND" , GlobeVar.binaryVersion.ToString () );
		return QaRedirectCode.BinNotFound ;
	}
}
