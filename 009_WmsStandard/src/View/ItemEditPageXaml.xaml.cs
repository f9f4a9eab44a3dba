/*
 * Specializes the generic edit page for item view models, adding no members of its own.
 */
using WmsStandard.ViewModel;

namespace WmsStandard.View {
  #pragma warning disable 612
  public class ItemEditPageXaml : BaseEditPage<ItemViewModel> {
  #pragma warning restore 612

    /// <summary>
    /// Hands the given view model straight to the base constructor.
    /// </summary>
    public ItemEditPageXaml(ItemViewModel itemViewModel) : base(itemViewModel) {
    }

  }
}
