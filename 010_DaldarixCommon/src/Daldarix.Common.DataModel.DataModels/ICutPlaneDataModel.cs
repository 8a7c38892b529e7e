namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A plane that cuts the models open.
    /// </summary>
    public interface ICutPlaneDataModel : IBaseDataModel
    {
    }
}
