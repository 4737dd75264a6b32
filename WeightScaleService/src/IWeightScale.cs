/*
 * Contract the scale classes implement: weight and barcode accessors, plus Exit.
 */
namespace WeightScaleService
{
    public interface IWeightScale
    {
        string GetWeight();
        void SetWeight(string weight);
        string GetBarcode();
        void SetBarcode(string barcode);
        void Exit();
    }
}
