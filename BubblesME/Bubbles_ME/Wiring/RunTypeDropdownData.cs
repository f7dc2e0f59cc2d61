/*
 * A dropdown option that shows a run type's name and carries the RunType so it can be read back.
 */
using TMPro;

namespace Bubbles_ME.Wiring
{
    public class RunTypeDropdownData : TMP_Dropdown.OptionData
    {
        public RunType RunType;

        public RunTypeDropdownData(RunType runType)
        {
            text = runType.name;
            RunType = runType;
        }
    }
}
