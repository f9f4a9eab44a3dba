using SmartManager.View.Base;
using System;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using SmartManager.ViewModel;
using Syncfusion.ListView.XForms;
using SmartManager.Model.Dto;
using Model = SmartManager.Model.Realm;
using Realms;
using SmartManager.Common.Client;
using SmartManager.Model.Enum;
using SmartManager.View.Cell;
using Xamarin.Forms;
using SmartManager.Properties;
using SmartManager.Controls;
using SmartManager.Common.CoreStandard.Models;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    public partial class EditTaskPage : EditTaskPageXaml
    {
        /// <summary>
        /// Drops the comment field's focus after login so the keyboard does not stay raised over
        /// the page.
        /// </summary>
        private void OnLoginSuccess(Common.CoreStandard.ApplicationBase sender)
        {
            commentEditor.Unfocus();
        }

        /// <summary>
        /// Asks for a return reason in a modal page; the task is returned only once a reason is
        /// submitted, so cancelling the modal leaves the task unchanged.
        /// </summary>
        private async void BtnReturn_OnClicked(object o, EventArgs e)
        {
                var page = new ReasonPage(SmartManager.Properties.Resources.IndicateTheReasonForTheReturn, SmartManager.Properties.Resources.IndicateTheReasonForTheReturn);
                page.OnReasonAdded += async (o2, args) =>
                {
                    // The handler is async, so the page stays open while the return request runs;
                    // a failed result leaves the page as it is and the user can try again.
                    var res = await ViewModel.ReturnToExecutor(args.Reason);

                    if (res.Success)
                    {
                        // Reloads the page data before popping it, so the task shows its returned
                        // state before the page closes.
                        OnLoaded();

                        await Navigation.PopAsync();
                    }
                };

                await Navigation.PushModalAsync(page.WithinNavigationPage());
        }

        /// <summary>
        /// Loads the XAML first; every FindByName lookup below depends on the name scope that
        /// loading creates, and returns null for a name not declared there.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::SmartManager.View.EditTaskPage));
            detailsListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::SmartManager.Controls.ListViewEx>(this, "detailsListView");
            resolutionEditor = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Common.CoreStandard.Controls.ExtendedEditorControl>(this, "resolutionEditor");
            dateTimePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Common.CoreStandard.Controls.DateTimePickerView>(this, "dateTimePicker");
            descriptionEditor = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Common.CoreStandard.Controls.ExtendedEditorControl>(this, "descriptionEditor");
            attachmentsListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.ListView.XForms.SfListView>(this, "attachmentsListView");
            commentEditor = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Common.CoreStandard.Controls.ExpandableEditor>(this, "commentEditor");
        }
    }

    public class EditTaskPageXaml : EditTaskPageBase
    {
    }
}
