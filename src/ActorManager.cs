/*
 * Creates, looks up, moves, scales, animates and restyles character models, keyed by string id,
 * under a single scene-wide instance reached through Ins. CreateActor wraps each instantiated
 * prefab in an empty parent and gives both objects the same name, and actorMap stores that
 * wrapper. Position, rotation and whole-actor scale act on the wrapper. Model scale, highlight,
 * ambient tint and shader passes find the model as the wrapper's child of the same name.
 * Attach-point, texture, material and head-tag calls search the wrapper's children by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActorManager : MonoBehaviourX{

    /// <summary>
    /// Maps actor id to its wrapper object, not to the instantiated model.
    /// </summary>
    protected Dictionary<String, GameObject> actorMap = new  Dictionary<String, GameObject>();
    /// <summary>
    /// Read only by GetActorOrDummy, after actorMap has no match, and emptied by Clear.
    /// </summary>
    protected Dictionary<String, GameObject> dummys = new Dictionary<String, GameObject>();

    private static ActorManager ins = null;

    /// <summary>
    /// Shared by every actor, so successive highlights get different stencil values whichever actor
    /// they are on.
    /// </summary>
    private static int stencilIndex = 0;

    public static ActorManager Ins { get { return ins; } }

    /// <summary>
    /// A second instance logs an error but still replaces ins, so the newest instance wins.
    /// </summary>
    private void Awake() {
        if(null != ins) {
            Debug.LogError("ActorManager Recreate!!");
        }
        // Zeroing the manager's local position makes the local positions set by SetActorPos
        // relative to the manager's parent.
        transform.localPosition = Vector3.zero;

        ins = this;
    }

    private void OnDestroy() {
        DestroyScope();
        
        // Only the current instance clears ins, so destroying an older duplicate leaves the newer
        // one reachable.
        if(ins == this) {
            ins = null;
        }
    }

    /// <summary>
    /// Ids in actorMap take precedence over ids in dummys. Dictionary lookups throw on a null key,
    /// and unlike GetActor this method has no null check.
    /// </summary>
    public GameObject GetActorOrDummy(String actorId) {
        GameObject ret = null;
        if(actorMap.TryGetValue(actorId, out ret)) {
            return ret;
        }
        else if(dummys.TryGetValue(actorId, out ret)) {
            return ret;
        }

        return null;
    }

    public GameObject GetActor(String actorId) {
        // Guards TryGetValue, which throws ArgumentNullException for a null key.
        if(null == actorId) {
            Log.Error("GetActor ERROR actorId is null");
            return null;
        }

        GameObject ret = null;
        if(actorMap.TryGetValue(actorId, out ret)) {
            return ret;
        }
        return null;
    }

    /// <summary>
    /// 获取角色的挂点
    /// </summary>
    public GameObject GetActorPoint(String actorId, String pointName) {
        GameObject actor = GetActor(actorId);
        if(null == actor) {
            return null;
        }

        GameObject tag = GameObjectHelper.FindChildByName(actor, pointName);
        if(null == tag) {
            Log.Error("无法找到角色挂点 actorId [{0}]: pointName:[{1}]", actorId, pointName);
            return null;
        }

        return tag;
    }

    /// <summary>
    /// 获取角色的位置
    /// </summary>
    public Vector3 GetActorPos(String actorId, Vector3 deltaPos) {
        GameObject actor = GetActor(actorId);

        if(null == actor) {
            return Vector3.zero;
        }

        // TransformVector applies the wrapper's rotation and scale to the offset, so with scale 2
        // and no rotation, deltaPos (0,1,0) adds (0,2,0). A missing actor returns the world
        // origin, which callers cannot tell apart from a real position.
        return actor.transform.position + actor.transform.TransformVector(deltaPos);
    }

    /// <summary>
    /// 创建角色
    /// </summary>
    public void CreateActor(String actorId, String path) {
        GameObject prefab = ResourceMgr.Load<GameObject>(path);
        if(null != prefab) {
            GameObject actor = GameObject.Instantiate<GameObject>(prefab);
            // The empty wrapper is what actorMap stores; the model beneath it keeps a zeroed local
            // transform.
            GameObject prefabRoot = new GameObject();
            prefabRoot.transform.SetParent(transform);
            actor.transform.SetParent(prefabRoot.transform);
            actor.transform.localEulerAngles = Vector3.zero;
            actor.transform.localPosition = Vector3.zero;
            actor.transform.localScale = Vector3.one;


            // For a prefab named "Hero" and id "7", the clone name "Hero(Clone)" becomes
            // "Hero(Clone)7" and then "Hero7". Wrapper and model must share this name because
            // transform.Find(actor.name) locates the model by it.
            string name = actor.name + actorId;
            name = name.Replace("(Clone)", string.Empty);
            prefabRoot.name = name;
            actor.name = name;
            // Reusing an id replaces the previous wrapper, which is destroyed with its model.
            RemoveActor(actorId);
            actorMap[actorId] = prefabRoot;
        } else {
            Log.Error("创建角色prefab失败 {0}", path);
        }
    }

    /// <summary>
    /// 删除角色
    /// </summary>
    public void RemoveActor(String actorId) {
        // The map entry goes at once, so later lookups miss even though Destroy takes effect only
        // at the end of the frame.
        GameObject actor = GetActor(actorId);
        actorMap.Remove(actorId);
        if(null != actor) {
            GameObject.Destroy(actor);
        }
    }

    /// <summary>
    /// 设置角色位置
    /// </summary>
    public void SetActorPos(String actorId, float x, float y, float z) {
        GameObject actor = GetActor(actorId);
        if(null != actor) {
            actor.transform.localPosition = new Vector3(x, y, z);
        }
    }

    /// <summary>
    /// 获取角色模型的缩放
    /// </summary>
    public float GetActorModuleScale(String actorId) {
        GameObject actor = GetActor(actorId);
        if(null != actor) {
            // Find with actor.name finds the model child created by CreateActor. The returned
            // value is the x component only, and it falls back to 1 when the actor or model is
            // missing.
            Transform actorObj = actor.transform.Find(actor.name);
            if(null != actorObj) {
                return actorObj.transform.localScale.x;
            }
        }
        return 1f;
    }

    /// <summary>
    /// 设置角色模型的缩放
    /// </summary>
    public void SetActorModuleScale(String actorId, float s) {
        GameObject actor = GetActor(actorId);
        if(null != actor) {
            // Scales the model and its particles, whereas SetActorScale scales the wrapper alone.
            Transform actorObj = actor.transform.Find(actor.name);
            if(null != actorObj) {
                actorObj.transform.localScale = new Vector3(s, s, s);
                GameObjectHelper.SetParticleScale(actorObj.gameObject, s);
            }
        }
    }

    /// <summary>
    /// 设置角色的缩放
    /// </summary>
    public void SetActorScale(String actorId, float s) {
        GameObject actor = GetActor(actorId);
        if (null != actor) {
            actor.transform.localScale = new Vector3(s, s, s);
        }
    }

    public void SetActorHightLight( string actorId, float width ) {
        GameObject actor = GetActor(actorId);
        if (null == actor) {
            return ;
        }
        Transform actorObj = actor.transform.Find(actor.name); 
        if(null != actorObj) {
            SkinnedMeshRenderer skin  = actorObj.GetComponentInChildren<SkinnedMeshRenderer>();
            if( null == skin) {
                Log.Error("SkinnedMeshRenderer is null {0}",actor.name);
                return ;
            }
            // Renderer.material gives this renderer its own material instance, so the outline
            // changes only this actor.
            Material mtl = skin.material;
            if(null == mtl) {
                Log.Error("material is null {0}",actor.name);
                return ;
            }

            // Widths below 0.0001 switch the outline off and reset the stencil to 0.
            if(width < 0.0001f) {
                mtl.SetFloat("_SelectOutLightWidth", 0); 
                mtl.SetFloat("_Stencil",  0);
            } else {
                // Counts 1 to 6 and wraps around: when the index is 6 it resets to 0, then
                // increments to 1.
                if(stencilIndex > 5) {
                   stencilIndex = 0;
                }
                stencilIndex++;
                mtl.SetFloat("_SelectOutLightWidth", width); 
                mtl.SetFloat("_Stencil", stencilIndex);
            }
           
        }
    }

    public void SetActorAmbientColor( string actorId, float width, float r, float g, float b, float a) {
        GameObject actor = GetActor(actorId);
        if (null == actor) {
            return ;
        }
        Transform actorObj = actor.transform.Find(actor.name); 
        if(null != actorObj) {
            // Non-mesh renderers such as particle renderers are found here but skipped by the type
            // test below.
            Renderer[] skin  = actorObj.GetComponentsInChildren<Renderer>();
            if(skin.Length == 0) {
                Log.Error("Renderer is null {0}",actor.name);
                return ;
            }
            foreach (Renderer mesh in skin)
            {
                if (mesh is MeshRenderer || mesh is SkinnedMeshRenderer)
                {
                    if (width < 0.0001f)
                    {
                        // Clearing the property block restores the shared material values without
                        // creating material instances.
                        mesh.SetPropertyBlock(null);
                    }
                    else
                    {
                        // A property block overrides the ambient values for this renderer only,
                        // leaving the shared material untouched.
                        var properties = new MaterialPropertyBlock();
                        properties.SetFloat("_AmbientReplaceRate", width);
                        properties.SetColor("_AmbientReplaceColor", new Color(r, g, b, a));
                        mesh.SetPropertyBlock(properties);
                    }
                }
            }

        }
    }

    public void SetActorPassEnabled( string actorId, string passName, bool enabled ) {
        GameObject actor = GetActor(actorId);
        if (null == actor) {
            return ;
        }
        Transform actorObj = actor.transform.Find(actor.name); 
        if(null != actorObj) {
            Renderer[] skin  = actorObj.GetComponentsInChildren<Renderer>();
            if(skin.Length == 0) {
                Log.Error("Renderer is null {0}",actor.name);
                return ;
            }
            foreach (Renderer mesh in skin)
            {
                if (mesh is MeshRenderer || mesh is SkinnedMeshRenderer)
                {
                    // Accessing material instantiates a per-renderer copy, so the pass toggle
                    // affects this actor only.
                    var mat = mesh.material;
                    if (mat != null && mat.shader != null)
                    {
                        mat.SetShaderPassEnabled(passName,enabled);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 设置角色的贴图
    /// </summary>
    public void ChangeActorTexture(String actorId, String tagPoint, String texturePath) {
        GameObject actor = GetActor(actorId);
        if(null != actor) {
            // Only the Renderer on the named child itself is changed, not renderers beneath it.
            GameObject point = GameObjectHelper.FindChildByName(actor, tagPoint);
            if(null != point) {
                Renderer renderer = point.GetComponent<Renderer>();
                if(null != renderer && null != renderer.material) {
                    renderer.material.mainTexture = ResourceMgr.Load<Texture>(texturePath);
                }
            }
        }
    }

    /// <summary>
    /// 设置角色的材质
    /// </summary>
    public void ChangeActorMaterial(String actorId, String tagPoint, String matPath) {
        GameObject actor = GetActor(actorId);
        if(null != actor) {
            GameObject point = GameObjectHelper.FindChildByName(actor, tagPoint);
            if(null != point) {
                Renderer renderer = point.GetComponent<Renderer>();
                if(null != renderer && null != renderer.material) {
                    renderer.material = ResourceMgr.Load<Material>(matPath);
                }
            }
        }
    }

    /// <summary>
    /// 设置角色的朝向
    /// </summary>
    public void SetActorEluAngles(String actorId, float x, float y, float z) {
        GameObject actor = GetActor(actorId);
        if(null != actor) {
            // Sets world rotation, while SetActorPos sets a local position.
            actor.transform.rotation = Quaternion.Euler(x, y, z); 
        }
    }

    /// <summary>
    /// 改变角色的层级
    /// </summary>
    public void ChangeLayerByName(String actorId, String name) {
        GameObject actor = GetActor(actorId);
        if(null != actor) {
            GameObjectHelper.ChangeLayerByName(actor, name);
        }
    }

    /// <summary>
    /// 角色动作
    /// </summary>
    public void PlayPose(String actorId, String action, bool isForce, bool isCrossFade) {
        GameObject actor = GetActor(actorId);
        if(null != actor) {
            Animator animator = actor.GetComponentInChildren<Animator>();
            if (null != animator)
            {
                // Cross-fading begins only when layer 0 is not already in the requested state. If
                // it is, control falls through to the Play calls below.
                if (isCrossFade)
                {
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName(action))
                    {
                        animator.CrossFade(action, 0.1f);
                        return;
                    }
                }

                if (isForce)
                {
                    // Restarts the state on layer 0 from normalized time 0.
                    animator.Play(action, 0, 0);
                }
                else
                {
                    animator.Play(action);
                }
            }

        }
    }

    public bool IsPose(String actorId, String action) {
        
        GameObject actor = GetActor(actorId);
        if(null != actor) {
            Animator animator = actor.GetComponentInChildren<Animator>();
            if(null != animator) {
                // Checks only the current state of layer 0.
                return animator.GetCurrentAnimatorStateInfo(0).IsName(action);
            }
        }
        return false;
    }
    
    /// <summary>
    /// 取得角色屏幕坐标转化成UICamera的坐标
    /// </summary>
    public Vector3 GetActorUICameraPos(String actorId, float x, float y, float z, String tag) {
        Camera actorCamera = GameManager.Ins.ActorCamera.GetComponent<Camera>();
        Camera uiCamera = GameManager.Ins.UICamera.GetComponent<Camera>();
        GameObject actor = GetActor(actorId);

        if(null == actor) {
            Log.Error("无法找到角色 {0}", actorId);
            return Vector3.zero;
        }

        // An empty or unmatched tag falls back to the wrapper's own position.
        if(!string.IsNullOrEmpty(tag)) {
            GameObject tagObj = GameObjectHelper.FindChildByName(actor, tag);
            if(null != tagObj) {
                actor = tagObj;
            }
        }

        // The offset is added in world space, unrotated and unscaled, unlike the offset in
        // GetActorPos. The screen point's z, its depth from the actor camera, is reused as the
        // distance in front of the UI camera.
        Vector3 pos = actorCamera.WorldToScreenPoint(actor.transform.position + new Vector3(x, y, z));
        pos = uiCamera.ScreenToWorldPoint(pos);

        return pos;
    }


    /// <summary>
    /// UI上面一个角色的挂件目前表现形式为头顶上的血条
    /// </summary>
    public bool AddActorHeadTag(GameObject obj, String actorId) {
        GameObject actor = GetActor(actorId);
        if(actor != null) {
            //修改birdge的父节点
            obj.transform.SetParent(actor.transform, false);
            // A local offset under the actor, 10 units above it and -100 on z.
            obj.transform.localPosition = new Vector3(0, 10,-100);
            // This sets world rotation, so the tag stays unrotated whatever the actor's facing is.
            obj.transform.rotation = Quaternion.Euler(0, 0, 0);
            // Moving the tag to the head-tag camera's layer lets that camera render it.
            GameObjectHelper.ChangeLayer(obj, GameManager.Ins.HeadTagCamera.layer);
            return true;
        }        
        return false;
    }

    public bool DestroyActorHeadTag(String actorId) {
        GameObject actor = GetActor(actorId);
        if(actor != null) {
            // Find searches direct children only, so the tag must be named "HeadTag" plus the id,
            // a name AddActorHeadTag does not assign.
            Transform t = actor.transform.Find("HeadTag" + actorId);
            if(null != t && null != t.gameObject) {
                GameObject.Destroy(t.gameObject);
                return true;
            }
        }
        return false;
    }

    public void Clear() {
        // Destroys every child and forgets every id in actorMap and dummys.
        GameObjectHelper.DestroyAllChildGameObject(gameObject);
        actorMap.Clear();
        dummys.Clear();
    }
}
