/*
 * Wraps render graph options with shutter times, backplate and environment image. On update, the
 * previous section planes are kept unless the new options establish their own.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Image = Daldarix.Common.Interfaces.Raytrace.Data.Image;
using Options = Daldarix.Common.Interfaces.Raytrace.Data.Options;

namespace LANLETRA.ProRender.Adapter.Viz
{
    /// <summary>
    /// A render graph options descriptor.
    /// </summary>
    class VizOptions : VizObject<Options>
    {
        public float MinShutterTime { get; set; }
        public float MaxShutterTime { get; set; }
        public VizBackplate Backplate { get; set; }
        public Image EnvironmentImage { get; set; }

        public VizOptions(string name, Options @object)
            : base(name, @object) { }

        public override void Update(Options newObject)
        {
            // Must run before base.Update replaces Object, since it reads the old section planes.
            if (!newObject.EstablishSectionPlanes)
            {
                newObject.SectionPlanes = Object.SectionPlanes;
            }
            base.Update(newObject);
        }
    }
}
