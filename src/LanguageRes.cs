/// <summary>
/// User-facing Chinese texts for the boot and update flow: connecting and reconnecting messages, a
/// prompt to enable the network, update-progress notes, maintenance notices, storage-space and
/// corrupted-data errors, a failed environment check, a failed patch write, a mobile-data download
/// confirmation, and the label of the repair-and-restart button. Texts containing {0} and {1} are
/// format strings that need arguments for versions or for the patch to download.
/// </summary>
public class LanguageRes {
    public const string RECONNECT_SERVER_TIPS = "正在重连服务器，请确认网络连接已经打开...";
    public const string CONNECT_TO_SERVER_FAIL = "正在连接服务器..";
    public const string CONNECT_TO_UPDATE_SERVER = "正在连接服务器...";

    public const string NETWORK_DISCONNECT = "请打开网络连接";
    //更新本地列表文件失败
    public const string DOWNLOADING_UPDATE_LIST = "请稍等，正在更新..";
    public const string DOWNLOAD_UPDATE_LIST_FAIL = "请稍等，正在更新...";

    //更新文件错误
    public const string INVALID_SERVER_VERSION_FILE = "服务器维护中，稍后游戏将继续启动...";

    //版本信息
    public const string VERSION_INFO = "动力核心版本: {0}\r\n控制引擎版本: {1}";

    //实装补丁
    public const string DEPLOY_PATCH_BUNDLE = "实装中..";

    //新版本有错误，需要下载新的安装包
    public const string VERSION_NEED_INSTALL_NEW_BINARY = "游戏已经更新，请下载安装新版完整包\n您的版本[{0}] 新版本[{1}]";

    //服务器cnd补丁文件损坏
    public const string CDN_PATCH_FILE_INVALID = "服务器更新中，稍后游戏将继续启动...\n您的版本[{0}] 即将上线版本[{1}]";

    public const string SPACE_NOT_ENOUGH = "存储空间不足，请清理设备空间后，尝试点击修复游戏";

    public const string BAD_DATA = "游戏数据异常，如果修复游戏无效，请重新安装游戏";

    // 运行环境检测失败
    public const string ENV_CHECK_FAIL = "运行环境检测失败，如果修复游戏无效，请重新安装游戏";

    public const string WRITE_PATCH_FILE_FAIL = "写入更新文件失败，请清理空间后重启游戏!";

    public const string GET_REMOTE_FILE_INFO = "正在获取更新文件信息";

    //更新确认
    public const string UPGRADE_COMFIRM_TIPS = "您正在使用移动网络流量\r\n即将下载更新补丁[{0}]\r\n点击确定后开始更新";

    public const string TRY_FIX_GAME_BTN = "尝试修复并重启";
}
