/*
 * Carries the fields ResponseBuilder fills before serializing; Total stays null in a fresh
 * builder's Error result because only Success sets it.
 */
using System.Text.Json.Serialization;

namespace telviRo.Repository.Common
{
    /// <summary>
    /// 返回main model
    /// </summary>
    public class ResponseModel
    {
        public object Data { get; set; }

        public string Message { get; set; }

        public string Router { get; set; }

        public int? Code { get; set; }

        public long? Total { get; set; }

        public string? Recall { get; set; }

        public string StationId { get; set; }
    }

}
