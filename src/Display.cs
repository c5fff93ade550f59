/*
 * Renders a dashboard of sensor tiles onto a fixed-size virtual canvas that is scaled and centred
 * inside the control, and lets the user move, resize and configure tiles while Editing is set.
 * Callers fill Data and Hist, set L, and call UpdateTargets after each new sample so dial tiles
 * get new targets. The timer then advances each DialMotion and repaints until all of them settle.
 * OnPaint picks colours and fonts on every paint, fills the client, and draws the header and then
 * each tile through DrawTile, which dispatches on the tile's style. Mouse handlers map client
 * points back to canvas units with the same Fit used for painting, so hit tests match what is
 * drawn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

public class Display : Control {
  /// <summary>
  /// Data holds the latest reading per sensor key and Hist the sample history per key, where a null
  /// entry is a gap that breaks a plotted line; a tile with a null Sensor is looked up under the
  /// empty key.
  /// </summary>
  public Layout L;public Dictionary<string,Reading> Data=new Dictionary<string,Reading>();public Dictionary<string,List<double?>> Hist=new Dictionary<string,List<double?>>();
  public Dictionary<string,string> Brands=new Dictionary<string,string>();public string Status="",Machine="",BoardMark="";public bool Editing;public Tile Selected;public Action Configure;
  /// <summary>
  /// Keyed by the tile instance, so a needle keeps its position across UpdateTargets calls only
  /// while that same object stays in the layout.
  /// </summary>
  protected Dictionary<Tile,DialMotion> motions=new Dictionary<Tile,DialMotion>();
  /// <summary>
  /// drag is the canvas point where the button went down and start is the tile's bounds at that
  /// moment; moves are computed from these rather than accumulated, so rounding never drifts.
  /// </summary>
  Timer anim=new Timer(){Interval=16};Stopwatch clock=new Stopwatch();PointF? drag;Rectangle start;bool resizing;
  /// <summary>
  /// Colours and font names are reassigned at the start of every paint, so the drawing helpers rely
  /// on a paint having set them; the installed-family set is built once per process.
  /// </summary>
  Color bg,face,ink,rim;string font,mono;Skin skin;static HashSet<string> installed=new HashSet<string>(FontFamily.Families.Select(f=>f.Name));
  public Display(){
    SetStyle(ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer|ControlStyles.UserPaint|ControlStyles.ResizeRedraw,true);DoubleBuffered=true;
    // Each tick advances every motion by the real time since the previous tick; Advance reports
    // whether a motion is still moving, and once none are, the timer stops after one final
    // repaint.
    anim.Tick+=(o,e)=>{double dt=clock.Elapsed.TotalSeconds;clock.Restart();bool moving=false;foreach(var m in motions.Values)moving|=m.Advance(dt);if(!moving)anim.Stop();Invalidate();};
  }
  int CanvasWidth{get{return L.Steam?1512:1200;}}
  int CanvasHeight{get{return L.Steam?650:620;}}
  /// <summary>
  /// Uniform scale that fits the canvas, plus offsets that centre it: an 800×310 client with the
  /// 1200×620 canvas gives s=min(0.667,0.5)=0.5, ox=(800−600)/2=100, oy=0, leaving bars at the left
  /// and right.
  /// </summary>
  float Fit(out float ox,out float oy){
    float s=Math.Min(ClientSize.Width/(float)CanvasWidth,ClientSize.Height/(float)CanvasHeight);ox=(ClientSize.Width-CanvasWidth*s)/2;oy=(ClientSize.Height-CanvasHeight*s)/2;return s;
  }
  PointF ToCanvas(Point p){float ox,oy,s=Fit(out ox,out oy);return new PointF((p.X-ox)/s,(p.Y-oy)/s);}
  static RectangleF Box(Tile t){return new RectangleF(t.X,t.Y,t.Width,t.Height);}
  /// <summary>
  /// The 16-unit square in a tile's bottom-right corner, where a press resizes the tile instead of
  /// moving it.
  /// </summary>
  static RectangleF Grip(Tile t){return new RectangleF(t.X+t.Width-16,t.Y+t.Height-16,16,16);}
  static Color Col(string html,Color fallback){try{return string.IsNullOrEmpty(html)?fallback:ColorTranslator.FromHtml(html);}catch{return fallback;}}
  /// <summary>
  /// Share of Max clamped to 0..1: 42 of 100 gives 0.42 and 150 of 100 gives 1; a null reading, a
  /// missing number or a non-positive Max gives 0.
  /// </summary>
  static double Fraction(Reading r){return r!=null&&r.Number.HasValue&&r.Max>0?Math.Max(0,Math.Min(1,r.Number.Value/r.Max)):0;}
  /// <summary>
  /// Rebuilds the motion map from the current dial tiles and reuses existing motions, so needles
  /// glide on from where they are; motions of removed tiles are dropped. The timer starts only when
  /// some motion is off target or still moving, and the clock is restarted first so the first
  /// tick's dt excludes idle time.
  /// </summary>
  public void UpdateTargets(){
    var next=new Dictionary<Tile,DialMotion>();
    foreach(var t in L.Tiles.Where(t=>t.Style==ViewStyle.Dial)){DialMotion m;Reading r;Data.TryGetValue(t.Sensor??"",out r);double v=Fraction(r);if(!motions.TryGetValue(t,out m))m=new DialMotion(v);m.Target=v;next[t]=m;}
    motions=next;if(!anim.Enabled&&next.Values.Any(m=>m.Value!=m.Target||m.Velocity!=0)){clock.Restart();anim.Start();}
  }
  /// <summary>
  /// Sizes are in pixels, so text scales with the paint transform; an uninstalled family falls back
  /// to generic monospace when it is the current mono font, otherwise to generic sans serif.
  /// </summary>
  Font Make(string family,float size){return new Font(installed.Contains(family)?family:(family==mono?FontFamily.GenericMonospace:FontFamily.GenericSansSerif).Name,size,GraphicsUnit.Pixel);}
  void Write(Graphics g,string s,string family,float size,Color c,RectangleF r,StringAlignment h,StringAlignment v){
    if(size<1||r.Width<1||r.Height<1)return;
    using(var f=Make(family,size))using(var b=new SolidBrush(c))using(var sf=new StringFormat(){Alignment=h,LineAlignment=v,Trimming=StringTrimming.EllipsisCharacter,FormatFlags=StringFormatFlags.NoWrap})g.DrawString(s??"",f,b,r,sf);
  }
  protected override void OnPaint(PaintEventArgs e){
    Graphics g=e.Graphics;skin=Skin.Find(L.SkinId);g.SmoothingMode=SmoothingMode.AntiAlias;g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.AntiAlias;
    // Overlay strength is clamped to 0..100 and mapped to alpha, so 40 gives 40*255/100=102 and
    // the skin's panel colour shows partly transparent over the backdrop.
    if(skin!=null){bg=skin.Bg;face=Color.FromArgb(Math.Max(0,Math.Min(100,L.OverlayStrength))*255/100,skin.Panel);ink=skin.Ink;rim=skin.Second;font=skin.Face;mono=skin.Mono;}
    else if(L.Steam){bg=Color.FromArgb(24,18,12);face=Color.FromArgb(78,60,33);ink=Color.FromArgb(255,238,204);rim=Color.FromArgb(201,160,84);font="Georgia";mono="Consolas";}
    else{bg=Color.FromArgb(13,19,24);face=Color.FromArgb(26,36,44);ink=Color.FromArgb(228,238,244);rim=Color.FromArgb(52,70,82);font="Segoe UI";mono="Consolas";}
    // Filled before the transform, so the letterbox bars around the scaled canvas also get the
    // background colour.
    using(var b=new SolidBrush(bg))g.FillRectangle(b,ClientRectangle);
    float ox,oy,s=Fit(out ox,out oy);g.TranslateTransform(ox,oy);g.ScaleTransform(s,s);
    int w=CanvasWidth;
    using(var b=new SolidBrush(face))g.FillRectangle(b,14,6,w-28,70);using(var p=new Pen(Color.FromArgb(90,rim),2))g.DrawLine(p,14,80,w-14,80);
    Write(g,L.Title,font,30,ink,new RectangleF(20,8,w*.55f,40),StringAlignment.Near,StringAlignment.Center);
    Write(g,Status,mono,13,Color.FromArgb(180,ink),new RectangleF(22,50,w*.55f,24),StringAlignment.Near,StringAlignment.Center);
    Write(g,Machine,font,14,Color.FromArgb(200,ink),new RectangleF(w*.45f,14,w*.55f-150,56),StringAlignment.Far,StringAlignment.Center);
    Marks.Draw(g,Marks.Get(BoardMark),w-76,42,110,56);
    // Tiles are drawn in list order, so later tiles cover earlier ones, and Pick searches from the
    // end to match.
    foreach(var t in L.Tiles)DrawTile(g,t);
  }
  void DrawTile(Graphics g,Tile t){
    RectangleF r=Box(t);Color acc=Col(t.Accent,rim);Reading rd;Data.TryGetValue(t.Sensor??"",out rd);
    // The caption falls back to the reading's name and then to the raw sensor key; the value reads
    // -- without a reading, and an empty unit leaves no trailing space.
    string cap=!string.IsNullOrEmpty(t.Caption)?t.Caption:rd!=null?rd.Name:t.Sensor;string val=rd==null?"--":(rd.Value+" "+rd.Unit).Trim();
    using(var b=new SolidBrush(face))g.FillRectangle(b,r);
    using(var p=new Pen(Color.FromArgb(120,L.Steam&&skin==null?rim:acc),1.5f))g.DrawRectangle(p,r.X,r.Y,r.Width,r.Height);
    // Value and Nixie show the reading in the body, so they skip the header value. Header text is
    // an eighth of the tile height held to 10..20, so a tile 240 high gets 30, which is capped to
    // 20. The right edge leaves 48 units when there is a mark and 10 when there is not.
    Image mark=t.Logo==LogoMode.Hidden?null:Marks.Get(MarkId(t));bool big=t.Style==ViewStyle.Value||t.Style==ViewStyle.Nixie;float head=Math.Min(20,Math.Max(10,r.Height/8)),right=r.Right-(mark==null?10:48),vw=0;
    // The header value is measured to its own width, capped at 60% of the tile, and the caption
    // gets the rest.
    if(!big)using(var f=Make(mono,head))vw=Math.Min(r.Width*.6f,g.MeasureString(val,f).Width+4);
    Write(g,cap,font,head,ink,new RectangleF(r.X+10,r.Y+6,right-r.X-10-vw,head*1.5f),StringAlignment.Near,StringAlignment.Center);
    if(!big)Write(g,val,mono,head,acc,new RectangleF(right-vw,r.Y+6,vw,head*1.5f),StringAlignment.Far,StringAlignment.Center);
    RectangleF c=new RectangleF(r.X+10,r.Y+head*1.5f+12,r.Width-20,r.Height-head*1.5f-20);
    if(c.Width>4&&c.Height>4)switch(t.Style){
      // The vertical scale is the tile's ceiling, else the reading's Max, else 0, which makes
      // Series scale to its largest sample.
      case ViewStyle.Trend:case ViewStyle.Core:Series(g,c,Line(t.Sensor),t.ChartCeiling>0?t.ChartCeiling:rd!=null&&rd.Max>0?rd.Max:0,acc,t.Style==ViewStyle.Core);break;
      // One segment per 22 units of width, at least 8: width 200 gives 9 segments, and a fraction
      // of 0.42 lights round(3.78)=4 of them.
      case ViewStyle.Segments:{int n=Math.Max(8,(int)(c.Width/22)),lit=(int)Math.Round(n*Fraction(rd));float sw=c.Width/n;
        for(int i=0;i<n;i++)using(var b=new SolidBrush(i<lit?acc:Color.FromArgb(40,acc)))g.FillRectangle(b,c.X+i*sw+1,c.Y+c.Height*.2f,sw-3,c.Height*.6f);break;}
      case ViewStyle.Value:Write(g,val,mono,Math.Min(c.Height*.7f,c.Width/Math.Max(3,val.Length)*1.6f),acc,c,StringAlignment.Center,StringAlignment.Center);break;
      case ViewStyle.Nixie:Nixie(g,c,rd==null?"--":rd.Value,rd==null?"":rd.Unit,acc);break;
      // Uses the eased needle position once UpdateTargets has made a motion for this tile,
      // otherwise the raw fraction.
      case ViewStyle.Dial:{DialMotion m;Dial(g,c,motions.TryGetValue(t,out m)?m.Value:Fraction(rd),rd==null?0:rd.Max,acc,val);break;}
      case ViewStyle.CoreHistory:{var keys=Cores();float sh=c.Height/Math.Max(1,keys.Length);
        for(int i=0;i<keys.Length;i++){var s=new RectangleF(c.X,c.Y+i*sh,c.Width,sh-2);using(var b=new SolidBrush(Color.FromArgb(30,acc)))g.FillRectangle(b,s);Series(g,s,Line(keys[i]),Data[keys[i]].Max>0?Data[keys[i]].Max:100,acc,true);}break;}
      // Only a cpu tile with per-core readings draws one bar per core; any other tile draws a
      // single bar for its own reading, empty when it has none.
      case ViewStyle.CoreBars:{var keys=Cores();var bars=t.Sensor=="cpu"&&keys.Length>0?keys.Select(k=>Data[k]).ToArray():new[]{rd};float bw=c.Width/bars.Length;
        for(int i=0;i<bars.Length;i++){var x=bars[i];float f=(float)Fraction(x);
          using(var b=new SolidBrush(Color.FromArgb(40,acc)))g.FillRectangle(b,c.X+i*bw+1,c.Y,Math.Max(1,bw-3),c.Height);using(var b=new SolidBrush(acc))g.FillRectangle(b,c.X+i*bw+1,c.Bottom-c.Height*f,Math.Max(1,bw-3),c.Height*f);}break;}
      case ViewStyle.Photograph:Marks.Draw(g,Marks.Get(MarkId(t)),c.X+c.Width/2,c.Y+c.Height/2,c.Width,c.Height);break;
      case ViewStyle.ThemedMeter:{float d=Math.Min(c.Width,c.Height*1.6f)*.9f;var a=new RectangleF(c.X+(c.Width-d)/2,c.Y+8,d,d);
        // A dim track runs from 180° through 360° across the top, then an accent arc proportional
        // to the fraction, at least 1° wide.
        using(var p=new Pen(skin==null?Color.FromArgb(50,acc):skin.Second,d/12))g.DrawArc(p,a,180,180);using(var p=new Pen(skin==null?acc:skin.Accent,d/12))g.DrawArc(p,a,180,Math.Max(1,180*(float)Fraction(rd)));
        Write(g,skin==null?"":skin.Method,font,Math.Min(14,c.Height/6),ink,new RectangleF(c.X,c.Bottom-c.Height/5,c.Width,c.Height/5),StringAlignment.Center,StringAlignment.Center);break;}
    }
    Marks.Draw(g,mark,r.Right-28,r.Y+6+head*.75f,36,head*1.4f);
    if(Editing)using(var p=new Pen(t==Selected?Color.Gold:Color.FromArgb(160,ink),t==Selected?3:1){DashStyle=t==Selected?DashStyle.Solid:DashStyle.Dash}){
      g.DrawRectangle(p,r.X,r.Y,r.Width,r.Height);if(t==Selected)using(var b=new SolidBrush(Color.Gold))g.FillRectangle(b,Grip(t));}
  }
  string MarkId(Tile t){string id;return t.Logo==LogoMode.Auto?(Brands.TryGetValue(t.Sensor??"",out id)?id:""):t.Logo.ToString().ToLowerInvariant();}
  /// <summary>
  /// Sorted by the number after the prefix, so core:10 follows core:2 rather than core:1; a suffix
  /// that is not an integer makes int.Parse throw.
  /// </summary>
  internal string[] Cores(){return Data.Keys.Where(k=>k.StartsWith("core:")).OrderBy(k=>int.Parse(k.Substring(5))).ToArray();}
  List<double?> Line(string key){List<double?> l;return Hist.TryGetValue(key??"",out l)?l:new List<double?>();}
  /// <summary>
  /// Plots right-aligned with 59 gaps across the width, so the newest sample lands on the right
  /// edge: with 60 samples, i=59 maps to c.Right and i=0 to c.X.
  /// </summary>
  void Series(Graphics g,RectangleF c,List<double?> h,double top,Color acc,bool fill){
    // A non-positive ceiling becomes the largest sample, or 1 when there is none, so the division
    // below never uses zero.
    if(top<=0)top=h.Where(v=>v.HasValue).Select(v=>v.Value).DefaultIfEmpty(0).Max();if(top<=0)top=1;
    var run=new List<PointF>();
    // Loops one past the end to flush the last run; a null sample ends a run, and runs of a single
    // point are discarded because a line needs two.
    for(int i=0;i<=h.Count;i++){
      if(i<h.Count&&h[i].HasValue){run.Add(new PointF(c.Right-(h.Count-1-i)*c.Width/59f,c.Bottom-c.Height*(float)Math.Max(0,Math.Min(1,h[i].Value/top))));continue;}
      if(run.Count>1){if(fill)using(var b=new SolidBrush(Color.FromArgb(90,acc)))g.FillPolygon(b,run.Concat(new[]{new PointF(run.Last().X,c.Bottom),new PointF(run[0].X,c.Bottom)}).ToArray());
        using(var p=new Pen(acc,2))g.DrawLines(p,run.ToArray());}
      run.Clear();
    }
  }
  void Nixie(Graphics g,RectangleF c,string v,string unit,Color acc){
    Color glow=Color.FromArgb(255,140,40);float uw=string.IsNullOrEmpty(unit)?0:Math.Min(c.Width*.25f,unit.Length*c.Height*.3f);
    // The unit column takes at most a quarter of the width. Tube width is the remaining width per
    // character, capped at 120 and at half the height, and tube height is 2.2 times that within
    // the box. The row is centred.
    float tw=Math.Min((c.Width-uw)/Math.Max(1,v.Length),Math.Min(120,c.Height*.5f)),th=Math.Min(c.Height,tw*2.2f);float x=c.X+(c.Width-uw-tw*v.Length)/2;
    foreach(char ch in v){var tube=new RectangleF(x+2,c.Y+(c.Height-th)/2,tw-4,th);
      using(var b=new SolidBrush(Color.FromArgb(200,20,12,8)))g.FillRectangle(b,tube);using(var b=new SolidBrush(Color.FromArgb(50,glow)))g.FillEllipse(b,tube);
      using(var p=new Pen(Color.FromArgb(150,acc)))g.DrawRectangle(p,tube.X,tube.Y,tube.Width,tube.Height);
      Write(g,ch.ToString(),mono,Math.Min(tube.Height*.8f,tube.Width*1.4f),glow,tube,StringAlignment.Center,StringAlignment.Center);x+=tw;}
    Write(g,unit,mono,Math.Min(18,c.Height*.3f),acc,new RectangleF(x+4,c.Y,uw,c.Height),StringAlignment.Near,StringAlignment.Far);
  }
  /// <summary>
  /// Angles start at 135° and run clockwise in screen coordinates over 270°: eleven ticks lie 27°
  /// apart, and ticks 0, 5 and 10 are longer and labelled 0, max/2 and max.
  /// </summary>
  void Dial(Graphics g,RectangleF c,double f,double max,Color acc,string val){
    float d=Math.Min(c.Width,c.Height),cx=c.X+c.Width/2,cy=c.Y+c.Height/2,rad=d/2-4;
    using(var b=new SolidBrush(Color.FromArgb(235,22,18,14)))g.FillEllipse(b,cx-rad,cy-rad,rad*2,rad*2);
    using(var p=new Pen(rim,d/28))g.DrawEllipse(p,cx-rad,cy-rad,rad*2,rad*2);
    using(var p=new Pen(acc,1.5f))for(int i=0;i<=10;i++){double a=(135+27*i)*Math.PI/180;float k=i%5==0?.78f:.85f;
      g.DrawLine(p,cx+(float)Math.Cos(a)*rad*k,cy+(float)Math.Sin(a)*rad*k,cx+(float)Math.Cos(a)*rad*.93f,cy+(float)Math.Sin(a)*rad*.93f);
      if(i%5==0)Write(g,(max*i/10).ToString("0"),mono,d/16,acc,new RectangleF(cx+(float)Math.Cos(a)*rad*.6f-d/8,cy+(float)Math.Sin(a)*rad*.6f-d/16,d/4,d/8),StringAlignment.Center,StringAlignment.Center);}
    Write(g,val,mono,d/11,ink,new RectangleF(cx-rad,cy+rad*.58f,rad*2,d/7),StringAlignment.Center,StringAlignment.Center);
    // For example f=0.5 gives 270°, straight up, and f=0.25 gives 202.5°, left and slightly above
    // centre.
    double n=(135+270*f)*Math.PI/180;
    using(var p=new Pen(Color.FromArgb(255,96,64),d/45){EndCap=LineCap.Triangle})g.DrawLine(p,cx,cy,cx+(float)Math.Cos(n)*rad*.86f,cy+(float)Math.Sin(n)*rad*.86f);
    using(var b=new SolidBrush(rim))g.FillEllipse(b,cx-d/20,cy-d/20,d/10,d/10);
  }
  /// <summary>
  /// The topmost tile under the point, or null over empty canvas.
  /// </summary>
  Tile Pick(PointF p){return L.Tiles.LastOrDefault(t=>Box(t).Contains(p));}
  protected override void OnMouseDown(MouseEventArgs e){
    base.OnMouseDown(e);if(!Editing||e.Button!=MouseButtons.Left)return;
    // Every left press replaces the selection, so a press on empty canvas clears it.
    PointF p=ToCanvas(e.Location);Selected=Pick(p);drag=Selected==null?(PointF?)null:p;
    if(Selected!=null){start=new Rectangle(Selected.X,Selected.Y,Selected.Width,Selected.Height);resizing=Grip(Selected).Contains(p);}
    Invalidate();
  }
  protected override void OnMouseMove(MouseEventArgs e){
    base.OnMouseMove(e);if(!Editing||Selected==null||drag==null||e.Button!=MouseButtons.Left)return;
    PointF p=ToCanvas(e.Location);int dx=(int)(p.X-drag.Value.X),dy=(int)(p.Y-drag.Value.Y);
    if(resizing){Selected.Width=start.Width+dx;Selected.Height=start.Height+dy;}else{Selected.X=start.X+dx;Selected.Y=start.Y+dy;}
    // Clean is applied after every change, so whatever it enforces holds during the drag.
    MainWindow.Clean(Selected,CanvasWidth);Invalidate();
  }
  /// <summary>
  /// The selection stays after release; only the anchor is cleared, so later moves without a press
  /// do nothing.
  /// </summary>
  protected override void OnMouseUp(MouseEventArgs e){drag=null;base.OnMouseUp(e);}
  protected override void OnMouseDoubleClick(MouseEventArgs e){
    base.OnMouseDoubleClick(e);if(!Editing||e.Button!=MouseButtons.Left)return;
    Selected=Pick(ToCanvas(e.Location));Invalidate();if(Selected!=null&&Configure!=null)Configure();
  }
}
