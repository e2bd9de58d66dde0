using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RawImage))]
public class UGUIBytesTexture : MonoBehaviour {
    public string ResPath;

    private RawImage _texture;

    void Awake()
    {
        _texture = this.GetComponent<RawImage>();
    }

    public void SetTexture(string path )
    {
        ResPath = path;
        // Toggling runs OnDisable then OnEnable, destroying the old texture before loading the new
        // path; if already disabled only OnEnable runs.
        enabled = false;
        enabled = true;
    }

    void OnEnable()
    {
        if (_texture == null)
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
            // LoadImage resizes this 2x2 texture to the image; passing true drops the CPU-side
            // copy.
            Texture2D _tempTexture = new Texture2D(2,2);
            _tempTexture.LoadImage(ta.bytes, true);
            // Only the bytes were needed, so the text asset is released right after decoding.
            Resources.UnloadAsset(ta);
            ta = null;
            _texture.texture = _tempTexture;
        }
    }

    void OnDisable()
    {
        if (_texture != null)
        {
            if (_texture.texture != null)
            {
                // Destroys whatever texture the RawImage holds, including one assigned by other
                // code.
                Texture tempTexture = _texture.texture;
                _texture.texture = null;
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
