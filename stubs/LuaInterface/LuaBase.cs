// Stand-in for ToLua's LuaBase, LuaFunction and LuaException (LuaInterface), written from the callers in src/.
using System;
using KeraLua;

namespace LuaInterface
{
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message) { }
        public LuaException(string message, Exception innerException) : base(message, innerException) { }
    }

    // A Lua value held by a registry reference; Dispose frees the reference.
    public abstract class LuaBase : IDisposable
    {
        protected internal int _Reference;
        protected internal LuaState _Interpreter;

        public virtual void Dispose()
        {
            if (_Reference > 0 && _Interpreter != null)
            {
                _Interpreter.Unref(_Reference);
            }
            _Reference = 0;
        }
    }

    public class LuaFunction : LuaBase
    {
        public LuaFunction(int reference, LuaState interpreter)
        {
            _Reference = reference;
            _Interpreter = interpreter;
        }

        public LuaFunction(LuaCSFunction function, LuaState interpreter)
        {
            var fn = new KeraLua.LuaFunction(function);
            interpreter.pinned.Add(fn);
            interpreter.state.PushCFunction(fn);
            _Reference = interpreter.state.Ref(LuaRegistry.Index);
            _Interpreter = interpreter;
        }

        public object[] Call(params object[] args)
        {
            return Call(null, args == null ? 0 : args.Length, args);
        }

        // Pushes self (when given) and the first nArgs items of args.
        public object[] Call(object self, int nArgs, object[] args)
        {
            if (_Reference <= 0) throw new LuaException("the function is disposed");
            return _Interpreter.Call(_Reference, self, nArgs, args);
        }

        public override string ToString()
        {
            return "function";
        }
    }
}
