/*
 * Shows a tappable user field: a grey caption, then a row with a 32×32 photo and the user's name.
 * The Title and Photo callbacks write straight into their views, while UserName goes through
 * showName, so an empty name shows NotSpecified. The constructor calls showName once because the
 * default value raises no change callback. UsersCollection only stores the list for the page;
 * nothing here reads it.
 */
using System;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Xamarin.Forms;
using AppResources = SmartManager.Properties.Resources;

namespace SmartManager.Controls
{
    /// <summary>
    /// A titled user field with the user's photo; tapping it raises OnClick, where the page opens the user list.
    /// </summary>
    public class SMChooseUserView : ContentView
    {
        /// <summary>
        /// The caption comes straight from the new value, and the label has no visibility toggle,
        /// so a null Title leaves an empty but visible line.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SMChooseUserView),
            propertyChanged: (b, o, n) => ((SMChooseUserView)b)._title.Text = (string)n);

        public static readonly BindableProperty UserNameProperty = BindableProperty.Create(nameof(UserName), typeof(string), typeof(SMChooseUserView),
            propertyChanged: (b, o, n) => ((SMChooseUserView)b).showName());

        /// <summary>
        /// The string converts implicitly to an ImageSource: an absolute non-file URI loads from
        /// the web, and anything else is read as a file.
        /// </summary>
        public static readonly BindableProperty PhotoProperty = BindableProperty.Create(nameof(Photo), typeof(string), typeof(SMChooseUserView),
            propertyChanged: (b, o, n) => ((SMChooseUserView)b)._photo.Source = (string)n);

        /// <summary>
        /// No default and no callback; it holds whatever the page binds.
        /// </summary>
        public static readonly BindableProperty UsersCollectionProperty = BindableProperty.Create(nameof(UsersCollection), typeof(ObservableCollectionFast<User>), typeof(SMChooseUserView));

        readonly Label _title = new Label { FontSize = 12, TextColor = Color.Gray };
        readonly Label _name = new Label { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center };
        readonly Image _photo = new Image { WidthRequest = 32, HeightRequest = 32 };

        public event EventHandler OnClick;

        public SMChooseUserView()
        {
            showName();
            Content = new StackLayout
            {
                Spacing = 0,
                Children = { _title, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _photo, _name } } }
            };
            // The gesture sits on the whole view, so a tap on the caption, photo or name raises
            // OnClick with this view as sender.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnClick?.Invoke(this, EventArgs.Empty)) });
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string UserName
        {
            get => (string)GetValue(UserNameProperty);
            set => SetValue(UserNameProperty, value);
        }

        public string Photo
        {
            get => (string)GetValue(PhotoProperty);
            set => SetValue(PhotoProperty, value);
        }

        /// <summary>
        /// The users the page lets the user choose from.
        /// </summary>
        public ObservableCollectionFast<User> UsersCollection
        {
            get => (ObservableCollectionFast<User>)GetValue(UsersCollectionProperty);
            set => SetValue(UsersCollectionProperty, value);
        }

        void showName() => _name.Text = string.IsNullOrEmpty(UserName) ? AppResources.NotSpecified : UserName;
    }
}
