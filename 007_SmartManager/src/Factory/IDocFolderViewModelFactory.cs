/*
 * Contract for building a DocFolderViewModel, either from a folder code string or from a Folder
 * instance.
 */
using SmartManager.Model;
using SmartManager.ViewModel;
namespace SmartManager.Factory
{
   public interface IDocFolderViewModelFactory
    {
        DocFolderViewModel GetViewModel(string folderCode);
        DocFolderViewModel GetViewModel(Folder folder);
    }
}
