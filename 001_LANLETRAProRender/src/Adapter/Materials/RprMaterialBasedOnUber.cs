/*
 * Holds one shared uber node that subclasses fill in, plus optional per-shape copies of it keyed
 * by shape. ClearComponents resets the shared node and every per-shape copy to neutral defaults,
 * while SetNormal writes only into the shared node. GetUniqueMaterialForShape copies the shared
 * node's inputs into a shape's copy each time it is called, so a copy only picks up later changes
 * when it is fetched again. Dispose releases every per-shape node and then the shared one.
 */
using System.Collections.Generic;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// Common code between materials which are build on top of uber nodes
    /// </summary>
    internal abstract class RprMaterialBasedOnUber : RprMaterial
    {
        /// <summary>
        /// The RPR material node.
        /// </summary>
        protected RprUberV2Node Uber { get; }

        /// <inheritdoc />
        public override RprMaterialNode MaterialNode => Uber;
        
        /// <summary>
        /// Per-shape copies of Uber. This material owns each entry, which is disposed by
        /// RemoveUniqueMaterialForShape or by Dispose.
        /// </summary>
        private readonly Dictionary<RprShapeBase, RprUberV2Node> _uberPerShape = new Dictionary<RprShapeBase, RprUberV2Node>();

        /// <summary>
        /// Also serves as the lower bound that subclasses clamp the absorption distance to.
        /// </summary>
        protected const float MinAbsorptionDistance = 0.005f; // A very small number cannot be 0 because it will equate to 0/0=Nan
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RprMaterialBasedOnUber"/> class.
        /// </summary>
        /// <param name="context"> The rpr context. </param>
        /// <param name="transactionState"> The transaction state. </param>
        protected RprMaterialBasedOnUber(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {
            this.Uber = new RprUberV2Node(context);
        }

        /// <summary>
        /// Writes neutral values into every uber input: weights 0, colors black, absorption color
        /// white, IORs 1.5, and PBR or single-sided modes. Inputs guarded by an UberSupport flag
        /// are only touched when the transaction state reports support for them.
        /// </summary>
        private void ClearUberV2Components(RprUberV2Node uber)
        {
            uber.SetDiffuseColor(Color3F.Black);
            if (this.TransactionState.UberSupport.DiffuseRoughness)
            {
                uber.SetDiffuseRoughness(0u);
            }

            uber.SetDiffuseWeight(0f);

            uber.SetReflectionColor(Color3F.Black);
            uber.SetReflectionRoughness(0f);
            uber.SetReflectionAnisotropy(0f);
            uber.SetReflectionAnisotropyRotation(0f);
            uber.SetReflectionMode(UberMaterialMode.PBR);
            uber.SetReflectionIor(1.5f);
            uber.SetReflectionMetalness(0f);
            uber.SetReflectionWeight(0f);

            uber.SetRefractionColor(Color3F.Black);
            uber.SetRefractionRoughness(0f);
            uber.SetRefractionThinSurface(0u);
            uber.SetRefractionIor(1.5f);
            if (this.TransactionState.UberSupport.RefractionCaustics)
            {
                uber.SetRefractionCaustics(0u);
            }

            uber.SetRefractionAbsorptionColor(Color3F.White);
            uber.SetRefractionAbsorptionDistance(MinAbsorptionDistance);
            uber.SetRefractionWeight(0f);
            
            uber.SetCoatingColor(Color3F.Black);
            uber.SetCoatingRoughness(0f);
            uber.SetCoatingMode(UberMaterialMode.PBR);
            uber.SetCoatingIor(1.5f);
            uber.SetCoatingMetalness(0f);

            if (this.TransactionState.UberSupport.CoatingTransmissionColorAndThickness)
            {
                uber.SetCoatingTransmissionColor(Color3F.Black);
                uber.SetCoatingThickness(0f);
            }

            uber.SetCoatingWeight(0f);

            if (this.TransactionState.UberSupport.Sheen)
            {
                uber.SetSheenColor(Color3F.Black);
                uber.SetSheenTint(0f);
                uber.SetSheenWeight(0f);
            }

            uber.SetEmissionColor(Color3F.Black);
            uber.SetEmissionMode(UberMaterialEmissionMode.SINGLESIDED);
            uber.SetEmissionWeight(0f);

            uber.SetTransparency(0f);

            if (this.TransactionState.UberSupport.SSS)
            {
                uber.SetSssScatterColor(Color3F.Black);
                uber.SetSssScatterDistance(0f);
                uber.SetSssScatterDirection(0f);
                uber.SetSssMultiscatter(0u);
                uber.SetSssWeight(0f);
            }

            uber.SetBackscatterColor(Color3F.Black);
            uber.SetBackscatterWeight(0f);

            // Passing RprClearNodeValue detaches any normal map from every normal input.
            SetUberV2Normal(uber, new RprClearNodeValue());
            
            // Child nodes are dropped last, after every input has been reset, which discards
            // helper nodes such as the Sub and Mul results built by the previous update.
            uber.ChildrenNodes.Clear();
        }

        /// <summary>
        /// Applies one normal value to the diffuse, coating and reflection inputs, and to
        /// refraction only when that input is supported.
        /// </summary>
        private void SetUberV2Normal(RprUberV2Node uber, RprValue normal)
        {
            uber.SetDiffuseNormal(normal);
            uber.SetCoatingNormal(normal);
            uber.SetReflectionNormal(normal);

            if (this.TransactionState.UberSupport.RefractionNormal)
            {
                uber.SetRefractionNormal(normal);
            }
        }

        /// <summary>
        /// Clears all the uber components.
        /// </summary>
        protected void ClearComponents()
        {
            // Per-shape copies are cleared together with the shared node, so none of them keeps
            // stale inputs.
            foreach (var uberPerShape in _uberPerShape.Values)
            {
                ClearUberV2Components(uberPerShape);
            }

            ClearUberV2Components(Uber);
        }

        /// <summary>
        /// Sets the normal map 
        /// </summary>
        /// <param name="normal"> The normal map.</param>
        protected void SetNormal(RprValue normal)
        {
           // Only the shared node changes here. A per-shape copy receives the normal the next time
           // GetUniqueMaterialForShape copies the inputs over.
           SetUberV2Normal(Uber, normal);
        }

        /// <summary>
        /// Gets a copy of the UberV2 node
        /// </summary>
        public RprUberV2Node GetUniqueMaterialForShape(RprShapeBase shape)
        {
            // An existing copy is refreshed from Uber before it is returned, so each call yields
            // the current inputs rather than those from when the copy was created.
            if (_uberPerShape.TryGetValue(shape, out var uber))
            {
                Uber.CopyInputsTo(uber);
                return uber;
            }

            // On the first request for a shape, a new node is created and registered, and this
            // material then owns it.
            uber = new RprUberV2Node(Context);
            _uberPerShape.Add(shape, uber);
            Uber.CopyInputsTo(uber);
            return uber;
        }

        /// <summary>
        /// Does nothing for a shape that has no copy.
        /// </summary>
        public void RemoveUniqueMaterialForShape(RprShapeBase shape)
        {
            if (_uberPerShape.TryGetValue(shape, out var uber))
            {
                uber.Dispose();
                _uberPerShape.Remove(shape);
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            foreach (var uberPerShape in _uberPerShape.Values)
            {
                uberPerShape.Dispose();
            }

            this.Uber.Dispose();
        }
    }
}
