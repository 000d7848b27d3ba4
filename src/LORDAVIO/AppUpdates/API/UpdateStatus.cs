/*
 * Declares four update statuses, from Unknown to UpdateRequired.
 */
namespace LORDAVIO.AppUpdates.API
{
	public enum UpdateStatus { Unknown, LatestVersion, UpdateAvailable, UpdateRequired }
}
