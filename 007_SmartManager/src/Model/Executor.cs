/*
 * User copy that also carries a role, with a chip color looked up from application resources.
 */
using Common.CoreStandard.Model;
using Xamarin.Forms;

namespace SmartManager.Model
{
    public class Executor : User
    {
        public Executor() { }

        public Executor(User user)
        {
            Id = user.Id;
            Name = user.Name;
            PhotoName = user.PhotoName;
        }

        public string Role { get; set; } // EXECUTOR/COEXECUTOR

        /// <summary>
        /// Role "EXECUTOR" picks MainColor; any other value, null included, picks CoExecutorColor.
        /// </summary>
        public Color ChipColor =>
            (Color)Common.CoreStandard.ApplicationBase.Current.Resources[Role == "EXECUTOR" ? "MainColor" : "CoExecutorColor"];
    }
}
