/*
 * Store name, address and phone; the JSON form of this object is part of the license's signed
 * data.
 */
namespace telviRo.Model
{
    /// <summary>
    /// 门店信息(来自授权)
    /// </summary>
    [System.Serializable]
    public class StoreInformationModel
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
    }
}
