/*
 * Extends the GTFS feed with four fare collections and adds extra required columns to the fare
 * attribute and fare rule entities, plus two new entity types. Each collection is built on an
 * empty list with a predicate that decides whether an entity matches a given id string. FareRules
 * and FareProducts use the unique collection type, while FareAttributes and FareStages use the
 * plain one.
 */
using GTFS;
using GTFS.Entities;
using GTFS.Entities.Collections;
using System.Collections.Generic;
using Contracts = GTFS.Entities;

namespace Privora.IO.Contract.Model.GTFS.Lanronor
{
    public class ExtendedGTFSFeed : GTFSFeed
    {
        public ExtendedGTFSFeed()
        {
            FareAttributes = new EntityListCollection<FareAttribute>(new List<FareAttribute>(), (FareAttribute e, string id) => e.FareId == id);
            FareRules = new UniqueEntityListCollection<FareRule>(new List<FareRule>(), (FareRule e, string id) => e.FareId == id);
            // These two lookups run int.Parse on the id, so a non-numeric id throws
            // FormatException instead of simply not matching.
            FareProducts = new UniqueEntityListCollection<FareProduct>(new List<FareProduct>(), (FareProduct e, string id) => int.Parse(id) == e.FARE_PRODUCT_ID);
            FareStages = new EntityListCollection<FareStage>(new List<FareStage>(), (FareStage e, string id) => int.Parse(id) == e.fare_stage_id);
        }

        public IEntityCollection<FareAttribute> FareAttributes { get; private set; }
        public IUniqueEntityCollection<FareRule> FareRules { get; private set; }
        public IUniqueEntityCollection<FareProduct> FareProducts { get; private set; }
        public IEntityCollection<FareStage> FareStages { get; private set; }
    }

    public class FareAttribute : Contracts.FareAttribute
    {
        [global::GTFS.Attributes.Required]
        public int FARE_PRODUCT_ID { get; set; }
    }

    public class FareProduct : GTFSEntity
    {
        [global::GTFS.Attributes.Required]
        public int FARE_PRODUCT_ID { get; set; }

        /// <summary>
        /// The description is also marked with the library's Quote attribute, as is stop_point
        /// below.
        /// </summary>
        [global::GTFS.Attributes.Required]
        [global::GTFS.GTFSReadWriter.Contracts.Quote]
        public string FARE_DESCRIPTION { get; set; }
    }

    public class FareRule : Contracts.FareRule
    {
        [global::GTFS.Attributes.Required]
        public int REVERSIBLE { get; set; }

        [global::GTFS.Attributes.Required]
        public string OPERATOR_ID { get; set; }
    }

    public class FareStage : GTFSEntity
    {
        [global::GTFS.Attributes.Required]
        public int fare_stage_id { get; set; }

        [global::GTFS.Attributes.Required]
        [global::GTFS.GTFSReadWriter.Contracts.Quote]
        public string stop_point { get; set; }
    }
}
