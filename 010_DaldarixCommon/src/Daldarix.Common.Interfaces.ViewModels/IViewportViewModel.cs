using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.Interfaces.ViewModels
{
    /// <summary>
    /// The viewport as the UI shows it.
    /// </summary>
    public interface IViewportViewModel
    {
        DisplayMethodEnum DisplayMethod { get; }
    }
}
