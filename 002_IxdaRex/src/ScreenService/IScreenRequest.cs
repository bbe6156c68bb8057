/*
 * Remoting contract for a screen request. The members tagged 1 to 4 are all strings. The untagged
 * EditableSettings, WorkingStateData and RequestParams are typed properties, and each has a
 * Serialized string counterpart. The BeforeSerialize and AfterDeserialize hooks are where an
 * implementation keeps each pair in step.
 */
using MetaUI;
using CoreGraphics;
using Foundation;
using Remoting;
using ScreenService;
using Seldevel.Controller;
using Newtonsoft.Json.Linq;
using Seldevel.Common;
using System.Dynamic;
using Newtonsoft.Json;

namespace ScreenService
{
	[Remoting.Contract(1)]
	public interface IScreenRequest
	{
		[Remoting.Member(1)]
		string Page { get; set; }
		[Remoting.Member(2)]
		string SerializedEditableSettings { get; set; }
		MetaUI.MetaSettings EditableSettings { get; set; }
		[Remoting.Member(3)]
		string SerializedWorkingStateData { get; set; }
		/// <summary>
		/// Getter only, so callers add members to the returned ExpandoObject instead of replacing
		/// it.
		/// </summary>
		System.Dynamic.ExpandoObject WorkingStateData { get; }
		[Remoting.Member(4)]
		string SerializedRequestParams { get; set; }
		System.Dynamic.ExpandoObject RequestParams { get; }

		[Remoting.BeforeSerialize]
		void BeforeSerialize();

		[Remoting.AfterDeserialize]
		void AfterDeserialize();
	}
}
