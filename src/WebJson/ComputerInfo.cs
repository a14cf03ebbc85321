/*
 * Mutable CPU, RAM and per-adapter network figures of a machine; Adapters stays null unless set.
 */
using System;
using System.Collections.Generic;

namespace MiroNex.WebJson;

[Serializable]
public class ComputerInfo
{
    public double Cpu { get; set; }
    public double RamMb { get; set; }
    public double TotalRamMb { get; set; }
    public List<NetworkAdapterInfo> Adapters { get; set; }
}
