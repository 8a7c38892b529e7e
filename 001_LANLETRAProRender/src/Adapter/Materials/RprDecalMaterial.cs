/*
 * Builds a decal material whose color and opacity textures are sampled through one shared UV node.
 * The constructor wires both textures, and a mask that is true only inside the unit UV square, to
 * that node. Update fills the Uber inputs, either copied from a hooked material or taken from the
 * decal color, and then sets the opacity expression. UpdateProjection rebuilds only its own node
 * set and rewires the UV node. Final opacity is the minimum of the mask, the texture-derived
 * opacity and the cutout value.
 */
using System;
using System.Collections.Generic;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using Matrix4x4 = System.Numerics.Matrix4x4;
using Vector3 = System.Numerics.Vector3;
using LANLETRA.ProRender.Adapter.Viz;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Raytrace;
using String = System.String;


namespace LANLETRA.ProRender.Adapter.Materials
{

    internal class RprDecalMaterial : RprMaterialBasedOnUber
    {
       
        /// <summary>
        /// These are the last inputs given to UpdateProjection and are used only to skip a rebuild
        /// when nothing changed. The stored UV transform is the caller's value, not the adjusted
        /// one built from it.
        /// </summary>
        private Matrix4x4 _uvTransform;
        private Matrix4x4 _projectionTransform;
        private float _boundsMaxY;
        private MaterialNodeUvtype _uvType = MaterialNodeUvtype.PROJECT;
        private readonly RprImageTextureNode _color;
        /// <summary>
        /// This is the final opacity node: the minimum of the in-bounds UV mask and the opacity
        /// expression set by Update.
        /// </summary>
        public RprArithmeticNode Opacity { get; }
        private readonly RprInputLookupNode _uvSource;
        private readonly RprUvProceduralNode _uvProcedural;
        /// <summary>
        /// Multiplies 1 by its UV input. UpdateProjection swaps that input, so every node that
        /// reads it follows the new projection without being rebuilt.
        /// </summary>
        private readonly RprArithmeticNode _uvScale;
        public bool HasHookedMaterial { get; private set; }
      
        private readonly RprImageTextureNode _opacityTexture;
        /// <summary>
        /// These nodes live as long as the material. The projection set is cleared and rebuilt on
        /// each changed projection, and both sets are disposed together.
        /// </summary>
        private readonly RprMaterialChildrenNodes _longLiveChildrenNodes;
        private readonly RprMaterialChildrenNodes _projectionChildrenNodes;

        public RprDecalMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {

           
            _longLiveChildrenNodes = new RprMaterialChildrenNodes(context);
            _projectionChildrenNodes = new RprMaterialChildrenNodes(context);
            _color = _longLiveChildrenNodes.ImageTexture(null);
            Opacity = _longLiveChildrenNodes.Min(0.0f, 0.0f);
            _opacityTexture = _longLiveChildrenNodes.ImageTexture(null);
            _uvSource = _longLiveChildrenNodes.InputLookup(MaterialNodeLookup.UV);
            _uvProcedural = _longLiveChildrenNodes.UvProcedural(_uvType);
            _uvScale = _longLiveChildrenNodes.Mul(1f, _uvSource);
            _color.SetUv(_uvScale);
            _opacityTexture.SetUv(_uvScale);
            
            var u = _longLiveChildrenNodes.SelectX(_uvScale);
            var v = _longLiveChildrenNodes.SelectY(_uvScale);
            // Yields 1 only when both u and v lie in [0, 1], so the decal shows inside one tile
            // only; u = 1.2 gives 0 and so zero opacity.
            Opacity.SetColor0(_longLiveChildrenNodes.And(_longLiveChildrenNodes.And(_longLiveChildrenNodes.GreaterOrEqual(u, 0.0f), _longLiveChildrenNodes.LowerOrEqual(u, 1.0f)), 
                                                                                                     _longLiveChildrenNodes.And(_longLiveChildrenNodes.GreaterOrEqual(v, 0.0f), _longLiveChildrenNodes.LowerOrEqual(v, 1.0f))));
          
        }

