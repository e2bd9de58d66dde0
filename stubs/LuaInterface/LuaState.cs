// Stand-in for ToLua's LuaState (LuaInterface), one Lua 5.4 state over NLua/KeraLua, written from the callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using KeraLua;

namespace LuaInterface
{
    public class LuaState
    {
        // C# methods reached through NLua get plain Lua tables as LuaInterface.LuaTable and numbers for
        // string parameters as text, and return whole numbers as integers (so 3.0 prints as 3, as under
        // LuaJIT); print goes to the log; the chunk returns the message handler for protected calls and a
        // get and a set helper.
        const string Prelude = @"
local wrapTable, searcher, numbersAsText = ...
local fm = debug.getregistry().luaNet_function
local call = fm.__call
local function whole(...)
    local n = select('#', ...)
    if n == 0 then return end
    local r = {...}
    for i = 1, n do
        if math.type(r[i]) == 'float' then r[i] = math.tointeger(r[i]) or r[i] end
    end
    return table.unpack(r, 1, n)
end
fm.__call = function(f, ...)
    local n = select('#', ...)
    local a = {...}
    for i = 1, n do
        local v = a[i]
        if type(v) == 'table' and getmetatable(v) == nil then a[i] = wrapTable(v) end
    end
    return whole(call(numbersAsText(f, table.unpack(a, 1, n))))
end
table.insert(package.searchers, 2, searcher)
luanet.load_assembly('Game')
local Debug = luanet.import_type('UnityEngine.Debug')
print = function(...)
    local t = table.pack(...)
    for i = 1, t.n do t[i] = tostring(t[i]) end
    Debug.Log(table.concat(t, '\t'))
end
unpack = unpack or table.unpack
loadstring = loadstring or load
return function(e)
    if type(e) == 'string' then return debug.traceback(e, 2) end
    return e
end, function(t, k) return t[k] end, function(t, k, v) t[k] = v end";

        static readonly List<LuaState> states = new List<LuaState>();
        static readonly KeraLua.LuaFunction wrapTableFn = WrapTable;
        static readonly KeraLua.LuaFunction searcherFn = SearchScript;
        static readonly KeraLua.LuaFunction numbersAsTextFn = NumbersAsText;
        static readonly Type methodWrapper = typeof(NLua.Lua).Assembly.GetType("NLua.Method.LuaMethodWrapper");
        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

        public IntPtr L;
        public ObjectTranslator translator;
        internal NLua.Lua lua;
        internal Lua state;
        internal readonly List<Delegate> pinned = new List<Delegate>();
        int handlerRef, getRef, setRef;
        bool closed;

        public LuaState()
        {
            lua = new NLua.Lua();
            state = lua.State;
            state.Encoding = Encoding.UTF8;
            L = state.Handle;
            states.Add(this);
            translator = new ObjectTranslator(this);
            NumbersAsDouble();
            if (state.LoadString(Prelude, "=prelude") != LuaStatus.OK)
            {
                throw new LuaException(state.ToString(-1, false));
            }
            state.PushCFunction(wrapTableFn);
            state.PushCFunction(searcherFn);
            state.PushCFunction(numbersAsTextFn);
            if (state.PCall(3, 3, 0) != LuaStatus.OK)
            {
                throw new LuaException(state.ToString(-1, false));
            }
            setRef = state.Ref(LuaRegistry.Index);
            getRef = state.Ref(LuaRegistry.Index);
            handlerRef = state.Ref(LuaRegistry.Index);
        }

        internal bool IsClosed { get { return closed; } }

        // The open state that L (its main thread or a coroutine of it) belongs to.
        internal static LuaState Find(IntPtr L)
        {
            if (L == IntPtr.Zero) return null;
            var main = states.Find(s => s.L == L);
            if (main != null) return main;
            IntPtr handle = Lua.FromIntPtr(L).MainThread.Handle;
            return states.Find(s => s.L == handle);
        }

        internal static LuaState Latest()
        {
            return states.Count > 0 ? states[states.Count - 1] : null;
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            states.Remove(this);
            lua.Dispose();
            pinned.Clear();
        }

        public object[] DoString(string chunk, string chunkName)
        {
            return DoBuffer(Encoding.UTF8.GetBytes(chunk), chunkName, null);
        }

