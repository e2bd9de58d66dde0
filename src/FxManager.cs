using UnityEngine;
using System.Collections.Generic;
using FlyExecGUID = System.UInt32;
using System;
using PathologicalGames;
using Action = System.Action;
public static class FxDefines
{
    static string[] _fxAssets;
    static GameObject[] _fxTemplate;
    static FxDefines()
    {
        _fxAssets = new string[(int)FxEnum.COUNT];
        _fxTemplate = new GameObject[(int)FxEnum.COUNT];
        _fxAssets[(int)FxEnum.LvUp] = "FX/LevelUp_0";
        _fxAssets[(int)FxEnum.FuhuoFx] = "FX/revive_0";
        _fxAssets[(int)FxEnum.TeshuConlFx] = "UIFX/UIFX_skillpro_nuqiqiu";
    }
    public static string GetAssetName(FxEnum index)
    {
        return _fxAssets[(int)index];
    }
    public static void SetAssetName(FxEnum index, string value)
    {
        int idx = (int)index;
        _fxTemplate[idx] = null;
        _fxAssets[idx] = value;
    }

    public static void Clear()
    {        
        for (int i = 0; i < _fxTemplate.Length; ++i)
        {
            _fxTemplate[i] = null;
        }
    }

    public static GameObject GetTemplate(FxEnum index)
    {
        int idx = (int)index;
        if(_fxTemplate[idx] != null)
            return _fxTemplate[idx];

        var assetGO = ResourceMgr.Load<GameObject>(_fxAssets[idx]);
        if (assetGO == null)
        {
            Log.Error("FxDefine GetTemplate:{0} Resource Load is null", index);
            return null;
        }

        PathologicalGames.SpawnPool spawnPool = SpawnPoolManager.Ins.FxComponentSpawnPool;
        GameObject fxObject = UnityEngine.Object.Instantiate(assetGO, Vector3.zero, Quaternion.identity, spawnPool.transform);
        fxObject.AddComponent<FxSpawnBehaviour>();
        fxObject.SetActive(false);
        _fxTemplate[idx] = fxObject;

        if (!SystemUtils.IsLowMemory())
        {
            PathologicalGames.PrefabPool prefabPool = new PathologicalGames.PrefabPool(fxObject.transform);
            prefabPool.limitInstances = false;
            spawnPool.CreatePrefabPool(prefabPool);
        }

        return fxObject;
    }
}

public class FxManager : MonoBehaviourX
{
    protected Dictionary<string, GameObject> fxObjectTemplates = new Dictionary<string, GameObject>();
    protected Dictionary<uint, FxSpawnBehaviour> fxObjectInstances = new Dictionary<uint, FxSpawnBehaviour>();
    protected Dictionary<uint, FlyBase> flyObjectInstances = new Dictionary<uint, FlyBase>();
    protected Dictionary<uint, bool> removeNotFoundGUIDs = new Dictionary<uint, bool>();

    private static FxManager ins = null;
    public static FxManager Ins
    {
        get
        {
            return ins;
        }
    }

    void Awake()
    {
        if (ins != null)
        {
            Debug.LogError("FxManager Recreate！");
        }
        ins = this;
    }

    void OnDestroy()
    {
        DestroyScope();
        if (ins == this)
        {
            ins = null;
        }
    }

    public List<SimpleManagerDataItem> __get_debug_info()
    {
        List<SimpleManagerDataItem> ret = new List<SimpleManagerDataItem>();
        ret.Add(new SimpleManagerDataItem("FxManager(C#),FlyTask", flyObjectInstances.Count));
        ret.Add(new SimpleManagerDataItem("FxManager(C#),FxObj", fxObjectInstances.Count));
        return ret;
    }

    // Use this for initialization
    void Start()
    {

        scope.Listen("GameShutdown", (args) =>
        {
            Clear();
        });

        scope.Listen("ActorDestoriedByPool", (args) =>
        {
            var actorId = (string)args[0];
            DespawnFxByActorId(actorId);
        });

        scope.Listen("ZBActorDestory", (args) =>
        {
            var actorId = (string)args[0];
            DespawnFxByActorId(actorId);
        });


    }


