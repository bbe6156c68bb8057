using Remoting;
using ScreenService;
using MetaUI;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IxdaRex
{
	/// <summary>
	/// Stores information regarding a template instance, intended to be used
	/// as the argument type for a cross-domain invocation (as an IScreenResponse).
	/// </summary>
	[ConstructClass(ConstructType.Unknown)]
	public sealed class BookmarkEventArgs: IScreenResponse
	{
		/// <summary>
		/// The HTML rendered by the template.
		/// </summary>
		public string HTML { get; set; }

		/// <summary>
		/// Gets the traits-specific metadata serialized.
		/// </summary>
		/// <value>The serialized traits data.</value>
		public string SerializedTraits { get; set; }

		/// <summary>
		/// Gets the serialized editable settings metadata.
		/// </summary>
		/// <value>The serialized editable settings.</value>
		public string SerializedEditableSettings { get; set; }

		/// <summary>
		/// Gets the editable view settings.
		/// </summary>
		/// <value>The editable settings.</value>
		public MetaSettings EditableSettings { get; set; }

		/// <summary>
		/// Gets the serialized working state data.
		/// </summary>
		/// <value>The serialized working state data.</value>
		public string SerializedWorkingStateData { get; set; }
			
		/// <summary>
		/// Gets the working state data.
		/// </summary>
		/// <value>The working state data.</value>
		public ExpandoObject WorkingStateData { get; set; }

		/// <summary>
		/// Fills the string fields from the live objects so only strings need to cross the
		/// boundary; a null object becomes an empty string.
		/// </summary>
		public void BeforeSerialize ()
		{
			//we need to serialize certain objects before we transmit
			if (this.WorkingStateData != null)
				this.SerializedWorkingStateData = JsonConvert.SerializeObject(this.WorkingStateData, new ExpandoObjectConverter());
			else
				this.SerializedWorkingStateData = string.Empty;
			
			// EditableSettings goes through its own Serialize call rather than Json.NET, so
			// AfterDeserialize must use the matching MetaSettings.Deserialize.
			if (this.EditableSettings != null)
			{
				this.SerializedEditableSettings = this.EditableSettings.Serialize(false);
			}
			else
				this.SerializedEditableSettings = string.Empty;
		}

		/// <summary>
		/// Reverses BeforeSerialize; both null and empty strings give back null objects, so a null
		/// before sending stays null after.
		/// </summary>
		public void AfterDeserialize ()
		{
			// The ExpandoObjectConverter is needed here too, so nested objects come back as
			// ExpandoObject instead of JObject.
			if (!string.IsNullOrEmpty(this.SerializedWorkingStateData))
				this.WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(this.SerializedWorkingStateData, new ExpandoObjectConverter());
			else
				this.WorkingStateData = null;

			if (!string.IsNullOrEmpty(this.SerializedEditableSettings))
			{
				this.EditableSettings = MetaSettings.Deserialize(this.SerializedEditableSettings);
			}
			else
				this.EditableSettings = null;
		}
	}
}
