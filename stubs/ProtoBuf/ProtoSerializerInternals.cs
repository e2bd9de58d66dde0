// Stand-in for protobuf-net's internal IProtoSerializer and ProtoDecoratorBase (internal in the package), used by src/ProtoBuf/Serializers.
using System;

namespace ProtoBuf.Serializers
{
    /// <summary>
    /// protobuf-net's interface also carries IL-emit members for compiled serializers; this one has
    /// only the runtime members.
    /// </summary>
    internal interface IProtoSerializer
    {
        Type ExpectedType { get; }
        bool RequiresOldValue { get; }
        bool ReturnsValue { get; }
        void Write(object value, ProtoWriter dest);
        object Read(object value, ProtoReader source);
    }

    internal abstract class ProtoDecoratorBase : IProtoSerializer
    {
        protected readonly IProtoSerializer Tail;

        protected ProtoDecoratorBase(IProtoSerializer tail)
        {
            Tail = tail;
        }

        public abstract Type ExpectedType { get; }
        public abstract bool RequiresOldValue { get; }
        public abstract bool ReturnsValue { get; }
        public abstract void Write(object value, ProtoWriter dest);
        public abstract object Read(object value, ProtoReader source);
    }
}
