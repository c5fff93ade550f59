/*
 * Holds a fixed catalog of visual themes, each with ids, display text, two font family names, five
 * colors and a short style description. The constructor is private, so the entries in All are the
 * only skins. Callers pick one by Id through Find.
 */
using System.Drawing;
using System.Linq;

public sealed class Skin {
  public string Id, Name, Series, Face, Mono, Method;
  public Color Bg, Panel, Ink, Accent, Second;
  public int N;
  /// <summary>
  /// N is the skin's position, matching its index in All.
  /// </summary>
  Skin(int i,string id,string name,string series,string face,string mono,string bg,string panel,string ink,string accent,string second,string method) {
    N=i;Id=id;Name=name;Series=series;Face=face;Mono=mono;
    Bg=Col(bg);Panel=Col(panel);Ink=Col(ink);Accent=Col(accent);Second=Col(second);
    Method=method;
  }
  /// <summary>
  /// Prefixing "#" lets a bare six-digit hex string such as 071821 parse as an RGB color.
  /// </summary>
  static Color Col(string h){return ColorTranslator.FromHtml("#"+h);}
  /// <summary>
  /// Comparison is exact and case-sensitive; an unknown id returns null.
  /// </summary>
  public static Skin Find(string id){return All.FirstOrDefault(s=>s.Id==id);}
  /// <summary>
  /// Entries run 0 to 11 in N order, so All[n].N equals n.
  /// </summary>
  public static Skin[] All=new[]{
    new Skin(0,"photon","Photon Array","AI COMPUTE LAB","Bahnschrift","Consolas","071821","132D39","E1F8FF","6EE9FF","B9F587","Precision orbit rings"),
    new Skin(1,"caseoh","CaseOh • Stream Desk","CREATOR CONTROL ROOM","Trebuchet MS","Trebuchet MS","21132E","342343","FFF2EA","FFC47A","CA9EFF","Stream-level stacks"),
    new Skin(2,"invaders","Space Invaders","PHOSPHOR PLAYFIELD","Consolas","Consolas","100E20","1B1930","FFF6D4","A6FF79","F8A2F0","Counted invader formations"),
    new Skin(3,"tf2","Team Fortress 2","MANN CO. WORKSHOP","Impact","Bahnschrift","302521","493930","FFF0CB","FFA87E","96D6EA","Industrial pressure chevrons"),
    new Skin(4,"justice","Scales of Justice","COURT INSTRUMENTS","Georgia","Cambria","342824","FAEED7","34251F","79401C","255852","Weighted balance scales"),
    new Skin(5,"stern","Howard Stern • On Air","BROADCAST ENGINEERING","Franklin Gothic Medium","Bahnschrift","181521","2B2437","FFF5E6","FACD75","CCA7FF","Studio VU instruments"),
    new Skin(6,"matrix","The Matrix","FLAT-PANEL OPERATOR BAY","Consolas","Consolas","030F09","0B2013","D1FFE3","75FF9D","C2F577","Binary register columns"),
    new Skin(7,"medieval","The Armory","ROYAL HOUSEHOLD","Palatino Linotype","Georgia","211924","38283B","FFF1D7","F8D081","AEC4EC","Heraldic shield charges"),
    new Skin(8,"explosions","Flashpoint","HIGH-SPEED EFFECTS LAB","Impact","Bahnschrift","1C1513","33231F","FFF5E3","FFAC65","FFD76A","Radial blast envelope"),
    new Skin(9,"einstein","Einstein • Field Notes","PHYSICS LABORATORY","Cambria","Consolas","1D3332","273F3C","F2F4E6","F5D885","A5E2D9","Cartesian response plots"),
    new Skin(10,"davinci","Da Vinci • Codex","FLORENTINE WORKSHOP","Palatino Linotype","Book Antiqua","5D402C","F4DFB4","39281C","904220","475D47","Drafting compass arcs"),
    new Skin(11,"abyss","Abyssal Survey","SUBMERSIBLE CONTROL","Bahnschrift","Consolas","041923","0B2E38","E2FFF4","76F4CA","9FD7FF","Depth and pressure columns")
  };
}
