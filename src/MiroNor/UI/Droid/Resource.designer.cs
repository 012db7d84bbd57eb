#pragma warning disable 1591

namespace MiroNor.UI.Droid {
    
    
    public partial class Resource {
        public partial class Styleable {
            
            private Styleable() {
            }
        }
        
        public class Xml {
            
            public static int device_admin_policies;
            
            public static int image_share_filepaths;
            
            public static int standalone_badge;
            
            public static int standalone_badge_gravity_bottom_end;
            
            public static int standalone_badge_gravity_bottom_start;
            
            public static int standalone_badge_gravity_top_start;
            
            public static int standalone_badge_offset;
            
            public static int xamarin_essentials_fileprovider_file_paths;
            
            static Xml() {
                device_admin_policies = 2131886080;
                image_share_filepaths = 2131886081;
                standalone_badge = 2131886082;
                standalone_badge_gravity_bottom_end = 2131886083;
                standalone_badge_gravity_bottom_start = 2131886084;
                standalone_badge_gravity_top_start = 2131886085;
                standalone_badge_offset = 2131886086;
                xamarin_essentials_fileprovider_file_paths = 2131886087;
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
