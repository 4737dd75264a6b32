/*
 * Exercises gift cards and their transaction log through ServerFixture.Call: issuing, lookup by
 * number or Id, updating credits, clearing and removing. Issue creates a card with a fresh number
 * and asserts success. TransactionCount counts the log rows for a card number with a filter query.
 */
using System;
using Xunit;

namespace Server.Tests
{
    [Collection("Server")]
    public class GiftCardTests
    {
        static string Issue(decimal credits)
        {
            // "GC" plus 14 hex characters from a new Guid, so each test works on its own card.
            string number = "GC" + Guid.NewGuid().ToString("N").Substring(0, 14);
            var created = ServerFixture.Call("GiftCard.Card", "Create", new { CardNumber = number, Credits = credits, Pin = "1234", Status = 1 });
            Assert.Equal(0, (int)created["Code"]);
            return number;
        }

        /// <summary>
        /// Builds a filter query with one Equal filter on CardNumber, URL-escapes it, and reads
        /// Total from the reply.
        /// </summary>
        static int TransactionCount(string number) =>
            (int)ServerFixture.Call("GiftCard.CardTransaction", "GetAll", parameters: "filter=" + Uri.EscapeDataString("{\"Filters\":[{\"Field\":\"CardNumber\",\"Operator\":\"Equal\",\"Value\":\"" + number + "\"}]}"))["Total"];

        [Fact]
        public void IssuedCardIsFoundByNumberReloadedAndRemoved()
        {
            string number = Issue(50m);
            var card = ServerFixture.Call("GiftCard.Card", "GetByCardNumber", parameters: number)["Data"];
            Assert.Equal(50m, (decimal)card["Credits"]);
            string id = (string)card["Id"];

            // Update sends the whole card with Credits raised from 50 to 75, and GetOne by Id then
            // shows 75.
            Assert.Equal(0, (int)ServerFixture.Call("GiftCard.Card", "Update", new { Id = id, CardNumber = number, Credits = 75m, Pin = "1234", Status = 1 })["Code"]);
            Assert.Equal(75m, (decimal)ServerFixture.Call("GiftCard.Card", "GetOne", parameters: id)["Data"]["Credits"]);

            Assert.Equal(0, (int)ServerFixture.Call("GiftCard.Card", "Remove", parameters: id)["Code"]);
            // After Remove, lookup by number reports Card Not Found.
            Assert.Equal("Card Not Found", (string)ServerFixture.Call("GiftCard.Card", "GetByCardNumber", parameters: number)["Message"]);
        }

        [Fact]
        public void ClearingACardEmptiesItOnceAndLogsTheAmount()
        {
            string number = Issue(30m);
            // Clearing a 30-credit card sets Credits to 0 and logs one transaction. A second Clear
            // still returns Code 0 but logs nothing more, and clearing an unknown number reports
            // Card Not Found.
            var cleared = ServerFixture.Call("GiftCard.Card", "Clear", parameters: number);
            Assert.Equal(0, (int)cleared["Code"]);
            Assert.Equal(0m, (decimal)ServerFixture.Call("GiftCard.Card", "GetByCardNumber", parameters: number)["Data"]["Credits"]);
            Assert.Equal(1, TransactionCount(number));

            Assert.Equal(0, (int)ServerFixture.Call("GiftCard.Card", "Clear", parameters: number)["Code"]);
            Assert.Equal(1, TransactionCount(number));
            Assert.Equal("Card Not Found", (string)ServerFixture.Call("GiftCard.Card", "Clear", parameters: "NO" + number)["Message"]);
        }

        [Fact]
        public void CardTransactionsAreRecordedReadAndRemoved()
        {
            string number = Issue(20m);
            // A log row for 5 in sales that leaves a balance of 15 out of 20. The count goes to 1
            // after Create and back to 0 after Remove, so Issue itself logged no row.
            var created = ServerFixture.Call("GiftCard.CardTransaction", "Create", new { CardNumber = number, Sales = 5m, Transaction = -5m, Balance = 15m, Type = 1, Status = 1 });
            Assert.Equal(0, (int)created["Code"]);
            string id = (string)created["Data"]["Id"];
            Assert.Equal(15m, (decimal)ServerFixture.Call("GiftCard.CardTransaction", "GetOne", parameters: id)["Data"]["Balance"]);
            Assert.Equal(1, TransactionCount(number));
            Assert.Equal(0, (int)ServerFixture.Call("GiftCard.CardTransaction", "Remove", parameters: id)["Code"]);
            Assert.Equal(0, TransactionCount(number));
        }
    }
}
