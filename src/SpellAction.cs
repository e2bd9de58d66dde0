/*
 * Static entry points for spell visuals and poses. Each looks up the actors it needs by string id
 * through ActorManager and passes the resulting GameObjects to FxManager, which returns a uint
 * handle for the effect. A failed lookup returns 0 before anything plays, and the removal calls
 * treat 0 as nothing to remove, so 0 works as the no-effect handle throughout. The remaining
 * helpers find a played effect's object by handle, in either the fly lookup or the plain one, and
 * read or switch the active state of one of its children.
 */
using System;
using LuaInterface;
using UnityEngine;
using PathologicalGames;
using Object = UnityEngine.Object;

public static class SpellAction
{
    public static uint PlayFx(string sourceId, string targetId, string resource, string attachPoint, int attachType, float mixedFxScale, float bodyScale, bool useScale, float externalScale, float spdFactor, string lookAtId, bool isAsyncLoad)
    {
        // GetActorOrDummy lets either an actor or a dummy object serve as the source or target; a
        // miss on either returns 0.
        GameObject source = ActorManager.Ins.GetActorOrDummy(sourceId);
        if (source == null)
        {
            return 0;
        }
        GameObject target = ActorManager.Ins.GetActorOrDummy(targetId);
        if (target == null)
        {
            return 0;
        }

		GameObject lookAt = null;
        return FxManager.Ins.PlayFx(source, target, resource, attachPoint, attachType, mixedFxScale, bodyScale, useScale, externalScale, spdFactor, lookAt, isAsyncLoad);       
    }
    public static bool RemoveFx(uint effect)
    {
        // A zero handle means no effect was played, so false is returned without asking FxManager.
        if (effect == 0)
        {
            return false;
        }
        return FxManager.Ins.RemoveFx(effect);
    }
    public static uint PlayRigidFly(string casterId, string sourceId, string sourcePoint, string targetId, string targetPoint, string resource, float timeLen, float parabolaHeight, bool keepLookForward, float acceleration, float scale, bool isAsyncLoad)
    {
        // Caster, source and target must all resolve, checked in that order; the first one missing
        // returns 0.
        GameObject caster = ActorManager.Ins.GetActorOrDummy(casterId);
        if (caster == null)
        {
            return 0;
        }
        GameObject source = ActorManager.Ins.GetActorOrDummy(sourceId);
        if (source == null)
        {
            return 0;
        }

        GameObject target = ActorManager.Ins.GetActorOrDummy(targetId);
        if (target == null)
        {
            return 0;
        }
        // A target object is given here, so the position argument is Vector3.zero;
        // PlayRigidFlyToPos does the reverse.
        return FxManager.Ins.PlayRigidFly(caster, source, target, Vector3.zero, resource, sourcePoint, targetPoint, timeLen, parabolaHeight, keepLookForward, acceleration, scale, isAsyncLoad);
    }

    public static uint PlayLineFly(string casterId, string sourceId, string sourcePoint, string targetId, string targetPoint, string resource, float scale, bool isAsyncLoad)
    {
        GameObject caster = ActorManager.Ins.GetActorOrDummy(casterId);
        if (caster == null)
        {
            return 0;
        }
        GameObject source = ActorManager.Ins.GetActorOrDummy(sourceId);
        if (source == null)
        {
            return 0;
        }

        GameObject target = ActorManager.Ins.GetActorOrDummy(targetId);
        if (target == null)
        {
            return 0;
        }

        // Same lookups as PlayRigidFly, but with no flight time, height or acceleration.
        return FxManager.Ins.PlayLineFly(caster, source, target, resource, sourcePoint, targetPoint, scale, isAsyncLoad);
    }

    public static uint PlayRigidFlyToPos(string casterId, string sourceId, string sourcePoint, float x, float y, float z, string resource, float timeLen, float parabolaHeight, bool keepLookForward, float acceleration, float scale, bool isAsyncLoad)
    {
        GameObject caster = ActorManager.Ins.GetActorOrDummy(casterId);
        if (caster == null)
        {
            return 0;
        }
        GameObject source = ActorManager.Ins.GetActorOrDummy(sourceId);
        if (source == null)
        {
            return 0;
        }
        // Passes a null target with the (x, y, z) position and an empty target point, in place of
        // the target actor that PlayRigidFly takes. Only caster and source need to resolve.
        return FxManager.Ins.PlayRigidFly(caster, source, null, new Vector3(x, y, z), resource, sourcePoint, string.Empty, timeLen, parabolaHeight, keepLookForward, acceleration, scale, isAsyncLoad);
    }

    public static bool RemoveFly(uint effect)
    {
        if (effect == 0)
        {
            return false;
        }
        // Fly handles are removed through their own FxManager call, just as GetFxGameObject looks
        // them up separately.
        return FxManager.Ins.RemoveFly(effect);
    }

    public static void PlayCV(string sound)
    {
        AudioHelper.PlayCV(sound);
    }

