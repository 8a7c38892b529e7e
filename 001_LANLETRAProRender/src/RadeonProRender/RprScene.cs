/*
 * Wraps a native scene. Camera, background image and environment light are set directly, and null
 * clears them. Lights and shapes are tracked in hash sets, so each is attached or detached
 * natively only when its set actually changes.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using System.Collections.Generic;

namespace LANLETRA.ProRender.RadeonProRender
{
    /// <summary>
    /// RPR scene class
    /// </summary>
    internal class RprScene : RprObject
    {
        public RprScene(RprContext context)
        {
            ContextCreateScene(context.Ptr, out _ptr);
        }

        public void SetCamera(RprCamera camera)
        {
            FireRender.LANLETRA.RenderEngine.Core.Rpr.SceneSetCamera(Ptr, camera != null ? camera.Ptr : System.IntPtr.Zero);
        }

        public void SetBackgroundImage(RprImage backgroundImage)
        {
            SceneSetBackgroundImage(Ptr, backgroundImage != null ? backgroundImage.Ptr : System.IntPtr.Zero);
        }

        public void SetEnvironmentLight(Lights.RprEnvironmentLight environmentLight)
        {
            SceneSetEnvironmentLight(Ptr, environmentLight != null ? environmentLight.Ptr : System.IntPtr.Zero);
        }

        /// <summary>
        /// Attach the light to scene
        /// </summary>
        /// <param name="light">Light</param>
        /// <returns>true in case of success, otherwise false</returns>
        public bool AttachLight(Lights.RprLight light)
        {
            // HashSet.Add returns false for an item already in the set, so a repeated attach makes
            // no native call and returns false.
            if (_lights.Add(light))
            {
                SceneAttachLight(Ptr, light.Ptr);
                return true;
            }

            return false;
        }

        public bool DetachLight(Lights.RprLight light)
        {
            // Only tracked lights are detached natively; detaching a light that was never attached
            // returns false without a native call.
            if (_lights.Remove(light))
            {
                SceneDetachLight(Ptr, light.Ptr);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attach the shape to scene
        /// </summary>
        /// <param name="shape">Shape</param>
        /// <returns>true in case of success, otherwise false</returns>
        public bool AttachShape(RprShapeBase shape)
        {
            // Same rule as AttachLight, using the shape set; DetachShape mirrors DetachLight.
            if (_shapes.Add(shape))
            {
                SceneAttachShape(Ptr, shape.Ptr);
                return true;
            }

            return false;
        }

        public bool DetachShape(RprShapeBase shape)
        {
            if (_shapes.Remove(shape))
            {
                SceneDetachShape(Ptr, shape.Ptr);
                return true;
            }

            return false;
        }

        #region Private Fields

        /// <summary>
        /// These sets hold the wrappers attached through this class, and their Add and Remove
        /// results become the true or false returned by the attach and detach methods.
        /// </summary>
        private readonly HashSet<RprShapeBase> _shapes = new HashSet<RprShapeBase>();
        private readonly HashSet<Lights.RprLight> _lights = new HashSet<Lights.RprLight>();
        #endregion
    }
}
