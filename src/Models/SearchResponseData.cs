/*
 * These classes mirror the nested reply to the instance search: data, instance_storage_instances,
 * instances, holdingsRecords2 and illPolicy. Each attribute name must match a field that the
 * GraphQL query requests, or that member stays null or zero.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace RalbeTec.Reshare.Models
{
    public class Data
    {
        [JsonProperty("instance_storage_instances")]
        public InstanceStorageInstances InstanceStorageInstances;
    }

    public class HoldingsRecords2
    {
        [JsonProperty("illPolicy")]
        public IllPolicy IllPolicy;
    }

    public class IllPolicy
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("name")]
        public string Name;
    }

    public class Instance
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("title")]
        public string Title;

        /// <summary>
        /// Searches keep an instance only when one of these holdings has an ILL policy named "Will
        /// lend".
        /// </summary>
        [JsonProperty("holdingsRecords2")]
        public List<HoldingsRecords2> HoldingsRecords2;
    }

    public class InstanceStorageInstances
    {
        [JsonProperty("totalRecords")]
        public int TotalRecords;

        [JsonProperty("instances")]
        public List<Instance> Instances;
    }
}
