/*
 * Wraps an Uber node set up as a flat grey diffuse surface with reflection turned off. Reflection
 * weight and roughness are stored alongside the node, so the getters return the last values passed
 * to the setters.
 */
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;

namespace LANLETRA.ProRender.Adapter.Materials
{
    internal class RprCatchersMaterial : Disposable
    {
        private float _roughness;
        private float _weight;
        private readonly RprUberV2Node _material;

        public RprMaterialNode MaterialNode => _material;
        
        public RprCatchersMaterial(RprContext context)
        {
            _material = new RprUberV2Node(context);
            // Reflection starts at zero weight and zero roughness, which matches the default 0 the
            // getters return before any setter runs.
            _material.SetReflectionIor(50);
            _material.SetReflectionRoughness(0);
            _material.SetReflectionWeight(0);

            _material.SetDiffuseWeight(1);
            _material.SetDiffuseColor(new RprFloatValue(0.3f));
        }

        public void SetReflectionWeight(float weight)
        {
            _weight = weight;
            _material.SetReflectionWeight(weight);
        }

        public float GetReflectionWeight()
        {
            return _weight;
        }

        public void SetReflectionRoughness(float value)
        {
            _roughness = value;
            _material.SetReflectionRoughness(value);
        }
        
        public float GetReflectionRoughness()
        {
            return _roughness;
        }

        /// <summary>
        /// Only a managed dispose releases the Uber node; base cleanup runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _material.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
