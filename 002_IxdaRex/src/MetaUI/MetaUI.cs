/*
 * Declares shared MetaUI types: a display-format enum, a collection contract that can be cleared,
 * filled item by item, asked to create new elements and enumerated, a member-inclusion mode with
 * OptIn at zero, a setting-type enum running from None through List, and a change callback for a
 * MetaSetting.
 */
namespace MetaUI
{
    public enum DisplayFormat
    {
        NotSpecified = 0,
        Milliseconds = 1,
        DisplayTime = 2
    }
    public interface ISettingCollection
    {
        string ElementName {
            get;
        }

        void Clear();

        void Insert(object item);

        object CreateElement();

        System.Collections.IEnumerator GetEnumerator();
    }
    public enum MemberInclusion
    {
        OptIn = 0,
        OptOut = 1
    }
    public enum MetaSettingType
    {
        None = 0,
        String = 1,
        Bool = 2,
        Int16 = 3,
        Int32 = 4,
        Int64 = 5,
        UInt16 = 6,
        UInt32 = 7,
        UInt64 = 8,
        Float = 9,
        Double = 10,
        Decimal = 11,
        DateTime = 12,
        Timespan = 13,
        List = 14
    }
    public delegate void SettingChangedHandler(MetaSetting setting);
}
