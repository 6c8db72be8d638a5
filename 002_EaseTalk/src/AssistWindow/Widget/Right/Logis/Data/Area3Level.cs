/*
 * Holds a province, city and town triple, printed with spaces between the parts and compared part
 * by part.
 */
using System.Runtime.CompilerServices;

#nullable disable
namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
  public class Area3Level
  {
    public string Province = "";
    public string City = "";
    public string Town = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString()
    {
      return this.Province + " " + this.City + " " + this.Town;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Area3Level(string province, string city, string town)
    {
      this.Province = province;
      this.City = city;
      this.Town = town;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal bool IsEqual(Area3Level area3Level)
    {
      // All three parts are compared directly and ToString is not used, so "a b" with "c" and "a"
      // with "b c" are still unequal.
      return this.Province == area3Level.Province && this.City == area3Level.City && this.Town == area3Level.Town;
    }
  }
}
