namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// Kinds of light; ies lights shine with a measured IES profile.
    /// </summary>
    public enum LightTypes
    {
        point,
        spot,
        ies
    }
}
