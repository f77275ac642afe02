namespace Obrefen.CalveLor.Installer.Support.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obrefen.CalveLor.Installer.Support.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap error_16 {
            get {
                object obj = ResourceManager.GetObject("error_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap error_24 {
            get {
                object obj = ResourceManager.GetObject("error_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap error_32 {
            get {
                object obj = ResourceManager.GetObject("error_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string IDS_CANCEL_QUESTION {
            get {
                return ResourceManager.GetString("IDS_CANCEL_QUESTION", resourceCulture);
            }
        }
        
        internal static string IDS_CANCEL_QUESTION_REMOVE {
            get {
                return ResourceManager.GetString("IDS_CANCEL_QUESTION_REMOVE", resourceCulture);
            }
        }
        
        internal static string IDS_JOBOPTIONSNOTFOUND {
            get {
                return ResourceManager.GetString("IDS_JOBOPTIONSNOTFOUND", resourceCulture);
            }
        }
        
        internal static string IDS_UG_INVALIDUSER {
            get {
                return ResourceManager.GetString("IDS_UG_INVALIDUSER", resourceCulture);
            }
        }
        
        internal static string IDS_UG_NAMESMATCH {
            get {
                return ResourceManager.GetString("IDS_UG_NAMESMATCH", resourceCulture);
            }
        }
        
        internal static string IDS_UG_NOLOGON {
            get {
                return ResourceManager.GetString("IDS_UG_NOLOGON", resourceCulture);
            }
        }
        
        internal static string IDS_UG_NOMATCH {
            get {
                return ResourceManager.GetString("IDS_UG_NOMATCH", resourceCulture);
            }
        }
        
        internal static string IDS_UG_NONAME {
            get {
                return ResourceManager.GetString("IDS_UG_NONAME", resourceCulture);
            }
        }
        
        internal static string IDS_UG_NOPASSWORD {
            get {
                return ResourceManager.GetString("IDS_UG_NOPASSWORD", resourceCulture);
            }
        }
        
        internal static string IDS_UG_NOTADDEDTOGROUP {
            get {
                return ResourceManager.GetString("IDS_UG_NOTADDEDTOGROUP", resourceCulture);
            }
        }
        
        internal static string IDS_UG_POLICYCONFLICT {
            get {
                return ResourceManager.GetString("IDS_UG_POLICYCONFLICT", resourceCulture);
            }
        }
        
        internal static string IDS_UG_USERCREATION_FAILED {
            get {
                return ResourceManager.GetString("IDS_UG_USERCREATION_FAILED", resourceCulture);
            }
        }
        
        internal static string IDS_WARNING_1602 {
            get {
                return ResourceManager.GetString("IDS_WARNING_1602", resourceCulture);
            }
        }
        
        internal static string IDS_WARNING_1602_PATCH {
            get {
                return ResourceManager.GetString("IDS_WARNING_1602_PATCH", resourceCulture);
            }
        }
        
        internal static string IDS_WARNING_1603 {
            get {
                return ResourceManager.GetString("IDS_WARNING_1603", resourceCulture);
            }
        }
        
        internal static string IDS_WARNING_1603_PATCH {
            get {
                return ResourceManager.GetString("IDS_WARNING_1603_PATCH", resourceCulture);
            }
        }
        
        internal static string IDS_WARNING_1604 {
            get {
                return ResourceManager.GetString("IDS_WARNING_1604", resourceCulture);
            }
        }
        
        internal static string IDS_WARNING_1604_PATCH {
            get {
                return ResourceManager.GetString("IDS_WARNING_1604_PATCH", resourceCulture);
            }
        }
        
        internal static string IDS_WARNING_1605 {
            get {
                return ResourceManager.GetString("IDS_WARNING_1605", resourceCulture);
            }
        }
        
        internal static string IDS_WARNING_2000 {
            get {
                return ResourceManager.GetString("IDS_WARNING_2000", resourceCulture);
            }
        }
        
        internal static string IDS_OBREFEN_CORPORATION {
            get {
                return ResourceManager.GetString("IDS_OBREFEN_CORPORATION", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap info_16 {
            get {
                object obj = ResourceManager.GetObject("info_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap info_24 {
            get {
                object obj = ResourceManager.GetObject("info_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap info_32 {
            get {
                object obj = ResourceManager.GetObject("info_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_16 {
            get {
                object obj = ResourceManager.GetObject("ok_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_24 {
            get {
                object obj = ResourceManager.GetObject("ok_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_32 {
            get {
                object obj = ResourceManager.GetObject("ok_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap warning_16 {
            get {
                object obj = ResourceManager.GetObject("warning_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap warning_24 {
            get {
                object obj = ResourceManager.GetObject("warning_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap warning_32 {
            get {
                object obj = ResourceManager.GetObject("warning_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
