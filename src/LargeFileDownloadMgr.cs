/*
 * Starts a download into the temporary cache directory and reports its outcome to Lua as events
 * whose names the caller supplies.
 */
using UnityEngine;

public class LargeFileDownloadMgr
{
	/// <summary>
	/// Returns false without registering anything when there is no downloader instance or the
	/// download can't be created; true means only that it started. Both failure and stop fire
	/// failedEvent, each passing the url as the single argument.
	/// </summary>
	public static bool ScheduleDownloadToTemporary(string url, string succeedEvent, string failedEvent)
	{
		var downloader = DownloadCommander.Downloader.instance;
		if (null == downloader)	return false;

		var download = DownloadCommander.Downloader.DownloadToTemporaryCacheDirectory(url);
		if (download == null) return false;


		download.Complete += (DownloadCommander.Download dl) => {
			UnityEngine.Debug.LogFormat("[DC Download] Complete url[{0}]",dl.url);
			LuaFunSet.FireEvent(succeedEvent,1,new object[]{dl.url});
		};

		download.Failed += (DownloadCommander.Download dl,DownloadCommander.DownloadError error) => {
			UnityEngine.Debug.LogErrorFormat("[DC Download] Failed url[{0}] error[{1}]",dl.url,error.ToString());
			LuaFunSet.FireEvent(failedEvent,1,new object[]{dl.url});
		};

		download.Stopped += (DownloadCommander.Download dl) => {
			UnityEngine.Debug.LogErrorFormat("[DC Download] Stopped url[{0}]",dl.url);
			LuaFunSet.FireEvent(failedEvent,1,new object[]{dl.url});
		};

		// Handlers are attached before Start, so an outcome raised as soon as the download starts
		// still reaches Lua.
		download.Start();

		return true;
	}
}
