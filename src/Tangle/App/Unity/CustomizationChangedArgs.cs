/*
 * Carries the customization data a selection chose, taken as params so one or several items fit.
 */
using Tangle.Avatar.Unity;

namespace Tangle.App.Unity
{
    public struct CustomizationChangedArgs
    {
        public readonly CustomizationData[] NewCustomizationData;

        public CustomizationChangedArgs(params CustomizationData[] newCustomizationData)
        {
            NewCustomizationData = newCustomizationData;
        }
    }
}
