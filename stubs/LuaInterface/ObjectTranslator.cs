// Stand-in for ToLua's ObjectTranslator and CheckType (LuaInterface), over NLua's translator, written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using KeraLua;

namespace LuaInterface
{
    public class ObjectTranslator
    {
        readonly LuaState owner;

        public ObjectTranslator(LuaState state)
        {
            owner = state;
        }

        // The translator of L's state; with IntPtr.Zero (or an unknown state), the newest open one.
        public static ObjectTranslator FromState(IntPtr L)
        {
            var s = LuaState.Find(L) ?? LuaState.Latest();
            return s == null ? null : s.translator;
        }

        public void push(IntPtr L, object o)
        {
            owner.Push(Lua.FromIntPtr(L), o);
        }

        // The C# objects that Lua holds through NLua's object table.
        List<object> HeldObjects()
        {
            var t = typeof(NLua.Lua).GetProperty("Translator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner.lua);
            var objs = (Dictionary<int, object>)t.GetType().GetField("_objects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(t);
            return objs.Values.ToList();
        }

        static string Report(string title, IEnumerable<string> lines)
        {
            var sb = new StringBuilder(title);
            foreach (var l in lines) sb.Append('\n').Append(l);
            UnityEngine.Debug.Log(sb.ToString());
            return sb.ToString();
        }

        public string DebugDumpObjects()
        {
            if (owner.IsClosed) return Report("[lua] state closed", new string[0]);
            var objs = HeldObjects();
            return Report("[lua] .NET objects held: " + objs.Count,
                objs.GroupBy(o => o.GetType().FullName).OrderByDescending(g => g.Count()).Select(g => g.Key + " " + g.Count()));
        }

        public string DebugDumpGameObjects()
        {
            if (owner.IsClosed) return Report("[lua] state closed", new string[0]);
            var objs = HeldObjects().Where(o => o is UnityEngine.GameObject || o is UnityEngine.Component).ToList();
            return Report("[lua] GameObjects/Components held: " + objs.Count,
                objs.Select(o => ((UnityEngine.Object)o).name + " (" + o.GetType().Name + ")"));
        }

        public string DebugRegistry()
        {
            if (owner.IsClosed) return Report("[lua] state closed", new string[0]);
            var s = owner.state;
            var counts = new SortedDictionary<string, int>();
            int top = s.GetTop(), n = 0;
            s.PushNil();
            while (s.Next((int)LuaRegistry.Index))
            {
                string t = s.Type(-1).ToString();
                counts[t] = counts.TryGetValue(t, out int c) ? c + 1 : 1;
                n++;
                s.Pop(1);
            }
            s.SetTop(top);
            return Report("[lua] registry entries: " + n, counts.Select(kv => kv.Key + " " + kv.Value));
        }
    }

    // Reads the value at a stack position as one C# type; null when it does not fit.
    public class CheckType
    {
        readonly ObjectTranslator translator;

        public CheckType(ObjectTranslator translator)
        {
            this.translator = translator;
        }

        static object Num(IntPtr L, int i, Func<double, object> conv)
        {
            var s = Lua.FromIntPtr(L);
            // A value counts as a number here only when its Lua type is number, so a numeric
            // string such as "12" reads as null; Lua's lua_isnumber, which LuaInterface's
            // CheckType uses, also accepts strings that convert to a number.
            return s.Type(i) == LuaType.Number ? conv(s.ToNumber(i)) : null;
        }

        static object Value(IntPtr L, int i, LuaType type)
        {
            var s = Lua.FromIntPtr(L);
            return s.Type(i) == type ? LuaState.Find(L).ToObject(s, i) : null;
        }

        public object getAsObject(IntPtr L, int stackPos) { return LuaState.Find(L).ToObject(Lua.FromIntPtr(L), stackPos); }
        public object getAsSbyte(IntPtr L, int stackPos) { return Num(L, stackPos, d => (sbyte)d); }
        public object getAsByte(IntPtr L, int stackPos) { return Num(L, stackPos, d => (byte)d); }
        public object getAsShort(IntPtr L, int stackPos) { return Num(L, stackPos, d => (short)d); }
        public object getAsUshort(IntPtr L, int stackPos) { return Num(L, stackPos, d => (ushort)d); }
        public object getAsInt(IntPtr L, int stackPos) { return Num(L, stackPos, d => (int)d); }
        public object getAsUint(IntPtr L, int stackPos) { return Num(L, stackPos, d => (uint)d); }
        public object getAsLong(IntPtr L, int stackPos) { return Num(L, stackPos, d => (long)d); }
        public object getAsUlong(IntPtr L, int stackPos) { return Num(L, stackPos, d => (ulong)d); }
        public object getAsDouble(IntPtr L, int stackPos) { return Num(L, stackPos, d => d); }
        public object getAsFloat(IntPtr L, int stackPos) { return Num(L, stackPos, d => (float)d); }
        public object getAsChar(IntPtr L, int stackPos) { return Num(L, stackPos, d => (char)d); }
        public object getAsDecimal(IntPtr L, int stackPos) { return Num(L, stackPos, d => (decimal)d); }
        public object getAsBoolean(IntPtr L, int stackPos) { return Lua.FromIntPtr(L).ToBoolean(stackPos); }
        public object getAsString(IntPtr L, int stackPos) { return LuaState.ToText(Lua.FromIntPtr(L), stackPos); }
        public object getAsFunction(IntPtr L, int stackPos) { return Value(L, stackPos, LuaType.Function); }
        public object getAsTable(IntPtr L, int stackPos) { return Value(L, stackPos, LuaType.Table); }
        public object getAsUserdata(IntPtr L, int stackPos) { return Value(L, stackPos, LuaType.UserData) as LuaUserData; }
        public object getAsNetObject(IntPtr L, int stackPos) { var o = Value(L, stackPos, LuaType.UserData); return o is LuaUserData ? null : o; }

        public object getAsBytes(IntPtr L, int stackPos)
        {
            var s = Lua.FromIntPtr(L);
            return s.Type(stackPos) == LuaType.String ? s.ToBuffer(stackPos, false) : null;
        }
    }
}
