/*
 * Serializable record of a channel's IP, 16-bit service id and description; ToString returns only
 * the description.
 */
using System;

namespace ObdeNix.Data
{
  [Serializable]
  public class PelredexChannel
  {
    /// <summary>
    /// The parameterless constructor lets a serializer create the object and fill it through the
    /// setters.
    /// </summary>
    public PelredexChannel() { }

    public PelredexChannel(UInt32 ip, UInt16 serviceId, String description)
    {
      Ip = ip;
      ServiceId = serviceId;
      ServiceDescription = description;
    }

    public UInt16 ServiceId { get; set; }
    public UInt32 Ip { get; set; }
    public String ServiceDescription { get; set; }

    public override string ToString()
    {
      return ServiceDescription;
    }
  }
}
