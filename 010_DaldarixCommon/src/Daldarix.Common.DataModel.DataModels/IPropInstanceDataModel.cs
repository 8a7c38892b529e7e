namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A placed model that belongs to the scene (a prop) rather than to the model set.
    /// </summary>
    public interface IPropInstanceDataModel : IModelInstanceDataModel
    {
    }
}
