/*
 * Sets the sibling Image's sprite to an entry of Sprites by index, ignoring out-of-range indexes
 * or a missing Image.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Image))]
public class ImageSpritePicker : MonoBehaviour
{
    public Sprite[] Sprites;

    private Image image;

    void Awake()
    {
        image = GetComponent<Image>();
    }

    public void SetSpriteId(int spriteId)
    {
        if(image != null && spriteId >= 0 && spriteId < Sprites.Length)
            image.sprite = Sprites[spriteId];
    }
}
