namespace RebootLib.Models
{
	/// <summary>
	/// One flag per reboot check: in the settings, which checks run; as a result, which found a
	/// pending restart.
	/// </summary>
	public class Checks
	{
		public bool ComponentBasedServicing { get; set; }
		public bool WindowsUpdate { get; set; }
		public bool PendingFileRenameOperations { get; set; }
		public bool ConfigMgrClient { get; set; }

		public bool AnyTrue => this.ComponentBasedServicing || this.WindowsUpdate || this.PendingFileRenameOperations || this.ConfigMgrClient;
	}
}
