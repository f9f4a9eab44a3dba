/*
 * Code-behind for a popup page whose constructor takes a DocumentProcess and builds the controls
 * declared in the paired XAML markup; construction does nothing else.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartManager.Models;
using SmartManager.BusinessLayer;
using Newtonsoft.Json.Linq;
using Syncfusion.Data;
using FreshMvvm;
using SmartManager.Services;
using SmartManager.Entity;
using EUSignStandard.Models;
using SmartManager.Services.EUSignSubService;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using MimeType = MimeTypes;
using CommonStandard.Common;
using CommonStandard.Model;
using SmartManager.View.Model;
using static SmartManager.Utils.CommonUtils;
using SmartManager.Interface;

namespace SmartManager.View.Popup
{
    public partial class AddDocumentInstancePopUp
    {

        public AddDocumentInstancePopUp(DocumentProcess documentProcess)
        {
            // Loads the XAML-defined layout; any code that touches named controls must come after
            // this call.
            InitializeComponent();
        }
    }
}
