/*
 * Entry subclass that adds no members or behaviour to Entry.
 */
using Xamarin.Forms;

namespace DranoZo.Controls
{
    public class OTPAutoFillControl : Entry
	{
		public OTPAutoFillControl()
		{
			
		}
	}
}
