/*
 * Holds the viewport resolution and raises PropertyChanged for Resolution only when a set changes
 * the value.
 */
using System.ComponentModel;
using Daldarix.Common.Base.Types;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// The resolution the viewport renders at, set by the view that shows it.
    /// </summary>
    public class ResolutionSettings : IResolutionSettings
    {
        private Int2 resolution;

        public ResolutionSettings(Int2 resolution)
        {
            // The starting value raises no event.
            this.resolution = resolution;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Int2 Resolution
        {
            get { return resolution; }
            set
            {
                // An equal value, by Int2's != operator, raises nothing: setting 800x600 twice
                // notifies once.
                if (resolution != value)
                {
                    resolution = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Resolution)));
                }
            }
        }
    }
}
