/*
 * Renders the scene camera into textures for screenshots, optionally post-processed or rotated,
 * and reads them back into CPU textures. CaptureScreenImageTex2d is the entry point. It starts a
 * coroutine that waits for the end of the frame, then either reads the whole screen or renders the
 * camera through CaptureScreenImage and crops the result with ConvertRTToTex2d. targetTexture is
 * shared: capture methods create it lazily, reuse it if present and return it, and
 * ReleaseCaptureSceneImage destroys it. The camera's target, clear flags and culling mask are
 * swapped only around a manual Render, then restored.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 场景截图控制
/// </summary>
[RequireComponent(typeof(Camera))]
public class SceneCaptureControl : MonoBehaviour {
    /// <summary>
    /// 场景截图相机
    /// </summary>
    private Camera targetCamera;

    /// <summary>
    /// Set in Awake to the most recently awakened instance.
    /// </summary>
    public static SceneCaptureControl ins;

    /// <summary>
    /// 坡度着色器
    /// </summary>
    public Shader rampShader;

    /// <summary>
    /// 坡度着色器所用的贴图
    /// </summary>
    public Texture rampTexture;

    /// <summary>
    /// 模糊着色器
    /// </summary>
    public Shader blurShader;

    public bool useRamp = true;

    public bool useBlur = true;

    [Range(0.0f, 10.0f)]
    public float blurSize = 1.0f;

    /// <summary>
    /// Owned by this component: it is returned to callers but destroyed by
    /// ReleaseCaptureSceneImage. If already set, its size is kept even when the screen size or the
    /// rotate flag differs.
    /// </summary>
    public RenderTexture targetTexture;

    private void Awake()
    {
        targetCamera = GetComponent<Camera>();
        ins = this;
    }

    /// <summary>
    /// 坡度效果
    /// </summary>
    /// <param name="source"></param>
    /// <param name="destination"></param>
    private void rampEffect(RenderTexture source, RenderTexture destination)
    {
        if (null != rampShader && null != rampTexture)
        {
            // A material is built and destroyed on each call. Without both the shader and the
            // texture, destination is left unchanged.
            Material rampMaterial = new Material(rampShader);
            rampMaterial.SetTexture("_RampTex", rampTexture);
            Graphics.Blit(source, destination, rampMaterial);
            DestroyImmediate(rampMaterial);
        }
    }


    /// <summary>
    /// 模糊效果
    /// </summary>
    /// <param name="source"></param>
    /// <param name="destination"></param>
    private void blurEffect(RenderTexture source, RenderTexture destination)
    {
        if (null == blurShader)
        {
            return;
        }

        // With the default blurSize of 1, _Parameter is (0.5, -0.5, 0, 0) for every pass, because
        // the single loop iteration has offset 0.
        float thresholdScale = 0.5f;

        Material blurMaterial = new Material(blurShader);
        blurMaterial.SetVector("_Parameter", new Vector4(blurSize * thresholdScale, -blurSize * thresholdScale, 0.0f, 0.0f));

        source.filterMode = FilterMode.Bilinear;

        // Works at half size: a 1920×1080 source is blurred at 960×540 and scaled back up by the
        // final Blit.
        int rtW = source.width >> 1;
        int rtH = source.height >> 1;

        RenderTexture rt = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
        rt.filterMode = FilterMode.Bilinear;
        // Pass 0 copies the source into rt, and the source is not read after this, so source and
        // destination may be the same texture.
        Graphics.Blit(source, rt, blurMaterial, 0);

        for (int i = 0; i < 1; i++)
        {
            float iterationOffs = (i * 1.0f);

            blurMaterial.SetVector("_Parameter", new Vector4(blurSize * thresholdScale + iterationOffs, -blurSize * thresholdScale - iterationOffs, 0.0f, 0.0f));

            RenderTexture rt1 = RenderTexture.GetTemporary(rtW, rtH, 0, source.format); ;
            rt1.filterMode = FilterMode.Bilinear;
            Graphics.Blit(rt, rt1, blurMaterial, 1);

            // Each pass writes to a fresh temporary and releases the previous one, so only one
            // temporary is held at the end; it is released after the final copy.
            RenderTexture.ReleaseTemporary(rt);
            rt = rt1;
            rt1 = RenderTexture.GetTemporary(rtW, rtH, 0, source.format); ;
            rt1.filterMode = FilterMode.Bilinear;
            Graphics.Blit(rt, rt1, blurMaterial, 2);

            RenderTexture.ReleaseTemporary(rt);
            rt = rt1;
        }

        DestroyImmediate(blurMaterial);

        Graphics.Blit(rt, destination);

        RenderTexture.ReleaseTemporary(rt);
    }

    public RenderTexture CaptureSceneImageWithEffect()
    {
        if (null == targetCamera)
        {
            return null;
        }

        if (null == targetTexture)
        {
            int width = Screen.width;
            int height = Screen.height;
            targetTexture = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
        }

        // Renders into a temporary of targetTexture's size, so the effects can read from it while
        // writing into targetTexture.
        RenderTexture tempRt = RenderTexture.GetTemporary(targetTexture.width, targetTexture.height, 16, targetTexture.format);

        RenderTexture originalTargetTexture = targetCamera.targetTexture;
        targetCamera.targetTexture = tempRt;

        CameraClearFlags originalClearFlags = targetCamera.clearFlags;
        targetCamera.clearFlags = CameraClearFlags.SolidColor;

        //隐藏玩家和腿标
        int originalCameraCullingMask = targetCamera.cullingMask;
        // Removes the four named layers from the camera's current mask without adding any; the
        // original mask is restored after Render.
        var cullingMask = ((1 << LayerMask.NameToLayer("MainPlayer")) | (1 << LayerMask.NameToLayer("HeadTag")) | (1 << LayerMask.NameToLayer("TransparentFX")) | (1 << LayerMask.NameToLayer("SelectTag")));
        targetCamera.cullingMask = originalCameraCullingMask & ~cullingMask;

        targetCamera.Render();

        targetCamera.targetTexture = originalTargetTexture;
        targetCamera.clearFlags = originalClearFlags;
        targetCamera.cullingMask = originalCameraCullingMask;

        if (SystemInfo.supportsImageEffects)
        {
            if (useRamp)
            {
                // With both effects on, the blur runs in place on targetTexture after the ramp.
                rampEffect(tempRt, targetTexture);

                if (useBlur)
                {
                    blurEffect(targetTexture, targetTexture);
                }
            }
            else if (useBlur)
            {
                blurEffect(tempRt, targetTexture);
            }
            else
            {
                Graphics.Blit(tempRt, targetTexture);
            }
        }
        else
        {
            // Without image-effect support, both effects are skipped.
            Graphics.Blit(tempRt, targetTexture);
        }

        RenderTexture.ReleaseTemporary(tempRt);

        return targetTexture;
    }

    public RenderTexture CaptureScreenImage(bool sceneCamera, bool uiCamera, bool rotate)
    {
        int width = Screen.width;
        int height = Screen.height;

        if (targetTexture == null)
        {
            if (rotate)
            {
                targetTexture = new RenderTexture(height, width, 16, RenderTextureFormat.ARGB32);
            }
            else
            {
                targetTexture = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
            }
        }

        // The temporary always matches the screen, while targetTexture may have swapped dimensions
        // when rotate is set.
        RenderTexture tempRt = RenderTexture.GetTemporary(width, height, 16, targetTexture.format);

        // Blit changes RenderTexture.active, so the previous value is saved here and restored
        // before returning.
        RenderTexture activeRt = RenderTexture.active;

        if (sceneCamera)
        {
            //获得相机
            if (CameraControl.Ins != null && CameraControl.Ins.mainCamera != null)
            {
                // Overwrites the camera found in Awake, so later CaptureSceneImageWithEffect calls
                // use this camera.
                targetCamera = CameraControl.Ins.mainCamera;
            }
            else
            {
                targetCamera = Camera.main;
            }
            //获得相机渲染的目标贴图 
            RenderTexture originalTargetTexture = targetCamera.targetTexture;
            //保存相机当前的状态
            CameraClearFlags originalClearFlags = targetCamera.clearFlags;

            int originalCameraCullingMask = targetCamera.cullingMask;
            var cullingMask = ((1 << LayerMask.NameToLayer("MainPlayer")) | (1 << LayerMask.NameToLayer("HeadTag")) | (1 << LayerMask.NameToLayer("TransparentFX")) | (1 << LayerMask.NameToLayer("SelectTag")));

            //为截图做相应的配置  
            targetCamera.clearFlags = CameraClearFlags.SolidColor;
            targetCamera.cullingMask = originalCameraCullingMask & ~cullingMask; //和cullingMask做补集运算  
            targetCamera.targetTexture = tempRt;
            targetCamera.Render(); //使用camera截图渲染  

            //还原相机状态  
            targetCamera.targetTexture = originalTargetTexture;
            targetCamera.clearFlags = originalClearFlags;
            targetCamera.cullingMask = originalCameraCullingMask;
        }

        if (rotate)
        {
            // Destroy defers removal of the material to the end of the frame, unlike the
            // DestroyImmediate calls in the effect methods.
            Material screenRotateMaterial = new Material(Shader.Find("Hidden/ScreenRotate"));
            Graphics.Blit(tempRt, targetTexture, screenRotateMaterial);
            Destroy(screenRotateMaterial);
        }
        else
        {
            Graphics.Blit(tempRt, targetTexture);
        }

        RenderTexture.ReleaseTemporary(tempRt);
        RenderTexture.active = activeRt;
        return targetTexture;
    }

    public Texture2D ConvertRTToTex2d(RenderTexture rt, float _x = 0, float _y = 0, float _w = 1.0f, float _h = 1.0f)
    {
        //保存渲染目标纹理
        RenderTexture activeRt = RenderTexture.active;
        // ReadPixels reads from the active render texture, so rt is made active for the read and
        // the previous one is put back.
        RenderTexture.active = rt;

        //读取显存中的图像并保存至纹理

        int read_width = (int)(rt.width * _w);
        int read_height = (int)(rt.height * _h);

        int read_x = (int)(rt.width * _x);
        int read_y = (int)(rt.height * _y);

        Texture2D sourceTex = new Texture2D(read_width, read_height, TextureFormat.RGB24, false);

        sourceTex.ReadPixels(new Rect(read_x, read_y, read_width, read_height), 0, 0);
        sourceTex.Apply();

        //还原渲染目标
        RenderTexture.active = activeRt;

        //返回纹理
        return sourceTex;
    }

    public Texture2D CaptureAllScreenImageTex2d(bool rotate, float _x = 0, float _y = 0, float _w = 1.0f, float _h = 1.0f)
    {
        // ReadPixels reads the current render target, which is the screen when no render texture
        // is active after WaitForEndOfFrame. The same fractional region rules as ConvertRTToTex2d
        // apply.
        int width = (int)(Screen.width * _w);
        int height = (int)(Screen.height * _h);
        int readX = (int)(Screen.width * _x);
        int readY = (int)(Screen.height * _y);

        Texture2D texture2d = null;
        Texture2D sourceTex = new Texture2D(width, height, TextureFormat.RGB24, false);
        sourceTex.ReadPixels(new Rect(readX, readY, width, height), 0, 0);
        sourceTex.Apply();
        texture2d = sourceTex;

        if (rotate)
        {
            Material screenRotateMaterial = new Material(Shader.Find("Hidden/ScreenRotate"));
            // Rotation goes through a GPU pass: the CPU texture is blitted into a temporary with
            // width and height swapped, then read back into a new texture, and the unrotated one
            // is destroyed.
            RenderTexture tempRt = RenderTexture.GetTemporary(height, width);
            tempRt.filterMode = FilterMode.Bilinear;
            Graphics.Blit(sourceTex, tempRt, screenRotateMaterial);
            Destroy(screenRotateMaterial);
            Destroy(sourceTex);

            RenderTexture activeRt = RenderTexture.active;
            RenderTexture.active = tempRt;
            Texture2D sourceTex2 = new Texture2D(height, width, TextureFormat.RGB24, false);
            sourceTex2.ReadPixels(new Rect(0, 0, height, width), 0, 0);

            sourceTex2.Apply();

            RenderTexture.active = activeRt;
            RenderTexture.ReleaseTemporary(tempRt);

            texture2d = sourceTex2;
        }

        return texture2d;
    }

    private IEnumerator _CaptureScreenImageTex2d(bool sceneCamera, bool uiCamera, bool rotate,
        float _x, float _y, float _w, float _h, System.Action<Texture2D> callback = null)
    {
        // Waiting for the end of the frame lets the full frame, UI included, finish rendering
        // before any read.
        yield return new WaitForEndOfFrame();

        Texture2D textur2d = null;

        if (sceneCamera && uiCamera)
        {
            // Scene plus UI: the screen is read as displayed, without hiding any layers.
            textur2d = CaptureAllScreenImageTex2d(rotate, _x, _y, _w, _h);
        }
        else
        {
            RenderTexture rendertex = CaptureScreenImage(sceneCamera, uiCamera, rotate);
            if (rotate)
            {
                // The rotated texture has width and height swapped, so the crop fractions are
                // swapped to match.
                textur2d = ConvertRTToTex2d(rendertex, _y, _x, _h, _w);
            }
            else
            {
                textur2d = ConvertRTToTex2d(rendertex, _x, _y, _w, _h);
            }

            // targetTexture is destroyed right after reading, so the next capture creates a new
            // one at the current screen size.
            this.ReleaseCaptureSceneImage();
        }

        if (null != callback)
        {
            callback(textur2d);
        }
    }

    public void CaptureScreenImageTex2d(bool sceneCamera, bool uiCamera, bool rotate, float _x, float _y, float _w, float _h, System.Action<Texture2D> callback = null)
    {
        base.StartCoroutine(_CaptureScreenImageTex2d(sceneCamera, uiCamera, rotate, _x, _y, _w, _h, callback));
    }

    /// <summary>
    /// 释放截图
    /// </summary>
    public void ReleaseCaptureSceneImage()
    {
        if (null != targetTexture)
        {
            // Destroys the texture even if it was assigned from outside, and clears the field so
            // the capture methods recreate it.
            DestroyImmediate(targetTexture);
        }

        targetTexture = null;
    }
}
