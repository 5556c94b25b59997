#pragma warning disable 1591

namespace VelneTia.Mobile.Droid {
    
    
    /// <summary>
    /// Wrapper for resource ids
    /// </summary>
    public partial class Resource {
        
        /// <summary>
        /// Wrapper for styleable ids
        /// </summary>
        public partial class Styleable {
            
            static Styleable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Styleable() {
            }
        }
        
        /// <summary>
        /// Wrapper for xml ids
        /// </summary>
        public class Xml {
            
            // aapt resource value: 0x7f0f0000
            public const int file_paths = 2131755008;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
