/*
 * Mutable record of an application's IP, service id, 16-bit port and certificate id, filled by the
 * constructor and changeable afterwards through setters.
 */
using System;

namespace ObdeNix.Data
{
  public class AppDescriptor
  {
    public AppDescriptor(UInt32 ip, UInt32 serviceId, UInt16 port,  UInt32 certificateId)
    {
      Ip = ip;
      ServiceId = serviceId;
      Port = port;

      CertificateId = certificateId;
    }

    public UInt32 Ip { get; set; }
    public UInt32 ServiceId { get; set; }
    public UInt16 Port { get; set; }
    public UInt32 CertificateId { get; set; }
  }
}