    public void DespawnFxByActorId(string actorId)
    {
        GameObject go = ActorManager.Ins.GetActor(actorId);
        if(go == null)
        {
            Log.Error("DespawnFxByActorId GO is null:{0}", actorId);
            return;
        }

        FxSpawnBehaviour[] fxChilds = go.GetComponentsInChildren<FxSpawnBehaviour>(true);
        foreach (var fb in fxChilds)
        {
            uint guid = fb.instanceHandle;
            fxObjectInstances.Remove(guid);
            flyObjectInstances.Remove(guid);
            despawnFxGameObject(fb);
        }
    }
    public bool RemoveFx(FlyExecGUID effectId)
    {
        FxSpawnBehaviour pTarget = null;
        if (fxObjectInstances.TryGetValue(effectId, out pTarget))
        {
            if (pTarget == null)
            {
                Log.Error("RemoveFx despawnFxGameObject target is null:{0}", effectId);
            }           
            fxObjectInstances.Remove(effectId);
            despawnFxGameObject(pTarget);
            return true;
        }


        removeNotFoundGUIDs[effectId] = true;

        return false;
    }

    public GameObject GetFxGameObject(FlyExecGUID effectId)
    {
        FxSpawnBehaviour pTarget = null;
        if (fxObjectInstances.TryGetValue(effectId, out pTarget))
        {
            if (pTarget == null)
            {
                Log.Error("GetFx fxObj target is null:{0}", effectId);
                return null;
            }
            return pTarget.gameObject;
        }

        return null;
    }

    public GameObject GetFlyFxGameObject(FlyExecGUID effectId)
    {
        FlyBase pTarget = null;
        if (flyObjectInstances.TryGetValue(effectId, out pTarget))
        {
            if (pTarget == null || pTarget.Effect == null)
            {
                Log.Error("GetFlyFx despawnFxGameObject target  or Effect is null:{0}", effectId);
                return null;
            }
            return pTarget.Effect.gameObject;
        }

        return null;
    }


    public void RemoveFxInstance(FlyExecGUID effectId)
    {
        if (flyObjectInstances.ContainsKey(effectId))
        {
            flyObjectInstances.Remove(effectId);
        }
        else if (fxObjectInstances.ContainsKey(effectId))
        {
            fxObjectInstances.Remove(effectId);
        }
    }

    public bool RemoveFly(FlyExecGUID effectId)
    {
        FlyBase pTarget = null;
        if (flyObjectInstances.TryGetValue(effectId, out pTarget))
        {
            flyObjectInstances.Remove(effectId);
            despawnFxGameObject(pTarget.Effect);
            return true;
        }

        removeNotFoundGUIDs[effectId] = true;

        return false;
    }

    public bool Remove(FlyExecGUID instanceId)
    {
        bool bRet = RemoveFx(instanceId);
        if (bRet == true)
            return bRet;

        bRet = RemoveFly(instanceId);
        // RemoveFx marked the id as not found; a live fly needs no mark.
        if (bRet == true)
            removeNotFoundGUIDs.Remove(instanceId);
        return bRet;
    }

    public void Clear()
    {
        foreach (var val in fxObjectInstances.Values)
        {
#if UNITY_EDITOR
            Log.Error("Destroy fx object instance on Clear, name:{0}", val.name);
#endif
            despawnFxGameObject(val);
        }

        foreach (var val in flyObjectInstances.Values)
        {
#if UNITY_EDITOR
            Log.Error("Destroy fx object instance on Clear, name:{0}", val.Effect.name);
#endif
            despawnFxGameObject(val.Effect);
        }

        fxObjectInstances.Clear();
        flyObjectInstances.Clear();
        fxObjectTemplates.Clear();
        removeNotFoundGUIDs.Clear();
        FxSpawnBehaviour.Reset();
        FxDefines.Clear();
        SpawnPoolManager.Ins.ResetFxComponentSpawnPool();
    }

    protected GameObject findChild(GameObject obj, string point, string tag)
    {
        GameObject chosen = GameObjectHelper.FindChildByName(obj, point);
        if (chosen != null)
        {
            return chosen;
        }

        return obj;
    }

