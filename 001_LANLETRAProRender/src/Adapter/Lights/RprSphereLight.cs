/*
 * Area light whose emitting shape is a sphere created with arguments 1.0, 200, 100 and false.
 */
#region

using LANLETRA.ProRender.RadeonProRender;

#endregion

namespace LANLETRA.ProRender.Adapter.Lights;

internal class RprSphereLight : RprAreaLight
{
    public RprSphereLight(RprContext context)
        : base(context, RprShape.CreateSphere(context, 1.0f, 200, 100, false))
    {
    }
}
