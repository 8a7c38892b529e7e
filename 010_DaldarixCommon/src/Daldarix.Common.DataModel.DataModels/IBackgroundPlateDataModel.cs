namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// An image shown behind the models, in front of the environment.
    /// </summary>
    public interface IBackgroundPlateDataModel : IBaseDataModel
    {
        IBaseDataModel Texture { get; }
    }
}
