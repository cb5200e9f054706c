// Stand-in (stubs/online): the relay server of ManagerDAL (UrlManager's serverNodeJs and
// serverNodeJsTrace). It keeps the actions the practices log, and answers licence requests: no
// licence was ever issued by this stand-in, so every licence is refused.
using System;
using System.Collections.Generic;

namespace OnlineStubs
{
    public class Relay : HttpStub
    {
        /// <summary>
        /// The actions logged, as sent (idCabinet, action, description) with the time received.
        /// </summary>
        public List<Dictionary<string, object>> Actions { get; } = new List<Dictionary<string, object>>();

        public Relay(string baseUrl) : base(baseUrl)
        {
            Map("POST", "/Action/?", LogAction);
            Map("GET", "/Action/?", c => Reply.Json(Actions));
            Map("GET", "/licence/(?<id>[^/]+)/?", c => Reply.Json(new Dictionary<string, object> { { "id", c["id"] }, { "valid", false } }));
        }

        private Reply LogAction(Call c)
        {
            var action = c.Body as Dictionary<string, object>;
            if (action == null || string.IsNullOrEmpty(Get(action, "action") as string))
                return Reply.Error(400, "action expected");
            action["received"] = DateTime.Now.ToString("s");
            Actions.Add(action);
            return Reply.Json(action);
        }
    }
}
