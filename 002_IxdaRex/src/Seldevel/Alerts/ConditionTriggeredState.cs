/*
 * States are encoded as failing (2) plus changed (1); for example FailChanged is 2 + 1 = 3.
 * Display supplies the labels.
 */
using Seldevel.Common;
using System.ComponentModel.DataAnnotations;

namespace Seldevel.Alerts
{
    public enum ConditionTriggeredState
    {
        [Display(Name="Passing")]
        PassUnchanged = 0,
        [Display(Name="Started Passing")]
        PassChanged = 1,
        [Display(Name="Failing")]
        FailUnchanged = 2,
        [Display(Name="Started Failing")]
        FailChanged = 3,
    }
}