        public override void Update(VizMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
           
            ClearComponents();
            // The long-lived texture nodes are not reset here, so an image set by an earlier
            // update stays when no new texture arrives.
            HasHookedMaterial = false;
            
            RprValue opacity = null;
            // The hooked path is taken only when the attribute names a material the transaction
            // knows and that material's node is an Uber node; otherwise the decal color becomes
            // the diffuse input.
            if (vizMaterial.AttributeSet.TryGetValue("hooked_material", out string materialName) && TransactionState.TryGetMaterial(materialName, out var ignore, out var material) &&
                material.MaterialNode is RprUberV2Node uberMaterial)
            {
                HasHookedMaterial = true;
                foreach (var pair in uberMaterial.Inputs)
                {
                    // A constant diffuse color is tinted by the decal texture. Every other input
                    // is cloned into this material's nodes, with the decal UV node passed along.
                    if (MaterialInput.UBER_DIFFUSE_COLOR == pair.Key && pair.Value is RprFloatValue value)
                        Uber.SetInput(pair.Key, Uber.ChildrenNodes.Mul(_color, value));
                    else
                        Uber.SetInput(pair.Key, pair.Value.Clone(Uber.ChildrenNodes, _uvScale));
                }

                // This reads the copied transparency input, so it has to come before the next
                // statement sets transparency to 0.
                if ((ignore.Object.Textures?.ContainsKey(TextureChannel.Opacity) ?? false) || (ignore.Object.GenericTextures?.ContainsKey("cutoutOpacity") ?? false)) 
                    opacity = Uber.ChildrenNodes.Sub(1f, Uber.Inputs[MaterialInput.UBER_TRANSPARENCY]);

                Uber.SetTransparency(0);
            }
            else
            {
                Uber.SetDiffuseColor(_color);
                Uber.SetDiffuseWeight(1);
            }

            if (TryGetTexture(textures, TextureChannel.Diffuse.ToString(), 2.2f, out var image, out var _)) 
                _color.SetData(image);

            bool transparencyFromAlpha = false;
            // The opacity image is fetched at gamma 1.0 rather than the 2.2 used for diffuse. Its
            // operations decide whether transparency comes from the color alpha instead.
            if (TryGetTexture(textures, TextureChannel.Opacity.ToString(), 1.0f, out image, out var opacityTextureData)) 
            {
                transparencyFromAlpha = ((TextureOperations)opacityTextureData.Operations).EnableTransparencyFromAlpha;
                _opacityTexture.SetData(image);
            }
            
            RprValue transparencyExp;
            // Color alpha is used only when requested and no hooked opacity exists. Otherwise the
            // brightest RGB channel of the hooked or texture opacity counts, so (0.2, 0.7, 0.4)
            // gives 0.7.
            if (transparencyFromAlpha && opacity == null)
            {
                transparencyExp = Uber.ChildrenNodes.SelectW(_color);
            }
            else
            {
                var opacityValue = opacity ?? _opacityTexture;
                transparencyExp = Uber.ChildrenNodes.Max(Uber.ChildrenNodes.SelectX(opacityValue), Uber.ChildrenNodes.Max(Uber.ChildrenNodes.SelectY(opacityValue), Uber.ChildrenNodes.SelectZ(opacityValue)));
                
            }

            // CutoutOpacity caps the result, so 0.7 with a cutout of 0.5 gives 0.5 before the UV
            // mask applies.
            Opacity.SetColor1(Uber.ChildrenNodes.Min(transparencyExp, vizMaterial.CutoutOpacity));
        }

