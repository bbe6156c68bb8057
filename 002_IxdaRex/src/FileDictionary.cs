/*
 * Defines a public enum of three values numbered 0, 1 and 2.
 */
namespace IxdaRex
{
    public enum FileDictionary
    {
        managerMap = 0,
        categoryInstance = 1,
        timerPosition = 2
    }
}
