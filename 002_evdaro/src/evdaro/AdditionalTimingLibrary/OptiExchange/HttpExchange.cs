/*
 * Sends heat starts and heat results to configured HTTP endpoints without blocking the caller.
 * OnHeatStart and OnHeatResults only enqueue the item, and one background thread started in the
 * constructor dequeues items in order and dispatches them by type. Heat starts go out as GET
 * requests with the tag and time of day in the URL, and heat results go out as POST requests
 * carrying the heat as UTF-8 XML.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using OptiCx.Exchange.Xml;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using System.IO;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using evdaro.Assorted;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class HttpExchange
    {
        OptiExchange Parent;
        HttpExchangeSettings Settings;

        /// <summary>
        /// Holds HeatStart and OptiHeat objects shared between caller threads and the Poster
        /// thread; a concurrent queue lets both sides use it without locks.
        /// </summary>
        ConcurrentQueue<object> posterQueue = new ConcurrentQueue<object>();
        public HttpExchange(OptiExchange optiExchange)
        {
            Parent = optiExchange;
            Settings = optiExchange.Settings.HttpExchange;

            // Background thread, so it does not keep the process alive on exit.
            Thread tread = new Thread(Poster) { IsBackground = true };
            tread.Start();
        }

        void Poster()
        {
            while (true) 
            {
                try
                {
                    // Polls rather than blocks: when the queue is empty the loop sleeps 10 ms and
                    // tries again.
                    if (posterQueue.TryDequeue(out var obj))
                    {
                        // Objects of any other type are dequeued and ignored.
                        switch(obj)
                        {
                            case HeatStart hs:
                                PostHeatStart(hs);
                                break;

                            case OptiHeat oh:
                                PostHeatResults(oh);
                                break;
                        }
                    }
                }
                catch (ThreadAbortException) { break; }
                catch (Exception) { }

                Thread.Sleep(10);
            }
        }

        void PostHeatResults(OptiHeat heat)
        {
            // Both the switch and a non-empty URL template are required, otherwise the heat is
            // dropped without a request.
            if (!Settings.HeatResults.Enabled) return;
            if (Settings.HeatResults.Url.IsNullOrEmpty()) return;

            string data = null;

            // Build data
            {
                ExchangeHeatResult exchange = OptiXmlExport.ToXmlHeatResult(heat);


                // Utf8StringWriter reports UTF-8, so the XML declaration written by the serializer
                // names the same encoding as the posted StringContent.
                using (StringWriter stringWriter = new Utf8StringWriter())
                {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
                    {
                        xmlWriter.Formatting = Formatting.None;

                        XmlSerializer serializer = new XmlSerializer(exchange.GetType());
                        serializer.Serialize(xmlWriter, exchange);
                    }

                    data = stringWriter.ToString();
                }
            }

            // Do HTTP request
            {
                string url = Settings.HeatResults.Url.Replace("{HeatId}", WebUtility.UrlEncode(heat.Tag));

                HttpClient client = new HttpClient();
                var task = client.PostAsync(url, new StringContent(data, Encoding.UTF8, "application/xml"));
                // Wait blocks the poster thread until the response arrives, so items go out one at
                // a time in queue order; a failing request throws here and the loop's catch
                // discards that item.
                task.Wait();
                var response = task.Result;
            }
        }

        void PostHeatStart(HeatStart heat)
        {
            if (!Settings.HeatStart.Enabled) return;
            if (Settings.HeatStart.Url.IsNullOrEmpty()) return;

            string url = Settings.HeatStart.Url.Replace("{HeatId}", WebUtility.UrlEncode(heat.Tag));
            url = url.Replace("{TimeOfDay}", WebUtility.UrlEncode(heat.TimeOfDay.ToString(true)));

            HttpClient client = new HttpClient();
            var task = client.GetAsync(url);
            task.Wait();
            var response = task.Result;
        }

        public void OnHeatStart(HeatStart heat) => posterQueue.Enqueue(heat);

        internal void OnHeatResults(OptiHeat heat) => posterQueue.Enqueue(heat);

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
