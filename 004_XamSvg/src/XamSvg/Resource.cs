#pragma warning disable 1591

namespace XamSvg {
	
	
	// Aapt version 1.0.0.0
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		/// <summary>
		/// Refreshes the resource id fields when the type loads, so the literal values below can be
		/// replaced at runtime.
		/// </summary>
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Attribute {
			
			// aapt resource value: 0x7f010000
			public static int colorMapping = 2130771968;
			
			// aapt resource value: 0x7f010001
			public static int colorMappingDisabled = 2130771969;
			
			// aapt resource value: 0x7f010002
			public static int colorMappingSelected = 2130771970;
			
			// aapt resource value: 0x7f010003
			public static int fillMode = 2130771971;
			
			// aapt resource value: 0x7f010004
			public static int loadAsync = 2130771972;
			
			// aapt resource value: 0x7f010005
			public static int svg = 2130771973;
			
			// aapt resource value: 0x7f010006
			public static int traceEnabled = 2130771974;
			
			/// <summary>
			/// Attribute ids may be remapped here. Styleable.SvgImageView holds the same values and
			/// has to stay in step with them.
			/// </summary>
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// Holds static ids only and is never instantiated.
			/// </summary>
			private Attribute() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f020000
			public static int fill = 2130837504;
			
			// aapt resource value: 0x7f020001
			public static int fit = 2130837505;
			
			// aapt resource value: 0x7f020002
			public static int fit_crop = 2130837506;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Styleable {
			
			// aapt resource value: { 0x010100af,0x0101011e,0x010103ea,0x7f010000,0x7f010001,0x7f010002,0x7f010003,0x7f010004,0x7f010005,0x7f010006 }
			public static int[] SvgImageView = new int[] {
				16842927,
				16843038,
				16843754,
				2130771968,
				2130771969,
				2130771970,
				2130771971,
				2130771972,
				2130771973,
				2130771974};
			
			// aapt resource value: 1
			public static int SvgImageView_android_adjustViewBounds = 1;
			
			// aapt resource value: 2
			public static int SvgImageView_android_autoMirrored = 2;

			// aapt resource value: 0
			public static int SvgImageView_android_gravity = 0;
			
			// aapt resource value: 3
			public static int SvgImageView_colorMapping = 3;
			
			// aapt resource value: 4
			public static int SvgImageView_colorMappingDisabled = 4;
			
			// aapt resource value: 5
			public static int SvgImageView_colorMappingSelected = 5;
			
			// aapt resource value: 6
			public static int SvgImageView_fillMode = 6;
			
			// aapt resource value: 7
			public static int SvgImageView_loadAsync = 7;
			
			// aapt resource value: 8
			public static int SvgImageView_svg = 8;
			
			// aapt resource value: 9
			public static int SvgImageView_traceEnabled = 9;
			
			/// <summary>
			/// Each SvgImageView_* field is an index into the SvgImageView array. If the array
			/// order changes, these indexes have to change with it.
			/// </summary>
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
