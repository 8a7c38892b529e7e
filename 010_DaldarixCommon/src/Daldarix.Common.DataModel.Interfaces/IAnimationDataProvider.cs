using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Maps items between the animation's copy of the document and the document itself; null
    /// where an item has no counterpart.
    /// </summary>
    public interface IAnimationDataProvider
    {
        T GetMappedDataModelAnimationToDocument<T>(T animationDataModel) where T : class, IBaseDataModel;

        IBaseDataModel GetMappedDataModelDocumentToAnimation(IBaseDataModel documentDataModel);
    }
}
