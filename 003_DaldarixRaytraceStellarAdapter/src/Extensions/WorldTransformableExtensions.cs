using System.Linq;
using Daldarix.Raytrace.Stellar.Adapter.Data;

namespace Daldarix.Raytrace.Stellar.Adapter.Extensions
{
    public static class WorldTransformableExtensions
    {
        /// <summary>
        /// Whether the item hangs, through its chain of parent instances, under a root group (a group
        /// that no instance attaches). A free-standing instance is not rooted.
        /// </summary>
        public static bool IsRooted(this IWorldTransformable transformable)
        {
            var instance = transformable.ParentInstance;
            while (instance != null)
            {
                if (instance.ParentGroup?.IsRootGroup == true)
                {
                    return true;
                }

                instance = instance.ParentInstance;
            }

            return false;
        }

        /// <summary>
        /// The time the motion keyframes of the instance span: they cover one frame, so 1 with motion
        /// transforms and 0 without.
        /// </summary>
        public static float MotionTransformKeyframeTime(this StellarVizInstance instance)
        {
            return instance.MotionTransforms?.Any() == true ? 1f : 0f;
        }
    }
}
