// Stand-in for UnityEngine.U2D's SpriteAtlas and SpriteAtlasManager (UnityEngine.CoreModule), written from the callers in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        // The names of the packed sprites (stand-in data: a .spriteatlas asset is a text file, one sprite name a line).
        public string[] spriteNames = new string[0];

        internal static SpriteAtlas FromAsset(string name, byte[] bytes)
        {
            return new SpriteAtlas { spriteNames = RuntimeAnimatorController.Lines(bytes) };
        }
        readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        public int spriteCount { get { return spriteNames.Length; } }

        Sprite Packed(string spriteName)
        {
            Sprite s;
            if (!sprites.TryGetValue(spriteName, out s)) sprites[spriteName] = s = new Sprite { name = spriteName };
            return s;
        }
        public Sprite GetSprite(string name)
        {
            return Array.IndexOf(spriteNames, name) >= 0 ? Packed(name) : null;
        }
        public int GetSprites(Sprite[] sprites)
        {
            int n = Math.Min(sprites.Length, spriteNames.Length);
            for (int i = 0; i < n; i++) sprites[i] = Packed(spriteNames[i]);
            return n;
        }
    }

    public static class SpriteAtlasManager
    {
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;

        // Raises atlasRequested as Unity does for a late-bound atlas tag; false when nobody listens.
        public static bool RequestAtlas(string tag, Action<SpriteAtlas> callback)
        {
            var handler = atlasRequested;
            if (handler == null) return false;
            handler(tag, callback);
            return true;
        }
    }
}