    protected FxSpawnBehaviour spawnFxGameObject(GameObject template, Transform transform, FlyExecGUID uid = 0)
    {
        if (null == template)
        {
            return null;
        }

        Transform _transfrom = null ;
        if(!SystemUtils.IsLowMemory())
        {
            _transfrom = SpawnPoolManager.Ins.FxComponentSpawnPool.Spawn(template);
            if (null != transform)
            {
                _transfrom.transform.SetParent(transform, false);
            }
        }
        else
        {
            GameObject _go ;
            if (null != transform)
            {
                _go = GameObject.Instantiate<GameObject>(template, transform, false);
            }
            else
            {
                _go = GameObject.Instantiate<GameObject>(template);
            }

            _transfrom = _go.transform;
            _transfrom.localPosition = Vector3.zero;
            _transfrom.localRotation = Quaternion.identity;
        }


        if (null != _transfrom)
        {
            _transfrom.gameObject.SetActive(true);
        }

        FxSpawnBehaviour fxComponent = _transfrom.GetComponent<FxSpawnBehaviour>();
        if (null != fxComponent)
        {
            fxComponent.SpawnForUse(uid);
            return fxComponent;
        }

        Log.Error(template, "Spawn Fx <FxSpawnBehaviour> not Exists!");
        return null;
    }

    protected void despawnFxGameObject(FxSpawnBehaviour go)
    {
        if(go == null)
        {
            Log.Error("fx Obj Has Destoried");
            return;
        }

        if(SystemUtils.IsLowMemory())
        {
            GameObject.Destroy(go.gameObject);
            return;
        }

        Transform _transform = go.transform;
        go.DespawnForUse();
        _transform.SetParent(SpawnPoolManager.Ins.FxComponentSpawnPool.transform, false);
        SpawnPoolManager.Ins.FxComponentSpawnPool.Despawn(_transform);
    }

    private static Vector3 templatePosition = new Vector3(9999, -9999, 9999);

    protected FlyExecGUID createFxGameObject(ref GameObject source, ref GameObject target, string sourcePoint, string targetPoint, string resourcePath, float scale, Action<FxSpawnBehaviour> callback, bool IsAsyncLoad)
    {
        if ((source != null) && (!string.IsNullOrEmpty(sourcePoint)))
        {
            source = findChild(source, sourcePoint, "src");
        }

        if ((target != null) && (!string.IsNullOrEmpty(targetPoint)))
        {
            target = findChild(target, targetPoint, "dst");
        }

        if (string.IsNullOrEmpty(resourcePath))
        {
            resourcePath = string.Empty;
            Log.Error("createFxGameObject resourcePath is null");
            return 0;
        }

        FlyExecGUID flyIndex = FxSpawnBehaviour.SpawnForUseInstanceGUID();
        GameObject templateInstace = null;
        if (!fxObjectTemplates.TryGetValue(resourcePath, out templateInstace))
        {
            ResourceMgr.LoadWithCallback<GameObject>(IsAsyncLoad, resourcePath, (fxObjectPrefab) =>
            {
                do
                {
                    if (fxObjectPrefab == null)
                    {
                        break;
                    }

                    // A load of the same path that finished first has made the template already.
                    if (!fxObjectTemplates.TryGetValue(resourcePath, out templateInstace))
                    {
                        SpawnPool spawnPool = SpawnPoolManager.Ins.FxComponentSpawnPool;
                        templateInstace = GameObject.Instantiate(fxObjectPrefab, spawnPool.transform, false);
                        templateInstace.AddComponent<FxSpawnBehaviour>();
                        templateInstace.SetActive(false);
                        templateInstace.transform.localPosition = templatePosition;
                        fxObjectTemplates.Add(resourcePath, templateInstace);

                        if (!SystemUtils.IsLowMemory())
                        {
                            PrefabPool prefabPool = new PrefabPool(templateInstace.transform);
                            prefabPool.limitInstances = false;
                            spawnPool.CreatePrefabPool(prefabPool);
                        }
                    }

                    if (this.removeNotFoundGUIDs.ContainsKey(flyIndex))
                    {
                        this.removeNotFoundGUIDs.Remove(flyIndex);
                        Debug.LogWarningFormat("remove this effect when it async load UID{0},effectName:{1}", flyIndex, resourcePath);
                        break;
                    }

                    FxSpawnBehaviour effectObj = spawnFxGameObject(templateInstace, this.gameObject.transform, flyIndex);
                    if (effectObj != null)
                    {
                        effectObj.transform.localScale = new Vector3(scale, scale, scale);
                        if (callback != null)
                        {
                            callback(effectObj);
                        }
                    }

                } while (false);

            });
        }
        else
        {
            FxSpawnBehaviour effectObj = spawnFxGameObject(templateInstace, this.gameObject.transform, flyIndex);
            effectObj.transform.localScale = new Vector3(scale, scale, scale);
            if (callback != null)
            {
                callback(effectObj);
            }
        }

        return flyIndex;
    }

