using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls.Bindings
{
	/// <summary>
	/// Collects bindings and a converter in code, then gives the binding that combines them for a target.
	/// </summary>
	public class MultiBinding
	{
		public IMultiValueConverter Converter { get; set; }

		public IList<BindingBase> Bindings { get; } = new List<BindingBase>();

		public BindingBase ProvideValue(BindableObject target) =>
			new Xamarin.Forms.MultiBinding { Converter = Converter, Bindings = new List<BindingBase>(Bindings) };
	}
}
