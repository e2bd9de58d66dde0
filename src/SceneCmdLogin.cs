/*
 * Both registration methods do the same thing: call TcpManager.Ins.ClearCallBack.
 */
using UnityEngine;
using LuaInterface;
using System.Diagnostics;
using Debug = UnityEngine.Debug;


public class SceneCmdLogin
{

    public static void RegisterLoginScene()
	{
		TcpManager.Ins.ClearCallBack();
	}

	public static void RegisterGameScene()
	{
		TcpManager.Ins.ClearCallBack();
	}
}
