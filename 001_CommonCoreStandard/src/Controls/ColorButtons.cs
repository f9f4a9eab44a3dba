/*
 * Gives a button one fixed background colour and white text in the constructor; each subclass
 * passes one hex colour.
 */
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Button filled with one colour and white text.
	/// </summary>
	public abstract class ColorButton : Button
	{
		/// <summary>
		/// Sets the colours once; styles or later setters can still overwrite them.
		/// </summary>
		protected ColorButton(Color color)
		{
			BackgroundColor = color;
			TextColor = Color.White;
		}
	}

	public class BlueButton : ColorButton
	{
		public BlueButton() : base(Color.FromHex("#2196F3")) { }
	}

	public class GreenButton : ColorButton
	{
		public GreenButton() : base(Color.FromHex("#4CAF50")) { }
	}

	public class RedButton : ColorButton
	{
		public RedButton() : base(Color.FromHex("#F44336")) { }
	}
}
