/*
 * Gives C# access to a Lua userdata value kept in the registry by reference, reading and writing
 * its fields through LuaState.
 */
using System;
using UnityEngine;

namespace LuaInterface
{
    public class LuaUserData : LuaBase
    {
        public LuaUserData(int reference, LuaState interpreter)
        {
            _Reference = reference;
            _Interpreter = interpreter;
        }

        /// <summary>
        /// Both indexers delegate to LuaState getObject/setObject with this value's reference.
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

        internal void push(IntPtr luaState)
        {
            // Pushes the referenced userdata onto the given state's stack; the caller pops it.
            LuaDLL.luanet_getref_reg(luaState, _Reference);
        }

        public override string ToString()
        {
            return "userdata";
        }
    }
}
