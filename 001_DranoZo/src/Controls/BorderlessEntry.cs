/*
 * Entry subclass that adds no members or behavior of its own.
 */
using Xamarin.Forms;

namespace DranoZo.Controls
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
        }
    }
}