        /// <summary>
        /// Returns false and changes no nodes when every input matches the stored one. A null UV
        /// type never equals the stored enum, so a null UV type always rebuilds.
        /// </summary>
        public bool UpdateProjection(MaterialNodeUvtype? uvType, Matrix4x4 uvTransform, Matrix4x4 projectionTransform, float boundsMaxY)
        {
            bool changed = _uvType != uvType || _uvTransform != uvTransform || _projectionTransform != projectionTransform || _boundsMaxY != boundsMaxY;
            if (!changed) return false;


            _projectionChildrenNodes.Clear();

            _uvTransform = uvTransform;
            _projectionTransform = projectionTransform;
            _boundsMaxY = boundsMaxY;

            // Without a UV type the raw UV lookup is transformed directly; with one, the
            // procedural node's output is used.
            RprValue uvZ = _uvSource;
            if (uvType != null)
            {
                _uvType = uvType.Value;
                Vector3 origin = Vector3.Transform(Vector3.Zero, projectionTransform);
                Vector3 xAxis = Vector3.TransformNormal(Vector3.UnitX, projectionTransform);
                Vector3 yAxis = Vector3.TransformNormal(Vector3.UnitY, projectionTransform);
                Vector3 zAxis = Vector3.TransformNormal(Vector3.UnitZ, projectionTransform);
                float yScale = 1;


                RprUVTextureTransforms transforms = new RprUVTextureTransforms();

                switch (_uvType)
                {
                    case MaterialNodeUvtype.CYLINDICAL:
                        // Each axis becomes its direction divided by its length, so an axis of
                        // length 2 ends up with length 0.5. The spherical case below also halves
                        // these axes.
                        zAxis = Vector3.Normalize(zAxis) / zAxis.Length();
                        xAxis = Vector3.Normalize(xAxis) / xAxis.Length();
                        var scale = 2 * yAxis.Length();
                        Matrix4x4.Invert(MathExtensions.ToSystemNumericsMatrix4x4(((RendererUVTextureTransforms)transforms).CylindricalTransform.ToMatrix44()), out var transformToCylindricalMatrix);
                        // In System.Numerics row-vector order, the leftmost matrix applies first.
                        // y becomes 1 - (y/scale + (scale-1)/(2·scale)), and then the inverse
                        // cylindrical transform and the caller's transform follow. With scale 4, y
                        // = 0 maps to 0.625.
                        uvTransform = Matrix4x4.CreateScale(1, 1 / scale, 1) * Matrix4x4.CreateTranslation(0, (scale - 1) / (scale * 2), 0) *
                                      Matrix4x4.CreateScale(1, -1, 1) * Matrix4x4.CreateTranslation(0, 1, 0) * transformToCylindricalMatrix * uvTransform;

                        break;
                    case MaterialNodeUvtype.SPHERICAL:
                        zAxis = Vector3.Normalize(zAxis) / (2 * zAxis.Length());
                        xAxis = Vector3.Normalize(xAxis) / (2 * xAxis.Length());
                        var scaleSph = 2 * yAxis.Length();
                        Matrix4x4.Invert(MathExtensions.ToSystemNumericsMatrix4x4(((RendererUVTextureTransforms)transforms).SphericalTransform.ToMatrix44()), out var transformToSphericalMatrix);
                        uvTransform = Matrix4x4.CreateScale(1, 1 / scaleSph, 1) * Matrix4x4.CreateTranslation(0, (scaleSph - 1) / (2 * scaleSph), 0) *
                                      Matrix4x4.CreateScale(1, -1, 1) * Matrix4x4.CreateTranslation(0, 1, 0) * transformToSphericalMatrix * uvTransform;
                        break;

                    case MaterialNodeUvtype.PLANAR:
                    case MaterialNodeUvtype.PROJECT:
                    default:

                        // This branch replaces the caller's UV transform instead of composing with
                        // it. Only the signs of its basis are kept, and they decide the mirroring.
                        MathExtensions.GetBasis(uvTransform, out var basisX, out var basisY, out var _, out var _);

                        var yAxis1 = Vector3.TransformNormal(Vector3.UnitZ, projectionTransform);
                        zAxis = Vector3.Normalize(Vector3.Cross(xAxis, yAxis1));
                        var xScale = xAxis.Length() * 2;
                        var yScale2 = yAxis1.Length() * 2;
                        xAxis = Vector3.Normalize(xAxis);
                        var xFactor = 1f / xScale;
                        var yFactor = 1f / yScale2;

                        if (basisX.X < 0) xFactor = -xFactor;
                        if (basisY.Y > 0) yFactor = -yFactor;

                        // The offsets center the scaling on 0.5, giving u' = xFactor·(u - 0.5) +
                        // 0.5. With xScale 4, a coordinate of 2.5 maps to 1.0.
                        var x = xFactor * -0.5f + .5f;
                        var y = yFactor * -0.5f + .5f;
                        uvTransform = Matrix4x4.CreateScale(xFactor, yFactor, 1) * Matrix4x4.CreateTranslation(x, y, 0);
                        // Only these projection types pass the bounds as the threshold; the
                        // cylindrical and spherical types keep 1.
                        yScale = boundsMaxY;


                        break;
                }


                _uvProcedural.SetUvType(_uvType);
                _uvProcedural.SetOrigin(origin);
                _uvProcedural.SetXAxis(xAxis);
                _uvProcedural.SetZAxis(zAxis);
                _uvProcedural.SetThreshold(yScale);

                uvZ = _uvProcedural;
            }

            // The two basis rows are dotted with the UV source, and the z1 components are added as
            // offsets. This builds u and v in the projection node set, and _uvScale then reads
            // that pair.
            MathExtensions.GetBasis(uvTransform, out var x0, out var y0, out var _, out var z1);
            var u0 = _projectionChildrenNodes.Add(_projectionChildrenNodes.Dot3(uvZ, x0), z1.X);
            var v0 = _projectionChildrenNodes.Add(_projectionChildrenNodes.Dot3(uvZ, y0), z1.Y);
            uvZ = _projectionChildrenNodes.Combine(u0, v0);

            _uvScale.SetColor0(1);
            _uvScale.SetColor1(uvZ);

           
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _projectionChildrenNodes.Dispose();
                _longLiveChildrenNodes.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
