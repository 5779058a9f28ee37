/*
 * Fetches the store catalogue, an A/B test population, maintenance entries and a player's
 * purchases over HTTP, each as a promise. Public calls fill a RequestParams with headers, form
 * fields, a body or a custom deserializer. They pass it to _GetRequest or _PostPutRequest, which
 * send a BestHTTP request. That request's callback, _OnRequestFinished, resolves the promise with
 * parsed data or rejects it with a status code. Store JSON goes through Newtonsoft converters that
 * turn empty arrays into null and trade type text into enum values via the table Init builds, so
 * Init must run first. Trades then fill shop items through SetForData.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Asn1.X509;
using BestHTTP;
using BestHTTP.Authentication;
using uPromise;

using HoustonStore = WelsaRix.WSManager.HoustonStore;
using HoustonCategory = WelsaRix.WSManager.HoustonCategory;
using HoustonPrimaryTrade = WelsaRix.WSManager.HoustonPrimaryTrade;
using HoustonSecondaryTrade = WelsaRix.WSManager.HoustonSecondaryTrade;
using HoustonPromo = WelsaRix.WSManager.HoustonPromo;
using HoustonView = WelsaRix.WSManager.HoustonView;
using HoustonItem = WelsaRix.WSManager.HoustonItem;


namespace WelsaRix
{
    /// <summary>
    /// The single registered instance lives in s_instance; it stays null until the first Init call
    /// claims it.
    /// </summary>
    public class WSManager : Manager
    {
        [Serializable]
        [Flags]
        public enum PrimaryTradeForType
        {
            /// <summary>
            /// Values run from 0 to 7 and match s_primTradeForTypeString index by index;
            /// _SetTranslationTools depends on that pairing.
            /// </summary>
            None = 0,
            Consumable = 1,
            Durable = 2,
            OneWeekSub = 3,
            OneMonthSub = 4,
            ThreeMonthsSub = 5,
            SixMonthsSub = 6,
            OneYearSub = 7
        };

        /// <summary>
        /// A single name/value pair, used both for HTTP headers and for form fields.
        /// </summary>
        public class CustomParm
        {
            public string name;
            public string value;

            public CustomParm( string name, string value )
            {
                this.name = name;
                this.value = value;
            }
        }

        /// <summary>
        /// Per-request options read by _ManageRequestParams and _OnRequestFinished; T is the type
        /// the response is parsed into. Both lists stay null until the first Add call, so null
        /// means no entries of that kind.
        /// </summary>
        public class RequestParams<T>
            where T : class
        {
            public List<CustomParm> headerParams;
            public List<CustomParm> postParams;
            /// <summary>
            /// When set, this is used instead of JsonUtility to turn the response text into T;
            /// returning null makes the request fail as bad format.
            /// </summary>
            public Func<string, T> customJsonDeserial;
            /// <summary>
            /// Sent as raw UTF-8 bytes, and only when non-empty.
            /// </summary>
            public string body;

            public void AddHeaderParam( string name, string value )
            {
                _AddParam( ref headerParams, name, value );
            }
            public void AddPostParam( string name, string value )
            {
                _AddParam( ref postParams, name, value );
            }

            /// <summary>
            /// Takes the list by ref so a newly created list is written back to the field it came
            /// from.
            /// </summary>
            private void _AddParam( ref List<CustomParm> list, string name, string value )
            {
                if( list == null )
                    list = new List<CustomParm>();
                list.Add( new CustomParm( name, value ) );
            }
        }

        /// <summary>
        /// Marker type for calls whose response body is ignored: with T = WSNoData, any status from
        /// 200 to 205 resolves without parsing or checking the text.
        /// </summary>
        public class WSNoData { }


        #region JsonConvertors
        /// <summary>
        /// Read-only converter for fields of type T that the server may send either as an object or
        /// as an array.
        /// </summary>
        public class HoustonEmptyArrayIsNull<T> : JsonConverter
            where T : class
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotImplementedException("WSManager: Unnecessary because CanWrite is false. The type will skip the converter.");
            }

            /// <summary>
            /// An object is deserialized as objectType. An array is still read through to its end
            /// so the reader moves past it, but null is returned. Any other token, such as null,
            /// also yields null.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.StartObject)
                {
                    return serializer.Deserialize(reader, objectType);
                }
                else if(reader.TokenType == JsonToken.StartArray)
                {
                    serializer.Deserialize(reader, typeof(object[]));
                }

                return null;
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanConvert(Type objectType)
            {
                // Applies only to exactly T, not to subclasses of it.
                return objectType == typeof(T);
            }
        }

        /// <summary>
        /// Turns a trade type string from store JSON into PrimaryTradeForType through the instance
        /// lookup table.
        /// </summary>
        public class HoustonPrimaryTradeForTypeEnum : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotImplementedException("WSManager: Unnecessary because CanWrite is false. The type will skip the converter.");
            }

            /// <summary>
            /// String tokens go through WSManager.Instance, so Init must already have run; an
            /// unknown string gives None. Other tokens return null.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.String)
                {
                    return WSManager.Instance.GetPrimaryTradeForType((string)reader.Value);
                }

                return null;
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(WSManager.PrimaryTradeForType);
            }
        }
        #endregion

        #region Data

        [Serializable]
        public class HoustonParam
        {
            public string key;
            public string value;
        }

        [Serializable]
        public class HoustonItem
        {
            public int item_id;
            public string type;
            public string min_version;
            public string max_version;
            public string title;
            public string description;
            /// <summary>
            /// The @ prefix escapes the keyword so the JSON key "params" maps onto this field.
            /// </summary>
            public List<HoustonParam> @params;
        }

        [Serializable]
        public class HoustonCategory
        {
            public int category_id;
            public string start_date;
            public string end_date;
            public string occur_every;
            public string category_name;
            public string trades;
        }

        /// <summary>
        /// Money side of a primary trade. price is numeric text parsed by ConvertToDouble, while
        /// formatted_price is passed on as is.
        /// </summary>
        [Serializable]
        public class HoustonFor
        {
            public string product_id;
            [JsonConverter(typeof(HoustonPrimaryTradeForTypeEnum))]
            public PrimaryTradeForType type;
            public string title;
            public string description;
            public string price;
            public string currency;
            public string formatted_price;
        }

        /// <summary>
        /// One pack: amount units of item_id.
        /// </summary>
        [Serializable]
        public class ItemsPack
        {
            public int item_id;
            public int amount;
        }
        
        [Serializable]
        public class HoustonGet
        {
            public string title;
            public string description;
            public List<ItemsPack> items;
        }

        [Serializable]
        public abstract class HoustonBaseTrade
        {
            public int trade_id;
            public string icon;
            public string min_version;
            public string max_version;
            public string start_date;
            public string end_date;
            public string occur_every;
            public int weight;
            public List<string> args;
            public List<int> category_ids;

            /// <summary>
            /// An empty array sent for get becomes null through the converter, which
            /// GetItemQuantity treats as quantity 0.
            /// </summary>
            [JsonConverter(typeof(HoustonEmptyArrayIsNull<HoustonGet>))]
            public HoustonGet get;

            /// <summary>
            /// Copies label, description, price and quantity into a shop item; each subclass
            /// decides where the price comes from.
            /// </summary>
            public abstract void SetForData(ShopManager.ShopItem shopItem);

            /// <summary>
            /// Returns the amount of the first pack in get. For items [{item_id 5, amount 3},
            /// {item_id 7, amount 9}] the result is 3. It returns 0 when get, its list or that
            /// first entry is missing.
            /// </summary>
            public int GetItemQuantity() // cause currently we only handle one item pack
            {
                int quantity = 0;

                if (get == null || get.items == null || get.items.Count == 0)
                {
                    quantity = 0;
                }
                else
                {
                    // A null first entry throws here and is turned into quantity 0.
                    try
                    {
                        quantity = get.items[0].amount;
                    }
                    catch (Exception)
                    {
                        quantity = 0;
                    }
                }

                return quantity;
            }
        }

        [Serializable]
        public class HoustonPrimaryTrade : HoustonBaseTrade
        {
            [JsonConverter(typeof(HoustonEmptyArrayIsNull<HoustonFor>))]
            public HoustonFor @for;

            public override void SetForData(ShopManager.ShopItem shopItem)
            {
                if (@for != null)
                {
                    shopItem.label = @for.title;
                    shopItem.description = @for.description;
                }
                shopItem.price = GetPrice();
                shopItem.formatedPrice = GetFormatedPrice();
                shopItem.quantity = GetItemQuantity();
                shopItem.primary = true;
            }

            public double GetPrice()
            {
                return @for == null ? 0d : ConvertToDouble(@for.price);
            }

            public string GetFormatedPrice()
            {
                return @for == null ? string.Empty : @for.formatted_price;
            }
        }

        /// <summary>
        /// Cost side of a secondary trade, given as item packs rather than money.
        /// </summary>
        [Serializable]
        public class HoustonFor2
        {
            public string title;
            public string description;
            public List<ItemsPack> items;
        }

        [Serializable]
        public class HoustonSecondaryTrade : HoustonBaseTrade
        {
            [JsonConverter(typeof(HoustonEmptyArrayIsNull<HoustonFor2>))]
            public HoustonFor2 @for;

            public override void SetForData(ShopManager.ShopItem shopItem)
            {
                if (@for != null)
                {
                    shopItem.label = @for.title;
                    shopItem.description = @for.description;
                    if (@for.items != null && @for.items.Count > 0)
                    {
                        try
                        {
                            shopItem.price = @for.items[0].amount;
                        }
                        catch (Exception)
                        {
                            // Reached when the first entry is null, which sets price to 0.
                            shopItem.price = 0d;
                        }
                    }
                }

                shopItem.quantity = GetItemQuantity();
                shopItem.primary = false;
            }
        }

        /// <summary>
        /// rebate and bonus are kept as text. trade_ids starts as an empty list, so ids can be
        /// added without a null check.
        /// </summary>
        [Serializable]
        public class HoustonPromo
        {
            public string title;
            public int promo_id;
            public string start_date;
            public string end_date;
            public string occur_every;
            public string rebate;
            public string bonus;
            public List<int> trade_ids = new List<int>();
        }

        [Serializable]
        public class HoustonView
        {
            public string name;
            public string formula;
        }

        /// <summary>
        /// Root of the store response, parsed by Newtonsoft in GetHoustonStore so the field
        /// converters apply; Unity's JsonUtility does not read Json.NET attributes.
        /// </summary>
        [Serializable]
        public class HoustonStore
        {
            public List<HoustonItem> items;
            public List<HoustonCategory> category;
            public List<HoustonPrimaryTrade> primaryStore;
            public List<HoustonSecondaryTrade> secondaryStore;
            public List<HoustonPromo> promos;
            public List<HoustonView> views;
        }

        public class PopulationObj
        {
            public string key;
            public List<string> myKey;
        }

        public class Population
        {
            public string name;
            public string subject;
            public string spaceId;
            public PopulationObj obj;
        }

        public class ABTestPopulation
        {
            public string population;
        }

        public class Maintenance
        {
            public string type;
            public long startTime;
            public long endTime;
            public long notifyPlayersTime;

            /// <summary>
            /// Compares only endTime and notifyPlayersTime; type and startTime are ignored. m must
            /// not be null.
            /// </summary>
            public bool Same(Maintenance m)
            {
                if (this.endTime != m.endTime)
                {
                    return false;
                }
                if (this.notifyPlayersTime != m.notifyPlayersTime)
                {
                    return false;
                }
                return true;
            }
        }

        public class Maintenances
        {
            public List<Maintenance> maintenances = new List<Maintenance>(); 
        }
        

        public class Entity
        {
            public string entityId;
            public string spaceId;
            public string type;
            public string name;
            public Maintenances obj;
            public DateTime lastModified;
            public int revision;
        }

        /// <summary>
        /// Shape of the maintenance response: a list of entities, each carrying its maintenances in
        /// obj. It is parsed by Newtonsoft in GetMaintenanceData.
        /// </summary>
        public class MaintenancesEntities
        {
            public List<Entity> entities = new List<Entity>();
        }

        /// <summary>
        /// Parsed by JsonUtility in GetUserPurchases, which fills only fields whose names match the
        /// JSON keys, here packs.
        /// </summary>
        public class UserPurchases
        {
            public List<string> packs = new List<string>();
        }
        #endregion

        /// <summary>
        /// Index i holds the server text for enum value i, so the order must stay aligned with
        /// PrimaryTradeForType. The empty string maps to None.
        /// </summary>
        public static string[] s_primTradeForTypeString = new string[] { "", "consumable", "durable", "1 week sub", "1 month sub", "3 months sub", "6 months sub", "1 year sub" };
        
        /// <summary>
        /// Base store address, rewritten by _ApplyServerSetting and completed with query parameters
        /// by _ComputeHoustonHost.
        /// </summary>
        private string _houstonBaseUrl = "https://iap.example/store/v2/";
        /// <summary>
        /// Full store URL, cached here on the first read of HoustonUrl.
        /// </summary>
        private string _houstonURL;
        /// <summary>
        /// Product id sent in both the store query and the purchases query.
        /// </summary>
        private const int _houstonProduct = 491;
        /// <summary>
        /// Filled once by _SetTranslationTools and read by GetPrimaryTradeForType.
        /// </summary>
        private Dictionary<string, PrimaryTradeForType> _houstString2TradeTypes = new Dictionary<string, PrimaryTradeForType>();
        private Credentials _credentials;
        /// <summary>
        /// Holds only the most recently sent request, so AbortRequest can cancel just that one.
        /// </summary>
        private HTTPRequest _currentRequest;
        private static WSManager s_instance;
        public static WSManager Instance { get { return s_instance; } }

        /// <summary>
        /// Built once and cached, so a later change to the server setting or the language code is
        /// not reflected.
        /// </summary>
        public string HoustonUrl
        {
            get
            {
                if (_houstonURL == null)
                {
                    _houstonURL = _ComputeHoustonUrl();
                }
                return _houstonURL;
            }
        }

        public int HoustonProduct
        {
            get { return _houstonProduct; }
        }
        
        /// <summary>
        /// Applies the server setting to the base URL first, then appends the query string.
        /// </summary>
        private string _ComputeHoustonUrl()
        {
            return _ComputeHoustonHost(_ApplyServerSetting(_houstonBaseUrl));
        }

        /// <summary>
        /// The server setting (MasterNetManager.SERVER_SETTING_KEY) points the store's and the online
        /// services' web services at that address too; unset, the URL stays as written.
        /// </summary>
        private static string _ApplyServerSetting(string url)
        {
            // With a setting value H, each of the two known https hosts is replaced by plain http
            // on H, and the path after the host is kept. An empty or missing setting leaves the
            // URL unchanged.
            string address = PlayerPrefs.GetString(MasterNetManager.SERVER_SETTING_KEY, string.Empty);
            return string.IsNullOrEmpty(address) ? url : url.Replace("https://iap.example/", "http://" + address + "/").Replace("https://services.example/", "http://" + address + "/");
        }

        /// <summary>
        /// Appends the product id (491), the portal, the category-trade flag, the current language
        /// code, EUR as currency and the gzip flag. The base ends in a slash, so the query follows
        /// it directly.
        /// </summary>
        private string _ComputeHoustonHost(string baseUrl)
        {
            baseUrl += "?product=" + _houstonProduct + "&portal=All&show_cat_trades=1";
            baseUrl += "&language=" + Localization.LocalizationManager.Instance.ComputeLanguageCode();
            baseUrl += "&currency=EUR&gzip";

            return baseUrl;
        }

        /// <summary>
        /// Sends a GET to host + url and returns a promise that _OnRequestFinished settles later.
        /// The connect timeout is 5 s and the total timeout 15 s. A certificate verifier, when
        /// given, is installed and alternate SSL is turned off for this request only.
        /// </summary>
        private Promise<T> _GetRequest<T>(string host, string url, RequestParams<T> reqParams = null, ICertificateVerifyer certifVerifier = null) where T : class
        {
			Deferred<T> deferr = AppCoreManager.Instance.CreatePromise<T>(15f, "ws");
            // The callback lambda captures reqParams and the deferred, which is how each response
            // reaches its own promise.
            HTTPRequest request = new HTTPRequest(new Uri(host + url), (req, resp) => _OnRequestFinished(req, resp, reqParams, deferr));
            // Overwrites the reference to any earlier request, even one still running.
            _currentRequest = request;
            request.ConnectTimeout = TimeSpan.FromSeconds(5);
            request.Timeout = TimeSpan.FromSeconds(15);
            if (certifVerifier != null)
            {
                request.CustomCertificateVerifyer = certifVerifier;
                request.UseAlternateSSL = false;
            }
            _ManageRequestParams(request, reqParams);
            request.Send();
            Debug.Log("WSManager: GET: " + request.Uri);

            return deferr.Promise;
        }

        /// <summary>
        /// Public wrappers that pick the verb for _PostPutRequest.
        /// </summary>
        public Promise<T> _PostRequest<T>(string host, string url, RequestParams<T> reqParams = null) where T : class
        {
            return _PostPutRequest(HTTPMethods.Post, host, url, reqParams);
        }

        public Promise<T> _PutRequest<T>(string host, string url, RequestParams<T> reqParams = null) where T : class
        {
            return _PostPutRequest(HTTPMethods.Put, host, url, reqParams);
        }

        /// <summary>
        /// Same flow as _GetRequest with the given verb, but without a certificate verifier; the
        /// body is logged after sending.
        /// </summary>
        private Promise<T> _PostPutRequest<T>(HTTPMethods method, string host, string url, RequestParams<T> reqParams) where T : class
        {
			Deferred<T> deferr = AppCoreManager.Instance.CreatePromise<T>(15f, "ws");
            HTTPRequest request = new HTTPRequest(new Uri(host + url), method, (req, resp) => _OnRequestFinished(req, resp, reqParams, deferr));
            _currentRequest = request;
            request.ConnectTimeout = TimeSpan.FromSeconds(5);
            request.Timeout = TimeSpan.FromSeconds(15);
            _ManageRequestParams(request, reqParams);
            request.Send();
            Debug.Log("WSManager: " + (method == HTTPMethods.Post ? "POST: " : "PUT: ") + request.Uri);
            Debug.Log("WSManager: DATA: " + (reqParams != null ? reqParams.body : null));

            return deferr.Promise;
        }

        /// <summary>
        /// Applies the credentials, then headers, form fields and raw body from reqParams, in that
        /// order. A null reqParams leaves only the credentials set.
        /// </summary>
        private void _ManageRequestParams<T>(HTTPRequest request, RequestParams<T> reqParams)
            where T : class
        {
            // Credentials
            request.Credentials = _credentials;

            // Add header parameters
            if (reqParams != null)
            {
                if (reqParams.headerParams != null)
                {
                    for (int i = 0; i < reqParams.headerParams.Count; ++i)
                    {
                        CustomParm param = reqParams.headerParams[i];
                        // Headers are added in list order, one call per entry.
                        request.AddHeader(param.name, param.value);
                    }
                }

                // Add post parameters
                if (reqParams.postParams != null)
                {
                    for (int i = 0; i < reqParams.postParams.Count; ++i)
                    {
                        CustomParm param = reqParams.postParams[i];
                        // Each post param becomes a form field on the request.
                        request.AddField(param.name, param.value);
                    }
                }

                if (!string.IsNullOrEmpty(reqParams.body))
                {
                    // A non-empty body is encoded as UTF-8 and sent as RawData.
                    request.RawData = Encoding.UTF8.GetBytes(reqParams.body);
                }
            }
        }

        /// <summary>
        /// Resolves or rejects the deferred for one finished request. A status from 200 to 205
        /// counts as success only if T is WSNoData or the text parses into a non-null T. Everything
        /// else rejects with the status code, or with -1 when there is no response.
        /// </summary>
        private void _OnRequestFinished<T>(HTTPRequest request, HTTPResponse response, RequestParams<T> reqParams, Deferred<T> deferred)
            where T : class
        {
            bool success = false;
            T data = null;
            if (response != null)
            {
                // 206 and any other status outside 200 to 205 fall into the error branch.
                if (response.StatusCode >= 200 && response.StatusCode <= 205)
                {
                    var s = response.DataAsText;
                    Debug.Log("WSManager: request SUCCESS: " + request.Uri);
                    Debug.Log("WSManager: request JSON: " + s);
                    // Expected result
                    if (typeof(T) != typeof(WSNoData))
                    {
                        // An empty body is a failure for any T other than WSNoData.
                        if (string.IsNullOrEmpty(s))
                        {
                            Debug.LogError("WSManager: Response does not contain any data." + request.Uri);
                        }
                        else
                        {
                            // Manage response data
                            if (reqParams != null && reqParams.customJsonDeserial != null)
                            {
                                // A custom deserializer takes precedence; without one, JsonUtility
                                // maps the text onto T's public fields.
                                data = reqParams.customJsonDeserial(s);
                            }
                            else
                            {
                                data = JsonUtility.FromJson<T>(s);
                            }

                            if (data == null)
                            {
                                Debug.LogError("WSManager: Response data bad format");
                            }
                            else
                            {
                                success = true;
                            }
                        }
                    }
                    else
                    {
                        success = true;
                    }
                }
                else
                {
                    // Only 404, 401 and 500 get named messages, and every error also logs the
                    // response body.
                    if (response.StatusCode == 404)
                        Debug.LogError("WSManager: resource not found " + request.Uri);
                    else if (response.StatusCode == 401)
                        Debug.LogError("WSManager: not authenticated " + request.Uri);
                    else if (response.StatusCode == 500)
                        Debug.LogError("WSManager: internal server error " + request.Uri);
                    else
                        Debug.LogError("WSManager: error " + response.StatusCode + " on request " + request.Uri);
                    
                    Debug.LogError("WSManager: error response " + response.DataAsText);
                }
            }
            else
            {
                // A null response means no status was received; the exception is logged when there
                // is one.
                if (request.Exception != null)
                    Debug.LogError(string.Format("{0}: {1}", request.Exception.Message, request.Exception.StackTrace));
                else
                    Debug.LogError("WSManager: unknow error on request " + request.Uri);
            }

            if (success)
            {
                AppCoreManager.Instance.ResolvePromise(deferred, data, "ws");
            }
            else
            {
                // -1 tells rejection handlers that no HTTP status was received.
                AppCoreManager.Instance.RejectPromise(deferred, response == null ? -1 : response.StatusCode);
            }
        }

        public void AbortRequest()
        {
            // Reads the field once so the null check and Abort act on the same request.
            HTTPRequest req = _currentRequest;
            if (req != null)
                req.Abort();
        }

        /// <summary>
        /// Pairs each enum value with the string at the same index. Enum.GetValues returns the
        /// values in ascending order, 0 to 7, so "consumable" maps to Consumable. A second call
        /// would throw on duplicate keys, and Init runs it only for the first instance.
        /// </summary>
        private void _SetTranslationTools()
        {
            int i = 0;
            foreach( PrimaryTradeForType type in Enum.GetValues(typeof(PrimaryTradeForType)) )
            {
                _houstString2TradeTypes.Add(s_primTradeForTypeString[i], type);
                ++i;
            }
        }

        /// <summary>
        /// Null or empty text and any parse failure give 0 instead of an exception.
        /// </summary>
        public static double ConvertToDouble(string txt)
        {
            if (string.IsNullOrEmpty(txt))
                return 0d;

            try
            {
                return Convert.ToDouble(txt, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0d;
            }
        }

        /// <summary>
        /// Unknown strings give None, and so do case variants such as "Consumable", since the
        /// dictionary's default comparer is case-sensitive.
        /// </summary>
        public PrimaryTradeForType GetPrimaryTradeForType(string str)
        {
            PrimaryTradeForType type;
            if( _houstString2TradeTypes.TryGetValue(str, out type) )
                return type;

            return PrimaryTradeForType.None;
        }

        #region Methods
        /// <summary>
        /// Fetches the store from HoustonUrl and parses it with Newtonsoft so the field converters
        /// run.
        /// </summary>
        public Promise<HoustonStore> GetHoustonStore()
        {
            RequestParams<HoustonStore> reqParams = new RequestParams<HoustonStore>();

            reqParams.customJsonDeserial = (json) => Newtonsoft.Json.JsonConvert.DeserializeObject<HoustonStore>(json);

            return _GetRequest(HoustonUrl, string.Empty, reqParams).Then( (store) => {
            }).Fail( (error) => {
            });
        }

        /// <summary>
        /// Adds four categories with ids 1000 to 1003 and spreads trades over them in turn: trade
        /// index 5 gets 1000 + 5 % 4 = 1001. The first three primary trades go into a promo with
        /// rebate 50, and the next three into one with rebate 10 and bonus 30. With fewer trades,
        /// the promos hold fewer ids.
        /// </summary>
        private void _AddFakeDatasToHoustonStore(HoustonStore store)
        {
            store.category.Add(new HoustonCategory() { category_id = 1000, category_name = "tab1_cat1" });
            store.category.Add(new HoustonCategory() { category_id = 1001, category_name = "tab1_cat2" });
            store.category.Add(new HoustonCategory() { category_id = 1002, category_name = "tab2_cat3" });
            store.category.Add(new HoustonCategory() { category_id = 1003, category_name = "tab2_cat4" });

            for (int i = 0; i < store.primaryStore.Count; ++i )
            {
                HoustonPrimaryTrade trade = store.primaryStore[i];
                // Trades without category ids get a new list, so the Add below has a target.
                if (trade.category_ids == null)
                    trade.category_ids = new List<int>();
                trade.category_ids.Add(1000 + i % 4);
            }

            for (int i = 0; i < store.secondaryStore.Count; ++i)
            {
                HoustonSecondaryTrade trade = store.secondaryStore[i];
                if (trade.category_ids == null)
                    trade.category_ids = new List<int>();
                trade.category_ids.Add(1000 + i % 4);
            }

            HoustonPromo promo1 = new HoustonPromo() { rebate = "50" };
            for (int i = 0; i < store.primaryStore.Count && i < 3; ++i)
            {
                promo1.trade_ids.Add(store.primaryStore[i].trade_id);
            }

            store.promos.Add(promo1);

            HoustonPromo promo2 = new HoustonPromo() { rebate = "10", bonus = "30" };
            for (int i = 3; i < store.primaryStore.Count && i < 6; ++i)
            {
                promo2.trade_ids.Add(store.primaryStore[i].trade_id);
            }

            store.promos.Add(promo2);
        }

        /// <summary>
        /// Sends the app id, ticket and session id as headers. The raw response text is kept as
        /// population without any parsing.
        /// </summary>
        public Promise<ABTestPopulation> GetABTestPopulation(string appId, string sessionId,
                                                             string encryptTicket)
        {
            RequestParams<ABTestPopulation> reqParams = new RequestParams<ABTestPopulation>();
            reqParams.AddHeaderParam("Ubi-AppId", appId);
            reqParams.AddHeaderParam("Authorization", "ubi_v1 t="+ encryptTicket);
            reqParams.AddHeaderParam("Ubi-SessionId", sessionId);
            reqParams.customJsonDeserial = (json) => new ABTestPopulation(){ population = json };
            
            // The full URL is used only when the app version is not 0.0.0, and unlike the
            // maintenance call it skips _ApplyServerSetting.
            string url = "abTestUrl";
            if (Application.version != "0.0.0")
            {
                url = "https://services.example/v1/profiles/me/populations?spaceIds=YOUR_SPACE_ID"; // PROD
            }
            Promise<ABTestPopulation> def = _GetRequest<ABTestPopulation>(url, string.Empty, reqParams);
            return def;
        }

        /// <summary>
        /// Sends the same headers as the population call; the response is parsed by Newtonsoft into
        /// entities that hold maintenance lists.
        /// </summary>
        public Promise<MaintenancesEntities> GetMaintenanceData(string appId, string sessionId,
                                                             string encryptTicket)
        {
            RequestParams<MaintenancesEntities> reqParams = new RequestParams<MaintenancesEntities>();
            reqParams.AddHeaderParam("Ubi-AppId", appId);
            reqParams.AddHeaderParam("Authorization", "ubi_v1 t=" + encryptTicket);
            reqParams.AddHeaderParam("Ubi-SessionId", sessionId);
            reqParams.customJsonDeserial = (json) => Newtonsoft.Json.JsonConvert.DeserializeObject<MaintenancesEntities>(json);

            string url = "maintenanceUrl";
            if (Application.version != "0.0.0")
            {
                url = _ApplyServerSetting("https://services.example/v2/spaces/YOUR_SPACE_ID/entities"); // PROD
            }
            Promise<MaintenancesEntities> def = _GetRequest<MaintenancesEntities>(url, string.Empty, reqParams);
            return def;
        }
        
        /// <summary>
        /// Queries purchases by device id and product, with no headers. With no reqParams,
        /// JsonUtility parses the reply into UserPurchases.
        /// </summary>
        public Promise<UserPurchases> GetUserPurchases()
        {
            string url = "userPurchaseUrl";
            if (Application.version != "0.0.0")
            {
                url = _ApplyServerSetting("https://iap.example/partners/user_purchases.php?");
            }
            // The base ends in "?", so these two lines add the first and second query parameters,
            // e.g. deviceid=<PlayerID>&product=491.
            url += "deviceid="+ AppCoreDatas.Instance.PlayerID;
            url += "&product="+ _houstonProduct;

            Promise<UserPurchases> def = _GetRequest<UserPurchases>(url, string.Empty);
            return def;
        }

        #endregion

        #region Unity
        /// <summary>
        /// Only the first instance registers itself, turns off BestHTTP's alternate SSL default and
        /// builds the trade type table; later instances change nothing.
        /// </summary>
        public override void Init()
        {
            if (s_instance == null)
            {
                s_instance = this;
                HTTPManager.UseAlternateSSLDefaultValue = false;
                _SetTranslationTools();
            }
        }

        public override void Start()
        {                
            // Computes the store URL, which reads the server setting and the current language
            // code.
            _ComputeHoustonUrl();
        }
        #endregion
    }
}
