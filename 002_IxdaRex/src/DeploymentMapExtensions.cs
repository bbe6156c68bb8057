/*
 * Declares a void callback taking a TimeSpan delay, a bool start-trace flag and a DateTime pause
 * threshold.
 */
using System;
using IxdaRex.Mac;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Utils;
namespace IxdaRex
{
    public delegate void DeploymentTree(TimeSpan interhopDelay, bool isStartTrace, System.DateTime forcePausedTreshold);
}
