/*
 * Keeps in-memory edits of the send area, receive area and weight for one buyer's address, keyed
 * by the buyer's main nick and the address joined with a pipe. Each Save method fetches the
 * existing record or a new one, sets one field and writes the record back, so edits to different
 * fields build up on the same record. GetModiInfo reads a record and Clear drops it. The
 * dictionary is static, so records last for the life of the process and are shared by every
 * caller.
 */
using EaseTalkClientServerShare;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#nullable disable
namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
  public class AddrModiHelper
  {
    private static Dictionary<string, AddrModiHelper.Data> _modiDict = new Dictionary<string, AddrModiHelper.Data>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetKey(string buyerMain, string address)
    {
      // The buyer must be a main nick, and every public method here builds its key through this
      // check.
      TbNickHelper.AssertMainNick(buyerMain);
      // Example: buyer "shopA" and address "Road 1" give the key "shopA|Road 1".
      string key = buyerMain + "|" + address;
      return key;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static AddrModiHelper.Data GetData(string key)
    {
      AddrModiHelper.Data data;
      // A new record is returned without being stored; the Save methods store it by assigning it
      // back.
      if (!AddrModiHelper._modiDict.ContainsKey(key))
        data = new AddrModiHelper.Data(key);
      else
        data = AddrModiHelper._modiDict[key];
      return data;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static AddrModiHelper.Data GetModiInfo(string buyer, string address)
    {
      AddrModiHelper.Data modiInfo = (AddrModiHelper.Data) null;
      string key = AddrModiHelper.GetKey(buyer, address);
      // Returns null when nothing has been saved for this buyer and address.
      if (AddrModiHelper._modiDict.ContainsKey(key))
        modiInfo = AddrModiHelper._modiDict[key];
      return modiInfo;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SaveSendArea(string buyer, string addr, string state, string city, string town)
    {
      Area3Level area3Level = new Area3Level(state, city, town);
      string key = AddrModiHelper.GetKey(buyer, addr);
      AddrModiHelper.Data data = AddrModiHelper.GetData(key);
      data.SendArea = area3Level;
      AddrModiHelper._modiDict[key] = data;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SaveRecieveArea(string buyer, string addr, string state, string city, string town)
    {
      Area3Level area3Level = new Area3Level(state, city, town);
      string key = AddrModiHelper.GetKey(buyer, addr);
      AddrModiHelper.Data data = AddrModiHelper.GetData(key);
      data.ReceiveArea = area3Level;
      AddrModiHelper._modiDict[key] = data;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SaveWeight(string buyer, string addr, double modiWeight)
    {
      string key = AddrModiHelper.GetKey(buyer, addr);
      AddrModiHelper.Data data = AddrModiHelper.GetData(key);
      data.ModiWeight = modiWeight;
      AddrModiHelper._modiDict[key] = data;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Clear(string buyer, string address)
    {
      string key = AddrModiHelper.GetKey(buyer, address);
      if (!AddrModiHelper._modiDict.ContainsKey(key))
        return;
      AddrModiHelper._modiDict.Remove(key);
    }

    public class Data
    {
      public string Key = "";
      public Area3Level SendArea = (Area3Level) null;
      public Area3Level ReceiveArea = (Area3Level) null;
      /// <summary>
      /// Areas stay null and the weight stays -1 until a Save method sets them, so a record saved
      /// only through SaveWeight still has null areas.
      /// </summary>
      public double ModiWeight = -1.0;

      [MethodImpl(MethodImplOptions.NoInlining)]
      public Data(string key) => this.Key = key;
    }
  }
}
