/*
 * Declares a nested status enum whose only member is Inactive, valued 0.
 */
namespace telviRo.Repository.Services
{
    public class OrderCreditsService
    {
        public enum Status
        {
            Inactive = 0
        }
    }
}
