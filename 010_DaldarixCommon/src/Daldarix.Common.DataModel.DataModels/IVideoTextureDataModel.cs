using System.Collections.Generic;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A texture played from a video file or an image sequence, one texture node per frame
    /// (25 frames a second).
    /// </summary>
    public interface IVideoTextureDataModel : IBaseDataModel
    {
        bool IsImageSequence { get; }

        int Width { get; }

        int Height { get; }

        /// <summary>
        /// Seconds.
        /// </summary>
        double Duration { get; }

        string VideoLocation { get; }

        /// <summary>
        /// The frames' textures by frame index.
        /// </summary>
        List<InventoryTextureNode> FramesTextureInfoDictionary { get; }
    }
}
