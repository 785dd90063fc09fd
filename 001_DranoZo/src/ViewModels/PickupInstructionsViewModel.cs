/*
 * Builds the fixed three-page list of pickup instruction slides, each pairing an image file with a
 * swipe hint caption.
 */
using System.Collections.ObjectModel;

namespace DranoZo.ViewModels
{
    public class PickupInstructionsViewModel
    {
        public PickupInstructionsViewModel()
        {
            Instructions = new ObservableCollection<InstructionImage>();
            // The arrows show which swipe directions remain: the first page forward only, the
            // middle page both ways, the last page back only.
            Instructions.Add(new InstructionImage { ImageName = "  Slide »  ", ImageUrl = "pickup1.png" });
            Instructions.Add(new InstructionImage { ImageName = "  « Slide »  ", ImageUrl = "pickup2.png" });
            Instructions.Add(new InstructionImage { ImageName = "  « Slide ", ImageUrl = "pickup3.png" });
        }
        public ObservableCollection<InstructionImage> Instructions { get; set; }
    }
    public class InstructionImage
    {
        public string ImageUrl { get; set; }
        public string ImageName { get; set; }
    }
}
