/*
 * Reads and writes login state and one counter through Application.Current.Properties, the
 * Xamarin.Forms application property dictionary. Every getter first checks for its key and returns
 * a default when the key is absent: false, an empty string or 0. A value is therefore never null
 * just because nothing was saved yet. Setters overwrite the entry under the same key. RealmConfig
 * is an ordinary static property, held only for the lifetime of the process.
 */
using Realms;
using Xamarin.Forms;

namespace mibeTec.Services
{
    public static class Settings
    {
        public static bool FezLogin
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey("fezLogin"))
                    return false;
                // Unboxing cast. It throws if something other than a bool was stored under
                // "fezLogin".
                return (bool)Application.Current.Properties["fezLogin"];
            }
            set
            {
                Application.Current.Properties["fezLogin"] = value;
            }
        }

        public static string Token
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey("token"))
                    return "";
                // Unlike the missing-key case, a stored non-string value or a stored null yields
                // null here, not an empty string.
                return Application.Current.Properties["token"] as string;
            }
            set
            {
                Application.Current.Properties["token"] = value;
            }
        }

        public static string Usuario
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey("usuario"))
                    return "";
                return Application.Current.Properties["usuario"] as string;
            }
            set
            {
                Application.Current.Properties["usuario"] = value;
            }
        }

        public static string Senha
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey("senha"))
                    return "";
                return Application.Current.Properties["senha"] as string;
            }
            set
            {
                Application.Current.Properties["senha"] = value;
            }
        }

        public static string Username
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey("username"))
                    return "";
                return Application.Current.Properties["username"] as string;
            }
            set
            {
                Application.Current.Properties["username"] = value;
            }
        }

        public static int NumeroHorasParada
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey("NumeroHorasParada"))
                    return 0;
                // Unboxing cast, which requires an int to have been stored. A boxed long or other
                // numeric type would throw here.
                return (int)Application.Current.Properties["NumeroHorasParada"];
            }
            set
            {
                Application.Current.Properties["NumeroHorasParada"] = value;
            }
        }
        /// <summary>
        /// Not backed by Properties. It must be assigned in every run before code such as
        /// TBEntradaCanaJson opens a realm with it.
        /// </summary>
        public static RealmConfiguration RealmConfig { get; set; }
    }
}
