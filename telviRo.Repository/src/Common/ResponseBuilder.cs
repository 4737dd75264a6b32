/*
 * Collects response fields through chained With and Set calls, then Success or Error copies them
 * into one ResponseModel and returns SerializeData.Serialize of it. Success takes its code from
 * its own argument, 0 by default, and takes Total from the builder. Error falls back to the
 * builder's Code, which starts at 400, and leaves Total untouched. The model is created once and
 * reused, so values written by an earlier call stay in it.
 */
using System.Text.Json.Serialization;
using telviRo.Common.Helper;

namespace telviRo.Repository.Common
{
    public class ResponseBuilder
    {
        private ResponseModel Model;

        /// <summary>
        /// Only Error reads this; WithCode or Error's own argument replaces it.
        /// </summary>
        public int? Code { get; set; } = 400;

        public string Router { get; set; }

        public object Data { get; set; }

        public long Total { get; set; }

        public string StationId { get; set; }

        public string Recall { get; set; }

        public ResponseBuilder()
        {
            Model = new ResponseModel();
        }

        public string Success(object data = null, string message = "", int code = 0)
        {
            // Storing data here too lets a later Error on the same builder return the same
            // payload.
            Data = data;
            Model.Data = data;
            Model.Code = code;
            Model.Message = message;
            Model.Total = Total;
            Model.Router = Router;
            Model.StationId = StationId;

            return SerializeData.Serialize(Model);
        }

        public string Error(string message = "", int? code = null)
        {
            // The passed code is kept in Code, so it also applies to later Error calls.
            if (code != null) Code = code!.Value;
            Model.Data = Data;
            Model.Code = Code;
            Model.Message = message;
            Model.Router = Router;
            Model.StationId = StationId;

            return SerializeData.Serialize(Model);
        }

        /// <summary>
        /// 返回code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public ResponseBuilder WithCode(int code)
        {
            Code = code;
            return this;
        }

        /// <summary>
        /// 返回数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ResponseBuilder WithData(object data)
        {
            Data = data;
            return this;
        }

        /// <summary>
        /// 返回路由
        /// </summary>
        /// <param name="router"></param>
        /// <returns></returns>
        public ResponseBuilder WithRouter(string router)
        {
            Router = router;
            return this;
        }

        /// <summary>
        /// 返回总数
        /// </summary>
        /// <param name="total"></param>
        /// <returns></returns>
        public ResponseBuilder WithTotal(long total)
        {
            Total = total;
            return this;
        }

        public ResponseBuilder SetRecall(string str)
        {
            // This goes straight into the model, so whichever of Success or Error runs next
            // includes it.
            Model.Recall = str;
            return this;
        }

        public ResponseBuilder SetStation(string stationId)
        {
            StationId = stationId;
            return this;
        }
    }
}
