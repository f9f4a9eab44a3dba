using WmsStandard.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WmsStandard.View
{
    public class ProcessEditPageXaml : BaseEditPage<ProcessViewModel>
    {
        /// <summary>
        /// Instance is only valid with a ProcessViewModel, handed unchanged to BaseEditPage.
        /// </summary>
        public ProcessEditPageXaml(ProcessViewModel processViewModel) : base(processViewModel) { }


    }
}
