// Stand-in (stubs/online): the online booking portal that ManagerDAL publishes to
// (UrlManager's Hote). It keeps what the practice sends (slots per practitioner and day, booking
// reasons, short addresses) and the bookings patients make, and answers from them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OnlineStubs
{
    public class BookingPortal : HttpStub
    {
        /// <summary>
        /// What the portal holds for one practice.
        /// </summary>
        public class Practice
        {
            public string Id;
            public object Info;
            public string OrganizationId;
            /// <summary>Published days: provider id, then "yyyy-MM-dd", then the day as uploaded.</summary>
            public Dictionary<string, SortedDictionary<string, object>> Days = new Dictionary<string, SortedDictionary<string, object>>();
            public object Reasons;
            public Dictionary<string, string> Aliases = new Dictionary<string, string>();
            public List<Dictionary<string, object>> Pending = new List<Dictionary<string, object>>();
            public List<Dictionary<string, object>> Synced = new List<Dictionary<string, object>>();
            public List<Dictionary<string, object>> Failed = new List<Dictionary<string, object>>();
        }

        public Dictionary<string, Practice> Practices { get; } = new Dictionary<string, Practice>();
        private int lastBooking;

        public BookingPortal(string baseUrl) : base(baseUrl)
        {
            Map("POST", "/cyvelix/scheduling/v1/slots/upload/?", Upload);
            Map("POST", "/cyvelix/scheduling/v1/slots/delete/?", Delete);
            Map("GET", "/cyvelix/scheduling/v1/slots/(?<id>[^/]+)/?", c => Reply.Json(Find(c["id"])?.Days));
            Map("GET", "/cyvelix/scheduling/v1/appointments/pending-by-practice/(?<id>[^/]+)/?", c => Reply.Json(Find(c["id"])?.Pending ?? new List<Dictionary<string, object>>()));
            Map("POST", "/cyvelix/scheduling/v1/appointments/mark-synced/?", c => Mark(c, true));
            Map("POST", "/cyvelix/scheduling/v1/appointments/mark-failed/?", c => Mark(c, false));
            Map("POST", "/cyvelix/scheduling/v1/appointments/book/(?<id>[^/]+)/?", Book);
            Map("GET", "/hcportal/v1/practices/(?<id>[^/]+)/?", Structure);
            Map("PUT", "/hcportal/v1/practices/(?<id>[^/]+)/scheduling/configuration/?", c => { Open(c["id"]).Reasons = c.Body; return Reply.Json(c.Body); });
            Map("GET", "/hcportal/v1/practices/(?<id>[^/]+)/scheduling/configuration/?", c => Reply.Json(Find(c["id"])?.Reasons));
            Map("PUT", "/hcportal/v1/practices/(?<id>[^/]+)/homeAlias/(?<alias>[^/]+)/?", Alias);
        }

        public Practice Find(string id)
        {
            Practice practice;
            return id != null && Practices.TryGetValue(id, out practice) ? practice : null;
        }

        private Practice Open(string id)
        {
            Practice practice = Find(id);
            if (practice == null)
            {
                if (string.IsNullOrEmpty(id)) throw new ArgumentException("practice id missing");
                practice = Practices[id] = new Practice { Id = id, OrganizationId = "org-" + id };
            }
            return practice;
        }

        /// <summary>
        /// Each uploaded day replaces that day's slots of its practitioner; a day without slots
        /// removes it. Warnings count the slots that don't end after they start.
        /// </summary>
        private Reply Upload(Call c)
        {
            object root = c.Body;
            Practice practice = Open(Get(root, "id") as string);
            if (Get(root, "info") != null) practice.Info = Get(root, "info");
            int stored = 0, warnings = 0;
            foreach (object provider in Items(Get(root, "providers")))
            {
                string providerId = Convert.ToString(Get(provider, "id"));
                SortedDictionary<string, object> days;
                if (!practice.Days.TryGetValue(providerId, out days))
                    days = practice.Days[providerId] = new SortedDictionary<string, object>();
                foreach (object day in Items(Get(provider, "dates")))
                {
                    string date = (string)Get(day, "date");
                    var slots = Items(Get(day, "slots")).ToList();
                    if (slots.Count == 0) { days.Remove(date); continue; }
                    days[date] = day;
                    foreach (object slot in slots)
                    {
                        if (string.CompareOrdinal((string)Get(slot, "start"), (string)Get(slot, "end")) < 0) stored++;
                        else warnings++;
                    }
                }
            }
            return Reply.Json(new Dictionary<string, object> { { "slotsStored", stored }, { "Slot_Warnings", warnings } });
        }

        private Reply Delete(Call c)
        {
            Practice practice = Find(Get(c.Body, "id") as string);
            if (practice == null) return Reply.Error(404, "unknown practice");
            foreach (object provider in Items(Get(c.Body, "providers")))
                practice.Days.Remove(Convert.ToString(Get(provider, "id")));
            return Reply.Json(new Dictionary<string, object> { { "providers", practice.Days.Keys.ToArray() } });
        }

        /// <summary>
        /// A patient's booking (the portal's public side): kept as pending until the practice
        /// marks it synced or failed.
        /// </summary>
        private Reply Book(Call c)
        {
            var booking = c.Body as Dictionary<string, object>;
            if (booking == null) return Reply.Error(400, "booking expected");
            booking["id"] = "rdv-" + (++lastBooking);
            Open(c["id"]).Pending.Add(booking);
            return Reply.Json(booking);
        }

        private Reply Mark(Call c, bool synced)
        {
            string id = Get(c.Body, "appointmentId") as string;
            foreach (Practice practice in Practices.Values)
            {
                var booking = practice.Pending.Find(b => (string)b["id"] == id);
                if (booking == null) continue;
                practice.Pending.Remove(booking);
                (synced ? practice.Synced : practice.Failed).Add(booking);
                return Reply.Json(booking);
            }
            return Reply.Error(404, "unknown appointment " + id);
        }

        private Reply Structure(Call c)
        {
            Practice practice = Find(c["id"]);
            if (practice == null) return Reply.Error(404, "unknown practice");
            return Reply.Json(new Dictionary<string, object>
            {
                { "organizationId", practice.OrganizationId },
                { "miniSiteUrl", BaseUrl + "sites/" + practice.Id + "/" },
                { "widgetUrl", BaseUrl + "widget/" + practice.Id + "/" }
            });
        }

        /// <summary>
        /// The short address of the practice's site under an alias; an alias belongs to one practice.
        /// </summary>
        private Reply Alias(Call c)
        {
            Practice practice = Open(c["id"]);
            string alias = c["alias"];
            if (Practices.Values.Any(p => p != practice && p.Aliases.ContainsKey(alias)))
                return Reply.Error(409, "alias taken");
            return Reply.Json(practice.Aliases[alias] = BaseUrl + alias);
        }
    }
}
