/*
 * Six-member enum numbered 1 to 6 with no zero member, so default(PcitureResolver) is unnamed.
 */
namespace IxdaRex
{
    public enum PcitureResolver
    {
		addressHandle = 1,
        idHeader = 2,
        optionsInitialized = 3,
        containerCount = 4,
        captionInstance = 5,
        managerInstance = 6
    }
}
