namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// An image shown in front of the models.
    /// </summary>
    public interface IForegroundPlateDataModel : IBaseDataModel
    {
        IBaseDataModel Texture { get; }
    }
}
