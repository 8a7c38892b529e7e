using System.Windows.Media.Imaging;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.ViewModels
{
    /// <summary>
    /// How a document item is shown in lists: the item and its thumbnail.
    /// </summary>
    public interface IBaseDataModelViewModel
    {
        IBaseDataModel BaseDataModel { get; }

        BitmapSource Thumbnail { set; }
    }
}
