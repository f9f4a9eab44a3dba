using DLToolkit.Forms.Controls;
using MimeTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Syncfusion.ListView.XForms;
using SmartManager.BusinessLayer;
using SmartManager.Entity;
using SmartManager.Models;
using SmartManager.Services;
using SmartManager.Utils;
using SmartManager.View.Base;
using FreshMvvm;
using SmartManager.View;
using SmartManager.View.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms.Control.Helpers;
using System.Runtime.CompilerServices;
using CommonStandard.Core.Http;

namespace SmartManager.View
{
    /// <summary>
    /// This class is not marked partial and calls no InitializeComponent, so no XAML markup is
    /// loaded into it; any layout must come from EditTaskPageBase.
    /// </summary>
    public class EditDocumentTaskAttachmentPageXaml : EditTaskPageBase
    {
        /// <summary>
        /// The constructor adds no setup of its own beyond the base constructor.
        /// </summary>
        public EditDocumentTaskAttachmentPageXaml()
        {
        }
    }
}
