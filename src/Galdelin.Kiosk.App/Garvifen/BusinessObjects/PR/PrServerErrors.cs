/*
 * Combines the connection, communication and payments error flags into Mask; Without returns an
 * error value with the Mask bits cleared.
 */
namespace Garvifen.BusinessObjects.PR
{
    public static class PrServerErrors
    {
        public const PR_ERROR_TYPE Mask = PR_ERROR_TYPE.PR_ERROR_CONNECTION |
                                                 PR_ERROR_TYPE.PR_ERROR_COMMUNICATION |
                                                 PR_ERROR_TYPE.PR_ERROR_PAYMENTS;


        public static PR_ERROR_TYPE Without(PR_ERROR_TYPE error)
        {
            return (error & ~Mask);
        }
    }
}
