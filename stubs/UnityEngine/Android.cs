// Stand-in for UnityEngine's AndroidJavaObject and AndroidJavaClass (UnityEngine.AndroidJNIModule): every call is logged and answers a default (a fresh object where an object is asked for).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string m_Name;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_Name = className;
            Debug.Log("AndroidJavaObject new " + className + Args(args));
        }

        static string Args(object[] args) { return "(" + string.Join(", ", args ?? new object[0]) + ")"; }

        T Answer<T>(string what, string member, object[] args)
        {
            Debug.Log("AndroidJava " + what + " " + m_Name + "." + member + Args(args));
            // Unity throws an AndroidJavaException when the Java member does not exist; here any
            // name is answered.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(m_Name + "." + member) : default(T);
        }

        public void Call(string methodName, params object[] args) { Answer<object>("Call", methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Answer<T>("Call", methodName, args); }
        public void CallStatic(string methodName, params object[] args) { Answer<object>("CallStatic", methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>("CallStatic", methodName, args); }
        public T Get<T>(string fieldName) { return Answer<T>("Get", fieldName, null); }
        public T GetStatic<T>(string fieldName) { return Answer<T>("GetStatic", fieldName, null); }
        public void SetStatic<T>(string fieldName, T val) { Answer<object>("SetStatic", fieldName, new object[] { val }); }
        /// <summary>
        /// Unity's Dispose releases the JNI reference to the Java object; with no Java object
        /// behind it, this one does nothing.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
