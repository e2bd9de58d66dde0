/*
 * Exercises camera helpers, camera track tasks, screen capture, global render settings and
 * per-object render effects. Each test builds GameObjects in a simulated world, advances frames
 * with World.Run or World.RunUntil, and asserts on transforms, textures and settings. A test
 * either boots a scene through ActorFxTests.Boot, whose TestServer is disposed when the test ends,
 * or clears the world with World.Reset. Shared helpers create a component on a fresh object,
 * compare floats within a tolerance, and swap the screen size for the length of a block. Global
 * quality and screen values that a test changes are put back before it returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Issue 8: cameras, screenshots, render settings and render effects on objects (J46–J49).</summary>
public class AudioCameraTests
{
    /// <summary>
    /// Parents with worldPositionStays false, so the new object takes the parent's space; a null
    /// parent leaves it at the scene root. The added component is returned and callers reach the
    /// object through it.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Forwards to ActorFxTests.Near with a default tolerance of 0.01, so every float check here
    /// uses the same comparison.
    /// </summary>
    static void Near(float want, float got, float tol = 0.01f) { ActorFxTests.Near(want, got, tol); }

    /// <summary>
    /// The previous size is put back in finally, so a failing assertion inside the body still
    /// leaves the screen as it was for the rest of the test run.
    /// </summary>
    static void OnScreen(int w, int h, Action body)
    {
        int ow = Screen.width, oh = Screen.height;
        Screen.width = w; Screen.height = h;
        try { body(); }
        finally { Screen.width = ow; Screen.height = oh; }
    }

    [Fact]
    public void J46_CameraHelpersFollowTheMainCamera()
    {
        using TestServer cdn = ActorFxTests.Boot();
        // A 1080x2340 portrait screen is much narrower than the 16:9 standard aspect given to the
        // keeper.
        OnScreen(1080, 2340, () =>
        {
            var fit = Add<CameraFit>("Fit");
            var keeper = Add<ScreenCameraRectKeeper>("Keeper");
            keeper.standardAspect = 16f / 9f;
            keeper.standardProjectionMatrix = Matrix4x4.Perspective(60f, 16f / 9f, 0.3f, 1000f);
            keeper.standardNormalizedRect = new Rect(0, 0, 1, 1);
            // The rect starts 0.2 left of the screen and 1.2 wide; the assertion below expects
            // that same 0.2 in the projection's horizontal offset term p[0,2].
            keeper.GetComponent<Camera>().rect = new Rect(-0.2f, 0f, 1.2f, 1f);
            World.Run(1);
            Near(11.7f, fit.GetComponent<Camera>().orthographicSize);
            Matrix4x4 p = keeper.GetComponent<Camera>().projectionMatrix, s = keeper.standardProjectionMatrix;
            // The expected value is s[1,1] × 0.4615 (1080/2340) ÷ 1.778 (16/9), about 0.26 of the
            // standard value. A smaller p[1,1] widens the vertical view on the narrow screen.
            Near(s[1, 1] * (1080f / 2340f) / (16f / 9f), p[1, 1], 1e-4f);
            Near(0.2f, p[0, 2], 1e-4f);
        });

        // The boot scene's CameraControl registers itself: the clear camera and the rotation lockers follow its camera.
        Camera main = CameraControl.Ins.mainCamera;
        Assert.Same(GameManager.Ins.ActorCamera, main.gameObject);
        // The tag lets lookups by MainCamera, as Camera.main does, find this camera.
        main.tag = "MainCamera";
        var clear = Add<ClearCameraControl>("Clear");
        // SceneLight and Locker share the "Scene" parent, and Light sits under the locker with a
        // 50° local pitch.
        var sceneLight = Add<SceneDirectionalLightRotationLocker>("SceneLight", new GameObject("Scene").transform);
        var locker = Add<CameraRotationLocker>("Locker", sceneLight.transform.parent);
        Transform light = new GameObject("Light").transform;
        light.SetParent(locker.transform, false);
        light.localRotation = Quaternion.Euler(50, 0, 0);
        main.transform.rotation = Quaternion.Euler(20, 70, 0);
        // After two frames the clear camera copies the main rotation, and the locker keeps only
        // the 70° yaw and drops the 20° pitch. The scene light then matches the child light's
        // world rotation.
        locker.Sync();
        World.Run(2);
        Near(0f, Quaternion.Angle(main.transform.rotation, clear.transform.localRotation));
        Assert.Equal(new Vector3(0, 70, 0), locker.transform.eulerAngles);
        Near(0f, Quaternion.Angle(light.rotation, sceneLight.transform.rotation));

        // LookRotation turns toward the main camera while its child renderer is visible.
        main.transform.position = new Vector3(0, 0, -10);
        // The direction from (10,0,-10) to the camera at (0,0,-10) is (-10,0,0), which is a yaw of
        // 270°. No frame is run, so the turn is checked right after AddComponent.
        var look = new GameObject("Look");
        Add<MeshRenderer>("Mesh", look.transform);
        look.transform.position = new Vector3(10, 0, -10);
        look.AddComponent<LookRotation>();
        Near(270f, look.transform.eulerAngles.y);

        // A tilt of 0.3 asks the gyroscope for 200 units, clamped to 100, and it eases a sixth of the way; at rest it goes back.
        var gyro = Add<GyroScope>("Gyro");
        gyro.minX = gyro.minY = -100;
        gyro.maxX = gyro.maxY = 100;
        // The first frame at x 0.2 sets the starting attitude. The 0.3 tilt is the change to 0.5
        // on the next frame, and it moves x only.
        Input.gyro.attitude = new Quaternion(0.2f, 0.2f, 0, 1);
        World.Run(1);
        Input.gyro.attitude = new Quaternion(0.5f, 0.2f, 0, 1);
        World.Run(1);
        Near(100f / 6f, gyro.transform.localPosition.x);
        Near(0f, gyro.transform.localPosition.y);
        Input.gyro.attitude = Quaternion.identity;
        // If each frame closes a sixth of the gap, 16.67 × (5/6)^n drops below the 0.01 tolerance
        // after about 41 frames, well inside 300.
        World.Run(300);
        Near(0f, gyro.transform.localPosition.x);
    }

    [Fact]
    public void J46_CameraTrackTasksRunToTheirStop()
    {
        // The track tasks need only plain transforms, so the world is reset rather than booted.
        World.Reset();
        Transform dummy = new GameObject("Dummy").transform, child = new GameObject("Child").transform, target = new GameObject("Target").transform;
        child.SetParent(dummy, false);
        child.localPosition = new Vector3(0, 0, -5);
        // By the assertions below, the first two values become a pitch of 30° on the dummy and a
        // distance of 12 along the child's -z.
        var battle = new BattleCameraTrackTask(new CameraPositionConfig(30f, 12f, 0f, 0.1f));
        battle.SetStartTime(0.5f);
        World.Run(5);
        // With a start time of 0.5, the test expects this DoLerp after five frames to leave the
        // child still at its -5 start.
        battle.DoLerp(target, dummy, child);
        Assert.Equal(-5f, child.localPosition.z);
        // DoLerp runs inside the lambda because the task moves only when asked. IsStop is polled
        // each step, and the assertion fails if no stop comes within 120.
        Assert.True(World.RunUntil(() => { battle.DoLerp(target, dummy, child); return battle.IsStop(target, dummy, child); }, 120));
        Near(30f, dummy.eulerAngles.x, 0.3f);
        Near(-12f, child.localPosition.z, 0.3f);
        // The Yaw of 90 is checked against the dummy's world yaw once this task stops.
        var reset = new ResetCameraTrackTask(new CameraPositionConfig(10f, 8f, 0f, 0.1f)) { Yaw = 90f };
        Assert.True(World.RunUntil(() => { reset.DoLerp(target, dummy, child); return reset.IsStop(target, dummy, child); }, 120));
        Near(90f, dummy.eulerAngles.y, 0.3f);
        // The path task follows the target's yaw and never reports a stop.
        var path = new PathCameraTrackTask(new CameraPositionConfig(10f, 8f, 0f, 0.1f));
        target.rotation = Quaternion.Euler(0, 200, 0);
        // The lambda returns false, so all 90 steps run and RunUntil's result is ignored.
        World.RunUntil(() => { path.DoLerp(target, dummy, child); return false; }, 90);
        Near(200f, dummy.eulerAngles.y, 0.3f);
        Assert.False(path.IsStop(target, dummy, child));
    }

    [Fact]
    public void J47_CaptureCropsRotatesAndHandsTheTextureToTheCallback()
    {
        using TestServer cdn = ActorFxTests.Boot();
        Camera main = CameraControl.Ins.mainCamera;
        // An unusual mask is set so the test can later see it restored after the captures.
        main.cullingMask = 0x7fff;
        SceneCaptureControl capture = SceneCaptureControl.ins;
        Assert.Same(main.gameObject, capture.gameObject);
        var got = new List<Texture2D>();
        OnScreen(1280, 720, () =>
        {
            // On 1280x720, the rect (0,0,0.5,1) covers 640x720 pixels, yet the first two captures
            // come back 720x640 with width and height swapped. The third, with its first flag
            // false and a 0.5x0.5 rect starting at 0.25, stays 640x360.
            capture.CaptureScreenImageTex2d(true, true, true, 0f, 0f, 0.5f, 1f, got.Add);
            capture.CaptureScreenImageTex2d(true, false, true, 0f, 0f, 0.5f, 1f, got.Add);
            capture.CaptureScreenImageTex2d(false, false, false, 0.25f, 0f, 0.5f, 0.5f, got.Add);
            // No callback has fired before a frame runs, so results are delivered on a later
            // frame.
            Assert.Empty(got);
            World.Run(1);
        });
        Assert.Equal(new[] { "720x640", "720x640", "640x360" }, got.ConvertAll(t => t.width + "x" + t.height));
        Assert.Null(capture.targetTexture);
        // The scene camera is put back as it was.
        Assert.True(main.cullingMask == 0x7fff && main.targetTexture == null && main.clearFlags == CameraClearFlags.Skybox);

        // The ramped and blurred capture fills a screen-sized texture that stays until it is released.
        capture.rampShader = Shader.Find("Hidden/Ramp");
        capture.rampTexture = new Texture2D(256, 2);
        capture.blurShader = Shader.Find("Hidden/Blur");
        RenderTexture rt = capture.CaptureSceneImageWithEffect();
        // OnScreen has restored the screen by now, so the texture is compared with the original
        // screen size.
        Assert.Equal(new[] { Screen.width, Screen.height }, new[] { rt.width, rt.height });
        capture.ReleaseCaptureSceneImage();
        // Unity's == reports a destroyed object as null, which is how the released texture is
        // checked.
        Assert.True(capture.targetTexture == null && rt == null);
    }

    [Fact]
    public void J48_RenderSettingsApplyAndRevert()
    {
        using TestServer cdn = ActorFxTests.Boot();
        Camera main = CameraControl.Ins.mainCamera;
        // Solid colour is set first, so the Skybox check below shows that SetDefault changes the
        // clear flags.
        main.clearFlags = CameraClearFlags.SolidColor;
        RenderConfig.SetDefault();
        Assert.Equal(UnityEngine.Rendering.AmbientMode.Trilight, RenderSettings.ambientMode);
        Assert.Equal(new[] { 1.2f, 0f, 200f }, new[] { RenderSettings.ambientIntensity, RenderSettings.fogStartDistance, RenderSettings.fogEndDistance });
        Assert.True(RenderSettings.fog && RenderSettings.fogMode == FogMode.Linear && LightmapSettings.lightmapsMode == LightmapsMode.NonDirectional);
        Assert.Equal("Skybox_sunny", RenderSettings.skybox.name);
        Assert.Equal(CameraClearFlags.Skybox, main.clearFlags);
        Near(0.625f, RenderConfig.LimitAmbientIntensity(new Color(0.8f, 0.4f, 0.2f), 1f));

        // Low resolution leaves a 1280-wide device as it is; turning it off restores the device size.
        OnScreen(1280, 720, () =>
        {
            // Setting 800x450 between the two toggles checks that turning low resolution off
            // restores the device size, not the current one.
            RenderConfig.ToggleLowResolution(true);
            Screen.SetResolution(800, 450, true);
            RenderConfig.ToggleLowResolution(false);
            Assert.Equal(new[] { 1280, 720 }, new[] { Screen.width, Screen.height });
        });

        // Quality level sets the frame rate by the vsync count; LOD bias is clamped and reverts to the value before it.
        int level = QualitySettings.GetQualityLevel(), vsync = QualitySettings.vSyncCount, lod = Shader.globalMaximumLOD, rate = Application.targetFrameRate;
        float bias = QualitySettings.lodBias;
        QualitySettings.vSyncCount = 2;
        // The level chosen always differs from the current one, so the call really changes the
        // level. With vSyncCount 2, the expected rate is 30.
        RenderConfig.SetQualityLevel(level == 1 ? 2 : 1);
        Assert.Equal(30, Application.targetFrameRate);
        QualitySettings.vSyncCount = vsync;
        // With the saved vsync back, level 4 is expected to give a rate of 60.
        RenderConfig.SetQualityLevel(4);
        RenderConfig.SetShaderMaxLod(300);
        Assert.Equal(new[] { 4, 60, 300 }, new[] { RenderConfig.GetCurrentQualityLevel(), Application.targetFrameRate, Shader.globalMaximumLOD });
        RenderConfig.SetLodBias(3f);
        RenderConfig.SetLodBias(20f);
        Assert.Equal(10f, QualitySettings.lodBias);
        // The expected result is the bias saved before both SetLodBias calls, not 3.
        RenderConfig.RevertLastBias();
        Assert.Equal(bias, QualitySettings.lodBias);
        QualitySettings.SetQualityLevel(level);
        Shader.globalMaximumLOD = lod;
        Application.targetFrameRate = rate;

        // Terrain optimisation: a cheaper terrain without collider or shadows; device and UI sizes.
        var terrain = Add<Terrain>("Terrain");
        var collider = terrain.gameObject.AddComponent<TerrainCollider>();
        // The factor is 2 before the optimisation and 1 after, and the expected basemap distance
        // is still 40.
        RenderConfig.SetTerrianBasemapDistanceFactor(2f);
        RenderConfig.SetTerrianOptimized();
        RenderConfig.SetTerrianBasemapDistanceFactor(1f);
        Assert.False(terrain.castShadows || collider.enabled);
        Assert.Equal(40f, terrain.basemapDistance);
        Assert.Equal("TerrianDiffuse", terrain.materialTemplate.name);
        // This is checked after the screen size was restored by the earlier block.
        Assert.Equal(1280f, RenderConfig.RetractedWidth);
    }

    [Fact]
    public void J49_FadesPulsesHidesAndTrailsRunToTheirEnd()
    {
        World.Reset();
        // A fade-out without instanced materials still ends, hiding the renderers; a fade-in puts the shared material back.
        var mr = Add<MeshRenderer>("Mesh", new GameObject("Actor").transform);
        // The material starts with a fade tick of 0 and is shared, not instanced, by the renderer.
        var mat = new Material();
        mat.SetFloat("_FadeInTick", 0);
        mr.sharedMaterial = mat;
        var fade = mr.transform.parent.gameObject.AddComponent<ActorFadeController>();
        fade.StartFade(0.5f, false, false);
        // In Unity, reading mr.material gives the renderer its own copy, and the 2999 queue is
        // checked on that copy. The shared material is assigned again before the fade-in.
        Assert.Equal(2999, mr.material.renderQueue);
        World.Run(20);
        // A null fade means the controller has destroyed itself once the fade ended.
        Assert.True(fade == null && !mr.enabled);
        mr.sharedMaterial = mat;
        fade = mr.transform.parent.gameObject.AddComponent<ActorFadeController>();
        fade.StartFade(0.5f, true);
        Assert.True(mr.enabled && mr.sharedMaterial.IsKeywordEnabled("FADING_IN"));
        World.Run(20);
        Assert.True(fade == null && mr.sharedMaterial == mat);
        // A fade started again before the first one ends still ends with the shared material back.
        fade = mr.transform.parent.gameObject.AddComponent<ActorFadeController>();
        fade.StartFade(0.5f, true);
        // The second call comes before any frame runs, while the first fade is still active.
        fade.StartFade(0.5f, true);
        Assert.True(World.RunUntil(() => fade == null));
        Assert.True(mr.sharedMaterial == mat);
        // A renderer that owns its material already, as a highlighted actor does, gets that one back, not destroyed.
        Material own = mr.material;
        fade = mr.transform.parent.gameObject.AddComponent<ActorFadeController>();
        fade.StartFade(0.5f, true);
        Assert.True(World.RunUntil(() => fade == null));
        Assert.True(own != null && mr.sharedMaterial == own);

        // The highlight pulses the tint alpha (0.9 s in: +0.1) through a property block and clears it on disable.
        var glow = Add<MeshRenderer>("Glow");
        glow.sharedMaterial = new Material();
        glow.sharedMaterial.SetColor("_TintColor", new Color(1, 1, 1, 0.5f));
        glow.gameObject.AddComponent<MeshRendererHighlightSplash>();
        var block = new MaterialPropertyBlock();
        // Starting from the material's 0.5 alpha, the block is expected near 0.6, within 0.04.
        World.Run(28);
        glow.GetPropertyBlock(block);
        Near(0.6f, block.GetColor("_TintColor").a, 0.04f);
        glow.gameObject.SetActive(false);
        glow.GetPropertyBlock(block);
        Assert.Equal(0f, block.GetColor("_TintColor").a);

        var multi = Add<MultiRenderingObject>("Multi");
        multi.transform.localPosition = new Vector3(1, 2, 3);
        multi.HideFromRendering();
        // The second hide does not move the object further, so the offset is applied once: 1-9999
        // = -9998, 2-9999 = -9997, 3-9999 = -9996.
        multi.HideFromRendering();
        Assert.Equal(new Vector3(-9998, -9997, -9996), multi.transform.localPosition);
        multi.ShowForRendering();
        Assert.Equal(new Vector3(1, 2, 3), multi.transform.localPosition);

        // A trail that stopped moving hides once its fade time has passed; the cleaner empties trails on enable.
        var trail = Add<TrailRenderer>("Trail");
        trail.autodestruct = true;
        trail.time = 0.5f;
        trail.gameObject.AddComponent<TrailRendererAutoDisable>();
        trail.transform.position = Vector3.one;
        // Ten frames are too few for the 0.5 fade time to pass; after twenty, the object is hidden
        // and autodestruct is off.
        World.Run(10);
        Assert.True(trail.gameObject.activeSelf);
        World.Run(10);
        Assert.False(trail.gameObject.activeSelf || trail.autodestruct);
        // A point is added while the object is inactive, so the cleaner's enable can be seen
        // emptying it.
        trail.AddPosition(Vector3.one);
        trail.gameObject.AddComponent<TrailRendererCleaner>();
        trail.gameObject.SetActive(true);
        Assert.Equal(0, trail.positionCount);

        var auto = Add<AutoDisabled>("Auto");
        // The object is still active after 14 frames and inactive by 16.
        World.Run(14);
        Assert.True(auto.gameObject.activeSelf);
        World.Run(2);
        Assert.False(auto.gameObject.activeSelf);
        var spin = Add<SimpleAnimationRotate>("Spin");
        spin.rotate = new Vector3(0, 2, 0);
        // A rotate of 2 per frame gives 20° of yaw after 10 frames.
        World.Run(10);
        Near(20f, spin.transform.eulerAngles.y);
        var line = Add<LineRenderer>("Line");
        line.gameObject.AddComponent<EfxLine>().points = new List<GameObject> { spin.gameObject, multi.gameObject };
        World.Run(1);
        // The line's second point follows multi, which sits at the root and is shown again, so its
        // world position is (1,2,3).
        Assert.Equal(new Vector3(1, 2, 3), line.GetPosition(1));

        // While the marked state plays the animator is never culled; leaving it restores the mode.
        var anim = Add<Animator>("Anim");
        anim.cullingMode = AnimatorCullingMode.CullCompletely;
        var always = ScriptableObject.CreateInstance<AlwaysAnimatedBehavior>();
        // The state callbacks are called directly with the animator's current state info, without
        // any state machine running.
        always.OnStateEnter(anim, anim.GetCurrentAnimatorStateInfo(0), 0);
        Assert.Equal(AnimatorCullingMode.AlwaysAnimate, anim.cullingMode);
        always.OnStateExit(anim, anim.GetCurrentAnimatorStateInfo(0), 0);
        Assert.Equal(AnimatorCullingMode.CullCompletely, anim.cullingMode);

        // The playmate's eyes ease 0.32 s to (-0.8, 0.8), hold 0.5 s, ease back a little longer from far out, then idle.
        var cam = Add<Camera>("Cam");
        var eyes = Add<Animator>("Playmate");
        var ctl = eyes.gameObject.AddComponent<PlaymateEyesightControl>();
        ctl.ReferencePoint = eyes.transform;
        eyes.transform.position = new Vector3(0, 0, 10);
        // The reference point is 10 units in front of the camera, and the focus asks for the
        // viewport point (0.1,0.9).
        ctl.EyeSightFocus(new Vector3(0.1f, 0.9f, 0), cam);
        var seen = new List<Vector2>();
        // One sample of both eye parameters is taken per frame, for 45 frames.
        for (int i = 0; i < 45; i++) { World.Run(1); seen.Add(new Vector2(eyes.GetFloat("lookat_x"), eyes.GetFloat("lookat_y"))); }
        Assert.InRange(seen[5].x, -0.79f, -0.3f);
        Assert.All(seen.GetRange(10, 15), v => { Near(-0.8f, v.x); Near(0.8f, v.y); });
        // The search starts at 10, after the hold begins, so it finds the first idle frame once
        // the eyes have eased back.
        int idle = seen.FindIndex(10, v => v == Vector2.zero);
        Assert.InRange(idle, 32, 35);
        Assert.All(seen.GetRange(idle, 45 - idle), v => Assert.Equal(Vector2.zero, v));
    }
}
