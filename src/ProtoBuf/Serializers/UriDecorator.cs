/*
 * Stores a Uri through an inner serializer as its AbsoluteUri string and builds a new Uri from
 * that string on read. Because AbsoluteUri is used, only absolute URIs can be written.
 */
using System;
using ProtoBuf.Meta;
namespace ProtoBuf.Serializers
{
	internal sealed class UriDecorator : ProtoDecoratorBase
	{
		public override Type ExpectedType
		{
			get
			{
				return UriDecorator.expectedType;
			}
		}
		public override bool RequiresOldValue
		{
			get
			{
				return false;
			}
		}
		public override bool ReturnsValue
		{
			get
			{
				return true;
			}
		}
		public UriDecorator(TypeModel model, IProtoSerializer tail) : base(tail)
		{
		}
		public override void Write(object value, ProtoWriter dest)
		{
			base.Tail.Write(((Uri)value).AbsoluteUri, dest);
		}
		public override object Read(object value, ProtoReader source)
		{
			string text = (string)base.Tail.Read(null, source);
			// An empty string reads back as null rather than as a Uri.
			if (text.Length == 0)
			{
				return null;
			}
			return new Uri(text);
		}
		private static readonly Type expectedType = typeof(Uri);
	}
}
