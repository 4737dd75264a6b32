// Stand-in for the CouponCodeBuilder package: random coupon codes in dash-separated parts of unambiguous letters and digits.
using System.Linq;
using System.Security.Cryptography;

namespace Pos.Common
{
    public class Options
    {
        public int Parts { get; set; } = 3;
        public int PartLength { get; set; } = 4;
    }

    public class CouponCodeBuilder
    {
        private const string Symbols = "ABCDEFGHJKLMNPQRTUVWXY0123456789";

        public string Generate(Options options)
        {
            // No per-part check character, unlike the package.
            return string.Join("-", Enumerable.Range(0, options.Parts)
                .Select(_ => new string(Enumerable.Range(0, options.PartLength)
                    .Select(__ => Symbols[RandomNumberGenerator.GetInt32(Symbols.Length)]).ToArray())));
        }
    }
}
