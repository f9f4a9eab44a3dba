/*
 * Generic base for edit pages over a view model T, offering a tablet flag and an autocomplete
 * helper. The helper writes a picked value into a process item's Content and AutoCompleteContent,
 * runs the overridable CheckFieldValid, and restores the previous button text and values if the
 * check fails.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Wms.ViewModel;
using WmsStandard.Controls;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Resources;
using WmsStandard.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WmsStandard.View
{
    public class BaseEditPage<T> : BaseContentPage<T>, IBaseEditPage where T : BaseViewModel, new()
    {
        public BaseEditPage(T viewModel) : base(viewModel)
        {
        }

        protected bool _isTablet => ApplicationBase.Current.IsTablet;

        /// <summary>
        /// Returns false unless overridden, so with this version every autocomplete choice is
        /// rolled back.
        /// </summary>
        protected virtual async Task<bool> CheckFieldValid(object customObject, bool showMessage = true)
        {
            var result = false;

            return result;
        }

        protected async Task<bool> CheckAutocompleteFieldValidAsync(object autoCompleteObject,
                                                                    AutoCompleteButton autoCompleteButton,
                                                                    IProcess currentItem,
                                                                    string currentFieldName)
        {
            // Other parameter types, or a missing button or item, are accepted without changing
            // anything.
            if (!(autoCompleteObject is NewAutoCompletePageParams paramsObject) || autoCompleteButton == null ||
                currentItem == null)
            {
                return true;
            }

            if (paramsObject.AssignedValue is AutoCompleteValue autoCompleteValue)
            {
                var oldText = autoCompleteButton.Text;
                autoCompleteButton.Text = autoCompleteValue.Name;

                // When the dictionaries or the field are missing, an alert is shown and true is
                // returned, with the button already showing the new name.
                if (currentItem.AutoCompleteContent == null || currentItem.Content == null)
                {
                    await UserDialogs.Instance.AlertAsync(WmsResources.CheckValidLogic, null, WmsResources.Ok);
                    return true;
                }

                if (!currentItem.Content.TryGetValue(currentFieldName, out var oldContent))
                {
                    await UserDialogs.Instance.AlertAsync(WmsResources.CheckValidLogic, null, WmsResources.Ok);
                    return true;
                }

                // Remembers whether a display name existed, so the rollback can either restore it
                // or remove the new entry.
                var hadOldValue = currentItem.AutoCompleteContent.TryGetValue(currentFieldName, out var oldValue);
                // Code goes to Content and Name to AutoCompleteContent: a value with Code "A1" and
                // Name "Aisle 1" stores "A1" and shows "Aisle 1".
                currentItem.Content[currentFieldName] = autoCompleteValue.Code;
                currentItem.AutoCompleteContent[currentFieldName] = autoCompleteValue.Name;
                var valid = await CheckFieldValid(autoCompleteButton);
                if (valid)
                {
                    return true;
                }

                autoCompleteButton.Text = oldText;
                currentItem.Content[currentFieldName] = oldContent;
                // The old display name is restored if one existed; otherwise the new name is
                // removed from AutoCompleteContent.
                if (hadOldValue)
                {
                    currentItem.AutoCompleteContent[currentFieldName] = oldValue;
                }
                else
                {
                    currentItem.AutoCompleteContent.Remove(currentFieldName);
                }

                return false;
            }

            // An AssignedValue that is not an AutoCompleteValue is accepted unchanged.
            return true;
        }
    }
}
