/*
 * IdManager hands out sequential unsigned ids. RendererInstanceId is a value combining a model id,
 * an instance id and a SceneEntityType, with equality and hashing over all three, and it converts
 * implicitly to ModelEntityId.
 */
using System;
using System.Threading;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public class IdManager
    {
        private uint _lastId = 0;

        public uint GetId()
        {
            // Interlocked.Increment gives concurrent callers distinct ids. The first id after
            // construction or Reset is 1, so 0 is not returned until the counter wraps past
            // uint.MaxValue.
            return Interlocked.Increment(ref _lastId);
        }

        public void Reset()
        {
            // Reset is a plain write, so ids issued before it are handed out again afterwards.
            _lastId = 0;
        }
    }

    /// <summary>
    /// Globally unique id for renderer instances (models, instances and lights).
    /// </summary>
    public struct RendererInstanceId
    {
        public RendererInstanceId(uint modelId, uint instanceId, SceneEntityType type = SceneEntityType.Model)
        {
            Type = type;
            ModelId = modelId;
            InstanceId = instanceId;
        }

        /// <summary>
        /// In the default unchecked context the casts reinterpret negative values, so -1 becomes
        /// 4294967295.
        /// </summary>
        public RendererInstanceId(int modelId, int instanceId, SceneEntityType type = SceneEntityType.Model)
        {
            Type = type;
            ModelId = (uint) modelId;
            InstanceId = (uint) instanceId;
        }

        public SceneEntityType Type { get; init; }

        public uint ModelId { get; init; }

        public uint InstanceId { get; init; }

        public override bool Equals(object obj)
        {
            if (obj is not RendererInstanceId id) return false;
            return this == id;
        }

        public static bool operator ==(RendererInstanceId left, RendererInstanceId right)
        {
            return left.ModelId == right.ModelId && left.InstanceId == right.InstanceId && left.Type == right.Type;
        }

        public static bool operator !=(RendererInstanceId left, RendererInstanceId right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
#pragma warning disable CA1416
            // Uses the same three fields as ==, so equal ids always produce equal hash codes.
            return ModelId.GetHashCode() ^ InstanceId.GetHashCode() ^ Type.GetHashCode();
#pragma warning restore CA1416
        }

        public static implicit operator ModelEntityId(RendererInstanceId rendererInstanceId)
        {
            // Type is dropped, so ids differing only in Type convert to the same ModelEntityId.
            return new(rendererInstanceId.ModelId, rendererInstanceId.InstanceId);
        }
    }
}
