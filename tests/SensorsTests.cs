/*
 * Checks Sensors without a hardware monitor and then with a fake shared-memory map built from the
 * pipe-separated rows below. The map's signature is later corrupted to show that a dead monitor is
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// One class, so its tests run one at a time: the named map is shared by the whole process.
public class SensorsTests {
  /// <summary>
  /// Identify runs before each Sample so that a newly published map is found.
  /// </summary>
  static Dictionary<string,Reading> Poll(Sensors s){s.Identify();return s.Sample();}
  static string[] Cores=Enumerable.Range(0,Environment.ProcessorCount).Select(i=>"core:"+i).ToArray();
  /// <summary>
  /// The two CPU temperatures check that the tctl label wins over the plain core sensor, and the
  /// two drives check per-drive keys and the hottest-drive pick.
  /// </summary>
  static string[] File={
    "# device | label | kind | unit | value",
    "CPU [#0]: AMD Ryzen 7 5800X | Core 0 Clock | clock | MHz | 4650",
    "CPU [#0]: AMD Ryzen 7 5800X | CPU Core | temp | °C | 48",
    "CPU [#0]: AMD Ryzen 7 5800X | CPU (Tctl/Tdie) | temp | °C | 61.5",
    "CPU [#0]: AMD Ryzen 7 5800X | CPU Core Voltage | volt | V | 1.281",
    "CPU [#0]: AMD Ryzen 7 5800X | CPU Package Power | power | W | 74.2",
    "GPU [#0]: NVIDIA GeForce RTX 3070 | GPU Temperature | temp | °C | 54",
    "GPU [#0]: NVIDIA GeForce RTX 3070 | GPU Clock | clock | MHz | 1905",
    "GPU [#0]: NVIDIA GeForce RTX 3070 | GPU Power | power | W | 182.4",
    "GPU [#0]: NVIDIA GeForce RTX 3070 | GPU Fan1 | fan | RPM | 1320",
    "S.M.A.R.T.: Samsung SSD 980 PRO 1TB | Drive Temperature | temp | °C | 41",
    "S.M.A.R.T.: Seagate ST2000DM008 | Drive Temperature | temp | °C | 35"};

  [Fact] public void WithoutMonitorEveryKeyIsPresent(){
    var d=Poll(new Sensors());
    foreach(var k in "cpu ram used rx tx link up time date clk ct cv cp gt gc gp gf dt ctsource".Split(' ').Concat(Cores))Assert.True(d.ContainsKey(k),k);
    // Per-core, processor, memory and storage readings come from the system itself, so they need
    // no monitor.
    foreach(var k in new[]{"cpu","ram","used"}.Concat(Cores))Assert.True(d[k].Number!=null,k);
    Assert.Null(d["ct"].Number);Assert.Equal("n/a",d["ct"].Value);
    Assert.StartsWith("No CPU temperature source found",d["ctsource"].Value);
  }

  [Fact] public void HwinfoMapIsPickedUpReadAndDroppedOnDead(){
    var s=new Sensors();Assert.Null(Poll(s)["ct"].Number);
    using(var m=HwinfoStub.Publish(File)){
      var d=Poll(s);
      var want=new Dictionary<string,double>{{"ct",61.5},{"cv",1.281},{"cp",74.2},{"clk",4650},{"gt",54},{"gc",1905},{"gp",182.4},{"gf",1320},{"drive:0",41},{"drive:1",35},{"dt",41}};
      foreach(var w in want)Assert.Equal(w.Value,d[w.Key].Number);
      Assert.Equal("Samsung SSD 980 PRO 1TB",d["drive:0"].Name);Assert.Contains("HWiNFO",d["ctsource"].Value);
      Assert.Equal("samsung",s.Mark("drive:0",d["drive:0"]));Assert.Equal("seagate",s.Mark("drive:1",d["drive:1"]));
      // Rewritten rows in the still-open map are read on the next poll without reopening it.
      HwinfoStub.Write(m,File.Select(l=>l.Replace("61.5","70")).ToArray());Assert.Equal(70,Poll(s)["ct"].Number);
      // A wrong signature makes the next read throw, so the monitor is dropped and its drive keys
      // vanish.
      using(var a=m.CreateViewAccessor())a.Write(0,0x44414544u);
      d=Poll(s);Assert.Null(d["ct"].Number);Assert.StartsWith("No CPU temperature source found",d["ctsource"].Value);Assert.DoesNotContain("drive:0",d.Keys);
    }
  }
}
