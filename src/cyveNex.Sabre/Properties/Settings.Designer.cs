namespace cyveNex.Sabre.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AA(?<file_date>\\d{2}\\w{3})(?<file_time>\\d{4})M0(?<trans_type>[A-z0-9])(?<ver>[0-9]{" +
            "2})(?<branch>.{3})(?<customer_nbr>.{7}).{17}(?<iata_nbr>[A-z0-9\\s]{10})(?<locator>[A-z0" +
            "-9\\s]{8}).{26}(?<pcc>[A-z0-9\\s]{5}).{24}(?<create_date>\\d{2}\\w{3})(?<create_time>[\\s" +
            "\\d]{5})")]
        public string HEADERREGEX {
            get {
                return ((string)(this["HEADERREGEX"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("M1(?<pax_nbr>\\d{2})(?<name>.{64})")]
        public string M1REGEX {
            get {
                return ((string)(this["M1REGEX"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("M3(?<seg_nbr>\\d{2})(?<product_code>\\w{1}).{2}(?<status_code>.{2})(?<start_date>" +
            "\\w{5})(?<second_pc>\\w{3})")]
        public string M3REGEX {
            get {
                return ((string)(this["M3REGEX"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("M3(?<seg_nbr>\\d{2})(?<product_code>\\w{1}).{2}(?<status_code>.{2})(?<start_date>" +
            "\\w{5})(?<second_pc>\\w{3}).{1}(?<start_code>\\w{3}).{17}(?<end_code>\\w{3}).{17}(?<sup_" +
            "code>\\w{2})(?<flight_nbr>.{5})(?<class_code>.{2})(?<start_time>.{5})(?<end_time>.{5})(?" +
            "<flying_time>.{8})(?<meals_ind>.{4})(?<supp_info>.{1})(?<date_ind>.{1})(?<stop_overs>.{1" +
            "})(?<stopover_codes>.{18})(?<code_share>.{2}).{123}(?<flight_year>.{4})")]
        public string M3REGEX_AIR {
            get {
                return ((string)(this["M3REGEX_AIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MF(?<pax_nbr>\\d{2})\\s#(?<localpart>[A-z0-9! #$%&\'*+-/=? ^_`{|}~]*)@(?<domain>[A" +
            "-z0-9-.]*)")]
        public string MFREGEX {
            get {
                return ((string)(this["MFREGEX"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsd=\"http://www.w" +
            "3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n  <strin" +
            "g>1</string>\r\n  <string>3</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection TRANSTYPES {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["TRANSTYPES"]));
            }
        }
    }
}
