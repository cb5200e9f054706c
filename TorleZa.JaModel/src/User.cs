/*
 * Application user extending BaseModel: numeric and GUID ids, a display name, an optional role,
 * and preferences that start as an empty list.
 */
using System;
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class User : BaseModel
    {
        public User()
        {
            Preferences = new List<Preference>();
        }

        public int UserId { get; set; }
        public Guid UserGuid { get; set; }
        public string FriendlyName { get; set; }
        public int? RoleId { get; set; }
        public AppRole Role { get; set; }

        public virtual ICollection<Preference> Preferences { get; set; }
    }

}
