/*
 * Checks WebServiceHelper's calls against the test head's server. The tests look at the request
 * the server records (method, ticket, language, params) and the reply read back as typed results.
 * They also cover anonymous calls, refused calls and a ticket the server no longer knows. Each
 * test launches the phone through TestActivity, and most sign in through LoginHelper first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.WebService;
using Xunit;

namespace Core.Tests
{
    public class WebServiceHelperTests
    {
        /// <summary>
        /// The parameters for CONTACTS.UPDATE with one contact; the contact's login shows in the
        /// recorded params as "LOGIN".
        /// </summary>
        static object contacts(string login) => new { CONTACTS = new[] { new Contact(login) }, WITHPHOTO = true, WITHDETAILS = false };

        [Fact]
        public async Task A_call_posts_the_method_the_params_the_ticket_and_the_language_and_reads_the_reply()
        {
            using var phone = TestActivity.Start();
            // Set before the call, so the request carries "uk" as its language.
            Settings.Culture = "uk";
            await LoginHelper.Login("olena", "olena1", false);

            var reply = await WebServiceHelper.Execute<List<Contact>>("CONTACTS.UPDATE", contacts("TARAS"));

            Assert.Equal("Taras Melnyk", Assert.Single(reply).Name);
            var request = phone.Server.Store.Requests.Last();
            Assert.Equal(("CONTACTS.UPDATE", Settings.Ticket, "uk"), (request.Method, request.Ticket, request.Language));
            Assert.Contains("\"LOGIN\":\"TARAS\"", request.Params);
        }

        [Fact]
        public async Task An_anonymous_call_carries_no_ticket()
        {
            using var phone = TestActivity.Start();
            await LoginHelper.Login("olena", "olena1", false);

            await WebServiceHelper.Execute("GLSIGN.GET", null, new ExecuteParameters { IsAnonymous = true });

            // IsAnonymous leaves the ticket off even though the user is signed in.
            Assert.Null(phone.Server.Store.Requests.Last().Ticket);
        }

        [Fact]
        public async Task A_refused_call_gives_null()
        {
            using var phone = TestActivity.Start();

            // An unknown method gives null from Execute and false from ExecuteBool, rather than an
            // exception.
            Assert.Null(await WebServiceHelper.Execute<RequestResult>("NO.SUCH.METHOD"));
            Assert.False(await WebServiceHelper.ExecuteBool("NO.SUCH.METHOD", null));
        }

        [Fact]
        public async Task An_expired_ticket_signs_in_again_and_repeats_the_call()
        {
            using var phone = TestActivity.Start();
            await LoginHelper.Login("olena", "olena1", false);
            var expired = Settings.Ticket;
            // Clearing the server's sessions makes the stored ticket stale.
            phone.Server.Store.Sessions.Clear();

            var reply = await WebServiceHelper.Execute<List<Contact>>("CONTACTS.UPDATE", contacts("OLENA"));

            Assert.Single(reply);
            Assert.NotEqual(expired, Settings.Ticket);
            // The refused call leads to a fresh AUTH.LOGIN with a new ticket, and CONTACTS.UPDATE
            // is then repeated once.
            Assert.Equal(new[] { "AUTH.LOGIN", "CONTACTS.UPDATE", "AUTH.LOGIN", "CONTACTS.UPDATE" }, phone.Server.Store.Requests.Select(r => r.Method));
        }
    }
}
