// Stand-in for Application Insights' UWP start-up (package Microsoft.ApplicationInsights.WindowsApps),
// which is not served here and whose telemetry service is not reachable: it sends nothing.
using System.Threading.Tasks;

namespace Microsoft.ApplicationInsights {
	/// <summary>
	/// What the telemetry would collect.
	/// </summary>
	[System.Flags]
	public enum WindowsCollectors {
		Metadata = 1,
		Session = 2
	}

	public static class WindowsAppInitializer {
		/// <summary>
		/// Would start collecting; the stand-in has no service to send to.
		/// </summary>
		public static Task InitializeAsync(WindowsCollectors collectors) {
			return Task.CompletedTask;
		}
	}
}
