/*
 * Declares an attachment-editing page type that adds nothing of its own to EditTaskPageBase, so
 * all of its behaviour comes from that base class.
 */
using MimeTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Syncfusion.ListView.XForms;
using SmartManager.View.Base;
using SmartManager.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;

namespace SmartManager.View
{
    public class EditDocumentTaskAttachmentPageXaml : EditTaskPageBase
    {
        /// <summary>
        /// Parameterless constructor with an empty body; only the base constructor's work runs when
        /// the page is created.
        /// </summary>
        public EditDocumentTaskAttachmentPageXaml()
        {
        }
    }
}