        public object[] DoBuffer(byte[] buffer, string chunkName, LuaTable env)
        {
            CheckOpen();
            int top = BeginCall();
            try
            {
                Load(buffer, chunkName);
            }
            catch (LuaScriptException)
            {
                state.SetTop(top);
                throw;
            }
            if (env != null)
            {
                Push(state, env);
                state.SetUpValue(-2, 1);
            }
            return EndCall(top, 0);
        }

        public LuaFunction LoadBuffer(byte[] buffer, string chunkName)
        {
            CheckOpen();
            Load(buffer, chunkName);
            return new LuaFunction(state.Ref(LuaRegistry.Index), this);
        }

        void Load(byte[] buffer, string chunkName)
        {
            if (buffer.Length >= 3 && buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
            {
                buffer = buffer[3..];
            }
            string name = chunkName.StartsWith("@") || chunkName.StartsWith("=") ? chunkName : "@" + chunkName;
            if (state.LoadBuffer(buffer, name) != LuaStatus.OK)
            {
                string msg = state.ToString(-1, false);
                state.Pop(1);
                throw new LuaScriptException(msg, "");
            }
        }

        /// <summary>
        /// Each call takes a new registry reference and returns a new LuaFunction. A missing name
        /// gives null without any log, unlike ToLua, which caches functions by name and logs the
        /// miss by default. The lookup starts from registry slot 2, the globals table in Lua 5.4,
        /// and walks the dotted parts one table at a time. For "a.b" it reads _G.a, then that
        /// value's field b. It gives null as soon as a step finds something that is not a table.
        /// </summary>
        public LuaFunction GetFunction(string name)
        {
            CheckOpen();
            int top = state.GetTop();
            state.RawGetInteger(LuaRegistry.Index, 2);
            foreach (var part in name.Split('.'))
            {
                if (state.Type(-1) != LuaType.Table)
                {
                    state.SetTop(top);
                    return null;
                }
                state.PushString(part);
                state.RawGet(-2);
                state.Remove(-2);
            }
            LuaFunction f = state.Type(-1) == LuaType.Function ? new LuaFunction(state.Ref(LuaRegistry.Index), this) : null;
            state.SetTop(top);
            return f;
        }

        public LuaTable NewTable()
        {
            CheckOpen();
            state.NewTable();
            return new LuaTable(state.Ref(LuaRegistry.Index), this);
        }

        public int LuaGC(LuaGCOptions what, int data = 0)
        {
            CheckOpen();
            return state.GarbageCollector((KeraLua.LuaGC)what, data);
        }

        public object getObject(int reference, string field) { return getObject(reference, (object)field); }

        public object getObject(int reference, object field)
        {
            CheckOpen();
            int top = BeginCall();
            state.RawGetInteger(LuaRegistry.Index, getRef);
            state.RawGetInteger(LuaRegistry.Index, reference);
            Push(state, field);
            object[] r = EndCall(top, 2);
            return r.Length > 0 ? r[0] : null;
        }

        public void setObject(int reference, string field, object val) { setObject(reference, (object)field, val); }

        public void setObject(int reference, object field, object val)
        {
            CheckOpen();
            int top = BeginCall();
            state.RawGetInteger(LuaRegistry.Index, setRef);
            state.RawGetInteger(LuaRegistry.Index, reference);
            Push(state, field);
            Push(state, val);
            EndCall(top, 3);
        }

        public object rawGetObject(int reference, string field)
        {
            CheckOpen();
            int top = state.GetTop();
            state.RawGetInteger(LuaRegistry.Index, reference);
            state.PushString(field);
            state.RawGet(-2);
            object o = ToObject(state, -1);
            state.SetTop(top);
            return o;
        }

        public Dictionary<object, object> GetTableDict(LuaTable table)
        {
            CheckOpen();
            var dict = new Dictionary<object, object>();
            int top = state.GetTop();
            state.RawGetInteger(LuaRegistry.Index, table._Reference);
            state.PushNil();
            while (state.Next(-2))
            {
                dict[ToObject(state, -2)] = ToObject(state, -1);
                state.Pop(1);
            }
            state.SetTop(top);
            return dict;
        }

        public ICollection GetTableKey(LuaTable table) { return GetTableDict(table).Keys; }

        public ICollection GetTableValue(LuaTable table) { return GetTableDict(table).Values; }

        public int GetTableItemCount(LuaTable table)
        {
            CheckOpen();
            int n = 0;
            int top = state.GetTop();
            state.RawGetInteger(LuaRegistry.Index, table._Reference);
            state.PushNil();
            while (state.Next(-2))
            {
                n++;
                state.Pop(1);
            }
            state.SetTop(top);
            return n;
        }

        internal object[] Call(int reference, object self, int nArgs, object[] args)
        {
            CheckOpen();
            int top = BeginCall();
            state.RawGetInteger(LuaRegistry.Index, reference);
            int n = 0;
            if (self != null)
            {
                Push(state, self);
                n++;
            }
            for (int i = 0; i < nArgs; i++)
            {
                Push(state, args[i]);
            }
            return EndCall(top, n + nArgs);
        }

        internal void Unref(int reference)
        {
            if (!closed) state.Unref(LuaRegistry.Index, reference);
        }

        void CheckOpen()
        {
            if (closed) throw new LuaException("the Lua state is closed");
        }

        // Pushes the message handler; returns the top below it.
        int BeginCall()
        {
            int top = state.GetTop();
            state.RawGetInteger(LuaRegistry.Index, handlerRef);
            return top;
        }

        // Calls the function above the handler with nArgs arguments; returns every result.
        object[] EndCall(int top, int nArgs)
        {
            if (state.PCall(nArgs, -1, top + 1) != LuaStatus.OK)
            {
                Exception e = ToError(-1);
                state.SetTop(top);
                throw e;
            }
            var res = new object[state.GetTop() - top - 1];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = ToObject(state, top + 2 + i);
            }
            state.SetTop(top);
            return res;
        }

