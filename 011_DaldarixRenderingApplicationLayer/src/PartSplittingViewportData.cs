using Daldarix.UDrive.Drawing.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// The program has no part-splitting tool, so it is never enabled in the viewport.
    /// </summary>
    public class PartSplittingViewportData : IPartSplittingViewportData
    {
        public bool Enabled => false;
    }
}
