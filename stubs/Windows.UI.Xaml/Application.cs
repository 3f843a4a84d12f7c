// Stand-in for Windows' UWP app platform (Windows.UI.Xaml, Windows.ApplicationModel), which does not exist here:
// the host that starts the app and its window, shown and used on the console, and the loading of a component's XAML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml.Automation.Peers;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml {
	public class ApplicationInitializationCallbackParams { }

	public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);

	public class DebugSettings {
		/// <summary>
		/// Setting this has no effect here; in UWP it shows a frame-rate counter.
		/// </summary>
		public bool EnableFrameRateCounter { get; set; }
	}

	public class Application {
		private static readonly XName XamlName = XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml");

		// The app made last, as the host knows it
		private static Application current;

		public Application() {
			current = this;
		}

		public event SuspendingEventHandler Suspending;

		public DebugSettings DebugSettings { get; } = new DebugSettings();

		protected virtual void OnLaunched(LaunchActivatedEventArgs args) {
		}

		/// <summary>
		/// Does the host's part: makes the window and the app and launches it, then stands in for the screen and the user
		/// on the console, a line of input at a time, until the end of input suspends the app.
		/// </summary>
		public static void Start(ApplicationInitializationCallback callback) {
			Window.Current = new Window();
			callback(new ApplicationInitializationCallbackParams());
			var app = current;
			app.OnLaunched(new LaunchActivatedEventArgs());
			Print();
			for (string line; (line = Console.ReadLine()) != null; Print()) {
				int equals = line.IndexOf('=');
				string name = (equals < 0 ? line : line.Substring(0, equals)).Trim();
				var element = Elements(Window.Current.Content).OfType<FrameworkElement>()
					.FirstOrDefault(e => e.Name == name || e is Button b && b.Content as string == name);
				if (element is Button button && equals < 0) {
					new ButtonAutomationPeer(button).Invoke();
				} else if (element is TextBox box && equals >= 0 && !box.IsReadOnly) {
					box.Text = line.Substring(equals + 1);
				} else {
					Console.WriteLine("Nothing to click or type in named " + name);
				}
			}
			app.Suspending?.Invoke(app, new SuspendingEventArgs());
		}

		// Shows the window: each text by its name, each button by its content
		private static void Print() {
			Console.WriteLine("----");
			foreach (var element in Elements(Window.Current.Content)) {
				if (element is TextBlock block) Console.WriteLine(block.Name + ": " + block.Text);
				if (element is TextBox box) Console.WriteLine(box.Name + ": " + box.Text);
				if (element is Button button) Console.WriteLine("[" + button.Content + "]");
			}
		}

		// The element and all below it, from the top down
		private static IEnumerable<DependencyObject> Elements(DependencyObject element) {
			yield return element;
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) {
				foreach (var below in Elements(VisualTreeHelper.GetChild(element, i))) yield return below;
			}
		}

		/// <summary>
		/// Loads the component's own XAML, embedded in its assembly under the file's name.
		/// </summary>
		public static void LoadComponent(object component, Uri resourceLocator) {
			using (var stream = component.GetType().Assembly.GetManifestResourceStream(resourceLocator.AbsolutePath.TrimStart('/'))) {
				Load(component, component, XDocument.Load(stream).Root);
			}
		}

		// Sets the element's attributes on the target: its x:Name into the component's field, string and bool properties,
		// and events to the component's methods; then makes the elements below it and puts them into the target
		private static void Load(object component, object target, XElement element) {
			foreach (var attribute in element.Attributes()) {
				var property = target.GetType().GetProperty(attribute.Name.LocalName);
				var handler = target.GetType().GetEvent(attribute.Name.LocalName);
				if (attribute.Name == XamlName) {
					((FrameworkElement)target).Name = attribute.Value;
					component.GetType().GetField(attribute.Value, BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(component, target);
				} else if (attribute.Name.Namespace != XNamespace.None) {
					continue;
				} else if (property != null && property.PropertyType.IsAssignableFrom(typeof(string))) {
					property.SetValue(target, attribute.Value);
				} else if (property?.PropertyType == typeof(bool)) {
					property.SetValue(target, bool.Parse(attribute.Value));
				} else if (handler != null) {
					handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, attribute.Value));
				}
			}
			foreach (var child in element.Elements()) {
				var type = typeof(Application).Assembly.GetType("Windows.UI.Xaml.Controls." + child.Name.LocalName);
				// An element with no class of that name here is skipped with everything below it;
				// UWP's XAML parser fails the load instead.
				if (type == null) continue;
				var created = (UIElement)Activator.CreateInstance(type);
				Load(component, created, child);
				if (target is Grid grid) grid.Children.Add(created);
				else ((ContentControl)target).Content = created;
			}
		}
	}

	public sealed class Window {
		public static Window Current { get; internal set; }

		public UIElement Content { get; set; }

		/// <summary>
		/// Would bring the window to the front; the console shows only this one.
		/// </summary>
		public void Activate() {
		}
	}
}

namespace Windows.ApplicationModel {
	public class SuspendingDeferral {
		/// <summary>
		/// Tells the host the app is ready to be suspended; the stand-in does not wait for it.
		/// </summary>
		public void Complete() {
		}
	}

	public class SuspendingOperation {
		public SuspendingDeferral GetDeferral() {
			return new SuspendingDeferral();
		}
	}

	public class SuspendingEventArgs : EventArgs {
		public SuspendingOperation SuspendingOperation { get; } = new SuspendingOperation();
	}

	public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);
}

namespace Windows.ApplicationModel.Activation {
	public class LaunchActivatedEventArgs {
		public string Arguments { get; } = "";
	}
}
