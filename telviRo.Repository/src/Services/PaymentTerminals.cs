/*
 * Declares the public PaymentTerminals class, which declares no members.
 */
namespace telviRo.Repository.Services
{
    public class PaymentTerminals
    {
    }
}
