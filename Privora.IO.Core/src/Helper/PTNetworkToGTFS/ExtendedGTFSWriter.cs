/*
 * Writes the fare entities of an ExtendedGTFSFeed (fare attributes, fare rules, fare products and
 * fare stages) as four comma-separated .txt files in a new temporary directory. It then hands that
 * directory to CompressAndRemoveDirectory with the zip path and zip service. Each entity kind has
 * its own Write overload that emits a header row lazily before the first entity, then one row per
 * entity built through the WriteField helpers. _tempDirectory is per instance and reset on each
 * call, so concurrent Write calls on one instance would share it.
 */
using Privora.IO.Contract.Model.GTFS.Lanronor;
using Privora.IO.Contract.Interfaces.Zip;
using Privora.IO.Core.Extensions;
using GTFS;
using GTFS.IO;
using System.IO;
using System.Linq;
using GTFS.Entities.Enumerations;
using System.Collections.Generic;
using System.Globalization;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    public class ExtendedGTFSWriter : GTFSWriter
    {
        /// <summary>
        /// Each constant serves both as a file base name (".txt" is appended) and as the name
        /// argument to the field helpers, which ignore that argument.
        /// </summary>
        private const string fare_attributes = "fare_attributes";
        private const string fare_rules = "fare_rules";
        private const string fare_products = "fare_products";
        private const string fare_stages = "fare_stages";

        private string _tempDirectory;

        public virtual void Write(ExtendedGTFSFeed feed, string zipPath, IZipService zipService)
        {
            // A random subfolder of the system temp path keeps separate calls from writing into
            // the same directory.
            _tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(_tempDirectory);

            WriteExtendedEntities(feed);

            _tempDirectory.CompressAndRemoveDirectory(zipPath, zipService);
        }

        private void WriteExtendedEntities(ExtendedGTFSFeed feed) 
        {
            // All four files are created before any rows are written, so each file exists even
            // when its entity list is empty; it is then left with zero length because the header
            // is written only with the first entity.
            var farestream = new GTFSTargetFileStream(OpenWrite(_tempDirectory, fare_attributes), fare_attributes);
            var fareruleStream = new GTFSTargetFileStream(OpenWrite(_tempDirectory, fare_rules), fare_rules);
            var fareproductsStream = new GTFSTargetFileStream(OpenWrite(_tempDirectory, fare_products), fare_products);
            var farestagesStream = new GTFSTargetFileStream(OpenWrite(_tempDirectory, fare_stages), fare_stages);
            // Each list is sorted by its key so the rows come out ordered by FareId, RouteId,
            // FARE_PRODUCT_ID and fare_stage_id respectively.
            var fareAttributes = feed.FareAttributes.OrderBy(x => x.FareId).ToList();
            var fareRules = feed.FareRules.OrderBy(x => x.RouteId).ToList();
            var fareProducts = feed.FareProducts.OrderBy(x => x.FARE_PRODUCT_ID).ToList();
            var fareStages = feed.FareStages.OrderBy(x => x.fare_stage_id).ToList();
            Write(farestream, fareAttributes);
            Write(fareruleStream, fareRules);
            Write(fareproductsStream, fareProducts);
            Write(farestagesStream, fareStages);
        }

        private Stream OpenWrite(string path, string name)
        {
            // FileMode.Create truncates a file of the same name or creates a new one.
            return File.Open(Path.Combine(path, name + ".txt"), FileMode.Create);
        }

        protected virtual void Write(IGTFSTargetFile file, IEnumerable<FareAttribute> entities)
        {
            if (file != null)
            {
                // The flag means "header written"; while false, the next entity first clears any
                // existing content and writes the column names.
                bool first = false;
                // One array is reused for the header and every row, which holds because file.Write
                // runs before the next overwrite.
                var fields = new string[8];
                foreach (var entity in entities)
                {
                    if (!first)
                    {
                        if (file.Exists)
                        {
                            file.Clear();
                        }

                        fields[0] = "fare_id";
                        fields[1] = "price";
                        fields[2] = "currency_type";
                        fields[3] = "payment_method";
                        fields[4] = "transfers";
                        fields[5] = "agency_id";
                        fields[6] = "transfer_duration";
                        // Header order must stay aligned with the value assignments below, index
                        // for index.
                        fields[7] = "FARE_PRODUCT_ID";

                        file.Write(fields);
                        first = true;
                    }

                    fields[0] = WriteFieldString(fare_attributes, "fare_id", entity.FareId);
                    fields[1] = WriteFieldString(fare_attributes, "price", entity.Price);
                    fields[2] = WriteFieldString(fare_attributes, "currency_type", entity.CurrencyType);
                    // Payment method becomes a GTFS code, "0" or "1", or an empty column.
                    fields[3] = WriteFieldPaymentMethod(fare_attributes, "payment_method", entity.PaymentMethod);
                    fields[4] = WriteFieldUint(fare_attributes, "transfers", entity.Transfers);
                    fields[5] = WriteFieldString(fare_attributes, "agency_id", entity.AgencyId);
                    fields[6] = WriteFieldString(fare_attributes, "transfer_duration", entity.TransferDuration);
                    // A null FARE_PRODUCT_ID yields an empty column.
                    fields[7] = WriteFieldInt(fare_attributes, "FARE_PRODUCT_ID", entity.FARE_PRODUCT_ID);
                    file.Write(fields);
                }

                file.Close();
            }
        }

        protected virtual void Write(IGTFSTargetFile file, IEnumerable<FareRule> entities)
        {
            if (file != null)
            {
                bool first = false;
                var fields = new string[7];
                foreach (var entity in entities)
                {
                    if (!first)
                    {
                        if (file.Exists)
                        {
                            file.Clear();
                        }

                        fields[0] = "fare_id";
                        fields[1] = "route_id";
                        fields[2] = "origin_id";
                        fields[3] = "destination_id";
                        fields[4] = "contains_id";
                        fields[5] = "REVERSIBLE";
                        fields[6] = "OPERATOR_ID";
                        file.Write(fields);
                        first = true;
                    }

                    fields[0] = WriteFieldString(fare_rules, "fare_id", entity.FareId);
                    // route_id and OPERATOR_ID are always quoted, so a null value becomes a pair
                    // of quotes rather than an empty column.
                    fields[1] = WriteFieldString(fare_rules, "route_id", entity.RouteId, quote: true);
                    fields[2] = WriteFieldString(fare_rules, "origin_id", entity.OriginId);
                    fields[3] = WriteFieldString(fare_rules, "destination_id", entity.DestinationId);
                    fields[4] = WriteFieldString(fare_rules, "contains_id", entity.ContainsId);
                    fields[5] = WriteFieldInt(fare_rules, "REVERSIBLE", entity.REVERSIBLE);
                    fields[6] = WriteFieldString(fare_rules, "OPERATOR_ID", entity.OPERATOR_ID, quote: true);
                    file.Write(fields);
                }

                file.Close();
            }
        }

        protected virtual void Write(IGTFSTargetFile file, IEnumerable<FareProduct> entities)
        {
            if (file != null)
            {
                bool first = false;
                var fields = new string[2];
                foreach (var entity in entities)
                {
                    if (!first)
                    {
                        if (file.Exists)
                        {
                            file.Clear();
                        }

                        fields[0] = "FARE_PRODUCT_ID";
                        fields[1] = "FARE_DESCRIPTION";
                        file.Write(fields);
                        first = true;
                    }

                    fields[0] = WriteFieldInt(fare_products, "FARE_PRODUCT_ID", entity.FARE_PRODUCT_ID);
                    // The description is always quoted, whatever it contains.
                    fields[1] = WriteFieldString(fare_products, "FARE_DESCRIPTION", entity.FARE_DESCRIPTION, quote: true);
                    file.Write(fields);
                }

                file.Close();
            }
        }

        protected virtual void Write(IGTFSTargetFile file, IEnumerable<FareStage> entities)
        {
            if (file != null)
            {
                bool first = false;
                var fields = new string[2];
                foreach (var entity in entities)
                {
                    if (!first)
                    {
                        if (file.Exists)
                        {
                            file.Clear();
                        }

                        fields[0] = "fare_stage_id";
                        fields[1] = "stop_point";
                        file.Write(fields);
                        first = true;
                    }

                    fields[0] = WriteFieldInt(fare_stages, "fare_stage_id", entity.fare_stage_id);
                    // stop_point is always quoted, whatever it contains.
                    fields[1] = WriteFieldString(fare_stages, "stop_point", entity.stop_point, quote: true);
                    file.Write(fields);
                }

                file.Close();
            }
        }

        /// <summary>
        /// Quotes only values containing a comma, e.g. "A,B" becomes "\"A,B\"" while "AB" is
        /// unchanged. Null or whitespace values are returned as they are, with no quotes.
        /// </summary>
        private string WriteFieldString(string name, string fieldName, string value)
        {
            var quote = !string.IsNullOrWhiteSpace(value) && value.Contains(",");
            return WriteFieldString(name, fieldName, value, quote);
        }

        private string WriteFieldString(string name, string fieldName, string value, bool quote)
        {
            // The value is wrapped as is between two quote characters; StringBuilder appends
            // nothing for null.
            if (quote)
            {
                var builder = new System.Text.StringBuilder();
                builder.Append('"');
                builder.Append(value);
                builder.Append('"');
                return builder.ToString();
            }
            return value;
        }

        /// <summary>
        /// Null gives an empty column. Invariant culture keeps the output free of locale-specific
        /// signs or separators, e.g. -5 is always "-5".
        /// </summary>
        private string WriteFieldInt(string name, string fieldName, int? value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same rule as WriteFieldInt for unsigned values, used for the transfers column.
        /// </summary>
        private string WriteFieldUint(string name, string fieldName, uint? value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only OnBoard ("0") and BeforeBoarding ("1") have codes; any other value yields an empty
        /// column.
        /// </summary>
        private string WriteFieldPaymentMethod(string name, string fieldName, PaymentMethodType value)
        {
            switch (value)
            {
                case PaymentMethodType.OnBoard:
                {
                    return "0";
                }
                case PaymentMethodType.BeforeBoarding:
                {
                    return "1";
                }
            }
            return string.Empty;
        }
    }
}
