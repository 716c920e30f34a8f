/*
 * Maps Json.NET search results and their nested records onto plain public fields, each bound to a
 * JSON key by its attribute. A ReshareSearchRequestList holds the results array, and each
 * ReshareRequest branches into rota entries, resolved parties, locations, state and audit data.
 * Small types such as Owner, Status, State and Type are reused across branches. Owner and Status
 * refer to each other, so nesting goes as deep as the JSON does. No type has logic;
 * deserialization sets every value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalbeTec.Reshare.Models
{
    public class ReshareSearchRequestList
    {
        /// <summary>
        /// Stays null if the JSON lacks a results key; an empty array gives an empty list.
        /// </summary>
        [JsonProperty("results")]
        public List<ReshareRequest> Results;
    }
    /// <summary>
    /// Its id is an int, so Json.NET reads a numeric string but fails on non-numeric text.
    /// </summary>
    public class CustomProperties
    {
        [JsonProperty("id")]
        public int Id;
    }

    /// <summary>
    /// Carries the same fields as State plus a nullable needsAttention, which stays null when the
    /// key is missing or null rather than defaulting to false.
    /// </summary>
    public class FromStatus
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("code")]
        public string Code;

        [JsonProperty("presSeq")]
        public string PresSeq;

        [JsonProperty("owner")]
        public Owner Owner;

        [JsonProperty("visible")]
        public bool Visible;

        [JsonProperty("needsAttention")]
        public bool? NeedsAttention;
    }

    /// <summary>
    /// Owner and Status reference each other, so an owner's status may carry another owner; only
    /// the JSON bounds the depth.
    /// </summary>
    public class Owner
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("desc")]
        public string Desc;

        [JsonProperty("internal")]
        public bool Internal;

        [JsonProperty("contactName")]
        public string ContactName;

        [JsonProperty("slug")]
        public string Slug;

        /// <summary>
        /// Elements are typed object, so Json.NET yields its own token objects or primitives, and
        /// callers must inspect each one.
        /// </summary>
        [JsonProperty("tags")]
        public List<object> Tags;

        [JsonProperty("phoneNumber")]
        public string PhoneNumber;

        [JsonProperty("foafUrl")]
        public string FoafUrl;

        [JsonProperty("emailAddress")]
        public string EmailAddress;

        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// Type here resolves to the Type class declared in this namespace, not System.Type, which
        /// this file does not import.
        /// </summary>
        [JsonProperty("type")]
        public Type Type;

        [JsonProperty("status")]
        public Status Status;

        [JsonProperty("tagSummary")]
        public string TagSummary;

        [JsonProperty("symbolSummary")]
        public string SymbolSummary;

        [JsonProperty("fullyQualifiedName")]
        public string FullyQualifiedName;
    }

    public class Parent
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("fullyQualifiedName")]
        public string FullyQualifiedName;
    }

    public class PatronRequest
    {
        [JsonProperty("id")]
        public string Id;
    }

    public class PeerSymbol
    {
        [JsonProperty("id")]
        public string Id;
    }

    /// <summary>
    /// Has no members, so Json.NET skips every property of the JSON object; only whether it was
    /// null or present survives.
    /// </summary>
    public class PreviousStates
    {
    }

    /// <summary>
    /// One record in the results list; value-typed fields left out of the JSON keep their defaults,
    /// such as 0, false or DateTime.MinValue.
    /// </summary>
    public class ReshareRequest
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("patronSurname")]
        public string PatronSurname;

        [JsonProperty("rota")]
        public List<Rota> Rota;

        /// <summary>
        /// Kept as raw text, unlike dateCreated and lastUpdated, so no date parsing or format check
        /// happens here.
        /// </summary>
        [JsonProperty("publicationDate")]
        public string PublicationDate;

        /// <summary>
        /// Written with the System prefix because the file imports only System.Collections.Generic
        /// and Newtonsoft.Json; Json.NET parses ISO date strings into it.
        /// </summary>
        [JsonProperty("dateCreated")]
        public System.DateTime DateCreated;

        [JsonProperty("resolvedPickupLocation")]
        public ResolvedPickupLocation ResolvedPickupLocation;

        [JsonProperty("requestingInstitutionSymbol")]
        public string RequestingInstitutionSymbol;

        [JsonProperty("isbn")]
        public string Isbn;

        [JsonProperty("placeOfPublication")]
        public string PlaceOfPublication;

        [JsonProperty("patronEmail")]
        public string PatronEmail;

        [JsonProperty("patronIdentifier")]
        public string PatronIdentifier;

        [JsonProperty("pickupLocationCode")]
        public string PickupLocationCode;

        /// <summary>
        /// Binds to the State class, which has no needsAttention field, so that key is dropped if
        /// present.
        /// </summary>
        [JsonProperty("state")]
        public State State;

        [JsonProperty("bibRecord")]
        public string BibRecord;

        [JsonProperty("resolvedPatron")]
        public ResolvedPatron ResolvedPatron;

        [JsonProperty("neededBy")]
        public string NeededBy;

        /// <summary>
        /// A JSON null here makes Json.NET throw, since int is not nullable; a missing key leaves
        /// 0.
        /// </summary>
        [JsonProperty("unreadMessageCount")]
        public int UnreadMessageCount;

        [JsonProperty("previousStates")]
        public PreviousStates PreviousStates;

        [JsonProperty("hrid")]
        public string Hrid;

        [JsonProperty("audit")]
        public List<Audit> Audit;

        [JsonProperty("systemInstanceIdentifier")]
        public string SystemInstanceIdentifier;

        [JsonProperty("requesterRequestedCancellation")]
        public bool RequesterRequestedCancellation;

        [JsonProperty("selectedItemBarcode")]
        public string SelectedItemBarcode;

        [JsonProperty("dueDateRS")]
        public string DueDateRS;

        [JsonProperty("isRequester")]
        public bool IsRequester;

        [JsonProperty("publisher")]
        public string Publisher;

        [JsonProperty("patronGivenName")]
        public string PatronGivenName;

        [JsonProperty("customProperties")]
        public CustomProperties CustomProperties;

        [JsonProperty("pickupLocation")]
        public string PickupLocation;

        [JsonProperty("tags")]
        public List<object> Tags;

        [JsonProperty("lastUpdated")]
        public System.DateTime LastUpdated;

        /// <summary>
        /// Stored apart from the rotaPosition inside each Rota entry; nothing here ties the two
        /// together.
        /// </summary>
        [JsonProperty("rotaPosition")]
        public int RotaPosition;

        /// <summary>
        /// Plain bool here, unlike the nullable flag on FromStatus and ToStatus, so a missing key
        /// reads as false.
        /// </summary>
        [JsonProperty("needsAttention")]
        public bool NeedsAttention;

        [JsonProperty("author")]
        public string Author;

        [JsonProperty("notifications")]
        public List<object> Notifications;

        [JsonProperty("title")]
        public string Title;

        [JsonProperty("resolvedSupplier")]
        public ResolvedSupplier ResolvedSupplier;

        [JsonProperty("requestToContinue")]
        public bool RequestToContinue;

        [JsonProperty("resolvedRequester")]
        public ResolvedRequester ResolvedRequester;

        [JsonProperty("patronNote")]
        public string PatronNote;

        [JsonProperty("conditions")]
        public List<object> Conditions;

        [JsonProperty("awaitingProtocolResponse")]
        public bool AwaitingProtocolResponse;

        /// <summary>
        /// Action names as the server sends them; an absent key leaves null, not an empty list.
        /// </summary>
        [JsonProperty("validActions")]
        public List<string> ValidActions;
    }

    public class ResolvedPatron
    {
        [JsonProperty("id")]
        public string Id;
    }

    public class ResolvedPickupLocation
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("slug")]
        public string Slug;

        /// <summary>
        /// Unlike the object-typed tags lists elsewhere, these bind to Tag, so each element's id,
        /// normValue and value keys are read, with defaults for any that are missing.
        /// </summary>
        [JsonProperty("tags")]
        public List<Tag> Tags;

        [JsonProperty("lmsLocationCode")]
        public string LmsLocationCode;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("type")]
        public Type Type;

        [JsonProperty("status")]
        public Status Status;

        /// <summary>
        /// Parent carries only id, name and fullyQualifiedName; other keys of the JSON parent
        /// object are ignored.
        /// </summary>
        [JsonProperty("parent")]
        public Parent Parent;

        [JsonProperty("tagSummary")]
        public string TagSummary;

        [JsonProperty("symbolSummary")]
        public string SymbolSummary;

        [JsonProperty("fullyQualifiedName")]
        public string FullyQualifiedName;
    }

    /// <summary>
    /// Same shape as ResolvedSupplier, but a separate class, so a change to one does not reach the
    /// other.
    /// </summary>
    public class ResolvedRequester
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("authority")]
        public Authority Authority;

        [JsonProperty("owner")]
        public Owner Owner;

        [JsonProperty("symbol")]
        public string Symbol;
    }

    public class ResolvedSupplier
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("authority")]
        public Authority Authority;

        [JsonProperty("owner")]
        public Owner Owner;

        [JsonProperty("symbol")]
        public string Symbol;
    }

    /// <summary>
    /// One rota entry; state and peerSymbol are nested objects, while loadBalancingScore is a
    /// non-nullable int.
    /// </summary>
    public class Rota
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("dateCreated")]
        public System.DateTime DateCreated;

        [JsonProperty("lastUpdated")]
        public System.DateTime LastUpdated;

        [JsonProperty("rotaPosition")]
        public int RotaPosition;

        [JsonProperty("directoryId")]
        public string DirectoryId;

        [JsonProperty("state")]
        public State State;

        [JsonProperty("loadBalancingReason")]
        public string LoadBalancingReason;

        [JsonProperty("loadBalancingScore")]
        public int LoadBalancingScore;

        [JsonProperty("peerSymbol")]
        public PeerSymbol PeerSymbol;
    }

    public class State
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("code")]
        public string Code;

        [JsonProperty("presSeq")]
        public string PresSeq;

        [JsonProperty("owner")]
        public Owner Owner;

        [JsonProperty("visible")]
        public bool Visible;
    }

    public class Status
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("value")]
        public string Value;

        [JsonProperty("label")]
        public string Label;

        [JsonProperty("owner")]
        public Owner Owner;
    }

    public class Tag
    {
        /// <summary>
        /// Apart from CustomProperties, the only int id among these types; every other id is a
        /// string.
        /// </summary>
        [JsonProperty("id")]
        public int Id;

        [JsonProperty("normValue")]
        public string NormValue;

        [JsonProperty("value")]
        public string Value;
    }

    /// <summary>
    /// Mirrors FromStatus field for field, so a JSON status object can bind to either.
    /// </summary>
    public class ToStatus
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("code")]
        public string Code;

        [JsonProperty("presSeq")]
        public string PresSeq;

        [JsonProperty("owner")]
        public Owner Owner;

        [JsonProperty("visible")]
        public bool Visible;

        [JsonProperty("needsAttention")]
        public bool? NeedsAttention;
    }

    /// <summary>
    /// Holds only an id; any further keys in a JSON type object are ignored.
    /// </summary>
    public class Type
    {
        [JsonProperty("id")]
        public string Id;
    }
}
