using Common.CoreStandard.Controls;
using Belralio.Resources;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    /// <summary>
    /// Страница помощи
    /// </summary>
    [XamlFilePath("View\\Tools\\HelpPage.xaml")]
    public class HelpPage : ContentPage
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        #pragma warning disable 169, CS0108, CS0114
        private global::Common.CoreStandard.Controls.WebBrowser HelpBrowser;
        #pragma warning restore 169, CS0108, CS0114
        
        public HelpPage()
        {
            this.InitializeComponent();
			this.Title = BelralioResources.Help;
			this.HelpBrowser.Link = Settings.Properties.HelpLink;
        }

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery{ AssemblyName = typeof(global::Belralio.View.HelpPage).Assembly.GetName(), ResourcePath = "View/Tools/HelpPage.xaml", Instance = this }))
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


            global::Common.CoreStandard.Controls.WebBrowser __HelpBrowser = new global::Common.CoreStandard.Controls.WebBrowser();
            global::Xamarin.Forms.View helpBrowserView = __HelpBrowser;
            global::Belralio.View.HelpPage __rootElement = this;
            global::Xamarin.Forms.Internals.INameScope nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(__rootElement) ?? new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(__rootElement, nameScope);
            nameScope.RegisterName("HelpBrowser", __HelpBrowser);
            if (helpBrowserView.StyleId == null)
                helpBrowserView.StyleId = ("HelpBrowser");
            this.HelpBrowser = __HelpBrowser;
            ((global::Xamarin.Forms.ContentPage) __rootElement).SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, __HelpBrowser);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__HelpBrowser, new global::System.Uri("View\\Tools\\HelpPage.xaml;assembly=BelralioStandard", global::System.UriKind.RelativeOrAbsolute), 7, 4);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__rootElement, new global::System.Uri("View\\Tools\\HelpPage.xaml;assembly=BelralioStandard", global::System.UriKind.RelativeOrAbsolute), 2, 2);
        }                
        
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Belralio.View.HelpPage));
            this.HelpBrowser = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Common.CoreStandard.Controls.WebBrowser>(this, "HelpBrowser");
        }
    }
}
