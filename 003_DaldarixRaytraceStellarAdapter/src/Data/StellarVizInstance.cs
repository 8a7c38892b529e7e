/*
 * Represents one named scene instance in a transform hierarchy and forwards its changes to a
 * single attached downstream transformable. The effective parent is the parent group's own
 * ParentInstance when a group is set, and otherwise a directly assigned instance. The world
 * Position is cached and recomputed lazily as the local transform times the parent's Position. The
 * group, parent, instance-transform and attached-item setters mark that cache stale and push
 * WorldTransformChanged, MotionTransformsChanged, IsRootedChanged or AttributesChanged to the
 * attached item, unless it is a scene item that has been disposed. Attaching an item makes this
 * instance that item's ParentInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizInstance : IWorldTransformable
    {
        /// <summary>
        /// False means _position is stale, and Position recomputes it on the next read; the
        /// transform setters and WorldTransformChanged clear it.
        /// </summary>
        bool _transformValid;
        bool _disposed;
        Instance _instance;
        StellarVizGroup _parentGroup;
        StellarVizInstance _parentInstance;
        IWorldTransformable _attachedTransformable;
        InstanceTransform _instanceTransform;
        Matrix34 _position;

        /// <summary>
        /// Per-sample world matrices, rebuilt only by MotionTransformsChanged; this stays empty
        /// until that method has run.
        /// </summary>
        public IEnumerable<Matrix34> MotionTransforms { get; private set; } = new List<Matrix34>();

        #region Constructors
        public StellarVizInstance(string name, Instance instance)
        {
            Name = name;
            InstanceData = instance;
        }

        ~StellarVizInstance()
        {
            Dispose(false);
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Only an explicit Dispose detaches the attached transformable, which clears its
        /// ParentInstance and notifies it; the finalizer path only marks this object disposed, and
        /// repeat calls return early.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing) AttachedTransformable = null;

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public string Name { get; }

        #region Attributes
        public Instance InstanceData
        {
            get { return _instance; }
            // Only the constructor assigns this, and no item is attached at that point, so the
            // null-conditional notification has no receiver.
            private set
            {
                if (_instance == value) return;

                _instance = value;

                if (IsAttachedTransformableUsable())
                    AttachedTransformable?.AttributesChanged();
            }
        }

        /// <summary>
        /// If not null, Name of internal entity instanced
        /// </summary>
        public string AttachedName => InstanceData.Attached;
        #endregion

        #region In-Scene Hiearchy
        public StellarVizGroup ParentGroup
        {
            get { return _parentGroup; }
            // Compares the current effective parent's Position with the new group's Position (or
            // the direct parent's when the group is cleared) and marks the cache stale if they
            // differ; reading these Positions may itself trigger recomputation. Motion and rooted
            // notifications are sent on every assignment, even an unchanged one.
            set
            {
                var oldParentInstance = ParentInstance?.Position;
                var newParentInstance = (value != null) ? value.Position : _parentInstance?.Position;
                if (oldParentInstance != newParentInstance) _transformValid = false;

                _parentGroup = value;

                if (!_transformValid && IsAttachedTransformableUsable())
                    AttachedTransformable?.WorldTransformChanged();

                MotionTransformsChanged();
                IsRootedChanged();
            }
        }

        public StellarVizInstance ParentInstance
        {
            // A group takes precedence, so while ParentGroup is set the directly assigned
            // _parentInstance is ignored.
            get
            {
                if (ParentGroup != null)
                    return ParentGroup.ParentInstance;

                return _parentInstance;
            }
            set
            {
                // Reparenting needs a clear first: assigning a non-null parent while any effective
                // parent exists, including one reached through ParentGroup, throws, while
                // assigning null always proceeds.
                if (ParentInstance != null
                    && value != null)
                    throw new InvalidOperationException($"{Name} already has a parent {ParentInstance.Name}");

                var oldParentInstance = _parentInstance?.Position;
                var newParentInstance = value?.Position;
                if (oldParentInstance != newParentInstance) _transformValid = false;

                _parentInstance = value;

                if (!_transformValid && IsAttachedTransformableUsable())
                    AttachedTransformable?.WorldTransformChanged();
            }
        }
        #endregion

        #region Other
        public IWorldTransformable AttachedTransformable
        {
            get { return _attachedTransformable; }
            // The previous item is detached before the new one is attached. For each item, its
            // Position is read before and after its ParentInstance changes, so
            // WorldTransformChanged is sent only when its world matrix actually moved; the other
            // three notifications are sent whenever the item is usable.
            set
            {
                if (_attachedTransformable != null)
                {
                    var oldPosition = _attachedTransformable.Position;
                    _attachedTransformable.ParentInstance = null;

                    if (IsAttachedTransformableUsable())
                    {
                        if (_attachedTransformable.Position != oldPosition) _attachedTransformable.WorldTransformChanged();

                        _attachedTransformable.MotionTransformsChanged();
                        _attachedTransformable.IsRootedChanged();
                        _attachedTransformable.AttributesChanged();
                    }
                }

                _attachedTransformable = value;

                if (_attachedTransformable != null)
                {
                    var oldPosition = _attachedTransformable.Position;
                    _attachedTransformable.ParentInstance = this;

                    if (IsAttachedTransformableUsable())
                    {
                        if (_attachedTransformable.Position != oldPosition) _attachedTransformable.WorldTransformChanged();

                        _attachedTransformable.MotionTransformsChanged();
                        _attachedTransformable.IsRootedChanged();
                        _attachedTransformable.AttributesChanged();
                    }
                }
            }
        }

        public InstanceTransform InstanceTransform
        {
            get { return _instanceTransform; }
            // Only the base matrices are compared to decide staleness; the motion list is rebuilt
            // on every assignment regardless.
            set
            {
                var oldPosition = _instanceTransform?.Transform;
                var newPosition = value?.Transform;
                if (oldPosition != newPosition) _transformValid = false;

                _instanceTransform = value;

                if (!_transformValid && IsAttachedTransformableUsable())
                    AttachedTransformable?.WorldTransformChanged();

                MotionTransformsChanged();
            }
        }

        public Matrix34 Position
        {
            get
            {
                // Example: a local matrix T with no parent gives T times Identity, which is T;
                // with a parent at P it gives T times P. Reading the parent's Position can
                // recompute further up the chain.
                if (_transformValid) return _position;

                _transformValid = true;
                _position = LocalPosition * (ParentInstance?.Position ?? Matrix34.Identity);
                return _position;
            }
        }

        /// <summary>
        /// Falls back to Identity when no InstanceTransform is set.
        /// </summary>
        public Matrix34 LocalPosition => InstanceTransform?.Transform ?? Matrix34.Identity;

        /// <summary>
        /// Builds a new list on each read and is null when there is no InstanceTransform or no
        /// motion list.
        /// </summary>
        public IEnumerable<Matrix34> LocalMotionTransforms => InstanceTransform?.MotionTransforms?.ToList();

        private bool IsAttachedTransformableUsable()
        {
            // A null attached item, or one that is not an IStellarVizSceneItem, counts as usable.
            var item = _attachedTransformable as IStellarVizSceneItem;
            return item == null || item.Disposed == false;
        }
        #endregion

        #region Modifications
        public void ModifyInstance(Instance instance)
        {
            // An Instance is an AttributeSet, so it takes the same path and also has its Attached
            // value copied.
            ModifyAttributes(instance);
        }

        public void ModifyAttributes(AttributeSet attributes)
        {
            // Values are assigned key by key into the existing InstanceData, so keys absent from
            // attributes are kept, not removed.
            foreach (string key in attributes.Attributes.Keys)
                InstanceData.AssignAttribute(key, attributes.Attributes[key].Value);

            var mod = attributes as Instance;
            if (mod != null)
                InstanceData.Attached = mod.Attached;

            if(IsAttachedTransformableUsable())
                AttachedTransformable?.AttributesChanged();
        }
        #endregion

        #region World Transform Interface
        public void WorldTransformChanged()
        {
            // Only marks the cache stale; the new Position is computed on the next read, and the
            // attached item is told so it can do the same.
            _transformValid = false;

            if (IsAttachedTransformableUsable())
                AttachedTransformable?.WorldTransformChanged();
        }

        public void MotionTransformsChanged()
        {
            var oldTransforms = MotionTransforms.ToList();
            var newTransforms = new List<Matrix34>();
            // The sample count is the longer of the local and parent motion lists. For example, 2
            // local samples and 3 parent samples give 3 entries, the third being LocalPosition
            // times the parent's third sample. With neither list, MotionTransforms becomes empty.
            int motionTransforms = Math.Max(LocalMotionTransforms?.Count() ?? 0, ParentInstance?. MotionTransforms?.Count() ?? 0);
            for(int i = 0; i < motionTransforms; i++)
            {
                var localTransform = LocalPosition;
                Matrix34? localMotionTransform = LocalMotionTransforms?.ElementAtOrDefault(i);
                if(localMotionTransform != null)
                {
                    Matrix34 value = (Matrix34)localMotionTransform;
                    // Past the end, ElementAtOrDefault yields default(Matrix34); that value is
                    // treated as missing, and the static LocalPosition is kept.
                    if (value != default(Matrix34))
                        localTransform = value;
                }
                
                var parentTransform = ParentInstance?.Position ?? Matrix34.Identity;
                // The parent side uses the same fallback: the parent's Position is used when the
                // parent has no sample at this index.
                Matrix34? parentMotionTransform = ParentInstance?.MotionTransforms?.ElementAtOrDefault(i);
                if (parentMotionTransform != null)
                {
                    Matrix34 value = (Matrix34)parentMotionTransform;
                    if (value != default(Matrix34))
                        parentTransform = value;
                }

                newTransforms.Add(localTransform * parentTransform);
            }

            MotionTransforms = newTransforms;
            // Downstream is notified only when the sequence changed, which stops the cascade at
            // levels that stayed the same.
            if (!MotionTransforms.SequenceEqual(oldTransforms) && IsAttachedTransformableUsable())
                AttachedTransformable?.MotionTransformsChanged();
        }

        public void IsRootedChanged()
        {
            if (IsAttachedTransformableUsable())
                AttachedTransformable?.IsRootedChanged();
        }

        public void AttributesChanged()
        {
            if (IsAttachedTransformableUsable())
                AttachedTransformable?.AttributesChanged();
        }
        #endregion

        #region AttributeSet Interface
        public void DeleteAttribute(string name)
        {
            // With no InstanceData nothing is deleted, but the attached item is still notified.
            InstanceData?.DeleteAttribute<StellarVizInstance>(name);

            if (IsAttachedTransformableUsable())
                AttachedTransformable?.AttributesChanged();
        }
        #endregion

        #region Object
        public override string ToString()
        {
            return base.ToString() + ", Name: " + Name;
        }
        #endregion
    }
}
