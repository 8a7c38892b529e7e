/*
 * Scene items own an engine handle tied to one scene, and disposal releases that handle only while
 * the scene is alive. Transformable items keep no transform of their own. They read Position,
 * LocalPosition and the motion transforms from ParentInstance, falling back to Identity for
 * positions or null for motion transforms while it is unset.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public abstract class StellarVizSceneItem<T> : StellarVizItem<T>, IStellarVizSceneItem where T : IDisposable
{
    public StellarVizScene StellarVizScene { get; }

    protected StellarVizSceneItem(string name, StellarVizScene scene) : base(name)
    {
        StellarVizScene = scene;
    }

    protected override void Dispose(bool disposing)
    {
        if (Disposed) return;

        if (disposing)
        {
            // Disposing after the scene throws, because the engine handle belongs to that scene and
            // releasing it then is not allowed. A finalizer releases nothing, so it does not check.
            if (StellarVizScene.IsDisposed)
            {
                // The throw comes before Disposed is set, so the item stays marked undisposed and
                // its handle is not released.
                throw new InvalidOperationException("Scene must outlive every Scene item object");
            }

            Handle.Dispose();
        }

        // On the finalizer path (disposing false) this flag is the only thing that changes.
        Disposed = true;
    }
}

public abstract class StellarVizSceneItemTransformable<T> : StellarVizSceneItem<T>, IWorldTransformable
    where T : IDisposable
{
    public abstract void WorldTransformChanged();
    public abstract void AttributesChanged();

    public Matrix34 Position => ParentInstance?.Position ?? Matrix34.Identity;
    public Matrix34 LocalPosition => ParentInstance?.LocalPosition ?? Matrix34.Identity;

    public IEnumerable<Matrix34> LocalMotionTransforms =>
        ParentInstance?.LocalMotionTransforms;

    public IEnumerable<Matrix34> MotionTransforms =>
        ParentInstance?.MotionTransforms;

    public StellarVizInstance ParentInstance { get; set; }

    protected StellarVizSceneItemTransformable(string name, StellarVizScene scene) : base(name, scene)
    {
    }

    public virtual void MotionTransformsChanged()
    {
    }

    /// <summary>
    /// Default is a no-op; StellarVizLight overrides it to drive Enabled from IsRooted.
    /// </summary>
    public virtual void IsRootedChanged()
    {
    }
}
