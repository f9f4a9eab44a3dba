using Common.CoreStandard.Controls;
using Belralio.Resources;
using Belralio.ViewModel;
using Acr.UserDialogs;
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    /// <summary>
    /// Класс страницы обратной связи
    /// </summary>
    [XamlFilePath("View\\Tools\\FeedbackPage.xaml")]
    public class FeedbackPage : FeedbackPageXaml
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        #pragma warning disable 169, CS0108, CS0114
        private global::Xamarin.Forms.Picker MessageTypesPicker;
        #pragma warning restore 169, CS0108, CS0114
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        #pragma warning disable 169, CS0108, CS0114
        private global::Common.CoreStandard.Controls.ExpandableEditor MessageText;
        #pragma warning restore 169, CS0108, CS0114
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        #pragma warning disable 169, CS0108, CS0114
        private global::Xamarin.Forms.Button SendButton;
        #pragma warning restore 169, CS0108, CS0114
        
        public FeedbackPage()
        {
            this.InitializeComponent();
			this.SendButton.Clicked += (sender, arguments) =>
			{
				this.ViewModel.Send(this.MessageTypesPicker.SelectedIndex, this.MessageText.Text);
				this.MessageText.Text = string.Empty;
				UserDialogs.Instance.Toast(BelralioResources.Message + " " + BelralioResources.IsSent);
			};
			this.loadAppeals();
			this.Title = BelralioResources.Send + " " + BelralioResources.MessageLowerCase;
        }

		private async void loadAppeals()
		{
			var appeals = await this.ViewModel.LoadAppeals();

			foreach (var appeal in appeals)
			{
				this.MessageTypesPicker.Items.Add(appeal);
			}

			this.MessageTypesPicker.SelectedIndex = 0;
		}

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery{ AssemblyName = typeof(global::Belralio.View.FeedbackPage).Assembly.GetName(), ResourcePath = "View/Tools/FeedbackPage.xaml", Instance = this }))
            {
                this.__InitComponentRuntime();
                return;
            }

        if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null)
            {
                var resourceStream = global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType());
                if (resourceStream != null) {
                    this.__InitComponentRuntime();
                    return;
                }
            }


            global::Xamarin.Forms.Xaml.BindingExtension titleBindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();

            global::Xamarin.Forms.Picker __MessageTypesPicker = new global::Xamarin.Forms.Picker();
            global::Xamarin.Forms.View messageTypesPickerView = __MessageTypesPicker;
            global::Common.CoreStandard.Controls.ExpandableEditor __MessageText = new global::Common.CoreStandard.Controls.ExpandableEditor();
            global::Xamarin.Forms.View messageTextView = __MessageText;
            string sendText = BelralioResources.Send;
            global::Xamarin.Forms.Button __SendButton = new global::Xamarin.Forms.Button();
            global::Xamarin.Forms.View sendButtonView = __SendButton;
            global::Xamarin.Forms.StackLayout __SingleLayout = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.VisualElement layoutElement = __SingleLayout;
            global::Belralio.View.FeedbackPage __rootElement = this;
            global::System.IServiceProvider serviceProvider = (global::System.IServiceProvider)null;
            global::Xamarin.Forms.Internals.INameScope nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(__rootElement) ?? new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(__rootElement, nameScope);
            nameScope.RegisterName("MessageTypesPicker", __MessageTypesPicker);
            if (messageTypesPickerView.StyleId == null)
                messageTypesPickerView.StyleId = ("MessageTypesPicker");
            nameScope.RegisterName("MessageText", __MessageText);
            if (messageTextView.StyleId == null)
                messageTextView.StyleId = ("MessageText");
            nameScope.RegisterName("SendButton", __SendButton);
            if (sendButtonView.StyleId == null)
                sendButtonView.StyleId = ("SendButton");
            this.MessageTypesPicker = __MessageTypesPicker;
            this.MessageText = __MessageText;
            this.SendButton = __SendButton;
            titleBindingExtension.Path = "Title";
            global::Xamarin.Forms.BindingBase titleBinding = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)titleBindingExtension).ProvideValue(serviceProvider);
            __rootElement.SetBinding(global::Xamarin.Forms.Page.TitleProperty, titleBinding);
            layoutElement.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10.0, 5.0));
            messageTypesPickerView.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
            messageTypesPickerView.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
            __SingleLayout.Children.Add(__MessageTypesPicker);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__MessageTypesPicker, new global::System.Uri("View\\Tools\\FeedbackPage.xaml;assembly=BelralioStandard", global::System.UriKind.RelativeOrAbsolute), 12, 5);
            messageTextView.SetValue(global::Xamarin.Forms.Editor.PlaceholderProperty, "Введите сообщение");
            __SingleLayout.Children.Add(__MessageText);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__MessageText, new global::System.Uri("View\\Tools\\FeedbackPage.xaml;assembly=BelralioStandard", global::System.UriKind.RelativeOrAbsolute), 16, 5);
            sendButtonView.SetValue(global::Xamarin.Forms.Button.TextProperty, sendText);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(sendText, new global::System.Uri("View\\Tools\\FeedbackPage.xaml;assembly=BelralioStandard", global::System.UriKind.RelativeOrAbsolute), 21, 5);
            __SingleLayout.Children.Add(__SendButton);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__SendButton, new global::System.Uri("View\\Tools\\FeedbackPage.xaml;assembly=BelralioStandard", global::System.UriKind.RelativeOrAbsolute), 19, 5);
            ((global::Xamarin.Forms.ContentPage) __rootElement).SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, __SingleLayout);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__SingleLayout, new global::System.Uri("View\\Tools\\FeedbackPage.xaml;assembly=BelralioStandard", global::System.UriKind.RelativeOrAbsolute), 10, 4);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__rootElement, new global::System.Uri("View\\Tools\\FeedbackPage.xaml;assembly=BelralioStandard", global::System.UriKind.RelativeOrAbsolute), 2, 2);
        }                
        
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Belralio.View.FeedbackPage));
            this.MessageTypesPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Picker>(this, "MessageTypesPicker");
            this.MessageText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Common.CoreStandard.Controls.ExpandableEditor>(this, "MessageText");
            this.SendButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "SendButton");
        }
    }
}
