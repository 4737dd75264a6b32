/*
 * Groups several OrderModel instances with store information and an Amount; unlike most models
 * here it carries no Serializable attribute.
 */
using System.Collections.Generic;

namespace telviRo.Model
{
    public class OrderMergeModel
    {
        public StoreInformationModel StoreInformation { get; set; }
        /// <summary>
        /// Name starts lowercase, unlike the other properties.
        /// </summary>
        public List<OrderModel> orderModels { get; set; }

        public decimal Amount { get; set; }
    }
}
