/*
 * Area light whose emitting shape is a disc created with arguments 100 and 1.0 and the negative Z
 * unit vector.
 */
#region

using System.Numerics;
using LANLETRA.ProRender.RadeonProRender;

#endregion

namespace LANLETRA.ProRender.Adapter.Lights;

internal class RprDiscLight : RprAreaLight
{
    public RprDiscLight(RprContext context)
        : base(context, RprShape.CreateDisc(context, 100, 1.0f, -Vector3.UnitZ))
    {
    }
}
