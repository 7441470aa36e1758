/*
 * A reusable item that also carries an extra CustomPath string.
 */
namespace TorlaRio.FSPro.Store
{
  public class CustomReusableItem : ReusableItem
  {
    public string CustomPath { get; set; }
  }
}
