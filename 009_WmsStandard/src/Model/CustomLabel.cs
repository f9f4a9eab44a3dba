/*
 * Xamarin.Forms label that also carries a string Name.
 */
using Xamarin.Forms;

namespace WmsStandard.Model
{
    public class CustomLabel : Label
    {
        public string Name { get; set; }
    }
}
