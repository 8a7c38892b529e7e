/*
 * Wraps one native shape built from a mesh and keeps it in step with the scene: visibility, fade,
 * material, decals, transforms, motion keyframes, rounded edges and section caps are pushed to the
 * handle as they change. Most state comes from the parent instance's data through
 * AttributesChanged, which picks the material and sets the decal list and projector flag. Attached
 * decals live in an observable collection whose change handler adds or removes them on the handle
 * and wires their events; reordering is done by flushing and re-adding in priority order. Swapping
 * the mesh in Modify recreates the handle and replays each setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizShape : StellarVizSceneItemTransformable<StellarShape>, IMaterialAssignable
    {
        public StellarVizMesh StellarVizMesh { get; private set; }
        public bool IsDecalProjector { get; private set; } = false;
        public StellarVizShader ProjectorShader { get; private set; }
        public StellarVizMaterial CapMaterial { get; private set; }

        /// <summary>
        /// Every add or remove here is mirrored on the native handle by DecalsCollectionChanged, so
        /// decals are changed only through this collection.
        /// </summary>
        private readonly ObservableCollection<StellarVizInstance> _attachedDecals;

        private StellarVizMaterial _shapeMaterial;

        /// <summary>
        /// Cached so the setters skip redundant native calls and Modify can replay both flags on a
        /// new handle.
        /// </summary>
        private bool _faded;
        private bool _visible = true;

        public StellarVizShape(string name, StellarVizScene scene, StellarVizMesh mesh)
            : base(name, scene)
        {
            StellarVizMesh = mesh;
            _attachedDecals = new ObservableCollection<StellarVizInstance>();
            _attachedDecals.CollectionChanged += DecalsCollectionChanged;

            // Creates the native handle at once, so Handle is set from construction on.
            SendData();
        }

        protected override void Dispose(bool disposing)
        {
            if (Disposed)
                return;

            // Checked before any teardown, so a late dispose throws instead of calling into
            // handles of a disposed scene.
            if (StellarVizScene.IsDisposed)
                throw new InvalidOperationException("Scene must outlive every Scene item object");

            if (disposing)
            {
                // Removing through a copy lets the change handler detach each decal from the
                // handle and unhook its event without altering the collection being enumerated.
                foreach (var decal in _attachedDecals.ToList())
                {
                    _attachedDecals.Remove(decal);
                }

                CapMaterial?.Dispose();
                // Going through the property unregisters this shape from its material.
                ShapeMaterial = null;
                Handle.Dispose();
                    
                // Unhooked only after the decals above have passed through the handler.
                _attachedDecals.CollectionChanged -= DecalsCollectionChanged;
            }

            Disposed = true;
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;

                _visible = value;
                Handle.SetVisibilty(_visible);
            }
        }

        public StellarVizMaterial ShapeMaterial
        {
            get { return _shapeMaterial; }
            set
            {
                // Same material is a no-op; otherwise the old one drops this shape and the new one
                // registers it before going to the handle. Setting null does not change the
                // handle's material.
                if (_shapeMaterial == value)
                    return;

                if (_shapeMaterial != null)
                    _shapeMaterial.UnregisterSceneItem(this);

                _shapeMaterial = value;

                if (_shapeMaterial != null)
                {
                    _shapeMaterial.RegisterSceneItem(this);
                    Handle.SetMaterial(_shapeMaterial.Handle);
                }
            }
        }

        public bool Faded
        {
            get { return _faded; }
            set
            {
                if (_faded == value)
                    return;

                _faded = value;
                Handle.SetFaded(_faded);
            }
        }

        private void SendData()
        {
            // A handle is created only when none exists; Modify nulls it first to force a new one.
            // The mesh's max edge length is sent either way.
            if (Handle == null)
            {
                Handle = StellarVizScene.StellarScene.CreateShapeWithMesh(StellarVizMesh.Handle);
            }

            Handle.SetMaxEdgeLength(StellarVizMesh.MaxEdgeLength);
        }

        private void DecalsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<StellarVizInstance>())
                {
                    // Added decals take this shape's parent instance; removed ones have theirs
                    // cleared below.
                    item.ParentInstance = ParentInstance;

                    // The collection holds instances; the decal scene item with the same name is
                    // looked up, and the cast requires it to be a StellarVizDecal.
                    var decal = (StellarVizDecal)StellarVizScene.GetSceneItemByName(item.Name);
                    Handle.AddDecal(decal.Handle);
                    // Any data change on an attached decal re-checks the order in
                    // DecalDataChanged.
                    decal.DecalDataChanged += DecalDataChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<StellarVizInstance>())
                {
                    item.ParentInstance = null;

                    var decal = (StellarVizDecal)StellarVizScene.GetSceneItemByName(item.Name);
                    Handle.RemoveDecal(decal.Handle);
                    decal.DecalDataChanged -= DecalDataChanged;
                }
            }
        }

        private void DecalDataChanged(object sender, EventArgs e)
        {
            // Sorts by decal priority; OrderBy is stable, so equal priorities keep their order.
            // Example: attached [A(2), B(1)] sorts to [B, A]; the sequences differ, so all are
            // flushed and re-added B then A, each add reaching the handle through the handler.
            var sortedAttachedDecals = _attachedDecals.OrderBy(
                    decal => ((StellarVizDecal)StellarVizScene.GetSceneItemByName(decal.Name)).DecalData.Priority)
                .ToList();

            // When the order already matches, nothing is detached or reattached.
            if (!_attachedDecals.SequenceEqual(sortedAttachedDecals))
            {
                FlushDecals();

                // Now add items sequentially in the proper order.
                foreach (var item in sortedAttachedDecals)
                {
                    _attachedDecals.Add(item);
                }
            }
        }

        private void FlushDecals()
        {
            // Copy first; each Remove fires the handler, which detaches the decal from the handle.
            foreach (var item in _attachedDecals.ToList())
            {
                _attachedDecals.Remove(item);
            }
        }

        public void Modify(StellarVizMesh mesh)
        {
            // The edge length is compared with a float tolerance and updated even when the mesh
            // object is unchanged.
            if (Math.Abs(Handle.GetMaxEdgeLength() - mesh.MaxEdgeLength) > float.Epsilon)
            {
                Handle.SetMaxEdgeLength(mesh.MaxEdgeLength);
            }

            if (StellarVizMesh == mesh)
                return;

            // A new mesh needs a new native shape: decals and material are dropped, the handle
            // recreated, and visibility, fade, transform, motion keyframes and attributes sent
            // again, which also reattaches material and decals.
            FlushDecals();
            ShapeMaterial = null;
            Handle.Dispose();
            Handle = null;
            StellarVizMesh = mesh;
            SendData();
            Handle.SetVisibilty(_visible);
            Handle.SetFaded(_faded);
            WorldTransformChanged();
            MotionTransformsChanged();
            AttributesChanged();
        }

        /// <summary>
        /// Builds the matrix for procedural UVs from the projector shader's "transform" and the
        /// shader linked on its "coordinate" parameter; with no such link nothing is sent. The
        /// shader must be non-null, since its FunctionData is read at once.
        /// </summary>
        public unsafe void AssignProjectorShader(StellarVizShader shader)
        {
            ProjectorShader = shader;
            var transform = ProjectorShader.FunctionData.GetMatrix44("transform");
            var coordinateShader = ProjectorShader.GetConnectedShader("coordinate");
            if (coordinateShader != null)
            {
                var projectionType = coordinateShader.FunctionData.GetInt("projection_type");
                // For an ordinary shape the projection is the coordinate shader's projection
                // transform times the shader transform.
                Matrix44 projectionMatrix = coordinateShader.FunctionData.GetMatrix44("projection_transform") * transform;
                if (IsDecalProjector)
                {
                    // For a decal projector the matrix is rebuilt instead: the local-space
                    // transform is placed by Position, run through the decal utilities, expressed
                    // relative to the shape by the inverse of Position, then inverted.
                    var localSpaceTransform = Matrix44.ToMatrix34(coordinateShader.FunctionData.GetMatrix44("decal_localspace_transform")) * Position;
                    var shaderTransform = StellarDecalUtils.CalculateDecalProjectorTransforms(projectionType, localSpaceTransform, transform);
                    var shapeTransformInv = Position.Invert();
                    var computedTransform = shaderTransform * shapeTransformInv;
                    projectionMatrix = computedTransform.Invert().ToMatrix44();
                }

                // An all-zero 3x4 part would map every point to the same UV, so identity is used
                // instead.
                if (Matrix44.ToMatrix34(projectionMatrix).IsZero())
                {
                    projectionMatrix = Matrix44.Identity;
                }

                // The native struct is disposed right after the call, so the pointer is valid only
                // during SetProceduralUVs.
                using (var stellarMatrixStruct = StellarMatrixStruct.ToStellarMatrixStruct(projectionMatrix))
                    Handle.SetProceduralUVs(projectionType, (float*)stellarMatrixStruct.StructPtr);

                // Decal projectors also push the UV matrix to the shape material's diffuse and
                // color textures and to its diffuse, color, emission and normal blend textures.
                if (IsDecalProjector)
                {
                    var transformMatrix = StellarDecalUtils.CalculateUVTransformMatrix(projectionType, transform, true);
                    
                    ShapeMaterial?.UpdateTextureUVMatrix(TextureChannel.Diffuse, transformMatrix, true);
                    ShapeMaterial?.UpdateTextureUVMatrix(TextureChannel.Color, transformMatrix, true);
                    ShapeMaterial?.UpdateBlendTextureUVMatrix(TextureChannel.Diffuse, transformMatrix, true);
                    ShapeMaterial?.UpdateBlendTextureUVMatrix(TextureChannel.Color, transformMatrix, true);
                    ShapeMaterial?.UpdateBlendTextureUVMatrix(TextureChannel.Emission, transformMatrix, true);
                    ShapeMaterial?.UpdateBlendTextureUVMatrix(TextureChannel.Normal, transformMatrix, true);
                    // For DsPbr user materials each listed parameter gets the matrix on its
                    // texture, and the hooked material's parameters get it on their blend
                    // textures.
                    if (ShapeMaterial?.Material?.UserMaterial is DsPbrMaterial dsPbrMaterial)
                    {
                        foreach (var materialParameter in dsPbrMaterial.MaterialParameterItemList)
                        {
                            ShapeMaterial?.UpdateTextureUVMatrix(materialParameter.ParameterName, transformMatrix, true);
                        }
                    }

                    if (ShapeMaterial?.HookedMaterial?.Material?.UserMaterial is DsPbrMaterial hookedDsPbrMaterial)
                    {
                        foreach (var materialParameter in hookedDsPbrMaterial.MaterialParameterItemList)
                        {
                            ShapeMaterial?.UpdateBlendTextureUVMatrix(materialParameter.ParameterName, transformMatrix, true);
                        }
                    }
                }
            }
        }

        public void SetCutPlaneCaps(bool enabled)
        {
            Handle.CutPlaneCaps(enabled);
        }

        public void SetRoundedEdges(float radius)
        {
            Handle.SetRoundedEdges(radius);
        }

        public void SetSectionCapsColor(Color4F color, bool create)
        {
            // Any previous cap material is disposed first; with create false no new cap is made
            // and the handle's filling material is not set.
            CapMaterial?.Dispose();
            
            if (create)
            {
                CapMaterial = StellarVizMaterial.CreateSectionCapMaterial(ToString(), StellarVizScene, color);
                Handle.SetFillingMaterial(CapMaterial.Handle);
            }
        }

        public override unsafe void WorldTransformChanged()
        {
            // With motion blur on and keyframes present, MotionTransformsChanged supplies the
            // transforms, so the static one is not sent.
            if (MotionTransforms.Any() && StellarVizScene.MotionBlurEnabled)
                return;

            // Clearing keyframes makes the single static transform apply.
            Handle.SetKeyframeCount(0);

            using (var stellarMatrixStruct = StellarMatrixStruct.ToStellarMatrixStruct(Position.ToMatrix44()))
                Handle.Transform((float*) stellarMatrixStruct.StructPtr);

            // Each attached decal recomputes its own transform after the shape moves.
            _attachedDecals.ForEach(decal =>
            {
                decal.WorldTransformChanged();
            });
        }

        public override unsafe void MotionTransformsChanged()
        {
            if (MotionTransforms.Any() && StellarVizScene.MotionBlurEnabled)
            {
                // One keyframe per motion transform, indexed in order, over a time range from 0 to
                // the parent instance's keyframe time; three transforms fill keyframes 0, 1 and 2.
                var count = MotionTransforms.Count();
                Handle.SetKeyframeCount(count);
                Handle.SetKeyframeTimeRange(0, ParentInstance.MotionTransformKeyframeTime());

                for (var i = 0; i < count; ++i)
                {
                    using (var stellarMatrixStruct = StellarMatrixStruct.ToStellarMatrixStruct(MotionTransforms.ElementAt(i).ToMatrix44()))
                        Handle.Transform(i, (float*) stellarMatrixStruct.StructPtr);
                }
            }
            else
                Handle.SetKeyframeCount(0);

            // Called after either branch so the scene re-evaluates with the new keyframe state.
            StellarVizScene.EvaluateOptixRequirements();
        }

        public override void IsRootedChanged()
        {
            // Visibility follows whether this item is rooted.
            Visible = this.IsRooted();
        }

        public override void AttributesChanged()
        {
            // Each setting changes only when its key is present, except material and decals, whose
            // absence clears them. "visible" false fades the shape rather than hiding it.
            if (ParentInstance.InstanceData.HasEntry("visible"))
            {
                Faded = !ParentInstance.InstanceData.GetBool("visible");
            }

            if (ParentInstance.InstanceData.HasEntry("matte"))
            {
                Handle.Matte((ParentInstance.InstanceData.GetBool("matte")));
            }

            if (ParentInstance.InstanceData.HasEntry("material"))
            {
                ShapeMaterial = StellarVizScene.GetOrCreateMaterial(ParentInstance.InstanceData, true);
            }
            else if (ShapeMaterial != null)
            {
                ShapeMaterial = null;
            }

            if (ParentInstance.InstanceData.HasEntry("decals"))
            {
                var attachedDecalNames = ParentInstance.InstanceData.GetStringArray("decals");
                var disabledDecalNames =
                    ParentInstance.InstanceData.HasEntry("disabled_decals")
                        ? ParentInstance.InstanceData.GetStringArray("disabled_decals")
                        : null;
                // Example: decals [a, b, c] with disabled [b] yields the scene instances named a
                // and c; Except also drops duplicate names.
                var attachedDecalList = attachedDecalNames.Except(disabledDecalNames ?? new string[]{String.Empty}).Select(name => StellarVizScene.Instances.Get(name)).ToList();

                foreach (var decal in _attachedDecals.ToList())
                {
                    // Remove extraneous decals from the internal collection.
                    if (!attachedDecalList.Contains(decal))
                    {
                        _attachedDecals.Remove(decal);
                    }
                }

                // New decals are appended after the kept ones.
                foreach (var decalName in attachedDecalList)
                {
                    // Add new instances to the internal attachment list
                    // This should be ONLY new elements
                    if (!_attachedDecals.Contains(decalName))
                    {
                        _attachedDecals.Add(decalName);
                    }
                }
            }
            else
            {
                FlushDecals();
            }

            if (ParentInstance.InstanceData.HasEntry("roundcornerradius"))
            {
                Handle.SetRoundedEdges(ParentInstance.InstanceData.GetFloat("roundcornerradius"));
            }

            if (ParentInstance.InstanceData.HasEntry("decal_projector"))
            {
                // The flag is only stored here; it takes effect on the next AssignProjectorShader
                // or UpdateMaterial call.
                IsDecalProjector = ParentInstance.InstanceData.GetBool("decal_projector");
            }
        }

        public void UpdateMaterial()
        {
            // ShapeMaterial must be set. For decal projectors the stored projector shader is
            // reapplied so the material gets the decal UV matrices, then the transform is resent.
            Handle.SetMaterial(ShapeMaterial.Handle);

            if (IsDecalProjector)
            {
                AssignProjectorShader(ProjectorShader);
                WorldTransformChanged();
            }
        }
    }
}
