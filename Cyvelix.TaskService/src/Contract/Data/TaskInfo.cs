/*
 * Describes a registered task; only Id, UniqueName and Description carry [DataMember], so they are
 * the only fields serialized to clients.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Cyvelix.TaskService.Contract.Data
{
    [DataContract]
    public class TaskInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string UniqueName { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// These three properties lack [DataMember], so a client receives them unset.
        /// </summary>
        public string ServiceName { get; set; }

        public Type ContractType { get; set; }

        public EndpointAddress Address { get; set; }
    }
}