    protected FlyExecGUID playFx(GameObject caster, GameObject targetObject, string resource, string attachPoint, int attachType, float mixedFxScale, float bodyScale, bool useScale, float externalScale, float spdFactor, GameObject lookAt = null, Action<FxSpawnBehaviour> callback = null, bool isAsyncLoad = true)
    {
        if (targetObject==null)
        {
            Debug.LogWarning("null for PlayFx");
            return 0;
        }

        if(string.IsNullOrEmpty(resource))
        {
            Debug.LogError("resource is empty for PlayFx");
            return 0;
        }

        float fxScale = useScale ? bodyScale * externalScale : mixedFxScale * externalScale;
        GameObject attachObj = targetObject;
        GameObject tmpNull = null;

        var uid = createFxGameObject(ref attachObj, ref tmpNull, attachPoint, string.Empty, resource, fxScale, (FxSpawnBehaviour effectObj) =>
        {
            if(effectObj == null || effectObj.instanceHandle == 0)
            {
                return;
            }
            Transform transformEffect = effectObj.transform;
            if (attachObj != null)
            {
                if (attachType != 2)
                {
                    transformEffect.SetParent(attachObj.transform, false);
                    transformEffect.localPosition = Vector3.zero;
                    transformEffect.localRotation = Quaternion.identity;
                }
                else
                {
                    transformEffect.position = attachObj.transform.position;
                    transformEffect.rotation = attachObj.transform.rotation;
                }
            }

            if (lookAt != null)
            {
                transformEffect.LookAt(lookAt.transform);
            }

            //特效系数：
            effectObj.SetParticleScale(fxScale);

            if (attachType == 1)
            {
                float ParentScale = 1.0f;
                if (attachObj != null)
                {
                    ParentScale = attachObj.transform.lossyScale.x;
                }
                float localScale = fxScale / ParentScale;
                transformEffect.localScale = new Vector3(localScale, localScale, localScale);
            }

            if (Mathf.Abs(spdFactor - 1) > 0.001f)
            {
                effectObj.SetAnimatorObjectSpd(spdFactor);
                effectObj.SetParticleSpeed(spdFactor);
            }

            transformEffect.gameObject.SetActive(true);
            if (callback != null)
            {
                callback(effectObj);
            }

        }, isAsyncLoad);

        return uid;
    }

    public FlyExecGUID PlayFx(GameObject caster, GameObject targetObject, string resource, string attachPoint, int attachType, float mixedFxScale, float bodyScale, bool useScale, float externalScale, float spdFactor, GameObject lookAt = null, bool isAsyncLoad = true)
    {
        var effectId = playFx(caster, targetObject, resource, attachPoint, attachType, mixedFxScale, bodyScale, useScale, externalScale, spdFactor, lookAt, (FxSpawnBehaviour effectObj) =>
        {
            if(effectObj == null || effectObj.instanceHandle == 0)
            {
                return;
            }
            if(!fxObjectInstances.ContainsKey(effectObj.instanceHandle))
            {
                fxObjectInstances.Add(effectObj.instanceHandle, effectObj);
            }
            else
            {
                Debug.LogErrorFormat("PlayFx instance id [{0}] 重复" ,effectObj.instanceHandle);
            }

        }, isAsyncLoad);

        return effectId;
    }


