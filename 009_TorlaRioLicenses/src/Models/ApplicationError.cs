/*
 * Plain pair of a string key and its text, with no behaviour.
 */
namespace TorlaRio.Licenses.Models
{
    public class ApplicationError
    {
        public string Key { get; set; }
        public string Text { get; set; }
    }
}
