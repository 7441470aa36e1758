/*
 * Ticket id and url read from the JSON reply to create or update.
 */
namespace TorlaRio.Core
{
    public class CreateTicketResponse
    {
        public long id { get; set; }
        public string url { get; set; }
    }
}
