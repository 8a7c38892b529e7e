// Stand-in for the Stellar engine binding: what every engine object placed in a scene keeps (its scene,
// its transform and its motion keyframes).
using System;
using System.Collections.Generic;

namespace Daldarix.Raytrace.Stellar
{
    public abstract class StellarSceneObject : IDisposable
    {
        private readonly List<float[]> _keyframes = new List<float[]>();

        protected StellarSceneObject(StellarScene scene)
        {
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// The last transform set, 16 floats row by row; identity until one is set.
        /// </summary>
        public float[] TransformMatrix { get; private set; } = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public float KeyframeTimeStart { get; private set; }
        public float KeyframeTimeEnd { get; private set; }

        public unsafe void Transform(float* matrix)
        {
            TransformMatrix = StellarMatrixStruct.Read(matrix);
        }

        public void SetKeyframeCount(int count)
        {
            _keyframes.Clear();
            for (var i = 0; i < count; i++)
            {
                _keyframes.Add((float[])TransformMatrix.Clone());
            }
        }

        public void SetKeyframeTimeRange(float start, float end)
        {
            KeyframeTimeStart = start;
            KeyframeTimeEnd = end;
        }

        /// <summary>
        /// Sets the transform of one keyframe; the index must be below the keyframe count.
        /// </summary>
        public unsafe void Transform(int keyframe, float* matrix)
        {
            if (keyframe < 0 || keyframe >= _keyframes.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(keyframe), keyframe, "keyframe index beyond the keyframe count");
            }

            _keyframes[keyframe] = StellarMatrixStruct.Read(matrix);
        }

        public virtual void Dispose()
        {
            Disposed = true;
        }
    }
}
