/*
 * Turns free text into a brand id, loads that brand's embedded logo and draws an image scaled to
 * fit a box. Match runs ordered tests where the first hit wins, and returns an empty string when
 * nothing matches. Get looks for a manifest resource named "logo.<id>.png" and keeps each result
 * in a static cache. Its ids line up with the lowercase LogoMode names, such as "westerndigital".
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public static class Marks {
  static Dictionary<string,Image> images=new Dictionary<string,Image>();
  public static string Match(string input) {
    string text=(input??"").ToLowerInvariant();
    // Order decides ties: text naming both ASUS and NVIDIA returns "asus".
    if(text.Contains("g skill")||text.Contains("g.skill")||text.Contains("gskill"))return "gskill";
    if(text.Contains("asustek")||text.Contains("asus"))return "asus";
    if(text.Contains("nvidia")||text.Contains("geforce"))return "nvidia";
    // Word boundaries keep "amd" from matching inside a longer word.
    if(System.Text.RegularExpressions.Regex.IsMatch(text,"\\bamd\\b|ryzen|radeon|authenticamd|advanced micro devices"))return "amd";
    if(text.Contains("intel"))return "intel";
    if(text.Contains("samsung"))return "samsung";
    if(text.Contains("western digital")||System.Text.RegularExpressions.Regex.IsMatch(text,@"\bwdc\b|\bwd\b"))return "westerndigital";
    if(text.Contains("seagate"))return "seagate";
    if(text.Contains("kingston"))return "kingstontechnology";
    if(text.Contains("corsair"))return "corsair";
    if(text.Contains("micro-star")||System.Text.RegularExpressions.Regex.IsMatch(text,"\\bmsi\\b"))return "msi";
    return "";
  }
  public static Image Get(string id) {
    if(string.IsNullOrEmpty(id))return null;Image existing;if(images.TryGetValue(id,out existing))return existing;
    // The bitmap copy lets the stream close while the returned image stays usable.
    using(var s=typeof(Marks).Assembly.GetManifestResourceStream("logo."+id+".png"))if(s!=null)using(var image=Image.FromStream(s))existing=new Bitmap(image);
    // A null result is cached too, so a missing resource is looked up only once.
    images[id]=existing;return existing;
  }
  public static void Draw(Graphics g,Image i,float cx,float cy,float w,float h) {
    if(i==null)return;
    // The image keeps its aspect ratio: a 200x100 image in a 50x50 box gets scale 0.25 and is
    // drawn 50x25, centered on (cx,cy).
    float scale=Math.Min(w/i.Width,h/i.Height);g.DrawImage(i,cx-i.Width*scale/2,cy-i.Height*scale/2,i.Width*scale,i.Height*scale);
  }
}
