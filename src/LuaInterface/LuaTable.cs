/*
 * Wraps a Lua table held in the registry by an integer reference, with reads and writes made
 * either through LuaState helpers or directly on the Lua stack. Direct methods push the table with
 * luanet_getref_reg, work relative to the stack top, then restore the top they saved with
 * lua_gettop. The batch API splits this: BeginBatchSet pushes the table once and returns the old
 * top, BatchSet calls write into the table at the stack top, and EndBatchSet restores that top.
 * String keys are cached as registry references in a static dictionary shared by every instance.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace LuaInterface
{
    public class LuaTable : LuaBase
    {
        /// <summary>
        /// Maps a key string to the registry reference that holds it, so each distinct string is
        /// pushed and referenced once and later calls reuse the id; being static, entries are
        /// shared by all tables and kept until Reset.
        /// </summary>
        static Dictionary<string, int> stringRefDict = new Dictionary<string, int>();
        public LuaTable(int reference, LuaState interpreter)
        {
            _Reference = reference;
            _Interpreter = interpreter;
        }

        /// <summary>
        /// Leaves the string on the stack top; the fetch after creating the reference makes a
        /// first-time key end the same way as a cached one.
        /// </summary>
        private static void pushRegistryString(IntPtr L, string keyName)
        {
            int stringRef;
            if (stringRefDict.TryGetValue(keyName, out stringRef))
            {
                LuaDLL.luanet_getref_reg(L, stringRef);
            }
            else
            {
                LuaDLL.lua_pushstring(L, keyName);
                stringRef = LuaDLL.luanet_ref_reg(L);
                stringRefDict.Add(keyName, stringRef);
                LuaDLL.luanet_getref_reg(L, stringRef);
            }
        }

        /// <summary>
        /// Returns the registry id without pushing the string, for the luabatch calls that take a
        /// key reference instead of a key value.
        /// </summary>
        private static int getRegistryStringId(IntPtr L, string keyName)
        {
            int stringRef;
            if (!stringRefDict.TryGetValue(keyName, out stringRef))
            {
                LuaDLL.lua_pushstring(L, keyName);
                stringRef = LuaDLL.luanet_ref_reg(L);
                stringRefDict.Add(keyName, stringRef);
            }
            return stringRef;
        }

        /// <summary>
        /// Only empties the cache; the next use of each string creates a new registry reference.
        /// </summary>
        public static void Reset()
        {
            stringRefDict.Clear();
        }

        /// <summary>
        /// Goes through LuaState getObject/setObject with this table's reference, so the stack is
        /// not handled here.
        /// </summary>
        public object this[string field]
        {
            get
            {
                return _Interpreter.getObject(_Reference, field);
            }
            set
            {
                _Interpreter.setObject(_Reference, field, value);
            }
        }

        public object this[double field]
        {
            get
            {
                return _Interpreter.getObject(_Reference, field);
            }
            set
            {
                _Interpreter.setObject(_Reference, field, value);
            }
        }

        /// <summary>
        /// The returned top is the one before the table was pushed; pass it unchanged to
        /// EndBatchSet, and make every BatchSet call in between while the table is still the top
        /// stack item.
        /// </summary>
        public int BeginBatchSet()
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);
            return oldTop;
        }

        public void EndBatchSet(int oldTop)
        {
            IntPtr L = _Interpreter.L;
            // Drops the table pushed by BeginBatchSet along with anything left above it.
            LuaDLL.lua_settop(L, oldTop);
        }

        /// <summary>
        /// Fills this table from a data table file and returns the table's name, under which
        /// DataTableManager stores it, or null when the data cannot be read. The stack is restored
        /// in both cases.
        /// </summary>
        public string FillTable(byte[] data)
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);
            string tableName = null;
            int strLength;
            // The table was pushed just before so the native fill finds it on the stack; the name
            // comes back as a pointer plus a byte length, and a zero pointer leaves tableName
            // null.
            IntPtr ptr = LuaDLL.lua_fill_datatable(L, data, data.Length, out strLength);
            if (ptr != IntPtr.Zero)
            {
                // Reading with an explicit length takes exactly strLength bytes, so the name needs
                // no terminating zero byte.
                tableName = Marshal.PtrToStringAnsi(ptr, strLength);
            }
            LuaDLL.lua_settop(L, oldTop);
            return tableName;
        }

        public void BatchSet(string field, double value)
        {
            IntPtr L = _Interpreter.L;
            int keyRef = getRegistryStringId(L, field);
            LuaDLL.luabatch_kref_num(L, keyRef, value);
        }

        public void BatchSet(string field, string value)
        {
            IntPtr L = _Interpreter.L;
            int keyRef = getRegistryStringId(L, field);
            LuaDLL.luabatch_kref_str(L, keyRef, value);
        }

        /// <summary>
        /// With isValueFixedSet the value string also goes through the registry cache, so a value
        /// repeated over many rows is referenced once and passed as a reference; otherwise the
        /// string is passed as is.
        /// </summary>
        public void BatchSet(string field, string value, bool isValueFixedSet)
        {
            IntPtr L = _Interpreter.L;
            int keyRef = getRegistryStringId(L, field);

            if (isValueFixedSet)
            {
                int valueRef = getRegistryStringId(L, value);
                LuaDLL.luabatch_kref_ref(L, keyRef, valueRef);
            }
            else
                LuaDLL.luabatch_kref_str(L, keyRef, value);
        }

        public void BatchSet(string field, bool value)
        {
            IntPtr L = _Interpreter.L;
            int keyRef = getRegistryStringId(L, field);
            LuaDLL.luabatch_kref_bool(L, keyRef, value);
        }

        public void BatchSet(string field, GameObject value)
        {
            IntPtr L = _Interpreter.L;
            pushRegistryString(L, field);
            _Interpreter.translator.push(L, value);
            // Key and value sit above the table, so the table is at index -3; lua_rawset pops both
            // and skips metamethods.
            LuaDLL.lua_rawset(L, -3);
        }

        public void BatchSet(string field, byte[] value)
        {
            IntPtr L = _Interpreter.L;
            // This overload pushes the key directly instead of using the cache; lua_pushlstring
            // copies value.Length bytes, so zero bytes inside the array are kept.
            LuaDLL.lua_pushstring(L, field);
            LuaDLL.lua_pushlstring(L, value, value.Length);
            LuaDLL.lua_rawset(L, -3);
        }

        public void BatchSet(byte[] field, byte[] value)
        {
            IntPtr L = _Interpreter.L;
            LuaDLL.lua_pushlstring(L, field, field.Length);
            LuaDLL.lua_pushlstring(L, value, value.Length);
            LuaDLL.lua_rawset(L, -3);
        }

        public void BatchSet(int index, double value)
        {
            IntPtr L = _Interpreter.L;
            LuaDLL.luabatch_ki_num(L, index, value);
        }

        public void BatchSet(int index, string value)
        {
            IntPtr L = _Interpreter.L;
            LuaDLL.luabatch_ki_str(L, index, value);
        }

        public void BatchSet(int index, bool value)
        {
            IntPtr L = _Interpreter.L;
            LuaDLL.luabatch_ki_bool(L, index, value);
        }

        public void BatchSet(int index, GameObject value)
        {
            IntPtr L = _Interpreter.L;
            _Interpreter.translator.push(L, value);
            // With only the value pushed, the table is at -2; rawseti stores it at the given
            // integer index and pops it.
            LuaDLL.lua_rawseti(L, -2, index);
        }

        public void BatchSet(int index, byte[] value)
        {
            IntPtr L = _Interpreter.L;
            LuaDLL.lua_pushlstring(L, value, value.Length);
            LuaDLL.lua_rawseti(L, -2, index);
        }

        /// <summary>
        /// Single-write form of BatchSet: it pushes the table, writes and restores the top itself,
        /// so it needs no Begin/End pair.
        /// </summary>
        public void SetNumber(string field, double value)
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);
            int keyRef = getRegistryStringId(L, field);
            LuaDLL.luabatch_kref_num(L, keyRef, value);
            LuaDLL.lua_settop(L, oldTop);
        }

        public void SetNumber(int index, double value)
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);
            LuaDLL.luabatch_ki_num(L, index, value);
            LuaDLL.lua_settop(L, oldTop);
        }

        public double GetNumber(string field)
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);

            int keyRef = getRegistryStringId(L, field);
            double value = LuaDLL.luabatch_getnum_kref(L, keyRef);
            LuaDLL.lua_settop(L, oldTop);
            return value;
        }

        public double GetNumber(int index)
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);

            // rawgeti bypasses __index metamethods; lua_tonumber yields 0 when the entry is
            // missing or not a number.
            LuaDLL.lua_rawgeti(L, -1, index);
            double value = LuaDLL.lua_tonumber(L, -1);
            LuaDLL.lua_settop(L, oldTop);
            return value;
        }

        public string GetString(string field)
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);

            int keyRef = getRegistryStringId(L, field);
            string value = LuaDLL.luabatch_getstr_kref(L, keyRef);
            LuaDLL.lua_settop(L, oldTop);
            // A null result becomes an empty string, so callers cannot tell a missing field from
            // an empty one.
            return value ?? string.Empty;
        }

        public string GetString(int index)
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);

            LuaDLL.lua_rawgeti(L, -1, index);
            string value = LuaDLL.lua_tostring(L, -1);
            LuaDLL.lua_settop(L, oldTop);
            return value ?? string.Empty;
        }

        public bool GetBool(string field)
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);

            int keyRef = getRegistryStringId(L, field);
            bool value = LuaDLL.luabatch_getbool_kref(L, keyRef);
            LuaDLL.lua_settop(L, oldTop);
            return value;
        }

        public bool Has(string field)
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);
            pushRegistryString(L, field);
            // rawget ignores metatables, and only nil counts as absent, so a field holding false
            // still reports true.
            LuaDLL.lua_rawget(L, -2);
            LuaTypes type = LuaDLL.lua_type(L, -1);
            bool value = type != LuaTypes.LUA_TNIL;
            LuaDLL.lua_settop(L, oldTop);
            return value;
        }

        public object GetAt(int index)
        {
            return _Interpreter.getObject(_Reference, index);
        }

        public int GetLength()
        {
            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);

            // lua_objlen gives the table's border length, the value of # without metamethods, so
            // entries past a nil hole may not be counted.
            int len = LuaDLL.lua_objlen(L, -1);
            LuaDLL.lua_settop(L, oldTop);
            return len;
        }

        public string[] GetStringArray()
        {
            int len = GetLength();
            if (len <= 0) return new string[0];
            string[] res = new string[len];

            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);

            // Lua indices start at 1, so slot i reads t[i+1]: with length 3, res[0], res[1],
            // res[2] hold t[1], t[2], t[3]. Each value is popped at once so the table stays at -1.
            for (int i = 0; i < len; i++)
            {
                LuaDLL.lua_rawgeti(L, -1, i + 1);
                var str = LuaDLL.lua_tostring(L, -1);
                LuaDLL.lua_pop(L, 1);
                // Entries that do not convert to a string end up as empty strings.
                res[i] = str ?? string.Empty;
            }

            LuaDLL.lua_settop(L, oldTop);
            return res;
        }

        public double[] GetNumberArray()
        {
            int len = GetLength();
            if (len <= 0) return new double[0];
            double[] res = new double[len];

            IntPtr L = _Interpreter.L;
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.luanet_getref_reg(L, _Reference);

            for (int i = 0; i < len; i++)
            {
                LuaDLL.lua_rawgeti(L, -1, i + 1);
                var n = LuaDLL.lua_tonumber(L, -1);
                LuaDLL.lua_pop(L, 1);
                res[i] = n;
            }

            LuaDLL.lua_settop(L, oldTop);
            return res;
        }

        public Dictionary<object, object> GetTableDictionary()
        {
            return _Interpreter.GetTableDict(this);
        }

        public ICollection Keys
        {
            get
            {
                return _Interpreter.GetTableKey(this);
            }
        }

        public ICollection Values
        {
            get
            {
                return _Interpreter.GetTableValue(this);
            }
        }

        public int ItemCount
        {
            get
            {
                return _Interpreter.GetTableItemCount(this);
            }
        }

        /// <summary>
        /// Pushes the table then the metatable; lua_setmetatable pops the metatable and the final
        /// pop removes the table, leaving the stack height unchanged.
        /// </summary>
        public void SetMetaTable(LuaTable metaTable)
        {
            push(_Interpreter.L);
            metaTable.push(_Interpreter.L);
            LuaDLL.lua_setmetatable(_Interpreter.L, -2);
            LuaDLL.lua_pop( _Interpreter.L, 1 );
        }

        internal object rawget(string field)
        {
            return _Interpreter.rawGetObject(_Reference, field);
        }

        /// <summary>
        /// A C# callback stored in the table is wrapped in a LuaFunction bound to this interpreter;
        /// any other value is returned as is.
        /// </summary>
        internal object rawgetFunction(string field)
        {
            object val = _Interpreter.rawGetObject(_Reference, field);
            if (val is LuaCSFunction)
                return new LuaFunction((LuaCSFunction)val, _Interpreter);
            else
                return val;
        }

        internal void push(IntPtr luaState)
        {
            LuaDLL.luanet_getref_reg(luaState, _Reference);
        }

        public override string ToString()
        {
            // Gives the fixed word "table", not a listing of the contents.
            return "table";
        }
    }
}
