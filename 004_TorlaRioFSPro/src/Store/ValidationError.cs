/*
 * Pairs a message with the document element it concerns; the message text is fixed when the object
 * is constructed, either as it is or formatted with translation arguments.
 */
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.Store
{
    public class ValidationError
    {
        public ValidationError(DocElement el, AppMessage msg)
        {
            BelongsTo = el;
            Message = msg.Text;
        }

        public ValidationError(DocElement el, AppMessage msg, params Translation[] args)
        {
            BelongsTo = el;
            // Message is formatted once, here, and is kept as a plain string from then on.
            Message = msg.Format(args);
        }

        public int Level { get; private set; }

        public string Message { get; private set; }

        public DocElement BelongsTo { get; private set; }
    }
}
