// Stand-in for Microsoft.SharePoint.Client.ClientContext, Web and ListCollection (SharePoint's client library).
// The sites live in the folder named by SHAREPOINT_SITES: http://host:port/a/b is the folder SHAREPOINT_SITES/host/a/b.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    public class ClientContext : IDisposable
    {
        internal readonly List<Action> Pending = new List<Action>();

        public ClientContext(string webFullUrl)
        {
            Url = webFullUrl;
            Web = new Web(this);
        }

        public string Url { get; private set; }

        public ICredentials Credentials { get; set; }

        public Web Web { get; private set; }

        public void Load(ListItemCollection clientObject)
        {
            Pending.Add(clientObject.Fill);
        }

        // Runs what was queued since the last call, in order, as the server does with one request.
        public void ExecuteQuery()
        {
            var actions = Pending.ToArray();
            Pending.Clear();
            foreach (var action in actions)
            {
                action();
            }
        }

        // Drops what was queued and not sent.
        public void Dispose()
        {
            Pending.Clear();
        }

        internal string MapPath(string serverRelativeUrl)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("SHAREPOINT_SITES"), new Uri(Url).Host, serverRelativeUrl.TrimStart('/'));
        }
    }

    public class Web
    {
        internal Web(ClientContext context)
        {
            Lists = new ListCollection(context);
        }

        public ListCollection Lists { get; private set; }
    }

    public class ListCollection
    {
        private readonly ClientContext context;

        internal ListCollection(ClientContext context)
        {
            this.context = context;
        }

        public List GetByTitle(string title)
        {
            return new List(context, title);
        }
    }
}
