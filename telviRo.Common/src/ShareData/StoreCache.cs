/*
 * Static store-wide data shared across the process: store details, mode, station list and whether
 * this machine is master. The reference-type properties are null until assigned.
 */
using System.Collections.Generic;
using telviRo.Entity;
using telviRo.Model;

namespace telviRo.ShareData
{
    public static class StoreCache
    {
        public static StoreInformationModel StoreInformation { get; set; }

        /// <summary>
        /// "1": demo mode
        /// </summary>
        public static string StoreMode { get; set; }

        public static List<SettingStations> Stations { get; set; }
        public static bool IsMasterServer { get; set; }
    }
}
