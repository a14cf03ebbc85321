/*
 * Camera id and name, fixed by the constructor and not changed afterwards.
 */
using System;

namespace MiroNex.WebJson;

[Serializable]
public class MonitoringCamera
{
    public MonitoringCamera(Guid id, string name)
    {
        Id = id;
        Name = name;
    }

    public Guid Id { get; private set; }
    public string Name { get; private set; }
}
