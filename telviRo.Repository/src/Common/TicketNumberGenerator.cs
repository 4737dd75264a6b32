/*
 * Hands out ticket numbers from the stored key ticket_number: each GetNext returns the stored
 * value and writes back one more, and Rest sets it to 1 again.
 */
using Newtonsoft.Json;

using static telviRo.Common.DB.CSRedisORM;

namespace telviRo.Repository.Common
{
    public class TicketNumberGenerator
    {
        private static object lockObject = new object();
        private static uint currentNumber = 0;
        public static uint GetNext()
        {
            lock (lockObject)
            {
                string number = DB.Get("ticket_number");
                // A missing key counts as 1, so the first call returns 1 and stores 2.
                if (number == null)
                    number = "1";
                currentNumber = uint.Parse(number);
                DB.Set("ticket_number", currentNumber + 1);

                return currentNumber;
            }
        }

        public static void Rest( )
        {
            lock (lockObject)
            {
                DB.Set("ticket_number", 1);
            }
        }
    }
}
