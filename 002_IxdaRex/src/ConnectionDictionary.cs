/*
 * Defines a visible, sortable column whose cells show a stat's TotalPacketCount. The constructor
 * sets the column's display metadata, RegisterFile renders one cell, and Compare orders rows by
 * the same count.
 */
using System;
namespace IxdaRex
{
  public sealed class ConnectionDictionary : TextFileTree
  {
    public static string urlHeader;
    public ConnectionDictionary()
    {
      Name = NetworkEventArgs.UncheckView(2465);
      Caption = NetworkEventArgs.UncheckView(2465);
      MenuCaption = NetworkEventArgs.UncheckView(2465);
      Hint = NetworkEventArgs.UncheckView(65880);
      CanChangeVisible = true;
      SizeAbility = 0.0f;
      StatsNeeded = new[] { NetworkEventArgs.UncheckView(65991) };
      Visible = true;
      OrderMenu = 50.0f;
    }
    public override string RegisterFile(TemplateTree stat)
    {
      // A stat with an empty Host gets a blank cell instead of a count.
      if (stat.Host.IsEmpty())
      {
        return string.Empty;
      }

      return stat.TotalPacketCount.ToString();
    }
    public override int Compare(TemplateTree x, TemplateTree y)
    {
      // Nullable.Compare puts a null stat before any non-null one and treats two nulls as equal.
      return Nullable.Compare(x?.TotalPacketCount, y?.TotalPacketCount);
    }
  }
}
