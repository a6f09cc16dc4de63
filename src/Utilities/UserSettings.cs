/*
 * Keeps the user's layout engine, file type, recent files and proxy details as user-scoped
 * application settings. Each property reads and writes the base class's indexer under its own
 * name, so the values live in the per-user configuration store and persist only once Save is
 * called.
 */
using System.Collections.Generic;
using System.Configuration;

namespace TapiocaWpf.Utilities
{
    /// <summary>
    /// The user's settings: the graph layout engine and file type, the recent files and the
    /// proxy server. Strings default to "" and the recent files to an empty list.
    /// </summary>
    public sealed class UserSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Each indexer key must match its property's name, because the base class builds its
        /// settings from these properties by reflection; a key it doesn't know throws
        /// SettingsPropertyNotFoundException.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LayoutEngine
        {
            get { return (string)this["LayoutEngine"]; }
            set { this["LayoutEngine"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FileType
        {
            get { return (string)this["FileType"]; }
            set { this["FileType"] = value; }
        }

        /// <summary>
        /// Serialized as XML, so the default empty ArrayOfString becomes an empty list, not null.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        [DefaultSettingValue("<ArrayOfString />")]
        public List<string> RecentlyOpenedFiles
        {
            get { return (List<string>)this["RecentlyOpenedFiles"]; }
            set { this["RecentlyOpenedFiles"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Server
        {
            get { return (string)this["Server"]; }
            set { this["Server"] = value; }
        }

        /// <summary>
        /// Port is held as a string like the other settings, so nothing here checks that it is a
        /// number.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Port
        {
            get { return (string)this["Port"]; }
            set { this["Port"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Domain
        {
            get { return (string)this["Domain"]; }
            set { this["Domain"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserName
        {
            get { return (string)this["UserName"]; }
            set { this["UserName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }
    }
}
