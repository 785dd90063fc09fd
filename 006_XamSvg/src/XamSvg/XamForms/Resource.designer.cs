#pragma warning disable 1591

namespace XamSvg.XamForms {
    
    
    /// <summary>
    /// Helper class that provides access to all app resources including those into libraries. Some methods in this class rely on reflection and therefore require the Xamarin Android build engine to keep classes and methods.
    /// </summary>
    public partial class Resource {
        
        public partial class Styleable {
            
            private Styleable() {
            }
        }
    }
}
#pragma warning restore 1591
