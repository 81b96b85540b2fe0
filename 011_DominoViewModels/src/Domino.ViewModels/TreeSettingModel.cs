/*
 * Tree settings that hold the tree of consolidated node settings.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;


namespace Domino.ViewModels
{

    public class TreeSettingModel
    {
        public List<ConsolidatedNodeSetting> ConsolidatedNodes { get; set; }

    }
}
