/*
 * Creates and recycles GameObjects by resource path through the Other SpawnPool. When SystemUtils
 * reports low memory, it falls back to plain load-and-instantiate and Destroy. The first pooled
 * request for a path makes an inactive copy under the pool, caches it by path and registers it as
 * an unlimited prefab pool; later requests spawn from it. The Reset methods or Clear rebuild the
 * three pools empty. Ins exposes the first instance created.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnPoolManager : MonoBehaviourX
{
	//默认 actor 池子大小
	public static int ACTOR_DEFAULT_SPAWN_NUM = 100;
	//默认 特效池子大小
	public static int FX_DEFAULT_SPAWN_NUM = 20;

	private static SpawnPoolManager ins;

	public PathologicalGames.SpawnPool ActorComponentSpawnPool;
	public PathologicalGames.SpawnPool FxComponentSpawnPool;
	public PathologicalGames.SpawnPool OtherComponentSpawnPool;

	//缓存 OtherComponentSpawnPool 中 prefab
	private Dictionary<string, GameObject> _otherGameobject = new Dictionary<string, GameObject>();

	//使用放那哥SpawnPool的机制创建 GameObject
	//其中分为  actor fx other 三种对象池
	public GameObject SpawnGameObject(string resourcePath, GameObject parent)
	{
		bool isLowMemory = SystemUtils.IsLowMemory();
		if (isLowMemory) //内存较低使用loadInstantiate接口加载
		{
			GameObject spawnPres = ResourceMgr.Load<GameObject>(resourcePath);
			if (null == spawnPres)
				return null;
			// The low-memory path returns the object in whatever active state the asset has,
			// unlike the pooled path, which returns it inactive.
			GameObject go = GameObject.Instantiate(spawnPres, parent.transform, false);
			return go;
		}

		// SpawnPool 尚未初始化 退出
		if (null == this.OtherComponentSpawnPool)
		{
			Log.Error("OtherComponentSpawnPool 是空的");
			return null;
		}

		GameObject prefab = null;
		_otherGameobject.TryGetValue(resourcePath, out prefab);
		// 没有 找到 预设物
		if (null == prefab)
		{
			GameObject spawnPres = ResourceMgr.Load<GameObject>(resourcePath);
			if (null == spawnPres)
			{
				return null;
			}

			// The cached template is a scene copy parked under the pool, not the loaded asset, and
			// it is switched off so it stays hidden.
			prefab = GameObject.Instantiate(spawnPres, OtherComponentSpawnPool.transform, false);
			_otherGameobject.Add(resourcePath, prefab);
			prefab.SetActive(false);
			// Instances of this template are pooled without an upper limit.
			PathologicalGames.PrefabPool prefabPool = new PathologicalGames.PrefabPool(prefab.transform);
			//由于 otherSpawnPool 没有界面元素 使用无限 pool
			prefabPool.limitInstances = false;
			//将预设物 创建到 SpawnPool 管理的池子
			OtherComponentSpawnPool.CreatePrefabPool(prefabPool);
		}

		if (null == prefab)
			return null;

		Transform trans = OtherComponentSpawnPool.Spawn(prefab.transform);
		if (null == trans)
			return null;
		// With worldPositionStays false, the local transform is kept as it was under the pool.
		trans.SetParent(parent.transform, false);

		// Returned inactive; the caller must activate it.
		trans.gameObject.SetActive(false);
		return trans.gameObject;
	}

	public void DespawnGameObject(GameObject go)
	{
		bool isLowMemory = SystemUtils.IsLowMemory();
		if (isLowMemory) //内存较低直接销毁资源
		{
			GameObject.Destroy(go);
			return;
		}

		// SpawnPool 尚未初始化 退出
		if (null == this.OtherComponentSpawnPool)
		{
			Log.Error("OtherComponentSpawnPool 是空的");
			return;
		}

		if (null == go)
		{
			Log.Error("GameObject 是空的");
			return;
		}

		// Deactivated and moved back under the pool before Despawn, so the next Spawn of the same
		// template can reuse it.
		go.SetActive(false);
		//由于挂载 _parent 下 view 层级过多 所以 卸载 后 将 gameobject 移动回 OtherSpawnPool 以防止 影响效率
		go.transform.SetParent(OtherComponentSpawnPool.transform, false);
		OtherComponentSpawnPool.Despawn(go.transform);
	}

	public static SpawnPoolManager Ins
	{
		get { return ins; }
	}

	void Awake()
	{
		// A second instance logs and returns without replacing the first.
		if (null != ins)
		{
			Debug.LogError("SpawnPoolManager recreate！");
			return;
		}
		ins = this;
	}

	// Use this for initialization
	void Start()
	{
		scope.ClearEvent();
		scope.Listen("StartGameLogic", InitObjects);
	}

	public void Clear()
	{
		// Each pool is rebuilt only if it exists; a null pool stays null.
		if (null != ActorComponentSpawnPool)
		{
			this.ResetActorComponentSpawnPool();
		}
		if (null != FxComponentSpawnPool)
		{
			this.ResetFxComponentSpawnPool();
		}
		if (null != OtherComponentSpawnPool)
		{
			this.ResetOtherComponentSpawnPool();
		}
	}

	void InitObjects(params object[] param)
	{
	}

	/// <summary>
	/// 重建 Actor Spawnpool
	/// </summary>
	public void ResetActorComponentSpawnPool()
	{
		// Destroy is deferred to the end of the frame, so the old name can still be read
		// afterwards and reused for the replacement.
		GameObject oldSpwanpool = ActorComponentSpawnPool.gameObject;
		GameObject.Destroy(oldSpwanpool);
		string name = oldSpwanpool.name;
		GameObject newSpawnpoolObject = new GameObject(name);
		newSpawnpoolObject.transform.SetParent(this.transform, false);
		newSpawnpoolObject.transform.localPosition = Vector3.zero;
		// The new SpawnPool starts with no prefab pools, and objects still parented under the old
		// pool are destroyed with it.
		ActorComponentSpawnPool = newSpawnpoolObject.AddComponent<PathologicalGames.SpawnPool>();
	}
	/// <summary>
	/// 重建 Fx Spawnpool
	/// </summary>
	public void ResetFxComponentSpawnPool()
	{
		GameObject oldSpwanpool = FxComponentSpawnPool.gameObject;
		GameObject.Destroy(oldSpwanpool);
		string name = oldSpwanpool.name;
		GameObject newSpawnpoolObject = new GameObject(name);
		newSpawnpoolObject.transform.SetParent(this.transform, false);
		newSpawnpoolObject.transform.localPosition = Vector3.zero;
		FxComponentSpawnPool = newSpawnpoolObject.AddComponent<PathologicalGames.SpawnPool>();
	}

	/// <summary>
	/// 重建 Other SpawnPool
	/// </summary>
	public void ResetOtherComponentSpawnPool()
	{
		// Cached templates lived under the old pool and go with it, so the cache is emptied first;
		// the next SpawnGameObject then loads them again.
		_otherGameobject.Clear();
		GameObject oldSpwanpool = OtherComponentSpawnPool.gameObject;
		GameObject.Destroy(oldSpwanpool);
		string name = oldSpwanpool.name;
		GameObject newSpawnpoolObject = new GameObject(name);
		newSpawnpoolObject.transform.SetParent(this.transform, false);
		newSpawnpoolObject.transform.localPosition = Vector3.zero;
		OtherComponentSpawnPool = newSpawnpoolObject.AddComponent<PathologicalGames.SpawnPool>();
	}
    void OnDestroy()
    {
		DestroyScope();
        if (ins == this)
            ins = null;
    }
}
