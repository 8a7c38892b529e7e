/*
 * Wraps a section plane as a native Stellar cut plane. The plane is created once from the data's
 * origin and reversed normal, and its transform and attribute hooks do nothing, so later transform
 * changes leave the plane as created.
 */
using Daldarix.Common.Base.Types;
using static Daldarix.Common.Interfaces.Raytrace.Data.Options;


namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizCutPlane : StellarVizSceneItemTransformable<StellarInterop.StellarCutPlane>
    {
        public StellarVizCutPlane(string name, SectionPlane cutPlaneData, StellarVizScene scene) : base(name, scene)
        {
            CutPlaneData = cutPlaneData;
            SendData();
        }

        public SectionPlane CutPlaneData { get; private set; }

        public void SendData()
        {
            if (Handle == null)
            {
                // The native id comes from parsing Name, so a name that is not an integer makes
                // int.Parse throw. The normal is negated before it is passed to the native call.
                Handle = StellarVizScene.StellarScene.CreateCutPlane(int.Parse(Name), CutPlaneData.Origin, CutPlaneData.Normal.Negate());   
            }
        }

        public void Disable()
        {
            StellarVizScene.StellarScene.DisableCutPlane(Handle);
        }

        public override void WorldTransformChanged()
        {
        }

        public override void AttributesChanged()
        {
        }
    }
}
