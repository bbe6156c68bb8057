using System;
using System.Timers;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Utils;
using Seldevel.Persistence;
using AverageJitter = System.Tuple<float?, float>;
namespace IxdaRex
{
}
