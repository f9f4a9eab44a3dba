/*
 * Code-behind for an invoice-editing page: construction builds the controls declared in the paired
 * XAML, and each page instance holds its own Utilities object.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartManager.Utils;
using Newtonsoft.Json.Linq;
using SmartManager.Models;
using SmartManager.BusinessLayer;
using SmartManager.Interface;
using Newtonsoft.Json;
using CommonStandard.Core.Http;

namespace SmartManager.View
{
    public partial class EditTaskInvoicePageXaml
    {
        readonly Utilities utilities = new Utilities();

        public EditTaskInvoicePageXaml()
        {
            // Generated from the XAML markup; named controls stay null until this call runs, so
            // code using them must come after it.
            InitializeComponent();
        }
    }
}
