/*
 * Wraps a scene material for the Stellar raytracer and keeps every item that uses it in step. The
 * static factory picks the subclass from the shader graph declaration, and subclasses supply the
 * per-channel texture mapping and UV transforms. Items that use the material are kept in
 * RegisteredItems, and every Rebuild calls UpdateMaterial on each of them. DistillIfRequired moves
 * those items onto a lazily created distilled PBR material and records them, and
 * RevertDistillIfNeeded points them back. While distillation is active, the distilled material is
 * itself a member of RegisteredItems; CreateMaterial and Modify use that to decide whether to
 * defer a re-distill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using AttributeSet = Daldarix.Common.Interfaces.Raytrace.Data.AttributeSet;
using Color3F = Daldarix.Common.Base.Types.Color3F;
using Color4F = Daldarix.Common.Base.Types.Color4F;
using Material = Daldarix.Common.Interfaces.Raytrace.Data.Material;
using ShaderGraph = Daldarix.Common.Interfaces.Raytrace.Data.ShaderGraph;
using TextureChannel = Daldarix.Common.Interfaces.Raytrace.Data.TextureChannel;
using TextureData = Daldarix.Common.Interfaces.Raytrace.Data.TextureData;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    /// <summary>
    /// Subclasses implement each texture operation twice: once keyed by TextureChannel and once by
    /// a generic parameter name. The Blend variants handle textures whose UV data comes from the
    /// hooked material.
    /// </summary>
    public abstract class StellarVizMaterial : StellarVizSceneItem<StellarMaterial>, IMaterialAssignable
    {
        protected static ILog Logger { get; } = LogManager.GetLogger("Stellar");
        protected static readonly string[] UnsupportedParameters = { "roundcornerradius" };
        protected const string Blend = "blend_";
        /// <summary>
        /// Items currently redirected to the distilled material. RevertDistillIfNeeded uses this
        /// set to point them back, and RegisterSceneItem uses it to skip items already redirected.
        /// </summary>
        private readonly HashSet<IMaterialAssignable> _distillAssignables = new HashSet<IMaterialAssignable>();
        /// <summary>
        /// Created on the first DistillIfRequired and kept after a revert, so a later distill
        /// reuses it and does not build a new one.
        /// </summary>
        private StellarVizDistilledPbrMaterial _distilledMaterial;
        /// <summary>
        /// Set when this material is rebuilt or modified while a distilled material exists but is
        /// inactive. The next DistillIfRequired then refreshes the distilled copy before
        /// reattaching items.
        /// </summary>
        private bool _reDistill;

        protected internal Material Material { get; private set; }
        protected ShaderGraph ShaderGraph { get; set; }
        protected StellarMaterialGraph MaterialGraph { get; set; }
        /// <summary>
        /// Items that must refresh when this material rebuilds. While distilled, it also holds
        /// _distilledMaterial, which marks distillation as active.
        /// </summary>
        protected HashSet<IMaterialAssignable> RegisteredItems { get; } = new HashSet<IMaterialAssignable>();

        protected StellarVizMaterial(string name, StellarVizScene scene, Material material)
            : base(name, scene)
        {
            // ShaderGraph is assigned before Update because Update runs Rebuild, which reaches
            // CreateMaterial and the entry properties that read ShaderGraph.
            ShaderGraph = scene.ShaderGraphs.Get(name);
            Update(material);
        }

        protected abstract void UpdateTextureMapping(TextureChannel channel, TextureData textureData);
        protected abstract void UpdateBlendTextureMapping(TextureChannel channel, TextureData textureData);
        protected abstract void UpdateTextureMapping(string parameter, TextureData textureData);
        protected abstract void UpdateBlendTextureMapping(string parameter, TextureData textureData);
        protected abstract bool ChannelIsValid(TextureChannel channel);
        protected abstract bool BlendChannelIsValid(TextureChannel channel);
        protected abstract bool ChannelIsValid(string parameter);
        protected abstract bool BlendChannelIsValid(string parameter);

        protected abstract void TransformChannel(TextureChannel channel, StellarFloat3 uvX, StellarFloat3 uvY,
            StellarFloat3 uvZ, TextureData textureData = null);

        protected abstract void TransformBlendChannel(TextureChannel channel, StellarFloat3 uvX, StellarFloat3 uvY,
            StellarFloat3 uvZ, TextureData textureData = null);

        protected abstract void TransformChannel(string parameter, StellarFloat3 uvX, StellarFloat3 uvY,
            StellarFloat3 uvZ, TextureData textureData = null);

        protected abstract void TransformBlendChannel(string parameter, StellarFloat3 uvX, StellarFloat3 uvY,
            StellarFloat3 uvZ, TextureData textureData = null);

        protected override void Dispose(bool disposing)
        {
            if (Disposed)
                return;

            // Scene items must be disposed before their scene. Reaching here with the scene
            // already gone is treated as a usage error rather than being ignored.
            if (StellarVizScene.IsDisposed)
                throw new InvalidOperationException("Scene must outlive every Scene item object");

            if (disposing)
            {
                _distilledMaterial?.Dispose();
                _distilledMaterial = null;
                _distillAssignables.Clear();
                RegisteredItems.Clear();
                // Going through the setter also removes this material from the previous hooked
                // material's RegisteredItems.
                HookedMaterial = null;
                Handle.Dispose();
            }

            Disposed = true;
        }

        /// <summary>
        /// The material this one is layered on. The setter keeps the link two-way by unregistering
        /// from the old target and registering with the new one. Assigning the current value
        /// returns early, so the item is not registered twice.
        /// </summary>
        protected internal StellarVizMaterial HookedMaterial
        {
            get => _hookedMaterial;
            set
            {
                if (_hookedMaterial == value)
                    return;

                _hookedMaterial?.UnregisterSceneItem(this);
                _hookedMaterial = value;
                // If the new target is distilled, RegisterSceneItem reassigns this property to the
                // distilled material. A material hooked while distillation is active therefore
                // ends up hooked to the distilled copy.
                _hookedMaterial?.RegisterSceneItem(this);
            }
        }

        /// <summary>
        /// True when a registered decal uses this material or the material data carries a
        /// "decal_material" entry.
        /// </summary>
        protected bool IsDecalMaterial
        {
            get
            {
                return RegisteredItems.OfType<StellarVizDecal>().Any() ||
                       Material?.HasEntry("decal_material") == true;
            }
        }

        /// <summary>
        /// Returns the first diffuse-like attribute the shader graph has, in this priority order:
        /// diffuse, intensityfront, basecolor. Next comes the emissive check, then albedo. For
        /// example, a graph with both "basecolor" and "albedo" yields "basecolor". The result is
        /// null when there is no graph or no match.
        /// </summary>
        protected string DiffuseEntry
        {
            get
            {
                if (ShaderGraph == null)
                    return null;

                if (ShaderGraph.Attributes.ContainsKey("diffuse"))
                    return "diffuse";

                if (ShaderGraph.Attributes.ContainsKey("intensityfront"))
                    return "intensityfront";

                if (ShaderGraph.Attributes.ContainsKey("basecolor"))
                    return "basecolor";

                var userMaterial = Material?.UserMaterial;
                // A decal material takes its emissive classification from the material it is
                // hooked to, not from its own user material.
                if (IsDecalMaterial && HookedMaterial != null)
                {
                    userMaterial = HookedMaterial.Material.UserMaterial;
                }

                var dsPbrMaterial = userMaterial as DsPbrMaterial;
                if (dsPbrMaterial != null && dsPbrMaterial.MaterialSubType == "emissive")
                {
                    return "emissionColor";
                }

                if (ShaderGraph.Attributes.ContainsKey("albedo"))
                    return "albedo";

                return null;
            }
        }

        /// <summary>
        /// Same first-match scheme as DiffuseEntry, tried in order: specular, reflection,
        /// metalcolor, reflectioncolor, specularTint.
        /// </summary>
        protected string SpecularEntry
        {
            get
            {
                if (ShaderGraph == null)
                    return null;

                if (ShaderGraph.Attributes.ContainsKey("specular"))
                    return "specular";

                if (ShaderGraph.Attributes.ContainsKey("reflection"))
                    return "reflection";

                if (ShaderGraph.Attributes.ContainsKey("metalcolor"))
                    return "metalcolor";

                if (ShaderGraph.Attributes.ContainsKey("reflectioncolor"))
                    return "reflectioncolor";

                if (ShaderGraph.Attributes.ContainsKey("specularTint"))
                    return "specularTint";

                return null;
            }
        }

        /// <summary>
        /// These default to an empty string rather than null, so FindTextureLookupShader does not
        /// take its null early return for these channels. Subclasses override them with their
        /// graph's parameter names.
        /// </summary>
        protected virtual string CutoutEntry => "";
        protected virtual string DisplacementEntry => "";
        protected virtual string NormalEntry => "";

        /// <summary>
        /// Chooses the material subclass from the shader graph declaration. A declaration
        /// containing "axf" gives an AxF material. Otherwise, a supported MDL module or a graph
        /// with no source file gives an MDL material. Anything else, including a missing graph,
        /// falls back to PBR. Under photon mapping, AxF and MDL materials are distilled
        /// immediately.
        /// </summary>
        public static StellarVizMaterial CreateMaterial(string name, StellarVizContext context, Material material)
        {
            var shaderGraph = context.Scene.ShaderGraphs.Get(name);
            if (!string.IsNullOrEmpty(shaderGraph?.ShaderGraphDecl))
            {
                if (shaderGraph.ShaderGraphDecl.Contains("axf"))
                {
                    var axFMaterial = new StellarVizAxfMaterial(name, context.Scene, material);
                    if (context.RenderTechnique == StellarRenderTechnique.suPhotonMapping)
                    {
                        axFMaterial.DistillIfRequired();
                    }

                    return axFMaterial;
                }

                // Empty pieces are dropped, so index 1 is the second non-empty segment. For
                // example, "mdl::plastic::main" gives "plastic", which is then checked as
                // "plastic.mdl". A declaration with fewer than two segments makes this index
                // throw.
                var module = shaderGraph.ShaderGraphDecl.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries)[1];
                if (StellarVizContext.SupportedMdlFileNames.Contains($"{module}.mdl") ||
                    string.IsNullOrEmpty(shaderGraph.DeclSourceFile))
                {
                    var mdlMaterial = new StellarVizMdlMaterial(name, context.Scene, material);
                    if (context.RenderTechnique == StellarRenderTechnique.suPhotonMapping)
                    {
                        mdlMaterial.DistillIfRequired();
                    }

                    return mdlMaterial;
                }
            }

            return new StellarVizPbrMaterial(name, context.Scene, material);
        }

        /// <summary>
        /// For AxF, the first shader path containing "&lt;module&gt;.axf" wins. The file is
        /// recorded in ShaderToAxFFilesMap, and it is parsed only once per module name because the
        /// result is cached. Null is returned if no path has the file. For MDL, the module path
        /// becomes a "::" entry name, its material graphs are built, and any textures found are
        /// registered with the context.
        /// </summary>
        public static IMdlModuleInfo CreateMdlModule(StellarVizScene scene, string moduleName, bool isAxf)
        {
            if (isAxf)
            {
                // The leading slash is stripped because Path.Combine would treat a rooted second
                // argument as absolute and discard the search directory.
                moduleName = moduleName.TrimStart('/');
                foreach (var shaderPath in StellarVizContext.ShaderPaths)
                {
                    var searchFile = Path.Combine(shaderPath.TrimEnd('\\'), $"{moduleName}.axf");
                    if (File.Exists(searchFile))
                    {
                        // The file location is always overwritten with the latest match, even when
                        // the parsed module info is already cached.
                        if (StellarVizContext.ShaderToAxFFilesMap.ContainsKey(moduleName))
                        {
                            StellarVizContext.ShaderToAxFFilesMap[moduleName] = searchFile;
                        }
                        else
                        {
                            StellarVizContext.ShaderToAxFFilesMap.Add(moduleName, searchFile);
                        }

                        if (!StellarVizContext.AxFModuleNameToModuleInfo.TryGetValue(moduleName,
                                out var moduleInfo))
                        {
                            moduleInfo = scene.StellarScene.ParseAxF(searchFile, StellarVizAxfMaterial.TextureSlots,
                                StellarVizContext.ShaderPaths);
                            StellarVizContext.AxFModuleNameToModuleInfo.Add(moduleName, moduleInfo);
                        }

                        return moduleInfo;
                    }
                }

                return null;
            }

            // For example, "/lib/metal" becomes "lib::metal".
            var fullEntryName = moduleName.TrimStart('/').Replace("/", "::");
            IMdlModuleInfo mdlModuleInfo = new MdlModuleInfo();
            var textures = new Dictionary<string, StellarTexture>();
            var stellarMaterialGraph = scene.CreateMaterialGraphs(fullEntryName, null, mdlModuleInfo, textures);
            // The returned info comes from MdlEntryToModuleInfo, keyed by the created graph, not
            // from the local instance passed in above.
            mdlModuleInfo = StellarVizContext.MdlEntryToModuleInfo[stellarMaterialGraph];
            foreach (var key in textures.Keys)
            {
                StellarVizContext.Textures.Add(key,
                    new StellarVizTexture(key, key, 0, 0, textures[key]), null);
            }

            return mdlModuleInfo;
        }

        /// <summary>
        /// Only the RGB of the cap colour is used; alpha is dropped. The name gets a "-CapMaterial"
        /// suffix to keep it apart from the source material.
        /// </summary>
        public static StellarVizMaterial CreateSectionCapMaterial(string name, StellarVizScene scene, Color4F color)
        {
            var matteMaterial = new MatteMaterial
            {
                DiffuseColor = new Color3F(color.R, color.G, color.B)
            };
            var material = new Material { UserMaterial = matteMaterial };
            return new StellarVizPbrMaterial($"{name}-CapMaterial", scene, material);
        }

        /// <summary>
        /// UpdateMaterial, Update() and Update(Material) all end in Rebuild. Only Update(Material)
        /// replaces the material data first.
        /// </summary>
        public virtual void UpdateMaterial()
        {
            Rebuild();
        }

        public void Update(Material material)
        {
            Material = material;
            Rebuild();
        }

        public virtual void Update()
        {
            Rebuild();
        }

        /// <summary>
        /// Routes to the virtual Modify, so subclasses apply attribute changes without a full
        /// rebuild.
        /// </summary>
        public void ModifyAttributes(Daldarix.Common.Interfaces.Raytrace.Data.AttributeSet attributeSet)
        {
            Modify(attributeSet);
        }

        /// <summary>
        /// While distillation is active, a new item is redirected straight to the distilled
        /// material. It is recorded in _distillAssignables and not in RegisteredItems, so it does
        /// not get UpdateMaterial calls from this material's Rebuild. Otherwise it joins
        /// RegisteredItems, with duplicates ignored.
        /// </summary>
        public void RegisterSceneItem(IMaterialAssignable item)
        {
            if (_distilledMaterial != null && RegisteredItems.Contains(_distilledMaterial))
            {
                if (_distillAssignables.Contains(item))
                    return;

                if (item is StellarVizShape shape)
                {
                    shape.ShapeMaterial = _distilledMaterial;
                }
                else if (item is StellarVizDecal decal)
                {
                    decal.DecalMaterial = _distilledMaterial;
                }
                else if (item is StellarVizMaterial material)
                {
                    material.HookedMaterial = _distilledMaterial;
                }

                _distillAssignables.Add(item);
                return;
            }

            if (!RegisteredItems.Contains(item))
                RegisteredItems.Add(item);
        }

        /// <summary>
        /// This touches only RegisteredItems. An item recorded in _distillAssignables stays there
        /// and is still pointed back on revert.
        /// </summary>
        public void UnregisterSceneItem(IMaterialAssignable item)
        {
            if (RegisteredItems.Contains(item))
                RegisteredItems.Remove(item);
        }

        /// <summary>
        /// Each row of the 3x3 matrix (A, B, C) becomes one Stellar float3 handed to the subclass
        /// transform. Passing checkValidity as false skips the subclass channel check.
        /// </summary>
        public void UpdateTextureUVMatrix(TextureChannel channel, Matrix33 uvMatrix, bool checkValidity = true,
            TextureData textureData = null)
        {
            if (checkValidity && !ChannelIsValid(channel))
                return;

            var uvX = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.A.X, uvMatrix.A.Y, uvMatrix.A.Z);
            var uvY = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.B.X, uvMatrix.B.Y, uvMatrix.B.Z);
            var uvZ = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.C.X, uvMatrix.C.Y, uvMatrix.C.Z);
            TransformChannel(channel, uvX, uvY, uvZ, textureData);
        }

        public void UpdateBlendTextureUVMatrix(TextureChannel channel, Matrix33 uvMatrix, bool checkValidity = true,
            TextureData textureData = null)
        {
            if (checkValidity && !BlendChannelIsValid(channel))
                return;

            // A given textureData replaces the incoming matrix with the transpose of its own UV
            // matrix. Without one, the incoming matrix is multiplied by the transposed UV matrix
            // of the hooked material's texture on the same channel. That texture must exist and be
            // enabled, because its operations are read unconditionally.
            if (textureData != null)
            {
                uvMatrix = ((TextureOperations) textureData.Operations).UvMatrix.Transpose();
            }
            else
            {
                var operations = (TextureOperations)GetHookedMaterialTextureData(channel).Operations;
                uvMatrix *= operations.UvMatrix.Transpose();
            }

            var uvX = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.A.X, uvMatrix.A.Y, uvMatrix.A.Z);
            var uvY = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.B.X, uvMatrix.B.Y, uvMatrix.B.Z);
            var uvZ = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.C.X, uvMatrix.C.Y, uvMatrix.C.Z);
            TransformBlendChannel(channel, uvX, uvY, uvZ, textureData);
        }

        public void UpdateTextureUVMatrix(string parameter, Matrix33 uvMatrix, bool checkValidity = true,
            TextureData textureData = null)
        {
            if (checkValidity && !ChannelIsValid(parameter))
                return;

            var uvX = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.A.X, uvMatrix.A.Y, uvMatrix.A.Z);
            var uvY = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.B.X, uvMatrix.B.Y, uvMatrix.B.Z);
            var uvZ = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.C.X, uvMatrix.C.Y, uvMatrix.C.Z);
            TransformChannel(parameter, uvX, uvY, uvZ, textureData);
        }

        /// <summary>
        /// Same as the channel overload, but it looks up the hooked material's generic texture by
        /// parameter name.
        /// </summary>
        public void UpdateBlendTextureUVMatrix(string parameter, Matrix33 uvMatrix, bool checkValidity = true,
            TextureData textureData = null)
        {
            if (checkValidity && !BlendChannelIsValid(parameter))
                return;

            if (textureData != null)
            {
                uvMatrix = ((TextureOperations) textureData.Operations).UvMatrix.Transpose();
            }
            else
            {
                var operations = (TextureOperations)GetHookedMaterialTextureData(parameter).Operations;
                uvMatrix *= operations.UvMatrix.Transpose();
            }

            var uvX = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.A.X, uvMatrix.A.Y, uvMatrix.A.Z);
            var uvY = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.B.X, uvMatrix.B.Y, uvMatrix.B.Z);
            var uvZ = StellarVizScene.StellarScene.CreateFloat3(uvMatrix.C.X, uvMatrix.C.Y, uvMatrix.C.Z);
            TransformBlendChannel(parameter, uvX, uvY, uvZ, textureData);
        }

        /// <summary>
        /// Uses the same module test as CreateMaterial, plus the AxF case. ShaderGraph must be set
        /// and its declaration must have at least two segments. The distilled copy is built once;
        /// after that it is refreshed only when _reDistill was flagged. Finally, adding it to
        /// RegisteredItems marks distillation as active.
        /// </summary>
        public void DistillIfRequired()
        {
            var module = ShaderGraph.ShaderGraphDecl.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries)[1];
            if (StellarVizContext.SupportedMdlFileNames.Contains($"{module}.mdl") ||
                string.IsNullOrEmpty(ShaderGraph.DeclSourceFile) || ShaderGraph.ShaderGraphDecl.Contains("axf"))
            {
                if (_distilledMaterial == null)
                {
                    _distilledMaterial = new StellarVizDistilledPbrMaterial(Name, StellarVizScene, Material);
                }
                else if (_reDistill)
                {
                    _reDistill = false;
                    _distilledMaterial.UpdateMaterial();
                }

                // This loop runs over a snapshot because assigning HookedMaterial on a material
                // item calls UnregisterSceneItem on this material. That call would change
                // RegisteredItems during enumeration.
                foreach (var item in RegisteredItems.ToHashSet())
                {
                    if (item is StellarVizShape shape)
                    {
                        shape.ShapeMaterial = _distilledMaterial;
                    }
                    else if (item is StellarVizDecal decal)
                    {
                        decal.DecalMaterial = _distilledMaterial;
                    }
                    else if (item is StellarVizMaterial material)
                    {
                        material.HookedMaterial = _distilledMaterial;
                    }

                    item.UpdateMaterial();
                    _distillAssignables.Add(item);
                }

                RegisteredItems.Add(_distilledMaterial);
            }
        }

        /// <summary>
        /// Works even if nothing was distilled: the set is empty and removing a null distilled
        /// material finds nothing. The distilled material itself is kept for reuse.
        /// </summary>
        public void RevertDistillIfNeeded()
        {
            // This must happen before the loop. Reassigning HookedMaterial calls RegisterSceneItem
            // on this material, which would send the item straight back to the distilled material
            // and add to _distillAssignables while it is being enumerated.
            RegisteredItems.Remove(_distilledMaterial);
            foreach (var item in _distillAssignables)
            {
                if (item is StellarVizShape shape)
                {
                    shape.ShapeMaterial = this;
                }
                else if (item is StellarVizDecal decal)
                {
                    decal.DecalMaterial = this;
                }
                else if (item is StellarVizMaterial material)
                {
                    material.HookedMaterial = this;
                }

                item.UpdateMaterial();
            }

            _distillAssignables.Clear();
        }

        /// <summary>
        /// The base only handles the distill bookkeeping; subclasses build the actual material
        /// graph. Refreshing is deferred only when a distilled copy exists but is inactive, so the
        /// next DistillIfRequired picks up the change.
        /// </summary>
        protected virtual void CreateMaterial()
        {
            if (_distilledMaterial != null && !RegisteredItems.Contains(_distilledMaterial))
            {
                _reDistill = true;
            }
        }

        protected virtual void Modify(AttributeSet attributes)
        {
            if (_distilledMaterial != null && !RegisteredItems.Contains(_distilledMaterial))
            {
                _reDistill = true;
            }
        }

        private StellarVizMaterial _hookedMaterial;

        /// <summary>
        /// The hook is re-resolved by name on every rebuild, so the "hooked_material" entry decides
        /// the link. An entry that resolves to a non-material yields null through the as-cast and
        /// unhooks this material. Hooking happens before CreateMaterial so that DiffuseEntry and
        /// the texture lookups see the current hooked material.
        /// </summary>
        private void Rebuild()
        {
            HookedMaterial = StellarVizScene.GetSceneItemByName(Material?.GetString("hooked_material")) as
                StellarVizMaterial;
            CreateMaterial();
            foreach (var item in RegisteredItems)
            {
                item.UpdateMaterial();
            }
        }

        /// <summary>
        /// Returns texture data only when its operations are TextureOperations with texturing
        /// enabled. A missing dictionary, a missing entry or disabled texturing all give null.
        /// </summary>
        protected virtual TextureData GetTextureData(TextureChannel channel)
        {
            TextureData textureData = null;
            Material?.Textures?.TryGetValue(channel, out textureData);
            if ((textureData?.Operations as TextureOperations)?.EnableTexturing == true)
                return textureData;

            return null;
        }

        protected virtual TextureData GetHookedMaterialTextureData(TextureChannel channel)
        {
            // With no hooked material, an empty dictionary stands in, so the lookup simply misses
            // and returns null.
            var textures = HookedMaterial?.Material?.Textures ?? new Dictionary<TextureChannel, TextureData>();
            textures.TryGetValue(channel, out var textureData);
            if ((textureData?.Operations as TextureOperations)?.EnableTexturing == true)
                return textureData;

            return null;
        }

        protected virtual TextureData GetTextureData(string parameter)
        {
            TextureData textureData = null;
            Material?.GenericTextures?.TryGetValue(parameter, out textureData);
            if ((textureData?.Operations as TextureOperations)?.EnableTexturing == true)
                return textureData;

            return null;
        }

        protected virtual TextureData GetHookedMaterialTextureData(string parameter)
        {
            var textures = HookedMaterial?.Material?.GenericTextures ?? new Dictionary<string, TextureData>();
            textures.TryGetValue(parameter, out var textureData);
            if ((textureData?.Operations as TextureOperations)?.EnableTexturing == true)
                return textureData;

            return null;
        }

        /// <summary>
        /// True only for a present and enabled texture, per GetTextureData.
        /// </summary>
        protected bool ContainsTexture(TextureChannel channel)
        {
            return GetTextureData(channel) != null;
        }

        protected bool ContainsHookedMaterialTexture(TextureChannel channel)
        {
            return GetHookedMaterialTextureData(channel) != null;
        }

        protected bool ContainsTexture(string parameter)
        {
            return GetTextureData(parameter) != null;
        }

        protected bool ContainsHookedMaterialTexture(string parameter)
        {
            return GetHookedMaterialTextureData(parameter) != null;
        }

        /// <summary>
        /// Finds the shader connected to the material's parameter for this channel. Normally it
        /// then follows that node's "s" input one more hop. A plain normal map, or a parameter
        /// named "displacement", returns the directly connected node instead. For example, Diffuse
        /// with DiffuseEntry "basecolor" returns the "s" input of the node on "basecolor".
        /// Unsupported channels throw.
        /// </summary>
        protected StellarVizShader FindTextureLookupShader(TextureChannel channel, TextureData textureData)
        {
            var shader = StellarVizScene.Shaders.Get(Name);
            string linkedToParameter;
            var disableS = channel != TextureChannel.Normal || textureData.IsDisplacement;
            switch (channel)
            {
                case TextureChannel.Cutout:
                    linkedToParameter = CutoutEntry;
                    break;
                case TextureChannel.Diffuse:
                    linkedToParameter = DiffuseEntry;
                    break;
                case TextureChannel.Reflective:
                    linkedToParameter = SpecularEntry;
                    break;
                case TextureChannel.Normal:
                    linkedToParameter = textureData.IsDisplacement ? DisplacementEntry : NormalEntry;
                    break;
                case TextureChannel.Roughness:
                    linkedToParameter = "roughness";
                    break;
                case TextureChannel.Metallic:
                    linkedToParameter = "metallic";
                    break;
                case TextureChannel.Rotation:
                    linkedToParameter = "anisotropy_rotation";
                    break;
                default:
                    throw new NotImplementedException("Implement it");
            }

            if (linkedToParameter == "displacement")
            {
                disableS = false;
            }

            // A channel whose entry property found no matching attribute has nothing to look up.
            if (linkedToParameter == null)
                return null;

            var textureNode = shader.GetConnectedShader(linkedToParameter);
            return disableS ? textureNode?.GetConnectedShader("s") : textureNode;
        }

        /// <summary>
        /// Names that contain the normal entry, "clearcoatNormal" or "displacement" return the
        /// directly connected node. Every other name follows one more hop through the "s" input.
        /// </summary>
        protected StellarVizShader FindTextureLookupShader(string linkedToParameter)
        {
            var shader = StellarVizScene.Shaders.Get(Name);
            bool disableS = !linkedToParameter.Contains(NormalEntry) && !linkedToParameter.Contains("clearcoatNormal") &&
                            !linkedToParameter.Contains("displacement");
            var textureNode = shader.GetConnectedShader(linkedToParameter);
            return disableS ? textureNode?.GetConnectedShader("s") : textureNode;
        }
    }
}