    public FlyExecGUID PlayRigidFly(GameObject caster, GameObject source, GameObject target, Vector3 targetPosition, string resource, string sourcePoint, string targetPoint, float timeLen, float parabolaHeight, bool keepLookForward, float acceleration, float scale,bool isAsyncLoad)
    {
        bool staticTarget = (null == target);
        FlyExecGUID flyId = createFxGameObject(ref source,ref target, sourcePoint, targetPoint, resource, scale, (FxSpawnBehaviour effect) =>
        {
            if (effect == null || effect.instanceHandle == 0)
            {
                return;
            }

            if (source != null)
            {
                effect.transform.position = source.transform.position;
            }

            RigidFly fly = new RigidFly();
            if (!fly.Init(effect, caster, source, target, targetPosition, staticTarget, timeLen, parabolaHeight, keepLookForward, acceleration))
            {
                despawnFxGameObject(effect);
                return;
            }


            if (!flyObjectInstances.ContainsKey(effect.instanceHandle))
            {
                flyObjectInstances.Add(effect.instanceHandle, fly);
            }
            else
            {
                Debug.LogErrorFormat("PlayRigidFly instance id [{0}] 重复", effect.instanceHandle);
            }

        }, isAsyncLoad);

        return flyId;
    }

    public FlyExecGUID PlayLineFly(GameObject caster, GameObject source, GameObject target, string resource, string sourcePoint, string targetPoint,float scale,bool isAsyncLoad)
    {
        FlyExecGUID flyId = createFxGameObject(ref source,ref target, sourcePoint, targetPoint, resource, scale, (FxSpawnBehaviour effect) =>
        {
            if (effect == null || effect.instanceHandle == 0)
            {
                return;
            }

            LineFly fly = new LineFly();
            if (!fly.Init(effect, caster, source, target))
            {
                despawnFxGameObject(effect);
                return;
            }

            if (!flyObjectInstances.ContainsKey(effect.instanceHandle))
            {
                flyObjectInstances.Add(effect.instanceHandle, fly);
            }
            else
            {
                Debug.LogErrorFormat("PlayLineFly instance id [{0}] 重复", effect.instanceHandle);
            }
        }, isAsyncLoad);

        return flyId;
    }

    public FlyExecGUID PlayFxWithTime(GameObject source, string fxName, string point, int attachType, float bodyScale, float spdFactor, float timeLen, float mixedFxScale = 1f,bool isAsyncLoad = true) 
    {
        bool useScale = (mixedFxScale == 1);
        FlyExecGUID flyId = playFx(source, source, fxName, point, attachType, mixedFxScale, bodyScale, useScale, 1f, 1f, null,(FxSpawnBehaviour effect) =>
        {
            if (effect == null || effect.instanceHandle == 0)
            {
                return;
            }

            SimpleFx fly = new SimpleFx();
            fly.Init(effect, source, timeLen);

            if (!flyObjectInstances.ContainsKey(effect.instanceHandle))
            {
                flyObjectInstances.Add(effect.instanceHandle, fly);
            }
            else
            {
                Debug.LogErrorFormat("PlayFxWithTime instance id [{0}] 重复", effect.instanceHandle);
            }

        },isAsyncLoad);

        return flyId;
    }

    // Update is called once per frame
    void Update()
    {
        if (flyObjectInstances.Count > 0)
        {
            List<FlyBase> removeList = null;
            foreach (var kv in flyObjectInstances)
            {
                FlyBase fly = kv.Value;

                if (fly.InstanceHandle == 0)
                    fly.InstanceHandle = kv.Key;

                if (!fly.Update())
                {
                    if (removeList == null)
                        removeList = new List<FlyBase>(10);

                    removeList.Add(fly);
                }
            }

            if (removeList != null)
            {
                foreach (var fly in removeList)
                {
                    flyObjectInstances.Remove(fly.InstanceHandle);
                    despawnFxGameObject(fly.Effect);
                }
            }
        }

    }
}
