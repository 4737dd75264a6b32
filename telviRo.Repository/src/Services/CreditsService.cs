/*
 * Totals a card's unexpired CurCredit from OrderCredits. It returns zero when the card number is
 * empty or the station id matches no SettingStations row.
 */
using System;
using System.Linq;
using telviRo.Common.DB;
using telviRo.Entity;

namespace telviRo.Repository.Services
{
    public class CreditsService
    {
        public decimal CalculateCreditReDeemAmount(string stationId, string cardNum)
        {
            if (string.IsNullOrEmpty(cardNum) || !MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == stationId).Any())
                return decimal.Zero;

            // Expiry is checked against local time in memory, after all of the card's rows are
            // loaded.
            return MySqlORM.DB.Select<OrderCredits>().Where(c => c.CardNum == cardNum).ToList()
                .Where(c => c.Expiredate >= DateTime.Now)
                .Sum(c => c.CurCredit);
        }
    }
}
