/*
 * Contract exposing a ProjectInfo as JSEngine and a LiteHtmlSharp Container, plus two void
 * methods.
 */
using LiteHtmlSharp;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Settings.Server;

namespace IxdaRex
{
	public interface PageStream
	{
		void RebuildControl (string level);
		ProjectInfo JSEngine { get; }
		Container LiteHtmlContainer { get; }

		void IncreaseConfig ();
	}
}
