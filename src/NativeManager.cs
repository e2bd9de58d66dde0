/*
 * Holds the picked or captured texture and resizes images through temporary render textures. Lua
 * events set the upload prefix, photo type and square-crop flag that later image work reads.
 * UploadCaptureScreen swaps in a newly captured texture, destroying the previous one, and passes
 * it to UploadImage. Both resize helpers blit the source into a temporary render texture, read the
 * pixels back into a new RGB24 texture and then restore the render texture that was active before.
 */
using UnityEngine;
using System;
using Debug = UnityEngine.Debug;

/// <summary>
/// Scene singleton. Awake registers the newest instance and logs when one already exists; OnDestroy
/// clears it if it is still the registered one.
/// </summary>
public class NativeManager : MonoBehaviourX
{
    private static NativeManager ins = null;
    public static NativeManager Ins
    {
        get
        {
            return ins;
        }
    }

    void Awake()
    {
        if (null != ins)
        {
            Debug.LogError("NativeManager Recreate!!");
        }
        ins = this;
    }

    void OnDestroy()
    {
        this.DestroyScope();
        if (ins == this)
        {
            ins = null;
        }
    }


    public Texture2D PickedTexture = null;

    private int photoType = 0; // 0:camera  1:album
    private bool forceSquare = false;

    // Make this image can be upload
    const float IMAGE_WIDTH_REF = 1600.0f;
    const float IMAGE_HEIGHT_REF = 900.0f;

    bool autoUpload = false;
    string uploadPreFix = "";


    /// <summary>
    /// Scales an image down to fit within 1600×900 while keeping its aspect ratio, never up, and
    /// destroys the input, so the caller must not use it afterwards. Example: 3200×1200 gives
    /// ratios 2 and 1.33, so m is 2 and the result is 1600×600; 800×600 keeps m at 1 and its size.
    /// </summary>
    Texture2D adjustImageSizeForMobileScreen(Texture2D inputImage)
    {
        if (null == inputImage)
        {
            return null;
        }

        float widthRatio = inputImage.width / IMAGE_WIDTH_REF;
        float heightRatio = inputImage.height / IMAGE_HEIGHT_REF;

        float m = Mathf.Max(widthRatio, heightRatio);
        if (m <= 1.0f)
        {
            m = 1.0f;
        }

        int targetWidth = Mathf.CeilToInt(inputImage.width / m);
        int targetHeight = Mathf.CeilToInt(inputImage.height / m);

        RenderTexture prTex = RenderTexture.GetTemporary(targetWidth, targetHeight);
        prTex.filterMode = FilterMode.Bilinear;
        Graphics.Blit(inputImage, prTex);
        Destroy(inputImage);
        inputImage = null;

        // ReadPixels copies from the active render texture, so prTex is made active here and the
        // previous one is restored once the copy is done.
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = prTex;
        Texture2D convertedTexture;

        if (!forceSquare)
        {
            convertedTexture = new Texture2D(prTex.width, prTex.height, TextureFormat.RGB24, false);
            convertedTexture.ReadPixels(new Rect(0.0f, 0.0f, prTex.width, prTex.height), 0, 0);
        }
        else
        {
            // The square crop takes the shorter side from the centre: for 1600×600, size is 600
            // and the offsets are 500 and 0.
            int size = targetWidth < targetHeight ? targetWidth : targetHeight;
            int offsetX = (targetWidth - size) / 2;
            int offsetY = (targetHeight - size) / 2;

            convertedTexture = new Texture2D(size, size, TextureFormat.RGB24, false);
            convertedTexture.ReadPixels(new Rect(offsetX, offsetY, size, size), 0, 0);
        }
        convertedTexture.Apply(false, false);


        RenderTexture.active = previous;
        // The temporary texture goes back to Unity's pool; the returned texture is new and owned
        // by the caller.
        RenderTexture.ReleaseTemporary(prTex);

        return convertedTexture;
    }

    /// <summary>
    /// Reads a targetWidth×targetHeight block at the given offset. With cutting, the render texture
    /// keeps the source size, so this crops without scaling; without it, the whole image is first
    /// scaled to the target size and the offset applies to that scaled copy. The source is
    /// destroyed only when destorySourceImage is set.
    /// </summary>
    public Texture2D ProcessImageSizeToGivenSize(Texture2D inputImage, int targetWidth, int targetHeight, int offsetX, int offsetY, bool cutting, bool destorySourceImage)
    {
        if (null == inputImage)
        {
            return null;
        }

        RenderTexture prTex = null;
        if (cutting)
        {
            prTex = RenderTexture.GetTemporary(inputImage.width, inputImage.height);
        }
        else
        {
            prTex = RenderTexture.GetTemporary(targetWidth, targetHeight);
        }
        
        prTex.filterMode = FilterMode.Bilinear;
        Graphics.Blit(inputImage, prTex);

        if (destorySourceImage)
        {
            Destroy(inputImage);
            inputImage = null;
        }

        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = prTex;

        Texture2D convertedTexture = new Texture2D(targetWidth, targetHeight, TextureFormat.RGB24, false);
        convertedTexture.ReadPixels(new Rect(offsetX, offsetY, targetWidth, targetHeight), 0, 0);
        convertedTexture.Apply(false, false);


        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(prTex);

        return convertedTexture;
    }

    void Start()
    {
        // Lua numbers arrive as double, so the boxed value is unboxed as double before the int
        // cast; data must hold a string, a number and a bool in that order.
        scope.Listen("GetImageFromGallery",(object[] data) => {
            uploadPreFix = (string)(data[0]);
            photoType = (int)(double)data[1];
            forceSquare = (bool)data[2];
        });

        // Same payload and effect as the gallery event.
        scope.Listen("GetImageFromCamera",(object[] data) => {
            uploadPreFix = (string)(data[0]);
            photoType = (int)(double)data[1];
            forceSquare = (bool)data[2];
        });
    }



    public void UploadCaptureScreen(string uploadPreFix, bool sceneCamera, bool uiCamera, bool rotate, float x, float y, float w, float h)
    {
        this.uploadPreFix = uploadPreFix;

        SceneCaptureControl.ins.CaptureScreenImageTex2d(sceneCamera, uiCamera, rotate, x, y, w, h, (Texture2D tex2d) =>
        {
            // The previous picked texture is destroyed before it is replaced, so only one captured
            // texture is held at a time.
            if (null != PickedTexture){
                UnityEngine.Object.Destroy(PickedTexture);
            }

            PickedTexture = tex2d;
            this.UploadImage(PickedTexture);
        });
    }

    public void UploadImage(Texture2D tex2d)
    {

    }

    public void UploadImageWithCallback(Texture2D tex2d, string preFix, Action<string> callback)
    {
  
    }

    public void UploadNativePickedImage()
    {
    }


    public void DisposeNativePickedImage()
    {
        // Does nothing when no texture is held.
        if (null != PickedTexture)
        {
            Destroy(PickedTexture);
            PickedTexture = null;
        }
    }

    public void UploadText(string fileName, string content)
    {

    }

    public string GetUploadPreFix()
    {
        // Returns the prefix last set by either Lua event or by UploadCaptureScreen.
        return uploadPreFix;
    }

    // fileName: path/to/filename.xxx, 服务器保存的路径
    public void DownloadFileContent(string fileName)
    {
        
    }
}
