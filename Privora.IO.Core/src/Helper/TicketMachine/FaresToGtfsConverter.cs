/*
 * Turns each service's ticket-machine fares into GTFS fare rows: fare products, fare stages, fare
 * attributes and fare rules, all added to one shared feed. Convert runs four steps per service,
 * and their order matters. Products must exist before attributes and rules look up product ids.
 * Stages must be mapped before rules resolve origin and destination stages. Attributes must exist
 * before rules look up their fare id by product and price. The id counters and the stage map live
 * on the instance and carry over from one service to the next, so ids stay unique across the whole
 * feed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.Model.GTFS.Lanronor;
using Privora.IO.Contract.Model.TicketMachine;
using GTFS.Entities.Enumerations;

namespace Privora.IO.Core.Helper.TicketMachine
{
    public class FaresToGtfsConverter
    {
        /// <summary>
        /// Input services, processed in list order; their Fares are keyed by product description,
        /// then origin stage id, then destination stage id, giving a price in pence.
        /// </summary>
        private readonly List<Service> _services;
        /// <summary>
        /// Maps a service code to the operator id written into each fare rule for that service.
        /// </summary>
        private readonly Dictionary<string,string> _serviceToOperator;

        /// <summary>
        /// Per service code, maps each generated fare stage id to the source stage id it stands
        /// for; filled by CreateFareStages and searched by value in
        /// GetFareStageIdFromGtfsFareStageList.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, int>> _stageIdToFareStageId;

        /// <summary>
        /// Last fare stage id handed out; it is incremented before use, so the first stage gets
        /// 9201.
        /// </summary>
        private int _basefarestageid;
        private int _fareId;
        private int _productId;

        /// <summary>
        /// The counters start at fixed values and are never reset, so every later id follows on
        /// from the previous service.
        /// </summary>
        public FaresToGtfsConverter(string foldername,List<Service> services,Dictionary<string,string> serviceToOperator)
        {
            _services = services;
            _serviceToOperator = serviceToOperator;
            GTFSFeed = new ExtendedGTFSFeed();
            _productId = 250;
            _fareId = 4639;
            _basefarestageid = 9200;
            _stageIdToFareStageId = new Dictionary<string, Dictionary<int, int>>();
        }
        protected ExtendedGTFSFeed GTFSFeed { get; }

        public ExtendedGTFSFeed Convert()
        {
            // An empty service list yields the feed with no fare rows.
            if (!CanConvert())
            {
                return GTFSFeed;
            }


            foreach (var service in _services)
            {
                CreateFareProducts(service);

                CreateFareStages(service);

                CreateFareAttributes(service);

                CreateFareRules(service);

            }

            return GTFSFeed;
        }

        public bool CanConvert()
        {
            return _services.Any();
        }

        private void CreateFareProducts(Service service)
        {
            if (service.Fares == null)
            {
                return;
            }

            // The product name is the text after the last underscore, e.g. "ABC_Adult" gives
            // "Adult"; with no underscore, LastIndexOf is -1, so the whole key is used, and a key
            // ending in "_" is skipped.
            foreach (var productdesc in service.Fares.Keys.ToList())
            {
                // Products are shared across services: once any exist, a name is added only if no
                // product already has it, ignoring case, so "X_Adult" and "Y_adult" give a single
                // product.
                if (GTFSFeed.FareProducts.Any())
                {
                    if (productdesc.Length > productdesc.LastIndexOf("_", StringComparison.Ordinal) + 1 && GTFSFeed.FareProducts.All(f =>
                    {
                        return f.FARE_DESCRIPTION.ToLower() != productdesc.Substring(productdesc.LastIndexOf("_", StringComparison.Ordinal) + 1).ToLower();
                    }))
                    {
                        GTFSFeed.FareProducts.Add(new FareProduct()
                        {
                            FARE_PRODUCT_ID = _productId++,
                            FARE_DESCRIPTION =  productdesc.Substring(productdesc.LastIndexOf("_", StringComparison.Ordinal) + 1)
                        });
                    }

                    continue;
                }

                if (productdesc.Length > productdesc.LastIndexOf("_", StringComparison.Ordinal) + 1)
                {
                    GTFSFeed.FareProducts.Add(new FareProduct()
                    {
                        FARE_PRODUCT_ID = _productId++,
                        FARE_DESCRIPTION = productdesc.Substring(productdesc.LastIndexOf("_", StringComparison.Ordinal) + 1)
                    });
                }
            }
        }

        private void CreateFareStages(Service service)
        {
            // With no outbound stops, nothing is mapped for this service, so its fare rules later
            // resolve origin and destination to -1.
            if (!service.OutboundStops.Any())
            {
                return;
            }

            var stageIdToFareStageIds = new Dictionary<int, int>();

            // Inbound and outbound stops are merged, exact duplicates are dropped, and the NaPTAN
            // codes are grouped under their stage id, so a stage served in both directions gets a
            // single fare stage id.
            var stops = service.InboundStops.Union(service.OutboundStops).Select(item => new
            {
                StageId = item.StageId,
                NaptanCode = item.NaptanCode,
                Name = item.Name
            }).Distinct().GroupBy(p => p.StageId, p => p.NaptanCode,
                (key, g) => new
                {
                    StageId = key,
                    NaptanCodes = g.ToList()
                });

            foreach (var stop in stops)
            {
                List<string> naptancode = stop.NaptanCodes;

                _basefarestageid += 1;
                foreach (var code in naptancode)
                {
                    // One FareStage row is written for each stop code in the stage, all with the
                    // same fare stage id.
                    GTFSFeed.FareStages.Add(new FareStage()
                    {
                        fare_stage_id = _basefarestageid,
                        stop_point = code
                    });
                }
                stageIdToFareStageIds.Add(_basefarestageid,stop.StageId);
            }

            // Dictionary.Add throws on a repeated key, so each service code may be converted only
            // once per instance.
            _stageIdToFareStageId.Add(service.Servicecode, stageIdToFareStageIds);
        }

        private  void CreateFareAttributes(Service service)
        {
            if (service.Fares == null)
            {
                return;
            }

            var productseachwithfares = GetAllFaresForEachProduct(service);

            // Each distinct price of a product gets one attribute with the next fare id; pence are
            // divided by 100 and formatted with "N" in the current culture, e.g. 150 becomes
            // "1.50".
            var fareattributesforservice = productseachwithfares.SelectMany(productfares=> productfares.Value,(productfares, fare) => new FareAttribute()
            {
                FareId = (_fareId++).ToString(),
                Price = (System.Convert.ToDecimal(fare/100.0)).ToString("N"),
                CurrencyType = "GBP",
                FARE_PRODUCT_ID = GetProductIdFromDescription(productfares.Key),
                PaymentMethod = PaymentMethodType.OnBoard,
                Transfers = 0,
                TransferDuration = null
            }).ToList();

            foreach (var fareattribute in fareattributesforservice)
            {
                 GTFSFeed.FareAttributes.Add(fareattribute);
            }
        }

        private void CreateFareRules(Service service)
        {
            if (service.Fares == null)
            {
                return;
            }

            // One rule is written for every origin and destination pair of every product, each
            // marked as reversible.
            foreach (var product in service.Fares)
            {
                foreach (var stopfare in product.Value)
                {
                    var buscode = service.Servicecode;
                    var originstopstageid = stopfare.Key;
                    var faresfordestinationstop = stopfare.Value;

                    foreach (var faresfordestination in faresfordestinationstop)
                    {
                        var destinationstopstageid = faresfordestination.Key;
                        var farepriceinpennies = faresfordestination.Value;

                        // Operator, stage and fare ids are resolved here; unknown ones become
                        // "Operator Not Found", "-1" or a null FareId.
                        GTFSFeed.FareRules.Add(new FareRule()
                        {
                            RouteId = buscode,
                            ContainsId = "",
                            REVERSIBLE = 1,
                            OPERATOR_ID = _serviceToOperator.ContainsKey(service.Servicecode) ? _serviceToOperator[service.Servicecode] : "Operator Not Found",
                            OriginId = GetFareStageIdFromGtfsFareStageList(service.Servicecode, originstopstageid).ToString(),
                            DestinationId = GetFareStageIdFromGtfsFareStageList(service.Servicecode, destinationstopstageid).ToString(),
                            FareId = GetFareIdFromGtfsFareAttributes(GetProductIdFromDescription(product.Key), farepriceinpennies)
                        });
                    }
                }
            }
        }

        private int GetProductIdFromDescription(string productdescription)
        {
            if (null == GTFSFeed.FareProducts)
            {
                return -1;
            }

            // Returns the first product, in insertion order, whose name occurs anywhere in the
            // full key, ignoring case, e.g. "X_Adult" finds "Adult"; with no match, FirstOrDefault
            // gives 0.
            return GTFSFeed.FareProducts
                .Where(fareproduct => productdescription.ToLower().Contains(fareproduct.FARE_DESCRIPTION.ToLower()))
                .Select(fareproduct => fareproduct.FARE_PRODUCT_ID).FirstOrDefault();
        }

        /// <summary>
        /// Collects each product's distinct prices over all stop pairs, in order of first
        /// appearance, e.g. {150,150,200} and {200,250} give [150,200,250].
        /// </summary>
        private static Dictionary<string, List<int>> GetAllFaresForEachProduct(Service service)
        {
            var dictionary = new Dictionary<string, List<int>>();
            foreach (var fareforprodcut in service.Fares)
            {
                string productdesc = fareforprodcut.Key;
                var allprices = new List<int>();
                foreach (var stopfare in fareforprodcut.Value)
                {
                    foreach (var price in stopfare.Value.Values.Distinct().Where(price =>!allprices.Contains(price)))
                    {
                        allprices.Add(price);
                    }
                }
                dictionary[productdesc] = allprices;
            }

            return dictionary;
        }

        private int GetFareStageIdFromGtfsFareStageList(string servicecode, int stageid)
        {
            // A service without a stage map, or a stage id not in it, gives -1.
            if (_stageIdToFareStageId != null && !_stageIdToFareStageId.ContainsKey(servicecode))
            {
                return -1;
            }

            if (_stageIdToFareStageId[servicecode].ContainsValue(stageid))
            {
                // The map is keyed by the generated id, so this is a linear search over its values
                // to find the stage.
                return _stageIdToFareStageId[servicecode].First(s => s.Value == stageid).Key;
            }

            return -1;
        }

        private string GetFareIdFromGtfsFareAttributes(int productid,int fare)
        {
            if (null == GTFSFeed.FareAttributes)
            {
                return null;
            }

            // The stored price text is parsed back to a decimal and multiplied by 100 to compare
            // with the pence value; every attribute in the feed is searched, so the first one with
            // the same product and price is returned, or null if none matches.
            return GTFSFeed.FareAttributes.Cast<FareAttribute>()
                .Where(fareattr => (System.Convert.ToDecimal(fareattr.Price) * 100 == fare) && (fareattr.FARE_PRODUCT_ID == productid))
                .Select(fareattr => fareattr.FareId).FirstOrDefault();
        }
    }
}
