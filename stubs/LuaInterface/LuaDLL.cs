// Stand-in for ToLua's LuaDLL (LuaInterface), a C# facade over KeraLua (Lua 5.4) written from the callers in src/.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using KeraLua;

namespace LuaInterface
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int LuaCSFunction(IntPtr luaState);

    public enum LuaTypes
    {
        LUA_TNONE = -1,
        LUA_TNIL = 0,
        LUA_TBOOLEAN = 1,
        LUA_TLIGHTUSERDATA = 2,
        LUA_TNUMBER = 3,
        LUA_TSTRING = 4,
        LUA_TTABLE = 5,
        LUA_TFUNCTION = 6,
        LUA_TUSERDATA = 7,
        LUA_TTHREAD = 8,
    }

    public enum LuaGCOptions
    {
        LUA_GCCOUNT = 3,
    }

    public static class LuaDLL
    {
        static IntPtr tableNameBuffer;

        static Lua S(IntPtr L)
        {
            return Lua.FromIntPtr(L);
        }

        public static int lua_gettop(IntPtr L) { return S(L).GetTop(); }
        public static void lua_settop(IntPtr L, int top) { S(L).SetTop(top); }
        public static void lua_pop(IntPtr L, int n) { S(L).Pop(n); }
        public static void lua_pushstring(IntPtr L, string s) { if (s == null) S(L).PushNil(); else S(L).PushString(s); }
        public static void lua_rawset(IntPtr L, int idx) { S(L).RawSet(idx); }
        public static void lua_rawget(IntPtr L, int idx) { S(L).RawGet(idx); }
        public static void lua_rawgeti(IntPtr L, int idx, int n) { S(L).RawGetInteger(idx, n); }
        public static void lua_rawseti(IntPtr L, int idx, int n) { S(L).RawSetInteger(idx, n); }
        public static double lua_tonumber(IntPtr L, int idx) { return S(L).ToNumber(idx); }
        public static LuaTypes lua_type(IntPtr L, int idx) { return (LuaTypes)(int)S(L).Type(idx); }
        public static int lua_objlen(IntPtr L, int idx) { return S(L).RawLen(idx); }
        public static int lua_setmetatable(IntPtr L, int idx) { S(L).SetMetaTable(idx); return 1; }

        public static void lua_pushlstring(IntPtr L, byte[] s, int len)
        {
            if (len != s.Length)
            {
                Array.Resize(ref s, len);
            }
            S(L).PushBuffer(s);
        }

        // Strings as strings, numbers in their LuaJIT text form, anything else null.
        public static string lua_tostring(IntPtr L, int idx)
        {
            return LuaState.ToText(S(L), idx);
        }

        public static int luanet_ref_reg(IntPtr L) { return S(L).Ref(LuaRegistry.Index); }
        public static void luanet_getref_reg(IntPtr L, int reference) { S(L).RawGetInteger(LuaRegistry.Index, reference); }

        // t[registry[keyRef]] = v on the table at the top; the stack is left as it was.
        static void SetByKeyRef(Lua s, int keyRef)
        {
            s.RawGetInteger(LuaRegistry.Index, keyRef);
            s.Insert(-2);
            s.RawSet(-3);
        }

        public static void luabatch_kref_num(IntPtr L, int keyRef, double v) { var s = S(L); LuaState.PushNumber(s, v); SetByKeyRef(s, keyRef); }
        public static void luabatch_kref_str(IntPtr L, int keyRef, string v) { var s = S(L); lua_pushstring(L, v); SetByKeyRef(s, keyRef); }
        public static void luabatch_kref_bool(IntPtr L, int keyRef, bool v) { var s = S(L); s.PushBoolean(v); SetByKeyRef(s, keyRef); }
        public static void luabatch_kref_ref(IntPtr L, int keyRef, int valueRef) { var s = S(L); s.RawGetInteger(LuaRegistry.Index, valueRef); SetByKeyRef(s, keyRef); }
        public static void luabatch_ki_num(IntPtr L, int index, double v) { var s = S(L); LuaState.PushNumber(s, v); s.RawSetInteger(-2, index); }
        public static void luabatch_ki_str(IntPtr L, int index, string v) { lua_pushstring(L, v); S(L).RawSetInteger(-2, index); }
        public static void luabatch_ki_bool(IntPtr L, int index, bool v) { var s = S(L); s.PushBoolean(v); s.RawSetInteger(-2, index); }

        // Pushes t[registry[keyRef]] of the table at the top.
        static Lua GetByKeyRef(IntPtr L, int keyRef)
        {
            var s = S(L);
            s.RawGetInteger(LuaRegistry.Index, keyRef);
            s.RawGet(-2);
            return s;
        }

        public static double luabatch_getnum_kref(IntPtr L, int keyRef) { var s = GetByKeyRef(L, keyRef); double v = s.ToNumber(-1); s.Pop(1); return v; }
        public static bool luabatch_getbool_kref(IntPtr L, int keyRef) { var s = GetByKeyRef(L, keyRef); bool v = s.ToBoolean(-1); s.Pop(1); return v; }
        public static string luabatch_getstr_kref(IntPtr L, int keyRef) { var s = GetByKeyRef(L, keyRef); string v = LuaState.ToText(s, -1); s.Pop(1); return v; }

        /*
         * Data table file (TableData/<name>.bytes), little-endian, read with BinaryReader:
         *   str    table name                   (str = u16 byte count, then that many UTF-8 bytes)
         *   i32    row count
         *   per row:
         *     i32  key                          (the row is a table stored at t[key])
         *     u16  field count
         *     per field:
         *       str  field name
         *       u8   type tag: 0 number, 1 string, 2 bool
         *       value: f64 for a number, str for a string, u8 (0 = false) for a bool
         * Fills the table at the top of the stack and returns the table name as a UTF-8 buffer
         * (strLength bytes, valid until the next call), or IntPtr.Zero when the data is malformed.
         */
        public static IntPtr lua_fill_datatable(IntPtr L, byte[] data, int len, out int strLength)
        {
            strLength = 0;
            var s = S(L);
            int table = s.GetTop();
            try
            {
                using (var br = new BinaryReader(new MemoryStream(data, 0, len), Encoding.UTF8))
                {
                    string name = ReadStr(br);
                    int rows = br.ReadInt32();
                    for (int r = 0; r < rows; r++)
                    {
                        int key = br.ReadInt32();
                        int fields = br.ReadUInt16();
                        s.NewTable();
                        for (int f = 0; f < fields; f++)
                        {
                            s.PushString(ReadStr(br));
                            switch (br.ReadByte())
                            {
                                case 0: LuaState.PushNumber(s, br.ReadDouble()); break;
                                case 1: s.PushString(ReadStr(br)); break;
                                case 2: s.PushBoolean(br.ReadByte() != 0); break;
                                default: throw new InvalidDataException("bad type tag");
                            }
                            s.RawSet(-3);
                        }
                        s.RawSetInteger(table, key);
                    }
                    if (tableNameBuffer != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(tableNameBuffer);
                    }
                    tableNameBuffer = Marshal.StringToCoTaskMemUTF8(name);
                    strLength = Encoding.UTF8.GetByteCount(name);
                    return tableNameBuffer;
                }
            }
            catch (Exception e) when (e is EndOfStreamException || e is InvalidDataException || e is ArgumentException)
            {
                s.SetTop(table);
                return IntPtr.Zero;
            }
        }

        static string ReadStr(BinaryReader br)
        {
            int n = br.ReadUInt16();
            byte[] b = br.ReadBytes(n);
            if (b.Length != n)
            {
                throw new EndOfStreamException();
            }
            return Encoding.UTF8.GetString(b);
        }
    }
}