    //reason : 动作来源
    public static void PlayPose(string reason, string userId, string aniName, bool crossFade, string rotateTargetId, float spdFactor, float waitingTime, bool shouldPending)
    {
        // Looks the id up with GetActor rather than GetActorOrDummy. A miss returns silently,
        // while an empty animation name is logged with the reason.
        var unit = ActorManager.Ins.GetActor(userId);
        if (unit == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(aniName))
        {
            Log.Error("PlayPose:ani is Empty:{0}",reason);
            return;
        }
        // A spell pose restarts even when the state is already playing.
        ActorManager.Ins.PlayPose(userId, aniName, true, crossFade);
    }

    public static void PlayHurtPose(string reason, string userId, string rotateTargetId, float spdFactor, bool persistenceHurt)
    {
        var unit = ActorManager.Ins.GetActor(userId);
        if (unit == null)
        {
            return;
        }
    }
    /// <summary>
    /// 无限循环的Ui特效 指定持续时间后消失
    /// </summary>
    /// <param name="source"></param>
    /// <param name="fxName"></param>
    /// <param name="attachPoint"></param>
    /// <param name="attachType"></param>
    /// <param name="timeLen"></param>
    /// <returns></returns>
    public static uint PlayUIFxWithTime(GameObject source,string fxName, string attachPoint, int attachType, float timeLen,bool isAsyncLoad)
    {
        // The source object is used as given, with no id lookup, and the final scale is 1.
        return FxManager.Ins.PlayFxWithTime(source, fxName, attachPoint, attachType, 1.0f, 1.0f, timeLen, 1, isAsyncLoad);
    }

    /// <summary>
    /// 无限循环的Ui特效 指定持续时间后消失
    /// </summary>
    /// <param name="source"></param>
    /// <param name="fxName"></param>
    /// <param name="attachPoint"></param>
    /// <param name="attachType"></param>
    /// <param name="timeLen"></param>
    /// <returns></returns>
    public static uint PlayFxWithTimeAndScale(GameObject source, string fxName, string attachPoint, int attachType, float timeLen,float scale,bool isAsyncLoad)
    {
        // Same as PlayUIFxWithTime, but passes the caller's scale.
        return FxManager.Ins.PlayFxWithTime(source, fxName, attachPoint, attachType, 1.0f, 1.0f, timeLen, scale, isAsyncLoad);
    }

    public static uint PlayFxWithTime(string sourceId, string fxName, string attachPoint, int attachType, float timeLen,bool isAsyncLoad)
    {
        // Resolves the source by id, then plays as PlayUIFxWithTime does, with scale 1.
        GameObject source = ActorManager.Ins.GetActorOrDummy(sourceId);
        if (source == null)
        {
            return 0;
        }       
        return FxManager.Ins.PlayFxWithTime(source, fxName, attachPoint, attachType, 1.0f, 1.0f, timeLen, 1, isAsyncLoad);
    }

    public static GameObject GetFxGameObject(bool isFlyFx, uint effectId)
    {
        // The flag picks which FxManager lookup the handle goes to; pass true for handles from
        // PlayRigidFly, PlayRigidFlyToPos or PlayLineFly.
        if (isFlyFx)
        {
            return FxManager.Ins.GetFlyFxGameObject(effectId);
        }
        else
        {
            return FxManager.Ins.GetFxGameObject(effectId);
        }
    }

    public static void SetFxChildActive(bool isFlyFx, uint effectId, string childPath, bool isActive)
    {
        GameObject gameobject = GetFxGameObject(isFlyFx, effectId);
        if (gameobject == null)
        {
            Log.Error("SetFxChildActive can't find the effect [{0}]",effectId);
            return;
        }
        // A missing effect or a missing child is logged and nothing changes.
        GameObject childObj = GameObjectHelper.FindChildByPath(gameobject, childPath);
        if (childObj != null && childObj.gameObject != null)
        {
            childObj.gameObject.SetActive(isActive);
            return;
        }
        Log.Error("SetFxChildActive can't find the ChildPath [{0}]", childPath);
    }

    public static bool GetFxChildActive(bool isFlyFx, uint effectId, string childPath)
    {
        GameObject gameobject = GetFxGameObject(isFlyFx, effectId);
        if (gameobject == null)
        {
            Log.Error("SetFxChildActive Can't find the effect [{0}]" ,effectId);
            return false;
        }
        GameObject childObj = GameObjectHelper.FindChildByPath(gameobject, childPath);
        if (childObj != null && childObj.gameObject != null)
        {
            // Reads activeSelf, so a child can report true while an inactive parent hides it.
            return childObj.gameObject.activeSelf;
        }
        Log.Error("GetFxChildActive can't find the childPath[{0}]",childPath);
        // False is also returned when the effect or the child is missing; only the log tells that
        // apart from an inactive child.
        return false;
    }
}
