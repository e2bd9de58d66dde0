// Stand-in for UnityEngine's object model (UnityEngine.CoreModule), written from the callers in src/.
namespace UnityEngine
{
    public class Object { }
    public class Component : Object { }
    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public sealed class GameObject : Object { }
    public class Transform : Component { }
}
