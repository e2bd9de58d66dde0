/*
 * Serializer for uint values: Read ignores the existing value and returns the next uint from the
 * reader as a boxed object, and Write unboxes its argument and writes it. Any value that is not a
 * boxed uint makes the cast throw.
 */
using System;
using ProtoBuf.Meta;
namespace ProtoBuf.Serializers
{
	internal sealed class UInt32Serializer : IProtoSerializer
	{
		public Type ExpectedType
		{
			get
			{
				return UInt32Serializer.expectedType;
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
		public UInt32Serializer(TypeModel model)
		{
		}
		public object Read(object value, ProtoReader source)
		{
			return source.ReadUInt32();
		}
		public void Write(object value, ProtoWriter dest)
		{
			ProtoWriter.WriteUInt32((uint)value, dest);
		}
		private static readonly Type expectedType = typeof(uint);
	}
}
