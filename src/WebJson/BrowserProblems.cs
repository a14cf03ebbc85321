using System;

namespace MiroNex.WebJson;

/// <summary>
/// One problem entry for the web page. LocalTime is preformatted text, while TimeUtc keeps the raw
/// value.
/// </summary>
[Serializable]
public class BrowserProblems
{
    /// <summary>
    /// Parameter names match property names, so a serializer can build the object through this
    /// constructor despite the private setters.
    /// </summary>
    public BrowserProblems(Guid id, string localizedMessage, string localTime, string serverNameAndAddress, long index, DateTime timeUtc)
    {
        Id = id;
        LocalizedMessage = localizedMessage;
        LocalTime = localTime;
        ServerNameAndAddress = serverNameAndAddress;
        Index = index;
        TimeUtc = timeUtc;
    }

    /// <summary>
    /// Уникальный ID проблемы в базе
    /// </summary>
    public long Index { get; private set; }

    public Guid Id { get; private set; }

    /// <summary>
    /// Сообщение об ошибке
    /// </summary>
    public string LocalizedMessage { get; private set; }

    /// <summary>
    /// Дата и время проблемы (Локальное время сервера)
    /// </summary>
    public string LocalTime { get; private set; }

    /// <summary>
    /// Дата и время мониторинга рабочей станции (UTC время агента) 
    /// </summary>
    public DateTime TimeUtc { get; private set; }

    /// <summary>
    /// Имя и адрес сервера
    /// </summary>
    public string ServerNameAndAddress { get; private set; }
}
