/*
 * Remoting contract returned by the IScreenService page calls. HTML and the serialized strings are
 * tagged members. EditableSettings is settable and WorkingStateData is getter only, so callers
 * change that object in place. The two hooks bracket transport.
 */
using ScreenService;
using Remoting;
using System.Dynamic;
using CoreGraphics;
using Foundation;
using Seldevel.Common;
using MetaUI;
using Seldevel.Controller;
using Seldevel.Model;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ScreenService
{
	[Remoting.Contract(1)]
	public interface IScreenResponse
	{
		[Remoting.Member(1)]
		string HTML { get; set; }
		/// <summary>
		/// SerializedTraits has no typed counterpart in this interface.
		/// </summary>
		[Remoting.Member(2)]
		string SerializedTraits { get; set; }
		[Remoting.Member(4)]
		string SerializedEditableSettings { get; set; }
		[Remoting.Member(5)]
		string SerializedWorkingStateData { get; set; }

		MetaUI.MetaSettings EditableSettings { get; set; }
		ExpandoObject WorkingStateData { get; }

		[Remoting.BeforeSerialize]
		void BeforeSerialize();

		[Remoting.AfterDeserialize]
		void AfterDeserialize();
	}
}
