using System;

namespace MiroNex.WebJson;

/// <summary>
/// Пропускная способность сетевого адаптера
/// </summary>
[Serializable]
public class NetworkAdapterInfo
{
    /// <summary>
    /// Current is a percentage of Max, so 25 with Max 1000 is about 250 Mb/s.
    /// </summary>
    public NetworkAdapterInfo(string name, double max, double current)
    {
        Name = name;
        Max = max;
        Current = current;
    }

    /// <summary>
    /// Имя
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Пропускная способность сетевого устройства (Мб/с)
    /// </summary>
    public double Max { get; private set; }

    /// <summary>
    /// Текущая загрузка сетевого устройства (0-100)
    /// </summary>
    public double Current { get; private set; }
}
