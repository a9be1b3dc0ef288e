/*
 * Turns an int into uppercase hex without a prefix: 255 gives "FF".
 */
namespace Utilities
{
  internal class HexFormatter
  {

    public static string IntToHex(int val)
    {
      return val.ToString("X");
    }
  }
}
