/*
 * Internal setting that holds a package name and a static action string, with transaction hooks
 * whose base bodies do nothing.
 */
namespace POSLink2.CommSetting
{
    internal class AidlSetting : CommSetting
    {
        internal static string ActionName = "com.jalrera.us.std.poslink.aidl";

        internal string PackageName
        {
            get
            {
                return this._packageName;
            }

            set
            {
                this._packageName = value;
            }
        }

        /// <summary>
        /// Gives null unless a subclass overrides it.
        /// </summary>
        internal virtual string DoTrans(string request)
        {
            return null;
        }

        internal virtual void AbortTrans()
        {
        }
    }
}
