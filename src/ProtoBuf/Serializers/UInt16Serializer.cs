/*
 * Serializer for ushort values: Read ignores the existing value and returns the next ushort from
 * the reader as a boxed object, and Write unboxes its argument and writes it. Any value that is
 * not a boxed ushort makes the cast throw.
 */
using System;
namespace ProtoBuf.Serializers
{
	internal class UInt16Serializer : IProtoSerializer
	{
		public virtual Type ExpectedType
		{
			get
			{
				return UInt16Serializer.expectedType;
			}
		}
		bool IProtoSerializer.RequiresOldValue
		{
			get
			{
				return false;
			}
		}
		bool IProtoSerializer.ReturnsValue
		{
			get
			{
				return true;
			}
		}
		public UInt16Serializer(ProtoBuf.Meta.TypeModel model)
		{
		}
		public virtual object Read(object value, ProtoReader source)
		{
			return source.ReadUInt16();
		}
		public virtual void Write(object value, ProtoWriter dest)
		{
			ProtoWriter.WriteUInt16((ushort)value, dest);
		}
		private static readonly Type expectedType = typeof(ushort);
	}
}
