using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public static class UnityAnalytics {

	/// <summary>
	/// Enables or disables Analytics tracking. 
	/// The value of the tracking state is stored between sessions.
	/// </summary>
	/// <param name="enabled">If set to <c>true</c> enabled.</param>
	public static void SetAnalyticsEnabled(bool enabled) {
		Analytics.enabled = enabled;
	}
	
	/// <summary>
	/// 设置标识id
	/// </summary>
	/// <param name="userId">User identifier.</param>
	public static void SetUserId(string userId) {
		Analytics.SetUserId(userId);
	}
	
	/// <summary>Tracks an IAP purchase event.</summary>
	/// <remarks>
	/// @productId -product ID as defined in the game store
	/// @amount - the real currency amount of the transaction
	/// @currency - ISO currency code such as "USD" or "AUD"
	/// </remarks>
    public static void Transaction(string productId,float amount,string currency)
    {
        // Float to decimal conversion carries float rounding into the amount, for example 0.99f
        // becomes roughly 0.99.
        Analytics.Transaction(productId, (decimal)amount, currency);
    }

	static Dictionary<string, object> _customEventParam;
	/// <summary>
	/// 开始自定义事件
	/// </summary>
	public static void BeginCustomEvent()
	{
		// Starting again discards any parameters collected and not yet sent.
		_customEventParam = new Dictionary<string, object>();
	}
	/// <summary>
	/// 添加浮点数
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public static void CustomEventAddFloat(string key,float value)
	{
		if(_customEventParam == null)
		{
            BeginCustomEvent();
		}
		// Dictionary.Add throws on a duplicate key within one event, and all three adders share
		// the same dictionary.
		_customEventParam.Add(key, value);
	}
	/// <summary>
	/// 添加Int数
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public static void CustomEventAddInt(string key, int value)
	{
		if (_customEventParam == null)
		{
			BeginCustomEvent();
		}
		_customEventParam.Add(key, value);
	}
	/// <summary>
	/// 添加字符串
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public static void CustomEventAddString(string key, string value)
	{
		if (_customEventParam == null)
		{
			BeginCustomEvent();
		}
		_customEventParam.Add(key, value);
	}
	/// <summary>
	/// 发送自定义事件
	/// </summary>
	/// <param name="eventName">Event name.</param>
	public static void SendCustomEvent(string eventName)
	{
		if (_customEventParam == null)
		{
			// With no parameters collected, the event is sent without a dictionary.
			Analytics.CustomEvent(eventName);
		}
		else
		{
			if (_customEventParam.Count > 0)
			{
				Analytics.CustomEvent(eventName, _customEventParam);
			}
			else
			{
				Analytics.CustomEvent(eventName);
			}
			// Reset after sending, so the next event starts empty even when no Begin call comes
			// first.
			_customEventParam = null;
		}
	}

}
