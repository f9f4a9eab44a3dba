/*
 * Shows a small grey caption over a date value and raises OnClick on tap, so the page can open a
 * picker. Bindable Title and Value push their changes into the two labels through showTitle and
 * showValue. The constructor calls showValue once because a property-changed callback does not run
 * for the default value, and without that call the label would start blank instead of
 * NotSpecified.
 */
using System;
using Xamarin.Forms;
using AppResources = SmartManager.Properties.Resources;

namespace SmartManager.Controls
{
    /// <summary>
    /// A titled date field; tapping it raises OnClick, where the page opens its picker.
    /// </summary>
    public class DateTimeView : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(DateTimeView),
            propertyChanged: (b, o, n) => ((DateTimeView)b).showTitle());

        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(DateTime), typeof(DateTimeView), DateTime.MinValue,
            propertyChanged: (b, o, n) => ((DateTimeView)b).showValue());

        /// <summary>
        /// Hidden until showTitle sees a non-empty Title.
        /// </summary>
        readonly Label _title = new Label { FontSize = 12, TextColor = Color.Gray, IsVisible = false };
        readonly Label _value = new Label { TextColor = Color.Black };

        public event EventHandler OnClick;

        public DateTimeView()
        {
            showValue();
            Content = new StackLayout { Spacing = 0, Children = { _title, _value } };
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnClick?.Invoke(this, EventArgs.Empty)) });
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public DateTime Value
        {
            get => (DateTime)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        void showTitle()
        {
            _title.Text = Title;
            _title.IsVisible = !string.IsNullOrEmpty(Title);
        }

        /// <summary>
        /// MinValue means no date and shows NotSpecified. A value at exactly midnight prints as
        /// dd.MM.yyyy, and any other time of day appends HH:mm.
        /// </summary>
        void showValue() => _value.Text = Value == DateTime.MinValue ? AppResources.NotSpecified
            : Value.ToString(Value.TimeOfDay == TimeSpan.Zero ? "dd.MM.yyyy" : "dd.MM.yyyy HH:mm");
    }

    public class SMDateTimeView : DateTimeView
    {
    }
}
