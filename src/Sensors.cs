/*
 * Builds one snapshot of machine readings per Sample call, keyed by short strings. Identify must
 * run first: it caches the board, CPU and GPU names from WMI and opens a hardware monitor,
 * preferring a shared-memory map and otherwise a WMI namespace. Both monitors are reduced to the
 * same rows of device, label, kind, unit and value. Sample combines those rows with performance
 * counters and system calls, and records which device fed each key so Mark can use it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic.Devices;
using Row=(string dev,string label,int kind,string unit,double v);

public class Sensors {
  public string Board,CPU,GPU,BoardMark;
  // Indexed by HWiNFO's reading type: none, temp, volt, fan, current, power, clock, usage, other.
  static string[] units={"","°C","V","RPM","A","W","MHz","%",""},lhmTypes={"","Temperature","Voltage","Fan","Current","Power","Clock","Load"};
  /// <summary>
  /// Gauge maximum per reading kind, in the same order as units; a 150 W power reading fills half
  /// of a 300 W gauge.
  /// </summary>
  static double[] scales={100,100,2,3000,100,300,6000,100,100};
  // Key, device prefix, reading type and name of each hardware-monitor key.
  static string[][] mon="ct CPU 1 CPU temperature|cv CPU 2 CPU voltage|cp CPU 5 CPU power|clk CPU 6 Processor clock|gt GPU 1 GPU temperature|gc GPU 6 GPU clock|gp GPU 5 GPU power|gf GPU 3 GPU fan"
    .Split('|').Select(s=>s.Split(new[]{' '},4)).ToArray();
  MemoryMappedFile hw; ManagementScope lhm; PerformanceCounter total; PerformanceCounter[] cores;
  Dictionary<string,Reading> d; Dictionary<string,string> devs=new Dictionary<string,string>();
  /// <summary>
  /// Byte counters and the timestamp from the previous Sample, used for transfer rates.
  /// </summary>
  long rx0,tx0; double t0;

  /// <summary>
  /// Joins the requested properties of the first result with spaces, or returns empty when there is
  /// no result or an error.
  /// </summary>
  static string Wmi(string cls,string props){
    try{using(var s=new ManagementObjectSearcher("SELECT "+props+" FROM "+cls))foreach(var o in s.Get())return string.Join(" ",props.Split(',').Select(p=>(o[p]+"").Trim())).Trim();}catch{}
    return "";
  }
  public void Identify(){
    if(Board==null){Board=Wmi("Win32_BaseBoard","Manufacturer,Product");CPU=Wmi("Win32_Processor","Name");GPU=Wmi("Win32_VideoController","Name");
      if(Board=="")Board="Unknown board";if(CPU=="")CPU="Unknown processor";if(GPU=="")GPU="Unknown graphics";BoardMark=Marks.Match(Board);}
    // The search for a monitor is repeated on every call until one is open, and the shared map is
    // tried first.
    if(hw!=null||lhm!=null)return;
    try{hw=MemoryMappedFile.OpenExisting("Global\\HWiNFO_SENS_SM2",MemoryMappedFileRights.Read);return;}catch{}
    try{var s=new ManagementScope(@"root\LibreHardwareMonitor");s.Connect();lhm=s;}catch{}
  }
  /// <summary>
  /// After the signature check, header words give the offset and stride of the sensor name records
  /// and of the reading records, plus their counts. Each reading record supplies its kind, the
  /// index of its sensor name, a label, a unit and a double. Strings are fixed-width fields cut at
  /// the first NUL.
  /// </summary>
  List<Row> Hw(){ using(var a=hw.CreateViewAccessor(0,0,MemoryMappedFileAccess.Read)){
    if(a.ReadUInt32(0)!=0x53695748)throw new InvalidDataException("HWiNFO closed");
    Func<long,int,string> str=(p,n)=>{var b=new byte[n];a.ReadArray(p,b,0,n);return Encoding.Default.GetString(b).Split('\0')[0];};
    long so=a.ReadUInt32(20),ss=a.ReadUInt32(24),ro=a.ReadUInt32(32),rs=a.ReadUInt32(36);
    var names=Enumerable.Range(0,(int)a.ReadUInt32(28)).Select(i=>str(so+i*ss+8,128)).ToArray();var rows=new List<Row>();
    for(long i=0,p=ro;i<a.ReadUInt32(40);i++,p+=rs)rows.Add((names[a.ReadUInt32(p+4)],str(p+12,128),(int)a.ReadUInt32(p),str(p+268,16),a.ReadDouble(p+284)));
    return rows;
  }}
  List<Row> Lhm(){
    Func<string,IEnumerable<ManagementBaseObject>> q=c=>new ManagementObjectSearcher(lhm,new ObjectQuery("SELECT * FROM "+c)).Get().Cast<ManagementBaseObject>();
    // Device names get prefixes like CPU:, GPU: or Drive:, so the prefix filters in Sample work
    // for both monitors.
    var parts=q("Hardware").ToDictionary(o=>o["Identifier"]+"",o=>{string t=o["HardwareType"]+"";return (t=="Cpu"?"CPU":t.StartsWith("Gpu")?"GPU":t=="Storage"?"Drive":t)+": "+o["Name"];});
    // An unknown sensor type gives IndexOf -1, which becomes kind 0; a missing parent leaves the
    // device empty.
    return q("Sensor").Select(o=>{int k=Math.Max(0,Array.IndexOf(lhmTypes,o["SensorType"]+""));string dev;parts.TryGetValue(o["Parent"]+"",out dev);
      return (dev??"",o["Name"]+"",k,units[k],Convert.ToDouble(o["Value"]));}).ToList();
  }
  /// <summary>
  /// Any exception from the getter, including one from a null interface list, records the reading
  /// as n/a with no number.
  /// </summary>
  void Put(string k,string name,string unit,double max,Func<double?> f){double? v=null;try{v=f();}catch{}
    // Volts keep three decimals and everything else at most one, in invariant culture: 1.281 stays
    // 1.281, and 61.46 becomes 61.5.
    d[k]=new Reading(name,v==null?"n/a":v.Value.ToString(unit=="V"?"0.000":"0.#",CultureInfo.InvariantCulture),unit,v,max);}
  void Text(string k,string name,string v){d[k]=new Reading(name,v,"",null,100);}
  /// <summary>
  /// The first call only stores the counter and reports 0; 1,000,000 followed by 1,500,000 half a
  /// second later gives 1,000,000 per second.
  /// </summary>
  double? Rate(ref long last,long now,double span){long p=last;last=now;return p==0?0:(now-p)/span;}
  public Dictionary<string,Reading> Sample(){
    d=new Dictionary<string,Reading>();var dv=new Dictionary<string,string>();var rows=new List<Row>();
    // A monitor whose signature or read fails is dropped; Identify() looks for one again.
    try{if(hw!=null)rows=Hw();}catch{hw.Dispose();hw=null;}
    try{if(lhm!=null)rows=Lhm();}catch{lhm=null;}
    string src=hw!=null?"HWiNFO shared memory":lhm!=null?"Libre Hardware Monitor WMI":null;
    Put("cpu","Processor load","%",100,()=>(total=total??new PerformanceCounter("Processor","% Processor Time","_Total")).NextValue());
    // One counter per logical processor, each created lazily and kept across samples.
    if(cores==null)cores=new PerformanceCounter[Environment.ProcessorCount];
    for(int i=0;i<cores.Length;i++){int n=i;Put("core:"+n,"Core "+n,"%",100,()=>(cores[n]=cores[n]??new PerformanceCounter("Processor","% Processor Time",n+"")).NextValue());}
    Put("ram","Memory load","%",100,()=>{var c=new ComputerInfo();return 100.0*(c.TotalPhysicalMemory-c.AvailablePhysicalMemory)/c.TotalPhysicalMemory;});
    Put("used","Storage used","%",100,()=>{var c=new DriveInfo(Path.GetPathRoot(typeof(object).Assembly.Location));return 100.0*(c.TotalSize-c.TotalFreeSpace)/c.TotalSize;});
    double now=Stopwatch.GetTimestamp()/(double)Stopwatch.Frequency,span=now-t0;t0=now;NetworkInterface[] nics=null;
    try{nics=NetworkInterface.GetAllNetworkInterfaces().Where(n=>n.OperationalStatus==OperationalStatus.Up&&n.NetworkInterfaceType!=NetworkInterfaceType.Loopback).ToArray();}catch{}
    Put("rx","Download","B/s",1.25e8,()=>Rate(ref rx0,nics.Sum(n=>n.GetIPv4Statistics().BytesReceived),span));
    Put("tx","Upload","B/s",1.25e8,()=>Rate(ref tx0,nics.Sum(n=>n.GetIPv4Statistics().BytesSent),span));
    Put("link","Link speed","Mbps",1000,()=>nics.Max(n=>n.Speed)/1e6);
    // Whole days, then hours and minutes: 93,784 s reads 1d 02:03.
    var up=TimeSpan.FromSeconds(now);d["up"]=new Reading("Uptime",(int)up.TotalDays+"d "+up.ToString("hh\\:mm"),"",up.TotalHours,168);
    Text("time","Local time",DateTime.Now.ToString("HH:mm:ss"));Text("date","Date",DateTime.Now.ToString("d"));
    foreach(var m in mon){int k=int.Parse(m[2]);
      // Takes the first row with the right device prefix and kind, preferring labels with package,
      // tctl or tdie; the stable sort keeps monitor order among the rest. With no match, the
      // default tuple has a null dev.
      var r=rows.Where(x=>x.dev.StartsWith(m[1])&&x.kind==k).OrderBy(x=>Regex.IsMatch(x.label,"package|tctl|tdie",RegexOptions.IgnoreCase)?0:1).FirstOrDefault();
      if(r.dev!=null)dv[m[0]]=r.dev;
      // With no row, the clock falls back to the WMI processor speed and other keys read n/a.
      Put(m[0],m[3],r.dev!=null?r.unit:units[k],scales[k],()=>r.dev!=null?r.v:m[0]=="clk"?double.Parse(Wmi("Win32_Processor","CurrentClockSpeed")):(double?)null);}
    // One temperature per drive device, numbered in monitor order; each name drops the text up to
    // the first colon.
    var drives=rows.Where(x=>x.kind==1&&Regex.IsMatch(x.dev,@"^(S\.M\.A\.R\.T\.|Drive)")).GroupBy(x=>x.dev).Select(g=>g.First()).ToList();
    for(int i=0;i<drives.Count;i++){var x=drives[i];dv["drive:"+i]=x.dev;Put("drive:"+i,x.dev.Substring(x.dev.IndexOf(':')+1).Trim(),x.unit,100,()=>x.v);}
    var hot=drives.OrderByDescending(x=>x.v).FirstOrDefault();if(hot.dev!=null)dv["dt"]=hot.dev;
    Put("dt","Drive temperature","°C",100,()=>hot.dev!=null?hot.v:(double?)null);
    string cd;Text("ctsource","CPU temperature source",dv.TryGetValue("ct",out cd)?src+" / "+cd:"No CPU temperature source found"+(src==null?": HWiNFO shared memory and Libre Hardware Monitor WMI are not available":" in "+src));
    // The device map is replaced only after the whole sample is built.
    devs=dv;return d;
  }
  /// <summary>
  /// Uses the device that fed the key in the last sample; otherwise CPU keys fall back to the
  /// processor name, keys starting with g to the GPU name, and all others to empty.
  /// </summary>
  public string Mark(string key,Reading r){string dev;return Marks.Match(devs.TryGetValue(key,out dev)?dev:key=="cpu"||key=="clk"||key.StartsWith("core:")?CPU:key[0]=='g'?GPU:"");}
}
