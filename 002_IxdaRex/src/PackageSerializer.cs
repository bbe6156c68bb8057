/*
 * Two-value enum numbered implicitly, so Get is 0 and Post is 1.
 */
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Persistence;
using Seldevel.Controller;
using Seldevel.Model;
namespace IxdaRex
{
	public enum PackageSerializer
	{
		Get,
		Post
	}
}
