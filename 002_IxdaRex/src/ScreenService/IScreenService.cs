/*
 * Both page calls map an IScreenRequest to an IScreenResponse; resources are fetched by name.
 */
namespace ScreenService
{
	public interface IScreenService
	{
		IScreenResponse GetPage (IScreenRequest request);
		IScreenResponse DoAction (IScreenRequest request);
		byte[] GetBinaryResource(string resourceName);
		string GetStringResource(string resourceName);
	}
}
