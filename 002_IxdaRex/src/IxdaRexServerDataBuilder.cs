/*
 * Stores the license, name and formatter passed to its constructor in read-only fields of this
 * sealed ServerDataBuilderBase subclass.
 */
namespace IxdaRex
{
	public sealed class IxdaRexServerDataBuilder : ServerDataBuilderBase
	{
		private readonly Seldevel.Licensing.ILicense _license;

		private readonly string _name;

		private readonly LocalizedFormatter _formatter;

		public IxdaRexServerDataBuilder(Seldevel.Licensing.ILicense license, string name, LocalizedFormatter formatter)
		{
			_license = license;
			_name = name;
			_formatter = formatter;
		}
	}
}
