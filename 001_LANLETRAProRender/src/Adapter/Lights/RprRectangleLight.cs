/*
 * Area light whose emitting shape is a plane created with argument 1.0 and the negative Z unit
 * vector.
 */
#region

using System.Numerics;
using LANLETRA.ProRender.RadeonProRender;

#endregion

namespace LANLETRA.ProRender.Adapter.Lights;

internal class RprRectangleLight : RprAreaLight
{
    public RprRectangleLight(RprContext context)
        : base(context, RprShape.CreatePlane(context, 1.0f, -Vector3.UnitZ))
    {
    }
}
