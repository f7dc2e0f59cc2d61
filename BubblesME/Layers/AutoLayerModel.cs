/*
 * Plain data for an auto layer: a Guid id, string ids for its node, node type, parent layer and
 * ruleset, plus two lists that start empty.
 */
using DraraVel.Eventing;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Layers
{
    public class AutoLayerModel
    {
        //DWS
        public Guid id;
        public string name;
        public string nodeId;
        public string nodeTypeId;
        public string parentLayerId;
        public string layerRulesetId;

        //Initiated
        public List<string> assetTypes = new List<string>();
        public List<FendaTo.Framework.BaseNodeController> MappedAssets = new List<FendaTo.Framework.BaseNodeController>();
    }
}
