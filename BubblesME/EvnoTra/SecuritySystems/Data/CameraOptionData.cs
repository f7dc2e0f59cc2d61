/*
 * Dropdown option that also carries the security camera data it represents.
 */
using EvnoTra.SecuritySystems.Cameras;
using TMPro;

namespace EvnoTra.SecuritySystems.Data
{
    public class CameraOptionData : TMP_Dropdown.OptionData
    {
        public SecurityCameraData CameraData;
    }
}
