/*
 * Describes one found service: contract name, endpoint address, mapped contract type.
 */
using System;
using System.ServiceModel;

namespace CYVORIAClient.Model
{
  public class WCFServiceInfo
  {
    public string Name { get; set; }
    public EndpointAddress Address { get; set; }
    public System.Type ContractObjectType { get; set; }
  }
}
