/*
 * Builds dashboard layouts of positioned telemetry tiles, and eases dial values toward targets.
 * Layout holds page settings and a list of Tile records. Default and Foundry place tiles at fixed
 * coordinates, while MakeScene carves one fixed rectangle by parsing a compact split spec chosen
 * per skin. UpgradeScene rebuilds the legacy scene for a saved layout's skin; when the saved tiles
 * match that geometry, it hands each tile, with its matching modern scene tile, to a placement
 * copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

/// <summary>
/// Moves Value toward Target as a critically damped spring with angular frequency 8.5, applying the
/// closed-form solution over each dt step.
/// </summary>
public sealed class DialMotion
{
    public double Value, Target, Velocity;
    public DialMotion(double v) { Value = Target = v; }
    /// <summary>
    /// Returns true while still moving. Once Value is within .002 of Target and speed is below .02,
    /// it snaps Value to Target, zeroes Velocity and returns false. Example: Value 1, Target 0,
    /// Velocity 0 and dt .1 give acceleration 8.5 and decay ≈ .427, so Value ≈ .791 and Velocity ≈
    /// -3.09.
    /// </summary>
    public bool Advance(double dt)
    {
        double delta = Value - Target;
        double acceleration = Velocity + 8.5 * delta;
        double decay = Math.Exp(-8.5 * dt);
        Value = Target + (delta + acceleration * dt) * decay;
        Velocity = (Velocity - 8.5 * acceleration * dt) * decay;
        if (Math.Abs(Value - Target) < .002 && Math.Abs(Velocity) < .02) { Value = Target; Velocity = 0; return false; }
        return true;
    }
}
public class Tile
{
    public LogoMode Logo { get; set; }
    /// <summary>
    /// The property grid dropdown for Sensor lists whatever KeysList.Choices holds at the time.
    /// </summary>
    [TypeConverter(typeof(KeysList))]
    public string Sensor { get; set; }
    public string Caption { get; set; }
    public ViewStyle Style { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public string Accent { get; set; }
    public double ChartCeiling { get; set; }
}
public class KeysList : StringConverter
{
    /// <summary>
    /// Static and initially empty, so it offers no standard values until filled, and every Tile
    /// shares the one list.
    /// </summary>
    public static string[] Choices = new string[0];
    public override bool GetStandardValuesSupported(ITypeDescriptorContext c) { return true; }
    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext c) { return new StandardValuesCollection(Choices); }
}

public class Layout
{
    public string Title = "Hardware telemetry";
    public int Interval = 2000;
    public List<Tile> Tiles = new List<Tile>();
    public string SkinId = "";
    public int OverlayStrength = 62;
    public bool Steam;
    /// <summary>
    /// 0 marks a layout with legacy scene geometry; MakeScene sets 1 for modern scenes, and
    /// UpgradeScene sets 1 after migrating.
    /// </summary>
    public int SceneRevision;

    public static Layout Default()
    {
        Layout l = new Layout();
        // The argument order of t is sensor, caption, x, y, width, height, accent, style.
        string cool = "#54E5DF", warm = "#FFAE73", violet = "#9CB9FF"; Action<string,string,int,int,int,int,string,ViewStyle> t = (k,n,x,y,w,h,c,s) => l.Tiles.Add(new Tile{Sensor=k,Caption=n,X=x,Y=y,Width=w,Height=h,Accent=c,Style=s});
        t("cpu","Processor load",32,138,380,188,cool,ViewStyle.Trend);
        t("gt","GPU temperature",422,138,380,188,warm,ViewStyle.Trend);
        t("ram","Memory load",812,138,356,188,violet,ViewStyle.Segments);
        string[] auto={"clk","ct","gc","gp"},autoNames={"CPU clock","CPU temperature","GPU clock","GPU power"}; string[] compat={"rx","tx","gf","time"},compatNames={"Download","Upload","GPU fan","Local time"};
        // Two rows of four value tiles spaced 287 apart, so i=3 sits at x 893. The first row is at
        // y 338 and the second at y 471.
        for(int i=0;i<4;i++)
        {
            t(auto[i],autoNames[i],32+287*i,338,275,121,i<2?cool:warm,ViewStyle.Value);
            t(compat[i],compatNames[i],32+287*i,471,275,121,i<2?violet:(i==2?warm:cool),ViewStyle.Value);
        }
        return l;
    }


    public static Layout Foundry()
    {
        Layout l = new Layout { Steam = true, Title = "The Engine Room", Interval = 1000 };
        // Unlike Default, style comes before accent here.
        Action<string,string,int,int,int,int,ViewStyle,string> t = (k,n,x,y,w,h,s,c) => l.Tiles.Add(new Tile { Sensor = k, Caption = n, X = x, Y = y, Width = w, Height = h, Style = s, Accent = c });
        string amber = "#FFE4A1", teal = "#89DFB6";
        t("cpu", "Processor load", 20, 88, 420, 299, ViewStyle.Dial, amber);
        t("cpu", "Core activity recorder", 450, 88, 612, 299, ViewStyle.CoreHistory, teal);
        t("gt", "Graphics temperature", 1072, 88, 420, 299, ViewStyle.Dial, amber);
        string[] keys = { "clk","ram","gc","gp","rx","tx","time","up" };
        string[] names = { "Processor clock","Memory in use","Graphics clock","Graphics power","Network receive","Network transmit","Local time","System uptime" };
        // i%4 picks the column and i/4 the row, so i=5 lands at x 394, y 518.
        for(int i=0;i<8;i++) t(keys[i], names[i], 26+(i%4)*368, 396+(i/4)*122, 356, 114, ViewStyle.Nixie, amber);
        return l;
    }


    /// <summary>
    /// Returns early when the skin id finds no skin or SceneRevision is already 1 or more.
    /// Otherwise it always ends with SceneRevision 1, even if no geometry matched.
    /// </summary>
    public static void UpgradeScene(Layout l)
    {
        // legacy holds the geometry older saves were built with.
        Skin s=Skin.Find(l.SkinId); if(s==null||l.SceneRevision>=1) return; Layout legacy=MakeScene(s,true); Layout current=Studio(s);
        // Counts must be equal and every legacy rectangle must appear among the saved tiles, so a
        // layout with moved or resized tiles is left as is.
        bool sameGeometry=l.Tiles.Count==legacy.Tiles.Count&&legacy.Tiles.All(a=>l.Tiles.Any(t=>t.X==a.X&&t.Y==a.Y&&t.Width==a.Width&&t.Height==a.Height));
        // Each saved tile is mapped, through its legacy twin, to the modern tile with the same
        // sensor. "cpu" occurs twice (CoreBars and CoreHistory), so for it Style must match too.
        if(sameGeometry) foreach(Tile t in l.Tiles){Tile a=legacy.Tiles.First(k=>t.X==k.X&&t.Y==k.Y&&t.Width==k.Width&&t.Height==k.Height);Tile d=current.Tiles.First(k=>k.Sensor==a.Sensor&&(a.Sensor!="cpu"||k.Style==a.Style));SceneTilePlacement.CopyPlacement(t,d);}
        l.SceneRevision=1;
    }
    public static Layout Studio(Skin s)
    {
        return MakeScene(s,false);
    }
    /// <summary>
    /// With legacy true it uses the old spec table and SceneRevision 0. With false it wraps the
    /// modern core in a 77/23 vertical split with a six-tile bottom row and SceneRevision 1. Both
    /// tables are indexed by s.N.
    /// </summary>
    public static Layout MakeScene(Skin s,bool legacy)
    {
        RectangleF r = new RectangleF(14,85,1484,551);
        Layout l = new Layout { SkinId = s.Id, Steam = true, Title = s.Name, Interval = 1000 };
        // A letter followed by "(" is a container: H splits width, V splits height, and its
        // children are comma-separated "percent:child" entries. A letter without "(" is a leaf, so
        // H and V also name leaf tiles.
        string[] legacySpecs = {
            "H(22:A,78:V(61:H(25:C,50:H,25:G),39:V(50:H(25:K,25:V,25:M,25:W),50:H(25:R,25:T,25:L,25:U))))",
            "H(23:V(78:A,22:L),77:V(52:H(30:C,40:H,30:G),24:H(34:M,33:W,33:U),24:H(25:R,25:T,25:K,25:V)))",
            "V(61:H(19:C,22:A,42:H,17:G),39:H(50:V(50:H(50:K,50:V),50:H(50:R,50:T)),50:V(50:H(50:M,50:W),50:H(50:L,50:U))))",
            "H(77:V(56:H(26:C,26:G,48:H),22:H(25:M,25:W,25:K,25:V),22:H(25:R,25:T,25:L,25:U)),23:A)",
            "H(23:V(75:A,25:U),52:V(52:H,24:H(34:K,33:V,33:W),24:H(34:R,33:T,33:M)),25:V(40:C,40:G,20:L))",
            "V(58:H(24:A,24:C,28:H,24:G),42:H(25:V(50:R,50:T),25:V(50:K,50:V),25:V(50:M,50:W),25:V(50:L,50:U)))",
            "H(38:V(52:A,48:H),62:V(54:H(50:C,50:G),23:H(25:K,25:V,25:M,25:W),23:H(25:R,25:T,25:L,25:U)))",
            "H(22:V(76:A,24:L),27:V(50:C,50:G),51:V(54:H,23:H(25:K,25:V,25:W,25:M),23:H(33:R,33:T,34:U)))",
            "V(55:H(28:A,22:C,29:H,21:G),45:H(34:V(50:H(50:K,50:V),50:H(50:R,50:T)),33:V(50:W,50:M),33:V(50:L,50:U)))",
            "H(22:A,48:V(52:H,24:H(50:K,50:V),24:H(34:R,33:T,33:W)),30:V(50:H(50:C,50:G),25:H(50:L,50:U),25:M))",
            "H(25:V(72:A,28:L),48:V(51:H(50:C,50:G),49:H),27:V(25:H(50:K,50:V),25:H(50:M,50:W),25:H(50:R,50:T),25:U))",
            "H(20:V(75:A,25:U),59:V(53:H,24:H(34:M,33:K,33:V),23:H(25:R,25:T,25:W,25:L)),21:V(50:C,50:G))"
        };
        string[] modernCore = {
            "H(24:V(51:C,49:G),47:A,29:V(65:H,35:H(50:M,50:W)))",
            "H(25:V(60:C,40:H(50:M,50:W)),50:A,25:V(48:G,52:H))",
            "H(24:V(53:C,47:G),44:A,32:V(69:H,31:H(50:M,50:W)))",
            "H(29:V(62:H,38:H(50:M,50:W)),45:A,26:V(50:C,50:G))",
            "H(25:V(51:C,49:G),46:A,29:V(62:H,38:H(50:W,50:M)))",
            "H(26:V(49:C,51:H),48:A,26:V(60:G,40:H(50:M,50:W)))",
            "H(28:V(60:H,40:H(50:M,50:W)),46:A,26:V(50:C,50:G))",
            "H(24:V(50:C,50:G),47:A,29:V(60:H,40:H(50:M,50:W)))",
            "H(26:V(62:C,38:H(50:W,50:M)),47:A,27:V(48:G,52:H))",
            "H(25:V(48:C,52:G),48:A,27:V(61:H,39:H(50:M,50:W)))",
            "H(27:V(65:H,35:H(50:M,50:W)),48:A,25:V(52:C,48:G))",
            "H(25:V(60:C,40:H(50:M,50:W)),46:A,29:V(50:G,50:H))"
        };
        // keys and names run parallel to the letter string "ACGHKMVWRTLU"; a leaf letter's
        // position there picks its sensor and caption.
        string[] keys = {"art","cpu","gt","cpu","clk","ram","gc","gp","rx","tx","time","up"};
        string[] names = {s.Series,"Processor load","Graphics temperature","Physical core history","Processor clock","Memory load","Graphics clock","Graphics power","Download","Upload","Local time","Uptime"};
        Action<char,RectangleF> put = (c,b) => {
            string order = "ACGHKMVWRTLU"; int i = order.IndexOf(c); string cap = names[i];
            if (s.N==2) { if(c=='C') cap="1UP  /  CPU LOAD"; if(c=='G') cap="2UP  /  GPU TEMP"; if(c=='H') cap="CORE INVADERS"; if(c=='L') cap="MISSION CLOCK"; }
            if (s.N==6) { if(c=='H') cap="CORE TRACE"; if(c=='C') cap="CPU  /  REGISTER A"; if(c=='G') cap="GPU  /  REGISTER B"; }
            // Each box is truncated to int and inset 4 on every side. Even letter positions take
            // s.Second and odd ones s.Accent. T and R give Value, M Segments, H CoreHistory, C and
            // G CoreBars, A Nixie, and K, V, W, L, U Trend.
            l.Tiles.Add(new Tile { Sensor = keys[i], Caption = cap, X = (int)b.X + 4, Y = (int)b.Y + 4, Width = (int)b.Width - 8, Height = (int)b.Height - 8, Accent = ColorTranslator.ToHtml(i % 2 == 0 ? s.Second : s.Accent), Style = c == 'T' ? ViewStyle.Value : (c == 'M' ? ViewStyle.Segments : (c == 'H' ? ViewStyle.CoreHistory : ((c == 'C' || c == 'G') ? ViewStyle.CoreBars : (c == 'A' ? ViewStyle.Nixie : (c == 'R' ? ViewStyle.Value : ViewStyle.Trend))))) });
        };
        string spec = legacy?legacySpecs[s.N]:"V(77:"+modernCore[s.N]+",23:H(17:K,17:V,16:R,16:T,18:L,16:U))";
        l.SceneRevision = legacy ? 0 : 1;
        // parse is assigned null first so the lambda can call itself. All recursion levels share
        // pos, which walks spec left to right.
        int pos = 0; Action<RectangleF> parse = null;
        parse = box => {
            char op = spec[pos++];
            // Reaching the end of spec, or any character other than "(", makes the letter a leaf.
            if (pos >= spec.Length || spec[pos] != '(') { put(op, box); return; }
            pos++; float acc = 0;
            // The loop continues while the character after a child is ","; that same test consumes
            // the closing ")" and ends the container.
            do {
                int st = pos;
                while (char.IsDigit(spec[pos])) pos++;
                // The extra pos++ skips the ":". acc sums earlier shares, so each child starts
                // where the previous one ended.
                int n = int.Parse(spec.Substring(st, pos - st)); pos++;
                float f = n / 100f;
                // Example: the modern root V gives a bottom band at y ≈ 509.27 with height ≈
                // 126.73. Its 17:K child is 252.28 wide at x 14, giving a tile at X 18, Y 513 with
                // Width 244 and Height 118.
                RectangleF child = op == 'H' ? new RectangleF(box.X + box.Width * acc, box.Y, box.Width * f, box.Height) :
                    new RectangleF(box.X, box.Y + box.Height * acc, box.Width, box.Height * f);
                parse(child); acc += f;
            } while (spec[pos++] == ',');
        };
        parse(r);
        return l;
    }
}
