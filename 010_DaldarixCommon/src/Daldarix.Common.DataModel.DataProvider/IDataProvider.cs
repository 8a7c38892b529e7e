namespace Daldarix.Common.DataModel.DataProvider
{
    /// <summary>
    /// The project document's data.
    /// </summary>
    public interface IDataProvider
    {
    }
}
