using System;

// The models in src/Models need WPF, which does not load here: these declare the few fields the
// tests read, named as in src/Models.
namespace MachineManager.Tests.Models
{
    public class Users
    {
        public int id { get; set; }
        public string login { get; set; }
        public string access_token { get; set; }
    }

    public class Timezones
    {
        public int id { get; set; }
        public string code { get; set; }
    }

    public class Countries
    {
        public int id { get; set; }
        public string name { get; set; }
        public int timezone_id { get; set; }
        public Timezones Timezone { get; set; }
    }

    public class VpnCategories
    {
        public int id { get; set; }
    }

    public class Vpns
    {
        public int id { get; set; }
        public int vpn_category_id { get; set; }
    }

    public class MachineImages
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class Machines
    {
        public int id { get; set; }
        public int user_id { get; set; }
        public string name { get; set; }
        public int country_id { get; set; }
        public int machine_image_id { get; set; }
        public int vpn_category_id { get; set; }
        public int vpn_id { get; set; }
        public Countries Country { get; set; }
        public MachineImages MachineImage { get; set; }
        public Vpns Vpn { get; set; }

        // Like the VirtualBox objects a machine carries: not data, and not serializable.
        public Unserializable VBoxMachine = new Unserializable();
    }

    public class Unserializable
    {
        public string Handle => throw new InvalidOperationException("not serializable");
    }
}
