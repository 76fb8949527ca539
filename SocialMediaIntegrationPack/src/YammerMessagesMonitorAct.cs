/*
 * Polls Yammer messages every 60 seconds and returns only messages not seen before. Until a
 * message id is stored, it keeps messages created after construction. After that, each request
 * sends the stored id as "newer_than" and results pass unfiltered.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using Microsoft.SystemCenter.Orchestrator.Integration;
using RestSharp;

namespace SocialMediaIntegrationPack
{
    [Activity("Yammer Messages Monitor")]
    [ActivityMonitor(Interval = 60)]
    public class YammerMessagesMonitorAct : YammerGetMessagesAct
    {
        private DateTime startTime;
        private readonly String pname_newer_than = "newer_than";

        // id of last received message
        private long lastId = -1;


        public YammerMessagesMonitorAct()
        {
            // Cutoff for the time filter, used until a message id is stored.
            startTime = DateTime.Now;
        }

        // add "newer_than" parameter
        protected override void AddRequestExtraParameters(RestRequest r)
        {
            base.AddRequestExtraParameters(r);
            if(lastId > 0)
            {
                r.AddParameter(pname_newer_than, lastId);
            }
        }

        // if sinceId not used - select messages by time
        protected override List<YammerMessage> FilterMessages(List<YammerMessage> lst)
        {
            List<YammerMessage> res;

            // lastId stays -1 while filtered batches are empty, so the time filter repeats on each
            // run until a new message arrives.
            if (lastId <= 0) // first monitor running
                res = lst.Where((ym) => DateTime.Parse(ym.CreatedAt) > startTime).ToList();
            else
                res = lst;

            // store id of last received message
            if (res.Count > 0) 
                lastId = res[0].Id;

            return res;
        }


    }
}
