/*
 * A list of detail rows under a header. HasDate is set separately from Date.
 */
using Common.CoreStandard.Tools;

namespace SmartManager.ViewModel
{
    public class DetailsGroupViewModel : ObservableCollectionFast<DetailViewModel>
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Date { get; set; }
        public bool HasDate { get; set; }
    }
}
