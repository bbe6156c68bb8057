using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Seldevel.Licensing;

namespace IxdaRex
{
	/// <summary>
	/// Shares a session: posts the graph image and the saved session to the share address held in
	/// the application settings (ShareUrl) and returns the page address the reply names.
	/// </summary>
	public sealed class ComponentAttribute : TreeNodeManager
	{
		readonly ILicense license;
		readonly string version;
		readonly MenuItemSet sessionSaver;

		public ComponentAttribute(ILicense license, string version, MenuItemSet sessionSaver)
		{
			this.license = license;
			this.version = version;
			this.sessionSaver = sessionSaver;
		}

		/// <summary>
		/// The reply body is the address of the shared page; an empty reply means nothing was shared.
		/// </summary>
		public async Task<string> IncreaseConfig(System.IO.MemoryStream package, ToolbarQueue theDelegate)
		{
			string url = ComponentEditor.PlatformSettings.ShareUrl;
			if (string.IsNullOrWhiteSpace(url))
				throw new InvalidOperationException("No share address is set (ShareUrl).");

			byte[] session = await sessionSaver.IncreaseConfig(theDelegate.CollectorId, license);

			using (var client = new HttpClient())
			using (var content = new MultipartFormDataContent()) {
				content.Add(new StringContent(version ?? string.Empty), "version");
				content.Add(new StringContent(theDelegate.TargetHost?.PreferredName ?? string.Empty), "target");
				content.Add(new ByteArrayContent(package.ToArray()), "image", "image.png");
				content.Add(new ByteArrayContent(session ?? new byte[0]), "session", "session.pp2");

				HttpResponseMessage response = await client.PostAsync(url, content);
				response.EnsureSuccessStatusCode();
				string text = await response.Content.ReadAsStringAsync();
				return text?.Trim();
			}
		}
	}
}
