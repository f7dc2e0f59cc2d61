/*
 * Plain data for run types (name, hex colour string, owning node) and for run-type-to-node
 * assignments; WiringData fills RunType from JSON.
 */
using DG.Tweening;
using TMPro;

namespace Bubbles_ME.Wiring
{
    public class RunType
    {
        public string id;
        public string name;
        public string color;
        public string nodeId;
        public string nodeTypeId;
    }

    public class RunTypeAssignment
    {
        public string id;
        public string runTypeId;
        public string nodeId;
        public string nodeTypeId;
    }
}
