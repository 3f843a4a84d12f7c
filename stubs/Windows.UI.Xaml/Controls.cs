// Stand-in for the element tree of Windows' UWP XAML framework, which does not exist here: only the elements and
// members that BRABEREX uses, with no layout, templates or rendering.
using System;
using System.Collections.Generic;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml {
	public class DependencyObject {
		// The elements directly below this one
		internal virtual IReadOnlyList<DependencyObject> VisualChildren => Array.Empty<DependencyObject>();
	}

	public class UIElement : DependencyObject { }

	public class FrameworkElement : UIElement {
		public string Name { get; set; }

		/// <summary>
		/// Finds the element of that name in this one's tree, or null.
		/// </summary>
		public object FindName(string name) {
			if (Name == name) return this;
			foreach (var child in VisualChildren) {
				var found = (child as FrameworkElement)?.FindName(name);
				if (found != null) return found;
			}
			return null;
		}
	}

	public class RoutedEventArgs : EventArgs { }

	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}

namespace Windows.UI.Xaml.Controls {
	public class ContentControl : FrameworkElement {
		public object Content { get; set; }

		internal override IReadOnlyList<DependencyObject> VisualChildren => Content is DependencyObject d ? new[] { d } : base.VisualChildren;
	}

	public class Page : ContentControl { }

	public class Grid : FrameworkElement {
		public List<UIElement> Children { get; } = new List<UIElement>();

		internal override IReadOnlyList<DependencyObject> VisualChildren => Children;
	}

	public class TextBlock : FrameworkElement {
		public string Text { get; set; } = "";
	}

	/// <summary>
	/// This has no children here, unlike UWP, whose template puts a ScrollViewer under it, so
	/// AddMessage finds nothing to scroll.
	/// </summary>
	public class TextBox : FrameworkElement {
		public string Text { get; set; } = "";

		public bool IsReadOnly { get; set; }
	}

	public class Button : ContentControl {
		public event RoutedEventHandler Click;

		internal void OnClick() {
			Click?.Invoke(this, new RoutedEventArgs());
		}
	}

	public class ScrollViewer : ContentControl {
		/// <summary>
		/// Always 0 here; UWP gives the content's height.
		/// </summary>
		public double ExtentHeight { get; }

		/// <summary>
		/// Would scroll to the offsets; with no layout there is nothing to scroll, so the view stays as it is.
		/// </summary>
		public bool ChangeView(double? horizontalOffset, double? verticalOffset, float? zoomFactor) {
			return false;
		}
	}

	public class Frame : ContentControl {
		public event NavigationFailedEventHandler NavigationFailed;

		/// <summary>
		/// Shows a new page of that type; when it can't be made, raises NavigationFailed and returns false.
		/// </summary>
		public bool Navigate(Type sourcePageType, object parameter) {
			try {
				Content = Activator.CreateInstance(sourcePageType);
			} catch (Exception) {
				NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(sourcePageType));
				return false;
			}
			return true;
		}
	}
}

namespace Windows.UI.Xaml.Media {
	public static class VisualTreeHelper {
		public static int GetChildrenCount(DependencyObject reference) {
			return reference.VisualChildren.Count;
		}

		public static DependencyObject GetChild(DependencyObject reference, int childIndex) {
			return reference.VisualChildren[childIndex];
		}
	}
}

namespace Windows.UI.Xaml.Navigation {
	public class NavigationFailedEventArgs : EventArgs {
		public NavigationFailedEventArgs(Type sourcePageType) {
			SourcePageType = sourcePageType;
		}

		public Type SourcePageType { get; }
	}

	public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}

namespace Windows.UI.Xaml.Automation.Peers {
	/// <summary>
	/// Clicks a button as a user would.
	/// </summary>
	public class ButtonAutomationPeer {
		private Button owner;

		public ButtonAutomationPeer(Button owner) {
			this.owner = owner;
		}

		public void Invoke() {
			owner.OnClick();
		}
	}
}
