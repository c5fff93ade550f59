// Stand-in for HWiNFO's shared-memory sensor interface (Global\HWiNFO_SENS_SM2), which runs only on Windows.
// Usage: hwinfo.exe READINGS_FILE [PanelForge args...]; each file line is "device | label | kind | unit | value".
// Under Mono a named map is seen only by its own process, so this publishes it and runs PanelForge in-process.
using System;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Threading;

public static class HwinfoStub {
  static string[] kinds={"none","temp","volt","fan","current","power","clock","usage","other"};
  public static MemoryMappedFile Publish(string[] lines){var m=MemoryMappedFile.CreateNew("Global\\HWiNFO_SENS_SM2",1<<20);Write(m,lines);return m;}
  static void Str(MemoryMappedViewAccessor a,long p,string s,int n){var b=new byte[n];var e=Encoding.Default.GetBytes(s);Array.Copy(e,b,Math.Min(e.Length,n-1));a.WriteArray(p,b,0,n);}
  public static void Write(MemoryMappedFile m,string[] lines){
    var rows=lines.Where(l=>!l.StartsWith("#")).Select(l=>l.Split('|').Select(s=>s.Trim()).ToArray()).Where(r=>r.Length==5).ToList();
    var devs=rows.Select(r=>r[0]).Distinct().ToList();uint ro=44+264*(uint)devs.Count;
    using(var a=m.CreateViewAccessor()){
      a.Write(0,0x53695748u);a.Write(4,2u);a.Write(8,0u);a.Write(12,DateTime.Now.Ticks);
      a.Write(20,44u);a.Write(24,264u);a.Write(28,(uint)devs.Count);a.Write(32,ro);a.Write(36,316u);a.Write(40,(uint)rows.Count);
      for(int i=0;i<devs.Count;i++){long p=44+264*i;a.Write(p,(uint)i);a.Write(p+4,0u);Str(a,p+8,devs[i],128);Str(a,p+136,devs[i],128);}
      for(int i=0;i<rows.Count;i++){long p=ro+316*i;var r=rows[i];double v=double.Parse(r[4],CultureInfo.InvariantCulture);
        a.Write(p,(uint)Array.IndexOf(kinds,r[2]));a.Write(p+4,(uint)devs.IndexOf(r[0]));a.Write(p+8,(uint)i);
        Str(a,p+12,r[1],128);Str(a,p+140,r[1],128);Str(a,p+268,r[3],16);for(int j=0;j<4;j++)a.Write(p+284+8*j,v);}
    }
  }
  [STAThread]
  public static void Main(string[] args){
    var m=Publish(File.ReadAllLines(args[0]));
    // Rereads the file every second; a half-saved file is skipped until the next pass.
    new Thread(()=>{for(;;){Thread.Sleep(1000);try{Write(m,File.ReadAllLines(args[0]));}catch{}}}){IsBackground=true}.Start();
    Program.Main(args.Skip(1).ToArray());GC.KeepAlive(m);
  }
}
