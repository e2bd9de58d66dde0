/*
 * Extractors that each read a value of one fixed type from a given Lua stack slot and return it as
 * object. Every subclass keeps the CheckType passed to its constructor. Its Extract forwards the
 * state and slot, unchanged, to the matching getAs method on that checker. This lets a caller pick
 * one extractor per expected type and then call Extract the same way for all of them.
 */
using System;

namespace LuaInterface
{
	/// <summary>
	/// Holds only the checker; the subclasses differ only in which getter Extract calls.
	/// </summary>
	abstract class ExtractValueBase
	{
		/// <summary>
		/// Set once by the constructor and used by every Extract call.
		/// </summary>
		public CheckType checker;

		/// <summary>
		/// The result comes back as object, so callers must cast or unbox it to the expected type.
		/// </summary>
		public abstract object Extract(IntPtr luaState, int stackPos);

		public ExtractValueBase(CheckType chk)
		{
			checker = chk;
		}
	}

	/// <summary>
	/// Uses getAsObject instead of a typed getter, for slots whose type is not fixed.
	/// </summary>
	class ExtractObject : ExtractValueBase
	{
		public ExtractObject(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsObject(luaState, stackPos);
		}
	}

	/// <summary>
	/// Signed 8-bit reader; compare ExtractByte, which calls the unsigned getter.
	/// </summary>
	class ExtractSbyte : ExtractValueBase
	{
		public ExtractSbyte(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsSbyte(luaState, stackPos);
		}
	}

	class ExtractByte : ExtractValueBase
	{
		public ExtractByte(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsByte(luaState, stackPos);
		}
	}

	class ExtractShort : ExtractValueBase
	{
		public ExtractShort(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsShort(luaState, stackPos);
		}
	}

	/// <summary>
	/// Unsigned counterpart of ExtractShort.
	/// </summary>
	class ExtractUshort : ExtractValueBase
	{
		public ExtractUshort(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsUshort(luaState, stackPos);
		}
	}

	class ExtractInt : ExtractValueBase
	{
		public ExtractInt(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsInt(luaState, stackPos);
		}
	}

	/// <summary>
	/// Unsigned counterpart of ExtractInt.
	/// </summary>
	class ExtractUint : ExtractValueBase
	{
		public ExtractUint(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsUint(luaState, stackPos);
		}
	}

	class ExtractLong : ExtractValueBase
	{
		public ExtractLong(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsLong(luaState, stackPos);
		}
	}

	/// <summary>
	/// Unsigned counterpart of ExtractLong.
	/// </summary>
	class ExtractUlong : ExtractValueBase
	{
		public ExtractUlong(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsUlong(luaState, stackPos);
		}
	}

	class ExtractDouble : ExtractValueBase
	{
		public ExtractDouble(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsDouble(luaState, stackPos);
		}
	}

	/// <summary>
	/// Calls getAsFloat, not getAsDouble, so the result unboxes as float.
	/// </summary>
	class ExtractFloat : ExtractValueBase
	{
		public ExtractFloat(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsFloat(luaState, stackPos);
		}
	}


	/// <summary>
	/// Forwards to getAsChar.
	/// </summary>
	class ExtractChar : ExtractValueBase
	{
		public ExtractChar(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsChar(luaState, stackPos);
		}
	}

	/// <summary>
	/// Forwards to getAsDecimal, separate from the double and float readers.
	/// </summary>
	class ExtractDecimal : ExtractValueBase
	{
		public ExtractDecimal(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsDecimal(luaState, stackPos);
		}
	}

	class ExtractBoolean : ExtractValueBase
	{
		public ExtractBoolean(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsBoolean(luaState, stackPos);
		}

	}

	/// <summary>
	/// Forwards to getAsString.
	/// </summary>
	class ExtractString : ExtractValueBase
	{
		public ExtractString(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsString(luaState, stackPos);
		}
	}

	/// <summary>
	/// Forwards to getAsFunction; the result is whatever that getter returns, as object.
	/// </summary>
	class ExtractFunction : ExtractValueBase
	{
		public ExtractFunction(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsFunction(luaState, stackPos);
		}

	}

	/// <summary>
	/// Forwards to getAsTable.
	/// </summary>
	class ExtractTable : ExtractValueBase
	{
		public ExtractTable(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsTable(luaState, stackPos);
		}
	}

	class ExtractUserdata : ExtractValueBase
	{
		public ExtractUserdata(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsUserdata(luaState, stackPos);
		}
	}

	/// <summary>
	/// Calls getAsBytes, which differs from getAsByte in ExtractByte by one letter; choose between
	/// the two with care.
	/// </summary>
	class ExtractBytes : ExtractValueBase
	{
		public ExtractBytes(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsBytes(luaState, stackPos);
		}
	}

	/// <summary>
	/// Forwards to getAsNetObject, a separate reader from ExtractObject's getAsObject.
	/// </summary>
	class ExtractNetObject : ExtractValueBase
	{
		public ExtractNetObject(CheckType chk) : base(chk) { }

		public override object Extract(IntPtr luaState, int stackPos)
		{
			return checker.getAsNetObject(luaState, stackPos);
		}
	}
}
