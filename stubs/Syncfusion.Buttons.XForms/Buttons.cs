// Stand-in for Syncfusion SfButton, ToggleButton, SfCheckBox and SfChipGroup (Syncfusion.Buttons.XForms).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
	public enum Alignment { Left, Top, Right, End }
	/// <summary>
	/// Only Action exists here, and Type changes nothing in this stub, while Syncfusion's
	/// SfChipsType also offers Input, Choice and Filter chips with their own selection behaviour.
	/// </summary>
	public enum SfChipsType { Action }

	public class SfButton : Button
	{
		public static readonly BindableProperty PressedBackgroundColorProperty =
			BindableProperty.Create(nameof(PressedBackgroundColor), typeof(Color), typeof(SfButton), Color.Default);

		public Color PressedBackgroundColor { get => (Color)GetValue(PressedBackgroundColorProperty); set => SetValue(PressedBackgroundColorProperty, value); }
		public TextAlignment HorizontalTextAlignment { get; set; } = TextAlignment.Center;
		public TextAlignment VerticalTextAlignment { get; set; } = TextAlignment.Center;
		/// <summary>
		/// ShowIcon, ImageAlignment and BackgroundImage are only stored in this stub, while
		/// Syncfusion's SfButton draws its icon and background image from them.
		/// </summary>
		public bool ShowIcon { get; set; }
		public Alignment ImageAlignment { get; set; }
		public ImageSource BackgroundImage { get; set; }
	}

	public class StateChangedEventArgs : EventArgs
	{
		public bool? IsChecked { get; internal set; }
	}

	/// <summary>A button that flips IsChecked when clicked and reports every change through StateChanged.</summary>
	public class ToggleButton : SfButton
	{
		public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(ToggleButton), false, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((ToggleButton)b).StateChanged?.Invoke(b, new StateChangedEventArgs { IsChecked = (bool?)n }));

		public ToggleButton()
		{
			Clicked += (s, e) => IsChecked = IsChecked != true;
		}

		public event EventHandler<StateChangedEventArgs> StateChanged;

		public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
	}

	public class SfCheckBox : ToggleButton
	{
		// Declared on Button: XAML looks the property up by name on the declaring type, where SfCheckBox's own would be ambiguous.
		public static readonly new BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(Button), 0d);

		public new double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
	}

	/// <summary>Realises one chip (an SfButton) per item of ItemsSource inside ChipLayout.</summary>
	public class SfChipGroup : ContentView
	{
		public static readonly BindableProperty ItemsSourceProperty = Create<IEnumerable>(nameof(ItemsSource));
		public static readonly BindableProperty DisplayMemberPathProperty = Create<string>(nameof(DisplayMemberPath));
		public static readonly BindableProperty TypeProperty = Create(nameof(Type), SfChipsType.Action);
		public static readonly BindableProperty ChipLayoutProperty = Create<Layout<View>>(nameof(ChipLayout));
		public static readonly BindableProperty ChipPaddingProperty = Create<Thickness>(nameof(ChipPadding));
		public static readonly BindableProperty ChipBackgroundColorProperty = Create(nameof(ChipBackgroundColor), Color.Default);
		public static readonly BindableProperty ChipTextColorProperty = Create(nameof(ChipTextColor), Color.Default);
		public static readonly BindableProperty ChipBorderColorProperty = Create(nameof(ChipBorderColor), Color.Default);
		public static readonly BindableProperty ChipBorderWidthProperty = Create<double>(nameof(ChipBorderWidth));
		public static readonly BindableProperty ChipTextSizeProperty = Create(nameof(ChipTextSize), 14d);
		public static readonly BindableProperty ItemHeightProperty = Create(nameof(ItemHeight), -1d);
		public static readonly BindableProperty CommandProperty = Create<ICommand>(nameof(Command));

		INotifyCollectionChanged _observed;

		public event EventHandler ChipClicked;

		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
		public SfChipsType Type { get => (SfChipsType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
		public Layout<View> ChipLayout { get => (Layout<View>)GetValue(ChipLayoutProperty); set => SetValue(ChipLayoutProperty, value); }
		public Thickness ChipPadding { get => (Thickness)GetValue(ChipPaddingProperty); set => SetValue(ChipPaddingProperty, value); }
		public Color ChipBackgroundColor { get => (Color)GetValue(ChipBackgroundColorProperty); set => SetValue(ChipBackgroundColorProperty, value); }
		public Color ChipTextColor { get => (Color)GetValue(ChipTextColorProperty); set => SetValue(ChipTextColorProperty, value); }
		public Color ChipBorderColor { get => (Color)GetValue(ChipBorderColorProperty); set => SetValue(ChipBorderColorProperty, value); }
		public double ChipBorderWidth { get => (double)GetValue(ChipBorderWidthProperty); set => SetValue(ChipBorderWidthProperty, value); }
		public double ChipTextSize { get => (double)GetValue(ChipTextSizeProperty); set => SetValue(ChipTextSizeProperty, value); }
		public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

		void Realise()
		{
			if (_observed != ItemsSource)
			{
				if (_observed != null)
					_observed.CollectionChanged -= OnItemsChanged;
				_observed = ItemsSource as INotifyCollectionChanged;
				if (_observed != null)
					_observed.CollectionChanged += OnItemsChanged;
			}
			var layout = ChipLayout ?? (Layout<View>)(Content as FlexLayout ?? new FlexLayout { Wrap = FlexWrap.Wrap });
			Content = layout;
			layout.Children.Clear();
			if (ItemsSource == null)
				return;
			foreach (var item in ItemsSource)
			{
				// Each chip is a plain SfButton in this stub, whereas Syncfusion's SfChipGroup
				// creates SfChip items.
				var chip = new SfButton
				{
					Text = string.IsNullOrEmpty(DisplayMemberPath) ? item?.ToString() : item?.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString(),
					Padding = ChipPadding,
					BackgroundColor = ChipBackgroundColor,
					TextColor = ChipTextColor,
					BorderColor = ChipBorderColor,
					BorderWidth = ChipBorderWidth,
					FontSize = ChipTextSize,
					HeightRequest = ItemHeight
				};
				chip.Clicked += (s, e) =>
				{
					ChipClicked?.Invoke(s, EventArgs.Empty);
					if (Command?.CanExecute(item) == true)
						Command.Execute(item);
				};
				layout.Children.Add(chip);
			}
		}

		void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Realise();

		static BindableProperty Create<T>(string name, T value = default) =>
			BindableProperty.Create(name, typeof(T), typeof(SfChipGroup), value, propertyChanged: (b, o, n) => ((SfChipGroup)b).Realise());
	}
}
