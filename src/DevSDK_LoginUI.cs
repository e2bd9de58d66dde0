/*
 * Shows a developer login panel where the user picks an account and a server, saves both to
 * PlayerPrefs and reports the outcome to the SDK manager object by SendMessage. ShowLogin
 * schedules LoadUI, which builds the panel and fills the server dropdown from serverListStr. The
 * login button leads to OnLoginClick, which records the choices and schedules doLoginCallback.
 * That callback sends Dev_Login or Dev_Login_Failed and then destroys this component. PageUp turns
 * the pending result into a failure, and PageDown removes the panel and component without sending
 * anything.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DevSDK_LoginUI: MonoBehaviour
{
	private GameObject layoutInstance;

	private InputField inputAccount;

	private InputField inputPort;

	private GameObject ipSelector;

	private Dropdown ipSelectDrop;

	private Button btnLogin;

	private string id;

	private string port;

	/// <summary>
	/// SDKReceiver_Dev.SDKSend reads this from the component after Dev_Login. It keeps its earlier
	/// value when no list entry matches the dropdown selection.
	/// </summary>
	public string serverIp;

	private bool loginFailed;

	private bool loginClose;

	private bool autoLoginCancelled;

	private const string CALLBACK_GAMEOBJECT_NAME = "_ROOT/GLOBAL_MANAGER/_SDK_MANAGER";

	private const float DEBUG_DELAY = 0.1f;

	public string[] serverList;

	public int debugMode;

	/// <summary>
	/// Must be filled before LoadUI runs, 0.1 s after ShowLogin. While it is empty the dropdown
	/// gets no options and serverList stays null.
	/// </summary>
	public string serverListStr = string.Empty;

	private void Awake()
	{
		LuaFunSet.FireEvent("SetDEVSDKLoginServerList", null);
	}

	private void sendSdkMessage(string funcName, string param)
	{
		GameObject gameObject = GameObjectHelper.Find(CALLBACK_GAMEOBJECT_NAME);
		if (null != gameObject)
		{
			gameObject.SendMessage(funcName, param);
		}
	}

	private T GetComponentByName<T>(string name) where T : Component
	{
		GameObject gameObject = GameObjectHelper.FindChildByName(this.layoutInstance, name);
		if (gameObject)
		{
			return gameObject.GetComponent<T>();
		}
		return null;
	}

	private bool LoadUI()
	{
		GameObject parent = GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT");
		this.layoutInstance = GameObjectHelper.AddChildUGUIPrefab(parent, "UILayout/Login/uiPanelLogin");
		this.inputAccount = this.GetComponentByName<InputField>("accuntInput");
		this.inputPort = this.GetComponentByName<InputField>("portInput");
		this.btnLogin = this.GetComponentByName<Button>("submitBtn");
		this.ipSelector = GameObjectHelper.FindChildByName(this.layoutInstance, "IPSelector");
		this.ipSelectDrop = this.ipSelector.GetComponent<Dropdown>();
		LuaFunSet.FireEvent("CloseLoginNoticePanel", null);
		if (this.serverListStr != string.Empty)
		{
			string lastIp = PlayerPrefs.GetString("LastLoginUserIp");
			int selectedIndex = 0;
			// Entries are split on ':' and kept only if they are exactly ip,name. For
			// "hostA,Alpha:hostB,Beta" with a saved ip of hostB, the dropdown lists Alpha and Beta
			// and selects index 1. Filtering first keeps list indexes equal to dropdown indexes,
			// and OnLoginClick relies on that.
			this.serverList = Array.FindAll(this.serverListStr.Split(':'), s => s.Split(',').Length == 2);
			System.Collections.Generic.List<Dropdown.OptionData> options = new System.Collections.Generic.List<Dropdown.OptionData>();
			for (int i = 0; i < this.serverList.Length; i++)
			{
				string[] entry = this.serverList[i].Split(',');
				if (entry.Length == 2)
				{
					string ip = entry[0];
					string serverName = entry[1];
					options.Add(new Dropdown.OptionData(serverName));
					if (ip == lastIp)
					{
						selectedIndex = i;
					}
				}
			}
			this.ipSelectDrop.AddOptions(options);
			this.ipSelectDrop.value = selectedIndex;
		}
		this.btnLogin.onClick.AddListener(delegate
		{
			this.OnLoginClick();
		});
		string lastUserName = PlayerPrefs.GetString("LastLoginUserName");
		if (lastUserName.Length > 0)
		{
			this.id = lastUserName;
			this.inputAccount.text = lastUserName;
		}
		return true;
	}

	private void doLoginCallback()
	{
		if (this.loginClose)
		{
			return;
		}
		if (!this.loginFailed)
		{
			this.sendSdkMessage("Dev_Login", this.id);
			LuaFunSet.FireEvent("StartDoSDKLogin", null);
		}
		else
		{
			this.sendSdkMessage("Dev_Login_Failed", string.Empty);
		}
		// SDKSender_Dev.ShowLogin only adds a login component when none is present, so removing
		// this one lets the next login create a fresh one.
		UnityEngine.Object.Destroy(this);
	}

	private void doAutoLoginCallback()
	{
		if (this.autoLoginCancelled)
		{
			return;
		}
		if (null != this.layoutInstance)
		{
			UnityEngine.Object.Destroy(this.layoutInstance);
		}
		this.doLoginCallback();
	}

	private void OnLoginClick()
	{
		this.id = this.inputAccount.text;
		// An empty account falls back to the device identifier, and an empty port falls back to
		// 17800.
		if (this.id.Length == 0)
		{
			this.id = SystemInfo.deviceUniqueIdentifier;
		}
		this.port = this.inputPort.text;
		if (this.port.Length == 0)
		{
			this.port = "17800";
		}
		int selected = this.ipSelectDrop.value;
		if (this.serverList != null && selected < this.serverList.Length)
		{
			string[] entry = this.serverList[selected].Split(',');
			this.serverIp = entry[0];
		}
		PlayerPrefs.SetString("LastLoginUserName", this.id);
		PlayerPrefs.SetString("LastLoginUserIp", this.serverIp);
		PlayerPrefs.SetString("LastLoginUserPort", this.port);
		if (null != this.layoutInstance)
		{
			UnityEngine.Object.Destroy(this.layoutInstance);
		}
		// The panel disappears at once, but the result is reported after DEBUG_DELAY, so a PageUp
		// in that window still makes it a failure.
		base.Invoke("doLoginCallback", DEBUG_DELAY);
	}

	private void OnReloginClick(GameObject obj)
	{
		this.autoLoginCancelled = true;
	}

	public void ShowLogin(bool noAutoLogin)
	{
		base.Invoke("LoadUI", DEBUG_DELAY);
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.PageUp))
		{
			this.loginFailed = true;
		}
		else if (Input.GetKeyDown(KeyCode.PageDown))
		{
			// loginClose makes doLoginCallback return without sending anything.
			this.loginClose = true;
			if (null != this.layoutInstance)
			{
				UnityEngine.Object.Destroy(this.layoutInstance);
			}
			UnityEngine.Object.Destroy(this);
		}
	}
}
