/*
 * Holds a static readonly PropertyChangedEventArgs for each of a fixed set of property names, all
 * created once when the class is first used. Each name comes from nameof on its own field, so the
 * PropertyName raised is the field name exactly, with its case and underscores. PropertyName
 * cannot be changed after construction, which is what lets one instance be handed to every
 * listener of every object. A setter whose property is named differently from these fields would
 * notify under the wrong name, so renaming a property means renaming its field here too.
 */
namespace MachineManager.Models.Base {

    using System.ComponentModel;

    /// <summary>
    /// One shared PropertyChangedEventArgs per property name, so the setters raise change
    /// notifications without allocating.
    /// </summary>
    internal static class eventArgsCache {
        /// <summary>
        /// The capitalised names sit beside lower-case ones. Since nameof keeps each exactly as
        /// written, a listener comparing PropertyName sees "Countries", not "countries".
        /// </summary>
        internal static readonly PropertyChangedEventArgs Countries = new PropertyChangedEventArgs(nameof(Countries));
        internal static readonly PropertyChangedEventArgs HubTraffics = new PropertyChangedEventArgs(nameof(HubTraffics));
        internal static readonly PropertyChangedEventArgs Hubs = new PropertyChangedEventArgs(nameof(Hubs));
        internal static readonly PropertyChangedEventArgs IpLogs = new PropertyChangedEventArgs(nameof(IpLogs));
        /// <summary>
        /// "Machines" and "Users" carry plural capitalised names, and these differ from any
        /// lower-case property of the same word.
        /// </summary>
        internal static readonly PropertyChangedEventArgs Machines = new PropertyChangedEventArgs(nameof(Machines));
        internal static readonly PropertyChangedEventArgs Users = new PropertyChangedEventArgs(nameof(Users));
        /// <summary>
        /// "WallpaperPack" and "wallpaper_pack_id" further down are separate names and raise
        /// separate notifications.
        /// </summary>
        internal static readonly PropertyChangedEventArgs WallpaperPack = new PropertyChangedEventArgs(nameof(WallpaperPack));
        internal static readonly PropertyChangedEventArgs Wallpapers = new PropertyChangedEventArgs(nameof(Wallpapers));
        /// <summary>
        /// From here the names are lower case with underscores and are raised exactly as spelled.
        /// </summary>
        internal static readonly PropertyChangedEventArgs access_token = new PropertyChangedEventArgs(nameof(access_token));
        internal static readonly PropertyChangedEventArgs active_until = new PropertyChangedEventArgs(nameof(active_until));
        internal static readonly PropertyChangedEventArgs address = new PropertyChangedEventArgs(nameof(address));
        internal static readonly PropertyChangedEventArgs auth_key = new PropertyChangedEventArgs(nameof(auth_key));
        internal static readonly PropertyChangedEventArgs code = new PropertyChangedEventArgs(nameof(code));
        internal static readonly PropertyChangedEventArgs contains_adult_content = new PropertyChangedEventArgs(nameof(contains_adult_content));
        internal static readonly PropertyChangedEventArgs folder = new PropertyChangedEventArgs(nameof(folder));
        internal static readonly PropertyChangedEventArgs gmt = new PropertyChangedEventArgs(nameof(gmt));
        internal static readonly PropertyChangedEventArgs height = new PropertyChangedEventArgs(nameof(height));
        internal static readonly PropertyChangedEventArgs hostname = new PropertyChangedEventArgs(nameof(hostname));
        internal static readonly PropertyChangedEventArgs id = new PropertyChangedEventArgs(nameof(id));
        internal static readonly PropertyChangedEventArgs is_admin = new PropertyChangedEventArgs(nameof(is_admin));
        /// <summary>
        /// The raised string is "is_popuplar" exactly, so only a property spelled that way matches
        /// this instance.
        /// </summary>
        internal static readonly PropertyChangedEventArgs is_popuplar = new PropertyChangedEventArgs(nameof(is_popuplar));
        internal static readonly PropertyChangedEventArgs is_sys_admin = new PropertyChangedEventArgs(nameof(is_sys_admin));
        internal static readonly PropertyChangedEventArgs last_update_at = new PropertyChangedEventArgs(nameof(last_update_at));
        internal static readonly PropertyChangedEventArgs login = new PropertyChangedEventArgs(nameof(login));
        internal static readonly PropertyChangedEventArgs name = new PropertyChangedEventArgs(nameof(name));
        internal static readonly PropertyChangedEventArgs num_pixels = new PropertyChangedEventArgs(nameof(num_pixels));
        internal static readonly PropertyChangedEventArgs password_hash = new PropertyChangedEventArgs(nameof(password_hash));
        /// <summary>
        /// This lower-case "percentage" differs in case from a property named Percentage, and the
        /// ordinal string comparison used by most listeners does not treat the two as equal.
        /// </summary>
        internal static readonly PropertyChangedEventArgs percentage = new PropertyChangedEventArgs(nameof(percentage));
        internal static readonly PropertyChangedEventArgs samba_password = new PropertyChangedEventArgs(nameof(samba_password));
        internal static readonly PropertyChangedEventArgs samba_share_name = new PropertyChangedEventArgs(nameof(samba_share_name));
        internal static readonly PropertyChangedEventArgs samba_username = new PropertyChangedEventArgs(nameof(samba_username));
        internal static readonly PropertyChangedEventArgs use_vpns = new PropertyChangedEventArgs(nameof(use_vpns));
        internal static readonly PropertyChangedEventArgs vpn_password = new PropertyChangedEventArgs(nameof(vpn_password));
        internal static readonly PropertyChangedEventArgs wallpaper_pack_id = new PropertyChangedEventArgs(nameof(wallpaper_pack_id));
        /// <summary>
        /// Adding a property means adding a field here whose name is identical to it, so that
        /// nameof produces the matching string.
        /// </summary>
        internal static readonly PropertyChangedEventArgs width = new PropertyChangedEventArgs(nameof(width));
    }
}
