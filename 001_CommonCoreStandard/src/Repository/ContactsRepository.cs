using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard.Model;

namespace Common.CoreStandard.Repository
{
    public static class ContactsRepository
    {
        /// <summary>
        /// The server's current data of the given contacts (by login).
        /// </summary>
        public static Task<List<Contact>> UpdateContacts(List<Contact> contacts, bool withPhoto, bool withDetails)
        {
            return WebServiceHelper.Execute<List<Contact>>("CONTACTS.UPDATE", new { CONTACTS = contacts, WITHPHOTO = withPhoto, WITHDETAILS = withDetails });
        }
    }
}
