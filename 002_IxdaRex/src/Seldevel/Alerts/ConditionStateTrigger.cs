/*
 * Declares a fixed set of triggers, each an Enumeration value pairing an integer with display
 * text. The triggers describe when an alert action fires as its conditions pass or fail.
 * GetFromValue maps a stored integer back to a trigger, and Triggers returns the list that leaves
 * one out.
 */
namespace Seldevel.Alerts
{
    using System.Linq;

    using Seldevel.Utils;

    public class ConditionStateTrigger : Enumeration
    {
        /// <summary>
        /// Being private, the constructor limits the set to the static instances declared here.
        /// </summary>
        ConditionStateTrigger(int value, string displayName) : base(value, displayName) { }

        public static readonly ConditionStateTrigger WhenAlertConditionsStart = new ConditionStateTrigger(1, "When every alert condition starts to pass");

        public static readonly ConditionStateTrigger WhenAlertConditionsEnd = new ConditionStateTrigger(2, "When otherwise, alert conditions stop to pass");

        public static readonly ConditionStateTrigger EachTimeAlertConditionsFail = new ConditionStateTrigger(3, "Each time conditions don't pass");

        public static readonly ConditionStateTrigger EachTimeAlertConditionsPass = new ConditionStateTrigger(4, "On the first time they all pass then fail");

        public static readonly ConditionStateTrigger AlwaysNotifyAction = new ConditionStateTrigger(5, "Each time the alert is triggered");

        public static ConditionStateTrigger GetFromValue(int value)
        {
            return Seldevel.Utils.Enumeration.FromValueOrFirst<ConditionStateTrigger>(value);
        }

        /// <summary>
        /// AlwaysNotifyAction, value 5, is excluded here, so only values 1 to 4 appear in the
        /// returned array.
        /// </summary>
        public static ConditionStateTrigger[] Triggers()
        {
            return Seldevel.Utils.Enumeration.GetAll<ConditionStateTrigger>()
                .Where(c => c != AlwaysNotifyAction).ToArray();
        }
    }
}
