using System.ComponentModel;
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// The resolution the viewport renders at; PropertyChanged names "Resolution".
    /// </summary>
    public interface IResolutionSettings : INotifyPropertyChanged
    {
        Int2 Resolution { get; }
    }
}
