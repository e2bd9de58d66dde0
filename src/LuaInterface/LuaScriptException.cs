/*
 * Reports an error raised while running a Lua script, keeping the source text given with it and a
 * flag for errors that wrap a .NET exception.
 */
using System;

namespace LuaInterface
{
    /*
    * Exception thrown from an error in a Lua script
    */
    public class LuaScriptException : LuaException
    {
        private bool isNet;
        private readonly string source;

        public LuaScriptException(string message, string source) : base(message)
        {
            this.source = source;
        }

        /// <summary>
        /// Takes the message from the wrapped exception and sets IsNetException.
        /// </summary>
        public LuaScriptException(Exception innerException, string source) : base(innerException.Message, innerException)
        {
            this.source = source;
            IsNetException = true;
        }

        public bool IsNetException
        {
            get { return isNet; }
            set { isNet = value; }
        }

        public override string Source
        {
            get { return source; }
        }

        public override string ToString()
        {
            // Source is placed directly before Message with no separator between them.
            return GetType().FullName + ": " + source + Message;
        }
    }
}
