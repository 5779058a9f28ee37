// Plain stand-in for the billing plug-in's (third-party OpenIAB) purchase record and JSON reader,
// not their code.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OnePF
{
    public class Purchase
    {
        internal Purchase()
        {
        }

        /// <summary>Reads a purchase that the store's inventory listed.</summary>
        public Purchase(string json)
        {
            JObject o = JObject.Parse(json);
            Sku = (string)o["sku"];
            OrderId = (string)o["orderId"];
            Token = (string)o["token"];
            Signature = (string)o["signature"];
            DeveloperPayload = (string)o["developerPayload"];
            OriginalJson = (string)o["originalJson"];
        }

        public string Sku { get; internal set; }
        public string OrderId { get; internal set; }
        public string Token { get; internal set; }
        /// <summary>Empty: the stand-in store signs nothing, so a server check can't pass.</summary>
        public string Signature { get; internal set; }
        public string DeveloperPayload { get; internal set; }
        /// <summary>The store's receipt, as the server would be sent it.</summary>
        public string OriginalJson { get; internal set; }

        internal string Serialize()
        {
            return new JObject
            {
                ["sku"] = Sku, ["orderId"] = OrderId, ["token"] = Token, ["signature"] = Signature,
                ["developerPayload"] = DeveloperPayload, ["originalJson"] = OriginalJson
            }.ToString(Formatting.None);
        }

        public override string ToString()
        {
            return "Purchase{sku=" + Sku + ", orderId=" + OrderId + "}";
        }
    }

    /// <summary>A JSON text read into fields: objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;.</summary>
    public class JSON
    {
        public Dictionary<string, object> fields = new Dictionary<string, object>();

        public JSON(string text)
        {
            if (JToken.Parse(text) is JObject o) { fields = (Dictionary<string, object>)_Convert(o); }
        }

        private static object _Convert(JToken token)
        {
            switch (token)
            {
                case JObject o: return o.Properties().ToDictionary(p => p.Name, p => _Convert(p.Value));
                case JArray a: return a.Select(_Convert).ToList();
                case JValue v: return v.Value;
                default: return null;
            }
        }
    }
}
