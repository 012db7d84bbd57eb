namespace MiroNor.Configuration.Common.Resources
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal class Strings
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("MiroNor.Configuration.Common.Resources.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string Error_InvalidBinaryStringFormat
        {
            get
            {
                return ResourceManager.GetString("Error_InvalidBinaryStringFormat", resourceCulture);
            }
        }

        internal static string Error_KeyIsOutOfRangeForConfiguration_Template
        {
            get
            {
                return ResourceManager.GetString("Error_KeyIsOutOfRangeForConfiguration_Template", resourceCulture);
            }
        }

        internal static string Error_SuppliedValueHasInvalidCharForName_Template
        {
            get
            {
                return ResourceManager.GetString("Error_SuppliedValueHasInvalidCharForName_Template", resourceCulture);
            }
        }
    }
}
