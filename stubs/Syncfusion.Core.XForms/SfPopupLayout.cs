// Stand-in for Syncfusion SfPopupLayout (Syncfusion.Core.XForms): keeps its popup view and open state; Accept/Decline press the popup's buttons.
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
	public enum AnimationMode { SlideOnBottom }
	public enum AppearanceMode { OneButton, TwoButton }
	public enum AutoSizeMode { None, Both }

	public class PopupStyle
	{
		public Color HeaderBackgroundColor { get; set; }
		public double HeaderFontSize { get; set; }
		public FontAttributes HeaderFontAttribute { get; set; }
		public TextAlignment HeaderTextAlignment { get; set; }
		public Color HeaderTextColor { get; set; }
		public Color AcceptButtonTextColor { get; set; }
		public Color AcceptButtonBackgroundColor { get; set; }
		public Color DeclineButtonTextColor { get; set; }
		public Color DeclineButtonBackgroundColor { get; set; }
		public double CornerRadius { get; set; }
		public Color BorderColor { get; set; }
		public double BorderThickness { get; set; }
	}

	public class PopupView : View
	{
		public bool IsFullScreen { get; set; }
		public bool ShowCloseButton { get; set; }
		public string HeaderTitle { get; set; }
		public PopupStyle PopupStyle { get; set; } = new PopupStyle();
		public AnimationMode AnimationMode { get; set; }
		public AppearanceMode AppearanceMode { get; set; }
		public AutoSizeMode AutoSizeMode { get; set; }
		public DataTemplate ContentTemplate { get; set; }
		public string AcceptButtonText { get; set; }
		public ICommand AcceptCommand { get; set; }
		public string DeclineButtonText { get; set; }
		public ICommand DeclineCommand { get; set; }
	}

	public class SfPopupLayout : ContentView
	{
		public PopupView PopupView { get; } = new PopupView();
		/// <summary>
		/// IsOpen only records state here; no popup view is drawn.
		/// </summary>
		public bool IsOpen { get; set; }

		public void Show() => IsOpen = true;

		/// <summary>
		/// The touch-point argument is ignored, so this behaves like Show(); Syncfusion shows the
		/// popup at the touch position instead.
		/// </summary>
		public void Show(bool atTouchPoint) => IsOpen = true;

		/// <summary>Presses the accept button: runs AcceptCommand with this layout as parameter, or closes the popup when there is none.</summary>
		public void Accept() => Press(PopupView.AcceptCommand);

		public void Decline() => Press(PopupView.DeclineCommand);

		void Press(ICommand command)
		{
			if (command == null)
				IsOpen = false;
			else if (command.CanExecute(this))
				command.Execute(this);
		}
	}
}
