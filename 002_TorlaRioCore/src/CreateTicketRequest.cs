/*
 * JSON body for creating or updating a ticket. The lowercase property names become the JSON field
 * names, and ticket starts non-null so callers can set fields on it directly.
 */
namespace TorlaRio.Core
{
    public class CreateTicketRequest
    {
        public string access_token { get; set; }
        public Ticket ticket { get; set; } = new Ticket();

        public class Ticket
        {
            public string subject { get; set; }
            public Comment comment { get; set; }

            public class Comment
            {
                public string body { get; set; }
            }
        }
    }
}
