using MeldaRix.Api.Client.Models;
using System;
using System.Collections.Generic;

namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// Contacts are the same when their email addresses are, ignoring case.
    /// </summary>
    public class ContactComparer : IEqualityComparer<Contact>
    {
        public bool Equals(Contact x, Contact y)
        {
            return string.Equals(x?.Email, y?.Email, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(Contact contact)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(contact.Email ?? string.Empty);
        }
    }
}
