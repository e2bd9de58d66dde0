/*
 * Queues UnityWebRequest downloads and posts and polls them once per frame. Each request method
 * builds a Task holding the request, the caller's URL and the callback, sends the request and adds
 * the Task to a shared list. Update walks that list and reports the progress of running requests
 * through the DownloadingFileProgress event. When a request finishes, Update calls its callback
 * and then removes and disposes the request. The static Ins points at the most recently
 * constructed component.
 */
using System ;
using System.Net ;
using System.Collections.Generic ;
using System.Security.Cryptography ;
using UnityEngine ;
using UnityEngine.Networking;

public delegate void DownloadCallback ( string error , string url , UnityWebRequest www );
public delegate void DownloadPKInfoCallback ( string error , string url , string info );

public class DownloadManager : MonoBehaviour {

	public class Task {
		public DownloadCallback callback ;
		public string url ;
		public UnityWebRequest www ; 
	}

	private List<Task> tasks = new List<Task> ();

	private static DownloadManager instance = null ;

	public DownloadManager () {
		instance = this;
	}

	public static DownloadManager Ins {
		get {
			return instance;
		}
	}

	void Start () {
		// This raises the .NET per-host connection cap, which governs System.Net requests such as
		// HttpWebRequest.
		ServicePointManager.DefaultConnectionLimit = 50;
	}

	// Ab资源下载不建议缓存，建议直接使用AssetBundle Cache
	public void DownloadAssetBundle ( string url , DownloadCallback callback ) {
		Debug.LogFormat ("WebRequest GET AB [{0}]" , url );
		Task task = new Task ();
		task.callback = callback;
		task.url = url;

		UnityWebRequest www = UnityWebRequest.GetAssetBundle (url);
		task.www = www;
		tasks.Add (task);

		www.SendWebRequest();
	}

	/// <summary>
	/// 替代WWW的工具。
	/// </summary>
	public void Download ( string url , DownloadCallback callback
		, bool useCDNCache = false, int requestTimeout = 0 ) {
		// A URL of ten characters or fewer is rejected with a log entry, and its callback is never
		// called.
		if (string.IsNullOrEmpty (url) || url.Length <= 10 ) {
			Debug.LogErrorFormat ("WebRequest GET BAD URL[{0}]"
				, url ) ;
			return;
		}
		// The tick-count query string makes each request URL distinct, so caches along the way
		// don't serve an old copy; the callback still receives the URL without it.
		string realUrl = useCDNCache ? string.Format("{0}?t={1}", url, DateTime.UtcNow.Ticks) : url;

		Debug.LogFormat ("WebRequest GET [{0}]" , realUrl );
		Task task = new Task ();
		task.callback = callback;
		task.url = url;

		UnityWebRequest www = UnityWebRequest.Get (realUrl);
		// UnityWebRequest treats a timeout of 0 as no timeout.
		www.timeout = requestTimeout;
			
		task.www = www;
		tasks.Add (task);

		www.SendWebRequest();
	}

	public void PostUrl( string url , DownloadCallback callback ) {
		if ( string.IsNullOrEmpty (url) || url.Length <= 10 ) {
			Debug.LogErrorFormat ("WebRequest POST BAD URL[{0}]"
				, url ) ;
			return;
		}

		Debug.LogFormat ("WebRequest POST [{0}]" , url );
		Task task = new Task ();
		task.callback = callback;
		task.url = url;
		task.www = UnityWebRequest.Post (url , string.Empty);
		task.www.SendWebRequest();

		tasks.Add (task);
	}

	public void Post( string url, WWWForm form , DownloadCallback callback ) {
		Debug.LogFormat ("WebRequest POST_FORM [{0}]" , url );
		Task task = new Task ();
		task.callback = callback;
		task.url = url;
		task.www = UnityWebRequest.Post (url , form);
		task.www.SendWebRequest();

		tasks.Add (task);
	}

	void Update() {
		int size = this.tasks.Count;
		if ( size == 0 )
			return;
		// Walking the list backwards lets RemoveAt drop finished tasks without skipping the next
		// one.
		for ( int i = size - 1; i >= 0 ; i-- ) {
			Task task = this.tasks [i];
			UnityWebRequest www = task.www;
			if ( null != www ) {
				if ( www.isDone ) {
					if ( null != www.downloadHandler ) {
						// 一些额外配置 无论是否下载OK 都需要回调到具体业务层
						task.callback( www.error , task.url , www );
					}
					// 删除下载任务
					this.tasks.RemoveAt (i);
					// The request is disposed right after the callback returns, so callers must
					// read the handler's data inside the callback.
					www.Dispose();
				} else {
					// 将数据规整发送过去
					Eventer.Fire( "DownloadingFileProgress" , task.url , www.downloadProgress ) ;
				}
			} else {
				this.tasks.RemoveAt (i);
			}
		}
	}
}
