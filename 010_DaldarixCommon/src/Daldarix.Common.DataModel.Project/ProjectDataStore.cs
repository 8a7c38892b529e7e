namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// What a project package keeps besides the document: the loaded assets (meshes, textures)
    /// and the thumbnails, per item.
    /// </summary>
    public class ProjectDataStore
    {
        public DataModelStore AssetWrapperStore { get; } = new DataModelStore();

        public DataModelStore ThumbnailStore { get; } = new DataModelStore();
    }
}
