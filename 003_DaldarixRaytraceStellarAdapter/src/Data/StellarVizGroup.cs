/*
 * Lists the instances that belong to a group and keeps each instance's ParentGroup pointing back
 * at it. Transforms are read from the optional ParentInstance; a group without one is a root and
 * falls back to identity. Change notifications arriving at the group are forwarded to every member
 * instance in list order. ModifyInstances rebuilds the whole membership from the names attached to
 * a Group.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public class StellarVizGroup : IWorldTransformable
{
    #region Private Fields

    private readonly Group _group;
    private readonly ObservableList<StellarVizInstance> _instancesList;

    private bool _disposed;

    #endregion

    public StellarVizGroup(string name, Group group)
    {
        Name = name;

        _group = group;
        _instancesList = new ObservableList<StellarVizInstance>();
    }

    /// <summary>
    /// Finalization only sets the flag; the instance list is cleared only through an explicit
    /// Dispose.
    /// </summary>
    ~StellarVizGroup()
    {
        Dispose(false);
    }

    private void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            _instancesList.Clear();
        }

        _disposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public string Name { get; }

    /// <summary>
    /// A root group has no parent, so it reports Matrix34.Identity.
    /// </summary>
    public Matrix34 Position => ParentInstance?.Position ?? Matrix34.Identity;

    public Matrix34 LocalPosition => ParentInstance?.LocalPosition ?? Matrix34.Identity;

    /// <summary>
    /// Unlike the position properties, the motion transform properties yield null rather than a
    /// default for a root group.
    /// </summary>
    public IEnumerable<Matrix34> LocalMotionTransforms => ParentInstance?.LocalMotionTransforms;

    public IEnumerable<Matrix34> MotionTransforms => ParentInstance?.MotionTransforms;

    public StellarVizInstance ParentInstance { get; set; }

    public bool IsRootGroup => ParentInstance == null;

    public void AddInstance(StellarVizInstance vizInstance)
    {
        // No duplicate check is made here, so adding the same instance twice lists it twice;
        // HasInstance can be checked first.
        _instancesList.Add(vizInstance);
        vizInstance.ParentGroup = this;
    }

    public bool HasInstance(StellarVizInstance vizInstance)
    {
        return _instancesList.Contains(vizInstance);
    }

    public void RemoveInstance(StellarVizInstance vizInstance)
    {
        _instancesList.Remove(vizInstance);
        // The back-reference is cleared even if the instance was not in the list.
        vizInstance.ParentGroup = null;
    }

    public void ModifyInstances(Group group, StellarVizInstances instances)
    {
        // The loop walks backwards because RemoveInstance shrinks the list. With three members it
        // removes indices 2, 1 and 0, and none are skipped.
        for (var i = _instancesList.Count - 1; i >= 0; i--)
        {
            RemoveInstance(_instancesList[i]);
        }

        // Attached names with no matching instance in instances are skipped.
        foreach (var childName in group.Attached)
        {
            var childInstance = instances.Get(childName);

            if (childInstance != null)
            {
                AddInstance(childInstance);
            }
        }
    }

    public void WorldTransformChanged()
    {
        // Each member receives the same notification, so a change at the group reaches all of its
        // instances.
        foreach (StellarVizInstance instance in _instancesList)
        {
            instance.WorldTransformChanged();
        }
    }

    public void MotionTransformsChanged()
    {
        foreach (StellarVizInstance instance in _instancesList)
        {
            instance.MotionTransformsChanged();
        }
    }

    public void IsRootedChanged()
    {
        foreach (StellarVizInstance instance in _instancesList)
        {
            instance.IsRootedChanged();
        }
    }

    public void AttributesChanged()
    {
        foreach (StellarVizInstance instance in _instancesList)
        {
            instance.AttributesChanged();
        }
    }

    public override string ToString()
    {
        return $"{base.ToString()}, Name: {Name}";
    }
}
