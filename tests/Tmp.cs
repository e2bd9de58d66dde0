using Xunit;
public class TmpTests { [Fact] public void Frame() { World.Reset(); var go = new UnityEngine.GameObject("a"); World.Run(2); Assert.Equal(2, UnityEngine.Time.frameCount); } }
