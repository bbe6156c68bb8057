/*
 * Parameterless delegate returning a read-only list of BitmapInfo.
 */
using System.Collections.Generic;
using MimeKit.Utils;
using Newtonsoft.Json;
using ScreenService;
using Seldevel.Persistence;

namespace IxdaRex
{
	public delegate IReadOnlyList<BitmapInfo> TemplateInvoker ();
}
