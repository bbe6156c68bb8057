/*
 * Defines five combinable single-bit flags plus a zero value meaning no flag set.
 */
using System;
using Seldevel.Settings;
using Seldevel.Utils;
namespace IxdaRex
{
    [Flags]
    internal enum DirectoryContext
    {
        managerMap = 0,

        categoryInstance = 1,

        timerPosition = 2,

        captionHandle = 4,

        childTimer = 8,

        managerPosition = 16,

        /// <summary>
        /// Combines 4, 16, 1, 2 and 8, giving 31, so every single bit is set.
        /// </summary>
        nameAvailable = captionHandle | managerPosition | categoryInstance | timerPosition | childTimer
    }
}
