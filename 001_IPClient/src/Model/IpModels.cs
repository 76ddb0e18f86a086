/*
 * Turns API client responses into the app's own model objects. A message response becomes a list
 * of MELTENEXNews items, and one trigger response entry becomes a Trigger. The JSON property names
 * on the news class fix how it is serialized, and its State is left out of the JSON. Trigger has a
 * public parameterless constructor for deserialization, while the factory converts the nullable
 * API type enum into the local TypeEnum.
 */
using Newtonsoft.Json;
using IPClient;
using IPClient.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System;
using IPClient.Extensions;

namespace IPClient.Model {

    public class MELTENEXNews : INews {

    public MELTENEXNews()
        {
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public String ID { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "dateTime")]
        public DateTime Date { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "title")]
        public String Title { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public String Type { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "text")]
        public String Text { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "picturePath")]
        public String PictureUrl { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "mediaPath")]
        public String MediaUrl { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "deletableByUser")]
        public bool? DeletableByUser { get; set; }

        /// <summary>
        /// Excluded from JSON, so this status stays local; items built from an API response always
        /// start as Unseen.
        /// </summary>
        [JsonIgnore]
        public NewsStatus State { get; set; }

        /// <summary>
        /// A null response gives an empty list rather than an exception; each inner entry becomes
        /// one news item.
        /// </summary>
        public static List<INews> FromApiMessageResponse(IpClientMessageResponse clientMessageResponse) {
            var mlist = new List<INews>();
            if (clientMessageResponse == null) return mlist;

            foreach (var responseInner in clientMessageResponse) {

                mlist.Add(new MELTENEXNews() { 
                    ID = responseInner.Id,
                    Date = (DateTime) (responseInner.DateTime ?? DateTime.Today),
                    Title = responseInner.Title, 
                    Text = responseInner.Text,
                    Type = responseInner.Type, 
                    State = NewsStatus.Unseen,
                    PictureUrl = responseInner.PicturePath,
                    MediaUrl = responseInner.MediaPath,
                    DeletableByUser = responseInner.DeletableByUser
                  
                      });
            }
            return mlist;
        }
    }
    public class Trigger : ITrigger {
        public string Id { get;  set; }
        public string Name { get; set; }
        public TypeEnum Type { get; set; }

        public bool? Value { get; set; }
        
        /// <summary>
        /// Gets or Sets IconHint
        /// </summary>
        public string IconHint { get; set; }
        /// <summary>
        /// Json.NET uses this constructor and then fills the properties through their public
        /// setters.
        /// </summary>
        [JsonConstructor]
        public Trigger() { }
        /// <summary>
        /// Copies one API trigger entry field by field; a null entry throws when its Id is read.
        /// </summary>
        public static Trigger FromTriggerResponseInner(IpClientTriggerResponseInner triggerResponseInner) {
            return new Trigger(triggerResponseInner.Id, triggerResponseInner.Name, triggerResponseInner.Type, triggerResponseInner.Value, triggerResponseInner.IconHint);
        }
        private Trigger(string id, string name, IpClientTriggerResponseInner.TypeEnum? type, bool? value, string iconHint) {
            Id = id;
            Name = name;
            Type = ConvertTypeEnum(type);
            Value = value;
            IconHint = iconHint;
        }
        /// <summary>
        /// Null or any unlisted API value maps to Trigger, so only an explicit Boolean gives
        /// TypeEnum.Boolean.
        /// </summary>
        private TypeEnum ConvertTypeEnum(IpClientTriggerResponseInner.TypeEnum? typeEnum) {
            if (typeEnum.HasValue) {
                switch (typeEnum.Value) {
                    case IpClientTriggerResponseInner.TypeEnum.Trigger:
                        return TypeEnum.Trigger;
                    case IpClientTriggerResponseInner.TypeEnum.Boolean:
                        return TypeEnum.Boolean;
                }
            }
            return TypeEnum.Trigger;
        }
    }
}
