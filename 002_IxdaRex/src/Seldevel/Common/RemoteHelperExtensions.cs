using MetaUI;
using Remoting;
using Seldevel.Common;
using Seldevel.ExceptionManagement;
using IxdaRex;
using IxdaRex;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.ExceptionManagement;
using System;
using Seldevel.Common;

namespace Seldevel.Common
{
	/// <summary>
	/// Registers the custom serializers only once per process. ContractHelper.Init still runs on
	/// every call.
	/// </summary>
	public static class RemoteHelper
	{
		static bool _initialized = false;
		public static void Init(ConstructType type)
		{
			if(!_initialized)
			{
				DriveCollection wcfService = new DriveCollection();
				Serializer.RegisterCustomSerializer<MetaSettings>(new SerializeFunc (SerializeMetaSettings), new DeserializeFunc(DeserializeMetaSettings));
				// ExceptionBundle travels as UTF-8 JSON with no indentation.
				Serializer.RegisterCustomSerializer<Seldevel.ExceptionManagement.ExceptionBundle>(
					obj => {
						var bundle = XmlFileList.IncreaseConfig(obj);
						var json = bundle.ToJson(Newtonsoft.Json.Formatting.None);
						return System.Text.Encoding.UTF8.GetBytes(json);
					},
					(t, b) => {
					var s = System.Text.Encoding.UTF8.GetString(b);
					return Newtonsoft.Json.JsonConvert.DeserializeObject<Seldevel.ExceptionManagement.ExceptionBundle>(s);
				});
				_initialized=true;
			}
			ContractHelper.Init(type);
		}

		/// <summary>
		/// The serialize and deserialize steps must stay symmetric, both using UTF-8 text of
		/// MetaSettings.
		/// </summary>
		public static byte[] SerializeMetaSettings(object obj)
		{
			var ms = ConditionEventArgs.IncreaseConfig(obj);
			var mss = ms.Serialize(false);
			return System.Text.Encoding.UTF8.GetBytes(mss);
		}

		public static object DeserializeMetaSettings(Type type, byte[] bytes)
		{
			var s = System.Text.Encoding.UTF8.GetString(bytes);
			return MetaSettings.Deserialize(s);
		}
	}

}





namespace Seldevel.Common
{
	[Remoting.ConstructClass(Remoting.ConstructType.Client)]
	public class DateTimeRange : IDateTimeRange
	{
		public DateTimeRange(DateTime start, DateTime end)
		{
			Start=start;
			End=end;
		}
		public DateTimeRange()
		{
		}
		public DateTime Start
		{
			get;
			set;
		}
		public DateTime End
		{
			get;
			set;
		}
	}
}
