/*
 * Area light whose emitting shape is a cylinder created with arguments 1.0, 1.0 and 100.
 */
#region

using LANLETRA.ProRender.RadeonProRender;

#endregion

namespace LANLETRA.ProRender.Adapter.Lights;

internal class RprCylinderLight : RprAreaLight
{
    public RprCylinderLight(RprContext context)
        : base(context, RprShape.CreateCylinder(context, 1.0f, 1.0f, 100))
    {
    }
}
