/*
 * Column that starts hidden, bound to the stat name ControlEventArgs matches for Jitter;
 * DirectorySite adds it only under a Professional license, and it sets the ComponentCollection
 * ExitOptions to 45 through a cast.
 */
namespace IxdaRex {
	public sealed class PartitionService : RegistryInfo {
		public static string addressHandle;

		public PartitionService() {
			Name = ContextTree.ReplaceRegistry(2722);
			Caption = ContextTree.ReplaceRegistry(67075);
			MenuCaption = ContextTree.ReplaceRegistry(2722);
			Hint = ContextTree.ReplaceRegistry(67084);
			CanChangeVisible = true;
			SizeAbility = 0.0f;
			StatsNeeded = new string[1] { ContextTree.ReplaceRegistry(2722) };
			Visible = false;
			((ComponentCollection)this).ExitOptions = 45.0f; } } }
