/*
 * Delegate receiving a Jint Engine, a PcitureHelper and a TemplateSerializer.
 */
using Jint;
using LiteHtmlSharp;
using NGraphics;
using ScreenService;
using Seldevel.Controller;

namespace IxdaRex
{
	public delegate void StoreDesigner (Engine engine, PcitureHelper loader, TemplateSerializer result);
}
