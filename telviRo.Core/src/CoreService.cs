/*
 * Small entry points outside the request dispatcher: reading the license, the machine hash used as
 * a serial number, the database status, and a new InitialRepository.
 */
using telviRo.Common.DB;
using telviRo.LicenseBase;
using telviRo.Repository;
using telviRo.ShareData;

namespace telviRo.Core
{
    public class CoreService
    {
        public License? CheckRegist()
        {
            var license = License.GetLicense();
            return license;
        }
        public string GetSN()
        {
            var computer=new Computer();
            return computer.GetMachineHash();
        }
        /// <summary>
        /// Returns false whenever the ORM handle is null; otherwise the shared connection flag
        /// decides.
        /// </summary>
        public static bool GetDB()
        {
            if (MySqlORM.DB != null)
                return SharedCache.IsMySQLConnected;
            return false;
        }

        public InitialRepository Initial()
        {
            return new InitialRepository();
        }
    }
}
