/*
 * Records loyalty point log entries against customers and derives point values from a stored rule.
 * ProcessingLog saves a log and applies its signed points to the customer's balances.
 * ProcessingDraftLog saves a log without touching balances. CalculateDraftLog only computes points
 * from a cost, and UpdateLogStatus changes a saved log's status. Every method reports through a
 * ResultModel, and failures carry a message instead of throwing.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model.Common;

namespace telviRo.Repository.Services
{
    public class LoyaltyService
    {
        public ResultModel ProcessingLog(LoyaltyPointsLogs log)
        {
            // The customer is looked up first, so a log for an unknown id is rejected before
            // anything is written.
            var customer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Id == log.CustomerId).ToOne();
            if (customer == null)
                return new ResultModel { Result = ResultTypes.Fail, Message = "Customer Not Found" };

            // The saved entity's id is copied back so the returned log carries the key assigned on
            // insert.
            var saved = MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(log);
            log.Id = saved.Id;
            // Type -1 marks a deduction: a log with Point 30 and Type -1 subtracts 30, and any
            // other Type adds 30.
            var points = log.Type == -1 ? -log.Point : log.Point;
            // Points and SalesPoints both move by the same signed amount. The increment is written
            // against the column itself rather than computed from the customer row read above.
            MySqlORM.DB.Update<LoyaltyCustomers>()
                .Set(c => c.Points == c.Points + points)
                .Set(c => c.SalesPoints == c.SalesPoints + points)
                .Where(c => c.Id == customer.Id)
                .ExecuteAffrows();
            return new ResultModel { Result = ResultTypes.Success, ReturnData = log };
        }

        public ResultModel ProcessingDraftLog(LoyaltyPointsLogs log)
        {
            if (!MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Id == log.CustomerId).Any())
                return new ResultModel { Result = ResultTypes.Fail, Message = "Customer Not Found" };

            var saved = MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(log);
            log.Id = saved.Id;
            return new ResultModel { Result = ResultTypes.Success, ReturnData = log };
        }

        public ResultModel CalculateDraftLog(LoyaltyPointsLogs log)
        {
            // Only the rule named POINT is used; with no such rule the call succeeds with no
            // ReturnData.
            var rule = MySqlORM.DB.Select<LoyaltyRules>().ToList().FirstOrDefault(r => r.Name == "POINT");
            if (rule == null)
                return new ResultModel { Result = ResultTypes.Success };

            var data = JObject.Parse(rule.Data);
            // A missing or non-numeric VALUE or COST, or a COST of zero, fails before the division
            // below.
            if (!decimal.TryParse(data["VALUE"]?.ToString(), out var value) || !decimal.TryParse(data["COST"]?.ToString(), out var cost) || cost == decimal.Zero)
                return new ResultModel { Result = ResultTypes.Fail, Message = "Point Rule Error" };

            // Points are cost times VALUE over COST, truncated toward zero: cost 25.50 with VALUE
            // 2 and COST 5 gives 10.2, which is returned as 10. A null cost counts as 0.
            return new ResultModel { Result = ResultTypes.Success, ReturnData = Math.Truncate(log.Cost.GetValueOrDefault() * value / cost) };
        }

        public ResultModel UpdateLogStatus(LoyaltyPointsLogs log, sbyte status)
        {
            var res = MySqlORM.DB.Update<LoyaltyPointsLogs>().Set(l => l.Status == status).Where(l => l.Id == log.Id).ExecuteAffrows();
            // Zero affected rows is reported as a missing log, and the passed object's status is
            // left unchanged.
            if (res == 0)
                return new ResultModel { Result = ResultTypes.Fail, Message = "Log Not Found" };
            log.Status = status;
            return new ResultModel { Result = ResultTypes.Success, ReturnData = log };
        }
    }
}
