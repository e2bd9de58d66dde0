/*
 * Serializer for ulong values: Read ignores the existing value and returns the next ulong from the
 * reader as a boxed object, and Write unboxes its argument and writes it. Any value that is not a
 * boxed ulong makes the cast throw.
 */
using System;
using ProtoBuf.Meta;
namespace ProtoBuf.Serializers
{
	internal sealed class UInt64Serializer : IProtoSerializer
	{
		public Type ExpectedType
		{
			get
			{
				return UInt64Serializer.expectedType;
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
		public UInt64Serializer(TypeModel model)
		{
		}
		public object Read(object value, ProtoReader source)
		{
			return source.ReadUInt64();
		}
		public void Write(object value, ProtoWriter dest)
		{
			ProtoWriter.WriteUInt64((ulong)value, dest);
		}
		private static readonly Type expectedType = typeof(ulong);
	}
}
