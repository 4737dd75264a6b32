/*
 * Serializable reply carrying an order credit id, amount and GUID string.
 */
namespace telviRo.Model
{
    [System.Serializable]
    public class OrderCreditsResponseModel
    {
        public string Id { get; set; }
        public decimal Credit { get; set; }
        public string GUID { get; set; }
    }
}
