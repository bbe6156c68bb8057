/*
 * Describes items that sort and show EmulatorSettings values through a Compare method and a
 * GetText method. Because of opt-in JSON serialization, only Name, Visible and Rating are saved
 * and loaded. DockingPaneAttribute sorts settings by the text it reads from the first name in
 * StatsNeeded.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IxdaRex
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class ComponentCollection:IComparer<EmulatorSettings>
    {
        /// <summary>
        /// The backing field for Rating. Subclasses may read it directly, but values are written
        /// through SetRating.
        /// </summary>
        protected float rating;

        [JsonProperty]
        public string Name { get; set; }
        public string Type { get; set; }
        public string Hint { get; set; }
        public string Caption { get; set; }
        public string MenuCaption { get; set; }
        public DialogType TextMeasurer { get; set; }
        public ImageInvoker GridType { get; set; } = ImageInvoker.Standard | ImageInvoker.Fill;
        public ActivityLoader Align { get; set; }
        public bool CanChangeVisible { get; set; }
        public float SizeAbility { get; set; }

        [JsonProperty]
        public bool Visible { get; set; }

        /// <summary>
        /// Both assignments in code and JSON deserialization go through the setter, so an override
        /// of SetRating also runs when a value is loaded.
        /// </summary>
        [JsonProperty]
        public float Rating
        {
            get { return rating; }
            set { SetRating(value); }
        }

        protected virtual void SetRating(float v)
        {
            rating = v;
        }

        public string[] StatsNeeded { get; set; }

        public abstract int Compare(EmulatorSettings x, EmulatorSettings y);

        public virtual string GetText(EmulatorSettings s)
        {
            return string.Empty;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone and the original share the same
        /// StatsNeeded array.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class DockingPaneAttribute : ComponentCollection
    {
        public DockingPaneAttribute()
        {
            Align = ActivityLoader.HorizontalCenter;
        }

        /// <summary>
        /// A null text is treated as empty, so two nulls compare as equal. string.Compare uses the
        /// current culture's ordering.
        /// </summary>
        public override int Compare(EmulatorSettings x, EmulatorSettings y)
        {
            var nx = GetText(x);
            var ny = GetText(y);

            return string.Compare(nx ?? String.Empty, ny ?? string.Empty);
        }

        public override string GetText(EmulatorSettings s)
        {
            // Only StatsNeeded[0] is used. A null s, a null array or an empty array all give an
            // empty string.
            if (s != null && StatsNeeded?.Length > 0)
                return s.Stats[s.Stats.StatDefs.ReplaceRegistry(StatsNeeded[0])];

            return string.Empty;
        }
    }
}
