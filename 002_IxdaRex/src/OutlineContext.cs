/*
 * Shows a window that renders HTML for a new version and offers three controls: an OK button, a
 * pull-down of reminder choices and a Download button. The reminder controls write a delay date
 * and notify method into the BuilderProvider settings, then close the window. Download streams
 * downloadUrl to a temp file with a progress dialog and unzips it into a fresh temp folder. It
 * then hands ComponentEditor a callback that copies the first .app found over the running bundle,
 * and terminates the application. All handlers work on the inherited window iw and the settings
 * and URL passed to the constructor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using LiteHtmlSharp;
using LocalizationResources;
using IxdaRex.Mac;

namespace IxdaRex
{
	public sealed class OutlineContext : DiskScope
	{
		/// <summary>
		/// Receives the user's reminder choice in OnRemindSelected.
		/// </summary>
		BuilderProvider settings;
		DialogEventArgs htmlView;
		readonly string downloadUrl;

		/// <summary>
		/// The window starts 500 wide and 1 high because its real content size is only set once the
		/// HTML has been laid out.
		/// </summary>
		public OutlineContext(bool manual, string html, string url, BuilderProvider versionSettings) : base(new NSWindow(new CGRect(0, 0, 500, 1), NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false))
		{		
			downloadUrl = url;
			settings = versionSettings;

			iw.Title = ComponentEditor.AppDisplayName;
			iw.StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable;
			iw.ContentView = new FlippedView();

			htmlView = new DialogEventArgs(html);
			htmlView.BundleHelper.RequestedCustom += OnLinkClicked;
			var bounds = iw.ContentView.Bounds;
			// Rendering at the content width lets the document report the height and width it
			// needs.
			htmlView.LiteHtmlContainer.ContextSize = new CGSize(bounds.Width, 1);
			htmlView.LiteHtmlContainer.Document.Render((int)bounds.Width);
			var htmlHeight = htmlView.LiteHtmlContainer.Document.Height();
			var htmlWidth = htmlView.LiteHtmlContainer.Document.Width();
			// Clamps the width into 500..800, so a document reporting 950 gets 800 and one
			// reporting 300 gets 500.
			htmlWidth = (int)Math.Max(Math.Min(htmlWidth, 800), 500);

			htmlView.Frame = new CGRect(0, 0, (nfloat)htmlWidth, (nfloat)htmlHeight);
			iw.ContentView.AddSubview(htmlView);

			var margin = 10;
			var buttonHeight = 30;
			var buttonWidth = 100;
			var popUpWidth = 30;
			// Adds one button row plus a margin above and below, so HTML 400 high gives a content
			// height of 450.
			var contentSize = new CGSize(htmlView.Bounds.Width, htmlHeight + buttonHeight + margin * 2);

			iw.SetContentSize(contentSize);

			// With a 500-wide window the OK button spans x 250..350, the pop-up 350..380 and
			// Download 390..490, all at y = height - 40, which FlippedView places at the bottom.
			var okButton = new NSButton(new CGRect(contentSize.Width - buttonWidth*2 - margin*2 - popUpWidth, contentSize.Height - buttonHeight - margin, buttonWidth, buttonHeight)) { Title = Strings.DialogOkayButton,  BezelStyle = NSBezelStyle.RegularSquare };
			okButton.Activated += OnRemindSelected;
			iw.ContentView.AddSubview(okButton);

			var menu = new NSMenu();
			// A pull-down pop-up shows its first item as the button face, so this empty item is
			// never offered as a choice.
			menu.AddItem(new NSMenuItem (string.Empty));

			// Tags encode the choice: 0 means notify as normal from now, -1 next version, -2
			// never, and positive values are days to wait.
			var item = new NSMenuItem(LocalizationResources.Strings.ShowVersionNotificationDefaultTitle) { Tag = 0 };
			item.Activated += OnRemindSelected;
			menu.AddItem (item);

			item = new NSMenuItem(LocalizationResources.Strings.AlwaysNotifyDownloading) { Tag = -1 };
			item.Activated += OnRemindSelected;
			menu.AddItem (item);

			item = new NSMenuItem(LocalizationResources.Strings.RemindTomorrow) { Tag = 1 };
			item.Activated += OnRemindSelected;
			menu.AddItem (item);

			item = new NSMenuItem(LocalizationResources.Strings.RemindQuater) { Tag = 3 };
			item.Activated += OnRemindSelected;
			menu.AddItem (item);

			item = new NSMenuItem(LocalizationResources.Strings.RemindWeek) { Tag = 7 };
			item.Activated += OnRemindSelected;
			menu.AddItem (item);

			item = new NSMenuItem("Remind me in 14 days") { Tag = 14 };
			item.Activated += OnRemindSelected;
			menu.AddItem (item);

			item = new NSMenuItem(LocalizationResources.Strings.RemindMonth) { Tag = 30 };
			item.Activated += OnRemindSelected;
			menu.AddItem (item);

			item = new NSMenuItem(LocalizationResources.Strings.RemindNever) { Tag = -2 };
			item.Activated += OnRemindSelected;
			menu.AddItem (item);
			
			// The true argument makes this a pull-down, so picking an item fires that item's
			// Activated handler.
			var sPopUpButton = new NSPopUpButton (new CGRect(contentSize.Width - buttonWidth - margin*2 - popUpWidth, contentSize.Height - buttonHeight - margin, popUpWidth, buttonHeight), true){ BezelStyle = NSBezelStyle.RegularSquare, Menu = menu, Title=string.Empty};
			iw.ContentView.AddSubview(sPopUpButton);

			var downloadButton = new NSButton(new CGRect(contentSize.Width - buttonWidth - margin, contentSize.Height - buttonHeight - margin, buttonWidth, buttonHeight)) { Title = LocalizationResources.Strings.Download, BezelStyle = NSBezelStyle.RegularSquare };
			downloadButton.Activated += OnDownloadClicked;
			iw.ContentView.AddSubview(downloadButton);

			CopyResource();
		}

		/// <summary>
		/// Static, so every OutlineContext shares one CheckPlugin value.
		/// </summary>
		protected static DiskScope current = null;
		protected override DiskScope CheckPlugin
		{
			get { return current; }
			set { current = value; }
		}

		/// <summary>
		/// Only the "download" link starts a download; any other link is ignored.
		/// </summary>
		private void OnLinkClicked (string link)
		{
			if (link == "download") {
				OnDownloadClicked (null, null);
			}
		}

		async Task DownloadUpdateAsync ()
		{
			var tempFile = Path.GetTempFileName ();

			var progress = ProgressDialog.Show (false, LocalizationResources.Strings.DownloadProgressCaption, iw);
			var client = new HttpClient ();
			// ResponseHeadersRead returns before the body arrives, so the body can be read in
			// chunks and progress reported.
			var response = await client
				.GetAsync (downloadUrl, HttpCompletionOption.ResponseHeadersRead, progress.CancelTokenSource.Token);

			if (!response.IsSuccessStatusCode) {
				throw new Exception (string.Format (LocalizationResources.Strings.DownloadFileFailed, response.StatusCode));
			} else {
				// Without a Content-Length header the length is -1 and the progress bar is left
				// unchanged.
				var length = response.Content.Headers.ContentLength != null ? response.Content.Headers.ContentLength.Value : -1L;
				var hasLength = length != -1;

				// FileMode.Open works because GetTempFileName has already created the empty file.
				using (var writer = new BinaryWriter (new System.IO.FileStream(tempFile, FileMode.Open, FileAccess.ReadWrite)))
				using (var stream = await response.Content.ReadAsStreamAsync ()) {

					long total = 0;
					const int bufferSize = 150000;

					var buffer = new byte[bufferSize];
					var reading = true;
					while (reading) {
						progress.CancelTokenSource.Token.ThrowIfCancellationRequested ();

						var readTask = stream.ReadAsync (buffer, 0, buffer.Length, progress.CancelTokenSource.Token);
						var read = await readTask;

						if (read == 0)
							reading = false;
						else {
							writer.Write (buffer, 0, read);
							total += read;
							// For example, 300000 of 1200000 bytes gives 25 percent.
							if (hasLength)
								progress.Progress = total * 1.0d / (length * 1.0d) * 100;
						}
					}
					stream.Close ();
					writer.Close ();
				}

				progress.CancelTokenSource.Cancel();

				InstallUpdate (tempFile);
			}
		}

		/// <summary>
		/// Extracts file entries with SharpZipLib and creates each entry's parent folders first;
		/// directory entries are skipped because their folders appear as files are written.
		/// </summary>
		void ExtractZip (string archivePath, string targetDirectory)
		{
			ZipFile zipFile = null;
			try
			{
				System.IO.FileStream archiveStream = File.OpenRead(archivePath);
				zipFile = new ZipFile(archiveStream);
				foreach (ZipEntry entry in zipFile)
				{
					if (!entry.IsFile) {
						continue;         // Ignore directories
					}
					String entryName = entry.Name;

					byte[] buffer = new byte[4096];
					System.IO.Stream entryStream = zipFile.GetInputStream(entry);
					string entryPath = Path.Combine (targetDirectory, entryName);
					string entryDirectory = Path.GetDirectoryName (entryPath);  // Does not end with a slash
					if (entryDirectory.Length > 0) {
						System.IO.Directory.CreateDirectory(entryDirectory);
					}
					string outputPath = entryPath;
					using (System.IO.FileStream output = File.Create(outputPath))
					{
						StreamUtils.Copy (entryStream, output, buffer);
					}
				}
			}
			finally
			{
				if (zipFile != null)
				{
					// Marking the zip as stream owner makes Close also close archiveStream.
					zipFile.IsStreamOwner = true;
					zipFile.Close();
				}
			}
		}

		/// <summary>
		/// Wraps the value in double quotes after escaping backslashes and quotes; null becomes "",
		/// and a"b becomes "a\"b".
		/// </summary>
		static string QuoteArgument (string value)
		{
			return "\"" + (value ?? string.Empty).Replace ("\\", "\\\\").Replace ("\"", "\\\"") + "\"";
		}

		/// <summary>
		/// Runs the unzip command through Process and waits for it; the exit code is not checked.
		/// </summary>
		void RunUnzip (string archivePath, string targetDirectory)
		{
			var startInfo = new ProcessStartInfo {

				CreateNoWindow = true,
				UseShellExecute = false,
				FileName = "unzip",
				RedirectStandardError = true,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				Arguments = string.Join(" ", new string[]{QuoteArgument(archivePath), " -d ", QuoteArgument(targetDirectory)})
			};

			var process = System.Diagnostics.Process.Start (startInfo);
			process.WaitForExit ();
		}

		/// <summary>
		/// Returns true only when unzip exits with status 0; each argument is passed to the process
		/// as a separate entry, without shell quoting.
		/// </summary>
		bool Unzip(string archivePath, string targetDirectory)
		{
			var task = new NSTask ();
			task.LaunchPath = "unzip";
			task.Arguments = new string[] {archivePath, " -d ", targetDirectory};
			task.Launch ();
			task.WaitUntilExit ();
			var status = task.TerminationStatus;
			return status == 0;
		}

		void InstallUpdate(string archivePath)
		{
			// A random folder name keeps this extraction apart from earlier ones.
			var extractDirectory = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName());
			System.IO.Directory.CreateDirectory(extractDirectory);
			var extracted = Unzip (archivePath, extractDirectory);

			// On failure an alert is shown and the application keeps running.
			if (!extracted) {
				var alert = new NSAlert ();
				alert.InformativeText ="解压更新文件出错。";
				alert.RunModal ();
				return;
			}

			// Takes the first .app at the top level; if there is none, indexing throws and
			// OnDownloadClicked reports the exception.
			var appPath = System.IO.Directory.GetDirectories (extractDirectory, "*.app", SearchOption.TopDirectoryOnly) [0];
			ComponentEditor.add_CopyResource (() => ReplaceApplication (appPath));
			ComponentEditor.CloseTextFile ();
			ComponentEditor.EnableFunction ();
			NSApplication.SharedApplication.Terminate (ComponentEditor.Instance);
		}

		/// <summary>
		/// Runs sh, which sleeps two seconds and then ditto-copies the source over the running
		/// bundle; the paths arrive as $1 and $2 with "sh" as $0, so they are never parsed as
		/// script text, and the method does not wait for the copy.
		/// </summary>
		void ReplaceApplication (string sourcePath)
		{
			var task = new NSTask ();
			var targetPath = NSBundle.MainBundle.BundlePath;
			task.LaunchPath = "/bin/sh";
			task.Arguments = new string[] {"-c", "sleep 2; ditto \"$1\" \"$2\"", "sh", sourcePath, targetPath};
			task.Launch ();
		}

		/// <summary>
		/// Being async void, this catches everything itself: cancelling from the progress dialog is
		/// silent and any other error goes to ProcessSite.
		/// </summary>
		async void OnDownloadClicked (object sender, EventArgs e)
		{
			try {
				await DownloadUpdateAsync ();
			} catch (OperationCanceledException) {
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex, false, null, null, null);
			}
		}

		/// <summary>
		/// The OK button is not an NSMenuItem, so it takes tag 0. A positive tag such as 7 sets the
		/// delay to now plus 7 days. Tags -1 and -2 set the method and take the date that
		/// DialogTree.IncreaseConfig writes into a default DateTime.
		/// </summary>
		void OnRemindSelected (object sender, EventArgs e)
		{
			try {
				nint tag = 0;
				if ((sender as NSMenuItem) != null)
					tag = ((NSMenuItem)sender).Tag;
				if (tag == 0) {
					settings.DelayVersionNotificationTill = DateTime.Now;
					settings.NotifyVersionMethod = NotifyVersionMethod.Normal;
				} else if (tag < 0) {
					if (tag == -2) {
						settings.NotifyVersionMethod = NotifyVersionMethod.Never;
					} else if (tag == -1) {
						settings.NotifyVersionMethod = NotifyVersionMethod.NextVersion;
					}
					var till = default(DateTime);
					DialogTree.IncreaseConfig(ref till);
					settings.DelayVersionNotificationTill = till;
				} else {
					settings.DelayVersionNotificationTill = DateTime.Now.AddDays(tag);
					settings.NotifyVersionMethod = NotifyVersionMethod.Normal;
				}
				ComponentEditor.ViewMenuItem();
				iw.Close();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		/// <summary>
		/// IsFlipped puts the origin at the top left, so the HTML at y 0 sits at the top and the
		/// buttons near the bottom.
		/// </summary>
		sealed class FlippedView : NSView
		{
			public FlippedView()
			{}

			public override bool IsFlipped
			{
				get { return true; }
			}
		}
	}
}
