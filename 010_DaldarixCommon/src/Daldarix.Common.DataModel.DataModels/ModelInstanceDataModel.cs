using System;
using System.Collections.Generic;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A model placed in the project: its parts, in the project's coordinates.
    /// </summary>
    public class ModelInstanceDataModel : IModelInstanceDataModel
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public List<IPartInstanceDataModel> Parts { get; } = new List<IPartInstanceDataModel>();

        IEnumerable<IPartInstanceDataModel> IModelInstanceDataModel.Parts
        {
            get { return Parts; }
        }
    }
}
