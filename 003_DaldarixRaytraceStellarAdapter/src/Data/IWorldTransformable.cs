/*
 * Defines a contract for objects placed in world space: a name, world and local matrices, matching
 * sequences of motion transforms, and a settable parent instance.
 */
using Daldarix.Common.Base.Types;
using System.Collections.Generic;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public interface IWorldTransformable
    {
        string Name { get; }

        Matrix34 Position { get; }
        Matrix34 LocalPosition { get; }

        IEnumerable<Matrix34> LocalMotionTransforms { get; }
        IEnumerable<Matrix34> MotionTransforms { get; }

        /// <summary>
        /// Unlike the other members, this one has a setter, so the parent can be assigned from
        /// outside.
        /// </summary>
        StellarVizInstance ParentInstance { get; set; }

        /// <summary>
        /// These notifications take no arguments, so they carry no new values with them.
        /// </summary>
        void WorldTransformChanged();
        void MotionTransformsChanged();

        void IsRootedChanged();

        void AttributesChanged();
    }
}
