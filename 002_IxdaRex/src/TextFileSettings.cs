/*
 * Exposed by PartitionType as AggregateSampleRequests. Its methods take a try count, a cycle
 * schedule with solutions and color indexes, or a squad ID.
 */
using System;
using Seldevel.Controller;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Remoting;
using ScreenService;
using Seldevel.Alerts;
using Seldevel.Model;

namespace IxdaRex
{
	public interface TextFileSettings
	{
		DomainScope CheckPlugin (int netTries);
		void EnableFunction (int cycles, DateTime startTime, TimeSpan wallFillerInterval, IEnumerable<MenuEditor> solutions, IEnumerable<int> CustomColorIndexes);
		ProjectAttribute CopyResource (int squadID);
		void IncreaseConfig (int squadID);
	}
}
