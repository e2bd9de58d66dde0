/*
 * Shows an encoded image that is stored as a TextAsset in the RawImage. The image is decoded into
 * a new texture in OnEnable and destroyed in OnDisable, so the texture's life follows the
 * component's enabled state. SetTexture reloads by toggling that state.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RawImage))]
public class UGUIBytesTexture : MonoBehaviour {
    public string ResPath;

    private RawImage _rawImage;

    void Awake()
    {
        _rawImage = this.GetComponent<RawImage>();
    }

    public void SetTexture(string path )
    {
        ResPath = path;
        // Turning the component off and on runs OnDisable, then OnEnable, so the old texture is
        // freed before the new path loads.
        enabled = false;
        enabled = true;
    }

    void OnEnable()
    {
        if (_rawImage == null)
        {
            return;
        }

        if ( !string.IsNullOrEmpty(ResPath) )
        {
            TextAsset ta = ResourceMgr.Load<TextAsset>(ResPath);
            if (ta == null)
            {
                return;
            }
            // The 2x2 size is a placeholder: LoadImage resizes the texture to the image, and
            // passing true marks it non-readable after upload.
            Texture2D texture = new Texture2D(2,2);
            texture.LoadImage(ta.bytes, true);
            // The raw bytes are unloaded once decoded, because only the texture is needed.
            Resources.UnloadAsset(ta);
            ta = null;
            _rawImage.texture = texture;
        }
    }

    void OnDisable()
    {
        if (_rawImage != null)
        {
            if (_rawImage.texture != null)
            {
                Texture tempTexture = _rawImage.texture;
                _rawImage.texture = null;
                // Edit mode allows only DestroyImmediate.
                if (Application.isPlaying)
                {
                    Destroy(tempTexture);
                }
                else
                {
                    DestroyImmediate(tempTexture);
                }
            }
        }
    }
}
