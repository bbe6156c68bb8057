/*
 * Platform enum; NotSpecified is 0, the default. PathSite exposes one.
 */
namespace Seldevel.Common
{
    public enum ProductOS
    {
        NotSpecified,
        Windows,
        Mac,
        iOS,
        Android,
    }
}
