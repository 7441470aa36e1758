/*
 * Declares an empty internal class with no members or behavior.
 */
namespace SharePoint.Integration.Lib
{
  class Helper
  {
  }
}
