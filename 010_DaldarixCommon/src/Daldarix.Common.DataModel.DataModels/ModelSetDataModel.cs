/*
 * Concrete model set with a fresh Guid per instance and its models kept in one list.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// The models of a project.
    /// </summary>
    public class ModelSetDataModel : IModelSetDataModel
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public List<IModelInstanceDataModel> Models { get; } = new List<IModelInstanceDataModel>();

        /// <summary>
        /// Returns the list itself, not a copy, so later edits to Models show through the
        /// interface.
        /// </summary>
        IEnumerable<IModelInstanceDataModel> IModelSetDataModel.Models
        {
            get { return Models; }
        }
    }
}
