namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// The image behind the scene.
    /// </summary>
    public interface IBackgroundDataModel : IBaseDataModel
    {
        IBaseDataModel Texture { get; }
    }
}
