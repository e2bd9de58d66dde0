/*
 * Holds one patch step: its source and destination versions, its size and its mirror URLs, with
 * PickUrl handing out the mirrors in turn.
 */
using System ;
using System.Collections.Generic ;
using System.Security ;

public class PatchFileTask {

	public VersionData orginalVersion = new VersionData();
	public VersionData destVersion = new VersionData();
	private List<string> urlList = new List<string>();
	public long fileSize = 0;

	private int tryingUrlIndex = 0;

	public int URLCount {
		get{
			return this.urlList.Count;
		}
	}

	// url引用产生移位问题size需要重新赋值
	public string PickUrl( ref long size )  {
		string url = string.Empty;
		size = 0;

		if (this.urlList.Count > 0) {
			// Mirrors are picked round-robin: with three URLs, successive calls return indexes 0,
			// 1, 2, 0. With no URLs, the call returns an empty URL and size 0.
			if (this.tryingUrlIndex >= this.urlList.Count) {
				this.tryingUrlIndex = 0;
			}

			url = this.urlList[this.tryingUrlIndex];
			size = this.fileSize;

			this.tryingUrlIndex++;
		}
		return url;
	}

	// 获得当前进度
	public string GetPickState() {
		return string.Format ("{0}/{1}" , this.tryingUrlIndex , this.urlList.Count );
	}

	public void pushUrl( string _url ) {
		this.urlList.Add (_url);
	}
}
