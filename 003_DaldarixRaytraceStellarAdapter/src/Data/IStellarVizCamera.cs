/*
 * Defines a camera contract that is also a scene item, disposable and world-transformable. It
 * exposes the source Camera, its type and attributes, a StellarCamera handle and a motion-blur
 * flag.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System;
using System.Collections.Generic;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public interface IStellarVizCamera : IStellarVizSceneItem, IDisposable, IWorldTransformable
    {
        Camera VizCamera { get; }
        CameraTypes CameraType { get; }
        AttributeSet Attributes { get; }
        void Update(Camera camera);
        /// <summary>
        /// Takes the full option set plus a list of strings, so implementations receive both the
        /// options and the listed changes.
        /// </summary>
        void UpdateOptions(AttributeSet options, List<string> changeList);
        /// <summary>
        /// Takes open and close as two plain floats, and the interface sets no ordering or range on
        /// them.
        /// </summary>
        void SetShutterTime(float open, float close);
        StellarCamera CameraHandle { get; }
        bool MotionBlurEnabled { get; }
    }
}