        Exception ToError(int idx)
        {
            if (state.Type(idx) == LuaType.String || state.Type(idx) == LuaType.Number)
            {
                return new LuaScriptException(state.ToString(idx, false), "");
            }
            object o = ToObject(state, idx);
            if (o is NLua.Exceptions.LuaScriptException nle)
            {
                return nle.IsNetException && nle.InnerException != null ? new LuaScriptException(nle.InnerException, "") : new LuaScriptException(nle.Message, "");
            }
            if (o is Exception ex)
            {
                return new LuaScriptException(ex, "");
            }
            return new LuaScriptException(o == null ? "error object is nil" : o.ToString(), "");
        }

        // Integral numbers go in as Lua integers, so that ids print as 7 (not 7.0), as under LuaJIT.
        internal static void PushNumber(Lua s, double d)
        {
            if (d == Math.Floor(d) && Math.Abs(d) < 9007199254740992.0)
                s.PushInteger((long)d);
            else
                s.PushNumber(d);
        }

        internal void Push(Lua s, object o)
        {
            switch (o)
            {
                case null: s.PushNil(); break;
                case LuaBase b:
                    if (b._Interpreter == this && b._Reference > 0) s.RawGetInteger(LuaRegistry.Index, b._Reference);
                    else s.PushNil();
                    break;
                case string str: s.PushString(str); break;
                case bool v: s.PushBoolean(v); break;
                case byte[] bytes: s.PushBuffer(bytes); break;
                case double d: PushNumber(s, d); break;
                case float f: PushNumber(s, f); break;
                case decimal m: PushNumber(s, (double)m); break;
                // Whole-number types, ulong and long included, go in as plain Lua integers, unlike
                // ToLua on LuaJIT, which pushes 64-bit values as its own int64 userdata.
                case int or long or short or byte or sbyte or uint or ushort or ulong:
                    s.PushInteger(Convert.ToInt64(o)); break;
                default: PushObject(s, o); break;
            }
        }

        // Through NLua's translator, so that Lua sees the C# object with its members.
        void PushObject(Lua s, object o)
        {
            lua.Push(o);
            if (s.Handle != L) state.XMove(s, 1);
        }

        // The value at idx as ToLua hands it to C#: numbers as double, tables and functions as
        // handles, NLua userdata as the C# object.
        internal object ToObject(Lua s, int idx)
        {
            idx = s.AbsIndex(idx);
            switch (s.Type(idx))
            {
                case LuaType.Boolean: return s.ToBoolean(idx);
                case LuaType.Number: return s.ToNumber(idx);
                case LuaType.String: return s.ToString(idx, false);
                case LuaType.Table:
                    s.PushCopy(idx);
                    return new LuaTable(s.Ref(LuaRegistry.Index), this);
                case LuaType.Function:
                    s.PushCopy(idx);
                    return new LuaFunction(s.Ref(LuaRegistry.Index), this);
                case LuaType.UserData:
                    s.PushCopy(idx);
                    if (s.Handle != L) s.XMove(state, 1);
                    object o = lua.Pop();
                    if (o is NLua.LuaUserData u)
                    {
                        u.Dispose();
                        s.PushCopy(idx);
                        return new LuaUserData(s.Ref(LuaRegistry.Index), this);
                    }
                    return o;
                default: return null;
            }
        }

