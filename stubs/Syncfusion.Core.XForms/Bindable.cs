// Helper of the Syncfusion.Core.XForms stand-ins: declares a bindable property in one line.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms
{
	internal static class Bindable
	{
		public static BindableProperty Create<TOwner, T>(string name, T value = default, Action<TOwner> changed = null) where TOwner : BindableObject =>
			BindableProperty.Create(name, typeof(T), typeof(TOwner), value,
				propertyChanged: changed == null ? null : (BindableProperty.BindingPropertyChangedDelegate)((b, o, n) => changed((TOwner)b)));
	}
}
