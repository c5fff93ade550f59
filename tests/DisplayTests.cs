/*
 * Exercises Display offscreen. Every view style and a skinned scene are rendered through
 * MainWindow.Preview, and editing and dial easing are driven through a subclass that exposes the
 * protected mouse handlers and the motion map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class DisplayTests {
  class Probe : Display {
    /// <summary>
    /// The client is sized to the larger canvas, and editing is on so the mouse handlers act.
    /// </summary>
    public Probe(){Size=new Size(1512,650);L=global::Layout.Foundry();Editing=true;}
    public void Mouse(string what,int x,int y,int clicks=1){var e=new MouseEventArgs(MouseButtons.Left,clicks,x,y,0);
      if(what=="down")OnMouseDown(e);else if(what=="move")OnMouseMove(e);else if(what=="up")OnMouseUp(e);else OnMouseDoubleClick(e);}
    public DialMotion Motion(Tile t){return motions[t];}
  }
  static Display Live(){
    var d=new Display();d.Status="LIVE";d.Machine="Board / CPU / GPU";d.BoardMark="asus";
    // Each history has 60 samples with a gap wherever i%7==3, so plotted lines split into runs;
    // core:10 checks the numeric ordering of cores.
    foreach(var k in new[]{"cpu","core:0","core:1","core:10","gt"}){d.Data[k]=new Reading(k,"42","%",42,100);d.Hist[k]=Enumerable.Range(0,60).Select(i=>(double?)(i%7==3?(double?)null:i)).ToList();}
    d.Data["time"]=new Reading("Local time","12:00:00","",null,0);d.Brands["cpu"]="intel";return d;
  }
  [Fact]
  public void EveryStyleRendersWithFilledCorners(){
    var layout=new Layout();int i=0;
    // One tile per style, five per row, alternating between a bound and an unbound sensor so the
    // paths without a reading draw too.
    foreach(ViewStyle s in Enum.GetValues(typeof(ViewStyle)))layout.Tiles.Add(new Tile{Sensor=i%2==0?"cpu":"missing",Caption="",Style=s,X=20+(i%5)*230,Y=90+(i++/5)*250,Width=220,Height=240,Accent="#FFAE73",Logo=LogoMode.Auto});
    // The preview's aspect differs from the canvas, so the corners fall in the letterbox and must
    // carry the painted background rather than the control's back colour.
    using(var live=Live())using(var bmp=MainWindow.Preview(live,layout,1280,400))
      foreach(var p in new[]{new Point(2,2),new Point(1277,2),new Point(2,397),new Point(1277,397)})Assert.NotEqual(live.BackColor.ToArgb(),bmp.GetPixel(p.X,p.Y).ToArgb());
  }
  [Fact]
  public void SkinnedStudioSceneDrawsItsBackdrop(){
    Skin s=Skin.Find("stern");
    using(var live=Live())using(var bmp=MainWindow.Preview(live,Layout.Studio(s),1024,320))Assert.Equal(s.Bg.ToArgb(),bmp.GetPixel(2,2).ToArgb());
  }
  [Fact]
  public void DragMovesAndGripResizesTheSelectedTile(){
    using(var d=new Probe()){Tile t=d.L.Tiles[0];
      // Pointer deltas of (−10,−3) move the tile; the later grip drag of (−20,+10) changes only
      // its size.
      d.Mouse("down",t.X+50,t.Y+50);d.Mouse("move",t.X+40,t.Y+47);d.Mouse("up",t.X+40,t.Y+47);
      Assert.Same(t,d.Selected);Assert.Equal(new Rectangle(10,85,420,299),new Rectangle(t.X,t.Y,t.Width,t.Height));
      d.Mouse("down",t.X+t.Width-4,t.Y+t.Height-4);d.Mouse("move",t.X+t.Width-24,t.Y+t.Height+6);
      Assert.Equal(new Rectangle(10,85,400,309),new Rectangle(t.X,t.Y,t.Width,t.Height));
      d.Mouse("down",5,300);Assert.Null(d.Selected);}
  }
  [Fact]
  public void DoubleClickSelectsAndConfigures(){
    using(var d=new Probe()){int calls=0;d.Configure=()=>calls++;Tile t=d.L.Tiles[5];
      d.Mouse("double",t.X+10,t.Y+10,2);Assert.Same(t,d.Selected);Assert.Equal(1,calls);
      // With editing off, the handler returns early and Configure is not called again.
      d.Editing=false;d.Mouse("double",t.X+10,t.Y+10,2);Assert.Equal(1,calls);}
  }
  [Fact]
  public void UpdateTargetsEasesTheDialTowardTheReading(){
    using(var d=new Probe()){Tile dial=d.L.Tiles[0];d.Data["cpu"]=new Reading("Processor load","20","%",20,100);d.UpdateTargets();
      Assert.Equal(.2,d.Motion(dial).Value,3);
      d.Data["cpu"]=new Reading("Processor load","80","%",80,100);d.UpdateTargets();Assert.Equal(.8,d.Motion(dial).Target,3);
      // Pumps messages for up to five seconds so the 16 ms timer can tick until the needle
      // arrives.
      var until=DateTime.Now.AddSeconds(5);while(d.Motion(dial).Value<.8&&DateTime.Now<until)Application.DoEvents();
      Assert.Equal(.8,d.Motion(dial).Value,3);}
  }
}
