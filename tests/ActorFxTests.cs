/*
 * Tests actors, spell effects, pools, audio, tweens, event components and profilers, each on a
 * freshly reset and booted World whose TestServer is disposed at the end of the test. The tests
 * call the managers directly or through Lua chunks run by LuaManager. They then step frames with
 * World.Run or World.RunUntil, because fades, flies, removals and Unity's deferred Destroy only
 * show on later frames. Results are read back from transforms, materials, audio sources, LuaLog
 * entries and captured log messages. The timing assertions take about 15 frames as half a second.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 8: actors, spell effects, effect pools and flies, pooled spawn, audio, tweens, event glue, profilers.</summary>
public class ActorFxTests
{
    /// <summary>
    /// Reset comes before Boot, so each test starts from a cleared World. Callers hold the returned
    /// server in a using so it is disposed when the test ends.
    /// </summary>
    internal static TestServer Boot()
    {
        World.Reset();
        return World.Boot();
    }

    /// <summary>
    /// Both ends of the range are included, so Near(3, 2.995f) passes with the default tolerance of
    /// 0.01.
    /// </summary>
    internal static void Near(float want, float got, float tol = 0.01f) { Assert.InRange(got, want - tol, want + tol); }

    /// <summary>
    /// Gives the first SkinnedMeshRenderer under the actor, which the material and layer checks
    /// treat as its body, or null when there is none.
    /// </summary>
    static Renderer Body(GameObject actor) { return actor.GetComponentInChildren<SkinnedMeshRenderer>(); }

    // Runs body on a device under 750 MB (SystemUtils caches the size it reads, so that reading is dropped around it).
    static void LowMemory(Action body)
    {
        // The private static cache is reached by reflection. If the field is not found, GetField
        // gives null and the SetValue calls throw.
        FieldInfo cached = typeof(SystemUtils).GetField("systemMem", BindingFlags.NonPublic | BindingFlags.Static);
        int mem = SystemInfo.systemMemorySize;
        SystemInfo.systemMemorySize = 512;
        cached.SetValue(null, 0);
        // The finally block restores the real size and clears the cache again even when an
        // assertion in body throws, so later code reads the real size afresh.
        try { body(); }
        finally { SystemInfo.systemMemorySize = mem; cached.SetValue(null, 0); }
    }

    [Fact]
    public void J41_ActorsAreCreatedPlacedDressedPosedAndRemoved()
    {
        using TestServer cdn = Boot();
        ActorManager am = ActorManager.Ins;
        foreach (string id in new[] { "1", "2" }) am.CreateActor(id, "Actor/Placeholder");
        // A path that does not load leaves no actor under id 3, which GetActor reports as null
        // below.
        am.CreateActor("3", "Actor/Missing");
        GameObject a1 = am.GetActor("1"), a2 = am.GetActor("2");
        Assert.True(am.GetActor("3") == null && a1.transform.parent == am.transform);
        // Position, turn and scale move the wrapper, so an offset turns and scales with it; model scale reaches the model.
        am.SetActorPos("1", 1, 0, 2);
        am.SetActorEluAngles("1", 0, 90, 0);
        am.SetActorScale("1", 2);
        // The offset (0,0,1) turned 90° about y becomes (1,0,0). The scale doubles it to (2,0,0),
        // and adding the position (1,0,2) gives (3,0,2).
        Vector3 p = am.GetActorPos("1", new Vector3(0, 0, 1));
        Near(3, p.x); Near(0, p.y); Near(2, p.z);
        am.SetActorModuleScale("1", 1.5f);
        // Model scale lands on the child model Placeholder1, not on the wrapper, and actor 2 keeps
        // 1.
        Assert.Equal(new[] { 1.5f, 1.5f, 1f }, new[] { am.GetActorModuleScale("1"), a1.transform.Find("Placeholder1").localScale.x, am.GetActorModuleScale("2") });
        am.ChangeLayerByName("1", "MainPlayer");
        Assert.Equal(LayerMask.NameToLayer("MainPlayer"), Body(a1).gameObject.layer);

        // Highlights take the stencil ids 1..6 in turn, width 0 clears; ambient colour, shader pass, material swap.
        am.SetActorHightLight("1", 0.5f);
        am.SetActorHightLight("2", 0.5f);
        Material m1 = Body(a1).material;
        // The second highlighted actor gets the first one's stencil plus one, and the modulo wraps
        // 6 back to 1.
        Assert.Equal(new[] { 0.5f, m1.GetFloat("_Stencil") % 6 + 1 }, new[] { m1.GetFloat("_SelectOutLightWidth"), Body(a2).material.GetFloat("_Stencil") });
        am.SetActorHightLight("1", 0f);
        // Width 0 resets both the stencil and the outline width to 0.
        Assert.Equal(new[] { 0f, 0f }, new[] { m1.GetFloat("_Stencil"), m1.GetFloat("_SelectOutLightWidth") });
        var block = new MaterialPropertyBlock();
        am.SetActorAmbientColor("1", 0.3f, 1, 0, 0, 1);
        Body(a1).GetPropertyBlock(block);
        // Ambient colour goes into the renderer's property block, not the material. Rate 0.3 with
        // colour (1,0,0,1) reads back as Color.red.
        Assert.True(block.GetFloat("_AmbientReplaceRate") == 0.3f && block.GetColor("_AmbientReplaceColor") == Color.red);
        am.SetActorAmbientColor("1", 0f, 1, 0, 0, 1);
        Body(a1).GetPropertyBlock(block);
        Assert.Equal(0f, block.GetFloat("_AmbientReplaceRate"));
        am.SetActorPassEnabled("1", "OUTLINE", false);
        // Turning the pass off changes only actor 1's material, since actor 2 still has OUTLINE
        // on.
        Assert.True(!Body(a1).material.GetShaderPassEnabled("OUTLINE") && Body(a2).material.GetShaderPassEnabled("OUTLINE"));
        am.ChangeActorMaterial("2", "Body", "Actor/Placeholder");
        // The material is applied as the shared material itself, the same object that
        // ResourceMgr.Load returns.
        Assert.Same(ResourceMgr.Load<Material>("Actor/Placeholder"), Body(a2).sharedMaterial);

        // A cross-fade starts a new state; the same state restarts only when forced.
        am.PlayPose("1", "attack", false, true);
        Assert.True(am.IsPose("1", "attack"));
        Animator anim = a1.GetComponentInChildren<Animator>();
        // After 15 frames the attack state is at about half its length. Replaying it without force
        // leaves it there, and forcing puts it back to 0.
        World.Run(15);
        am.PlayPose("1", "attack", false, true);
        Near(0.5f, anim.GetCurrentAnimatorStateInfo(0).normalizedTime);
        am.PlayPose("1", "attack", true, true);
        Near(0f, anim.GetCurrentAnimatorStateInfo(0).normalizedTime);

        // 10 ahead of the actor camera and 1 to the side lands 0.5/tan(30°) to the side on the UI camera.
        am.SetActorPos("2", 0, 0, 10);
        // 0.5/tan(30°) is about 0.866 on x, with 0 on y, measured from the UI camera's own
        // position.
        Vector3 ui = am.GetActorUICameraPos("2", 1, 0, 0, "Head") - GameManager.Ins.UICamera.transform.position;
        Near(0.5f / Mathf.Tan(30 * Mathf.Deg2Rad), ui.x); Near(0f, ui.y);

        // A head tag hangs 10 above the actor on the head-tag camera's layer.
        var tag = new GameObject("HeadTag2");
        new GameObject("Bar").transform.SetParent(tag.transform);
        // Adding a tag for an actor id that does not exist (9) returns false.
        Assert.True(am.AddActorHeadTag(tag, "2") && !am.AddActorHeadTag(new GameObject("HeadTag9"), "9"));
        Assert.Same(a2.transform, tag.transform.parent);
        // The tag sits at (0,10,-100): 10 above the actor and 100 back along its z axis.
        Assert.Equal(new Vector3(0, 10, -100), tag.transform.localPosition);
        Assert.Equal(LayerMask.NameToLayer("HeadTag"), tag.transform.Find("Bar").gameObject.layer);
        // DestroyActorHeadTag returns true at once, but the tag object only compares equal to null
        // after the next frame.
        Assert.True(am.DestroyActorHeadTag("2"));
        am.RemoveActor("1");
        Assert.Null(am.GetActor("1"));
        World.Run(1);
        // After one frame, the destroyed tag and actor 1 compare equal to null, and actor 2 is
        // still there.
        Assert.True(tag == null && a1 == null && a2 != null);
        // Creating an id again replaces its actor: the earlier one leaves the scene.
        am.CreateActor("2", "Actor/Placeholder");
        // The replaced actor takes frames to go, so RunUntil waits for it instead of a fixed
        // count.
        Assert.True(World.RunUntil(() => a2 == null));
        Assert.True(am.GetActor("2") != null);
    }

    [Fact]
    public void J42_SpellActionsFromLuaAttachFlyTimeAndRemoveEffects()
    {
        using TestServer cdn = Boot();
        ActorManager am = ActorManager.Ins;
        foreach (string id in new[] { "1", "2" }) am.CreateActor(id, "Actor/Placeholder");
        am.SetActorPos("2", 10, 0, 0);
        am.SetActorScale("2", 2);
        // Ten calls run in one Lua chunk, and each returns a handle, read below as h[0] to h[9] in
        // call order.
        object[] ret = LuaManager.Ins.DoString(@"local S = luanet.import_type('SpellAction')
            return S.PlayFx('1', '2', 'FX/revive_0', 'Head', 0, 0.5, 3, false, 2, 1, '', false),
                S.PlayFx('1', '2', 'FX/revive_0', 'Head', 1, 0.5, 3, true, 2, 1, '', false),
                S.PlayFx('1', '2', 'FX/revive_0', 'Chest', 2, 0.5, 3, false, 2, 1, '', false),
                S.PlayFx('1', '9', 'FX/revive_0', 'Head', 0, 1, 1, false, 1, 1, '', false),
                S.PlayRigidFly('1', '1', 'Chest', '2', 'Chest', 'FX/LevelUp_0', 1, 0, true, 0, 1, false),
                S.PlayRigidFlyToPos('1', '1', 'Chest', 0, 0, 8, 'FX/LevelUp_0', 1, 0, true, 0, 1, false),
                S.PlayLineFly('1', '1', 'Chest', '2', 'Head', 'FX/Placeholder_Line', 1, false),
                S.PlayFxWithTime('1', 'FX/revive_0', 'Head', 0, 0.5, false),
                S.PlayRigidFly('1', '9', 'Chest', '2', 'Chest', 'FX/LevelUp_0', 1, 0, true, 0, 1, false),
                S.PlayFx('1', '2', '', 'Head', 0, 1, 1, false, 1, 1, '', false)");
        uint[] h = Array.ConvertAll(ret, Convert.ToUInt32);
        // Calls with the unknown actor 9 as target (h[3]) or as source (h[8]), or with an empty
        // effect path (h[9]), return handle 0.
        Assert.Equal(new uint[] { 0, 0, 0 }, new[] { h[3], h[8], h[9] });
        uint[] made = { h[0], h[1], h[2], h[4], h[5], h[6], h[7] };
        // Every created handle is above 1000, and the seven of them are distinct.
        Assert.True(Array.TrueForAll(made, x => x > 1000) && new HashSet<uint>(made).Count == 7);
        // fly picks the fly table or the plain-effect table, and ?. gives null when the handle has
        // no object in that table.
        Func<bool, uint, Transform> fx = (fly, id) => SpellAction.GetFxGameObject(fly, id)?.transform;

        // Attach type 0 parents at the point with the mixed scale, 1 keeps the body scale in the world, 2 only places it there.
        Transform head2 = am.GetActorPoint("2", "Head").transform;
        // Types 0 and 1 hang under actor 2's Head. Type 2 goes under FxManager's own transform at
        // the point's world position.
        Assert.True(fx(false, h[0]).parent == head2 && fx(false, h[1]).parent == head2 && fx(false, h[2]).parent == FxManager.Ins.transform);
        Assert.Equal(Vector3.one, fx(false, h[0]).localScale);
        // 6 is actor 2's scale of 2 times the 3 given as the seventh argument.
        Near(6f, fx(false, h[1]).lossyScale.x);
        Assert.Equal(new Vector3(10, 0, 0), fx(false, h[2]).position);
        // Each handle is found only in its own table: h[0] is not a fly, and h[4] is not a plain
        // effect.
        Assert.True(fx(true, h[0]) == null && fx(false, h[4]) == null);
        World.Run(30);
        // After 30 frames the flies have arrived: h[4] at actor 2's (10,0,0), h[5] at the point
        // (0,0,8), and the line's second point sits on actor 2's head.
        Assert.Equal(new[] { new Vector3(10, 0, 0), new Vector3(0, 0, 8), head2.position },
            new[] { fx(true, h[4]).position, fx(true, h[5]).position, fx(true, h[6]).GetComponentInChildren<LineRenderer>().GetPosition(1) });
        // h[7] was given 0.5 as its time and is gone after the 30 frames.
        Assert.Null(fx(true, h[7]));
        SpellAction.SetFxChildActive(true, h[4], "Glow", false);
        // Hiding Glow on h[4] leaves h[5]'s Glow shown. A child that does not exist (No) reads as
        // inactive.
        Assert.Equal(new[] { false, true, false },
            new[] { SpellAction.GetFxChildActive(true, h[4], "Glow"), SpellAction.GetFxChildActive(true, h[5], "Glow"), SpellAction.GetFxChildActive(true, h[5], "No") });

        // UI effects with a time (0: forever) and with a scale, on any object.
        var panel = new GameObject("Panel");
        // The UI effect has time 0, so it stays until removed. The scaled one has time 0.5 and
        // scale 2.
        uint ui = SpellAction.PlayUIFxWithTime(panel, "UIFX/UIFX_skillpro_nuqiqiu", "", 0, 0f, false);
        uint scaled = SpellAction.PlayFxWithTimeAndScale(panel, "FX/revive_0", "", 0, 0.5f, 2f, false);
        Assert.Equal(2f, fx(true, scaled).localScale.x);
        World.Run(20);
        // After 20 more frames the UI effect is still under the panel, while the 0.5 effect has
        // ended.
        Assert.True(fx(true, ui).parent == panel.transform && fx(true, scaled) == null);

        // Removal, voice and pose from Lua.
        object[] done = LuaManager.Ins.DoString(string.Format(@"local S = luanet.import_type('SpellAction')
            S.PlayCV('ButtonClick')
            S.PlayPose('skill', '1', 'attack', true, '2', 1, 0, false)
            return S.RemoveFx({0}), S.RemoveFx({0}), S.RemoveFly({1}), S.RemoveFly({0}), S.RemoveFx(0)", h[0], h[4]));
        // RemoveFx(h[0]) succeeds once. RemoveFly of a handle that is not a fly gives false, and
        // so does RemoveFx(0). The PlayCV call adds one one-shot to the dialogue source.
        Assert.Equal(new object[] { true, false, true, false, false }, done);
        Assert.Single(AudioManager.Ins.audioSourceCV.oneShots);
        // An empty pose name leaves actor 1 in the attack pose set from Lua.
        SpellAction.PlayPose("skill", "1", "", true, "2", 1, 0, false);
        Assert.True(am.IsPose("1", "attack"));

        // A second SpellManager, once destroyed, leaves the first one in place.
        SpellManager spells = SpellManager.Ins;
        var extra = new GameObject("SpellManager2").AddComponent<SpellManager>();
        UnityEngine.Object.Destroy(extra.gameObject);
        Assert.True(World.RunUntil(() => extra == null));
        Assert.True(spells != null && SpellManager.Ins == spells);
    }

    [Fact]
    public void J43_EffectsFlyFollowTheirEndsExpireAndGoBackToThePool()
    {
        using TestServer cdn = Boot();
        ActorManager am = ActorManager.Ins;
        FxManager fx = FxManager.Ins;
        foreach (string id in new[] { "1", "2" }) am.CreateActor(id, "Actor/Placeholder");
        GameObject a1 = am.GetActor("1"), a2 = am.GetActor("2");
        // Plays an effect from actor 1 on the given actor's Head at the given speed. The final
        // false asks for a load that is not async.
        Func<GameObject, string, float, uint> play = (on, path, spd) => fx.PlayFx(a1, on, path, "Head", 0, 1f, 1f, false, 1f, spd, null, false);
        am.SetActorPos("2", 10, 0, 0);

        // A projectile eases from chest to chest over 1 s with a 2-unit arc, following the target while it moves.
        uint fly = fx.PlayRigidFly(a1, a1, a2, Vector3.zero, "FX/LevelUp_0", "Chest", "Chest", 1f, 2f, true, 0f, 1f, false);
        Transform shot = fx.GetFlyFxGameObject(fly).transform;
        World.Run(14);
        // After 14 frames the shot is midway: x is 5 of 10, and y is 2, the top of the arc.
        Near(5f, shot.position.x); Near(2f, shot.position.y);
        am.SetActorPos("2", 20, 0, 0);
        World.Run(16);
        // Actor 2 moved to x 20 during the flight, and the shot still lands on it, back at y 0.
        Near(20f, shot.position.x); Near(0f, shot.position.y);
        // To a fixed point, with acceleration: it starts slow and still lands on the point.
        uint toPos = fx.PlayRigidFly(a1, a1, null, new Vector3(0, 0, 8), "FX/LevelUp_0", "", "", 1f, 0f, false, 3f, 1f, false);
        Transform shot2 = fx.GetFlyFxGameObject(toPos).transform;
        World.Run(14);
        // With acceleration 3 the shot is behind the even pace, which would put it at z 4 by now,
        // yet it still ends at 8.
        Assert.InRange(shot2.position.z, 1f, 3.9f);
        World.Run(16);
        Near(8f, shot2.position.z);
        // A beam keeps both ends on its actors and ends when one of them goes.
        uint beam = fx.PlayLineFly(a1, a1, a2, "FX/Placeholder_Line", "", "Head", 1f, false);
        LineRenderer lr = fx.GetFlyFxGameObject(beam).GetComponentInChildren<LineRenderer>();
        am.SetActorPos("1", 0, 0, 5);
        World.Run(1);
        // Moving actor 1 to (0,0,5) moves the beam's start, and its end stays on actor 2, now at
        // (20,0,0).
        Assert.Equal(new[] { new Vector3(0, 0, 5), new Vector3(20, 0, 0) }, new[] { lr.GetPosition(0), lr.GetPosition(1) });

        // A timed effect ends after its time and goes back to the pool, from where the next one of its path comes.
        uint timed = fx.PlayFxWithTime(a1, "FX/revive_0", "", 0, 1f, 1f, 0.5f, 1f, false);
        GameObject pooled = fx.GetFlyFxGameObject(timed);
        World.Run(14);
        // With 0.5 as its time, the effect is still there after 14 frames and gone after 16 more.
        // Its object is then inactive under the Fx pool.
        Assert.Same(pooled, fx.GetFlyFxGameObject(timed));
        World.Run(2);
        Assert.True(fx.GetFlyFxGameObject(timed) == null && !pooled.activeSelf);
        Assert.Same(SpawnPoolManager.Ins.FxComponentSpawnPool.transform, pooled.transform.parent);
        // Played at twice the speed, then at normal speed: the reused instance does not keep the old speed.
        uint fast = play(a2, "FX/revive_0", 2f);
        Assert.Same(pooled, fx.GetFxGameObject(fast));
        // The reused instance runs at simulationSpeed 2 here, and at 1 again when played with
        // speed 1.
        Assert.Equal(2f, pooled.GetComponent<ParticleSystem>().main.simulationSpeed);
        // A second RemoveFx of the same handle gives false.
        Assert.True(fx.RemoveFx(fast) && !fx.RemoveFx(fast));
        uint normal = play(a2, "FX/revive_0", 1f);
        Assert.Same(pooled, fx.GetFxGameObject(normal));
        Assert.True(pooled.GetComponent<ParticleSystem>().main.simulationSpeed == 1f && pooled.GetComponent<ParticleSystem>().isPlaying);

        // The actor's destruction despawns the effects on it; removing actor 1 ends the beam.
        Eventer.Fire("ZBActorDestory", "2");
        Assert.Null(fx.GetFxGameObject(normal));
        am.RemoveActor("1");
        World.Run(2);
        Assert.Null(fx.GetFlyFxGameObject(beam));
        // The first fly stays until RemoveFly, which succeeds only once.
        Assert.True(fx.RemoveFly(fly) && !fx.RemoveFly(fly));

        // Fixed effects get one hidden pooled template each; shutdown despawns everything and starts the handles again.
        GameObject lvUp = FxDefines.GetTemplate(FxEnum.LvUp);
        // Each call for the same enum value returns the same template object.
        Assert.Same(lvUp, FxDefines.GetTemplate(FxEnum.LvUp));
        Assert.True(!lvUp.activeSelf && lvUp.GetComponent<FxSpawnBehaviour>() != null);
        Assert.Same(SpawnPoolManager.Ins.FxComponentSpawnPool.transform, lvUp.transform.parent);
        Eventer.Fire("GameShutdown");
        Assert.Null(fx.GetFlyFxGameObject(toPos));
        World.Run(1);
        // A frame after GameShutdown the template and the pooled instance are destroyed, and
        // asking again builds a new template.
        Assert.True(lvUp == null && pooled == null && FxDefines.GetTemplate(FxEnum.LvUp) != null);
        // After shutdown the next handle is 1001 again.
        Assert.Equal(1001u, play(a2, "FX/revive_0", 1f));

        // Low on memory, an effect is made without the pool and destroyed when removed.
        int pools = SpawnPoolManager.Ins.FxComponentSpawnPool.prefabPools.Count;
        LowMemory(() =>
        {
            uint h = play(a2, "FX/LevelUp_0", 1f);
            GameObject go = fx.GetFxGameObject(h);
            // The effect hangs straight under the actor's Head point rather than under a pool.
            Assert.Same(a2.transform.Find("Placeholder2/Head"), go.transform.parent);
            Assert.True(fx.RemoveFx(h));
            World.Run(1);
            Assert.True(go == null && SpawnPoolManager.Ins.FxComponentSpawnPool.prefabPools.Count == pools);
        });
    }

    [Fact]
    public void J43_AsyncLoadsShowEveryEffectAskedForWhileTheLoadRuns()
    {
        using TestServer cdn = Boot();
        ActorManager.Ins.CreateActor("1", "Actor/Placeholder");
        GameObject a1 = ActorManager.Ins.GetActor("1");
        FxManager fx = FxManager.Ins;
        // True as the last argument loads the effect asynchronously.
        Func<string, uint> play = point => fx.PlayFx(a1, a1, "FX/LevelUp_0", point, 0, 1f, 1f, false, 1f, 1f, null, true);
        uint first = play("Head"), second = play("Chest"), cancelled = play("Chest");
        uint flying = fx.PlayRigidFly(a1, a1, null, new Vector3(0, 0, 4), "FX/LevelUp_0", "", "", 1f, 0f, false, 0f, 1f, true);
        // Removing an effect that is still loading gives false, yet the effect never appears once
        // the load ends.
        Assert.False(fx.RemoveFx(cancelled));
        // Nothing is shown before the load has finished.
        Assert.Null(fx.GetFxGameObject(first));
        World.Run(2);
        Assert.Equal(new[] { "Head", "Chest" }, new[] { fx.GetFxGameObject(first).transform.parent.name, fx.GetFxGameObject(second).transform.parent.name });
        Assert.True(fx.GetFxGameObject(cancelled) == null && fx.GetFlyFxGameObject(flying) != null);
        // The first prefab pool holds three spawned instances (first, second and the fly), and
        // none for the cancelled effect.
        Assert.Equal(3, SpawnPoolManager.Ins.FxComponentSpawnPool.prefabPools[0].spawned.Count);
    }

    [Fact]
    public void J44_PooledSpawnReusesInstancesPerPath()
    {
        using TestServer cdn = Boot();
        SpawnPoolManager pools = SpawnPoolManager.Ins;
        var parent = new GameObject("Parent");
        GameObject a = pools.SpawnGameObject("FX/revive_0", parent), b = pools.SpawnGameObject("FX/revive_0", parent);
        // Two spawns of one path give two different objects, both inactive and under the given
        // parent.
        Assert.True(a != b && !a.activeSelf && a.transform.parent == parent.transform);
        pools.DespawnGameObject(a);
        // A despawned object goes to OtherComponentSpawnPool, and the next spawn of that path
        // returns the same object.
        Assert.Same(pools.OtherComponentSpawnPool.transform, a.transform.parent);
        Assert.Same(a, pools.SpawnGameObject("FX/revive_0", parent));
        // The spawned name starts with the prefab's name, LevelUp_0.
        Assert.StartsWith("LevelUp_0", pools.SpawnGameObject("FX/LevelUp_0", parent).name);
        // A path that does not load gives null.
        Assert.Null(pools.SpawnGameObject("FX/Missing", parent));
        // Clear rebuilds the three pools under their names and forgets the templates.
        var old = new Component[] { pools.ActorComponentSpawnPool, pools.FxComponentSpawnPool, pools.OtherComponentSpawnPool };
        pools.Clear();
        World.Run(1);
        // Each of the old pools compares equal to null one frame after Clear.
        Assert.All(old, o => Assert.True(o == null));
        Assert.True(pools.OtherComponentSpawnPool.name == "OtherComponentSpawnPool" && pools.FxComponentSpawnPool.transform.parent == pools.transform);
        // The first spawn after Clear is the first instance in the first prefab pool of the new
        // Other pool.
        Assert.Same(pools.SpawnGameObject("FX/revive_0", parent).transform, pools.OtherComponentSpawnPool.prefabPools[0].spawned[0]);
        LowMemory(() =>
        {
            // Under low memory the object comes out active and is destroyed on despawn rather than
            // kept.
            GameObject d = pools.SpawnGameObject("FX/revive_0", parent);
            Assert.True(d.activeSelf);
            pools.DespawnGameObject(d);
            World.Run(1);
            Assert.True(d == null);
        });
        // A second manager, once destroyed, leaves the first one in place.
        var extra = new GameObject("SpawnPoolManager2").AddComponent<SpawnPoolManager>();
        UnityEngine.Object.Destroy(extra.gameObject);
        Assert.True(World.RunUntil(() => extra == null));
        Assert.Same(pools, SpawnPoolManager.Ins);
    }

    [Fact]
    public void J45_SoundsPlayLoopMuteAndStop()
    {
        using TestServer cdn = Boot();
        AudioManager am = AudioManager.Ins;
        // Dialogue plays one line at a time, none while dialogue is muted; music fades for a second, then loops.
        Assert.True(AudioHelper.PlayCV("ButtonClick") && am.audioSourceCV.isPlaying);
        SetupHelper.DialogueMute = true;
        // Muted dialogue gives false, and so does a missing clip. The one-shot count stays at the
        // 1 from the first call.
        Assert.False(AudioHelper.PlayCV("ButtonClick"));
        SetupHelper.DialogueMute = false;
        Assert.False(AudioHelper.PlayCV("Missing"));
        Assert.Single(am.audioSourceCV.oneShots);
        Assert.True(AudioHelper.PlayMusic("Placeholder", false, 0.6f));
        // The music clip is not set on the first frame. After 31 frames it is set, with the 0.6
        // volume kept in MusicVolume.
        Assert.Null(am.audioSourceBGM.clip);
        World.Run(31);
        Assert.True(am.audioSourceBGM.clip.name == "Placeholder" && am.audioSourceBGM.isPlaying && am.audioSourceBGM.loop && AudioHelper.MusicVolume == 0.6f);
        AudioHelper.StopMusic();
        Assert.False(am.audioSourceBGM.isPlaying);

        // Event sounds: one-shots on the event source; loops on a child source of their own per path, until stopped or reset.
        Assert.True(AudioHelper.PlayEventSFX("ButtonClick", 0.5f) && AudioHelper.PlayEventSFXFromMaster("ButtonClick", 0.5f));
        Assert.False(AudioHelper.PlayEventSFX("Missing", 0.5f));
        // Both event calls land on the event source, giving two one-shots.
        Assert.Equal(2, am.audioSourceEvent.oneShots.Count);
        Assert.True(AudioHelper.StartEventLoopSFX("ButtonClick", 0.7f));
        AudioSource loop = am.loopingAudioSources["ButtonClick"];
        // The loop gets its own AudioSource under the manager, routed to eventSFXMixer and kept in
        // loopingAudioSources under its path.
        Assert.True(loop.loop && loop.isPlaying && loop.outputAudioMixerGroup == am.eventSFXMixer && loop.transform.parent == am.transform);
        // Stopping the loop succeeds once, and a second stop of the same path gives false.
        Assert.True(AudioHelper.StopEventLoopSFX("ButtonClick") && !AudioHelper.StopEventLoopSFX("ButtonClick"));
        Assert.True(AudioHelper.StartEventUnLoopSFX("ButtonClick", 1f));
        AudioSource once = am.loopingAudioSources["ButtonClick"];
        // The unlooped start uses the same per-path table, with loop off.
        Assert.True(once.isPlaying && !once.loop);
        // Once it has ended, the same unlooped sound plays again on its source.
        Assert.True(World.RunUntil(() => !once.isPlaying));
        // Starting it again reuses the finished source instead of adding another.
        Assert.True(AudioHelper.StartEventUnLoopSFX("ButtonClick", 1f) && once.isPlaying && am.loopingAudioSources["ButtonClick"] == once);
        am.ResetAudio();
        World.Run(1);
        // ResetAudio leaves the per-path sources destroyed after a frame, empties the table and
        // sets the Normal snapshot.
        Assert.True(loop == null && once == null && am.loopingAudioSources.Count == 0 && am.mainMixer.currentSnapshot.name == "Normal");

        // Mutes, snapshots, listener pause; without an event source an event sound is skipped, not a fault.
        am.SetAudioMixerMute("SFX", "SFXVolume", true);
        // Muting writes -80 dB into the SFXVolume parameter, and unmuting leaves GetFloat
        // reporting false.
        Assert.True(am.mainMixer.GetFloat("SFXVolume", out float db) && db == -80f);
        am.SetAudioMixerMute("SFX", "SFXVolume", false);
        Assert.False(am.mainMixer.GetFloat("SFXVolume", out db));
        AudioHelper.UseSnapshot("CG", 1f);
        Assert.Equal("CG", am.mainMixer.currentSnapshot.name);
        // Pausing the listener returns true and sets AudioListener.pause, which the next line sets
        // back by hand.
        Assert.True(AudioHelper.SetListenerPause(true) && AudioListener.pause);
        AudioListener.pause = false;
        am.audioSourceEvent = null;
        // With audioSourceEvent null, the call still returns true.
        Assert.True(AudioHelper.PlayEventSFX("ButtonClick", 1f));
    }

    [Fact]
    public void J50_TweensReachTheirEndAndTellLua()
    {
        using TestServer cdn = Boot();
        LuaLog.Clear();
        var panel = new GameObject("Panel", typeof(RectTransform));
        var img = new GameObject("Img", typeof(RectTransform)).AddComponent<Image>();
        var text = new GameObject("Label", typeof(RectTransform)).AddComponent<Text>();
        img.transform.SetParent(panel.transform, false);
        text.transform.SetParent(panel.transform, false);
        // The panel scales to 2 over 0.5 after a 0.2 delay and reports ScaleDone. The image's own
        // scale tween is paused as soon as it is made.
        ITweenTool.DoScale(panel, 2f, 0.5f, "ScaleDone", 0.2f);
        ITweenTool.PauseTweenAnim(ITweenTool.DoScale(img.gameObject, 3f, 0.5f, "", 0f));
        ITweenTool.DoTweenFade(panel, 0f, 0.5f, "Faded");
        ITweenTool.DoFillAmoutAnim(img.gameObject, 0.25f, 0.5f);
        var t = new Transform[8];
        for (int i = 0; i < t.Length; i++) t[i] = new GameObject("T" + i).transform;
        ITweenTool.DoLocalMove(t[0].gameObject, 1, 2, 3, 0.5f);
        // MoveFrom starts at x 5 and heads for the current 0, so one frame in, x lies between 4
        // and 5.
        ITweenTool.DoLocalMoveFrom(t[1].gameObject, 5, 0, 0, 0.5f, 0f);
        ITweenTool.RotateAndRotateBack(t[2].gameObject, 0, 90, 0, 0.25f);
        ITweenTool.MoveBy(t[3].gameObject, new Vector3(1, 0, 0), 0.5f);
        ITweenTool.ScaleTo(t[4].gameObject, 2f, 0.5f);
        ITweenTool.PunchScale(t[5].gameObject, Vector3.one, 0.5f);
        ITweenTool.PunchPosition(t[6].gameObject, Vector3.one, 0.5f);
        ITweenTool.ShakePosition(t[7].gameObject, Vector3.one, 0.5f);
        World.Run(1);
        Assert.InRange(t[1].localPosition.x, 4f, 5f);
        float maxYaw = 0f;
        // The yaw is sampled over 24 frames to catch the 90° peak of the out-and-back turn, which
        // was given 0.25 as its time.
        for (int i = 0; i < 24; i++, World.Run(1)) maxYaw = Mathf.Max(maxYaw, t[2].eulerAngles.y);
        // The panel scale is 2, the paused image stays at 1, both graphics have faded to alpha 0,
        // and the fill is 0.25.
        Assert.Equal(new[] { 2f, 1f, 0f, 0f, 0.25f }, new[] { panel.transform.localScale.x, img.transform.localScale.x, img.color.a, text.color.a, img.fillAmount });
        // The moves and the scale end on their targets, while punch and shake return to where they
        // began.
        Assert.Equal(new[] { new Vector3(1, 2, 3), Vector3.zero, new Vector3(1, 0, 0), Vector3.one * 2, Vector3.one, Vector3.zero, Vector3.zero },
            new[] { t[0].localPosition, t[1].localPosition, t[3].localPosition, t[4].localScale, t[5].localScale, t[6].localPosition, t[7].localPosition });
        Near(90f, maxYaw, 0.5f);
        // The turn ends back at the identity rotation.
        Near(0f, Quaternion.Angle(Quaternion.identity, t[2].rotation));
        // Two Faded entries come from the one fade call on a panel that holds two graphics.
        // ScaleDone comes last because its 0.2 delay ends it at 0.7, after the 0.5 fade.
        Assert.Equal(new[] { "Faded", "Faded", "ScaleDone" }, LuaLog.Events().ToArray());

        // Inspector tweens: completion goes to Lua by component or by id; play by id or all, rewind, restart, pause.
        var go = new GameObject("Anim");
        // The object is kept inactive while both tweens are set up, so their fields are in place
        // when it is enabled.
        go.SetActive(false);
        DOTweenAnimation a = go.AddComponent<DOTweenAnimation>(), b = go.AddComponent<DOTweenAnimation>();
        a.animationType = DG.Tweening.Core.DOTweenAnimationType.LocalMove;
        b.animationType = DG.Tweening.Core.DOTweenAnimationType.Scale;
        a.endValueV3 = new Vector3(0, 5, 0);
        b.endValueV3 = Vector3.one * 2;
        // Neither tween plays or is killed by itself. Each reports completion and carries id a or
        // b.
        foreach (var d in new[] { a, b }) { d.duration = 0.5f; d.autoPlay = d.autoKill = false; d.hasOnComplete = true; d.id = d == a ? "a" : "b"; }
        go.SetActive(true);
        LuaLog.Clear();
        ITweenTool.DoTweenAnimCompile(go, "ADone");
        // ADone is bound for every component on the object, and BDone only for id b.
        ITweenTool.DoTweenAnimCompileById(go, "BDone", "b");
        ITweenTool.PlayeTweenAnim(go, "b");
        World.Run(16);
        // Only b has played: the scale has reached 2, and the position is still 0.
        Assert.Equal(new[] { Vector3.zero, Vector3.one * 2 }, new[] { go.transform.localPosition, go.transform.localScale });
        ITweenTool.DoTweenAnimRewind(go);
        ITweenTool.PlayeTweenAnim(go, "");
        World.Run(16);
        // After a rewind and playing all, a reaches y 5 and b stays at 2.
        Assert.Equal(new[] { new Vector3(0, 5, 0), Vector3.one * 2 }, new[] { go.transform.localPosition, go.transform.localScale });
        ITweenTool.DoTweenAnimRestart(go, "a");
        World.Run(7);
        ITweenTool.PauseObjTweenAnim(go);
        float half = go.transform.localPosition.y;
        World.Run(10);
        // The restarted a is paused midway, with y between 1 and 4.9, and it is unchanged 10
        // frames later.
        Assert.True(half > 1f && half < 4.9f && go.transform.localPosition.y == half);
        // BDone comes from the first play, then ADone and BDone from playing all. The restart and
        // the pause add no entries.
        Assert.Equal(new[] { "BDone", "ADone", "BDone" }, LuaLog.Events().ToArray());
    }

    [Fact]
    public void J51_SceneObjectsFireTheirEventsToCSharpAndLua()
    {
        using TestServer cdn = Boot();
        LuaLog.Clear();
        var heard = new List<string>();
        new GameObject("Listener").AddComponent<MonoBehaviourX>().scope.Listen("Delayed", args => heard.Add("C#:Delayed"));
        var go = new GameObject("Notices");
        // The object is inactive while the three components get their fields, so they start with
        // them set.
        go.SetActive(false);
        EventerNotice now = go.AddComponent<EventerNotice>(), later = go.AddComponent<EventerNotice>();
        DelayFireEvent delayed = go.AddComponent<DelayFireEvent>();
        now.eventName = "NoticeNow";
        later.eventName = "NoticeLater";
        later.delay = 0.5f;
        delayed.eventName = "Delayed";
        delayed.delayTime = 0.3f;
        go.SetActive(true);
        World.Run(1);
        // One frame in, only the notice without a delay has reached Lua.
        Assert.Equal(new[] { "NoticeNow" }, LuaLog.Events().ToArray());
        World.Run(10);
        // After 11 frames the 0.3 DelayFireEvent has reached the C# listener. NoticeLater, delayed
        // 0.5, arrives during the next 10 frames.
        Assert.Equal(new[] { "C#:Delayed" }, heard.ToArray());
        World.Run(10);
        // The blood number's animation event, enable/disable hooks, and the Lua callbacks of a destroyed object.
        var blood = new GameObject("Blood").AddComponent<AnimationReciever>();
        blood.BloodTag = new GameObject("Tag").AddComponent<Text>();
        blood.BloodTag.text = "-25";
        // The Finished message, standing in for the animation event, sends the blood text -25 to
        // Lua as FinishedBlood.
        blood.gameObject.SendMessage("Finished");
        var panel = new GameObject("Panel");
        EventListener el = EventListener.Get(panel);
        // Asking twice for the same panel gives the same listener.
        Assert.Same(el, EventListener.Get(panel));
        el.onEnable = g => heard.Add("on");
        el.onDisable = g => heard.Add("off:" + g.name);
        panel.SetActive(false);
        panel.SetActive(true);
        // Two Lua callback ids are traced on the panel, and destroying it reports each one as
        // LuaCallbackDispose.
        EventListenerCleaner.Trace(panel, 7);
        EventListenerCleaner.Trace(panel, 8);
        UnityEngine.Object.Destroy(panel);
        World.Run(1);
        Assert.Equal(new[] { "NoticeNow", "Delayed", "NoticeLater", "FinishedBlood|-25", "LuaCallbackDispose|7", "LuaCallbackDispose|8" },
            LuaLog.Events().ConvertAll(e => e.Replace(".0", "")).ToArray());
        // The toggles give off:Panel then on, and destroying the panel gives off:Panel again.
        Assert.Equal(new[] { "C#:Delayed", "off:Panel", "on", "off:Panel" }, heard.ToArray());

        // The debug loggers: a click on an actor logs its name, a swipe on it logs its delta.
        heard.Clear();
        var actor = new GameObject("Hero");
        actor.SetActive(false);
        // The three components are added while the actor is inactive, then it is enabled and given
        // a frame to start.
        foreach (Type c in new[] { typeof(ActorEventListner), typeof(ActorEventHolder), typeof(ChangeActorEvent) }) actor.AddComponent(c);
        actor.SetActive(true);
        World.Run(1);
        // Log messages that start with Actor [ are left out of heard.
        Application.LogCallback log = (m, st, type) => { if (!m.StartsWith("Actor [")) heard.Add(type + ":" + m); };
        Application.logMessageReceived += log;
        // A click, a swipe on the actor, a swipe on another object and a swipe after the actor is
        // destroyed follow; only the first two are expected to log.
        ExecuteEvents.Execute(actor, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        EasyTouch.RaiseSwipe(new Gesture { pickedObject = actor, deltaPosition = new Vector2(3, 4) });
        EasyTouch.RaiseSwipe(new Gesture { pickedObject = blood.gameObject, deltaPosition = new Vector2(5, 5) });
        UnityEngine.Object.Destroy(actor);
        World.Run(1);
        EasyTouch.RaiseSwipe(new Gesture { pickedObject = actor, deltaPosition = new Vector2(3, 4) });
        Application.logMessageReceived -= log;
        // The click logs Actor is [Hero]. The swipe logs the name as a warning, then the delta
        // (3,4) as Vector2.ToString writes it.
        Assert.Equal(new[] { "Log:Actor is [Hero]", "Warning:Hero", "Log:" + new Vector2(3, 4) }, heard.ToArray());
    }

    [Fact]
    public void J52_ProfilersCountEffectsAndDumpWhatLuaHolds()
    {
        using TestServer cdn = Boot();
        ActorManager.Ins.CreateActor("1", "Actor/Placeholder");
        GameObject a1 = ActorManager.Ins.GetActor("1");
        FxManager.Ins.PlayFx(a1, a1, "FX/revive_0", "", 0, 1f, 1f, false, 1f, 1f, null, false);
        // The two timed effects count as fly tasks, and the plain effect counts as one FxObj.
        for (int i = 0; i < 2; i++) FxManager.Ins.PlayFxWithTime(a1, "FX/revive_0", "", 0, 1f, 1f, 0f, 1f, false);
        Assert.Equal(new[] { "FxManager(C#),FlyTask=2", "FxManager(C#),FxObj=1" }, FxManager.Ins.__get_debug_info().ConvertAll(i => i.Key + "=" + i.Value).ToArray());
        // Lua gets the client managers' items: FxManager's.
        Assert.Equal("FxManager(C#),FlyTask=2 FxManager(C#),FxObj=1", LuaManager.Ins.DoString(@"local l, out = luanet.import_type('ManagerProfiler').GetClientAllDataItems(), {}
for i = 0, l.Count - 1 do out[#out+1] = string.format('%s=%d', l[i].Key, l[i].Value) end
return table.concat(out, ' ')")[0]);
        // Every 2 s the memory profiler prints the Lua memory in use and dumps the .NET objects and GameObjects that Lua holds.
        LuaManager.Ins.DoString("HeldByLua = luanet.import_type('UnityEngine.GameObject')('HeldByLua')");
        List<int> dumps = new List<int>(), memory = new List<int>();
        bool held = false;
        Application.LogCallback log = (m, st, type) =>
        {
            if (m.StartsWith("[lua] .NET")) dumps.Add(Time.frameCount);
            // For a line like [lua] memory in use: 123, the split gives [lua], memory, in, use:
            // and 123, so index 4 is the number. Only counts above 0 are recorded.
            if (m.StartsWith("[lua] memory in use: ") && int.Parse(m.Split(' ')[4]) > 0) memory.Add(Time.frameCount);
            // held becomes true once any log line names the GameObject that Lua holds.
            held |= m.Contains("HeldByLua (GameObject)");
        };
        Application.logMessageReceived += log;
        // Another Lua state open beside the game's is not the one dumped.
        var other = new LuaInterface.LuaState();
        new GameObject("Profiler").AddComponent<MemoryProfilerBehaviour>().LogGameObjectsHoldByLua = true;
        // The test waits up to 70 frames for the first dump, then runs 62 more, room for exactly
        // one more dump 61 frames later.
        World.RunUntil(() => dumps.Count > 0, 70);
        World.Run(62);
        other.Close();
        Application.logMessageReceived -= log;
        Assert.True(held);
        Assert.Equal(2, dumps.Count);
        Assert.Equal(61, dumps[1] - dumps[0]);
        // Every dump frame also logged a nonzero memory line.
        Assert.Equal(dumps, memory);
    }
}
