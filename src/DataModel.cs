/// <summary>
/// Two option sets: the look a tile is drawn in, and which brand logo appears.
/// </summary>
public enum ViewStyle { Trend, Segments, Value, Nixie, Dial, CoreHistory, Photograph, ThemedMeter, Core, CoreBars }
public enum LogoMode { Auto, Hidden, AMD, NVIDIA, GSkill, Samsung, ASUS, Intel, WesternDigital, Seagate, Corsair, KingstonTechnology, MSI }
