/*
 * Routing effect that resolves to a platform effect registered as "Xamarin.BorderEffect".
 */
using Xamarin.Forms;

namespace DranoZo.Effects
{
  public class BorderEffect : RoutingEffect
  {
    public BorderEffect() : base("Xamarin.BorderEffect")
    {
    }
  }
}
