/// <summary>
/// One sensor reading: label, text value, unit, optional number and a maximum.
/// </summary>
public class Reading {
  public string Name, Value, Unit;
  public double? Number;
  public double Max;
  public Reading(string n,string v,string u,double? d,double m){Name=n;Value=v;Unit=u;Number=d;Max=m;}
}
