/*
 * Runs the main window of a hardware telemetry dashboard: a Display control fills the form, a
 * toolbar sits above it, and a timer drives sampling. Each tick samples sensors on a worker
 * thread, then pushes readings, per-key history and status text into the Display and repaints it.
 * Layouts are XML files handled by one shared serializer. Reading a layout always clamps its tiles
 * and interval, and saving goes through a temporary file. Themes are the base id plus every Skin,
 * each with its own layout file, and switching saves the current layout before loading the next.
 * Tile editing, presets, import/export and settings all replace or change D.L, the layout the
 * Display draws.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;

public class MainWindow : Form {
  const string baseId="brass";
  /// <summary>
  /// The main layout file lives under local application data; theme files go in a "themes" folder
  /// beside it (see ThemePath).
  /// </summary>
  static string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PanelForge", "layout.xml");
  static XmlSerializer xml = new XmlSerializer(typeof(Layout));
  [DllImport("user32.dll")] static extern bool SetWindowPos(IntPtr h,IntPtr z,int x,int y,int w,int ht,uint flags);
  /// <summary>
  /// Falls back to the base id whenever the layout's SkinId names no known Skin, so callers always
  /// get an id that Cycle and the gallery can place.
  /// </summary>
  string CurrentId(){return Skin.Find(D.L.SkinId)==null?baseId:D.L.SkinId;}
  static string ThemePath(string id){return Path.Combine(Path.GetDirectoryName(path),"themes",id+".xml");}
  void SetSkin(string id){
    // Because && binds tighter than ||, this returns when the id is neither the base id nor a
    // known skin, or when a Steam layout is already showing that same theme.
    if(id!=baseId && Skin.Find(id)==null || D.L.Steam && CurrentId()==id)return;
    try{
      // For a Steam layout, the current layout is saved to its own theme file first, so edits made
      // under one theme come back when it is chosen again.
      if(D.L.Steam)Save(ThemePath(CurrentId()),D.L);
      string file=ThemePath(id);
      // Uses a saved theme file when there is one. Otherwise it builds a fresh layout: Foundry for
      // the base id, Studio for a skin.
      Layout l=File.Exists(file)?Read(file):id==baseId?global::Layout.Foundry():global::Layout.Studio(Skin.Find(id));
      // The main layout file is rewritten too, so the new theme is the one loaded at next
      // start-up.
      Apply(l);D.UpdateTargets();Save(path,D.L);
    }catch(Exception e){MessageBox.Show(this,e.Message,"Could not switch theme");}
  }
  /// <summary>
  /// Steps through the base id followed by all skins, wrapping at both ends.
  /// </summary>
  void Cycle(int dir){
    string[] ids=new[]{baseId}.Concat(Skin.All.Select(s=>s.Id)).ToArray();
    // Adding ids.Length keeps the index positive for dir = -1. With four ids and the current one
    // at index 0, (0+4-1)%4 = 3 picks the last skin.
    int ix=Array.IndexOf(ids,CurrentId());SetSkin(ids[(ix+ids.Length+dir)%ids.Length]);
  }
  /// <summary>
  /// Renders a layout offscreen by filling a throwaway Display with the live display's data,
  /// history and labels. The temporary Display is disposed here; the returned bitmap belongs to the
  /// caller.
  /// </summary>
  public static Bitmap Preview(Display live,Layout layout,int width,int height){
    using(var quiet=new Display()){
      quiet.Size=new Size(width,height);quiet.L=layout;quiet.Data=live.Data;quiet.Hist=live.Hist;quiet.Status=live.Status;
      quiet.BoardMark=live.BoardMark;quiet.Machine=live.Machine;quiet.Brands=live.Brands;
      Bitmap bmp=new Bitmap(width,height);quiet.DrawToBitmap(bmp,new Rectangle(0,0,width,height));return bmp;
    }
  }
  void Gallery(){
    var screen=Screen.FromControl(this).WorkingArea;
    // The dialog is capped at 1140×470 but shrinks to fit the working area of the window's screen.
    int width=Math.Min(1140,screen.Width-20),height=Math.Min(470,screen.Height-36);
    using(var f=new Form(){Text="PanelForge  /  Theme gallery",StartPosition=FormStartPosition.CenterParent,
      ClientSize=new Size(width,height),BackColor=Color.FromArgb(15,22,28),ForeColor=Color.White,
      FormBorderStyle=FormBorderStyle.FixedDialog,MaximizeBox=false,MinimizeBox=false,KeyPreview=true}){
      var root=new TableLayoutPanel(){Dock=DockStyle.Fill,Padding=new Padding(10),ColumnCount=2,RowCount=3};
      root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,Math.Min(242,width/3)));root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
      root.RowStyles.Add(new RowStyle(SizeType.Absolute,32));root.RowStyles.Add(new RowStyle(SizeType.Percent,100));root.RowStyles.Add(new RowStyle(SizeType.Absolute,39));
      f.Controls.Add(root);
      var title=new Label(){Text="INSTRUMENT THEMES",Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleLeft,ForeColor=Color.Wheat};
      root.Controls.Add(title,0,0);
      var detail=new Label(){Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleLeft,ForeColor=Color.White};root.Controls.Add(detail,1,0);
      var list=new ListBox(){Dock=DockStyle.Fill,BackColor=Color.FromArgb(27,38,46),ForeColor=Color.White,
        BorderStyle=BorderStyle.None,IntegralHeight=false,Font=new Font("Segoe UI",10F)};root.Controls.Add(list,0,1);
      // List row 0 is always the base theme, so list row n+1 matches Skin.All[n]. The handlers
      // below rely on this offset.
      list.Items.Add("01    Brass • Engine Room");
      foreach(var s in Skin.All)list.Items.Add((s.N+2).ToString("00")+"    "+s.Name);
      var pic=new PictureBox(){Dock=DockStyle.Fill,SizeMode=PictureBoxSizeMode.Zoom,BackColor=Color.FromArgb(6,11,15)};root.Controls.Add(pic,1,1);
      var help=new Label(){Text="F6 next   /   Shift+F6 previous",TextAlign=ContentAlignment.MiddleLeft,Dock=DockStyle.Fill};root.Controls.Add(help,0,2);
      var actions=new FlowLayoutPanel(){Dock=DockStyle.Fill,FlowDirection=FlowDirection.RightToLeft};root.Controls.Add(actions,1,2);
      var apply=new Button(){Text="Apply theme",Width=125,Height=31,BackColor=Color.Wheat,ForeColor=Color.Black,DialogResult=DialogResult.OK};actions.Controls.Add(apply);
      var cancel=new Button(){Text="Cancel",Width=92,Height=31,DialogResult=DialogResult.Cancel};actions.Controls.Add(cancel);
      f.AcceptButton=apply;f.CancelButton=cancel;
      // Picks the layout to preview: the live layout if it is the current Steam theme, else the
      // saved theme file, else a freshly built default. An unreadable file also falls back to the
      // default.
      list.SelectedIndexChanged+=(o,e)=>{int ix=list.SelectedIndex-1;Skin chosen=ix<0?null:Skin.All[ix];string choice=chosen==null?baseId:chosen.Id;
        Layout l;if(CurrentId()==choice&&D.L.Steam)l=D.L;
        else if(File.Exists(ThemePath(choice)))try{l=Read(ThemePath(choice));}catch{l=chosen==null?global::Layout.Foundry():global::Layout.Studio(chosen);}
        else l=chosen==null?global::Layout.Foundry():global::Layout.Studio(chosen);
        detail.Text=chosen==null?"BRASS   /   Marine gauges and orange Nixie tubes":chosen.Series+"   /   "+chosen.Method;
        // The previous preview bitmap is disposed only after the new one is assigned, so the
        // PictureBox never holds a disposed image.
        var old=pic.Image;pic.Image=Preview(D,l,1024,320);if(old!=null)old.Dispose();};
      list.DoubleClick+=(o,e)=>f.DialogResult=DialogResult.OK;
      // FindIndex gives -1 when the current theme is the base one, which selects row 0. Setting
      // SelectedIndex fires the handler above, so a preview exists before the dialog opens.
      int current=Array.FindIndex(Skin.All,s=>s.Id==CurrentId());list.SelectedIndex=current+1;
      var result=f.ShowDialog(this);
      // The last preview is released whether the dialog was applied or cancelled.
      if(pic.Image!=null){var old=pic.Image;pic.Image=null;old.Dispose();}
      if(result==DialogResult.OK)SetSkin(list.SelectedIndex==0?baseId:Skin.All[list.SelectedIndex-1].Id);
    }
  }
  /// <summary>
  /// Adds a toolbar button that runs the given action on click.
  /// </summary>
  ToolStripButton Button(string s,Action a){ var b=new ToolStripButton(s); b.Click+=(o,e)=>a(); bar.Items.Add(b); return b; }
  public Display D=new Display(); ToolStrip bar=new ToolStrip(); Timer ticker=new Timer(); ToolStripButton edit;
  public MainWindow(bool testing){
    Text="PanelForge  |  Hardware telemetry"; StartPosition=FormStartPosition.CenterScreen;
    ClientSize=new Size(Math.Min(1512,Screen.PrimaryScreen.WorkingArea.Width-32),Math.Min(684,Screen.PrimaryScreen.WorkingArea.Height-60));MinimumSize=new Size(180,160);
    // The built-in layout is the starting point. In testing mode the saved file is never read or
    // written.
    KeyPreview=true;D.L=global::Layout.Foundry();
    // A corrupt saved layout is reported and the built-in layout stays in place.
    if(!testing&&File.Exists(path))try{D.L=Read(path);}catch(Exception e){MessageBox.Show("Saved layout could not be loaded. "+e.Message);}
    D.Dock=DockStyle.Fill;Controls.Add(D);
    bar.GripStyle=ToolStripGripStyle.Hidden;bar.Padding=new Padding(8,4,8,4);
    bar.BackColor=Color.FromArgb(225,234,239);bar.Dock=DockStyle.Top;Controls.Add(bar);
    edit=Button("Edit layout",()=>{D.Editing=!D.Editing;edit.Checked=D.Editing;D.Invalidate();});
    Button("Add tile",()=>Configure(true)); Button("Configure",()=>Configure(false));
    // Removes the selected tile from the layout and clears the selection.
    Button("Remove",()=>{if(D.Selected!=null){D.L.Tiles.Remove(D.Selected);D.Selected=null;D.Invalidate();}});
    var layouts=new ToolStripDropDownButton("Layouts");bar.Items.Add(layouts);
    // The numbers passed to Preset are its case selectors, not menu positions.
    layouts.DropDownItems.Add("Steam console",null,(o,e)=>Preset(4));
    layouts.DropDownItems.Add("Classic overview",null,(o,e)=>Preset(0));
    layouts.DropDownItems.Add("Power, storage and network",null,(o,e)=>Preset(1));
    layouts.DropDownItems.Add("Drive temperatures",null,(o,e)=>Preset(3));
    layouts.DropDownItems.Add("Processor core graphs",null,(o,e)=>Preset(2));
    layouts.DropDownItems.Add("Import layout…",null,(o,e)=>FileOp(false));
    layouts.DropDownItems.Add("Export layout…",null,(o,e)=>FileOp(true));
    Button("CPU sensor",CpuHelp);Button("Themes",Gallery);Button("Settings",Settings);Button("Full screen  ⛶",ToggleFull);
    D.Configure=()=>Configure(false);
    D.MouseUp+=(o,e)=>{if(e.Button==MouseButtons.Right)Gallery();};
    // KeyPreview lets the form see these keys before the Display does. T without Ctrl or Alt opens
    // the gallery, F6 cycles themes (Shift goes backwards), and F11, or Escape in full screen,
    // toggles full screen.
    KeyDown+=(o,e)=>{if(e.KeyCode==Keys.T&&!e.Control&&!e.Alt){Gallery();e.Handled=true;}else if(e.KeyCode==Keys.F6){Cycle(e.Shift?-1:1);e.Handled=true;}else if(e.KeyCode==Keys.F11||(full&&e.KeyCode==Keys.Escape)){ToggleFull();e.Handled=true;}};
    ticker.Interval=D.L.Interval;ticker.Tick+=(o,e)=>Poll();
    // The first sample is taken once the window is shown, then the timer takes over.
    Shown+=(o,e)=>{Poll();ticker.Start();};
    FormClosing+=(o,e)=>{ticker.Stop();if(!testing)try{Save(path,D.L);}catch(Exception z){MessageBox.Show("Layout save failed. "+z.Message);}};
  }
  bool busy,full;Rectangle prior;FormWindowState priorState;
  public void ToggleFull(){
    // RestoreBounds is stored when maximised, so leaving full screen gives back the normal-size
    // rectangle and the old window state.
    if(!full){var scr=Screen.FromControl(this);priorState=WindowState;prior=priorState==FormWindowState.Normal?Bounds:RestoreBounds;
      WindowState=FormWindowState.Normal;FormBorderStyle=FormBorderStyle.None;bar.Visible=false;
      // The window is set to Normal before its bounds are set to the screen's, then positioned
      // again natively over the whole screen.
      Bounds=scr.Bounds;var b=scr.Bounds;SetWindowPos(Handle,IntPtr.Zero,b.X,b.Y,b.Width,b.Height,0x0014);full=true;}  else {FormBorderStyle=FormBorderStyle.Sizable;bar.Visible=true;Bounds=prior;WindowState=priorState;full=false;}
  }
  Sensors sensors; public int samples;
  /// <summary>
  /// The busy flag drops ticks that arrive while a sample is still running. Sensors are created
  /// lazily on the worker thread, and the code after the await runs back on the UI thread.
  /// </summary>
  async void Poll(){
    if(busy)return;busy=true;
    try{
      var data=await Task.Run(()=>{if(sensors==null)sensors=new Sensors();sensors.Identify();return sensors.Sample();});
      // The form may have closed while the sample ran.
      if(IsDisposed)return;
      D.Data=data;D.UpdateTargets();D.BoardMark=sensors.BoardMark;
      D.Brands=D.Data.ToDictionary(k=>k.Key,k=>sensors.Mark(k.Key,k.Value));
      KeysList.Choices=D.Data.Keys.OrderBy(k=>k).ToArray();
      // Each key keeps at most 60 values: adding the 61st removes the oldest. Null numbers are
      // kept as gaps.
      foreach(var k in D.Data){List<double?> l;if(!D.Hist.TryGetValue(k.Key,out l))D.Hist[k.Key]=l=new List<double?>();
        l.Add(k.Value.Number);if(l.Count>60)l.RemoveAt(0);}
      D.Machine=sensors.Board+"    /    "+sensors.CPU+"    /    "+sensors.GPU;
      D.Status="LIVE    •    "+DateTime.Now.ToString("HH:mm:ss")+"    /    "+(D.L.Interval/1000.0)+" s refresh    /    "+Environment.MachineName;
      samples++;D.Invalidate();
    }catch(Exception e){D.Status="Acquisition error    /    "+e.Message;D.Invalidate();}
    finally{busy=false;}
  }
  /// <summary>
  /// Clamps a tile into the canvas and fills in a missing sensor or accent. For example, with
  /// canvas 1200, Width 2000 becomes 1200 and X is forced to 0; Height is kept between 54 and 481,
  /// and Y is kept between 85 and a floor that depends on the canvas.
  /// </summary>
  internal static void Clean(Tile t,int canvas=1200){
    t.Width=Math.Max(80,Math.Min(canvas,t.Width));t.Height=Math.Max(54,Math.Min(481,t.Height));
    t.X=Math.Max(0,Math.Min(canvas-t.Width,t.X));t.Y=Math.Max(85,Math.Min((canvas==1512?636:606)-t.Height,t.Y));
    if(string.IsNullOrEmpty(t.Sensor))t.Sensor="cpu";if(t.Accent==null)t.Accent="#54E5DF";
  }
  /// <summary>
  /// DTDs are refused and input is capped at 2,000,000 characters. A missing tile list, or one with
  /// more than 500 tiles, throws.
  /// </summary>
  public static Layout Read(string p){ using(var r=XmlReader.Create(p,new XmlReaderSettings(){DtdProcessing=DtdProcessing.Prohibit,MaxCharactersInDocument=2000000})){
    var l=(Layout)xml.Deserialize(r);if(l.Tiles==null||l.Tiles.Count>500)throw new InvalidDataException("Invalid tile count.");
    // Tiles are clamped to a 1512 canvas for Steam layouts and to 1200 otherwise, and the interval
    // is kept within 500–60000 ms, so 100 becomes 500.
    global::Layout.UpgradeScene(l);foreach(var t in l.Tiles)Clean(t,l.Steam?1512:1200);
    l.Interval=Math.Max(500,Math.Min(60000,l.Interval));return l;
  }}
  public static void Save(string p,Layout l){ Directory.CreateDirectory(Path.GetDirectoryName(p));
    // Writes to a uniquely named temporary file first. A failed write then leaves any existing
    // file untouched.
    string tmp=p+"."+Guid.NewGuid().ToString("N")+".tmp";
    using(var f=File.Create(tmp))xml.Serialize(f,l);
    if(File.Exists(p))File.Replace(tmp,p,null);else File.Move(tmp,p);
  }
  void FileOp(bool write){ using(FileDialog d=write?(FileDialog)new SaveFileDialog():new OpenFileDialog()){ d.Filter="PanelForge layout (*.xml)|*.xml";
    if(d.ShowDialog(this)!=DialogResult.OK)return; try{ if(write)Save(d.FileName,D.L); else Apply(Read(d.FileName));}catch(Exception e){MessageBox.Show(e.Message);} }}
  /// <summary>
  /// Clears the selection because the selected tile belongs to the old layout, and keeps the timer
  /// interval in step with the new layout.
  /// </summary>
  void Apply(Layout l){D.L=l;ticker.Interval=l.Interval;D.Selected=null;D.Invalidate();}
  public void Preset(int idx){
    // 4 is the Steam layout and 0 the default layout. 3 is drive keys, 1 a fixed key list and 2
    // processor cores, each laid out in a grid.
    if(idx==4){Apply(global::Layout.Foundry());return;}
    Layout l=global::Layout.Default(); if(idx==0){Apply(l);return;}
    string[] keys=idx==3?D.Data.Keys.Where(k=>k.StartsWith("drive:")).OrderBy(k=>k).ToArray()
      :idx==1?new[]{"cv","cp","gp","dt","link","rx","tx","up","time","date","gf","used"}
      :D.Cores();
    // With no keys found, the current layout is left unchanged.
    if(keys.Length==0){MessageBox.Show("No matching sensors have been detected yet.");return;}
    l.Tiles.Clear();l.Title=idx==3?"Drive temperatures":idx==1?"System instruments":"Processor core activity";
    // For 12 keys: ceil(sqrt(18)) = 5 columns, (12+4)/5 = 3 rows, cells 227×155. Tile 7 then sits
    // at column 2, row 1, X 486, Y 293, size 219×146.
    int cols=Math.Max(3,(int)Math.Ceiling(Math.Sqrt(keys.Length*1.5))),rows=(keys.Length+cols-1)/cols,w=1136/cols,h=466/rows;
    string[] accents=new[]{"#54E5DF","#FFAE73","#9CB9FF"};
    // TryGetValue leaves r null for keys not sampled yet, and the caption falls back to the raw
    // key.
    for(int i=0;i<keys.Length;i++){Reading r;D.Data.TryGetValue(keys[i],out r);
      l.Tiles.Add(new Tile(){Sensor=keys[i],Caption=r==null?keys[i]:r.Name,
        X=32+(i%cols)*w,Y=138+(i/cols)*h,Width=w-8,Height=h-9,Style=idx==2?ViewStyle.Core:ViewStyle.Trend,Accent=accents[(i/cols)%3]});}
    Apply(l);
  }
  static Button DialogButton(Form f,string text,DialogResult res){var b=new Button(){Text=text,Dock=DockStyle.Bottom,Height=36,DialogResult=res};f.Controls.Add(b);return b;}
  void Configure(bool add){
    if(!add&&D.Selected==null){MessageBox.Show("Turn on Edit layout and select a tile first.");return;}
    // Edits a copy, so cancelling leaves the selected tile untouched.
    var t=add?new Tile(){Sensor="cpu",Caption="",X=56,Y=156,Width=290,Height=134,Accent="#54E5DF",Style=ViewStyle.Trend}
      :new Tile(){Logo=D.Selected.Logo,Sensor=D.Selected.Sensor,Caption=D.Selected.Caption,X=D.Selected.X,Y=D.Selected.Y,Height=D.Selected.Height,Width=D.Selected.Width,Accent=D.Selected.Accent,Style=D.Selected.Style,ChartCeiling=D.Selected.ChartCeiling};
    // The original is captured here so it can be replaced at its own index after the dialog
    // closes.
    var a=D.Selected;
    using(var f=new Form(){Text=add?"Add a sensor tile":"Configure tile",Size=new Size(520,490),StartPosition=FormStartPosition.CenterParent}){
      var grid=new PropertyGrid(){Dock=DockStyle.Fill,SelectedObject=t,ToolbarVisible=false};f.Controls.Add(grid);
      var pick=new ComboBox(){Dock=DockStyle.Top,DropDownStyle=ComboBoxStyle.DropDownList};
      var list=D.Data.OrderBy(k=>k.Value.Name).ToList();
      foreach(var k in list)pick.Items.Add(k.Value.Name+"   ["+k.Value.Value+" "+k.Value.Unit+"]");
      // A sensor missing from the current data gives -1, which leaves the combo box unselected.
      pick.SelectedIndex=list.FindIndex(k=>k.Key==t.Sensor);
      // Changing the sensor clears the caption.
      pick.SelectedIndexChanged+=(o,e)=>{if(pick.SelectedIndex>=0){t.Sensor=list[pick.SelectedIndex].Key;t.Caption="";grid.Refresh();}};
      f.Controls.Add(pick);
      var color=new Button(){Text="Choose accent color…",Dock=DockStyle.Bottom};
      color.Click+=(o,e)=>{using(var c=new ColorDialog()){if(c.ShowDialog(f)==DialogResult.OK){t.Accent=ColorTranslator.ToHtml(c.Color);grid.Refresh();}}};
      f.Controls.Add(color);DialogButton(f,"Apply tile",DialogResult.OK);if(f.ShowDialog(this)!=DialogResult.OK)return;
      // The edited tile is clamped to the layout's canvas before it is added or put in place of
      // the original.
      Clean(t,D.L.Steam?1512:1200);if(add)D.L.Tiles.Add(t);else D.L.Tiles[D.L.Tiles.IndexOf(a)]=t;
      D.Selected=t;D.Editing=edit.Checked=true;D.Invalidate();
    }
  }
  void CpuHelp(){
    string hwinfo=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),"HWiNFO64","HWiNFO64.EXE");
    // The "ctsource" reading describes where CPU temperature currently comes from.
    Reading r;string src=D.Data.TryGetValue("ctsource",out r)?r.Value:"Waiting for a sample.";
    string text=src+Environment.NewLine+Environment.NewLine+"For HWiNFO, open Sensors and enable Shared Memory Support in Settings. PanelForge retries automatically. Libre Hardware Monitor WMI is also supported.";
    // The offer to launch the monitoring tool appears only when its executable exists under
    // Program Files.
    if(File.Exists(hwinfo)){if(MessageBox.Show(this,text+Environment.NewLine+Environment.NewLine+"Open HWiNFO64?","CPU temperature source",MessageBoxButtons.YesNo,MessageBoxIcon.Information)==DialogResult.Yes)
      try{Process.Start(new ProcessStartInfo(hwinfo){UseShellExecute=true});}catch(Exception e){MessageBox.Show(e.Message);}}
    else MessageBox.Show(this,text,"CPU temperature source");
  }
  void Settings(){
    using(var f=new Form(){Text="Dashboard settings",Size=new Size(380,Skin.Find(D.L.SkinId)==null?210:286),
      StartPosition=FormStartPosition.CenterParent}){
      var p=new FlowLayoutPanel(){Dock=DockStyle.Fill,FlowDirection=FlowDirection.TopDown};
      var t=new TextBox(){Text=D.L.Title,Width=315};var i=new NumericUpDown(){Minimum=500,Maximum=60000,Increment=500,Value=D.L.Interval};
      p.Controls.Add(new Label(){Text="Dashboard title",AutoSize=true});p.Controls.Add(t);
      p.Controls.Add(new Label(){Text="Sampling interval (milliseconds)",AutoSize=true});p.Controls.Add(i);
      // The value is clamped into the control's 30–92 range. The control is shown only for a known
      // skin, but its value is written back either way.
      var overlay=new NumericUpDown(){Minimum=30,Maximum=92,Value=Math.Max(30,Math.Min(92,D.L.OverlayStrength))};
      if(Skin.Find(D.L.SkinId)!=null){
        p.Controls.Add(new Label(){Text="Instrument overlay opacity (%)",AutoSize=true});p.Controls.Add(overlay);
      }
      f.Controls.Add(p);DialogButton(f,"Save settings",DialogResult.OK);
      if(f.ShowDialog(this)==DialogResult.OK){
        // The timer and the layout get the same new interval.
        D.L.OverlayStrength=(int)overlay.Value;D.L.Title=t.Text;ticker.Interval=D.L.Interval=(int)i.Value;D.Invalidate();
      }
    }
  }
}
