/*
 * Startup loading bar that survives scene loads. Show creates the host object. Awake subscribes to
 * events that set the fill, toggle the wait tip and tear the bar down. Start instantiates the
 * ReleaseFileUI and ProgressBarUI prefabs under the UI root, finds the bar image and the version
 * text, and resets the fill to zero. Progress values arrive only through the
 * GameStartProgressValue event.
 */
using UnityEngine ;
using UnityEngine.UI ;

public class GameStartProgressBar : MonoBehaviourX {

	// 进度条主界面
	private GameObject progressBarRoot = null ;
	// 下载中提示
	private GameObject waitTipLabel = null ;
	// 下载中背景
	private GameObject loadRoot = null ;
	// 版本号
	private Text versionLabel = null ;
	// 进度条
	private Image progressBar = null ;

	void Awake ()
	{
		// 从头延续进度条效果
		DontDestroyOnLoad (this.gameObject);
		scope.ClearEvent();
		// 客户端主动传递进度条数据
		scope.Listen ("GameStartProgressValue" , delegate(object[] args){
			// The argument is unboxed straight to float, so the sender must pass a boxed float; a
			// boxed double or int throws InvalidCastException.
			float progress = (float)(args[0]);
			this.SetLoadingUIProgress (progress);
		}	
		);
		// 清除进度条背景 换引擎释放
		scope.Listen ("ClearGameStartProgressBar" , delegate(object[] args){
			// Destroy takes effect at the end of the frame, so this handler still runs on and
			// frees the bar prefab, which OnDestroy does not release.
			GameObject.Destroy(this.gameObject);
			// 进度条界面清除掉
			if( null != this.progressBarRoot ) {
				GameObject.Destroy(this.progressBarRoot);
			}
		}	
		);
		// 开始走换引擎流程
		scope.Listen ("VersionUpdateFinished", delegate (object[] obj) {
			if ( waitTipLabel ) {
				waitTipLabel.SetActive( true ) ;
			}
		});
		// 检查更新流程
		scope.Listen ("EnterVersionCheck" , delegate(object[] obj) {
			if ( waitTipLabel ) {
				waitTipLabel.SetActive ( false );
			}
		});
	}

	void Start()
	{
		// 获取当前挂载根节点
		GameObject InitUIRoot = GameObject.Find ("_ROOT/UI_SYSTEM/_UI_ROOT");
		if (InitUIRoot == null) {
			// Without the UI root, no prefabs are created and the fields stay null, so later
			// progress events change nothing.
			return ;
		}

		this.loadRoot = GameObjectHelper.AddChildUGUIPrefab(InitUIRoot, "UILayout/Loading/ReleaseFileUI");
		if( null == this.loadRoot ) {
			Debug.LogError("Can't AddPrefab ReleaseFileUI!" );
		}

		// 进度条界面 区分换引擎进度 换资源进度 1.x没有换资源进度 服务器的资源本身就在服务器已经更新动态下载 1.x只需要兼容获得换引擎进度
		this.progressBarRoot = GameObjectHelper.AddChildUGUIPrefab (InitUIRoot, "UILayout/Loading/ProgressBarUI");

		if( null != this.progressBarRoot ) {
			GameObject progressBackground = GameObjectHelper.FindChildByName ( progressBarRoot , "ProgressBg" ) ;
			if( null != progressBackground ) {
				GameObject progressBarNode = GameObjectHelper.FindChildByName ( progressBackground , "ProgressBar" ) ;
				if( progressBarNode ) {
					this.progressBar = progressBarNode.GetComponent<Image>();
				}
				if( null != this.progressBar ) {
					progressBar.fillAmount = 0f ;
				}
			}
			this.waitTipLabel = GameObjectHelper.FindChildByName( this.progressBarRoot , "WaitTipLabel" );
			GameObject versionLabelRoot = GameObjectHelper.FindChildByName( this.progressBarRoot , "VersionLabel" ) ;
			if( null != versionLabelRoot ) {
				this.versionLabel = versionLabelRoot.GetComponent<Text> () ;
				if( null != this.versionLabel ) {
					this.versionLabel.text = string.Format( "动力核心版本: {0}\r\n控制引擎版本: {1}" , GlobeVar.binaryVersion , GlobeVar.localVersion ) ;
				}
			}
		}
		// 开始进度设置0
		this.SetLoadingUIProgress (0f);
	}

	void SetLoadingUIProgress ( float value ) {
		// Out-of-range values are clamped: 1.2 fills the bar and -0.5 empties it. The version text
		// is rewritten on each call so that version changes show up.
		float progress = Mathf.Clamp ( value , 0f , 1f );
		if (progressBar != null) {
			progressBar.fillAmount = progress ;
		}

		if( null != this.versionLabel ) {
			this.versionLabel.text = string.Format ("动力核心版本: {0}\r\n控制引擎版本: {1}", GlobeVar.binaryVersion, GlobeVar.localVersion);
		}

	}

	public static void Show () {
		GameObject gameObject = new GameObject("__GameStartProgressBar__");
		gameObject.AddComponent<GameStartProgressBar>();	
	}

	void OnDestroy () {
		// 进度条界面清除掉
		DestroyScope ();
		if( null != this.loadRoot ) {
			GameObject.Destroy(this.loadRoot);
		}
	}
}
