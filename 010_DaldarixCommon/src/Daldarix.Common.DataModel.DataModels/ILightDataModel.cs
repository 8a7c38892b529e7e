using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A light; its asset is the light's profile (for IES lights the .ies file).
    /// </summary>
    public interface ILightDataModel : IAssetHandleDataModel
    {
        /// <summary>
        /// The light's colour scaled by its intensity.
        /// </summary>
        Color3F GetOverallLightIntensity();
    }
}
