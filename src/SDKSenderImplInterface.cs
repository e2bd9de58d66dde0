using UnityEngine;

/// <summary>
/// SDK实现接口
/// </summary>
public abstract class SDKSenderImplInterface
{
	/// <summary>
	/// 获取SDK类型
	/// </summary>
	public abstract string GetSDKType();
	
	/// <summary>
	/// SDK初始化
	/// </summary>
	public abstract bool InitSDK();
	
	/// <summary>
	/// 显示登陆界面
	/// </summary>
	public abstract void ShowLogin();
	
	/// <summary>
	/// 显示用户中心界面(在未登录的情况下调用时，不会触发UserLogout回调)
	/// </summary>
	public virtual void ShowUserCenter() { }
	
	/// <summary>
	/// 显示支付界面
	/// </summary>
	public abstract void ShowPay(
		string			moneyAmount, 
		string			productName, 
		string 			productId, 
		string			appName, 
		string 			appUserName, 
		string			appUserId, 
		string			cpInfo, 
		string			appUserLevel, 
		string			serverId,
		string			appExt1);

    /// <summary>
	/// 显示GAEA支付界面
	/// </summary>
	public abstract void ShowGAEAPay(
		string			appId,
		string			serverId,
		string			uid,
		string			amount,
		string			orderId,
		string			item,
		string			actual_amount,
		string			payext,
		string			currency,
		string			signature);
	
	/// <summary>
	/// 退出登陆，注销
	/// </summary>
	public abstract void Logout();
	
	/// <summary>
	/// 获取是否已经登陆
	/// </summary>
	/// <returns>>=0 已经登了（并表示账号类型），-1未登陆 </returns>
	public virtual int GetLoginState() 
	{
		// Default reports logged in with account type 1; providers override this to report their
		// real state.
		return 1;
	}
	
	/// <summary>
	/// 获取会话有效时长（秒）
	/// </summary>
	public virtual int GetSessionLife() 
	{
		// 6 hours, in seconds (6 * 60 * 60 = 21600).
		return 60 * 60 * 6;
	}
	
	public virtual string GetSDKParam(string paramType)
	{
		return string.Empty;
	}

    public virtual void SendSDKCommand(string command, string param)
    {
    }
}
