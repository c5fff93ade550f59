/*
 * Starts the app with per-monitor DPI awareness and builds the main window. With "--display
 * <device>" it places the window on the named screen and goes fullscreen once shown. With
 * "--verify <dir>" a timer waits for live samples and then runs one self-check pass. That pass
 * checks core history, rendering size, logos, fullscreen toggling, layout save and read, and
 * presets. It writes screenshots plus verification.txt (PASS or FAIL) into the directory, then
 * closes the window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public static class Program {
  [DllImport("user32.dll",EntryPoint="SetProcessDpiAwarenessContext")] static extern bool SetProcessDpiAwarenessContext(IntPtr setting);
  [STAThread]
  public static void Main(string[] args) {
    // -4 is the per-monitor-aware v2 context; any failure is swallowed so startup continues.
    try{SetProcessDpiAwarenessContext(new IntPtr(-4));}catch{}
    Application.EnableVisualStyles();
    // Verify mode needs exactly two arguments, the second being the output directory.
    bool verify=args.Length==2&&args[0]=="--verify";
    var form=new MainWindow(verify);
    if(args.Length==2&&args[0]=="--display") {
      Screen screen=Screen.AllScreens.FirstOrDefault(v=>v.DeviceName.Equals(args[1],StringComparison.OrdinalIgnoreCase));
      if(screen!=null) {
        form.StartPosition=FormStartPosition.Manual;
        // On a 1920x1080 screen at the origin this gives (20,10,850,370); smaller screens keep a
        // 20 px margin each side.
        form.Bounds=new Rectangle(screen.Bounds.X+20,screen.Bounds.Y+10,Math.Min(850,screen.Bounds.Width-40),Math.Min(370,screen.Bounds.Height-20));
        // Deferred to Shown; preset 4 applies only when the layout isn't already in Steam mode.
        form.Shown+=(o,e)=>{if(!form.D.L.Steam)form.Preset(4);form.ToggleFull();};
      }
    }
    if(verify) {
      form.StartPosition=FormStartPosition.Manual;
      form.Location=new Point(Screen.PrimaryScreen.Bounds.X+20,Screen.PrimaryScreen.Bounds.Y+20);
      var check=new Verification{Form=form,Dir=args[1],Timer=new Timer{Interval=500},Count=0};
      check.Timer.Tick+=check.Tick;
      check.Timer.Start();
    }
    Application.Run(form);
  }

  sealed class Verification {
    public MainWindow Form;
    public string Dir;
    public Timer Timer;
    public int Count;

    void Capture(Display display,string file) {
      using(var bitmap=new Bitmap(display.Width,display.Height)){display.DrawToBitmap(bitmap,display.ClientRectangle);bitmap.Save(Path.Combine(Dir,file));}
    }

    public void Tick(object sender,EventArgs e) {
      // At 500 ms per tick this waits until 62 samples arrive or 360 ticks (about 3 minutes) pass;
      // the timer stops either way.
      if(++Count<=360&&Form.samples<62)return;
      Timer.Stop();
      try {
        // Timing out without enough samples fails with the display's status text as the message.
        if(Form.samples<62)throw new Exception(Form.D.Status);
        Display display=Form.D;
        if(!display.L.Steam||!display.L.Tiles.Any(t=>t.Style==ViewStyle.CoreHistory))throw new Exception("Missing steam console");
        foreach(var pair in display.Data.Where(v=>v.Key.StartsWith("core:")))
          if(display.Hist[pair.Key].Count!=60)throw new Exception("Incomplete core history");
        Size size=Form.ClientSize;
        Form.ClientSize=new Size(2100,936);
        Capture(display,"Overview.png");
        // Adds the client area outside the panel so the panel itself is 1280x400; e.g. client 936
        // with panel 900 gives 436.
        Form.ClientSize=new Size(1280,400+(Form.ClientSize.Height-display.Height));
        using(var bitmap=new Bitmap(display.Width,display.Height)) {
          if(bitmap.Width!=1280||bitmap.Height!=400)throw new Exception("Panel size mismatch "+bitmap.Size);
          display.DrawToBitmap(bitmap,display.ClientRectangle);
          // Points 2 px inside each corner must differ from the background color, showing the
          // tiles fill the panel.
          foreach(var corner in new[]{new Point(2,2),new Point(1277,2),new Point(2,397),new Point(1277,397)})
            if(bitmap.GetPixel(corner.X,corner.Y).ToArgb()==display.BackColor.ToArgb())throw new Exception("Empty panel corner "+corner);
          bitmap.Save(Path.Combine(Dir,"SensorPanel.png"));
        }
        Form.ClientSize=size;
        foreach(LogoMode mode in Enum.GetValues(typeof(LogoMode)))
          if(mode!=LogoMode.Auto&&mode!=LogoMode.Hidden&&Marks.Get(mode.ToString().ToLowerInvariant())==null)throw new Exception("Missing logo "+mode);
        File.WriteAllLines(Path.Combine(Dir,"brand-check.txt"),new[]{"board = "+display.BoardMark}.Concat(display.Brands.Where(k=>k.Value!="").Select(k=>k.Key+" = "+k.Value)));
        if(display.Data.Keys.Any(k=>k.StartsWith("drive:"))) {
          Form.Preset(3);
          Capture(display,"Drives.png");
          Form.Preset(4);
        }
        Rectangle restore=Form.Bounds;
        // If already borderless, it leaves fullscreen first so restore holds the windowed bounds.
        if(Form.FormBorderStyle==FormBorderStyle.None){Form.ToggleFull();restore=Form.Bounds;}
        Rectangle screen=Screen.FromControl(Form).Bounds;
        Form.ToggleFull();
        // Fullscreen must cover exactly the screen the window is on, and toggling back must return
        // the saved bounds.
        if(Form.Bounds!=screen)throw new Exception("Fullscreen bounds mismatch "+screen+" vs "+Form.Bounds);
        Form.ToggleFull();
        if(Form.Bounds!=restore)throw new Exception("Restore bounds mismatch");
        string trip=Path.Combine(Dir,"roundtrip.xml");
        MainWindow.Save(trip,display.L);
        // The layout read back must hold 11 tiles.
        if(MainWindow.Read(trip).Tiles.Count!=11)throw new Exception("Layout roundtrip failed");
        Form.Preset(1);
        if(display.L.Tiles.Count!=12)throw new Exception("Instrument layout failed");
        if(display.Data.Keys.Any(k=>k.StartsWith("core:"))) {
          Form.Preset(2);
          if(!display.L.Tiles.All(t=>t.Sensor.StartsWith("core:")))throw new Exception("Core layout failed");
        }
        // The first line reports PASS, then the machine text, then one line per reading.
        File.WriteAllLines(Path.Combine(Dir,"verification.txt"),new[]{"PASS | 62 live samples, 60-sample rolling core history, rendering, fullscreen, restore, layout roundtrip and presets",display.Machine}.Concat(display.Data.Select(k=>k.Key+" | "+k.Value.Name+" | "+k.Value.Value+" "+k.Value.Unit)));
      }
      catch(Exception ex) {
        // Any failed check lands here; the window closes after either outcome.
        File.WriteAllText(Path.Combine(Dir,"verification.txt"),"FAIL "+ex);
      }
      Form.Close();
    }
  }
}