        /// <summary>
        /// Floats are written with G14, like LuaJIT's %.14g, and integers in full. Unlike
        /// lua_tostring, the value on the stack is left a number rather than replaced by its
        /// string. Other types give null, as lua_tostring gives NULL.
        /// </summary>
        internal static string ToText(Lua s, int idx)
        {
            switch (s.Type(idx))
            {
                case LuaType.String: return s.ToString(idx, false);
                case LuaType.Number:
                    return s.IsInteger(idx) ? s.ToInteger(idx).ToString(CultureInfo.InvariantCulture)
                        : s.ToNumber(idx).ToString("G14", CultureInfo.InvariantCulture);
                default: return null;
            }
        }

        static int WrapTable(IntPtr L)
        {
            var s = Lua.FromIntPtr(L);
            var ls = Find(L);
            s.PushCopy(1);
            ls.PushObject(s, new LuaTable(s.Ref(LuaRegistry.Index), ls));
            return 1;
        }

        // ToLua hands C# every Lua number as a double: so NLua does for object (and params object[]) parameters.
        void NumbersAsDouble()
        {
            object tr = typeof(NLua.Lua).GetProperty("Translator", Hidden).GetValue(lua);
            object check = tr.GetType().GetField("typeChecker", Hidden).GetValue(tr);
            var extract = (IDictionary)check.GetType().GetField("_extractValues", Hidden).GetValue(check);
            var asObject = (Delegate)extract[typeof(object)];
            Func<Lua, int, object> get = (s, i) => s.Type(i) == LuaType.Number ? s.ToNumber(i) : asObject.DynamicInvoke(s, i);
            extract[typeof(object)] = Delegate.CreateDelegate(asObject.GetType(), get.Target, get.Method);
        }

        // Given an NLua method and its arguments, turns each number that every overload takes as a string
        // into its text, as ToLua's lua_tostring does (NLua refuses it); returns the method and the arguments.
        static int NumbersAsText(IntPtr L)
        {
            var s = Lua.FromIntPtr(L);
            int n = s.GetTop();
            int k = 2;
            while (k <= n && s.Type(k) != LuaType.Number) k++;
            if (k > n) return n;
            var ls = Find(L);
            s.PushCopy(1);
            if (s.Handle != ls.L) s.XMove(ls.state, 1);
            object w = (ls.lua.Pop() as Delegate)?.Target;
            if (w == null || w.GetType() != methodWrapper) return n;
            var methods = (MethodBase[])methodWrapper.GetField("_members", Hidden).GetValue(w)
                ?? new[] { (MethodBase)methodWrapper.GetField("_method", Hidden).GetValue(w) };
            // An instance method not bound to its object takes it first.
            int first = methodWrapper.GetField("_target", Hidden).GetValue(w) != null || methods.All(m => m.IsStatic || m.IsConstructor) ? 2 : 3;
            for (int i = first; i <= n; i++)
            {
                var types = methods.Select(m => m.GetParameters()).Where(ps => i - first < ps.Length).Select(ps => ps[i - first].ParameterType);
                if (s.Type(i) == LuaType.Number && types.Any() && types.All(t => t == typeof(string)))
                {
                    s.PushString(ToText(s, i));
                    s.Replace(i);
                }
            }
            return n;
        }

        // require("a.b") loads LuaScript/a/b.lua the way LuaManager.LoadFile finds scripts.
        static int SearchScript(IntPtr L)
        {
            var s = Lua.FromIntPtr(L);
            var ls = Find(L);
            string file = s.ToString(1, false).Replace('.', '/') + ".lua";
            try
            {
                var mgr = ZBSingleton<LuaManager>.Ins;
                var chunk = mgr.GetLuaState() == ls ? mgr.LoadFile(file) : null;
                if (chunk != null)
                {
                    ls.Push(s, chunk);
                    mgr.DisposeChunk(null);
                    return 1;
                }
                s.PushString("\n\tno file 'LuaScript/" + file + "'");
            }
            catch (Exception e)
            {
                s.PushString("\n\t" + e.Message);
            }
            return 1;
        }
    }
}
