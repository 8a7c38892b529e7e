using LANLETRA.ProRender.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace LANLETRA.ProRender.Adapter.Viz
{
    /// <summary>
    /// A render graph object base record. The class holds the Name and Parent properties, 
    /// which describe the object's name within the graph, and what graph does it belong to. 
    /// The graph can belong to another graph object.
    /// </summary>
    abstract class VizObject
    {
        public string Name { get; }
        public VizGroup Parent { get; set; }
        public bool RootNode { get; set; }
        public InstanceTransform Transform { get; set; } = new InstanceTransform();
        public VizMaterial Material { get; set; }
        public List<VizMaterial> DecalMaterials { get; set; } = new List<VizMaterial>();

        /// <summary>
        /// The instance path to instance map is useful for computing light matrices.
        /// </summary>
        public Dictionary<string, VizInstance> Instances { get; } = new Dictionary<string, VizInstance>();
        public float MaxEdgeLength { get; set; }

        public abstract AttributeSet AttributeSet { get; }

        /// <summary>
        /// A hint for the import that this object should be deleted after all its
        /// instances have been imported.
        /// </summary>
        public bool DeleteAfterInstances { get; set; }
        
        public VizObject(string name) => Name = name;

        /// <summary>
        /// Folds visibility, enabled state, motion and transform down the Parent chain, recursing
        /// once per ancestor.
        /// </summary>
        public void GetVisibilityAndTransformInVizGraph(out bool visible, out bool enabled, out bool hasMotion, out Matrix4x4 transform, out Matrix4x4 motionTransform)
        {
            // A group that has instances takes its values from its instance. Single() throws if
            // there is more than one, so a group may have at most one instance.
            var instance = (this as VizGroup) switch
            {
                VizGroup g when g.Instances.Any() => g.Instances.Values.Single(),
                _ => this
            };

            enabled = !instance.AttributeSet.GetValueOrDefault("disable", false);
            visible = instance.AttributeSet.GetValueOrDefault("visible", true);
            transform = instance.Transform.Transform.ToSystemNumericsMatrix4x4();
            motionTransform = transform;

            // Motion exists only with exactly two SRT samples, and index 1 is then the
            // end-of-shutter transform.
            hasMotion = instance.Transform.SrtCount == 2;
            if (hasMotion)
            {
                motionTransform = instance.Transform.MotionTransforms[1].ToSystemNumericsMatrix4x4();
            }

            // Defaults for an object with no parent: a root node starts visible and enabled, while
            // a detached non-root starts hidden and disabled.
            bool parentEnabled = RootNode, parentVisible = RootNode;
            bool parentHasMotion = false;
            var parentTransform = Matrix4x4.Identity;
            var parentMotionTransform = Matrix4x4.Identity;

            instance.Parent?.GetVisibilityAndTransformInVizGraph(out parentVisible, out parentEnabled, out parentHasMotion,
                out parentTransform, out parentMotionTransform);

            // Hidden or disabled anywhere up the chain hides the object, and motion in any
            // ancestor gives it motion.
            visible &= parentVisible;
            enabled &= parentEnabled;
            hasMotion |= parentHasMotion;
            // Row-vector convention: local multiplied by parent, so a parent translation of
            // (5,0,0) is applied after the child's own transform.
            transform *= parentTransform;
            motionTransform *= parentMotionTransform;
        }
    }
    
    /// <summary>
    /// A render graph object base with an underlying AttributeSet descriptor.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class VizObject<T> : VizObject where T : AttributeSet
    {
        public override AttributeSet AttributeSet => Object;

        public T Object { get; private set; }

        public VizObject(string name, T @object)
            : base(name) => Object = @object;

        /// <summary>
        /// Update the properties of the underlying descriptor.
        /// </summary>
        /// <param name="newObject"></param>
        public virtual void Update(T newObject)
        {
            // Verify the old attributes are there in the new descriptor.
            foreach (var (attributeName, attribute) in Object.Attributes)
            {
                if (!newObject.Attributes.ContainsKey(attributeName))
                {
                    newObject.Attributes.Add(attributeName, attribute);
                }
            }

            Object = newObject;
            // A fresh update cancels any pending delete-after-instances hint.
            DeleteAfterInstances = false;
        }
    }
}
