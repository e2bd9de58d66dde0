/*
 * Play and PlayReverse set the direction and call Begin, which resets the elapsed time, starts
 * playback only when frames exist and shows the first frame. Update then spends the accumulated
 * time one frame step at a time. Every frame index passes through ShowFrame, which clamps it and
 * fetches the Image lazily.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Frame-by-frame sprite flipbook on the Image of its object, advanced by Time.deltaTime at FPS
/// frames per second, forward or in reverse, looping or stopping on the last frame.
/// </summary>
[RequireComponent(typeof(Image))]
public class UGUISpriteAnimation : MonoBehaviour
{
    public List<Sprite> SpriteFrames = new List<Sprite>();
    public float FPS = 10f;
    public bool Loop = true;

    private Image image;
    private int frame;
    private float elapsed;
    private bool playing;
    private bool reverse;

    public void Play()
    {
        reverse = false;
        Begin(0);
    }

    public void PlayReverse()
    {
        reverse = true;
        Begin(SpriteFrames.Count - 1);
    }

    /// <summary>
    /// Back to the first frame of the current direction; playing goes on.
    /// </summary>
    public void Rewind()
    {
        elapsed = 0f;
        ShowFrame(reverse ? SpriteFrames.Count - 1 : 0);
    }

    public void Stop()
    {
        playing = false;
        Rewind();
    }

    public void Pause()
    {
        playing = false;
    }

    public void Resume()
    {
        playing = SpriteFrames.Count > 0;
    }

    void Update()
    {
        if (!playing || FPS <= 0f || SpriteFrames.Count == 0)
        {
            return;
        }
        elapsed += Time.deltaTime;
        float frameTime = 1f / FPS;
        int next = frame;
        // Several steps can run in one Update after a long frame. At FPS 10 (0.1 s per frame), a
        // delta of 0.25 s advances two frames and carries about 0.05 s over. A non-looping clip
        // leaves the loop as soon as playing turns false.
        while (elapsed >= frameTime && playing)
        {
            elapsed -= frameTime;
            next += reverse ? -1 : 1;
            if (next < 0 || next >= SpriteFrames.Count)
            {
                if (Loop)
                {
                    next = reverse ? SpriteFrames.Count - 1 : 0;
                }
                else
                {
                    next = reverse ? 0 : SpriteFrames.Count - 1;
                    playing = false;
                }
            }
        }
        ShowFrame(next);
    }

    private void Begin(int first)
    {
        elapsed = 0f;
        playing = SpriteFrames.Count > 0;
        ShowFrame(first);
    }

    private void ShowFrame(int index)
    {
        // Clamping keeps the index in range even for an empty list: PlayReverse then passes -1,
        // which becomes 0, and the check below skips setting the sprite.
        frame = Mathf.Clamp(index, 0, Mathf.Max(0, SpriteFrames.Count - 1));
        if (image == null)
        {
            image = GetComponent<Image>();
        }
        if (image != null && frame < SpriteFrames.Count)
        {
            image.sprite = SpriteFrames[frame];
        }
    }
}
